/*
 * Shows a popup announcing that an agent was newly obtained or upgraded, parented under
 * CAPlay.trans. Both static constructors share one prefab and differ only in the flag passed to
 * Init, which picks the title and effect, loads the agent's large image, opens a dialog and plays
 * a sound. While open the popup refreshes the name on agent updates, toggles a detail view from
 * its button, and disposes itself on close, taking any open detail view with it.
 */
using UnityEngine;
using Zenbenia.Unity;
using Zenbenia.Unity.IO;
using Zenbenia.Unity.NGUI;
using Zenbenia.Unity.Motion;
using Zenbenia.Unity.UI;
using CA.App;
using CA.App.Game;
using CA.App.UI;
using CA.Graphic;
using CA.Texts;

namespace CA.UI
{
	public class PopAgentNew : Zenbenia.Unity.GMonoBehaviour
	{
		private const string PREFAB = "UICommon/Popup/PopAgentNew";
		
		public UITexture tx_chr;
		public UILabel lb_name;
		public CAButton btn_view_detail;
		public CAButton btn_close;
		
		public GameObject go_title_new;
		public GameObject go_title_upgrade;
		
		public GameObject go_fx_new;
		public GameObject go_fx_upgrade;
		
		private ViewAgentDetail _view_detail;
		
		public CAUO_Agent agent { get; private set; }
		/// <summary>
		/// Yields 0 when no agent is set; OnAgentUpdate compares incoming ids against this value.
		/// </summary>
		public long Id_agent{ get{ return agent != null ? agent.Id : 0L; } }
		public bool isNew { get; private set; }
		
		protected static PopAgentNew New()
		{
			return GMonoBehaviour.New<PopAgentNew>( PREFAB, CAPlay.trans, null );
		}
		
		public static PopAgentNew NewAsAgentNew(CAUO_Agent ag)
		{
			PopAgentNew ret = New();
			ret.Init( ag, true );
			
			return ret;
		}
		public static PopAgentNew NewAsAgentUpgrade(CAUO_Agent ag)
		{
			PopAgentNew ret = New();
			ret.Init( ag, false );
			
			return ret;
		}
		
		public override void Dispose(EventManager evtm = null)
		{
			if (_view_detail != null)
			{
				_view_detail.Dispose();
				_view_detail = null;
			}
			
			base.Dispose(evtm);
		}
		
		public override void Awake ()
		{
			base.Awake ();
			
			GUnity.ActiveOff( tx_chr );
			
			eventManager.AddEventListener( CAPlay.user, "OnAgentUpdate", OnAgentUpdate );
			
			eventManager.AddEventListener( btn_view_detail, EVENT_CLICK, OnClickViewDetail );
			eventManager.AddEventListener( btn_close, EVENT_CLICK, delegate( GEvent ev ){ Dispose(); } );
		}
		
		private void Init(CAUO_Agent ag, bool bIsNew)
		{
			agent = ag;
			
			// 신규 얻기
			isNew = bIsNew;
			GUnity.SetActive( go_title_new, bIsNew );
			GUnity.SetActive( go_fx_new, bIsNew );
			
			// Both effect motions are created whichever effect is active, each scaling its object
			// from 0 to 1.
			GMotion m = GMotion.New( go_fx_new, 30, false );
			m.first_scales = 0;
			m.SetMotionScales( 1, 0.8f );
			// 강화
			GUnity.SetActive( go_title_upgrade, !bIsNew );
			GUnity.SetActive( go_fx_upgrade, !bIsNew );
			
			m = GMotion.New( go_fx_upgrade, 30, false );
			m.first_scales = 0;
			m.SetMotionScales( 1, 0.8f );
			
			
			GNGUI.SetText( lb_name, agent.NameAgentFull );
			
			GUnity.SetActive( tx_chr, false );

            string pic = CAPath.GetPathFullBigImage( ag.ImgName_Display_NoInjury, "png" );
			// The portrait stays hidden until the texture arrives; then it is shown and its tint
			// fades from black to white.
			CAPlay.rsc.SetTextureFullPath( tx_chr, pic, delegate(GLoaderTexture gtx) 
			{
				if (gtx.hasTexture)
				{					
					GUnity.SetActive( tx_chr, true );
					
					GMotion m1 = GMotion.New(tx_chr, 60, false);
					m1.first_color = new Color(0f, 0f, 0f);
					m1.SetMotionColorRGB( 1f, 1f, 1f, 0.0f );
				}
			}, 0,0,false );
			
			
			CACFG_Grp_Chr cfg = CACFG_Grp_Chr.Get( pic );
			
			if (cfg != null)
			{
				float scale = cfg.Scale;
				
				GUnity.SetScales( tx_chr, scale );
				// Offsets the texture by the scaled distance of FaceX and FaceY from 512, plus 140
				// in y: FaceX 400, FaceY 300 and Scale 0.5 give (112*0.5, -212*0.5+140) = (56,
				// 34).
				GUnity.SetXY( tx_chr,
				       (512.0f - cfg.FaceX) * scale,
				       (cfg.FaceY - 512.0f) * scale + 140 );
			}

			CATextDialog.NewDialog( transform, bIsNew ? CAD_DialogAgent.TYPE.GET : CAD_DialogAgent.TYPE.UPGRADE, ag, -55, 150, 600 );
			
			CAPlay.snd.SFXPlay( "Mus/ost_13_rewardA.mp3", CAPlay.snd.base_volume_bgm );
		}
		
		private void OnLoadChrImg(GLoaderTexture gtx)
		{
		}
		
		
		private void OnAgentUpdate( GEvent evt )
		{
			CAUO_Agent agpop = evt.GetValue<CAUO_Agent>();
			// Events without an agent, or for a different agent id, are ignored.
			if (agpop == null ||
				agpop.Id != this.Id_agent)
				return;
			
			GNGUI.SetText( lb_name, agpop.NameAgentFull );
		}
		
		private void OnClickViewDetail( GEvent evt )
		{
			// A second click closes the open detail view instead of opening another.
			if (_view_detail != null)
			{
				_view_detail.Dispose();
				_view_detail = null;
				return;
			}
			
			CAScreenBlock cbs = CAScreenBlock.New( CAPlay.trans, true );
			// The detail view is built only when the screen block raises OnJobStart, so
			// _view_detail stays null until then.
			eventManager.AddEventListener( cbs, "OnJobStart", delegate(GEvent evt_screen){
				GNGUI.BringForward( cbs, true );
				
				ViewAgentDetail view_ag = ViewAgentDetail.New( null );
				cbs.SetTarget( view_ag );
				
				view_ag.window_view_position = CAUIWindow.VIEW_POSITION.CENTER;
				
				view_ag.isSelfDispose = true;
				view_ag.isDisposeAtOnce = true;
				view_ag.SetAgent( agent );
				view_ag.SetToViewOnly();
				
				_view_detail = view_ag;
			});
		}
	}
}
