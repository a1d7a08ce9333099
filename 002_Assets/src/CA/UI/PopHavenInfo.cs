/*
 * Drives the haven information popup: a header with tier, name, the haven's HOI texture and the
 * user's representative agent, plus three detail pages navigated by buttons, swipes and indicator
 * dots. Awake wires every button and subscribes to user, haven and network events. Init must then
 * be called with a haven id, which it stores, forwards to each page and uses for the first render.
 * Side buttons open dialogs for renaming the user or haven, choosing a representative agent,
 * changing the HOI and extending the haven. Each of these ends in a CAPlay.net request whose
 * result comes back through callbacks or OnRecvWebData.
 */
using System.Collections.Generic;
using UnityEngine;
using CaGameLib;
using CA;
using CA.LIB;
using CA.UI;
using CA.ServerData;
using CA.App;
using CA.Map;
using Zenbenia;
using Zenbenia.Json;
using Zenbenia.Unity;
using Zenbenia.Unity.Motion;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Ionic.Zip;

using static Zenbenia.Unity.GMonoBehaviour;


namespace CA.UI {
	public class PopHavenInfo : GMonoBehaviour {
		public const string PREFAB = "Scenes/Sim/Pop/PopHavenInfo" ;
		/// <summary>
		/// The page count is shared by go_pages, tx_dots and the paging bounds, so both arrays are
		/// read at indices 0 to MAX_PAGE - 1.
		/// </summary>
		const int MAX_PAGE = 3 ;
		public CAButton btn_close ;
		public UILabel lb_tier ;
		public UILabel lb_name_haven ;
		public CAButton btn_page_prev ;
		public CAButton btn_page_next ;
		public UITexture tx_hoi ;
		public CAButton btn_change_hoi ;
		public UITexture tx_repre_agent ;
		public CAButton btn_change_repre_agent ;
		public CAButton btn_name_change_user ;
		public CAButton btn_name_change_haven ;
		public CAButton btn_council ;
		public CAButtonWithCount btn_haven_extend ;
		public UITexture tx_bg ;
		public HavenInfo.PopHavenInfoPage[] go_pages = new HavenInfo.PopHavenInfoPage[MAX_PAGE] ;
		public UITexture[] tx_dots = new UITexture[MAX_PAGE] ;

		/// <summary>
		/// Index of the visible page, kept between 0 and MAX_PAGE - 1 by the prev and next
		/// handlers.
		/// </summary>
		int _page = 0 ;

		public static PopHavenInfo New(Transform parent_transform, string name_of_object = null) {
			return LoadResource<PopHavenInfo>(PREFAB, parent_transform, name_of_object) ;
		}

		/// <summary>
		/// Set once a haven extension request succeeds; nothing in this class clears it.
		/// </summary>
		public bool hasHavenExtend { get; private set ; }
		public long Id_Haven { get; private set ; }

		public override void Awake () {
			base.Awake() ;

			CAPlay.rsc.SetTexture(tx_bg, "Etc/bg_hol_blured.jpg") ;

			// The HOI texture stays hidden until OnChangeHaven has a loaded image to fade in.
			GUnity.ActiveOff(this.tx_hoi) ;

			eventManager.AddEventListener(this.btn_close, EVENT_CLICK, OnClickClose) ;
			eventManager.AddEventListener(this.btn_page_prev, EVENT_CLICK, OnClickPagePrev) ;
			eventManager.AddEventListener(this.btn_page_next, EVENT_CLICK, OnClickPageNext) ;
			eventManager.AddEventListener(this.btn_change_hoi, EVENT_CLICK, OnClickChangeHOI) ;
			eventManager.AddEventListener(this.btn_change_repre_agent, EVENT_CLICK, OnClickChangeRepreAgent) ;
			eventManager.AddEventListener(this.btn_name_change_user, EVENT_CLICK, OnClickNameChangeUser) ;
			eventManager.AddEventListener(this.btn_name_change_haven, EVENT_CLICK, OnClickNameChangeHaven) ;
			eventManager.AddEventListener(this.btn_haven_extend, EVENT_CLICK, OnClickHavenExtend) ;
			eventManager.AddEventListener(this.btn_council, EVENT_CLICK, OnClickCouncil) ;
			// User and haven events let the popup redraw when data changes while it is open; web
			// responses are filtered in OnRecvWebData.
			eventManager.AddEventListener(CAPlay.user, "OnUserChange", OnChangeUser) ;
			eventManager.AddEventListener(CAPlay.user, "OnHavenUpdate", OnChangeHaven) ;
			eventManager.AddEventListener(CAPlay.net, "OnWebResponse", OnRecvWebData) ;

			// Drag and touch share one screen area, which lets OnGTouchUp read dragSpeedX for
			// swiping between pages.
			this.areaGDrag = new GScreenArea(688, 451, -203, 255) ;
			this.areaGTouch = new GScreenArea(688, 451, -203, 255) ;
		}

