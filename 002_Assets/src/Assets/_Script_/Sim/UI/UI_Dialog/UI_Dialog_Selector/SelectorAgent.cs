/*
 * Shows a list of agents, taken from a supplied list or from a haven's agents, that can be
 * filtered, narrowed by mode and sorted. The list appears either as one-column lines or as
 * three-column thumbnails. RefreshList rebuilds every row from scratch and records each row in
 * _lines, which MarkSelectLine and FocusLine then search by agent Id. A click marks the row and
 * opens a ViewAgentDetail popup, and the next click or the command button dispatches
 * EVENT_AGENT_COMMAND. In ITEM_EQUIP mode that command also sends an equip request, and the window
 * disposes itself once the item is equipped. Callers set mode, SetModeItemEquip, SetAgentList or
 * SetDefaultSelectId before the refresh that should use them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Zenbenia.Unity;
using static CaGameLib.CONSTANT;


namespace CA.UI
{
    public class SelectorAgent : CAUIWindow
    {
        /// <summary>
        /// Resource path that New instantiates the window from.
        /// </summary>
        private const string PREFAB = "Scenes/Sim/Selector/SelectorAgent";

        //---------------------------------
        public const string EVENT_AGENT_SELECT = "OnAgentSelect";
        /// <summary>
        /// Both names are dispatched by this window with the agent as value, and are also the
        /// events it listens for on each SelectorAgentLine.
        /// </summary>
        public const string EVENT_AGENT_COMMAND = "OnAgentCommand";

        /// <summary>
        /// Decides which agents RefreshList removes and whether rows show a SELECT command button;
        /// LIST_ONLY removes nothing extra and never shows the button.
        /// </summary>
        public enum MODE
        {
            LIST_ONLY = 0,
            SHIP_SELECT,
            MANAGE_SELECT,
            SCOUT_SELECT,
            SELECT_ONLY,
            ITEM_EQUIP,
        }

        /// <summary>
        /// Stored in PlayerPrefs as its int value, so LINE (0) is what a missing key gives back.
        /// </summary>
        public enum VIEW_MODE
        {
            LINE = 0,
            THUMB = 1,
        }

        public UILabel      lb_title;
        public Zenbenia.Unity.GScrollView   scroll_view;
        public UILabel      lb_no_list;
        public CAButton     btn_change_view_mode;
        public CAButton     btn_close;
        public UIPanel      pn_group_ui;

        //============================
        public MODE         mode = MODE.LIST_ONLY;
        public VIEW_MODE    view_mode = VIEW_MODE.LINE;
        //---------------------------------
        ATTACK_RANGE            _type_pos = ATTACK_RANGE.E0_NONE;
        ATTACK_TYPE             _type_atk = ATTACK_TYPE.E0_NONE;
        CASelectboxAgentType    _type_select_atk;
        CASelectboxAgentPos     _type_select_pos;
        CASelectboxAgentSort    _type_select_sort;
        /// <summary>
        /// Static, so the chosen sort is shared by every SelectorAgent in the process and survives
        /// closing the window; Start seeds the sort box from it.
        /// </summary>
        private static AgentSort _type_sort = 0;
        /// <summary>
        /// Read only by the MANAGE_SELECT filter, through CheckBuildManagable.
        /// </summary>
        public BUILD_TGROUP     Tgroup_Build;
        //---------------------------------
        List<ICAAgentSetable>   _lines = new List<ICAAgentSetable>();
        CAUO_Item_Equip         _item_for_equip;
        ViewAgentDetail         _view_agent;
        //--------------------------------------
        long                    _Id_Agent_DefaultSelected = 0;
        /// <summary>
        /// When non-null this list replaces the haven's agents as the source, and the haven is not
        /// looked up in RefreshList.
        /// </summary>
        List<CAUO_Agent>        _list_agent_default;

        /// <summary>
        /// True: first click marks and previews, a further click on the selected thumb or the
        /// line's command button commits. False: any click commits at once.
        /// </summary>
        public bool isSelectWithDoubleClick = true;

        public SelectorAgent()
        {
        }

        public static SelectorAgent New(Transform parent = null)
        {
            // Falls back to the global play transform when no parent is given.
            if (parent == null) parent = CAPlay.trans;
            return GMonoBehaviour.New<SelectorAgent>(PREFAB, parent);
        }

        /// <summary>
        /// Each filter setter rebuilds the list at once, so setting several of them triggers
        /// several refreshes.
        /// </summary>
        public ATTACK_RANGE type_pos { get {return _type_pos; } set { _type_pos = value; RefreshList(); } }
        public ATTACK_TYPE type_atk { get {return _type_atk; } set { _type_atk = value; RefreshList(); } }
        public AgentSort type_sort { get { return _type_sort; } set { _type_sort = value; RefreshList(); } }
        /// <summary>
        /// Set only by SetList; picks the haven used as list source, for equipping and for matching
        /// OnAgentChangeList events.
        /// </summary>
        public long Id_Haven { get; private set; }
        public int ShipSlotNo { get; set; }

        #region 유니티 오버라이드 처리 함수모음
        public override void Awake()
        {
            base.Awake();
            this.SetAppearPos(64);

            // PlayerDefs를 확인하여 저장된 값이 있으면 가져온다.
            try
            {
                // GetInt gives 0 for a missing key, so LINE; any stored value other than LINE
                // takes the thumbnail branch in RefreshList, and a failure leaves the default.
                int iMode = PlayerPrefs.GetInt("SelectorAgentViewMode");
                view_mode = (VIEW_MODE)iMode;
            }
            catch { }
        }

        public override void Start()
        {
            base.Start();

            // The three select boxes are created once. The position and type boxes are not given
            // the current filter here, so a SetList call made before Start does not show its
            // values in them.
            if (_type_select_pos == null)
            {
                _type_select_pos = GMonoBehaviour.New<CASelectboxAgentPos>("UICommon/Component/CASelectboxAgentPos", pn_group_ui.transform);
                _type_select_pos.SetXY(-165, -265);
                eventManager.AddEventListener(_type_select_pos, "OnChange", delegate (GEvent e) {
                    // Going through the property also rebuilds the list.
                    type_pos = e.GetValue<ATTACK_RANGE>();
                });
            }

            if (_type_select_atk == null)
            {
                _type_select_atk = GMonoBehaviour.New<CASelectboxAgentType>("UICommon/Component/CASelectboxAgentType", pn_group_ui.transform);
                _type_select_atk.SetXY(-105, -265);
                eventManager.AddEventListener(_type_select_atk, "OnChange", delegate (GEvent e)
                {
                    type_atk = e.GetValue<ATTACK_TYPE>();
                });
            }

            if (_type_select_sort == null)
            {
                _type_select_sort = GMonoBehaviour.New<CASelectboxAgentSort>("UICommon/Component/CASelectboxAgentSort", pn_group_ui.transform);
                _type_select_sort.SetXY(105, -265);
                _type_select_sort.type_selected = _type_sort;
                eventManager.AddEventListener(_type_select_sort, "OnChange", delegate (GEvent e)
                {
                    type_sort = e.GetValue<AgentSort>();
                });
            }

            eventManager.AddEventListener(btn_change_view_mode, EVENT_CLICK, delegate (GEvent e)
            {
                // Toggles between the two layouts, saves the choice for later windows, then
                // rebuilds, which also resets the scroll position.
                view_mode = (view_mode == VIEW_MODE.LINE) ? VIEW_MODE.THUMB : VIEW_MODE.LINE;
                try
                {
                    PlayerPrefs.SetInt("SelectorAgentViewMode", (int)view_mode);
                }
                catch { }
                RefreshList();
            });

            eventManager.AddEventListener(btn_close, EVENT_CLICK, OnClickClose);

            // Rebuilds when the shown haven's agent list changes, passing false to keep the
            // current scroll position.
            eventManager.AddEventListener(CAPlay.user, "OnAgentChangeList", delegate (GEvent evt)
            {
                CAHaven hv = evt.GetValue<CAHaven>();
                if(hv != null && hv.Id == Id_Haven)
                {
                    RefreshList(false);
                }
            });
        }
        #endregion

        //--------------------------------------------------------------------------

        //--------------------------------------------------------------------------
        //      public functions
        //--------------------------------------------------------------------------
        //타이틀 이름 확정.
        public void SetTitle(string s)
        {
            GNGUI.SetText(lb_title, s);
        }
        
        
        //타이틀 아이콘 확정.
        public void SetTitleIcon(CAItemSlot cs)
        {
            // A null slot is ignored. Otherwise the slot is parented to the UI panel, and the
            // title label is shifted right to make room for it.
            if (cs == null) return;
            cs.AddChildTo(pn_group_ui, true);
            cs.SetXY(-170, 257);
            cs.SetScales(0.3f);
            lb_title.SetX(-143.0f);
        }

        
        
        //처음 들어가자마자 자동선택인덱스 확정.
        public void SetDefaultSelectId(long l_Id_Agent)
        {
            // Only stored; it takes effect in the next RefreshList, and only if that agent
            // survives the filters.
            _Id_Agent_DefaultSelected = l_Id_Agent;
        }
        //리스트내부들 설정.
        public void SetList(long l_id_haven, ATTACK_RANGE pos, ATTACK_TYPE atk)
        {
            this.Id_Haven = l_id_haven;
            // Writes the fields directly rather than through the properties, so only the single
            // RefreshList below runs.
            this._type_pos = pos;
            this._type_atk = atk;
            // The boxes are null until Start, so before that only the fields change.
            if (_type_select_atk != null)
                _type_select_atk.type_selected = atk;

            if (_type_select_pos != null)
                _type_select_pos.type_selected = pos;
            RefreshList();
        }

        protected void ClearLines()
        {
            // Removes rows from the scroll view through eventManager before forgetting them
            // locally.
            if (_lines == null) return;
            if (scroll_view != null)
                scroll_view.ClearLines(eventManager);
            _lines.Clear();
        }
        
        public  void SetAgentList(List<CAUO_Agent> arr_ag, bool bRefresh)
        {
            // Keeps the caller's reference; RefreshList copies it before filtering, so the
            // caller's list is never changed.
            _list_agent_default = arr_ag;
            if (bRefresh)
                RefreshList();
        }

        //--------------------------------------------------------------------------
        public void RefreshList(bool bRefreshPosition = true)
        {
            // Read before the rows are cleared, so a refresh called with false can restore it
            // afterwards.
            float f_recent_pos = scroll_view.current_position;
            ClearLines();
            List<CAUO_Agent> arr_ag = null;
            CAHaven hv = null;
            if (_list_agent_default != null)
            {
                // Copied because RemoveAll and Sort below work in place and would otherwise change
                // the supplied list or the haven's agents.
                arr_ag = _list_agent_default.ToList();
            }
            else
            {
                hv= CAPlay.GetHaven(Id_Haven);
                // An unknown haven leaves the view empty and returns before the no-list label is
                // updated.
                if(hv == null) { return; }
                arr_ag = hv.agents.ToList();
            }
            if (_type_pos != ATTACK_RANGE.E0_NONE)
                arr_ag.RemoveAll(delegate (CAUO_Agent ag) { return ag.config.Range != _type_pos; });
            if (_type_atk != ATTACK_TYPE.E0_NONE)
                arr_ag.RemoveAll(delegate (CAUO_Agent ag) { return ag.AttackType != _type_atk; });

            // SHIP_SELECT keeps only agents whose ShipId is 0 or less.
            if (mode == MODE.SHIP_SELECT)
                arr_ag.RemoveAll(delegate (CAUO_Agent ag) { return ag.ShipId > 0; });
            if (mode == MODE.MANAGE_SELECT)
                arr_ag.RemoveAll(delegate (CAUO_Agent ag) { return hv == null || ag.CheckBuildManagable(Tgroup_Build) == false || hv.GetBuildAgentManaging(ag) != null; });

            if (mode == MODE.ITEM_EQUIP && _item_for_equip != null)
            {
                // Keeps only agents the pending item can be equipped on; skipped when
                // SetModeItemEquip was not called.
                arr_ag.RemoveAll(delegate (CAUO_Agent ag) { return _item_for_equip.CheckAgentEquipable(ag) == false; });
            }

            // Each comparer is negated, so the list sorts descending. For example, levels 3, 7 and
            // 5 become 7, 5, 3. List.Sort is not stable, so agents with equal values may swap
            // places. Any other sort value keeps the source order.
            switch (type_sort)
            {
                default: break;
                case AgentSort.POWER: arr_ag.Sort(delegate (CAUO_Agent s1, CAUO_Agent s2) { return (s1.TotalScore.CompareTo(s2.TotalScore)) * -1; }); break;
                case AgentSort.LV: arr_ag.Sort(delegate (CAUO_Agent s1, CAUO_Agent s2) { return (s1.Level.CompareTo(s2.Level)) * -1; }); break;
                case AgentSort.DPS: arr_ag.Sort(delegate (CAUO_Agent s1, CAUO_Agent s2) { return (s1.stat_total.Dps.CompareTo(s2.stat_total.Dps)) * -1; }); break;
                case AgentSort.DEF: arr_ag.Sort(delegate (CAUO_Agent s1, CAUO_Agent s2) { return (s1.stat_total.Def.CompareTo(s2.stat_total.Def)) * -1; }); break;
                case AgentSort.HP: arr_ag.Sort(delegate (CAUO_Agent s1, CAUO_Agent s2) { return (s1.stat_total.Hp.CompareTo(s2.stat_total.Hp)) * -1; }); break;
            }

            // One full-width column. The vertical padding is minus half the 150 cell height, so it
            // comes to -75.
            if (view_mode == VIEW_MODE.LINE)
            {
                scroll_view.SetX(157.5f);
                scroll_view.CellWidth = 333;
                scroll_view.CellHeight = 150;
                scroll_view.ColumnPerRow = 1;
                scroll_view.CellPaddingX = 166.0f;
                scroll_view.CellPaddingY = -150.0f / 2;

                // The line prefab is loaded once per refresh and cloned for each agent.
                GameObject objOrigin = Resources.Load("Scenes/Sim/Selector/SelectorAgentLine") as GameObject;
                foreach (CAUO_Agent ag in arr_ag) AddLine(objOrigin, ag);
            }
            else
            {
                // Three columns of 120-wide cells for the thumbnail view.
                scroll_view.SetX(136.5f);
                scroll_view.CellWidth = 120;
                scroll_view.CellHeight = 145;
                scroll_view.ColumnPerRow = 3;
                scroll_view.CellPaddingX = 62.5f;
                scroll_view.CellPaddingY = -62.5f;

                foreach (CAUO_Agent ag in arr_ag) AddLineAsThumb(ag);
            }


            if (_Id_Agent_DefaultSelected > 0)
            {
                // A default selection overrides the scroll handling below: the row is marked and
                // scrolled into view. The detail popup opens only if the agent is still in the
                // filtered list.
                MarkSelectLine(_Id_Agent_DefaultSelected);
                FocusLine(_Id_Agent_DefaultSelected);
                CAUO_Agent ag= arr_ag.Find((agt) => { return agt.Id == _Id_Agent_DefaultSelected; });
                if (ag != null)
                    CreateViewAgent(ag);
                
                _Id_Agent_DefaultSelected = 0;
            }
            else
            {
                // True puts the list back at its top, and false restores the position saved before
                // clearing.
                if (bRefreshPosition)
                {
                    scroll_view.ResetPosition();
                }
                else
                {
                    scroll_view.current_position = f_recent_pos;
                }
            }

            // The empty-list label shows when the scroll view holds no rows after filtering.
            GUnity.SetActive(lb_no_list, scroll_view.CountLine <= 0);
            GNGUI.BringForward(pn_group_ui);
        }

        //--------------------------------------------------------------------------
        public void SetModeItemEquip(CAUO_Item_Equip eq)
        {
            // Only affects rows built by later refreshes. The web-response listener lets the
            // window close itself once the server confirms the equip.
            mode = MODE.ITEM_EQUIP;
            _item_for_equip = eq;
            eventManager.AddEventListener(CAPlay.net, "OnWebResponse", OnRecvWebData);
        }


        //--------------------------------------------------------------------------
        //      private functions
        //--------------------------------------------------------------------------
        private void AddLineAsThumb(CAUO_Agent ag)
        {
            // Thumbnails are built in code rather than from a loaded prefab. They are added to the
            // scroll view before SetAgent fills them.
            CAThumbAgent line = CAThumbAgent.New(scroll_view.transform);
            scroll_view.AddLine(line, false);
            line.isSelector = true;
            line.isUseMedicalTimeCut = false;
            line.isView_lv_name = true;
            line.SetAgent(ag);
            line.SetScales(0.875f);


            // Thumbnails report clicks through a single OnSelect event; there is no separate
            // command event as on lines.
            eventManager.AddEventListener(line, "OnSelect", OnAgentSelectThumb);

            _lines.Add(line);

            // Every mode except LIST_ONLY labels the thumbnail button SELECT.
            switch (mode)
            {
                case MODE.MANAGE_SELECT:
                case MODE.SCOUT_SELECT:
                    line.SetButtonText(CAText.Get("SELECT"));
                    break;
                case MODE.SHIP_SELECT:
                    line.SetButtonText(CAText.Get("SELECT"));
                    break;
                case MODE.SELECT_ONLY:
                    line.SetButtonText(CAText.Get("SELECT"));
                    break;
                case MODE.ITEM_EQUIP:
                    line.SetButtonText(CAText.Get("SELECT"));
                    break;
            }
        }

        private void AddLine(GameObject obj_line_original, CAUO_Agent ag)
        {
            // Cloned from the prefab loaded once in RefreshList, then registered for both select
            // and command events.
            SelectorAgentLine line = GMonoBehaviour.Instantiate<SelectorAgentLine>(obj_line_original, scroll_view.transform);
            scroll_view.AddLine(line, false);
            line.SetAgent(ag);
            eventManager.AddEventListener(line, EVENT_AGENT_SELECT, OnAgentSelect);
            eventManager.AddEventListener(line, EVENT_AGENT_COMMAND, OnAgentCommand);

            _lines.Add(line);

            switch (mode)
            {
                case MODE.MANAGE_SELECT:
                case MODE.SCOUT_SELECT:
                    line.SetCommandButtonText(CAText.Get("SELECT"));

                    // In the two selecting modes the line text shows the agent's manager skill.
                    // The square-bracket codes are colour tags, and [-] ends a colour.
                    CAUO_Agent_Skill o = ag.skill_manager;
                    if (o != null)
                    {
                        System.Text.StringBuilder sbSkWork = new System.Text.StringBuilder();
                        sbSkWork.Append("[638AFB]").Append(o.sk.Name).Append("[-]");
                        if (o.sk != null && !string.IsNullOrEmpty(o.sk.Rank))
                        {
                            sbSkWork.Append(" [BBBBBB]").Append(CAText.Get("TXT_SKILL_RANK")).Append("[-] ").Append(o.sk.Rank);
                        }
                        // Adds a red learn-level note when a levelled agent is below the skill's
                        // level. For example, Level 5 with lv 10 shows it, and Level 0 never does.
                        if (ag.Level > 0 && ag.Level < o.lv)
                        {
                            sbSkWork.Append("\n")
                                .Append("[FF5555]")
                                .Append(" (" + CAText.Get("TXT_SKILL_LEARN_LV") + " : " + o.lv + ")");
                        }
                        sbSkWork.Append("\n").Append(o.sk.Desc);
                        line.SetTextMode(sbSkWork.ToString(), true, true, true);
                    }
                    else
                    {
                        // Agents with no manager skill get a fixed message in place of the skill
                        // text.
                        line.SetTextMode(CAText.Get("AGENT_NOT_HAVE_MANAGER_SKILL"), true, true, true);
                    }
                    break;
                case MODE.SHIP_SELECT:
                    line.SetCommandButtonText(CAText.Get("SELECT"));
                    break;
                case MODE.SELECT_ONLY:
                    line.SetCommandButtonText(CAText.Get("SELECT"));
                    break;
                case MODE.ITEM_EQUIP:
                    line.SetCommandButtonText(CAText.Get("SELECT"));
                    break;
            }
        }

        private void OnAgentSelectThumb(GEvent evt)
        {
            // Needs both the sender thumbnail and its agent, otherwise the click is ignored.
            CAThumbAgent line = evt.GetTarget<CAThumbAgent>();
            CAUO_Agent ag = evt.GetValue<CAUO_Agent>();
            
            if (line == null || ag == null) return;
            if (_lines == null) return;
            
            // With double-click selection, a click on the thumbnail already marked commits; the
            // first click only marks it and opens the preview.
            if (isSelectWithDoubleClick == false || line.isSelected)
            {
                DispatchAgentCommand(ag);
            }
            else
            {
            MarkSelectLine(ag.Id);
            dispatchEvent(EVENT_AGENT_SELECT, ag);
            //캐릭터 세부내용을 별도 팝업으로 표시
            CreateViewAgent(ag);
            }
            
        }

        private void FocusLine(long l_Id_Agent)
        {
            // Scrolls to the first row holding the agent and stops there. It does nothing when no
            // row matches, for example when the agent was filtered out.
            foreach(ICAAgentSetable line in _lines)
            {
                if(line is CAThumbAgent)
                {
                    CAThumbAgent line_cast = (CAThumbAgent)line;
                    if (line_cast.Id_Agent != l_Id_Agent)
                        continue;
                    scroll_view.Focus(line_cast);
                    break;
                }
                if(line is SelectorAgentLine)
                {
                    SelectorAgentLine line_cast = (SelectorAgentLine)line;
                    if (line_cast.Id_Agent != l_Id_Agent)
                        continue;
                    scroll_view.Focus(line_cast);
                    break;
                }
            }
        }

        protected void MarkSelectLine(long l_Id_Agent)
        {
            // Leaves exactly the rows with the given Id selected and unselects all others, so
            // passing an Id not in the list clears the selection.
            foreach (ICAAgentSetable line in _lines)
            {
                if (line is CAThumbAgent)
                {
                    CAThumbAgent line_cast = (CAThumbAgent)line;
                    line_cast.isSelected = (line_cast.Id_Agent == l_Id_Agent);
                    continue;
                }
                if (line is SelectorAgentLine)
                {
                    SelectorAgentLine line_cast = (SelectorAgentLine)line;
                    line_cast.isSelected = (line_cast.Id_Agent == l_Id_Agent);

                    // In every mode but LIST_ONLY, only the selected line shows its command
                    // button.
                    if (mode == MODE.SCOUT_SELECT || mode == MODE.MANAGE_SELECT || 
                        mode == MODE.SHIP_SELECT || mode == MODE.SELECT_ONLY || 
                        mode == MODE.ITEM_EQUIP)
                    {
                        line_cast.isViewCommandButton = (line_cast.Id_Agent == l_Id_Agent);
                    }
                    continue;
                }
            }
        }

        private void OnAgentSelect(GEvent evt)
        {
            SelectorAgentLine line = evt.GetTarget<SelectorAgentLine>();
            CAUO_Agent ag = evt.GetValue<CAUO_Agent>();
            if(line == null || ag == null) return;
            if (_lines == null) return;

            // Lines commit through their own command button, so with double-click selection a line
            // click only marks and previews.
            if(isSelectWithDoubleClick)
            {
                MarkSelectLine(ag.Id);
                dispatchEvent(EVENT_AGENT_SELECT, ag);

                //캐릭터 세부내용을 별도 팝업으로 표시
                CreateViewAgent(ag);
            }
            else
            {
                DispatchAgentCommand(ag);
            }
            
        }

        private void CreateViewAgent(CAUO_Agent ag)
        {
            // Reuses the open detail popup if there is one, so repeated clicks only swap the agent
            // shown in it.
            if (_view_agent != null)
            {
                _view_agent.SetAgent(ag);
                _view_agent.StartAppear();
            }
            else
            {
                // Registered as window_sub so OnBackbutton can recognise it as the last sub
                // window.
                window_sub = _view_agent = ViewAgentDetail.New();
                _view_agent.window_view_position = this.GetNextViewPosition();
                GNGUI.BringForward(_view_agent);
                GNGUI.BringForward(this);
                _view_agent.StartAppear();

                _view_agent.mode_selector = mode;
                _view_agent.SetAgent(ag);
                
                // Clearing the field on close makes the next selection build a fresh popup instead
                // of reusing a disposed one.
                eventManager.AddEventListener(_view_agent, EVENT_CLOSE, delegate (GEvent ev)
                {
                    _view_agent.StartDispose(eventManager);
                    _view_agent = null;
                });
            }
        }

        private void OnAgentCommand(GEvent evt)
        {
            // Fired by a line's command button; it commits the agent without changing the
            // selection.
            SelectorAgentLine line = evt.GetTarget<SelectorAgentLine>();
            CAUO_Agent ag = evt.GetValue<CAUO_Agent>();
            if(line == null || ag == null) return;

            DispatchAgentCommand(ag);
        }

        private void DispatchAgentCommand(CAUO_Agent ag)
        {
            if (ag == null) return;

            // The command event is sent first, so listeners get it in every mode, including when
            // the equip step below ends the window.
            dispatchEvent(EVENT_AGENT_COMMAND, ag);

            //아이템 장비(SetModeItemEquip)으로 호출된 경우에 장착메시지 서버로 발송
            if (mode == MODE.ITEM_EQUIP && _item_for_equip != null)
            {
                SetItemEquipToAgent(ag, _item_for_equip.Id);
            }
        }

        /// <summary>
        /// Looks for the first empty slot from 1 to SlotCount. For example, with SlotCount 3 and
        /// slot 1 filled, slot 2 is used.
        /// </summary>
        private void SetItemEquipToAgent(CAUO_Agent ag, long l_id_item)
        {
            CAHaven hv = CAPlay.GetHaven(Id_Haven);
            if(hv != null)
            {
                CAUO_Item_Equip item = hv.GetItemEquip(l_id_item);
                // A missing item, or one that already has an agent, sends no request, and the
                // window is still disposed below.
                if(item != null && item.AgentId <= 0)
                {
                    int i_free_slot = 0;
                    for(int i = 1; i <= ag.SlotCount; i++)
                    {
                        if (hv.GetItemEquipInAgent(ag.Id, i) != null) continue;
                        i_free_slot = i;
                        break;
                    }
                    if(i_free_slot <= 0)
                    {
                        // With every slot full the alert shows and the method returns early, so
                        // the window stays open for another choice.
                        PopBasic.Alert(null, CAText.Get("MSG_AGENT_CANNOT_EQUIP_NO_SLOT"));
                        return;
                    }
                    CAUIUtil.AgentEquipSet(item, ag, i_free_slot);
                }
            }

            // The window is disposed right after the request is sent, so it does not wait for the
            // server response.
            this.Dispose();
        }

        public override CAUIWindow OnBackbutton()
        {
            var subwin = LastSubWindow;
            // When the detail popup is the top sub window, Back closes the popup and this selector
            // together; otherwise the base handling applies.
            if (subwin == _view_agent)
            {
                this._view_agent.Dispose(this.eventManager);
                this.Dispose(window_mother != null ? window_mother.eventManager : null);
                return this;
            }

            return base.OnBackbutton();
        }

        #region 이벤트 핸들러 처리
        public void OnClickClose(GEvent evt)
        {
            // Routes the close button through the parent window's back handling when there is a
            // parent, so the parent decides what closes.
            if (window_mother != null)
                window_mother.OnBackbutton();
            else
                OnBackbutton();
        }

        /// <summary>
        /// Reacts only to equip responses while in item-equip mode.
        /// </summary>
        public void OnRecvWebData(GEvent evt)
        {
            CAWebResult data = evt.GetValue<CAWebResult>();
            if (data == null) return;

            CANet.REQ code = data.request_code;
            switch (code)
            {
                case CANet.REQ.AGENT_EQUIP_SET:
                    if (mode == MODE.ITEM_EQUIP && _item_for_equip != null)
                    {
                        var o_hv = CAPlay.GetHaven(Id_Haven);
                        if(o_hv != null)
                        {
                            var o_result = o_hv.GetItemEquip(_item_for_equip.Id);
                            // Closes once the haven shows the pending item attached to an agent; a
                            // failed response leaves the window open.
                            if(o_result != null && o_result.AgentId > 0)
                            {
                                this.Dispose();
                            }
                        }
                    }
                    break;
            }
        }
        #endregion
    }
}
