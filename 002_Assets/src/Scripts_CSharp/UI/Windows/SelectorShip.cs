/*
 * Implements a ship-picking window and the rows inside its list. SelectorShip wraps a
 * ViewListShip: it passes filter values (haven, fatigue, power, HP, agent limit) through to the
 * list and re-dispatches the list's selection events to its own listeners. A mode set through the
 * SetMode* methods decides what a command click does; in most modes the window then applies the
 * chosen item, cannon or agent and disposes itself. SelectorShipLine shows one ship with its
 * thumbnail, crew thumbnails, power and a progress bar while it is acting, transporting or
 * upgrading. Each row rebuilds its view when user events concern its ship, and four requirement
 * flags it computes together drive a dimming overlay.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Zenbenia;
using Zenbenia.Unity;
using Zenbenia.Unity.Motion;
using CaGameLib;

namespace CA.UI {
	/// <summary>
	/// 選択画面。艦船
	/// </summary>
	public class SelectorShip : CAUIWindow {
		private const string PREFAB="Scenes/Sim/Selector/SelectorShip";
		// components --------------------------------
		public UILabel lb_title;
		public GameObject go_top;
		public CAButton btn_close;
		public ViewListShip view_list;
		// multi-select ------------------------------
		public GameObject group_multi;
		public CAButton btn_multi_ok;
		public CAButton btn_multi_all;
		public CAButton btn_multi_repair;
		public UILabel lb_multi_count;
		// union x group -----------------------------
		public UILabel lb_fatigue;
		// private -----------------------------------
		private CACFG_Item_Use _src_set_item_use=null;
		private CACFG_Item_Canon _src_set_canon=null;
		private CAUO_Agent _src_set_agent=null;
		private CAUO_Item _src_use_item=null;
		static private CAWebResultCallBack bli=null;

		/// <summary>
		/// Window生成
		/// </summary>
		public static SelectorShip New(long l_Id_Haven,Transform parent=null) {
			if(parent==null) parent=CAPlay.trans;
			SelectorShip a=GMonoBehaviour.New<SelectorShip>(PREFAB,parent,null);
			a.Id_Haven=l_Id_Haven;
			return a;
		}

		/// <summary>
		/// These properties only forward to view_list; when it is missing, getters fall back to
		/// all, 0 or false and setters do nothing.
		/// </summary>
		public ViewListShip.LIST_MODE mode {
			get { return (view_list!=null)? view_list.mode: ViewListShip.LIST_MODE.all; }
			set { if(view_list!=null) view_list.mode=value; }
		}
		public long Id_Haven {
			get { return (view_list!=null)? view_list.Id_Haven: 0; }
			set { if(view_list!=null) view_list.Id_Haven=value; }
		}
		public int UseFatigue {
			get { return (view_list!=null)? view_list.UseFatigue: 0; }
			// Unlike the other setters, this one also writes the value into lb_fatigue, even when
			// view_list is missing.
			set {
				if(view_list!=null) view_list.UseFatigue=value;
				GNGUI.SetText(lb_fatigue,value);
			}
		}
		public int RequirePower {
			get { return (view_list!=null)? view_list.RequirePower: 0; }
			set {
				if(view_list!=null) view_list.RequirePower=value;
			}
		}
		public int LimitAgent {
			get { return (view_list!=null)? view_list.LimitAgent: 0; }
			set {
				if(view_list!=null) view_list.LimitAgent=value;
			}
		}
		public int AgentMin {
			get { return (view_list!=null)? view_list.AgentMin: 0; }
			set {
				if(view_list!=null) view_list.AgentMin=value;
			}
		}
		public int RequireShipHP {
			get { return (view_list!=null)? view_list.RequireShipHP: 0; }
			set {
				if(view_list!=null) view_list.RequireShipHP=value;
			}
		}

		public bool isMultiSelect {
			get { return (view_list!=null)? view_list.isMultiSelect: false; }
		}

		/// <summary>
		/// 解放
		/// </summary>
		public override void Dispose(EventManager evtm=null) {
			// The base dispose runs first, then the pending sources are cleared so the window
			// keeps no reference to the item, cannon or agent it was opened for.
			base.Dispose(evtm);
			_src_set_item_use=null;
			_src_set_canon=null;
			_src_set_agent=null;
			_src_use_item=null;
		}

		/// <summary>
		/// 初期化
		/// </summary>
		public override void Awake() {
			base.Awake();
			// The multi-select controls stay hidden until SetToMultiSelect turns them on.
			GUnity.ActiveOff(group_multi);
			// set localize
			GNGUI.SetText(lb_title,CAText.Get("SELECT_SHIP"));
			// link list --------------------------
			view_list.SetLinkWindow(this);
			// EVENTS -----------------------------
			eventManager.AddEventListener(view_list,EVENT_REMOVE_SUB_WINDOW,OnListRemoveSubWin);
			// Each list event is caught here and re-dispatched under the same name by this window,
			// so outside code listens to the window rather than to the list.
			eventManager.AddEventListener(view_list,"OnShipSelect",OnShipSelect);
			eventManager.AddEventListener(view_list,"OnShipCommand",OnShipCommand);
			eventManager.AddEventListener(view_list,"OnShipSelectMulti",OnShipSelectMulti);
			eventManager.AddEventListener(btn_close,EVENT_CLICK,OnClickClose);
		}

		/// <summary>
		/// 子Windowを消したらアピール
		/// </summary>
		private void OnListRemoveSubWin(GEvent evt) {
			// When a sub window opened from the list is removed, this window plays its appear
			// motion again unless it is already visible.
			if(!isAppear) StartAppear(false);
		}

		/// <summary>
		/// リストを再描画
		/// </summary>
		public void RefreshList() {
			if(view_list==null) return;
			view_list.RefreshList(true);
		}

		/// <summary>
		/// 複数選択モードに移行
		/// </summary>
		/// <param name="s_btn_text">確定ボタン文言</param>
		/// <param name="i_count_max">最大選択可能数</param>
		public void SetToMultiSelect(string s_btn_text,int i_count_max) {
			// Quietly does nothing when either the list or the confirm button is missing;
			// s_btn_text may be null and then falls back to the confirm text.
			if(view_list==null || btn_multi_ok==null) return;
			// default OK-Button text
			if(s_btn_text==null) {
				s_btn_text=CAText.Get("TEXT_CONFIRM");
			}
			// activate mulit-ok-button
			GUnity.ActiveOn(group_multi);
			btn_multi_ok.SetButtonText(s_btn_text);
			// pass to shiplist
			view_list.SetToMultiSelect(i_count_max,btn_multi_ok,btn_multi_all,lb_multi_count);

			// fit list to mulit-ok-button
			if(view_list.list_view!=null) {
				// Shrinks the list area to 470 so it fits above the multi-select buttons, then
				// recomputes the scroll limits for the new height.
				view_list.list_view.AreaHeight=470;
				view_list.list_view.RefreshPositionMax();
			}
			// 一括修理ボタンのEvent
			eventManager.AddEventListener(btn_multi_repair,EVENT_CLICK,(GEvent ev)=>{
				CAUIUtil.ShipRepairPrepare(Id_Haven);
			});
			// 修理が必要な艦船がなければ不可
			CAHaven hv=CAPlay.GetHaven(Id_Haven);
			// If the haven cannot be found, the method returns here and leaves the repair button
			// in its enabled look.
			if(hv==null) return;
			List<CAUO_Ship> als=hv.GetShipsNeedRepair();
			// With no ship needing repair, the button tween is disabled and the button is drawn at
			// half alpha; it stays visible.
			if(als.Count<=0) {
				btn_multi_repair.DisableButtonTween();
				btn_multi_repair.SetAlpha(0.5f,true);
			}
		}

		/// <summary>
		/// アイテム設置モードに移行
		/// </summary>
		public void SetModeSetItem(CACFG_Item_Use it_use) {
			// Each SetMode* method switches the list mode and keeps the source that OnShipCommand
			// applies to the chosen ship.
			mode=ViewListShip.LIST_MODE.set_item;
			_src_set_item_use=it_use;
		}
		/// <summary>
		/// カノン砲設置モードに移行
		/// </summary>
		public void SetModeSetCanon(CACFG_Item_Canon it_canon) {
			mode=ViewListShip.LIST_MODE.set_canon;
			_src_set_canon=it_canon;
		}
		/// <summary>
		/// エージェント設置モードに移行
		/// </summary>
		public void SetModeSetAgent(CAUO_Agent ag) {
			mode=ViewListShip.LIST_MODE.set_agent;
			_src_set_agent=ag;
		}
		/// <summary>
		/// アイテム使用モードに移行
		/// </summary>
		public void SetModeUseItem(CAUO_Item it) {
			mode=ViewListShip.LIST_MODE.use_item;
			_src_use_item=it;
		}

		/// <summary>
		/// 艦船選択時の挙動
		/// </summary>
		private void OnShipSelect(GEvent evt) {
			CAUO_Ship us=evt.GetValue<CAUO_Ship>();
			if(us==null) return;
			// Null ships are dropped; otherwise the ship is passed on unchanged.
			dispatchEvent("OnShipSelect",us);
		}
		/// <summary>
		/// 艦船コマンドボタン選択時の挙動
		/// </summary>
		private void OnShipCommand(GEvent evt) {
			CAUO_Ship us=evt.GetValue<CAUO_Ship>();
			if(us==null) return;
			// The event is dispatched before the mode is handled, so listeners see it even when
			// the window disposes itself just below.
			dispatchEvent("OnShipCommand",us);
			switch(mode) {
				case ViewListShip.LIST_MODE.set_item:
					// In the three set modes, the source is placed into an empty slot of the ship
					// and the window closes at once.
					CAUIUtil.SetItemToShipEmptySlot(us,_src_set_item_use);
					Dispose();
					break;
				case ViewListShip.LIST_MODE.set_canon:
					CAUIUtil.SetCanonToShipEmptySlot(us,_src_set_canon,true);
					Dispose();
					break;
				case ViewListShip.LIST_MODE.set_agent:
					CAUIUtil.SetAgentToShipEmptySlot(us,_src_set_agent);
					Dispose();
					break;
				case ViewListShip.LIST_MODE.use_item:
					// In use_item mode, the window stays open without sending anything when no
					// item was set, the haven is unknown, or the ship carries no agents.
					if(_src_use_item==null) return;
					CAHaven hvv=CAPlay.GetHaven(us.Id_Haven);
					if(hvv==null) return;
					int i_ag_count=hvv.GetAgentCountInShip(us.Id);
					if(i_ag_count<=0) return;
					// The request is sent and the window is disposed right away; the toast is
					// shown later by the callback, and only when CheckError reports no error.
					CAPlay.net.Req_Ship_ItemUse(_src_use_item.Id,us.Id).Add(new CAWebResultCallBack((CAWebResult wrlt)=>{
						if(wrlt.CheckError(false,false)) return;
						CAToast.New(CAText.Get("MSG_FATIGUE_RESTORE_RESULT_ITEM"),240);
					}));
					Dispose();
					break;
				// In other modes only the event is dispatched and the window stays open.
				default:
					break;
			}
		}
		/// <summary>
		/// 艦船トグルボタン処理
		/// </summary>
		private void OnShipSelectMulti(GEvent evt) {
			List<CAUO_Ship> als=evt.GetValue<List<CAUO_Ship>>();
			if(als==null) return;
			// The list of toggled ships is forwarded as is; a null list is dropped.
			dispatchEvent("OnShipSelectMulti",als);
		}

		/// <summary>
		/// バックボタンで小窓を閉じる処理を上書き
		/// </summary>
		public override CAUIWindow OnBackbutton() {
			// The back button first closes a sub window opened by the list and returns it; only
			// when there is none does the base back handling run.
			if(view_list!=null) {
				CAUIWindow cw=view_list.RemoveSubWindow();
				if(cw!=null) return cw;
			}
			return base.OnBackbutton();
		}

		/// <summary>
		/// CLOSEイベント
		/// </summary>
		public void OnClickClose(GEvent evt) {
			// When a mother window exists, the close goes through its back handling, so the mother
			// decides what closes; otherwise this window handles it.
			if(window_mother!=null) {
				window_mother.OnBackbutton();
			} else {
				OnBackbutton();
			}
		}
	}

	/// <summary>
	/// 選択画面。艦船リストの中の行
	/// </summary>
	public class SelectorShipLine:SelectorLine {
		public const string PREFAB="Scenes/Sim/Selector/SelectorShipLine";
		// components --------------------------------
		public GameObject go_front_off;
		public UILabel lb_ship_name;
		public UILabel lb_power;
		public GameObject go_RightInfo;
		public GameObject vitality;
		public GameObject go_thumb_place;
		// 艦船Thumbnail
		private CAThumbShip _thumb_ship;
		// エージェントThumbnail
		private CAThumbAgent[] _list_thumb_agents=new CAThumbAgent[CAUO_Ship.MAX_AGENT_IN_SHIP];
		/// <summary>
		/// Starts at MAX_AGENT_IN_SHIP entries but is replaced by whatever array GetAgentIdsInShip
		/// returns, so SetContents checks its length before indexing.
		/// </summary>
		private long[] _agent_ids_in_ship=new long[CAUO_Ship.MAX_AGENT_IN_SHIP];
		// 行動中の時に出るBar
		public GameObject go_acting;
		public UILabel lb_name_acting;
		public UILabel lb_time_acting;
		/// <summary>
		/// Full width of the progress gauge; UpdateTimeRemain scales it by the progress rate.
		/// </summary>
		private const float W_GAUGE_ACT=230;
		public UITexture tx_gauge_acting;
		// multi-select -------------------------
		public UITexture tx_multi_selected;
		public UITexture tx_selected_main;
		public UITexture tx_selected;
		public UILabel lb_multi_selected;
		// Static -------------------------
		private readonly int _frame_refresh=30;
		private const float SECONDS_REFRESH_TERM=0.5f;
		protected int _frame_refresh_remain=0;
		// private ------------------------------
		override public bool isSelected {
			set {
				// The vitality display appears only for selected rows whose ship is neither acting
				// nor upgrading.
				GUnity.SetActive(vitality,value && !(isActing || isUpgrading));
			}
		}
		private float _x_command_button=0f;
		override public bool isViewCommandButton {
			set {
				// The command button and the right-hand info swap places, and a busy ship shows
				// neither; when the button appears, it is reset to x -156 and moved toward
				// _x_command_button.
				base.isViewCommandButton=value && !(isActing || isUpgrading);
				GUnity.SetActive(go_RightInfo,!value && !(isActing || isUpgrading));
				if(value && commandButton!=null && isActing==false && isUpgrading==false) {
					GMotion.RemoveAllMotion(commandButton);
					commandButton.SetX(-156);
					GMotion.New(commandButton,8,false).SetMotionX(_x_command_button,0.5f);
				}
			}
		}
		// properties -------------
		public CAUO_Ship ship { get; private set; }
		public long Id_Ship { get { return (ship!=null)? ship.Id: 0; } }
		public long Id_Haven { get { return (ship!=null)? ship.Id_Haven: 0; } }
		public bool isActing { get { return (ship!=null)? ship.isActing: false; } }
		public bool isUpgrading { get { return (ship!=null)? ship.isUpgrading: false; } }

		// union x group ------------------------------
		public CAButton btn_command_normal,btn_command_with_fatigue;
		public UILabel lb_fatigue;
		private int _FatigueNeed=0;
		public int FatigueNeed {
			get { return _FatigueNeed; }
			set {
				_FatigueNeed=value;
				// The chosen variant takes over the active state of the old command button, so
				// commandButton must already be set before the first assignment.
				bool b_active=commandButton.GetActive();
				commandButton=(_FatigueNeed>0)? btn_command_with_fatigue: btn_command_normal;
				// The fatigue variant sits at x 139 and the normal one at 170; both are hidden
				// first, then only the chosen one is restored.
				_x_command_button=(_FatigueNeed>0)? 139: 170;
				btn_command_normal.ActiveOff();
				btn_command_with_fatigue.ActiveOff();
				commandButton.SetActive(b_active);
				GNGUI.SetText(lb_fatigue,value);
			}
		}
		public int FatigueRestoreSphere { get; private set; }

		// union x group ------------------------------
		private bool _isInsufficientFatigue=false;
		public bool isInsufficientFatigue {
			get { return _isInsufficientFatigue; }
			set {
				_isInsufficientFatigue=value;
				// Each of the four flag setters stores its own flag and then recomputes the
				// overlay from all four, so the overlay shows while any one of them is true.
				GUnity.SetActive(go_front_off,
					_isInsufficientPower || _isInsufficientFatigue ||
					_isLimitAgent || _isInsufficientShipHP);
			}
		}
		public int RequirePower { get; set; }
		private bool _isInsufficientPower=false;
		public bool isInsufficientPower {
			get { return _isInsufficientPower; }
			set {
				_isInsufficientPower=value;
				GUnity.SetActive(go_front_off,
					_isInsufficientPower || _isInsufficientFatigue ||
					_isLimitAgent || _isInsufficientShipHP);
			}
		}
		public int RequireShipHP { get; set; }
		private bool _isInsufficientShipHP=false;
		public bool isInsufficientShipHP {
			get { return _isInsufficientShipHP; }
			set {
				_isInsufficientShipHP=value;
				GUnity.SetActive(go_front_off,
					_isInsufficientPower || _isInsufficientFatigue ||
					_isLimitAgent || _isInsufficientShipHP);
			}
		}
		public int LimitAgent { get; set; }
		private bool _isLimitAgent=false;
		public bool isLimitAgent {
			get { return _isLimitAgent; }
			set {
				_isLimitAgent=value;
				GUnity.SetActive(go_front_off,
					_isInsufficientPower || _isInsufficientFatigue ||
					_isLimitAgent || _isInsufficientShipHP);
			}
		}

		/// <summary>
		/// 解放
		/// </summary>
		public override void Dispose(EventManager evtm=null) {
			base.Dispose();
			_thumb_ship=null;
			_list_thumb_agents=null;
		}

		/// <summary>
		/// 初期セットアップ
		/// </summary>
		public override void Awake() {
			base.Awake();
			// The fatigue variant starts hidden and the normal command button is used until
			// FatigueNeed is set above 0.
			btn_command_with_fatigue.ActiveOff();
			line_size_half=55;
			// EventRegister ---------------
			// 艦船更新Event
			eventManager.AddEventListener(CAPlay.user,"OnShipUpdate",OnUpdateShip);
			// 所属エージェント変更
			eventManager.AddEventListener(CAPlay.user,"OnAgentChangeList",OnChangeAgentList);
			// 作戦 Add / Remove / Update
			eventManager.AddEventListener(CAPlay.user,"OnOperateActingAdd",OnActingChangeList);
			// Add, remove and update of operations all go to the same handler, which rebuilds the
			// row when the operation concerns its ship.
			eventManager.AddEventListener(CAPlay.user,"OnOperateActingRemove",OnActingChangeList);
			eventManager.AddEventListener(CAPlay.user,"OnOperateActingUpdate",OnActingChangeList);
			// 輸送 Add / Remove / Update
			eventManager.AddEventListener(CAPlay.user,"OnOperateTransportAdd",OnTransportChangeList);
			eventManager.AddEventListener(CAPlay.user,"OnOperateTransportRemove",OnTransportChangeList);
			eventManager.AddEventListener(CAPlay.user,"OnOperateTransportUpdate",OnTransportChangeList);
			// 作業 Add / Remove / Update
			eventManager.AddEventListener(CAPlay.user,"OnOperateWorkAdd",OnOperateWorkAddorRemove);
			eventManager.AddEventListener(CAPlay.user,"OnOperateWorkRemove",OnOperateWorkAddorRemove);

			// View Depth -----------------
			RefreshDepth();

			// IsSelcted --------------------------------------
			go_front_off.ActiveOff();
			tx_multi_selected.ActiveOff();
		}

		/// <summary>
		/// 選択ボタンのTEXTを変更
		/// </summary>
		public override void SetCommandButtonText(string s) {
			if(btn_command_normal!=null) btn_command_normal.SetButtonText(s);
			if(btn_command_with_fatigue!=null) btn_command_with_fatigue.SetButtonText(s);
		}

		/// <summary>
		/// 奥行を合わせる
		/// </summary>
		private void RefreshDepth() {
			// Gives the overlay a much higher depth offset (1002) than the thumbnails receive
			// (100), so the overlay draws over them.
			GNGUI.AddDepth(go_front_off,1002);
		}

		/// <summary>
		/// 複数選択フラグONの時になされる処理
		/// </summary>
		/// <param name="bSelected">複数選択フラグがON</param>
		public void SetMultiSelected(bool bSelected,bool bSelectedAsMain) {
			tx_multi_selected.SetActive(bSelected);
			if(bSelected) {
				// The main pick is labelled as leader and shows the main texture; other picks show
				// the plain selected texture. The colour is set with NGUI bracket markup.
				string s_txt=(bSelectedAsMain)?
					"[85EFFF]"+CAText.Get("SHIP_LEADER")+"[-]"
					: "[85EFFF]"+CAText.Get("TEXT_SELECTED")+"[-]";
				GNGUI.SetText(lb_multi_selected,s_txt);
				tx_selected_main.SetActive(bSelectedAsMain);
				tx_selected.SetActive(!bSelectedAsMain);
			} else {
				tx_selected_main.ActiveOff();
				tx_selected.ActiveOff();
			}
		}

		/// <summary>
		/// 作戦の増減
		/// </summary>
		private void OnActingChangeList(GEvent evt) {
			CAOP_Acting oa=evt.GetValue<CAOP_Acting>();
			// Ignores operations on other ships; if this row has a view, the flag is cleared and
			// OnViewArea is called again to refresh it.
			if(oa==null || oa.ShipId!=Id_Ship) return;
			// Refresh View
			if(_hasView) {
				_hasView=false;
				OnViewArea();
			}
		}
		/// <summary>
		/// 輸送の増減
		/// </summary>
		private void OnTransportChangeList(GEvent evt) {
			CAOP_Transport ort=evt.GetValue<CAOP_Transport>();
			if(ort==null || ort.ShipId!=Id_Ship) return;
			// Refresh View
			if(_hasView) {
				_hasView=false;
				OnViewArea();
			}
		}
		/// <summary>
		/// 建造の増減
		/// </summary>
		private void OnOperateWorkAddorRemove(GEvent evt) {
			CAOP_Work owk=evt.GetValue<CAOP_Work>();
			// Only ship-upgrade work whose target is this ship triggers a refresh.
			if(owk==null || !owk.isShipUpgrade || owk.TargetId!=Id_Ship) return;
			// Refresh View
			if(_hasView) {
				_hasView=false;
				OnViewArea();
			}
		}

		/// <summary>
		/// 艦船をセットする
		/// </summary>
		public void SetShip(CAUO_Ship dt) {
			// The ship is stored even when its haven is unknown or its id is not positive, but
			// crew thumbnails and the view are then left as they were.
			ship=dt;
			// 艦船所属のエージェントを確認
			CAHaven hv=CAPlay.GetHaven(Id_Haven);
			if(hv==null || Id_Ship<=0) return;
			RefreshThumbAgents(hv);
			// Refresh View
			if(_hasView) {
				_hasView=false;
				OnViewArea();
			}
		}

		/// <summary>
		/// 艦船更新時
		/// </summary>
		private void OnUpdateShip(GEvent e) {
			CAUO_Ship us=e.GetValue<CAUO_Ship>();
			if(us==null || us.Id!=Id_Ship) return;
			ship=us;
			// Refresh View
			if(_hasView) {
				_hasView=false;
				OnViewArea();
			}
		}
		private void OnChangeAgentList(GEvent e) {
			CAHaven hv=e.GetValue<CAHaven>();
			// Reacts only to crew changes in this ship's haven, and only once a real ship is set.
			if(hv==null || hv.Id!=Id_Haven) return;
			// このship上のagentを引数に
			if(Id_Ship<=0) return;
			RefreshThumbAgents(hv);
			// Refresh View
			if(_hasView) {
				_hasView=false;
				OnViewArea();
			}
		}

		/// <summary>
		/// エージェント所属が変わった時のThumbnail更新
		/// </summary>
		private void RefreshThumbAgents(CAHaven hv) {
			// Array Equals compares references, so the loop runs whenever a new array comes back.
			// Each thumbnail whose agent differs is unhooked, shrunk to nothing and cleared, and
			// SetContents builds the replacement. Example: ids [5,7] against thumbnails for [5,9]
			// clear slot 1 only.
			long[] al_agents=hv.GetAgentIdsInShip(Id_Ship,null);
			if(!_agent_ids_in_ship.Equals(al_agents)) {
				for(int i=0;i<al_agents.Length;i++) {
					long l_id_agent=al_agents[i];
					CAThumbAgent othc=_list_thumb_agents[i];
					// existが同じならスルー
					if(othc==null || othc.Id_Agent==l_id_agent) continue;
					// 前のThumbnailをremove
					eventManager.RemoveEventListener(othc);
					GMotion.New(othc,5,true).SetMotionScales(0,0);
					_list_thumb_agents[i]=null;
				}
			}
			_agent_ids_in_ship=al_agents;
		}

		/// <summary>
		/// 情報を反映する
		/// </summary>
		override public void SetContents() {
			if(ship==null) return;
			CAHaven hv=CAPlay.view_haven;
			if(hv==null) return;
			GNGUI.SetText(lb_ship_name,ship.NameShip);
			// 艦船Thumb
			if(_thumb_ship==null) {
				// The ship thumbnail is created once per row; later calls only refresh the labels
				// and crew around it.
				CAThumbShip otc=GMonoBehaviour.New<CAThumbShip>("Scenes/Sim/Thumb/CAThumbShip",transform,null);
				otc.SetScales(0.664062500f); // 170/256
				otc.SetXY(-181.7f,0);
				otc.isView_tier=true;
				otc.SetShip(ship);
				otc.DisableButtonMode();
				otc.OnViewArea();
				_thumb_ship=otc;
				GNGUI.AddDepth(otc,100);
			}
			// エージェント関連
			int i_fat_min=int.MaxValue;
			long lv=hv.GetShipTotalPower(ship);
			int i_count_agent_in_ship=0;
			FatigueRestoreSphere=0;
			for(int i=0;i<CAUO_Ship.MAX_AGENT_IN_SHIP;i++) {
				// Slots beyond the returned id array count as empty.
				CAUO_Agent oag=(i<_agent_ids_in_ship.Length)? CAPlay.GetAgent(_agent_ids_in_ship[i],Id_Haven): null;
				// 疲労度
				if(oag!=null) {
					i_count_agent_in_ship++;
					i_fat_min=Math.Min(i_fat_min,oag.Fatigue);
					if(oag.Fatigue<oag.FatigueMax) {
						// Each agent below its maximum adds ceil(missing/6). Example: FatigueMax
						// 100 and Fatigue 85 give 15/6 = 2.5, rounded up to 3.
						FatigueRestoreSphere+=(int)Math.Ceiling((oag.FatigueMax-oag.Fatigue)/6d);
					}
				}
				// エージェントthumb
				CAThumbAgent otc=_list_thumb_agents[i];
				if(otc==null && oag!=null) {
					otc=CAThumbAgent.New(go_thumb_place.transform);
					// Slots are placed right to left, 57 apart: slot 0 at x 197, slot 1 at 140.
					// Each starts at scale 0.1 and is animated up to 0.375.
					otc.SetXY(197-57*i,26);
					otc.isView_healing=true;
					otc.isView_types=false;
					otc.isView_fatigue=true;
					otc.SetAgent(oag);
					otc.DisableButtonMode();
					otc.OnViewArea();
					otc.SetScales(0.1f);
					GMotion.New(otc,5,false).SetMotionScales(0.375f,-1);
					_list_thumb_agents[i]=otc;
					GNGUI.AddDepth(otc,100);
				} else if(otc!=null && oag==null) {
					otc.Dispose();
					_list_thumb_agents[i]=null;
				}
			}
			GNGUI.SetText(lb_power,CAG.FormatNum(lv));
			// The crew thumbnails are drawn at half size while the ship is busy, making room for
			// the progress bar.
			go_thumb_place.SetScales((ship.isActing || ship.isTransport || ship.isUpgrading)? 0.5f: 1);
			if(go_RightInfo.GetActive()) {
				if(ship.isActing || ship.isTransport || ship.isUpgrading) {
					go_RightInfo.ActiveOff();
				}
			}
			go_acting.SetActive(ship.isActing || ship.isTransport || ship.isUpgrading);
			// エラー確認
			if(ship.isUpgrading) {
				// 工作中
				CAOP_Work o_work=ship.upgrading;
				isViewCommandButton=false;
				isSelected=false;
				GNGUI.SetText(lb_name_acting,CAText.Get("NAME_SHIP_UPGRADING",CACFG.GetName(o_work.TargetTid)));
			} else if(ship.isActing) {
				// 行動中
				CAOP_Acting o_acting=ship.acting;
				isViewCommandButton=false;
				isSelected=false;
				string s_nm_act="";
				// Hunting and dispatch wrap the activity name in their own text, and other
				// activity types show the bare name.
				switch(o_acting.ActType) {
				case CaGameLib.CONSTANT.ACT_TYPE.HUNTING:
					s_nm_act=CAText.Get("NAME_ACTING_HUNT",CACFG.GetName(o_acting.ActTid));
					break;
				case CaGameLib.CONSTANT.ACT_TYPE.DISPATCH:
					s_nm_act=CAText.Get("NAME_ACTING_DISPATCH",CACFG.GetName(o_acting.ActTid));
					break;
				default:
					s_nm_act=CACFG.GetName(o_acting.ActTid);
					break;
				}
				GNGUI.SetText(lb_name_acting,s_nm_act);
			} else if(ship.isTransport) {
				// 輸送中
				isViewCommandButton=false;
				isSelected=false;
				GNGUI.SetText(lb_name_acting,CAText.Get("TEXT_TRANSPORTING"));
			}
			RefreshDepth();
			// ========================================
			// 以下、エラー系のチェック
			// ========================================
			isInsufficientFatigue=(FatigueNeed>0 && i_fat_min<FatigueNeed);
			// A requirement of 0 disables its check. Example: RequirePower 5000 with a total power
			// of 4200 sets the flag. The agent check fails when the ship carries more agents than
			// LimitAgent.
			isInsufficientPower=(RequirePower>0 && lv<RequirePower);
			isInsufficientShipHP=(RequireShipHP>0 && ship.Hp<RequireShipHP);
			isLimitAgent=(LimitAgent>0 && i_count_agent_in_ship>LimitAgent);
		}
		/// <summary>
		/// クリックによるイベント
		/// </summary>
		public void OnClickThis() { dispatchEvent("OnShipSelect",ship); }
		/// <summary>
		/// Both clicks send this row's ship to the list, and SelectorShip re-dispatches them under
		/// the same names.
		/// </summary>
		public void OnClickCommand() { dispatchEvent("OnShipCommand",ship); }

		/// <summary>
		/// 秒数での更新
		/// </summary>
		public override void Update() {
			base.Update();
			// The counter starts at 0, so the first frame refreshes at once; after that it is
			// reset to 30, giving one refresh every 30 frames.
			if((_frame_refresh_remain-=1)>0) return;
			_frame_refresh_remain=_frame_refresh;
			UpdateTimeRemain();
		}
		/// <summary>
		/// 各Gauge,残り時間
		/// </summary>
		protected void UpdateTimeRemain() {
			if(ship==null) return;
			// Idle ships keep whatever the bar last showed.
			if(!ship.isActing && !ship.isUpgrading && !ship.isTransport) return;
			float f_rate=0;
			int sec_remain=0;
			bool b_complete=false;
			if(ship.isUpgrading) {
				f_rate=ship.upgrading.rate_progress;
				sec_remain=ship.upgrading.remain_sec;
				b_complete=ship.upgrading.isComplete;
			} else if(ship.isActing) {
				f_rate=ship.acting.rate_progress;
				sec_remain=ship.acting.remain_sec;
				b_complete=ship.acting.isComplete;
			} else if(ship.isTransport) {
				f_rate=ship.transport.rate_progress;
				sec_remain=ship.transport.remain_sec;
				b_complete=ship.transport.isComplete;
			}
			// Gauge Update
			if(tx_gauge_acting!=null) tx_gauge_acting.width=System.Math.Min((int)W_GAUGE_ACT,(int)(W_GAUGE_ACT*f_rate));
			// Once the job reports complete, the completion text replaces the remaining time.
			GNGUI.SetText(lb_time_acting,(b_complete)? CAText.Get("COMPLETE_JOB"): CAG.FormatTime(sec_remain,"-"));
		}
	}
}
