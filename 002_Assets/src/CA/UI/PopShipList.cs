/*
 * Shows one haven's ships, or its shipyard builds, as a popup with tab buttons, top gauges and a
 * row of command buttons under the list. Awake wires the tabs, gauges and buttons, and Init gives
 * the popup and both list views their haven id. Start asks the server for ship and acting data,
 * and only in the reply does it fill the list, set the gauges and subscribe to user events.
 * _isListShip and tab_current decide which command buttons RefreshCmdButton builds, while hunt and
 * dispatch open a SelectorShipAct and slide the base UI away. Throwing away a ship goes through a
 * ship selector, a set of checks and a random-code confirmation before the server delete.
 */
using System.Collections.Generic;
using Zenbenia;
using Zenbenia.Js;
using Zenbenia.Unity;
using static Zenbenia.Unity.GEvent;
using Zenbenia.Unity.GFile;
using Zenbenia.Unity.GResource;
using Zenbenia.Unity.Jsb;
using Zenbenia.Unity.Motion;
using static CaGameLib.CONSTANT;
using CA.ServerData;
using UnityEngine;
using System;
using CaGameLib;
using Zenbenia.Param;

namespace CA.UI {
    public class PopShipList : GMonoBehaviour {
        public const string PREFAB = "Scenes/Sim/Pop/PopShipList";
        /// <summary>
        /// Set by Init and copied into both list views there; every haven lookup in this class goes
        /// through this id.
        /// </summary>
        public long Id_Haven { get; private set; }

        const int MAX_TAB = 3;
        public CAButton btn_back;
        public UILabel lb_title;
        public GameObject group_gauge;
        public CAMenuTopGauge gauge_hunt;
        public CAMenuTopGauge gauge_dispatch;
        public CAMenuTopGauge gauge_shipyard;
        public CAMenuTopGauge gauge_ship;
        public CAButton btn_add_hangar;
        /// <summary>
        /// The array index fixes each tab's mode in Awake: 0 is all, 1 is acting_hunt, 2 is
        /// acting_dispatch. Null slots are skipped everywhere.
        /// </summary>
        public CAButton[] tabs = new CAButton[MAX_TAB];
        public GameObject group_base;
        public GameObject group_list_ship;
        public ViewListShip list_dp_ship;
        public GameObject group_list_build;
        public ViewListBuild list_dp_build;
        public UITexture tx_bg;
        public CAButton btn_throw_ship;
        /// <summary>
        /// Holds the command buttons made by AddCmdButton; its count positions the next button, and
        /// ClearCmdButtons empties it.
        /// </summary>
        List<CAButton> _list_btn_cmd = new List<CAButton>();
        CAButton _btn_repair_all;
        /// <summary>
        /// True while the ship list is shown. RefreshCmdButton adds buttons only in this state, so
        /// the build list has none.
        /// </summary>
        bool _isListShip = true;
        /// <summary>
        /// Made on the first hunt or dispatch click and reused after that, with its mode reset on
        /// each Init.
        /// </summary>
        SelectorShipAct _sel_shipact;

        public ViewListShip.LIST_MODE tab_current {
            // Falls back to all when there is no ship list view.
            get { return list_dp_ship != null ? list_dp_ship.mode : ViewListShip.LIST_MODE.all; }
            set { 
                if (list_dp_ship != null)
                    list_dp_ship.mode = value;
                if (tabs != null)
                    foreach (CAButton btn in tabs)
                        if (btn != null) btn.isChecked = this.tab_current.Equals(btn.button_id_enum);
            }
        }