		/// <summary>
		/// The id must be stored before the pages are initialized and before OnChangeHaven(null),
		/// which looks the haven up by Id_Haven and ignores any other.
		/// </summary>
		public void Init(long l_Id_Haven) {
			this.Id_Haven = l_Id_Haven ;
			// The council button is only dimmed and stripped of its tween; it still takes clicks,
			// which OnClickCouncil answers with an alert.
			btn_council.DisableButtonTween() ; btn_council.alpha = 0.75f ;
			for ( int i = 0 ; i < MAX_PAGE ; i++ ) {
				if ( this.go_pages[i] != null ) {
					this.go_pages[i].Init(l_Id_Haven) ;
				}
			}
			RefreshRepreAgent() ;
			OnChangeHaven(null) ;
			SetSubButtons() ;
			
			CAUISimTalkChecker.New(ServerData.CASD_Script.MENU.haven) ;
		}

		/// <summary>
		/// Dims the rename buttons while their cooldown day count is positive, and shows how many
		/// size steps remain before the user's maximum; for example MaxHavenSize 8 and Size 6 show
		/// 2 on the extend button. Nothing here resets alpha once a button is dimmed.
		/// </summary>
		void SetSubButtons() {
			var haven = CAPlay.GetHaven(Id_Haven) ;

			if ( CAPlay.user.RenameDay > 0 ) {
				btn_name_change_user.DisableButtonTween() ; btn_name_change_user.alpha = 0.75f ;
			}
			if ( haven.RenameDay > 0 ) {
				btn_name_change_haven.DisableButtonTween() ; btn_name_change_haven.alpha = 0.75f ;
			}
			var i_extendable = CAPlay.user.MaxHavenSize - haven.Size ;
			btn_haven_extend.SetCount(i_extendable, CAIndicatorNewCount.Color.orange) ;
			if ( i_extendable <= 0 ) {
				btn_haven_extend.DisableButtonTween() ; btn_haven_extend.alpha = 0.75f ;
			}
		}
		void RefreshRepreAgent() {
			// Without a representative agent the texture is cleared, so an earlier thumbnail does
			// not linger.
			if ( CAPlay.user.hasRepreAgent ) {
				CAPlay.rsc.SetTextureFullPath(this.tx_repre_agent, CAPlay.user.ImgPathThumb) ;
			}
			else {
				this.tx_repre_agent.mainTexture = null ;
			}
		}

		void OnChangeUser(GEvent ev = null) {
			RefreshRepreAgent() ;
			RefreshPage() ;
			SetSubButtons() ;
		}
		/// <summary>
		/// Takes the haven from the event or, when called directly, looks it up; events for other
		/// havens are ignored, so the popup only follows its own haven.
		/// </summary>
		void OnChangeHaven(GEvent ev = null) {
			CAHaven haven = ev != null ? ev.GetValue<CAHaven>() : CAPlay.GetHaven(Id_Haven) ;
			if ( haven == null || haven.Id != Id_Haven ) {
				return ;
			}

			lb_tier.SetText(haven.tier) ;
			lb_name_haven.SetText(haven.Name) ;
			if ( haven.HOI != null ) {
				// The image starts black and GMotion runs its color toward 1,1,1, so a newly
				// loaded HOI fades in; if the load yields no texture, nothing is shown.
				CAPlay.rsc.SetTextureBigImage(this.tx_hoi, haven.HOI.Tid, (gtx) => {
					if ( gtx.hasTexture ) {
						GUnity.ActiveOn(this.tx_hoi) ;
						this.tx_hoi.SetColor(new Color(0, 0, 0)) ;
						GMotion.New(this.tx_hoi, 30).SetMotionColorRGB(1,1,1,0) ;
					}
				}) ;
			}
			SetSubButtons() ;
			// RefreshPage also calls OnChangeHaven on the visible page, so the page contents
			// follow the header.
			RefreshPage() ;
		}

