/*
 * Lists the creation and upgrade recipes a haven can work on, filters and sorts them for display,
 * and starts the chosen one with a server request. Awake wires the tier selector, the tab toggles,
 * the run-only checkbox and the haven storage event, and each of them ends in Refresh, which
 * rebuilds every list line from scratch. Refresh reads mode, Id_Haven, build_tgroup, the upgrade
 * target tid and the upgrade target object, so callers set those before it runs. Clicking a line
 * opens a shared detail view; its command button goes through OnCreateCommand for status checks
 * and popups, then Request sends the matching network call and adds a result callback that may ask
 * the owner to close through EVENT_REQ_CLOSE.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Zenbenia.Unity;
using GameStructure;

namespace CA.UI
{
    public class SelectorCreate : CAUIWindow
    {
        public const string PREFAB = "Scenes/Sim/Selector/SelectorCreate";

        /// <summary>
        /// The same name is used for the event heard from each line and for the event this window
        /// re-dispatches with the selected config.
        /// </summary>
        public const string EVENT_CREATE_SELECT = "OnCreateSelect";
        /// <summary>
        /// Heard from each line's command button, and re-dispatched with the config just before
        /// Request on most paths. The forge upgrade path calls Request without dispatching it.
        /// </summary>
        public const string EVENT_CREATE_COMMAND = "OnCreateStart";

        /// <summary>
        /// Dispatched with no value to ask the owner to close this window: after a new building
        /// placement is prepared, and after some successful requests.
        /// </summary>
        public const string EVENT_REQ_CLOSE = "OnReqClose";


        /// <summary>
        /// Chooses which config lists Refresh gathers and which tab titles RefreshTab sets; none
        /// gathers nothing, so the list stays empty.
        /// </summary>
        public enum MODE
        {
            none,
            build,
            item_use,
            item_equip,
            item_cannon,
            shipyard_ship_only,
            shipyard_all,
            agent_upgrade,
            gladia_upgrade,
        }

        public MODE mode { get; set; }

        /// <summary>
        /// Only null counts as new; an empty string sends Refresh into the upgrade branch, even
        /// though the setter below shows the tab panel for it.
        /// </summary>
        public bool isModeNew { get { return _tID_upgrade_target_for_list == null; } }

        public long Id_Haven { get; set; }

        /// <summary>
        /// The tab panel is shown only when no target tid is set, because the upgrade list for one
        /// target ignores the NEW/UPGRADE split.
        /// </summary>
        public string tID_upgrade_target_for_list
        {
            get { return _tID_upgrade_target_for_list; }
            set
            {
                _tID_upgrade_target_for_list = value;
                GUnity.SetActive(pn_tab, string.IsNullOrEmpty(_tID_upgrade_target_for_list));
            }
        }

        /// <summary>
        /// In new mode with a known haven, upgrade recipes are kept only when the haven finds a
        /// target for them; item_equip keeps all of its upgrade recipes.
        /// </summary>
        public bool isAutoSelectUpgradeTarget;

        [HideInInspector]
        string _tID_upgrade_target_for_list;

        /// <summary>
        /// Set only through SetUpgradeTarget; the typed accessors below read it.
        /// </summary>
        public CAUO_InHaven upgrade_target
        {
            get; private set;
        }

        public void SetUpgradeTarget(CAUO_InHaven uo)
        {
            upgrade_target = uo;
        }

        /// <summary>
        /// Each typed accessor returns null when there is no target or the target is another
        /// subtype, and Request and Refresh treat null as no target.
        /// </summary>
        public CAUO_Building upgrade_target_build
        {
            get { return upgrade_target is CAUO_Building ? (CAUO_Building)upgrade_target : null; }
        }

        public CAUO_Item_Use upgrade_target_item_use
        {
            get { return upgrade_target is CAUO_Item_Use ? (CAUO_Item_Use)upgrade_target : null; }
        }
        public CAUO_Item_Canon upgrade_target_item_canon
        {
            get { return upgrade_target is CAUO_Item_Canon ? (CAUO_Item_Canon)upgrade_target : null; }
        }
        public CAUO_Ship upgrade_target_ship
        {
            get { return upgrade_target is CAUO_Ship ? (CAUO_Ship)upgrade_target : null; }
        }
        public CAUO_Agent upgrade_target_agent
        {
            get { return upgrade_target is CAUO_Agent ? (CAUO_Agent)upgrade_target : null; }
        }
        public CAUO_Gladia upgrade_target_gladia
        {
            get { return upgrade_target is CAUO_Gladia ? (CAUO_Gladia)upgrade_target : null; }
        }




        /// <summary>
        /// Slot i holds the toggle for TAB value i + 1 (ALL, NEW, UPGRADE); Awake and RefreshTab
        /// rely on this offset.
        /// </summary>
        public CAButtonToggle[] tabs = new CAButtonToggle[3];
        /// <summary>
        /// The lines built by the last Refresh, kept so that selection can highlight one of them.
        /// </summary>
        List<SelectorCreateLine> _lines = new List<SelectorCreateLine>();
        /// <summary>
        /// 0 means all tiers, matching the selector's initial selection in Awake.
        /// </summary>
        int _tier;

        public enum TAB
        {
            NONE,
            ALL,
            NEW,
            UPGRADE
        }
        /// <summary>
        /// The setter is bypassed here, so the toggles start from this value only through Awake.
        /// </summary>
        TAB _tab_current = TAB.ALL;
        /// <summary>
        /// Only a real change syncs the toggles and rebuilds the list, so clicking the active tab
        /// again does nothing.
        /// </summary>
        TAB tab_current
        {
            get { return _tab_current; }
            set
            {
                bool bRes = _tab_current != value;
                _tab_current = value;
                if (bRes)
                {
                    if (tabs != null)
                    {
                        foreach (CAButtonToggle ct in tabs)
                        {
                            ct.isOn = _tab_current.Equals(ct.button_id_enum);
                        }
                    }

                    Refresh();
                }
            }
        }

        public Zenbenia.Unity.GScrollView list_view;
        public UILabel lb_no_list;

        public GameObject pn_tab;



        bool _isDisplayOnlyRun;
        /// <summary>
        /// NONE lists every building recipe in build mode; any other value keeps only recipes whose
        /// build_tgroup_result matches it.
        /// </summary>
        [HideInInspector]
        public BUILD_TGROUP build_tgroup;


        public CAButton btn_check_exec;
        /// <summary>
        /// When true, Refresh drops statuses S1 to S4. The setter mirrors the value onto the
        /// checkbox.
        /// </summary>
        public bool isDisplayOnlyRun
        {
            get { return _isDisplayOnlyRun; }
            set
            {
                _isDisplayOnlyRun = value;
                if (btn_check_exec != null)
                {
                    btn_check_exec.isChecked = value;
                }
            }
        }

        /// <summary>
        /// Disposes the scroll view with this window's own event manager, drops the reference, then
        /// runs the base dispose.
        /// </summary>
        public override void Dispose(Zenbenia.Unity.EventManager evtm = null)
        {
            if (list_view != null)
            {
                list_view.Dispose(eventManager);
            }
            list_view = null;
            base.Dispose(evtm);
        }


        /// <summary>
        /// Created on the first line selection and then reused, so later selections only reload its
        /// content.
        /// </summary>
        ViewCreateDetail _view_create;

        /// <summary>
        /// The tier selector starts at tier 0, shown as all. Tab ids are assigned before the click
        /// listeners read them, and the upgrade target tid is cleared through its setter so the tab
        /// panel starts visible.
        /// </summary>
        public override void Awake()
        {
            base.Awake();

            CASelectorTier sl_tier = GMonoBehaviour.New<CASelectorTier>("UICommon/Component/CASelectorTier", transform);
            sl_tier.transform.localPosition = new Vector2(124f, -255f);
            sl_tier.isDisplayTierAll = true;
            sl_tier.SetSelectedTier(0);
            // A tier change stores the new tier and rebuilds with the scroll position reset.
            eventManager.AddEventListener(sl_tier, "OnChagenTier", (ev) =>
            {
                _tier = ev.GetValue<int>();
                Refresh();
            });

            for (int i_tab = 0; i_tab < tabs.Length; i_tab++)
            {
                CAButtonToggle ct_util = tabs[i_tab];
                if (ct_util == null)
                {
                    continue;
                }
                // Slot 0 becomes ALL, slot 1 NEW, slot 2 UPGRADE.
                ct_util.button_id_enum = (TAB)(i_tab + 1);
                ct_util.isOn = _tab_current.Equals(ct_util.button_id_enum);
                eventManager.AddEventListener(ct_util, EVENT_CLICK, (ev) =>
                {
                    CAButtonToggle ct = ev.GetTarget<CAButtonToggle>();
                    // A non-TAB id falls back to ALL. The assignment goes through the setter, so a
                    // refresh happens only when the tab changes.
                    tab_current = ct.button_id_enum is TAB ? (TAB)ct.button_id_enum : TAB.ALL;
                });
            }
            window_view_position = VIEW_POSITION.RIGHT;
            tID_upgrade_target_for_list = null;

            SetAppearPos(59);

            // Flipping the run-only flag also updates the checkbox through the setter, then
            // rebuilds.
            eventManager.AddEventListener(btn_check_exec, EVENT_CLICK, (ev) =>
            {
                isDisplayOnlyRun = !isDisplayOnlyRun;
                Refresh();
            });

            // Haven storage changes can alter each recipe's affordability, so the list is rebuilt
            // while keeping the scroll position.
            eventManager.AddEventListener(CAPlay.user, "OnHavenUpdateStorage", OnUpdateHavenStorage);
           
        }

        /// <summary>
        /// Does nothing, not even clearing _lines, when the scroll view is already gone.
        /// </summary>
        public void ClearLines()
        {
            if (list_view == null)
            {
                return;
            }
            list_view.ClearLines(eventManager);
            if (_lines != null)
            {
                _lines.Clear();
            }
        }

        void OnUpdateHavenStorage(GEvent evt)
        {
            CAHaven havenUpdated = evt.GetValue<CAHaven>();
            // Updates for other havens are ignored.
            if (havenUpdated == null || havenUpdated.Id != Id_Haven)
            {
                return;
            }

            Refresh(false);
        }
	


    
        /// <summary>
        /// Runs a fixed pipeline: gather configs for the mode, filter by tier, IsUse, tab and
        /// new/upgrade mode, get a status from the haven, filter by status, sort, then build lines.
        /// list_view must be set, since its position is read first. Pass false to keep the current
        /// scroll position instead of returning to the start.
        /// </summary>
        public void Refresh(bool bRefreshPosition = true)
        {
            float currentPos = list_view.current_position;
            ClearLines();
            RefreshTab();



            // Entries are added only when the haven is found, so a missing haven always gives an
            // empty list.
            List<CAHaven.WorkCheckedCreate> wcs = new List<CAHaven.WorkCheckedCreate>();

            bool isDisplayOnlyRun = this.isDisplayOnlyRun;

            CAHaven hv = CAPlay.GetHaven(Id_Haven);


            List<CACFG_Create> cfg_creates = new List<CACFG_Create>();
            // shipyard_all merges ship and cannon recipes; item_use leaves out upgrade workshop
            // recipes.
            switch(mode)
            {
                case MODE.build:
                    foreach(CACFG_Create_Building cfg_cb in CACFG_Create_Building.GetList())
                    {
                        if(build_tgroup == BUILD_TGROUP.NONE)
                        {
                            cfg_creates.Add(cfg_cb);
                        }
                        else if (cfg_cb.build_tgroup_result == build_tgroup)
                        {
                            cfg_creates.Add(cfg_cb);
                        }
                    }
                    break;
                case MODE.item_use:
                    foreach(CACFG_Create_Workshop cfg_cw in CACFG_Create_Workshop.GetList())
                    {
                        if(cfg_cw.isUpgrade == false)
                        {
                            cfg_creates.Add(cfg_cw);
                        }
                    }
                    break;
                case MODE.item_equip:
                    foreach (CACFG_Create_Forge cfg_cf in CACFG_Create_Forge.GetList())
                    {
                        cfg_creates.Add(cfg_cf);
                    }
                    break;
                case MODE.item_cannon:
                    foreach (CACFG_Create_Canon cfg_cc in CACFG_Create_Canon.GetList())
                    {
                        cfg_creates.Add(cfg_cc);
                    }
                    break;
                case MODE.shipyard_ship_only:
                    foreach (CACFG_Create_Ship cfg_cs in CACFG_Create_Ship.GetList())
                    {
                        cfg_creates.Add(cfg_cs);
                    }
                    break;
                case MODE.shipyard_all:
                    foreach (CACFG_Create_Ship cfg_cs in CACFG_Create_Ship.GetList())
                    {
                        cfg_creates.Add(cfg_cs);
                    }
                    foreach (CACFG_Create_Canon cfg_cc in CACFG_Create_Canon.GetList())
                    {
                        cfg_creates.Add(cfg_cc);
                    }
                    break;
                case MODE.agent_upgrade:
                    foreach (CACFG_Create_Agent cfg_ca in CACFG_Create_Agent.GetList())
                    {
                        // ViewLv and ViewLvMax bound the agent level that can see the recipe, and
                        // 0 turns off either bound. Example: with bounds 10 and 20, levels 5 and
                        // 25 skip it and level 15 keeps it. With no agent target, every recipe
                        // passes.
                        if(cfg_ca.ViewLv > 0 && (upgrade_target_agent != null && upgrade_target_agent.Level < cfg_ca.ViewLv))
                        {
                            continue;
                        }
                        if (cfg_ca.ViewLvMax > 0 && (upgrade_target_agent != null && upgrade_target_agent.Level > cfg_ca.ViewLvMax))
                        {
                            continue;
                        }
                        cfg_creates.Add(cfg_ca);
                    }
                    break;
                case MODE.gladia_upgrade:
                    foreach (CACFG_Create_Gladia cfg_cgl in CACFG_Create_Gladia.GetList())
                    {
                        cfg_creates.Add(cfg_cgl);
                    }
                    break;
            }

            //윗 브릿지 타이어 설정 값에 따라. 
            if (_tier > 0)
            {
                // Example: _tier 2 keeps only tier 2 recipes; 0 keeps all tiers.
                cfg_creates.RemoveAll(ccct => (ccct.Tier != _tier));
            }

            //isUse == false 인 것 들 모두 제거
            cfg_creates.RemoveAll(ccct => ccct.IsUse == false);

            // ALL keeps both kinds; NEW and UPGRADE keep only their own kind.
            switch (tab_current)
            {
                case TAB.ALL:
                    break;
                case TAB.NEW:
                    cfg_creates.RemoveAll(ccct => ccct.isUpgrade);
                    break;
                case TAB.UPGRADE:
                    cfg_creates.RemoveAll(ccct => ccct.isUpgrade == false);
                    break;
            }

            

            // New mode hides upgrade recipes unless auto-selection finds them a target. Upgrade
            // mode keeps only recipes that report they can upgrade the target tid.
            if (isModeNew) //신규 건설인 경우
            {
                //업그레이드 타겟 자동선택. 건물, 사원들관련한 배 등
                if (isAutoSelectUpgradeTarget && hv != null)
                {
                    if (mode != MODE.item_equip)
                    {
                        cfg_creates.RemoveAll(ccct => ccct.isUpgrade && hv.GetCreateUpgradeTarget(ccct) == null);
                    }
                }
                else //기본은 그냥 업그레이드(리스트 건설 사항이 부가적인 설명임)에는 나올수 없음.
                {
                    cfg_creates.RemoveAll(ccct => ccct.isUpgrade);
                }
            }
            else //업그레이드 인 경우
            {
                cfg_creates.RemoveAll(ccct => ccct.GetUpgradeable(_tID_upgrade_target_for_list) == false);
            }

            if (hv != null)
            {
                foreach (CACFG_Create cfg in cfg_creates)
                {
                    // An executable agent recipe is still shown as unable to run until the agent
                    // reaches max level; OnCreateCommand and Request repeat this level check.
                    CAHaven.ExcuteStatus status = hv.CheckCreation(cfg, _tID_upgrade_target_for_list);
                    if (cfg is CACFG_Create_Agent && status == CAHaven.ExcuteStatus.S6_EXCUTEABLE)
                    {
                        if (upgrade_target_agent != null && upgrade_target_agent.Level < upgrade_target_agent.MaxLevel)
                        {
                            status = CAHaven.ExcuteStatus.S3_VIEW_BUT_CANNOT_DO;
                        }
                    }

                    wcs.Add(new CAHaven.WorkCheckedCreate(cfg, status));
                }
            }

            // Run-only mode keeps only the remaining statuses, such as S5 and S6. Otherwise only
            // S1 (never shown) is removed.
            if (isDisplayOnlyRun)
            {
                wcs.RemoveAll(cc =>
                {
                    return
                    cc.status == CAHaven.ExcuteStatus.S1_NO_VIEW ||
                    cc.status == CAHaven.ExcuteStatus.S2_LIMIT_MAX_COUNT ||
                    cc.status == CAHaven.ExcuteStatus.S3_VIEW_BUT_CANNOT_DO ||
                    cc.status == CAHaven.ExcuteStatus.S4_DO_BUT_NO_HAVE_PRICE;
                });
            }
            else
            {
                wcs.RemoveAll(cc =>
                {
                    return
                    cc.status == CAHaven.ExcuteStatus.S1_NO_VIEW;
                });
            }



            if (wcs.Count > 0)
            {
                // Forge recipes sort by CreateLv, highest first; the comparator returns 0 for any
                // non-forge config.
                if(mode == MODE.item_equip)
                {
                    wcs.Sort((s1, s2) =>
                    {
                        CACFG_Create_Forge cfg1 = s1.config is CACFG_Create_Forge ? (CACFG_Create_Forge)s1.config : null;
                        if (cfg1 == null)
                        {
                            return 0;
                        }
                        CACFG_Create_Forge cfg2 = s2.config is CACFG_Create_Forge ? (CACFG_Create_Forge)s2.config : null;
                        if (cfg2 == null)
                        {
                            return 0;
                        }

                        return cfg1.CreateLv.CompareTo(cfg2.CreateLv) * -1;

                    });
                }
                else
                {
                    // Rebuilds the list grouped by tier from the highest down to 0, reversing the
                    // order within each tier. Example: tiers [1a, 2a, 1b, 2b] become [2b, 2a, 1b,
                    // 1a]. An entry with a negative tier is not copied into the new list.
                    List<CAHaven.WorkCheckedCreate> wss = new List<CAHaven.WorkCheckedCreate>();
                    int max_tier = wcs.Max(cc => cc.config.Tier);
                    for (int i_tier = max_tier; i_tier >= 0; i_tier--)
                    {
                        int ii_tier = i_tier;
                        List<CAHaven.WorkCheckedCreate> wcs_t = wcs.FindAll(cc => cc.config.Tier == ii_tier);
                        if (wcs_t != null && wcs_t.Count > 0)
                        {
                            for (int i = wcs_t.Count - 1; i >= 0; i--)
                            {
                                wss.Add(wcs_t[i]);
                            }
                        }
                    }

                    wcs = wss;
                }
            }

            // The line prefab is loaded once per refresh. Each line gets its config and status,
            // then listeners for select and command.
            GameObject go_line = Resources.Load("Scenes/Sim/Selector/SelectorCreateLine") as GameObject;
            foreach (CAHaven.WorkCheckedCreate wc in wcs)
            {
                SelectorCreateLine line = Instantiate<SelectorCreateLine>(go_line, list_view.transform);
                list_view.AddLine(line);
                line.SetCreate(wc.config, wc.status);

                // hv is non-null here, because wcs only gets entries when the haven was found.
                // Only building recipes can be marked new.
                line.isNew = wc.config is CACFG_Create_Building ? hv.GetCreateBuildIsNew((CACFG_Create_Building)wc.config) : false;

                eventManager.AddEventListener(line, EVENT_CREATE_SELECT, OnCreateSelect);
                eventManager.AddEventListener(line, EVENT_CREATE_COMMAND, OnCreateCommand);

                _lines.Add(line);

                // The command button text is the same for every line.
                line.SetCommandButtonText(CAText.Get("START_WORK"));
            }



            if (bRefreshPosition)
            {
                list_view.ResetPosition();
            }
            else
            {
                list_view.current_position = currentPos;
            }

            // The empty-list label shows when no line was added.
            GUnity.SetActive(lb_no_list, list_view.CountLine <= 0);
        }

        /// <summary>
        /// Sets the NEW and UPGRADE tab titles for the mode; the ALL title is left alone. Agent and
        /// gladia modes hide the tab panel, and their titles stay empty.
        /// </summary>
        void RefreshTab()
        {
            string title_new = string.Empty;
            string title_upgrade = string.Empty;
            switch (mode)
            {
                case MODE.build:
                    title_new = CAText.Get("SelectorCreate.MODE.build_new");
                    title_upgrade = CAText.Get("SelectorCreate.MODE.build_upgrade");
                    break;
                case MODE.item_use:
                    title_new = CAText.Get("SelectorCreate.MODE.item_use_new");
                    title_upgrade = CAText.Get("CREATE_TAB_UPGRADE");
                    break;
                case MODE.item_equip:
                    title_new = CAText.Get("SelectorCreate.MODE.item_equip_new");
                    title_upgrade = CAText.Get("SelectorCreate.MODE.item_equip_upgrade");
                    break;
                case MODE.item_cannon:
                    title_new = CAText.Get("SelectorCreate.MODE.item_cannon_new");
                    title_upgrade = CAText.Get("SelectorCreate.MODE.item_cannon_upgrade");
                    break;
                case MODE.shipyard_ship_only:
                    title_new = CAText.Get("SelectorCreate.MODE.ship_new");
                    title_upgrade = CAText.Get("SelectorCreate.MODE.ship_upgrade");
                    break;
                case MODE.shipyard_all:
                    title_new = CAText.Get("CREATE_TAB_NEW");
                    title_upgrade = CAText.Get("CREATE_TAB_UPGRADE");
                    break;
                case MODE.agent_upgrade:
                    GUnity.ActiveOff(pn_tab);
                    break;
                case MODE.gladia_upgrade:
                    GUnity.ActiveOff(pn_tab);
                    break;
            }
            // TAB.NEW - 1 is slot 1 and TAB.UPGRADE - 1 is slot 2, following the offset set in
            // Awake.
            if (tabs != null && tabs[(int)(TAB.NEW - 1)] != null)
            {
                tabs[(int)(TAB.NEW - 1)].SetButtonText(title_new);
            }
            if (tabs != null && tabs[(int)(TAB.UPGRADE - 1)] != null)
            {
                tabs[(int)(TAB.UPGRADE - 1)].SetButtonText(title_upgrade);
            }
        }

        /// <summary>
        /// Gives up quietly when the line, its config or the haven is missing. Otherwise it
        /// re-dispatches the config, shows the detail view for it, and highlights only this line
        /// with its command button.
        /// </summary>
        void OnCreateSelect(GEvent evt)
        {
            SelectorCreateLine line = evt.GetTarget<SelectorCreateLine>();
            if (line == null)
            {
                return;
            }

            CACFG_Create config = line.config;
            if (config == null)
            {
                return;
            }

            CAHaven hv = CAPlay.GetHaven(Id_Haven);
            if (hv == null)
            {
                return;
            }


            dispatchEvent(EVENT_CREATE_SELECT, config);

            if (_view_create == null)
            {
                // The detail view is registered as this window's sub window and placed at the next
                // view position.
                window_sub = _view_create = GMonoBehaviour.New<ViewCreateDetail>("Scenes/Sim/View/ViewCreateDetail", transform.parent);
                _view_create.window_view_position = GetNextViewPosition();
            }
            _view_create.SetCreate(line.config, hv);

            _view_create.StartAppear();
            GNGUI.BringForward(_view_create);
            foreach (SelectorCreateLine sl in _lines)
            {
                sl.isSelected = sl == line;
                sl.isViewCommandButton = sl == line;
            }
        }

        /// <summary>
        /// Checks agent level first, then branches on the line's status: S1 does nothing, S2 to S5
        /// show alerts, and any other status starts work. Every path that starts work ends in
        /// Request.
        /// </summary>
        void OnCreateCommand(GEvent evt)
        {
            SelectorCreateLine line = evt.GetTarget<SelectorCreateLine>();
            if (line == null)
            {
                return;
            }

            CACFG_Create cfg = line.config;
            if (cfg == null)
            {
                return;
            }

            CAHaven hv = CAPlay.GetHaven(Id_Haven);
            if (hv == null)
            {
                return;
            }

            // Agent upgrades require the target agent at max level; with no agent target, nothing
            // happens.
            if(line.config is CACFG_Create_Agent)
            {
                CAUO_Agent upt_agn = upgrade_target_agent;
                if(upt_agn == null)
                {
                    return;
                }

                if(upt_agn.Level < upt_agn.MaxLevel)
                {
                    PopBasic.Alert(null, CAText.Get("CREATE_CANNOT_START_AGENT_NOT_MAXLV", upt_agn.Level, upt_agn.MaxLevel), null, null);
                    return;
                }
            }

            if (line.status == CAHaven.ExcuteStatus.S1_NO_VIEW)
            {
                return;
            }
            else if (line.status == CAHaven.ExcuteStatus.S3_VIEW_BUT_CANNOT_DO || line.status == CAHaven.ExcuteStatus.S4_DO_BUT_NO_HAVE_PRICE)
            {
                PopBasic.Alert(string.Empty, CACFG_Create.GetAlertMessageCreateCannotExcute(cfg), null, null);
            }
            else if (line.status == CAHaven.ExcuteStatus.S2_LIMIT_MAX_COUNT)
            {
                CACFG_Building cfg_bd = CACFG_Building.Get(cfg.ResultTid);
                if (cfg_bd != null)
                {
                    switch (cfg_bd.Tgroup)
                    {
                        case BUILD_TGROUP.BUILDER:
                            if (hv.GetBuildCount(BUILD_TGROUP.BUILDER, false) >= CAPlay.user.MaxBuildConstruct)
                            {
                                PopBasic.Alert(CAText.Get("CREATE_MAX_BUILD_TITLE"), CAText.Get("CREATE_MAX_BUILD_CONSTRUCT", CAPlay.user.MaxBuildConstruct), null, null);
                            }
                            break;
                        case BUILD_TGROUP.HOSPITAL:
                            if (hv.GetBuildCount(BUILD_TGROUP.HOSPITAL, false) >= CAPlay.user.MaxBuildMedical)
                            {
                                PopBasic.Alert(CAText.Get("CREATE_MAX_BUILD_TITLE"), CAText.Get("CREATE_MAX_BUILD_MEDICAL", CAPlay.user.MaxBuildMedical), null, null);
                            }
                            break;
                    }
                }

            }
            else if (line.status == CAHaven.ExcuteStatus.S5_EXCUTE_BUT_NO_WORKER)
            {
                PopBasic.Alert(CAText.Get("CREATE_NO_WORKER_TITLE"), CACFG_Create.GetAlertMessageCreateNoWoker(cfg), null, null);
            }

            else //생산 가능. 
            {
                //에이전트 업그레이드 생산이 아니며.
                bool is_not_have_worker = cfg.config_type == CACFG.Type.create_agent || cfg.config_type == CACFG.Type.create_gladia;
                CAUO_Building bd_worker = is_not_have_worker ? null : hv.GetBuildFreeFirst(cfg.build_tgroup_work, cfg.MinBdLv);
                if (is_not_have_worker == false && bd_worker == null)
                {
                    return;
                }

                switch(cfg.config_type)
                {
                    case CACFG.Type.create_ship:
                        if(cfg.isUpgrade)
                        {
                            if(upgrade_target_ship != null)
                            {
                                // Upgrading a ship with agents aboard asks for confirmation first.
                                // Dispatch and request then happen only on yes.
                                if(hv.HasAgentInShip(upgrade_target_ship.Id))
                                {
                                    PopBasic popbs = PopBasic.Confirm(null, CAText.Get("CONFIRM_SHIP_UPGRADE"), null, null);
                                    eventManager.AddEventListener(popbs, EVENT_DISPOSE, OnDisposeTarget);
                                    eventManager.AddEventListener(popbs, "OnYes", (evt_yes) =>
                                    {
                                        dispatchEvent(EVENT_CREATE_COMMAND, cfg);
                                        Request(cfg, bd_worker);
                                    });
                                    return;
                                }
                            }
                        }
                        break;
                    case CACFG.Type.create_forge:
                        // Forge upgrades first ask which equipped item to upgrade, limited to
                        // BeforeTid items that are not already upgrading. The picker is disposed
                        // on selection, and the item goes to Request.
                        if (cfg.isUpgrade)
                        {
                            CACFG_Create_Forge cfg_cf = (CACFG_Create_Forge)cfg;
                            PopSelectorItem popsel = PopSelectorItem.New(CAText.Get("SELECT_EQUIP_UPGRADE"), null);
                            popsel.isExceptUpgrading = true;
                            popsel.SetTidOnly(cfg_cf.BeforeTid);
                            popsel.InitForHaven(ViewListItem.LIST_MODE.equip, Id_Haven);
                            eventManager.AddEventListener(popsel, EVENT_DISPOSE, OnDisposeTarget);
                            eventManager.AddEventListener(popsel, "OnSelectItem", (e) =>
                            {
                                CAUO_Item item = e.GetValue<CAUO_Item>();
                                OnDisposeTarget(e);
                                e.currentTarget.Dispose();
                                Request(cfg, bd_worker, item);
                            });
                            return;
                        }

                        break;
                }

                dispatchEvent(EVENT_CREATE_COMMAND, cfg);

                Request(cfg, bd_worker);
            }
        }

        /// <summary>
        /// Sends the network call that matches the config type and upgrade flag, then adds a result
        /// callback for that type. A missing target or failed pre-check returns early with an alert
        /// or silently. A null webforces means nothing was sent.
        /// </summary>
        void Request(CACFG_Create cfg, CAUO_Building bd_worker, CAUO uo_target = null)
        {
            List<CAWebResultCallBack> webforces = null;

            // Captured now so the gladia and agent callbacks can match the server result to this
            // target.
            long l_Id_Agent = 0;
            long l_id_gladia = 0;
            string s_tid_gldia = string.Empty;
            
            switch (cfg.config_type)
            {
                case CACFG.Type.create_building:
                    if(cfg.isUpgrade)
                    {
                        CAUO_Building bd = upgrade_target_build;
                        if (bd == null)
                        {
                            return;
                        }

                        webforces = CAPlay.net.Req_Work_Build_Upgrade(bd.Id, bd_worker.Id, cfg.Tid);
                    }
                    else
                    {
                        // A new building sends no request here: the placement UI is created and
                        // announced through the user event, and the window asks to close.
                        // webforces stays null, so the function returns before adding callbacks.
                        if (cfg is CACFG_Create_Building)
                        {
                            CA.Sim.CAUISimBuildPlace ct_build = GMonoBehaviour.New<CA.Sim.CAUISimBuildPlace>("Scenes/Sim/menu/CAUISimBuildPlace", CAPlay.trans);
                            ct_build.SetCreate((CACFG_Create_Building)cfg);
                            ct_build.SetText(CAText.Get("MSG_SELECT_BUILD_PLACE_NEW"));
                            ct_build.SetWorker(bd_worker);
                            CAPlay.user.dispatchEvent<CA.Sim.CAUISimBuildPlace>("OnUIBuildLocatePrepare", ct_build);
                        }
                        dispatchEvent(EVENT_REQ_CLOSE);
                    }
                    break;
                case CACFG.Type.create_canon:
                    if(cfg.isUpgrade)
                    {
                        webforces = CAPlay.net.Req_Work_Canon_Upgrade(bd_worker.Id, cfg.Tid);
                    }
                    else
                    {
                        webforces = CAPlay.net.Req_Work_Canon_New(cfg.Tid, bd_worker.Id);
                    }

                    break;
                case CACFG.Type.create_forge:
                    if(cfg.isUpgrade)
                    {
                        CAUO_Item_Equip item_equip = (uo_target != null && uo_target is CAUO_Item_Equip) ? (CAUO_Item_Equip)uo_target : null;
                        if(item_equip == null)
                        {
                            return;
                        }
                        webforces = CAPlay.net.Req_Work_Forge_Upgrade(cfg.Tid, bd_worker.Id, item_equip.Id);
                    }
                    else
                    {
                        webforces = CAPlay.net.Req_Work_Forge_New(cfg.Tid, bd_worker.Id);
                    }
                    break;
                case CACFG.Type.create_workshop:
                    // An upgrade workshop recipe sends nothing and leaves webforces null.
                    if(cfg.isUpgrade)
                    {
                        //업그레이드 아이템은 현재 게임에서 없슴
                    }
                    else
                    {
                        webforces = CAPlay.net.Req_Work_Workshop_New(cfg.Tid, bd_worker.Id, 1);
                    }
                    break;
                case CACFG.Type.create_ship:
                    if(cfg.isUpgrade)
                    {
                        CAUO_Ship ship = upgrade_target_ship;
                        if(ship == null)
                        {
                            return;
                        }

                        // A ship that is upgrading, acting or transporting is refused with an
                        // alert before any request.
                        if(ship.isUpgrading)
                        {
                            PopBasic.Alert(null, CAText.Get("CREATE_CANNOT_START_SHIP_UPGRADING"), null, null);
                            return;
                        }

                        if(ship.isActing || ship.isTransport)
                        {
                            PopBasic.Alert(null, CAText.Get("CREATE_CANNOT_START_SHIP_ACTING"), null, null);
                            return;
                        }


                        webforces = CAPlay.net.Req_Work_Ship_Upgrade(bd_worker.Id, ship.Id, cfg.Tid);
                    }
                    else
                    {
                        webforces = CAPlay.net.Req_Work_Ship_New(cfg.Tid, bd_worker.Id);
                    }
                    break;
                // Only upgrades exist for agents; the max-level check repeats the one in
                // OnCreateCommand.
                case CACFG.Type.create_agent:
                    //업그레이드만 가능
                    CAUO_Agent agent = upgrade_target_agent;
                    if(agent == null)
                    {
                        return;
                    }

                    if(agent.Level < agent.MaxLevel)
                    {
                        PopBasic.Alert(null, CAText.Get("CREATE_CANNOT_START_AGENT_NOT_MAXLV", agent.Level, agent.MaxLevel), null, null);
                        return;
                    }

                    l_Id_Agent = agent.Id;
                    webforces = CAPlay.net.Req_Agent_Upgrade(cfg.Tid, agent.Id);
                    break;
                case CACFG.Type.create_gladia:
                    //업그레이드만 가능
                    CAUO_Gladia gla = upgrade_target_gladia;
                    if(gla == null)
                    {
                        return;
                    }
                    // The gladia must have full experience before its upgrade is sent.
                    if(gla.Exp < gla.MaxExp)
                    {
                        PopBasic.Alert(null, CAText.Get("CREATE_CANNOT_START_GLADIA_NOT_MAXEXP", gla.Exp, gla.MaxExp), null, null);
                        return;
                    }
                    l_id_gladia = gla.Id;
                    s_tid_gldia = gla.Tid;
                    webforces = CAPlay.net.Req_Gladia_Upgrade(gla.Id, cfg.Tid);
                    break;
            }

            // Captured for the toast shown when the result arrives.
            string s_name_work = cfg.Name;

            if(webforces == null)
            {
                return;
            }

            //추가 동작
            switch (cfg.config_type)
            {
                case CACFG.Type.create_building:
                case CACFG.Type.create_canon:
                case CACFG.Type.create_forge:
                case CACFG.Type.create_ship:
                case CACFG.Type.create_workshop:
                    // On a successful result, hides the detail view and shows a toast with the
                    // work name and duration. Minutes turn into seconds for formatting, so 3
                    // minutes becomes 180.
                    webforces.Add(new CAWebResultCallBack((wrlt) =>
                    {
                        if (wrlt.CheckError())
                        {
                            return;
                        }

                        if (_view_create != null)
                        {
                            _view_create.StartDisappear();
                        }
                        CAToast.New(CAText.Get("MSG_WORK_START", s_name_work, CAG.FormatTime((int)(cfg.CreateTimeMin * 60), "99FF00")), 240);

                        // Among upgrades, only building upgrades close the window. A new item
                        // closes it only when the haven has no free build count left for this
                        // type.
                        if (cfg.isUpgrade)
                        {
                            if (cfg.config_type == CACFG.Type.create_building)
                            {
                                dispatchEvent(EVENT_REQ_CLOSE);
                            }
                        }
                        //업그레이드가 아닌 신규 건설의 경우, 개별 건물(건설소 등) 건설 가능 해진 경우에만 대화창 자동 닫기
                        else
                        {
                            CAHaven hv = CAPlay.GetHaven(Id_Haven);
                            if (hv != null && hv.GetBuildCountFree(cfg.config_type) <= 0)
                            {
                                dispatchEvent(EVENT_REQ_CLOSE);
                            }
                        }
                    }));
                    break;
                case CACFG.Type.create_agent:
                    webforces.Add(new CAWebResultCallBack((wrlt) =>
                    {
                        if (wrlt.CheckError())
                        {
                            return;
                        }
                        // Shows the upgrade popup for the agent as reloaded after the result, if
                        // it is still found; the window asks to close either way.
                        if (l_Id_Agent > 0)
                        {
                            CAUO_Agent ag_tar = CAPlay.GetAgent(l_Id_Agent);
                            if (ag_tar != null)
                            {
                                PopAgentNew.NewAsAgentUpgrade(ag_tar);
                            }
                        }

                        dispatchEvent(EVENT_REQ_CLOSE);
                    }));
                    break;
                case CACFG.Type.create_gladia:
                    webforces.Add(new CAWebResultCallBack((wrlt) =>
                    {
                        if (wrlt.CheckError())
                        {
                            return;
                        }

                        // Finds the coach upgrade answer, picks the entry whose Before Id and Tid
                        // match the captured gladia, and reads the new gladia Id from its Result.
                        // A popup appears only when that gladia is found; the window closes
                        // regardless.
                        Newtonsoft.Json.Linq.JArray jarr_gs = Zenbenia.Json.GJSConvert.FirstArrayInTree(wrlt.result, Zenbenia.Util.GString.EnumToString(CaGameLib.CONSTANT.PACKET_CODE.ANS_COACH_UPGRADE));
                        if (jarr_gs != null)
                        {
                            long tar_new_gladia = 0;
                            for (int i = 0; i < jarr_gs.Count; i++)
                            {
                                Newtonsoft.Json.Linq.JToken jarr_bf = Zenbenia.Json.GJSConvert.GetObject(jarr_gs[i], "Before");
                                if (jarr_bf == null)
                                {
                                    continue;
                                }
                                if (l_id_gladia == Zenbenia.Json.GJSConvert.ToInt64(jarr_bf, "Id") && s_tid_gldia == Zenbenia.Json.GJSConvert.ToString(jarr_bf, "Tid"))
                                {
                                    Newtonsoft.Json.Linq.JToken jobj = Zenbenia.Json.GJSConvert.GetObject(jarr_gs[i], "Result");
                                    if (jobj == null)
                                    {
                                        continue;
                                    }

                                    tar_new_gladia = Zenbenia.Json.GJSConvert.ToInt64(jobj, "Id");
                                    break;
                                }
                            }

                            CAUO_Gladia gl_res = tar_new_gladia > 0 ? CAPlay.GetGladia(tar_new_gladia) : null;
                            if (gl_res != null)
                            {
                                PopGladiaNew.NewWith(gl_res);
                            }
                        }


                        dispatchEvent(EVENT_REQ_CLOSE);
                    }));
                    break;
            }

        }

    }
}