        public override void Awake () {
            base.Awake();
            CAPlay.rsc.SetTexture(tx_bg, "Etc/bg_fleet_quest_blured.jpg");

            group_list_build.ActiveOff();

            // tab button
            for (int i = 0; i < tabs.Length; ++i) {
                CAButton item = tabs[i];
                if (item == null)
                    continue;
                switch (i) {
                case 0: item.button_id_enum = ViewListShip.LIST_MODE.all; break;
                case 1: item.button_id_enum = ViewListShip.LIST_MODE.acting_hunt; break;
                case 2: item.button_id_enum = ViewListShip.LIST_MODE.acting_dispatch; break;
                }
                eventManager.AddEventListener(item, EVENT_CLICK, OnClickTopButton);
            }
            // Sets the first mode so that the tabs' checked state matches the list from the start.
            tab_current = ViewListShip.LIST_MODE.all;

            // Runs before Init has set Id_Haven; if no haven is found it returns after clearing.
            // Start calls it again once data has arrived.
            RefreshCmdButton();

            // Both lists raise OnPrepareSubWindow before opening a detail view; the handler first
            // closes the selector and any open subwindow.
            eventManager.AddEventListener(list_dp_ship, "OnPrepareSubWindow", OnListPrepareDetailView);
            eventManager.AddEventListener(list_dp_build, "OnPrepareSubWindow", OnListPrepareDetailView);

            // battle gauge
            gauge_hunt.button_id_enum = ViewListShip.LIST_MODE.acting_hunt;
            // The gauges reuse the tab handler through button_id_enum, so clicking the hunt gauge
            // acts like tab 1.
            eventManager.AddEventListener(gauge_hunt, EVENT_CLICK, OnClickTopButton);
            gauge_dispatch.button_id_enum = ViewListShip.LIST_MODE.acting_dispatch;
            eventManager.AddEventListener(gauge_dispatch, EVENT_CLICK, OnClickTopButton);
            eventManager.AddEventListener(gauge_shipyard, EVENT_CLICK, OnClickShipYard);
            eventManager.AddEventListener(btn_add_hangar, EVENT_CLICK, OnClickAddHanger);
            // The ship-count gauge and the add-hangar button lead to the same hangar prompt.
            eventManager.AddEventListener(gauge_ship, EVENT_CLICK, OnClickAddHanger);
            eventManager.AddEventListener(btn_throw_ship, EVENT_CLICK, OnClickThrowShip);

            eventManager.AddEventListener(btn_back, EVENT_CLICK, OnClickClose);
        }


        public void Init(long l_id_Haven, ViewListShip.LIST_MODE mode) {
            this.tab_current = mode;
            // Sets the mode before the id. Nothing is refreshed here; the list is filled in
            // Start's server callback.
            list_dp_ship.Id_Haven = list_dp_build.Id_Haven = this.Id_Haven = l_id_Haven;
            CAUISimTalkChecker.New(CASD_Script.MENU.ship, null);
        }

        public override void Start () {
            base.Start();

            // Listeners are added only inside this callback, so no user event reaches these
            // handlers before the reply has loaded the haven data.
            CAPlay.net.Req_Haven_Info (Id_Haven, new DB_DATA_TYPE[] {DB_DATA_TYPE.SHIP, DB_DATA_TYPE.ACTING}).Add(
                new CAWebResultCallBack(wrlt => {
                    if (list_dp_ship != null) list_dp_ship.RefreshList();
                    this.UpdateTopInfo();
                    eventManager.AddEventListener(CAPlay.user, "OnShipAdd", OnShipAddOrRemove);
                    eventManager.AddEventListener(CAPlay.user, "OnShipRemove", OnShipAddOrRemove);
                    eventManager.AddEventListener(CAPlay.user, "OnShipChangeList", UpdateTopInfo);
                    eventManager.AddEventListener(CAPlay.user, "OnOperateActingChangeList", UpdateTopInfo);
                    eventManager.AddEventListener(CAPlay.user, "OnOperateTransportChangeList", UpdateTopInfo);
                    // Rebuilt here because the earlier call in Awake may have found no haven.
                    RefreshCmdButton();
                }));
        }

        void OnShipAddOrRemove(GEvent evt = null) {
            if (list_dp_ship != null) list_dp_ship.RefreshList();
        }