		void OnClickPagePrev(GEvent evt = null) {
			// Stops at the first page instead of wrapping; RefreshPage still runs to resync the
			// view.
			if ( _page > 0 ) {
				_page-- ;
			}
			RefreshPage() ;
		}
		void OnClickPageNext(GEvent evt = null) {
			if ( _page < MAX_PAGE - 1 ) {
				_page++ ;
			}
			RefreshPage() ;
		}
		/// <summary>
		/// Activates and refreshes only the current page and brightens its dot to full white while
		/// the others get RGB 99. It hides the prev or next button at either end and skips null
		/// entries in either array.
		/// </summary>
		void RefreshPage() {
			if ( this.go_pages != null ) {
				for ( int i = 0 ; i < MAX_PAGE ; i++ ) {
					var go = this.go_pages[i] ;
					if ( go == null ) {
						continue ;
					}
					bool isOn = ( i == _page ) ;
					GUnity.SetActive(go, isOn) ;
					if ( isOn ) {
						go.OnChangeHaven() ;
					}
				}
			}
			if ( tx_dots != null ) {
				for ( int i = 0 ; i < MAX_PAGE ; i++ ) {
					var tx = tx_dots[i] ;
					if ( tx == null ) {
						continue ;
					}
					bool isOn = ( i == _page ) ;
					tx.SetColor(( isOn ) ? new Color32(255, 255, 255, 255) : new Color32(99, 99, 99, 255)) ;
				}
			}
			GUnity.SetActive(this.btn_page_prev, _page > 0) ;
			GUnity.SetActive(this.btn_page_next, _page < MAX_PAGE - 1) ;
		}
		
		public void OnClickClose(GEvent evt) {
			Dispose(null) ;
		}
		
		public override void OnGTouchUp(Vector2 pos) {
			base.OnGTouchUp(pos) ;

			// A drag speed above 50 turns to the previous page and one below -50 to the next;
			// slower releases keep the current page.
			if ( dragSpeedX > 50 ) {
				this.OnClickPagePrev(null) ;
			}
			else if ( dragSpeedX < -50 ) {
				this.OnClickPageNext(null) ;
			}
		}

		void OnClickChangeHOI(GEvent evt) {
			var dlg = New<PopHOIChange>("Scenes/Sim/Pop/PopHOIChange", CAPlay.trans) ;
			// The dialog is initialized with CAPlay.view_haven_Id, not this popup's Id_Haven.
			dlg.Init(CAPlay.view_haven_Id) ;

			dlg.BringForward() ;
		}

		void OnClickChangeRepreAgent(GEvent evt) {
			// The agent selector is built inside the screen block's OnJobStart callback and set as
			// its target.
			var cbs = CAScreenBlock.New(CAPlay.trans, true) ;
			eventManager.AddEventListener(cbs, "OnJobStart", (evt_screen) => {
				var po = SelectorAgent.New() ;
				cbs.SetTarget(po) ;
				po.window_view_position = CAUIWindow.VIEW_POSITION.RIGHT ;
				po.mode = SelectorAgent.MODE.SELECT_ONLY ;
				po.SetTitle(CAText.Get("CHANGE_REPRE_AGENT")) ;
				po.BringForward() ;
				po.SetList(this.Id_Haven, CONSTANT.ATTACK_RANGE.E0_NONE, CONSTANT.ATTACK_TYPE.E0_NONE) ;

				// Both listeners live on this popup's event manager; OnSelectorAgentCommand
				// handles the pick.
				eventManager.AddEventListener(po, EVENT_DISPOSE, OnDisposeTarget) ;
				eventManager.AddEventListener(po, "OnAgentCommand", OnSelectorAgentCommand) ;
			}) ;
		}
		/// <summary>
		/// Ignores events that lack a selector or an agent; otherwise it closes the selector and
		/// sends the agent id as the new representative.
		/// </summary>
		void OnSelectorAgentCommand(GEvent evt) {
			var po = evt.GetTarget<SelectorAgent>() ;
			if ( po == null ) {
				return ;
			}
			var ua = evt.GetValue<CAUO_Agent>() ;
			if ( ua == null ) {
				return ;
			}
			po.StartDispose(eventManager) ;
			CAPlay.net.Req_User_SetRepreAgent(ua.Id) ;
		}

