/*
 * A list row for one building: it shows the building's tier, name, picture, work, manager or HOI
 * slot, medical slots and upgrade button, and offers actions for each. New loads the prefab and
 * stores the building and its ids; SetContents then reads the haven and fills each part through
 * the OnChange* methods. The same methods run again when user events arrive for this haven or
 * building. A manager picker (SelectorAgent) may be open as a sub-window; it is held in
 * _selector_agent and disposed by Dispose, by RemoveSubWindow or once a manager is chosen.
 */
using CA.App;
using UnityEngine;
using Zenbenia;
using Zenbenia.Unity;
using Zenbenia.Unity.IO;
using CaGameLib;
using System.Collections.Generic;

namespace CA.UI
{
	public class SelectorBuildLine : SelectorLine, IHaveSubWindow
	{
		public UILabel               lb_tier;
		public UILabel               lb_name;
		public CAButton              btn_upgrade;
		public CAButton              btn_manager;
		public GameObject            go_manager;
		public UITexture             tx_manager_on;
		public GameObject            go_medical;
		public CAButton              btn_new_work;
		public UILabel               lb_desc;
		public UITexture             tx_build;
		public CAButton              bg;
		/// <summary>
		/// Sized for four slots; OnChangeBuildThis indexes entries 0 to 3 directly.
		/// </summary>
		public UITexture[]           txs_medical = new UITexture[4];

		const string PREFAB = "Scenes/Sim/Selector/SelectorBuildLine";
		/// <summary>
		/// Height cap in pixels for the building picture after its 1.5x scale-up.
		/// </summary>
		int          MAX_BUILD_TEXTURE_H = 160;

		CAWorkDisplayer               _dp_work;
		CAThumbAgent                  _thumb_agent_manager;
		CAThumbHOI                    _thumb_hoi;
		List<CAThumbAgent>            _list_thumb_agent_medical = new List<CAThumbAgent>();
		SelectorAgent                 _selector_agent;
		/// <summary>
		/// Starts at S1_NO_VIEW, which hides the upgrade button until SetContents sets a real
		/// status.
		/// </summary>
		CAHaven.ExcuteStatus          _upgradable = CAHaven.ExcuteStatus.S1_NO_VIEW;