        /// <summary>
        /// Each gauge shows current against maximum, for example 2 active hunts against 3 hunting
        /// slots. Does nothing while the haven is unknown.
        /// </summary>
        void UpdateTopInfo(GEvent evt = null) {
            CAHaven hv = CAPlay.GetHaven(Id_Haven);
            if (hv == null)
                return;
            if (gauge_hunt != null) gauge_hunt.SetCount(CAPlay.user.GetActingCount (ACT_TYPE.HUNTING), CAPlay.user.SlotCountHunting);
            if (gauge_dispatch != null) gauge_dispatch.SetCount(CAPlay.user.GetActingCount(ACT_TYPE.DISPATCH), CAPlay.user.SlotCountDispatch);
            if (gauge_shipyard != null) gauge_shipyard.SetCount(hv.GetBuildCountWork(BUILD_TGROUP.DOCKYARD), hv.GetBuildCount (BUILD_TGROUP.DOCKYARD, true));
            // Compares the ships' total size with limit_ship, not the number of ships.
            if (gauge_ship != null) gauge_ship.SetCount(hv.GetShipsTotalSize(), hv.limit_ship);
        }

        void ClearTopTabs() {
            foreach (CAButton item in tabs)
                if (item != null) item.isChecked = false;
        }

        /// <summary>
        /// Every button starts at the same spot and slides horizontally to 421 - 154 * n, where n
        /// is the number of buttons already in the list. So the first goes to 421, the second to
        /// 267, the third to 113 and the fourth to -41.
        /// </summary>
        CAButton AddCmdButton(string prefab, string s_button_text) {
            CAButton btn = New<CAButton>(prefab, this.transform);
            btn.SetXY (-174, -252f);
            btn.SetScales (1.2f);
            btn.SetButtonText(s_button_text);
            GMotion.New(btn, 15).SetMotionX(421 - (154 * _list_btn_cmd.Count), 1.2f);
            if (_list_btn_cmd != null) _list_btn_cmd.Add(btn);
            return btn;
        }

        /// <summary>
        /// Disposes each button through eventManager, which also drops its listeners, and forgets
        /// the repair-all reference held in _btn_repair_all.
        /// </summary>
        void ClearCmdButtons() {
            if (_list_btn_cmd == null)
                return;
            for (int i = 0, _count = _list_btn_cmd.Count; i < _count; ++i) {
                if (_list_btn_cmd[i] != null)
                    _list_btn_cmd[i].Dispose(eventManager);
            }
            _list_btn_cmd.Clear();
            _btn_repair_all = null;
        }

        /// <summary>
        /// Always rebuilds from scratch. The all tab gets four buttons (shipyard, hunt, dispatch,
        /// repair all), the hunt and dispatch tabs one each, and the build list none.
        /// </summary>
        void RefreshCmdButton() {
            this.ClearCmdButtons ();
            CAButton find_hunt = null;
            CAButton find_dispatch = null;
            CAHaven hv = CAPlay.GetHaven(Id_Haven);
            if (hv == null) return;
            if (_isListShip) {
                switch (tab_current) {
                case ViewListShip.LIST_MODE.all:
                    eventManager.AddEventListener(this.AddCmdButton ("UICommon/Button/btn_small_blue_124x41", CAText.Get("GOTO_SHIPYARD")), EVENT_CLICK, OnClickShipNew);
                    find_hunt = this.AddCmdButton ("UICommon/Button/btn_small_blue_124x41", CAText.Get("GOTO_HUNT"));
                    eventManager.AddEventListener(find_hunt, EVENT_CLICK, OnClickGotoHunt);
                    find_dispatch = this.AddCmdButton ("UICommon/Button/btn_small_blue_124x41", CAText.Get("GOTO_DISPATCH"));
                    eventManager.AddEventListener(find_dispatch, EVENT_CLICK, OnClickGotoDispatch);
                    CAButton btn_repair_all = this.AddCmdButton ("UICommon/Button/btn_small_blue_124x41", CAText.Get("TXT_SHIP_REPAIR_ALL"));
                    eventManager.AddEventListener(btn_repair_all, EVENT_CLICK, OnClickShipRepairAll);
                    btn_repair_all.DisableButtonTween();
                    this._btn_repair_all = btn_repair_all;
                    // Dimmed to 0.6 when no ship needs repair, but still clickable; the handler
                    // then shows a toast.
                    _btn_repair_all.alpha = (hv.GetShipCountNeedRepair() <= 0 ? 0.6f : 1);
                    break;
                case ViewListShip.LIST_MODE.acting_hunt:
                    find_hunt = this.AddCmdButton ("UICommon/Button/btn_small_blue_124x41", CAText.Get("GOTO_HUNT"));
                    eventManager.AddEventListener(find_hunt, EVENT_CLICK, OnClickGotoHunt);
                    break;
                case ViewListShip.LIST_MODE.acting_dispatch:
                    find_dispatch = this.AddCmdButton ("UICommon/Button/btn_small_blue_124x41", CAText.Get("GOTO_DISPATCH"));
                    eventManager.AddEventListener(find_dispatch, EVENT_CLICK, OnClickGotoDispatch);
                    break;
                }
            }
            // A disabled hunt or dispatch button is only dimmed to 0.5. The click handlers'
            // CheckGotoHunt and CheckGotoDispatch still run on click.
            if (find_hunt != null && !CAPlayConst.isEnableHunt)  {
                find_hunt.DisableButtonTween();
                find_hunt.SetAlpha(0.5f);
            }
            if (find_dispatch != null && !CAPlayConst.isEnableDispatch) {
                find_dispatch.DisableButtonTween();
                find_dispatch.SetAlpha(0.5f);
            }
        }