		#region NAME_CHANGE
		void OnClickNameChangeHaven(GEvent evt) {
			var haven = CAPlay.GetHaven(Id_Haven) ;
			if ( haven == null ) {
				return ;
			}
			// A positive RenameDay blocks renaming, and the alert receives that day count.
			if ( haven.RenameDay > 0 ) {
				PopBasic.Alert(string.Empty, CAText.Get("MSG_CANNOT_NAME_CHANGE_HAVEN", haven.RenameDay)) ;
				return ;
			}
			PopTextInput pop = PopTextInput.New() ;
			pop.SetTexts(CAText.Get("INPUT_HAVEN_NAME_CHANGE_TITLE"), CAText.Get("INPUT_HAVEN_NAME_CHANGE_MID"), haven.Name) ;
			eventManager.AddEventListener(pop, EVENT_DISPOSE, OnDisposeTarget) ;
			eventManager.AddEventListener(pop, "OnOk", (ev) => {
				// The listener is removed and the input read before the dialog is disposed; an
				// empty entry ends the flow without asking for confirmation.
				eventManager.RemoveEventListener(ev.currentTarget) ;
				var popIn = ev.GetTarget<PopTextInput>() ;
				string s_name = popIn.text_input ;
				ev.currentTarget.Dispose() ;

				if ( string.IsNullOrEmpty(s_name) ) {
					return ;
				}
				// coontfirm change name
				ProcNameChangeHaven(s_name) ;
			}) ;
		}
		/// <summary>
		/// Sends the rename only after the user answers yes; the response is reported by
		/// OnRecvWebData under HAVEN_CHANGE_NAME.
		/// </summary>
		void ProcNameChangeHaven(string s_name_new) {
			var po = PopBasic.Confirm(string.Empty, CAText.Get("CONFIRM_CHANGE_NAME_HAVEN", s_name_new)) ;
			eventManager.AddEventListener(po, EVENT_DISPOSE, OnDisposeTarget) ;
			eventManager.AddEventListener(po, "OnYes", (evt) => {
				CAPlay.net.Req_Haven_NameChange(s_name_new) ;
			}) ;
		}


		/// <summary>
		/// Same flow as the haven rename, but gated by the user's RenameDay and ending in
		/// Req_User_NameChange.
		/// </summary>
		void OnClickNameChangeUser(GEvent evt) {
			if ( CAPlay.user.RenameDay > 0 ) {
				PopBasic.Alert(string.Empty, CAText.Get("MSG_CANNOT_NAME_CHANGE_USER", CAPlay.user.RenameDay)) ;
				return ;
			}
			PopTextInput pop = PopTextInput.New() ;
			pop.SetTexts(CAText.Get("INPUT_USER_NAME_CHANGE_TITLE"), CAText.Get("INPUT_USER_NAME_CHANGE_MID"), CAPlay.user.Name) ;
			eventManager.AddEventListener(pop, EVENT_DISPOSE, OnDisposeTarget) ;
			eventManager.AddEventListener(pop, "OnOk", (ev) => {
				eventManager.RemoveEventListener(ev.currentTarget) ;
				var popIn = ev.GetTarget<PopTextInput>() ;
				string s_name = popIn.text_input ;
				ev.currentTarget.Dispose() ;

				if ( string.IsNullOrEmpty(s_name) ) {
					return ;
				}
				// coontfirm change name
				ProcNameChangeUser(s_name) ;
			}) ;
		}
		void ProcNameChangeUser(string s_name_new) {
			var po = PopBasic.Confirm(string.Empty, CAText.Get("CONFIRM_CHANGE_NAME_USER", s_name_new)) ;
			eventManager.AddEventListener(po, EVENT_DISPOSE, OnDisposeTarget) ;
			eventManager.AddEventListener(po, "OnYes", (evt) => {
				CAPlay.net.Req_User_NameChange(s_name_new) ;
			}) ;
		}

		void OnClickCouncil(GEvent evt) {
			// unuseable
			PopBasic.Alert(string.Empty, CAText.Get("MSG_UNUSEABLE_FUNCTION")) ;
		}
		#endregion