		//===============================================================
		// static
		//===============================================================
		public static SelectorBuildLine New( CAUO_Building bd, Transform parent )
		{
			// A null building yields no row at all, so callers must check the result.
			if ( bd == null )
				return null;
			
			var line = GMonoBehaviour.New<SelectorBuildLine>( PREFAB, parent );
			// Only the building and its two ids are stored here; no visuals exist until
			// SetContents runs.
			line.SetBuilding( bd );
			return line;
		}
		public long    Id_Build { get; private set; }
		public long    Id_Haven { get; private set; }
		public CAUO_Building build { get; private set; }
		public CAHaven.ExcuteStatus upgradable
		{
			get => _upgradable;
			set
			{
				_upgradable = value;
				// Setting the status also restyles the button: S1 hides it, S6 shows it at full
				// alpha, and S2 to S5 show it at half alpha with its tween turned off. The button
				// stays clickable in these states, and OnClickUpgrade handles S5 itself.
				switch( _upgradable )
				{
				case CAHaven.ExcuteStatus.S1_NO_VIEW:
					btn_upgrade.ActiveOff();
					break;
				
				case CAHaven.ExcuteStatus.S2_LIMIT_MAX_COUNT:
				case CAHaven.ExcuteStatus.S3_VIEW_BUT_CANNOT_DO:
				case CAHaven.ExcuteStatus.S4_DO_BUT_NO_HAVE_PRICE:
				case CAHaven.ExcuteStatus.S5_EXCUTE_BUT_NO_WORKER:
				case CAHaven.ExcuteStatus.S6_EXCUTEABLE:
					btn_upgrade.ActiveOn();
					if ( btn_upgrade != null )
					{
						btn_upgrade.alpha = _upgradable == CAHaven.ExcuteStatus.S6_EXCUTEABLE ? 1 : 0.5f;
						if ( _upgradable != CAHaven.ExcuteStatus.S6_EXCUTEABLE )
							btn_upgrade.DisableButtonTween();
					}
					break;
				}
			}
		}
		public override bool isSelected
		{
			// Assignments are ignored, so the row never shows a selected state.
			set
			{
			}
		}
		public bool hasSubWindow
		{
			// True only after CreateSelectorAgent's screen-block callback has stored the picker,
			// not while it is still pending.
			get => _selector_agent != null;
		}
		public override void Dispose( EventManager evtm = null )
		{
			if ( _selector_agent != null )
			{
				_selector_agent.Dispose( eventManager );
			}
			_selector_agent = null;
			base.Dispose( evtm );
		}
		/// <summary>
		/// Returns the picker as it was before disposal, or null when none was open.
		/// </summary>
		public CAUIWindow RemoveSubWindow()
		{
			var win = _selector_agent;
			if ( _selector_agent != null )
				_selector_agent.Dispose( eventManager );
			_selector_agent = null;
			return win;
		}
		public override void Awake()
		{
			base.Awake();
			// The picture stays hidden until its texture finishes loading in OnChangeBuildThis.
			tx_build.ActiveOff();
			tx_manager_on.ActiveOff();
			btn_new_work.ActiveOff();
			eventManager.AddEventListener( btn_upgrade, EVENT_CLICK, OnClickUpgrade );
			eventManager.AddEventListener( btn_manager, EVENT_CLICK, OnClickButtonManager );
			
			// These listeners are on the shared user object, so they fire for every haven and
			// building; each handler filters by id.
			eventManager.AddEventListener( CAPlay.user, "OnBuildChangeList", OnChangeBuildList );
			eventManager.AddEventListener( CAPlay.user, "OnOperateWorkAdd", OnChangeOperateWork );
			eventManager.AddEventListener( CAPlay.user, "OnOperateWorkRemove", OnChangeOperateWork );
			eventManager.AddEventListener( CAPlay.user, "OnOperateWorkUpdate", OnChangeOperateWork );
			eventManager.AddEventListener( bg, EVENT_CLICK, OnClickThis );
			eventManager.AddEventListener( btn_new_work, EVENT_CLICK, OnClickNewWork );
		}
		void OnChangeBuildList( GEvent evt )
		{
			var haven = evt.GetValue<CAHaven>();
			if ( haven == null || haven.Id != Id_Haven )
				return;
			
			OnChangeManager();
		}