        /// <summary>
        /// Switches between the ship and build lists, closes any open subwindow and rebuilds the
        /// buttons for the new state.
        /// </summary>
        void PrepareList(bool bListShip) {
            _isListShip = bListShip;
            group_list_build.SetActive (!bListShip);
            group_list_ship.SetActive (bListShip);
            ClearListSubWindow ();
            RefreshCmdButton();
        }

        /// <summary>
        /// Once a selector has been created, this calls its back step and restores the base UI each
        /// time a list opens a detail view.
        /// </summary>
        void OnListPrepareDetailView(GEvent evt = null) {
            if (_sel_shipact != null) {
                _sel_shipact.OnBackbutton();
                MoveBaseUI(true);
            }
            this.ClearListSubWindow();
        }

        /// <summary>
        /// Hiding moves the gauge group up by 100 and the base group down by 576, and removes the
        /// command buttons. Appearing moves both back to 0 and rebuilds the buttons.
        /// </summary>
        void MoveBaseUI(bool bAppear) {
            GMotion.New(group_gauge, 15).SetMotionY(bAppear ? 0 : 100, 0.7f);
            GMotion.New(group_base, 15).SetMotionY(bAppear ? 0 : -576, 0.7f);
            if (bAppear) this.RefreshCmdButton(); else this.ClearCmdButtons();
        }

        void ClearListSubWindow() {
            if (list_dp_ship != null && list_dp_ship.hasSubWindow)
                list_dp_ship.RemoveSubWindow();
            if (list_dp_build != null && list_dp_build.hasSubWindow)
                list_dp_build.RemoveSubWindow();
        }

        /// <summary>
        /// Shows the build list in ship mode and unchecks all tabs, since none of them stands for
        /// this view.
        /// </summary>
        void OnClickShipYard(GEvent evt) {
            this.list_dp_build.mode = ViewListBuild.LIST_MODE.ship;
            this.PrepareList (false);
            this.ClearTopTabs ();
            this.list_dp_build.RefreshList ();
        }

        void OnClickTopButton(GEvent evt) {
            CAButton btn = evt.GetTarget<CAButton> ();
            // Tabs and gauges share this handler; if button_id_enum is not a ship list mode, the
            // tab falls back to all. The mode is set before PrepareList so the rebuilt buttons
            // match it.
            this.tab_current = btn.button_id_enum as ViewListShip.LIST_MODE? ?? ViewListShip.LIST_MODE.all;
            this.PrepareList (true);
            if (list_dp_ship != null) list_dp_ship.RefreshList();
        }

