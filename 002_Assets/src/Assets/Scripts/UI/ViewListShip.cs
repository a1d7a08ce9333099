/*
 * Shows the ships of the haven `Id_Haven` as a scrolling list of `SelectorShipLine` rows and
 * reacts when a row is tapped or its command button is pressed. `RefreshList` picks ships by
 * `mode`, sorts them and builds each row through `AddLine`, which also routes the row's events to
 * `OnShipSelect` and `OnShipCommand`. Tapping a busy ship opens its work, acting or transport
 * handling; tapping a free ship opens a lazily created `ViewShipDetail` and, in multi-select,
 * updates the ordered selection kept in `_list_selected`. Set the requirement properties before
 * calling `RefreshList`, and call `SetToMultiSelect` before multi-select can be used.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using Zenbenia;
using Zenbenia.Unity;

using CaGameLib;

namespace CA.UI {

    /// <summary>
    /// 출발 항해를 위한 출발 배와 선택 또는 배 조회
    /// </summary>
    public class ViewListShip : CAUIViewList {

        /// <summary>
        /// This name is used both ways: `AddLine` listens for it on each row, and `OnShipSelect`
        /// dispatches it again from this view. `EVENT_SHIP_COMMAND` works the same way.
        /// </summary>
        public const string EVENT_SHIP_SELECT = "OnShipSelect";

        public const string EVENT_SHIP_COMMAND = "OnShipCommand";

        public const string EVENT_SHIP_SELECT_MULTI = "OnShipSelectMulti";

        /// <summary>
        /// The mode decides which ships `RefreshList` collects, how free ships are grouped, and
        /// which command-button text `AddLine` sets. The two acting modes also refresh
        /// automatically on user events.
        /// </summary>
        public enum LIST_MODE {
            all,
            acting_hunt,        // 사냥으로 활동중인 배
            acting_dispatch,    // 파견으로 활동중인 배
            act_start_single,   // 항해 출발 배 선택 모드 - 단일
            act_start_hunt,     // 항해 출발 배 선택 모드 - 사냥
            act_start_dispatch, // 항해 출발 배 선택 모드 - 파견
            act_war_general,    // 해전 모드 - 함대장 배
            set_item,   // 배에 아이템 세팅 모드 - 변경.교체
            set_agent,  // 배에 요원 세팅 모드 - 변경.교체
            set_canon,  // 배짐 변경 모드 - 변경.교체
            use_item,   // 배에 아이템 사용 모드 - 아이템 사용
            throw_ship, // 배 폐기 선택 모드
        }

        /// <summary>
        /// 표시 모드
        /// </summary>
        public LIST_MODE mode;

        /// <summary>
        /// True for the modes whose rows show a command button. `all`, the acting modes and
        /// `act_war_general` are not included, so in those modes `OnShipSelect` leaves the command
        /// buttons as they are.
        /// </summary>
        public bool isCommandMode {
            get {
                return mode == LIST_MODE.act_start_dispatch ||
                        mode == LIST_MODE.act_start_hunt ||
                        mode == LIST_MODE.act_start_single ||
                        mode == LIST_MODE.set_item ||
                        mode == LIST_MODE.set_agent ||
                        mode == LIST_MODE.set_canon ||
                        mode == LIST_MODE.use_item ||
                        mode == LIST_MODE.throw_ship;
            }
        }

        /// <summary>
        /// Holds the rows in the order they were added to `list_view`. It is emptied in
        /// `ClearLines` and walked by the selection handlers to mark rows.
        /// </summary>
        private List<SelectorShipLine> _lines = new List<SelectorShipLine>();
        /// <summary>
        /// The detail window for the tapped ship. It stays null until `CreateShipViewDetail` runs
        /// and is set back to null when the window is closed or removed.
        /// </summary>
        private ViewShipDetail _view_ship;

        /// <summary>
        /// When false, tapping a free ship only selects it and never opens the detail window.
        /// </summary>
        [HideInInspector]
        public bool isViewDetail = true;

        /// <summary>
        /// 출발 항구
        /// </summary>
        public long Id_Haven { get; set; }

        /// <summary>
        /// 스킬 발동시 요구 체력
        /// </summary>
        public int UseFatigue { get; set; }

        /// <summary>
        /// 스킬 발동시 요구 기력
        /// </summary>
        public int RequirePower { get; set; }

        /// <summary>
        /// 요원 제한
        /// </summary>
        public int LimitAgent { get; set; }

        /// <summary>
        /// 배의 hp가 부족하면 선택을 못하도록
        /// </summary>
        public int RequireShipHP { get; set; }

        /// <summary>
        /// 요원이 최소 몇명 이상이어야 하는지.
        /// </summary>
        public int AgentMin { get; set; }

        /// <summary>
        /// True while a detail window reference is held.
        /// </summary>
        public bool hasSubWindow {
            get {
                return _view_ship != null;
            }
        }

        // 다중 선택 여부 표현 속성들

        private int _countMultiSelectMax = 1;
        /// <summary>
        /// Multi-select state: `_isMultiSelect` and the list stay off and null until
        /// `SetToMultiSelect` runs. `_countMultiSelectMax` caps how many ships can be selected.
        /// </summary>
        private bool _isMultiSelect = false;
        /// <summary>
        /// Order matters here. The ship at index 0 is the primary one, and `RefreshMultiSelect`
        /// marks it differently from the rest.
        /// </summary>
        private List<CAUO_Ship> _list_selected;
        private UILabel _lb_multi_count;

        public bool isMultiSelect { get { return _isMultiSelect;} }

        /// <summary>
        /// Turns on multi-select. It returns without doing anything when `btn_ok` is null;
        /// otherwise it shows the buttons and label, starts an empty selection, wires the OK and
        /// all-select buttons, and draws the counter as `0/max`.
        /// </summary>
        public void SetToMultiSelect(int i_count_max, CAButton btn_ok, CAButton btn_all, UILabel lb_multi_count) {

            if (btn_ok == null) {
                return;
            }

            GUnity.ActiveOn(btn_ok);
            GUnity.ActiveOn(btn_all);
            GUnity.ActiveOn(lb_multi_count);

            _isMultiSelect = true;
            _countMultiSelectMax = i_count_max;
            _list_selected = new List<CAUO_Ship>();
            _lb_multi_count = lb_multi_count;

            eventManager.AddEventListener(btn_ok, EVENT_CLICK, OnShipSelectMulti);
            eventManager.AddEventListener(btn_all, EVENT_CLICK, OnShipSelectMultiAll);

            RefreshMultiSelect();
        }

        /// <summary>
        /// Runs the base dispose first, then drops the selection and the counter label.
        /// </summary>
        public override void Dispose(EventManager evtm = null) {

            base.Dispose(evtm);

            _lb_multi_count = null;
            if (_list_selected != null) {
                _list_selected.Clear();
            }
            _list_selected = null;
        }

        /// <summary>
        /// Subscribes to user-level change events so that the acting lists stay current without
        /// being reopened.
        /// </summary>
        public override void Awake() {
            
            base.Awake();
            
            eventManager.AddEventListener(CAPlay.user, "OnOperateActingChangeList", OnActingChangeList);
            eventManager.AddEventListener(CAPlay.user, "OnOperateTransportChangeList", OnTransportChangeList);
        }

        /// <summary>
        /// Refreshes while keeping the scroll position, and only in the acting modes. Other modes
        /// ignore the event.
        /// </summary>
        private void OnActingChangeList(GEvent evt) {
            if (mode == LIST_MODE.acting_hunt || mode == LIST_MODE.acting_dispatch) {
                RefreshList(false);
            }
        }

        private void OnTransportChangeList(GEvent evt) {
            if (mode == LIST_MODE.acting_hunt || mode == LIST_MODE.acting_dispatch) {
                RefreshList(false);
            }
        }

        /// <summary>
        /// Creates the scroll view only once, with a fixed row cell of 487 by 113.
        /// </summary>
        public override void CreateListView() {
            if (list_view == null) {
                list_view = gameObject.AddComponent<GScrollView>();
                list_view.CellWidth = 487;
                list_view.CellHeight = 113;
            }
        }

        public override void ClearLines() {

            base.ClearLines();

            if (_lines != null) {
                _lines.Clear();
            }
        }

        /// <summary>
        /// Rebuilds every row. It stops early, after the old rows have already been cleared, when
        /// the haven or its ships are missing. Pass false to keep the current scroll position.
        /// </summary>
        public void RefreshList(bool bRefreshPosition = true) {

            if (list_view == null) {
                return;
            }

            // The position is read before `ClearLines` empties the view, so it can be restored at
            // the end.
            float curpos = list_view.current_position;

            ClearLines();

            CAHaven haven = CAPlay.GetHaven(Id_Haven);
            if (haven == null) {
                return;
            }

            if (haven.ships == null) {
                return;
            }

            // The row prefab is loaded again on every refresh and passed to `AddLine`.
            GameObject obj_ship_line = Resources.Load("Scenes/Sim/Selector/SelectorShipLine") as GameObject;

            List<CAUO_Ship> ships = null;

            switch (mode) {
                case LIST_MODE.all: // 항구의 전체 
                    {
                        // `ToList` builds a new list, so the later `Sort` does not reorder the
                        // haven's own collection.
                        ships = haven.ships.ToList();
                    }
                    break;
                    
                case LIST_MODE.acting_hunt: // 사냥 활동 배들
                    {
                        ships = haven.GetShipsActing(CONSTANT.ACT_TYPE.HUNTING);
                    }
                    break;

                case LIST_MODE.acting_dispatch: // 파견 활동 배들
                    {
                        ships = haven.GetShipsActing(CONSTANT.ACT_TYPE.DISPATCH);
                    }
                    break;

                case LIST_MODE.act_start_single:    // 출항 - 단일
                case LIST_MODE.act_start_hunt:      // 출항 - 사냥
                case LIST_MODE.act_start_dispatch:  // 출항 - 파견
                case LIST_MODE.act_war_general:     // 해전 - 함대장 배
                case LIST_MODE.set_item:
                case LIST_MODE.set_agent:
                case LIST_MODE.set_canon:
                case LIST_MODE.use_item:
                case LIST_MODE.throw_ship:
                    {
                        ships = haven.GetShips();
                    }
                    break;
            }

            if (ships != null) {

                // 배 리스트를 획득해서 정렬

                ships.Sort((s1, s2) => {

                    if (!s1.isActing && !s2.isActing) { // 둘 다 활동 중이 아니다. 속성을 타는 항해 종류에 따라 우선 순위를 달리한다.
                        if (mode == LIST_MODE.act_start_dispatch || mode == LIST_MODE.act_start_single) {
                            // Dispatch and single departure put the GATHER group first. For
                            // example, s1 = GATHER and s2 = another group returns -1, so s1 comes
                            // first.
                            return s1.Tgroup == s2.Tgroup ? 0 : s1.Tgroup == CONSTANT.SHIP_GROUP.GATHER ? -1 : 1;
                        }
                        else if (mode == LIST_MODE.act_start_hunt) {
                            // Hunting reverses this, so a GATHER ship compares as 1 and goes after
                            // the other groups.
                            return s1.Tgroup == s2.Tgroup ? 0 : s1.Tgroup == CONSTANT.SHIP_GROUP.GATHER ? 1 : -1;
                        }
                        else {
                            return 0;
                        }
                    }
                    else {
                        return 0;
                    }
                });

                // Power is looked up in each ship's own haven (`ship.Id_Haven`), not in
                // `Id_Haven`.
                var list = new List<ShipAndPower>();
                foreach (var ship in ships) {
                    var sap = new ShipAndPower();
                    sap.ship = ship;
                    sap.power = CAPlay.GetHaven(ship.Id_Haven).GetShipTotalPower(ship);
                    list.Add(sap);
                }

                // Sorts by power, highest first, then by Id, highest first. For example, powers
                // 500 and 300 put 500 first; equal powers with Ids 7 and 3 put 7 first.
                list.Sort((a, b) => {
                    if (a.power != b.power) {
                        return a.power.CompareTo(b.power) * -1;
                    }
                    else {
                        return a.ship.Id.CompareTo(b.ship.Id) * -1;
                    }
                });

                // 배 리스트를 순회하면서 라인 추가 - 일을 할 수 없는 배들을 마지리로 밀어넣음
                foreach (var sap in list) {
                    var ship = sap.ship;

                    // The two passes use exactly opposite conditions. Each ship is therefore added
                    // once: free ships come first and busy ones last, each group in power order.
                    bool notDoingWork = !ship.isUpgrading && !ship.isTransport && !ship.isActing;
                    if (notDoingWork) {
                        AddLine(obj_ship_line, sap.ship);
                    }
                }
                foreach (var sap in list) {
                    var ship = sap.ship;

                    bool doingWork = ship.isUpgrading || ship.isTransport || ship.isActing;
                    if (doingWork) {
                        AddLine(obj_ship_line, sap.ship);
                    }
                }
            }

            // 스크롤 뷰는 레이아웃을 갱신
            if (bRefreshPosition) {
                // A full refresh resets the scroll position.
                list_view.ResetPosition(true, 4.0f);
            }
            else {
                // Otherwise the position captured before clearing is restored.
                list_view.current_position = curpos;
            }

            // The empty-list label is shown only when no row was added.
            GUnity.SetActive(lb_no_list, list_view.CountLine <= 0);
        }

        // 라인 하나 추가
        private void AddLine(GameObject obj_line_original, CAUO_Ship ship) {
            // The row is created under the scroll view's transform and registered with the view
            // before its data is set.
            var line = GMonoBehaviour.Instantiate<SelectorShipLine>(
                            obj_line_original,
                            list_view.transform, null);

            list_view.AddLine(line, false);
            // The requirements are copied into the row when it is created. Changing these
            // properties later only reaches existing rows after the next `RefreshList`.
            line.FatigueNeed = UseFatigue;
            line.RequirePower = RequirePower;
            line.LimitAgent = LimitAgent;
            line.RequireShipHP = RequireShipHP;
            line.SetShip(ship);

            // The handlers are registered through `eventManager`, which `OnDisposeSubWindow` also
            // uses to remove listeners.
            eventManager.AddEventListener(line, EVENT_SHIP_SELECT, OnShipSelect);
            eventManager.AddEventListener(line, EVENT_SHIP_COMMAND, OnShipCommand);

            _lines.Add(line);

            // 명령 버튼 표시가 필요한 경우

            string button_text = null;
            // Modes without a case here (`all`, acting, `act_war_general`) leave the text null, so
            // no button text is set.
            switch (mode) {
                case LIST_MODE.act_start_single: button_text = CAText.Get("ACT_START"); break;
                case LIST_MODE.act_start_hunt: button_text = CAText.Get("HUNT_START"); break;
                case LIST_MODE.act_start_dispatch: button_text = CAText.Get("DISPATCH_START"); break;
                case LIST_MODE.set_item:
                case LIST_MODE.set_agent:
                case LIST_MODE.set_canon:
                case LIST_MODE.use_item:
                case LIST_MODE.throw_ship:
                    button_text = CAText.Get("SELECT"); break;
            }

            if (!string.IsNullOrEmpty(button_text)) {
                line.SetCommandButtonText(button_text);
            }
        }

        /// <summary>
        /// Highlights only the tapped row. In multi-select it hides every command button; in
        /// command mode it shows the button on the tapped row only.
        /// </summary>
        private void OnShipSelect(GEvent evt) {

            SelectorShipLine line = evt.GetTarget<SelectorShipLine>();
            CAUO_Ship ship = evt.GetValue<CAUO_Ship>();

            if (line == null || ship == null) {
                return;
            }

            if (_lines == null) {
                return;
            }

            foreach (var e in _lines) {
                e.isSelected = e == line;
                if (_isMultiSelect) {
                    e.isViewCommandButton = false;
                }
                else if (isCommandMode) {
                    e.isViewCommandButton = e == line;
                }
            }

            // 활동 중일 때는 활동 창을 띄워줌.
            if (ship.isUpgrading) {
                if (_view_ship != null && _view_ship.isAppear) {
                    _view_ship.StartDisappear(true);
                }

                // If the work is complete, completion runs now; otherwise the time-cut prompt is
                // prepared. The acting and transport branches below follow the same pattern.
                CAOP_Work op_work = ship.upgrading;

                if (op_work.isComplete) {
                    CAUIUtil.ProcWorkComplete(op_work);
                }
                else {
                    CAUIUtil.TimeCutPrepare(op_work);
                }
                return;
            }
            else if (ship.isActing) {
                if (_view_ship != null && _view_ship.isAppear) {
                    _view_ship.StartDisappear(true);
                }

                CAOP_Acting op_acting = ship.acting;

                if (op_acting.isComplete) {
                    CAUIUtil.ProcActingComplete(op_acting);
                }
                else {
                    CAUIUtil.TimeCutPrepare(op_acting);
                }
                return;                
            }
            else if (ship.isTransport) {
                if (_view_ship != null && _view_ship.isAppear) {
                    _view_ship.StartDisappear(true);
                }

                CAOP_Transport op_transport = ship.transport;

                if (op_transport.isComplete) {
                    CAUIUtil.ProcTransportComplete(op_transport);
                }
                else {
                    CAUIUtil.TimeCutPrepare(op_transport);
                }
                return;
            }
            else {

                // 배를 소유함. 배를 선택한 시점에서 윈도우 생성
                if (isViewDetail) {
                    // `CreateShipViewDetail` does nothing if a window already exists, so the same
                    // window is reused and simply given the new ship.
                    CreateShipViewDetail();

                    // 활동 중이 아닌 경우 선택된 객체에 대한 아이템 정보 창을 표시
                    _view_ship.SetShip(ship);
                    _view_ship.StartAppear(true);
                }
            }

            // A ship without enough fatigue opens the restore popup instead of being toggled. That
            // path returns before `EVENT_SHIP_SELECT` is dispatched.
            if (isMultiSelect && _list_selected != null) {
                if (line.isInsufficientFatigue) { // 선택하려는 배의 체력이 부족했음, 체력 회복의 여지가 있다.
                    PopShipFatigue pop_fatigue = GMonoBehaviour.New<PopShipFatigue>(
                                        "UICommon/Popup/PopShipFatigue",
                                        CAPlay.trans);

                    pop_fatigue.Init(
                        CAText.Get("TITLE_FATIGUE_NOT_ENOUGHT"),
                        CAText.Get("MSG_FATIGUE_RESTORE_SHIP", line.FatigueNeed),
                        line.FatigueRestoreSphere,
                        ship);
                    return;
                }

                // Tapping the primary ship deselects it, and tapping another selected ship makes
                // it primary. For example, with [A,B,C], tapping C gives [C,A,B], and tapping C
                // again gives [A,B].
                int index = _list_selected.IndexOf(ship);
                if (index == 0) {
                    _list_selected.Remove(ship);
                }
                else if (index > 0) {
                    _list_selected.Remove(ship);
                    _list_selected.Insert(0, ship);
                }
                else {

                    // 해전 함대장 배 선택 조건이 추가된 탓에 조건 처리

                    bool ableNext = true;

                    // In sea-battle mode a ship with 0 HP or less cannot be added.
                    if (mode == LIST_MODE.act_war_general && ship.Hp <= 0) {
                        CAToast.New(CAText.Get("MSG_WAR_GENERAL_CANNOT_SELECT_SHIP_HP_0"), 240);
                        ableNext = false;

                    }

                    // Both checks run on their own, so both toasts can appear for the same tap.
                    if (_list_selected.Count >= _countMultiSelectMax) {
                        CAToast.New(CAText.Get("MSG_CANNOT_SELECT_SHIP_MULTI_MAX", _countMultiSelectMax), 240); 
                        ableNext = false;
                    }

                    if (ableNext) {
                        _list_selected.Add(ship);
                    }
                }
                RefreshMultiSelect();
            }

            // This is still dispatched after an add was refused by the HP or maximum checks.
            dispatchEvent(EVENT_SHIP_SELECT, ship);
        }

        /// <summary>
        /// Marks each row by where its ship sits in the selection: not selected, selected as
        /// primary (index 0), or selected. The counter reads `count/max`, for example `2/5`.
        /// </summary>
        private void RefreshMultiSelect() {

            if (_lines == null || _list_selected == null) {
                return;
            }

            int count = 0;

            foreach (var line in _lines) {
                int index = _list_selected.FindIndex((sh) => {
                    return sh == line.ship;
                });
                if (index < 0) {
                    line.SetMultiSelected(false, false);
                }
                else if (index == 0) {
                    line.SetMultiSelected(true, true);
                    count++;
                }
                else {
                    line.SetMultiSelected(true, false);
                    count++;
                }
            }
            GNGUI.SetText(_lb_multi_count, count + "/" + _countMultiSelectMax);
        }

        /// <summary>
        /// Runs these checks in order and stops at the first one that fails: fatigue (which opens
        /// the restore popup), power, the row's agent limit, ship HP, then the haven's agent count
        /// for this ship. For example, with `AgentMin` 2 and a ship carrying 1 agent,
        /// `MSG_AGENT_TOO_LOW` is shown.
        /// </summary>
        private void OnShipCommand(GEvent evt) {
            SelectorShipLine line = evt.GetTarget<SelectorShipLine>();
            CAUO_Ship ship = evt.GetValue<CAUO_Ship>();

            if (line == null || ship == null) {
                return;
            }

            if (line.isInsufficientFatigue) { // 선택하려는 배의 체력이 부족했음, 체력 회복의 여지가 있다.

                PopShipFatigue pop_fatigue = GMonoBehaviour.New<PopShipFatigue>(
                                        "UICommon/Popup/PopShipFatigue",
                                        CAPlay.trans);

                pop_fatigue.Init(
                    CAText.Get("TITLE_FATIGUE_NOT_ENOUGHT"),
                    CAText.Get("MSG_FATIGUE_RESTORE_SHIP", line.FatigueNeed),
                    line.FatigueRestoreSphere,
                    ship);
                return;
            }

            if (line.isInsufficientPower) { // 선택하려는 배의 기력이 부족함

                PopBasic.Alert(null, CAText.Get("MSG_POWER_NOT_ENOUGHT", line.RequirePower));
                return;
            }

            if (line.isLimitAgent) {    // 배에 제한 수 이상의 요원을 승선함
                PopBasic.Alert(null, CAText.Get("MSG_AGENT_TOO_MUCH", line.LimitAgent));
                return;
            }

            if (line.isInsufficientShipHP) {    // 선택하려는 배의 체력이 부족함

                PopBasic.Alert(null, CAText.Get("MSG_SHIPHP_NOT_ENOUGHT", line.RequireShipHP));
                return;
            }

            // A value of zero turns off the matching agent check, and the haven lookup is skipped
            // when both are zero.
            if (AgentMin > 0 || LimitAgent > 0) {

                CAHaven haven = CAPlay.GetHaven(Id_Haven);
                int agentCount = haven.GetAgentCountInShip(ship.Id);

                if (LimitAgent > 0 && agentCount > LimitAgent) {
                    PopBasic.Alert(null, CAText.Get("MSG_AGENT_TOO_MUCH", LimitAgent));
                    return;
                }

                if (AgentMin > 0 && agentCount < AgentMin) {
                    PopBasic.Alert(null, CAText.Get("MSG_AGENT_TOO_LOW", AgentMin));
                    return;
                }
            }

            dispatchEvent(EVENT_SHIP_COMMAND, ship);
        }

        /// <summary>
        /// When every row is already selected, this clears the selection. Otherwise it adds the
        /// eligible ships in display order after the ones already chosen, so the primary ship stays
        /// where it is.
        /// </summary>
        private void OnShipSelectMultiAll(GEvent evt) {

            if (_lines == null) {
                return;
            }

            if (_list_selected == null) {
                return;
            }

            // This compares counts only. With 6 rows and a maximum of 3, a second press finds 3 of
            // 6, skips the selected rows, reaches the cap and adds nothing.
            if (_lines.Count == _list_selected.Count) { // 전체 선택 시 스위칭하는 기능이 특별히 필요하지는 않지만, 이렇게 구현하고 싶다.
                _list_selected.Clear();
            }
            else {

                // 라인들을 순회하면서 가능한 배를 리스트에 추가
                for (int i = 0, imax = _lines.Count;i<imax;i++) {
                    SelectorShipLine line = _lines[i];
                    if (line == null || line.ship == null) {
                        continue;
                    }

                    // The same filters as a tap apply here, except that ships lacking fatigue are
                    // skipped silently instead of opening a popup.
                    if (line.isInsufficientFatigue) { // 선택하려는 배의 체력이 부족했음, 체력 회복의 여지가 있다.
                        continue;
                    }

                    CAUO_Ship sh = line.ship;
                    if (_list_selected.IndexOf(sh) >= 0) {
                        continue;
                    }

                    // 해전 함대장 배 선택 조건이 추가된 탓에 조건 처리
                    if (mode == LIST_MODE.act_war_general && sh.Hp <= 0) {
                        continue;
                    }

                    if (sh.isUpgrading||sh.isActing||sh.isTransport) {
                        continue;
                    }

                    // The cap is checked after the filters, so only an eligible ship can end the
                    // loop.
                    if (_list_selected.Count >= _countMultiSelectMax) {
                        break;
                    }

                    _list_selected.Add(sh);
                }
            }

            RefreshMultiSelect();
        }

        /// <summary>
        /// Confirms the multi-selection. In sea-battle mode the agents and sizes of all selected
        /// ships are summed against the haven's limits.
        /// </summary>
        private void OnShipSelectMulti(GEvent evt) {

            if (_list_selected == null || _list_selected.Count <= 0) {
                CAToast.New(CAText.Get("NO_SHIP_SELECTED"), 240);
                return;
            }

            CAHaven hv = CAPlay.GetHaven(Id_Haven);
            if (hv == null) {
                return;
            }

            if (mode == LIST_MODE.act_war_general) {

                int agentSum = _list_selected.Sum((sh) => {
                    return hv.GetAgentCountInShip(sh.Id);
                });

                if (agentSum > hv.limit_agent) {    // 선택된 배들의 총 요원 제한이 있다.
                    CAToast.New(CAText.Get("SHIP_SELECTED_OVER_LIMIT_AGENT", agentSum, hv.limit_agent), 240);
                    return;
                }

                int sizeSum = _list_selected.Sum((sh) => {
                    return sh.Size;
                });

                if (sizeSum > hv.limit_ship) {  // 선택된 배들의 사이즈 제한이 있다.
                    CAToast.New(CAText.Get("SHIP_SELECTED_OVER_LIMIT", sizeSum, hv.limit_ship), 240);
                    return;
                }

            }

            // Unlike `OnShipCommand`, these limits apply to the total across all selected ships.
            // For example, with `LimitAgent` 10, ships carrying 4 and 7 agents give 11, which is
            // rejected.
            if (AgentMin > 0 || LimitAgent > 0) {

                int agentCount = _list_selected.Sum((sh) => {
                    return hv.GetAgentCountInShip(sh.Id);
                });

                if (LimitAgent > 0 && agentCount > LimitAgent) {
                    PopBasic.Alert(null, CAText.Get("MSG_AGENT_TOO_MUCH", LimitAgent));
                    return;
                }

                if (AgentMin > 0 && agentCount < AgentMin) {
                    PopBasic.Alert(null, CAText.Get("MSG_AGENT_TOO_LOW", AgentMin));
                    return;
                }
            }

            // The selection list itself is passed as the event value.
            dispatchEvent(EVENT_SHIP_SELECT_MULTI, _list_selected);
        }

        /// <summary>
        /// Closes the detail window, or its own sub-window, through `RemoveSubWindow`.
        /// </summary>
        private void OnLinePrepareSubWindow(GEvent evt) {

            RemoveSubWindow();
        }

        /// <summary>
        /// Removes one layer per call. If the detail window has its own sub-window, only that is
        /// removed and its result returned; otherwise the detail window is disposed and null is
        /// returned.
        /// </summary>
        public override CAUIWindow RemoveSubWindow() {

            if (_view_ship == null) {
                return null;
            }

            if (_view_ship.hasSubWindow) {
                return _view_ship.RemoveSubWindow();
            }

            _view_ship.StartDispose(eventManager);
            _view_ship = null;
            return null;
        }

        /// <summary>
        /// Dispatches `OnPrepareSubWindow` before creating the window so that listeners can close
        /// theirs first. It then wires dispose and close handling, and links the window to
        /// `_link_window` when one is set.
        /// </summary>
        private void CreateShipViewDetail() {
            if (_view_ship != null) {
                return;
            }

            dispatchEvent("OnPrepareSubWindow");

            _view_ship = GMonoBehaviour.New<ViewShipDetail>("Scenes/Sim/View/ViewShipDetail", CAPlay.trans);
            eventManager.AddEventListener(_view_ship, "OnStartDispose", OnDisposeSubWindow);
            eventManager.AddEventListener(_view_ship, EVENT_DISPOSE, OnDisposeSubWindow);
            eventManager.AddEventListener(_view_ship, EVENT_CLOSE, (ev) => {
                _view_ship.StartDispose(eventManager);
                _view_ship = null;
            } );

            if (_link_window != null) {
                _link_window.window_sub = _view_ship;
                // When the detail window opens a sub-window of its own, the linked window is
                // hidden.
                eventManager.AddEventListener(_view_ship, "OnPrepareSubWindow", (ev) => {                    
                    if (_link_window != null) {
                        _link_window.StartDisappear(false);
                    }
                } );
            }
            GNGUI.BringForward(_view_ship, true);
        }

        /// <summary>
        /// Removes every listener on the window being disposed, then dispatches `OnRemoveSubWindow`
        /// from this view.
        /// </summary>
        private void OnDisposeSubWindow(GEvent evt) {
            if (eventManager != null) {
                eventManager.RemoveEventListener(evt.currentTarget);
            }
            dispatchEvent("OnRemoveSubWindow");
        }

        /// <summary>
        /// Pairs each ship with a power value computed once per refresh, so the sort comparer does
        /// not look up the haven again for each comparison.
        /// </summary>
        struct ShipAndPower {
            public CAUO_Ship ship;
            public long power;
        }
    }
}