		void SetBuilding( CAUO_Building bd )
		{
			build = bd;
			Id_Build = bd != null ? bd.Id : 0;
			Id_Haven = bd != null ? bd.Id_Haven : 0;
		}
		public override void SetContents()
		{
			if ( build == null )
				return;
			
			var haven = CAPlay.GetHaven( Id_Haven );
			if ( haven == null )
				return;
			
			// The work display is built once per row; later SetContents calls reuse it and only
			// refresh the other parts.
			if ( build.isWorkable && _dp_work == null )
			{
				_dp_work = CAWorkDisplayer.New( build, transform );
				_dp_work.SetXY( 80, -78 );
				_dp_work.isViewArrow = false;
				GNGUI.AddDepth( _dp_work, 30 );
				// Exactly one of the work display and the new-work button is visible: the display
				// when work exists, the button when it does not. The OnChange listener keeps this
				// in step.
				btn_new_work.SetActive( !_dp_work.hasWork );
				_dp_work.SetActive( _dp_work.hasWork );
				eventManager.AddEventListener( _dp_work, "OnChange", ( ev ) =>
				{
					if ( _dp_work == null )
						return;
					
					btn_new_work.SetActive( !_dp_work.hasWork );
					_dp_work.SetActive( _dp_work.hasWork );
				});
			}
			
			upgradable = haven.CheckBuildUpgradable( build );
			
			OnChangeBuildThis();
			OnChangeMedical();
			OnChangeManager();
			OnChangeHOI();
		}
		void OnChangeBuildThis()
		{
			if ( build == null )
				return;

			lb_desc.ActiveOff();
			// HOL buildings reuse the manager slot to show their HOI thumb, so the slot is shown
			// for them even without UseManager.
			go_manager.SetActive( build.UseManager || build.Tgroup == BUILD_TGROUP.HOL );
			go_medical.SetActive( build.Tgroup == BUILD_TGROUP.HOSPITAL );
			for ( int i = 0; i < 4; i++ )
			{
				// Only as many medical frames as the building's SlotMedical are shown, so a value
				// of 2 shows frames 0 and 1.
				txs_medical[i].SetActive( i < build.SlotMedical );
			}
			if ( lb_name != null )
				lb_name.width = go_manager.GetActive() ? 165 : 215;
			
			lb_tier.SetText( build.Tier );
			
			if ( build.IsWonder )
			{
				lb_name.SetText( $"[{CALabel.GetColorText(CALabel.TextColor.wonder)}]{build.Name_Build}[-]" );
			}
			else
			{
				lb_name.SetText( build.Name_Build );
			}
			
			CAPlay.rsc.SetTextureFullPath( tx_build, build.ImgPathBuild, ( gtx ) =>
			{
				if ( !gtx.hasTexture )
					return;

				tx_build.SetTexture( gtx.texture );
				int w2 = (int) ( gtx.width * 1.5 );
				int h2 = (int) ( gtx.height * 1.5 );
				// The picture is scaled by 1.5 and then fitted to the height cap with its aspect
				// kept. A 120x200 image becomes 180x300, so the height is capped at 160 and the
				// width becomes 180*160/300 = 96. An 80x60 image becomes 120x90 and is used as is.
				tx_build.width = h2 > MAX_BUILD_TEXTURE_H ? (int)( w2 * ( ( (float) MAX_BUILD_TEXTURE_H ) / (float) h2 ) ) : w2; 
				tx_build.height = h2 > MAX_BUILD_TEXTURE_H ? MAX_BUILD_TEXTURE_H : h2; 
				tx_build.ActiveOn();
			});
		}
		void OnChangeOperateWork( GEvent evt )
		{
			var work = evt.GetValue<CAOP_Work>();
			// Only work whose WorkerId equals this building's id refreshes the medical thumbs.
			if ( work.WorkerId != Id_Build )
				return;
			OnChangeMedical();
		}
		void ClearMedicalThumbs()
		{
			if ( _list_thumb_agent_medical == null )
				return;

			foreach ( var agentthumb in _list_thumb_agent_medical )
			{
				agentthumb.Dispose( eventManager );
			}
			_list_thumb_agent_medical.Clear();
		}
		void OnChangeMedical()
		{
			if ( build == null || !build.config.isMedical )
				return;
			
			var haven = CAPlay.GetHaven( Id_Haven );
			if ( haven == null )
				return;

			if ( txs_medical == null )
				return;
			
			// The thumbs are rebuilt from scratch every time, so old ones are disposed first even
			// when the new list is null.
			var works = build.work_medical;
			ClearMedicalThumbs();
			if ( works == null )
				return;
			int i1 = 0;
			foreach ( var work in works )
			{
				// Agents beyond the number of frames are not shown.
				if ( i1 >= txs_medical.Length )
					break;
				
				var agent = haven.GetAgent( work.TargetId );
				var tx = txs_medical[i1];
				if ( tx == null )
					continue;
				var medi = CAThumbAgent.New( base.transform );
				medi.SetScales( 0.3125f );
				medi.SetAgent( agent );
				medi.isView_healing = medi.isView_fatigue = true;
				medi.isView_types = false;
				GNGUI.AddDepth( medi, 30 );
				medi.OnViewArea();
				// Each thumb is placed over its frame, so the frames only serve as position
				// markers.
				medi.transform.localPosition = tx.transform.localPosition;
				i1++;
				_list_thumb_agent_medical.Add( medi );
			}
		}
		void OnChangeManager()
		{
			if ( build == null || !build.config.UseManager )
				return;
			
			var haven = CAPlay.GetHaven( Id_Haven );
			if ( haven == null )
				return;
			
			tx_manager_on.ActiveOff();
			var agent = haven.GetAgentBuildManager( build );
			if ( agent != null && go_manager != null )
			{
				// If the same agent is still manager, the existing thumb is kept and nothing is
				// rebuilt.
				if ( _thumb_agent_manager != null && _thumb_agent_manager.agent == agent )
					return;
				
				if ( _thumb_agent_manager != null )
					_thumb_agent_manager.Dispose();
				var managerThumb = CAThumbAgent.New( base.transform );
				managerThumb.SetScales( 0.359375f );
				managerThumb.SetReleaseSelectedWhenClickOutside();
				managerThumb.DisableButtonMode();
				managerThumb.isView_types = managerThumb.isView_healing = managerThumb.isView_fatigue = managerThumb.isView_button = false;
				managerThumb.transform.localPosition = go_manager.transform.localPosition;
				managerThumb.SetAgent( agent );
				managerThumb.OnViewArea();
				GNGUI.AddDepth( managerThumb, 30 );
				_thumb_agent_manager = managerThumb;
			}
			else
			{
				if ( _thumb_agent_manager != null )
				{
					_thumb_agent_manager.Dispose();
					_thumb_agent_manager = null;
				}
				// With no manager set, this indicator appears when haven.HasBuildManagable returns
				// true for the building's group.
				tx_manager_on.SetActive( haven.HasBuildManagable( build.Tgroup ) );
			}
		}
		void OnChangeHOI()
		{
			if ( build == null || build.Tgroup != CA.BUILD_TGROUP.HOL )
				return;
			
			var haven = CAPlay.GetHaven( Id_Haven );
			if ( haven == null )
				return;

			// The HOI thumb is rebuilt only when the haven's HOI Tid changes.
			if ( _thumb_hoi != null && _thumb_hoi.hoi.Tid == haven.HOI.Tid )
				return;
			
			if ( _thumb_hoi != null )
				_thumb_hoi.Dispose();
			var t = CAThumbHOI.New( base.transform );
			t.SetScales( 0.359375f );
			t.SetHOI( haven.Id, haven.HOI );
			t.DisableButtonMode();
			t.transform.localPosition = go_manager.transform.localPosition;
			t.OnViewArea();
			GNGUI.AddDepth( t, 30 );
			_thumb_hoi = t;
		}
		void OnClickButtonManager( GEvent evt )
		{
			if ( build == null )
				return;
			
			// For HOL buildings the button opens the HOI change popup for the haven in view
			// instead of managing an agent.
			if ( build.Tgroup == BUILD_TGROUP.HOL )
			{
				var po = GMonoBehaviour.New<PopHOIChange>( "Scenes/Sim/Pop/PopHOIChange", CAPlay.trans );
				po.Init( CAPlay.view_haven_Id );
				po.BringForward(true);
				return;
			}
			
			if ( _thumb_agent_manager == null )
			{
				CreateSelectorAgent();
				return;
			}
			// Clicking works in two steps: the first click selects the manager thumb and shows a
			// context telling the user to click again to release, and the second click, with the
			// thumb still selected, sends the unset request.
			if ( _thumb_agent_manager.isSelected )
			{
				// The names are captured now so the toast shows the values from the time of the
				// click, even if the reply arrives later.
				var s_name_agent = _thumb_agent_manager.agent?.NameAgent ?? string.Empty;
				var s_name_build = build.Name_Build;
				CAPlay.net.Req_Build_ManagerUnset( build.Id )
				.Add( new CAWebResultCallBack( ( wrlt ) =>
				{
					if ( wrlt.CheckError() )
						return;
					
					CAToast.New( CAText.Get("BUILD_MANAGER_UNSET", s_name_agent, s_name_build), 240 );
				}) );
			}
			else
			{
				var agent = _thumb_agent_manager.agent;
				if ( agent == null )
					return;
				
				_thumb_agent_manager.isSelected = true;
				var ctxt = CAContext.New( _thumb_agent_manager, 45 );
				ctxt.SetAgent( agent, false );
				var ao = agent.skill_manager;
				ctxt.AddDescSkill( ao );
				ctxt.AddDesc( string.Empty );
				ctxt.AddDesc( CAText.Get("CLICK_TO_RELEASE_MANAGER"), "FF5555" );
			}
		}
		void CreateSelectorAgent()
		{
			// Guards against opening a second picker while one is already stored.
			if ( _selector_agent != null )
				return;
			
			dispatchEvent( "OnPrepareSubWindow" );
			var haven = CAPlay.GetHaven( Id_Haven );
			if ( haven == null )
				return;

			// When no agent in this haven can manage the building's group, a toast is shown and no
			// picker opens.
			if ( !haven.HasBuildManagable( build.Tgroup ) )
			{
				CAToast.New( CAText.Get("NO_AGENT_EXIST_FOR_MANAGER", build.Name_Build), 240 );
				return;
			}
			var sb = CAScreenBlock.New( CAPlay.trans, true );
			// The picker is created only when the screen block reports OnJobStart, so
			// _selector_agent stays null until then.
			eventManager.AddEventListener( sb, "OnJobStart", ( evt_screen ) =>
			{
				var sa = SelectorAgent.New( null );
				sb.SetTarget( sa );
				sa.window_view_position = CAUIWindow.VIEW_POSITION.RIGHT;
				sa.mode = SelectorAgent.MODE.MANAGE_SELECT;
				sa.Tgroup_Build = build.Tgroup;
				sa.view_mode = SelectorAgent.VIEW_MODE.LINE;
				sa.SetTitle( CAText.Get("TITLE_BUILD_MANAGER_SELECT", build.Name_Build) );
				sa.BringForward(true);
				// The picker lists the haven's agents with no attack range or type filter, and its
				// mode is set for choosing a manager.
				sa.SetList( Id_Haven, CONSTANT.ATTACK_RANGE.E0_NONE, CONSTANT.ATTACK_TYPE.E0_NONE );
				eventManager.AddEventListener( sa, "OnAgentSelect", OnSelectorAgentSelect );
				eventManager.AddEventListener( sa, "OnAgentCommand", OnSelectorAgentCommand );
				_selector_agent = sa;
			});
		}
		void OnSelectorAgentSelect( GEvent evt )
		{
		}
		void OnSelectorAgentCommand( GEvent evt )
		{
			if ( build == null )
				return;

			var agent = evt.GetValue<CAUO_Agent>();
			if ( agent == null )
				return;
			
			var s_name_agent = agent.NameAgent;
			var s_name_build = build.Name_Build;
			// The request is sent, and the picker is disposed right away without waiting for the
			// reply. On success the toast confirms the change, and the row updates through the
			// user events it listens for.
			CAPlay.net.Req_Build_ManagerSet( build.Id, agent.Id )
			.Add( new CAWebResultCallBack( ( wrlt2 ) =>
			{
				if ( wrlt2.CheckError() )
					return;
				
				CAToast.New( CAText.Get("BUILD_MANAGER_SET", s_name_agent, s_name_build), 240 );
			}) );
			
			if ( _selector_agent != null )
				_selector_agent.Dispose( eventManager );
			_selector_agent = null;
		}
		void OnClickUpgrade( GEvent evt )
		{
			if ( build == null )
				return;
			
			var haven = CAPlay.GetHaven( Id_Haven );
			if ( haven == null )
				return;

			// Only S5 gets a check before the popup opens. The code takes the creation configs
			// whose BeforeTid matches this building, uses the one with the lowest MinBdLv (for
			// levels 3 and 5 it uses 3), and needs a free BUILDER building for that level. If none
			// is found, an alert is shown and the popup does not open.
			if ( _upgradable == CAHaven.ExcuteStatus.S5_EXCUTE_BUT_NO_WORKER )
			{
				var listBeforeBD = CACFG_Create_Building.GetList().FindAll( ( ccbd ) => ccbd.BeforeTid == build.Tid );
				if ( listBeforeBD.Count > 0 )
				{
					listBeforeBD.Sort( ( s1,s2 ) => s1.MinBdLv.CompareTo( s2.MinBdLv ) );
					var ccbd = listBeforeBD[0];
					var buildDB = haven.GetBuildFreeFirst( CA.BUILD_TGROUP.BUILDER, ccbd.MinBdLv );
					if ( buildDB == null )
					{
						PopBasic.Alert( CAText.Get( "CREATE_NO_WORKER_TITLE" ), CAText.Get( "MSG_CANNOT_UPGRADE_BUILD", ccbd.MinBdLv ) );
						return;
					}
				}
			}
			// Every other status, and S5 when no matching config exists, goes straight to the
			// upgrade popup.
			PopCreate.NewForUpgrade( Id_Haven, SelectorCreate.MODE.build, build );
		}
		void OnClickThis( GEvent evt )
		{
			// Clicks on the row background are ignored while the manager picker is open.
			if ( hasSubWindow || build == null )
				return;

			CAContext.New( this )
			.SetBuild( build );
		}
		void OnClickNewWork( GEvent evt )
		{
			// The building is fetched fresh by its ids, and this local hides the cached field, so
			// the check uses the current workable state.
			var build = CAPlay.GetBuild( Id_Build, Id_Haven );
			if ( build == null || !build.isWorkable )
				return;

			CAUIUtil.DisplayBuildWorkSelector( transform, build );
		}
	}
}