        /// <summary>
        /// Each press removes one layer: first the selector, then a ship subwindow, then a build
        /// subwindow, and finally the popup itself.
        /// </summary>
        void OnClickClose (GEvent evt) {
            if (_sel_shipact != null) {
                // The base UI comes back only when OnBackbutton returns the selector itself.
                if (_sel_shipact.OnBackbutton() == _sel_shipact)
                    this.MoveBaseUI(true);
            } else if (list_dp_ship != null && list_dp_ship.hasSubWindow) {
                list_dp_ship.RemoveSubWindow ();
            } else if (list_dp_build != null && list_dp_build.hasSubWindow) {
                list_dp_build.RemoveSubWindow ();
            } else {
                this.Dispose (null);
            }
        }

        void OnClickAddHanger(GEvent evt) {
            // Without the hangar tech this shows the research requirement and stops; otherwise a
            // confirm popup offers to build a hangar.
            if (!CAPlayConst.isEnableBuildHangar) {
                CAUIUtil.DisplayPopNeedTech("MSG_NEED_HELP", "HELP_SHIP_MAX_BUILD_NEED_TECH", CAPlayConst.TidResearchHangar);
                return;
            }
            PopBasic popBasic = PopBasic.Confirm(CAText.Get("MSG_NEED_HELP"), CAText.Get("HELP_SHIP_MAX_BUILD"), null, null);
            popBasic.SetChrImage(CAPlay.view_haven.HOI_ImgPath);
            eventManager.AddEventListener(popBasic, EVENT_DISPOSE, OnDisposeTarget);
            eventManager.AddEventListener(popBasic, "OnYes", ev => {
                PopCreate.DisplayNewBuild(this.Id_Haven, BUILD_TGROUP.HANGAR);
            });
        }

        void OnClickShipNew(GEvent evt) {
            PopCreate.New(Id_Haven, SelectorCreate.MODE.shipyard_all);
        }

        void OnClickGotoHunt(GEvent evt) {
            // A true result means navigation is blocked and nothing opens.
            if (CAUIUtil.CheckGotoHunt()) return;
            this.ClearListSubWindow();
            if (_sel_shipact == null)
                _sel_shipact = SelectorShipAct.New(this.transform);
            _sel_shipact.Init (Id_Haven, SelectorShipAct.MODE.hunt);
            _sel_shipact.StartAppear();
            // Slides the base UI away so the selector has the screen.
            MoveBaseUI(false);
        }

        void OnClickGotoDispatch(GEvent evt) {
            if (CAUIUtil.CheckGotoDispatch()) return;
            this.ClearListSubWindow();
            if (_sel_shipact == null)
                _sel_shipact = SelectorShipAct.New(this.transform);
            _sel_shipact.Init (Id_Haven, SelectorShipAct.MODE.dispatch);
            _sel_shipact.StartAppear();
            MoveBaseUI(false);
        }

        void OnClickThrowShip(GEvent evt) {
            CAHaven hv = CAPlay.GetHaven (Id_Haven);
            if (hv == null)
                return;
            // Refuses while the haven has two ships or fewer; with three it goes on to the
            // selector.
            if (hv.ships.Count <= 2) {
                PopBasic.Alert(string.Empty, CAText.Get("MSG_CANNOT_SHIP_THROW_TOO_LOW"));
                return;
            }
            // Stays hidden until the ship selector is disposed.
            group_base.ActiveOff();
            CAScreenBlock cbs = CAScreenBlock.New(CAPlay.trans);
            // The ship selector is built only when the screen block raises OnJobStart.
            cbs.addEventListener("OnJobStart", evt_screen => {
                SelectorShip sel_sh = SelectorShip.New(CAPlay.view_haven_Id, CAPlay.trans);
                cbs.SetTarget(sel_sh);
                sel_sh.mode = ViewListShip.LIST_MODE.throw_ship;
                sel_sh.BringForward();
                sel_sh.StartAppear();
                sel_sh.RefreshList();
                eventManager.AddEventListener(sel_sh, EVENT_DISPOSE, evt_dis => {
                    // Drops every listener registered on the disposed selector before showing the
                    // base UI again.
                    eventManager.RemoveEventListener(evt_dis.currentTarget);
                    group_base.ActiveOn();
                });
                eventManager.AddEventListener(sel_sh, "OnShipCommand", evt_ship_select => {
                    CAUO_Ship sh = evt_ship_select.GetValue<CAUO_Ship>();
                    if (sh == null) return;
                    // The selector closes only when ProcThrowShip returns true. That means the
                    // checks passed and the confirmation opened; the delete itself still waits on
                    // the typed code.
                    if (this.ProcThrowShip (sh)) {
                        if (sel_sh != null)
                            sel_sh.Dispose(eventManager);
                    }
                });
            });
        }