		#region HAVEN_EXTEND
		/// <summary>
		/// Works on CAPlay.view_haven. Size 32 is a hard cap checked before the user's
		/// MaxHavenSize, and the second alert passes the maximum side and its square, for example 6
		/// and 36.
		/// </summary>
		void OnClickHavenExtend(GEvent evt) {
			var haven = CAPlay.view_haven ;
			if ( haven.Size >= 32 ) {
				PopBasic.Alert(null, CAText.Get("MSG_CANNOT_HAVEN_EXTEND_MAX")) ;
				return ;
			}
			if ( haven.Size >= CAPlay.user.MaxHavenSize ) {
				PopBasic.Alert(null, CAText.Get("MSG_CANNOT_HAVEN_EXTEND", CAPlay.user.MaxHavenSize, CAPlay.user.MaxHavenSize * CAPlay.user.MaxHavenSize)) ;
				return ;
			}
			CAPlay.net.Req_Haven_Extend_Price(haven.Size).Add(new CAWebResultCallBack((wrlt) => {
				if ( wrlt.CheckError() ) {
					return ;
				}
				// The price arrives under the HAVEN_RESIZE_PRICE packet code. The confirm dialog
				// opens only when Materials and Sphere both exist, the material list is non-empty
				// and Sphere is positive; otherwise the click ends silently.
				var jbuild = wrlt.result.FirstObjectInTree(CaGameLib.CONSTANT.PACKET_CODE.HAVEN_RESIZE_PRICE.ToString()) ;
				if ( jbuild.Has("Materials") && jbuild.Has("Sphere") ) {
					List<CATIDCount> list = CATIDCount.ParseJObject(jbuild.GetObject("Materials")) ;
					if ( list == null || list.Count <= 0 ) {
						return ;
					}
					int i_sphere = jbuild.ToInt32("Sphere") ;
					if ( i_sphere <= 0 ) {
						return ;
					}
					ConfirmHavenExtend(i_sphere, list.ToArray()) ;
				}
			})) ;
		}
		void ConfirmHavenExtend(int i_cash, CATIDCount[] arr) {
			var haven = CAPlay.view_haven ;
			if ( haven == null ) {
				return ;
			}
			// Sizes are side lengths, so the message shows tile counts: size 5 gives 25 before and
			// 36 after.
			int itile_before = haven.Size * haven.Size ;
			int itile_after = ( haven.Size + 1 ) * ( haven.Size + 1 ) ;
			var dlg = PopHavenExtend.New(CAText.Get("TITLE_CONFIRM_HAVEN_EXTEND"), CAText.Get("MSG_CONFIRM_HAVEN_EXTEND", itile_before, itile_after), i_cash, arr) ;
			eventManager.AddEventListener(dlg, EVENT_DISPOSE, OnDisposeTarget) ;
			// Material and sphere choices follow the same steps: drop the dialog's listeners,
			// close it, then run the extend with bCash false or true.
			eventManager.AddEventListener(dlg, "OnUseMaterial", (ev) => {
				if ( eventManager != null ) {
					eventManager.RemoveEventListener(ev.currentTarget) ;
				}
				ev.currentTarget.Dispose() ;
				RunHavenExtend(false) ;
			}) ;
			eventManager.AddEventListener(dlg, "OnUseSphere", (ev) => {
				if ( eventManager != null ) {
					eventManager.RemoveEventListener(ev.currentTarget) ;
				}
				ev.currentTarget.Dispose() ;
				RunHavenExtend(true) ;
			}) ;
		}
		void RunHavenExtend(bool bCash) {
			var haven = CAPlay.view_haven ;
			if ( haven == null ) {
				return ;
			}
			CAPlay.net.Req_Haven_Extend(haven.Size, bCash).Add(new CAWebResultCallBack((wrlt) => {
				// Errors here are checked with CheckError(false), unlike the price request's
				// default call.
				if ( wrlt.CheckError(false) ) {
					return ;
				}
				hasHavenExtend = true ;
				var hv = CAPlay.view_haven ;
				// The tile count is read from view_haven again inside the callback, after the
				// response has arrived.
				PopBasic.Alert(CAText.Get("TITLE_HAVEN_EXTEND_OK"), CAText.Get("MSG_HAVEN_EXTEND_OK", hv.Size * hv.Size)) ;
			})) ;
		}
		#endregion

		/// <summary>
		/// Only the two rename requests are acted on here, each showing a toast on success; every
		/// other response passes through.
		/// </summary>
		public void OnRecvWebData(GEvent evt) {
			var wrlt = evt.GetValue<CAWebResult>() ;
			if ( wrlt == null ) {
				return ;
			}
			switch ( wrlt.request_code ) {
			case CANet.REQ.USER_CHANGE_NAME :
				if ( wrlt.CheckError() ) {
					return ;
				}
				CAToast.New(CAText.Get("MSG_USER_NAME_CHANGED"), 240) ;
				break ;
			case CANet.REQ.HAVEN_CHANGE_NAME :
				if ( wrlt.CheckError() ) {
					return ;
				}
				CAToast.New(CAText.Get("MSG_HAVEN_NAME_CHANGED"), 240) ;
				break ;
			default :
				break ;
			}
		}
	}
}
