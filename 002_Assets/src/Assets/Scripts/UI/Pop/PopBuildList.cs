/*
 * Shows one haven's buildings in a window with category tabs, summary gauges and two command
 * buttons (build new, repair all). Awake sets a list mode on each tab and gauge, and subscribes to
 * user events. Init then sets the haven id and mode and builds the command buttons. A tab or gauge
 * click pushes its mode into list_dp, refreshes the list and rebuilds the buttons. Change events
 * either refresh the gauges at once or only raise a flag that Update uses to recount the build-new
 * indicator. Repair-all sends one repair request at a time, cheapest first, with the list's auto
 * update paused until the chain ends or fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using CA;
using CA.ServerData;
using Zenbenia;
using Zenbenia.Unity;
using Zenbenia.Unity.Motion;

namespace CA.UI
{
	// 시뮬 건물 관리 창
	public class PopBuildList : GMonoBehaviour
	{
		public const string PREFAB = "Scenes/Sim/Pop/PopBuildList";

		public CAButton btn_back;
		public UILabel lb_title;
		/// <summary>
		/// Array position decides the list mode Awake assigns to each tab.
		/// </summary>
		public CAButton[] tabs = new CAButton[MAX_TAB];
		public CAMenuTopGauge gauge_construct;
		public CAMenuTopGauge gauge_workshop;
		public CAMenuTopGauge gauge_forge;
		public CAMenuTopGauge gauge_medical;
		public CAMenuTopGauge gauge_cocoon;
		public CAMenuTopGauge gauge_manager;
		public CAMenuTopGauge gauge_floor;
		public ViewListBuild list_dp;
		public UITexture tx_bg;

		/// <summary>
		/// Awake maps only indices 0 to 5 to modes.
		/// </summary>
		private const int MAX_TAB = 6;

		/// <summary>
		/// AddCmdButton uses this list's count to place the next button, and ClearCmdButtons
		/// empties it.
		/// </summary>
		private List<CAButton> _list_btn_cmd = new List<CAButton>();
		private CAButton _btn_build_new;							// 건물 신축 버튼
		private CAIndicatorNewCount _btn_build_new_indicator;		// 건물 신축 버튼 인디케이터
		private CAButton _btn_repair_all;							// 건물 모두 수리 버튼
		/// <summary>
		/// Many change events in one frame only set this flag, so Update recounts the indicator
		/// once.
		/// </summary>
		bool _isNeedBuildNewIndicate = false;						// 다시 인디케이터를 설정해야하는지
		/// <summary>
		/// RefreshCmdButton puts this count back on a newly created indicator, so it is not blank
		/// until the next recount.
		/// </summary>
		int _countBuildNewIndicate = 0;								// 마지막 인디케이터 설정 값

		/// <summary>
		/// Only Init sets this. Every handler looks up the haven by this id and does nothing when
		/// the lookup gives null.
		/// </summary>
		public long Id_Haven { get; private set; }

		/// <summary>
		/// The mode is stored in list_dp, not here, so without list_dp the getter always returns
		/// all.
		/// </summary>
		public ViewListBuild.LIST_MODE tab_current
		{
			get
			{
				return this.list_dp != null ? this.list_dp.mode : ViewListBuild.LIST_MODE.all;
			}
			set
			{
				if (this.list_dp != null) {
					this.list_dp.mode = value;
				}
				if (tabs != null) {
					foreach (CAButton tab in tabs) {
						if (tab == null) continue;
						// The setter reads the mode back through the getter, so with no list_dp
						// every tab is compared with all rather than with value.
						tab.isChecked = (tab_current.Equals(tab.button_id_enum));
					}
				}
			}
		}

		public override void Awake ()
		{
			base.Awake ();

			CAPlay.rsc.SetTexture (tx_bg, "Etc/bg_city_blured.jpg");

			// If the array has more than six entries, the extra tabs get no mode but still get the
			// click listener.
			for (int ii = 0; ii < tabs.Length; ii++) {
				CAButton tab = tabs [ii];
				if (tab == null) {
					continue;
				}
				switch (ii) {
				case 0:
					tab.button_id_enum = ViewListBuild.LIST_MODE.all;
					break;
				case 1:
					tab.button_id_enum = ViewListBuild.LIST_MODE.produce;
					break;
				case 2:
					tab.button_id_enum = ViewListBuild.LIST_MODE.construct;
					break;
				case 3:
					tab.button_id_enum = ViewListBuild.LIST_MODE.ship;
					break;
				case 4:
					tab.button_id_enum = ViewListBuild.LIST_MODE.hospital;
					break;
				case 5:
					tab.button_id_enum = ViewListBuild.LIST_MODE.etc;
					break;
				}
				eventManager.AddEventListener (tab, EVENT_CLICK, OnClickTopButton);
			}
			// This runs after all tab ids are set, so the checked state is computed against the
			// final ids.
			tab_current = ViewListBuild.LIST_MODE.all;

			// Gauges share the tab click handler. The workshop, forge and manager modes have no
			// tab, so clicking those gauges unchecks every tab.
			gauge_construct.button_id_enum = ViewListBuild.LIST_MODE.construct;
			eventManager.AddEventListener (gauge_construct, EVENT_CLICK, OnClickTopButton);
			gauge_workshop.button_id_enum = ViewListBuild.LIST_MODE.sp_workshop;
			eventManager.AddEventListener (gauge_workshop, EVENT_CLICK, OnClickTopButton);
			gauge_forge.button_id_enum = ViewListBuild.LIST_MODE.sp_forge;
			eventManager.AddEventListener (gauge_forge, EVENT_CLICK, OnClickTopButton);
			gauge_medical.button_id_enum = ViewListBuild.LIST_MODE.hospital;
			eventManager.AddEventListener (gauge_medical, EVENT_CLICK, OnClickTopButton);
			gauge_cocoon.button_id_enum = ViewListBuild.LIST_MODE.hospital; // 코쿤은 병원으로 이동
			eventManager.AddEventListener (gauge_cocoon, EVENT_CLICK, OnClickTopButton);
			gauge_manager.button_id_enum = ViewListBuild.LIST_MODE.sp_manager;
			eventManager.AddEventListener (gauge_manager, EVENT_CLICK, OnClickTopButton);
			// The floor gauge only displays a count and gets no click listener.
			gauge_floor.DisableButtonMode ();

			// 이벤트 리스너
			eventManager.AddEventListener (CAPlay.user, "OnBuildChangeList", OnChangeBuildList);
			eventManager.AddEventListener (CAPlay.user, "OnOperateWorkChangeList", OnChangeWorkList);
			// These five listeners only raise the indicator flag. The build and work events also
			// reach OnChangeBuildList and OnChangeWorkList, which update the gauges immediately.
			eventManager.AddEventListener (CAPlay.user, "OnHavenUpdateStorage", RefreshCmdable);			// 보유 자원 바뀜에 따른 버틀 상태 갱신
			eventManager.AddEventListener (CAPlay.user, "OnUserItemChangeList", RefreshCmdable);				// 보유 아이템 바뀜에 따른 버틀 상태 갱신
			eventManager.AddEventListener (CAPlay.user, "OnBuildChangeList", RefreshCmdable);					// 보유 건물 바뀜에 따른 버틀 상태 갱신
			eventManager.AddEventListener (CAPlay.user, "OnAgentChangeList", RefreshCmdable);				// 잉여인력 바뀜에 따른 버틀 상태 갱신
			eventManager.AddEventListener (CAPlay.user, "OnOperateWorkChangeList", RefreshCmdable);			// 진행 중인 작업 바뀜에 따른 버틀 상태 갱신

			eventManager.AddEventListener (btn_back, EVENT_CLICK, OnClickClose);								// 창 닫기
		}

		/// <summary>
		/// Handles clicks from both tabs and gauges. A target whose id is not a list mode falls
		/// back to all. The command buttons are rebuilt after the list refresh.
		/// </summary>
		void OnClickTopButton(GEvent evt)
		{
			CAButton btn = evt.GetTarget<CAButton>();
			tab_current = btn.button_id_enum is ViewListBuild.LIST_MODE ? (ViewListBuild.LIST_MODE)btn.button_id_enum : ViewListBuild.LIST_MODE.all;
			if (this.list_dp != null) {
				this.list_dp.RefreshList ();
			}
			RefreshCmdButton ();
		}

		CAButton AddCmdButton(string prefab, string s_button_text)
		{
			CAButton btn = GMonoBehaviour.New<CAButton>(prefab, transform);
			btn.SetXY (-174f, -252f);
			btn.SetScales (1.2f);
			btn.SetButtonText(s_button_text);
			// Each button starts at x -174 and slides to 421 minus 174 times the number of buttons
			// already added. The first button goes to 421 and the second to 247.
			GMotion.New (btn, 15, false).SetMotionX (421 - (174 * _list_btn_cmd.Count), 1.2f);
			if (_list_btn_cmd != null) _list_btn_cmd.Add (btn);
			return btn;
		}

		/// <summary>
		/// The button fields are nulled so that UpdateTopInfo and Update stop touching disposed
		/// buttons.
		/// </summary>
		void ClearCmdButtons()
		{
			if (_list_btn_cmd == null) {
				return;
			}
			for (int ii = 0, ii_count = _list_btn_cmd.Count; ii < ii_count; ii++) {
				if (_list_btn_cmd [ii] != null) {
					_list_btn_cmd [ii].Dispose (this.eventManager);
				}
			}
			_list_btn_cmd.Clear ();
			_btn_build_new = null;
			_btn_build_new_indicator = null;
			_btn_repair_all = null;
		}

		void RefreshCmdButton()
		{
			// Clearing first means repeated calls never stack buttons. If the haven is missing,
			// the window is left with no buttons.
			ClearCmdButtons ();

			CAHaven haven = CAPlay.GetHaven (Id_Haven);
			if (haven == null) {
				return;
			}

			ViewListBuild.LIST_MODE mode = this.tab_current;
			// Only the default branch exists, so every mode gets the same two buttons.
			switch (mode) {
			default:

				// 건물 신축 버튼
				CAButton btn_build_new = AddCmdButton ("UICommon/Button/btn_small_blue_124x41", CAText.Get("GOTO_BUILD"));
				eventManager.AddEventListener (btn_build_new, EVENT_CLICK, OnClickBuildNew);
				btn_build_new.DisableButtonTween ();
				_btn_build_new = btn_build_new;

				// The indicator is placed one depth above the next free depth under the button so
				// it draws on top.
				int depth_btn = NGUITools.CalculateNextDepth (_btn_build_new.gameObject);

				// 건물 신축 버튼 인디케이터
				_btn_build_new_indicator = CAIndicatorNewCount.New (_btn_build_new.transform, "indicator", CAIndicatorNewCount.Color.orange);
				_btn_build_new_indicator.transform.localPosition = new Vector3 (50f, 8f, 1f);
				GNGUI.AddDepth (_btn_build_new_indicator, depth_btn + 1);
				_btn_build_new_indicator.SetCount (_countBuildNewIndicate);

                // 가용 건설봇 없으면 건물 신축 버튼 비활성
                if (haven.GetBuildCountFree (BUILD_TGROUP.BUILDER, true) <= 0) {
					_btn_build_new.alpha = 0.6f;
				}

				// 건물 모두 수리 버튼
				CAButton btn_repair_all = AddCmdButton ("UICommon/Button/btn_small_blue_124x41", CAText.Get ("TXT_BUILD_REPAIR_ALL"));
				eventManager.AddEventListener (btn_repair_all, EVENT_CLICK, OnClickBuildRepairAll);
				btn_repair_all.DisableButtonTween ();
				_btn_repair_all = btn_repair_all;
				_btn_repair_all.alpha = haven.GetBuildCountNeedRepair () <= 0 ? 0.6f : 1f;
				break;
			}
		}

		void OnClickBuildNew(GEvent evt)
		{
			CAHaven haven = CAPlay.GetHaven (Id_Haven);
			if (haven == null) {
				return;
			}

			// 신축 가능한 건설봇이 없으면 팝업
			if (haven.GetBuildCountFree (BUILD_TGROUP.BUILDER, true) <= 0) {
				// A click with no free builder shows the alert and does not open the build
				// selector.
				PopBasic.Alert (CAText.Get("TITLE_NO_CONSTRUCTOR"), CAText.Get("MSG_NO_CONSTRUCTOR"), null);
				return;
			}
			PopCreate.New (Id_Haven, SelectorCreate.MODE.build);
		}

		void OnClickBuildRepairAll(GEvent evt)
		{
			CAHaven haven = CAPlay.GetHaven (Id_Haven);
			if (haven == null) {
				return;
			}

			// 내구도 100% 아닌 건물들에 대해
			List<CAUO_Building> arr_bd = haven.GetBuildsNeedRepair();
			if (arr_bd.Count <= 0) {
				CAToast.New (CAText.Get("MSG_BUILD_REPAIR_NO"));
				return;
			}

			// For example, costs of 30, 10 and 20 give a quoted total of 60.
			int cost_total = arr_bd.Sum (bd => bd.HpRepairCost);
			PopBasic p = PopSinglePrice.NewForNyang (CAText.Get("TITLE_BUILD_REPAIR"), CAText.Get("MSG_BUILD_REPAIR_ALL"), cost_total, false);
			eventManager.AddEventListener (p, EVENT_DISPOSE, OnDisposeTarget);
			eventManager.AddEventListener (p, "OnYes", (GEvent evt_yes) => {
				// 순차 진행을 위해 자동 갱신 중단
				if (this.list_dp != null) {
					// Auto refresh is paused while the requests run in order, and
					// OnEndBuildAllRepair turns it back on.
					this.list_dp.isAutoUpdate = false;
				}
				// 수리 소모량 낮은 건물부터 우선 수리
				arr_bd.Sort ((CAUO_Building s1, CAUO_Building s2) => s1.HpRepairCost.CompareTo (s2.HpRepairCost));
				BuildAllRepair(arr_bd);
			});
		}

		/// <summary>
		/// Takes the first building off the list and sends its repair. Only the success callback
		/// calls this method again, so each request waits for the previous response. An error ends
		/// the chain and leaves the rest unrepaired. Three buildings give three requests, and then
		/// a fourth call finds the list empty and ends the chain.
		/// </summary>
		void BuildAllRepair(List<CAUO_Building> arr_bd)
		{
			if (arr_bd.Count <= 0) {
				OnEndBuildAllRepair ();
				return;
			}
			CAUO_Building bd = arr_bd [0];
			arr_bd.RemoveAt (0);
			long id_bd = bd.Id;
			// The name is captured now so the toast inside the asynchronous callback can use it.
			string s_bd_name = bd != null ? bd.Name_Build : string.Empty;
			CAPlay.net.Req_Build_Repair (id_bd).Add (new CAWebResultCallBack (wrlt => {
				if (wrlt.CheckError (true, false)) {
					OnEndBuildAllRepair ();
					return;
				}
				CAToast.New (CAText.Get("MSG_BUILD_REPAIRED", s_bd_name));
				BuildAllRepair (arr_bd);
			}));
		}

		/// <summary>
		/// Runs on both normal completion and error, restoring auto update and refreshing the list
		/// once.
		/// </summary>
		void OnEndBuildAllRepair()
		{
			if (this.list_dp == null) {
				return;
			}
			this.list_dp.isAutoUpdate = true;
			this.list_dp.RefreshList (false);
		}

		void OnClickClose(GEvent evt)
		{
			// 서브 팝업 있으면 서브 팝업 우선 해제
			if (list_dp != null && list_dp.hasSubWindow) {
				list_dp.RemoveSubWindow ();
				return;
			}
			Dispose ();
		}

		/// <summary>
		/// list_dp must be assigned before this call, because it is used here without a null check.
		/// </summary>
		public void Init(long l_id_Haven, ViewListBuild.LIST_MODE mode)
		{
			tab_current = mode;
			// The same haven id goes to both the list and this window.
			list_dp.Id_Haven = Id_Haven = l_id_Haven;
			CAUISimTalkChecker.New (ServerData.CASD_Script.MENU.build);

			RefreshCmdButton ();
			RefreshCmdable ();
		}

		/// <summary>
		/// The gauges are filled here only if Init has already set Id_Haven.
		/// </summary>
		public override void Start ()
		{
			base.Start ();
			UpdateTopInfo ();
			if (list_dp != null) {
				list_dp.RefreshList ();
			}
		}

		public override void Update ()
		{
			base.Update ();

			// 건물 신축 버튼 인디케이터 갱신
			if (_isNeedBuildNewIndicate && _btn_build_new_indicator != null) {
				CAHaven haven = CAPlay.GetHaven (this.Id_Haven);
				if (haven != null) {
					int count_indicator = haven.GetCountCreateBuildNewExcutable();
					_btn_build_new_indicator.SetCount (count_indicator);
					_countBuildNewIndicate = count_indicator;
					_isNeedBuildNewIndicate = false;
				}
			}
		}

		void UpdateTopInfo()
		{
			CAHaven haven = CAPlay.GetHaven (this.Id_Haven);
			if (haven == null) {
				return;
			}
			// Each gauge shows buildings at work against total buildings of its group.
			if (gauge_construct != null) gauge_construct.SetCount (haven.GetBuildCountWork (BUILD_TGROUP.BUILDER), haven.GetBuildCount (BUILD_TGROUP.BUILDER, true));
			if (gauge_workshop != null) gauge_workshop.SetCount (haven.GetBuildCountWork (BUILD_TGROUP.WORKSHOP), haven.GetBuildCount (BUILD_TGROUP.WORKSHOP, true));
			if (gauge_forge != null) gauge_forge.SetCount (haven.GetBuildCountWork (BUILD_TGROUP.FORGE), haven.GetBuildCount (BUILD_TGROUP.FORGE, true));

			if (gauge_medical != null) {
				int used = haven.GetAgentCountNeedMedical ();
				int max = haven.AgentMedicalSlotCount;
				// The count turns red when agents needing treatment exceed the medical slots, for
				// example 5 against 4.
				gauge_medical.SetCount (used, max, used > max ? "[FF0000]" : "[-]");
			}

			if (gauge_cocoon != null) gauge_cocoon.SetCount (haven.GetWorkCountCocoon (), haven.GetBuildCount (BUILD_TGROUP.HOSPITAL, true));
			if (gauge_manager != null) gauge_manager.SetCount (haven.GetAgentManagerCount (), haven.GetBuildCountManagable ());
			if (gauge_floor != null) gauge_floor.SetCount (haven.FloorBuildUse, haven.FloorTotal);

			// Both buttons are dimmed when there is no free builder or nothing to repair.
			if (this._btn_build_new != null) {
				this._btn_build_new.alpha = haven.GetBuildCountFree (BUILD_TGROUP.BUILDER, true) <= 0 ? 0.5f : 1f;
			}
			if (this._btn_repair_all != null) {
				this._btn_repair_all.alpha = haven.GetBuildCountNeedRepair () <= 0 ? 0.6f : 1f;
			}
		}

		void OnChangeBuildList(GEvent evt)
		{
			CAHaven haven = evt.GetValue<CAHaven> ();
			// Events for other havens are ignored.
			if (haven == null || haven.Id != this.Id_Haven) {
				return;
			}
			UpdateTopInfo ();
		}

		void OnChangeWorkList(GEvent evt)
		{
			CAHaven haven = evt.GetValue<CAHaven> ();
			if (haven == null || haven.Id != this.Id_Haven) {
				return;
			}
			UpdateTopInfo ();
		}

		void OnChangeManagerList(GEvent evt)
		{
			CAHaven haven = evt.GetValue<CAHaven> ();
			if (haven == null || haven.Id != this.Id_Haven) {
				return;
			}
			UpdateTopInfo ();
		}

		void ClearTopTabs()
		{
			foreach (CAButton tab in this.tabs) {
				tab.isChecked = false;
			}
		}

		/// <summary>
		/// 건모더 버튼 인터페이스 갱신
		/// </summary>
		void RefreshCmdable(GEvent evt = null)
		{
			_isNeedBuildNewIndicate = true;
		}
	}
}