        /// <summary>
        /// Checks run in order: agents aboard, an active acting, a transport, a mounted cannon. The
        /// first that fails shows its alert and returns false.
        /// </summary>
        bool ProcThrowShip(CAUO_Ship sh) {
            if (sh == null)
                return false;
            CAHaven hv = CAPlay.GetHaven(sh.Id_Haven);
            if (hv.GetAgentCountInShip(sh.Id) > 0) {
                PopBasic.Alert(string.Empty, CAText.Get("MSG_CANNOT_SHIP_THROW_AGENT_IN"));
                return false;
            }
            if (CAPlay.user.GetActing(sh) != null) {
                PopBasic.Alert(string.Empty, CAText.Get("MSG_CANNOT_SHIP_THROW_IN_MISSION"));
                return false;
            }
            if (CAPlay.user.GetTransport(sh) != null) {
                PopBasic.Alert(string.Empty, CAText.Get("MSG_CANNOT_SHIP_THROW_IN_MISSION"));
                return false;
            }
            if (sh.Canon != null) {
                PopBasic.Alert(string.Empty, CAText.Get("MSG_CANNOT_SHIP_THROW_HAS_CANNON"));
                return false;
            }
            string s_name_delete = sh.NameShip;
            PopTextInput cmsg = PopTextInput.New();
            // The upper bound of Random.Next is exclusive, so the code runs from 1000 to 9998, for
            // example 4821.
            string s_rand_delete_code = new System.Random().Next(1000, 9999).ToString();
            cmsg.SetTexts(CAText.Get("TITLE_THROW_SHIP_CONFIRM"), CAText.Get("MSG_THROW_SHIP_CONFIRM_WITH_INPUT", s_name_delete, s_rand_delete_code), string.Empty);
            cmsg.SetButtonTexts(CAText.Get("TEXT_CONFIRM"), CAText.Get("TEXT_CANCEL"));
            if (cmsg.item_slot != null) {
                cmsg.item_slot.SetByUserObject(sh);
                cmsg.item_slot.OnViewArea();
            }
            // The dialog is disposed before the comparison. The match is exact, so input such as "
            // 4821" gets the error toast and no request is sent.
            cmsg.addEventListener("OnOk", e => {
                PopTextInput target = e.GetTarget<PopTextInput>();
                string s_input = target.text_input;
                target.Dispose(null);
                if (s_input != s_rand_delete_code){
                    CAToast.New(CAText.Get("MSG_RAND_CODE_INCORRECT"), 240);
                    return;
                }
                List<CAWebResultCallBack> cs = CAPlay.net.Req_Ship_Delete(sh.Id);
                // The success toast uses the name captured before the dialog, and appears only
                // when CheckError(false) reports no error.
                cs.Add (new CAWebResultCallBack(wrlt => {
                    if (wrlt.CheckError(false)) return;
                    CAToast.New(CAText.Get("MSG_THROW_SHIP_END", s_name_delete), 240);
                }));
            });

            return true;
        }

        /// <summary>
        /// Collects the ids of all ships that need repair and hands them to ShipRepairPrepare. An
        /// empty list shows a toast instead.
        /// </summary>
        void OnClickShipRepairAll(GEvent evt) {
            CAHaven hv = CAPlay.GetHaven(Id_Haven);
            if (hv == null)
                return;
            List<CAUO_Ship> lists = hv.GetShipsNeedRepair();
            if (lists.Count <= 0) {
                CAToast.New(CAText.Get("MSG_SHIP_REPAIR_NO"), 240);
                return;
            }
            List<long> ids = new List<long>();
            for (int i = 0, c = lists.Count; i < c; ++i)
                ids.Add(lists[i].Id);
            CAUIUtil.ShipRepairPrepare(ids);
        }
    }
}
