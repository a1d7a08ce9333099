/*
 * Shows one haven's agents in a popup with three tabbed pages (cocoon, medical, agent) and a row
 * of top gauges. Awake ties each tab button to a TAB value and subscribes to the user's item,
 * build, work and agent change events. Init stores the haven id, picks the tab, shows its page and
 * fills the gauges. Each change handler ignores havens whose id differs from Id_Haven, then
 * updates the gauges and the lists that depend on that data. The max-capacity buttons open confirm
 * popups that lead to building a hospital or house, and the back button closes open sub windows
 * before closing the popup.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using Zenbenia;
using Zenbenia.Unity;
using static CaGameLib.CONSTANT;
using CA.CATable;
using CA.ServerData;

namespace CA.UI
{
  public class PopAgent : GMonoBehaviour
   {
    public const string PREFAB = "Scenes/Sim/Pop/PopAgent";

    const int MAX_TAB = 3;

    public enum TAB { COCOON, MEDICAL, AGENT }

    public long Id_Haven
     {
      get;
      private set;
     }

    public CAButton btn_back;
    public UILabel lb_title;

    // 상단 정보
    public CAMenuTopGauge gauge_cocoon;

    public CAMenuTopGauge gauge_medical;
    public CAButton btn_add_medical_max;

    public CAMenuTopGauge gauge_agent;

    public CAMenuTopGauge gauge_gladia;
    public CAButton btn_add_agent_max;
    public CAButton btn_buy_agent;
    public CAButtonWithCount tab_gladia;

    // 상단 버튼
    public CAButtonWithCount[] tabs = new CAButtonWithCount[MAX_TAB];
    /// <summary>
    /// The first tab is the cocoon tab because Awake assigns TAB.COCOON to index 0; UpdateTopInfo
    /// uses it to show the release badge count.
    /// </summary>
    CAButtonWithCount   tab_cocoon  { get { return tabs != null && tabs.Length > 0 ? tabs[0] : null; } }

    // 페이지 뷰
    public GameObject[] pages = new GameObject[MAX_TAB];
    public ViewListItem  list_view_cocoon;
    public ViewListBuild list_view_hospital;
    public ViewListAgent list_view_medical;
    public ViewListAgent list_view_agent;

    public GameObject go_ui_agent;  // 에이전트 상단 정렬, 위치 버튼의 부모 UI

    public CAButton btn_change_view_mode;

    public UITexture tx_bg;

    TAB _tab_current;
    /// <summary>
    /// The setter also checks the one tab button whose button_id_enum equals the new value and
    /// unchecks the rest, so assigning it keeps the buttons in sync with the current page.
    /// </summary>
    public TAB tab_current
     {
      get
       {
        return _tab_current;
       }
      set
       {
        _tab_current = value;
        foreach(CAButton btn in tabs)
         {
          btn.isChecked = _tab_current.Equals(btn.button_id_enum);
         }
       }
     }


    public override void Awake()
     {
      base.Awake();

      CAPlay.rsc.SetTexture(tx_bg, "Etc/bg_agent_blured.jpg");      

      // Array index sets the tab identity (0 COCOON, 1 MEDICAL, 2 AGENT), so the tabs array must
      // follow the enum order; OnChangeTab uses the same index for the pages array.
      for(int i = 0; i < tabs.Length; ++i)
       {
        CAButtonWithCount btn = tabs[i];
        if(btn == null) continue;

        btn.SetCount(0);
        switch(i)
         {
          case 0: btn.button_id_enum = TAB.COCOON; break;
          case 1: btn.button_id_enum = TAB.MEDICAL; break;
          case 2: btn.button_id_enum = TAB.AGENT; break;
         }

        eventManager.AddEventListener(btn, EVENT_CLICK, OnClickTopButton);
       }

      // Default selection until Init sets the requested tab.
      tab_current = TAB.COCOON;

      // Sets up both agent lists before any refresh fills them.
      list_view_medical.isViewDetail = false;
      list_view_medical.isUseMedicalTimeCut = false;
      list_view_medical.lineScaleThumb = 0.859375f;

      list_view_agent.isViewCommandButton = false;
      list_view_agent.isUseMedicalTimeCut = false;
      list_view_agent.isDisableScrollWhenViewAgent = true;

      // These are user-wide notifications, so each handler checks that the haven in the event is
      // this popup's haven.
      eventManager.AddEventListener(CAPlay.user, "OnItemChangeList", OnChangeItemList);
      eventManager.AddEventListener(CAPlay.user, "OnBuildChangeList", OnChangeBuildList);
      eventManager.AddEventListener(CAPlay.user, "OnOperateWorkChangeList", OnChangeWorkList);
      eventManager.AddEventListener(CAPlay.user, "OnAgentChangeList", OnChangeAgentList);

      eventManager.AddEventListener(btn_back, EVENT_CLICK, OnClickClose);
      eventManager.AddEventListener(btn_add_medical_max, EVENT_CLICK, OnClickMedicalMax);
      eventManager.AddEventListener(btn_add_agent_max, EVENT_CLICK, OnClickAgentMax);
      eventManager.AddEventListener(btn_buy_agent, EVENT_CLICK, OnClickBuyAgent);

      eventManager.AddEventListener(tab_gladia, EVENT_CLICK, OnClickTabGladia);

      // The row command button in the medical list asks for that agent to be moved to the front of
      // the medical queue.
      eventManager.AddEventListener(list_view_medical, "OnAgentCommand", OnAgentMedicalQueueMoveToFirst);
     }

    public override void Start()
     {
      base.Start();

      // The agent list places its type, position and sort select boxes under go_ui_agent at fixed
      // coordinates.
      list_view_agent.layer_list_ui = go_ui_agent;

      list_view_agent.CreateSelectBoxAgentType().SetXY(-479f, -254f);
      list_view_agent.CreateSelectBoxAgentPos().SetXY(-419f, -254f);
      list_view_agent.CreateSelectBoxAgentSort().SetXY(145f, -254f);

      list_view_agent.btn_change_view_mode = this.btn_change_view_mode;
     }

    /// <summary>
    /// Must run before the change handlers can match events, because they compare against the
    /// Id_Haven stored here.
    /// </summary>
    public void Init(long l_Id_Haven, TAB tab)
     {
      Id_Haven = l_Id_Haven;

      tab_current = tab;
      list_view_cocoon.Id_Haven = Id_Haven;
      list_view_hospital.Id_Haven = Id_Haven;

      eventManager.AddEventListener(list_view_cocoon, "OnSelectCocoon", OnSelectCocoon);

      OnChangeTab();
      UpdateTopInfo();

      CAUISimTalkChecker.New(CASD_Script.MENU.agent);
     }

    void OnSelectCocoon(GEvent evt)
     {
      CAUO_Cocoon cocoon = evt.GetValue<CAUO_Cocoon>();
      if(cocoon == null) return;

      CAUIUtil.CocoonReleaseExec(cocoon);
     }

    void OnChangeBuildList(GEvent evt = null)
     {
      // With an event, the haven comes from the event; without one, it is looked up by Id_Haven,
      // so calling the handler directly refreshes this haven.
      CAHaven hv = evt != null ? evt.GetValue<CAHaven>() : CAPlay.GetHaven(this.Id_Haven);
      if(hv == null || hv.Id != Id_Haven) return;

      UpdateTopInfo();
     }

    void OnChangeWorkList(GEvent evt = null)
     {
      CAHaven hv = evt != null ? evt.GetValue<CAHaven>() : CAPlay.GetHaven(this.Id_Haven);
      if(hv == null || hv.Id != Id_Haven) return;

      UpdateTopInfo();
      // Work changes decide which agents are in treatment, which sets the medical sort order and
      // row buttons; false keeps the scroll position.
      RefreshListMedical(false);
     }

    void OnChangeItemList(GEvent evt = null)
     {
      CAHaven hv = evt != null ? evt.GetValue<CAHaven>() : CAPlay.GetHaven(this.Id_Haven);
      if(hv == null || hv.Id != Id_Haven) return;

      UpdateTopInfo();
     }

    void OnChangeAgentList(GEvent evt = null)
     {
      CAHaven hv = evt != null ? evt.GetValue<CAHaven>() : CAPlay.GetHaven(this.Id_Haven);
      if(hv == null || hv.Id != Id_Haven) return;

      UpdateTopInfo();
      RefreshListMedical(false);
      // Agent changes affect the medical list, the agent list and the counts in the gauges.
      RefreshListAgent(false);
     }

    void RefreshListCocoon(bool bRefreshPosition)
     {
      if(list_view_cocoon == null) return;

      CAHaven hv = CAPlay.GetHaven(this.Id_Haven);
      if(hv == null) return;

      // The mode is set on every refresh, so the cocoon list always shows cocoons.
      list_view_cocoon.mode = ViewListItem.LIST_MODE.cocoon;

      list_view_cocoon.RefreshList(bRefreshPosition);
     }

    void RefreshListHospital(bool bRefreshPosition)
     {
      if(list_view_hospital == null) return;

      CAHaven hv = CAPlay.GetHaven(this.Id_Haven);
      if(hv == null) return;

      list_view_hospital.mode = ViewListBuild.LIST_MODE.hospital;
      list_view_hospital.RefreshList(bRefreshPosition);
     }
     
    /// <summary>
    /// Lists agents who need medical care: agents with a medical work id (greater than 0) come
    /// first, by descending id, and the rest follow in their order in op_agent_medical_queue. For
    /// example, work ids 9 and 5 put the agent with 9 first; queue indexes 2 and 0 put the agent at
    /// 0 first, and an agent absent from the queue gets index -1 and sorts ahead of queued ones.
    /// </summary>
    void RefreshListMedical(bool bRefreshPosition)
     {
      if(list_view_medical == null || list_view_medical.list_view == null) return;

      CAHaven         hv      = CAPlay.GetHaven(this.Id_Haven);
      if(hv == null)   return;

      List<CAUO_Agent> ags     = hv.agents.ToList();

      ags.RemoveAll((CAUO_Agent ag) => { return ag.isNeedMedical == false; });

      // Maps each remaining agent to its medical work id once, so the sort and the button pass do
      // not call GetWorkIdMedical again.
      Dic<CAUO_Agent, long>  dic_md = new Dic<CAUO_Agent, long>();
      for(int i = 0, icnt = ags.Count; i < icnt; ++i)
       {
        CAUO_Agent ag = ags[i];
        dic_md.Add( ag, hv.GetWorkIdMedical(ag));
       }

      ags.Sort(delegate(CAUO_Agent s1, CAUO_Agent s2)
       {
        if(dic_md[s1] > 0 && dic_md[s2] > 0) return dic_md[s1].CompareTo(dic_md[s2]) * (-1);
        if((dic_md[s1] > 0) != (dic_md[s2] > 0)) return dic_md[s1] > 0 ? -1 : 1;

        if(s1.isNeedMedical != s2.isNeedMedical)
         {
          return s1.isNeedMedical ? -1 : 1;
         }

        if(s1.isNeedMedical && s2.isNeedMedical)
         {
          int        il1 = hv.op_agent_medical_queue.FindIndex((CAOP_AgentMedicalQueue qe) => { return qe.Id_agent == s1.Id; });
          int        il2 = hv.op_agent_medical_queue.FindIndex((CAOP_AgentMedicalQueue qe) => { return qe.Id_agent == s2.Id; });

          return il1.CompareTo(il2);
         }

        return 0;
       });

      list_view_medical.RefreshList(ags, bRefreshPosition);

      GScrollView        view    = list_view_medical.list_view;
      // Agents already in treatment get no button; waiting agents get the first-medical button,
      // which raises OnAgentCommand.
      for(int i = 0, icnt = view.CountLine; i < icnt; ++i)
       {
        CAThumbAgent     th      = view.GetLineAt<CAThumbAgent>(i);
        if(th == null || th.agent == null) continue;

        if(dic_md[th.agent] > 0 || th.agent.isNeedMedical == false)
         {
          th.isView_button = false;
         }
        else
         {
          th.SetButtonText(CAText.Get("TEXT_FIRSTMEDICAL"));
         }
       }
     }

    void RefreshListAgent(bool bRefreshPosition)
     {
      if(list_view_agent == null) return;

      CAHaven         hv      = CAPlay.GetHaven(this.Id_Haven);
      if(hv == null)   return;

      List<CAUO_Agent> ags     = hv.agents.ToList();

      list_view_agent.RefreshList(ags, bRefreshPosition);
     }

    void UpdateTopInfo()
     {
      CAHaven hv = CAPlay.GetHaven(this.Id_Haven);
      if(hv == null) return;
      
      if(gauge_medical != null)
       {
        // The medical gauge turns red when demand exceeds capacity, e.g. 5 agents needing care
        // against 3 slots.
        int cnt_ag_md = hv.GetAgentCountNeedMedical();
        int cnt_max   = hv.AgentMedicalSlotCount;   // 의료원 최대 수용량

        gauge_medical.SetCount(cnt_ag_md, cnt_max, cnt_ag_md > cnt_max ? "[FF0000]" : "[-]");
       }

      if(gauge_cocoon != null)
       {
        gauge_cocoon.SetCount(hv.GetWorkCountCocoon(), hv.GetBuildCount(BUILD_TGROUP.HOSPITAL, true), "[-]");
       }

      if(gauge_agent != null)
       {
        gauge_agent.SetCount(hv.GetAgentCount(), hv.limit_agent, "[-]");
       }

      if(gauge_gladia != null)
       {
        gauge_gladia.SetCount(hv.GetGladiaCount(), hv.limit_gladia, "[-]");
       }

      // The cocoon badge adds completed cocoon-release works to the cocoons that can be placed
      // now. For example, 2 completed works, 4 cocoons and 1 free hospital give 2 + min(4, 1) = 3.
      if(tab_cocoon != null && hv.op_works != null)
       {
        int cntCocoon = hv.op_works.Count(delegate(CAOP_Work work) { return work.isCocoonRelease && work.isComplete; });
        if(hv.cocoons.Count > 0)
         {
          // 만약 알 4개인데, 고치병원이 3개 비어있으면  3개까지만 카운트한다.
          cntCocoon += Math.Min(hv.cocoons.Count, hv.GetBuildCountFreeHospital());
         }

        tab_cocoon.SetCount(cntCocoon);
       }
     }

    /// <summary>
    /// Shows only the page whose index matches the current tab and refreshes that tab's lists with
    /// the scroll position reset.
    /// </summary>
    void OnChangeTab()
     {
      if(pages == null) return;

      for(int i = 0; i < MAX_TAB; ++i)
       {
        GUnity.SetActive(pages[i], (i == (int)tab_current));
       }

      switch(tab_current)
       {
        case TAB.COCOON:
          RefreshListCocoon(true);
          RefreshListHospital(true);
          break;
        case TAB.MEDICAL:
          // The medical page is always opened in thumbnail mode.
          list_view_medical.view_mode = ViewListAgent.VIEW_MODE.THUMB;
          RefreshListMedical(true);
          break;
        case TAB.AGENT:
          RefreshListAgent(true);
          break;
       }
     }

    void OnClickTopButton(GEvent evt)
     {
      CAButton btn = evt.GetTarget<CAButton>();

      // A button_id_enum that is not a TAB falls back to the cocoon tab.
      tab_current = btn.button_id_enum is TAB ? (TAB)btn.button_id_enum : TAB.COCOON;

      OnChangeTab();
     }

    /// <summary>
    /// Sends the first-medical request only when the agent's fatigue is below its maximum and the
    /// agent has no medical work yet; CheckError handles a failed reply.
    /// </summary>
    void OnAgentMedicalQueueMoveToFirst(GEvent evt)
     {
      CAUO_Agent ag = evt.GetValue<CAUO_Agent>();
      if(ag == null) return;
      if(ag.Fatigue >= ag.FatigueMax) return;

      CAHaven hv = CAPlay.GetHaven(ag.Id_Haven);
      if(hv == null) return;
      if(hv.GetWorkMedical(ag) != null) return;

      CAPlay.net.Req_Agent_FirstMedical(ag.Id)
               .Add((CAWebResult wrlt) =>
                {
                 wrlt.CheckError(false, false);
                });
     }

    /// <summary>
    /// Each back press closes one layer: the agent sub window first, then the hospital sub window,
    /// and the popup itself only when neither is open.
    /// </summary>
    void OnClickClose(GEvent evt)
     {
      if(list_view_agent != null && list_view_agent.hasSubWindow)
       {
        list_view_agent.RemoveSubWindow();
       }
      else if(list_view_hospital != null && list_view_hospital.hasSubWindow)
       {
        list_view_hospital.RemoveSubWindow();
       }
      else
       {
        Dispose();
       }
     }

    /// <summary>
    /// Unlike OnClickClose, this removes both sub windows at once.
    /// </summary>
    void ClearSubWindow()
     {
      if(list_view_agent != null && list_view_agent.hasSubWindow)
       {
        list_view_agent.RemoveSubWindow();
       }

      if(list_view_hospital != null && list_view_hospital.hasSubWindow)
       {
        list_view_hospital.RemoveSubWindow();
       }
     }

    /// <summary>
    /// Confirming the help popup opens new-building creation for a hospital in this haven.
    /// </summary>
    void OnClickMedicalMax(GEvent evt)
     {
      PopBasic pop = PopBasic.Confirm(CAText.Get("MSG_NEED_HELP"), CAText.Get("HELP_MEDICAL_MAX_BUILD"), CAText.Get("GOTO_BUILD_HOSPITAL"), null, null);

      pop.SetChrImage(CAPlay.view_haven.HOI_ImgPath);  // textureChr = 해븐 캐릭터
      eventManager.AddEventListener(pop, EVENT_DISPOSE, OnDisposeTarget);
      eventManager.AddEventListener(pop, "OnYes", delegate(GEvent ev)
       {
        PopCreate.DisplayNewBuild(this.Id_Haven, BUILD_TGROUP.HOSPITAL);
       });
     }

    void OnClickAgentMax(GEvent evt)
     {
      // Without the house research, a need-tech popup is shown instead of the build prompt.
      if(CAPlayConst.isEnableBuildHouse == false)
      {
        CAUIUtil.DisplayPopNeedTech("MSG_NEED_HELP", "HELP_AGENT_MAX_BUILD_NEED_TECH", CAPlayConst.TidResearchHouse);
        return;
      }

      PopBasic pop = PopBasic.Confirm(CAText.Get("MSG_NEED_HELP"), CAText.Get("HELP_AGENT_MAX_BUILD"), CAText.Get("GOTO_BUILD_HOUSE"), null, null);

      pop.SetChrImage(CAPlay.view_haven.HOI_ImgPath);  // textureChr = 해븐 캐릭터
      eventManager.AddEventListener(pop, EVENT_DISPOSE, OnDisposeTarget);
      eventManager.AddEventListener(pop, "OnYes", delegate(GEvent ev)
       {
        PopCreate.DisplayNewBuild(this.Id_Haven, BUILD_TGROUP.HOUSE);
       });
     }

    void OnClickTabGladia(GEvent evt)
     {
      // Without the gladia research, a toast names the required research tier and name and nothing
      // opens.
      if(CAPlayConst.isEnableGladia == false)
      {
        CAToast.New(CAText.Get("MSG_CANNOT_USE_FUNC_NEED_TECH", CACFG.GetTier(CAPlayConst.TidResearchGladia), CACFG.GetName(CAPlayConst.TidResearchGladia)));
        return;
      }

      PopSelectorGladia pop = PopSelectorGladia.New(string.Empty);
      pop.InitForHaven(ViewListItem.LIST_MODE.gladia, this.Id_Haven);
     }

    /// <summary>
    /// Sub windows are cleared first, then the parent is asked through OnReqMenu to open the agent
    /// shop.
    /// </summary>
    void OnClickBuyAgent(GEvent evt)
     {
      ClearSubWindow();

      dispatchEvent("OnReqMenu", new CAUISim.MenuRequest(CAUISim.MENU_ID.agent_shop));
     }
   }
 }
