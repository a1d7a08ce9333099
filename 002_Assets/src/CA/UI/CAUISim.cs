/*
 * Runs the heads-up display of the simulation screen for the haven being viewed: header labels,
 * menu buttons with count badges, and a column of clickable top messages. Awake removes the other
 * root children and subscribes to build-locate and view events, while Init registers the remaining
 * listeners, seeds every badge from current data and starts the haven report flow. UpdateUI does
 * nothing until Init has run; after that each tick refreshes dirty badges, the turn countdown,
 * research progress and the trade timer, and uses tick counters to pace turn-refresh requests and
 * top-message rebuilds. OnRequestMenu is the one entry for opening menus: the popup it opens is
 * kept in _obj_full_screen, and EVENT_SCREEN_OFF and EVENT_SCREEN_ON mark when that popup opens
 * and is disposed.
 */
using UnityEngine;
using GN = Zenbenia.Unity.GNGUI;
using GEvent = Zenbenia.Unity.GEvent;
using System;
using System.Collections.Generic;
using Zenbenia.Unity;
using System.Linq;
using CA.Service;
using Zenbenia.Json;
using Zenbenia.Util;
using Newtonsoft.Json.Linq;
using CaGameLib;
using static CaGameLib.CONSTANT;
using CA.ServerData;
using CA.UI.Service;
using CA.PopOperateItem;
using CA.PopOperateAgent;
using CA.PopOperateBuildBy;
using CA.PopOperateAgentBy;
using CA.PopOperateShipBy;
using CA.PopOperateShipTo;
using CA.PopCraftMake;
using CA.UI.Scroll11;
using CA.UI.Trade;
using CA.UI.Shop;
using CA.PopOperatePattern;
using CA.PopAct;
using CA.PopAgantAppoint;
using CA.PopTraining;
using CA.PopOperate;
using CA.PopOperateMedical;
using CA.UI.GameMenu;
using CA.PopLab;
using CA.PopTalk;
using CA.PopBuildDismantle;
using CA.UI.Talk;
using CA.UI.World;
using CA.PvpBout;
using CA.UI.TutorialPops;
using CA.PopCocoonFerment;

namespace CA.UI
{
  /// <summary>
  /// HUD component built on GMonoBehaviour, which supplies the eventManager, dispatchEvent and
  /// Dispose used throughout; most handlers read CAPlay.view_haven and ignore events carrying
  /// another haven.
  /// </summary>
  public class CAUISim : GMonoBehaviour
  {
    /// <summary>
    /// Pairs a menu id with an optional mode; OnRequestMenu reads option only for build, item and
    /// ship, and there only when it has the matching LIST_MODE type.
    /// </summary>
    public class MenuRequest
    {
      public MENU_ID menu_id;
      public object option;
      public MenuRequest(MENU_ID menu_id, object option=null){
        this.menu_id = menu_id;
        this.option = option;
      }
    }
    /// <summary>
    /// OnClickMenuButton casts button_id_enum back to this enum, so each button must be given a
    /// member in Init before it can be clicked.
    /// </summary>
    public enum MENU_ID : int
    {
      haven,
      build,
      item,
      agent,
      ship,
      fleet,
      quest,
      research,
      trade,
      store,
      agent_shop,
      mail,
      jobs,
      gamemenu,
      orbit,
      bout,
      friend,
    }
    public const string PREFAB = "Scenes/Sim/CAUISim";

    /// <summary>
    /// EVENT_SCREEN_OFF is dispatched when OnRequestMenu opens a popup and EVENT_SCREEN_ON when
    /// that popup is disposed; the build-locate handlers also dispatch them, in the reverse
    /// pairing.
    /// </summary>
    public const string EVENT_SCREEN_ON = "OnScreenOn";
    public const string EVENT_SCREEN_OFF = "OnScreenOff";

    /// <summary>
    /// Carries a CAHaven value; raised after the haven info popup closes with an extension and
    /// relayed from the orbit screen.
    /// </summary>
    public const string EVENT_HAVEN_MOVE = "OnHavenMove";
    /// <summary>
    /// PopAgent dispatches this with a MenuRequest value, which OnRequestMenu(GEvent) unwraps so
    /// the agent popup can open other menus.
    /// </summary>
    public const string EVENT_REQ_MENU = "OnReqMenu";
    /// <summary>
    /// Scene references assigned on the prefab; several handlers null-check them because Awake can
    /// null btn_view_script and the others may be unassigned.
    /// </summary>
    public UILabel lb_tier;
    public UILabel lb_haven_name;
    public CAButton button_haven;
    public UILabel lb_time_remain_next_turn;
    public UILabel lb_altitude;
    public CAButtonWithCount btn_jobs;
    public CAButtonWithCount btn_mail;
    public CAButton btn_menu;
    public GameObject go_msg_place;
    public CAButtonWithCount btn_trade;
    public UILabel lb_remain_time_trade;
    public CAButtonWithCount btn_store;
    public CAButtonWithCount btn_agent_shop;
    public CAUISimPoints ui_points;
    public CAButtonWithCount btn_build;
    public CAButtonWithCount btn_item;
    public CAButtonWithCount btn_agent;
    public CAButtonWithCount btn_ship;
    public CAButtonWithCount btn_tech;
    public UITexture tx_tech_progress;
    public GameObject go_research_help;
    public UILabel lb_research_help;
    public CAButtonWithCount btn_bout;
    public CAButtonWithCount btn_orbit;
    public CAButtonWithCount btn_fleet;
    public CAButtonWithCount btn_friend;
    public CAButtonWithCount btn_quest;
    public CAButton btn_view_script;
    /// <summary>
    /// Green raid indicator on the friend button, created lazily by SetCountFriendRaid the first
    /// time a positive raid count arrives and reused afterwards.
    /// </summary>
    CAIndicatorNewCount _counter_friend_raid = null;
    bool _menu_on = false;
    /// <summary>
    /// Setting this also activates or deactivates the whole HUD object, so false hides every button
    /// and message (during build placement and the haven report).
    /// </summary>
    public bool menu_on
    {
      get { return _menu_on; }
      set
      {
        _menu_on = value;
        Zenbenia.Unity.GUnity.SetActive(this, value);
      }
    }
    /// <summary>
    /// Set as the first step of Init; UpdateUI returns immediately until then, so ticks before Init
    /// touch no widgets.
    /// </summary>
    public bool hasInited { get; private set; }

    /// <summary>
    /// Passes this class's own eventManager to the tracked popups so their listeners are dropped
    /// with them, nulls the three popup fields, then disposes the base with the caller's manager.
    /// </summary>
    public override void Dispose(EventManager evtm = null)
    {
      if (_obj_full_screen != null) { _obj_full_screen.Dispose(eventManager); }
      if (_pop_mail != null) { _pop_mail.Dispose(eventManager); }
      _pop_mail = null;
      if (_pop_selector_job != null) { _pop_selector_job.Dispose(eventManager); }
      _pop_selector_job = null;
      if (_pop_friends != null) { _pop_friends.Dispose(eventManager); }
      _pop_friends = null;

      base.Dispose(evtm);
    }

    public override void Awake()
    {
      base.Awake();

      // Destroys every other child of the scene root except cameras and this HUD, so leftovers
      // from a previous screen are cleared; Object.Destroy takes effect at the end of the frame.
      if (transform.root != null)
      {
        for (int i = 0, imax = transform.root.childCount; i < imax; i++)
        {
          Transform child = transform.root.GetChild(i);
          if (child.gameObject.GetComponent<Camera>() != null) { continue; }
          if (child.gameObject.GetComponent<CAUISim>() != null) { continue; }
          UnityEngine.Object.Destroy(child.gameObject);
        }
      }

      // Listeners on CAPlay.user tie build placement and the report, penalty and info views to the
      // user object; Util_AddMsg_HavenReport and Util_AddMsg_InvasionPenalty dispatch two of these
      // events back.
      eventManager.AddEventListener(CAPlay.user, "OnUIBuildLocatePrepare", OnUIBuildLocatePrepare);
      eventManager.AddEventListener(CAPlay.user, "OnUIBuildLocate", OnUIBuildLocateEnd);
      eventManager.AddEventListener(CAPlay.user, "OnViewHavenReport", OnUIViewHavenReport);
      eventManager.AddEventListener(CAPlay.user, "OnViewInvasionPenalty", OnUIViewHavenInvasionPenalty);
      eventManager.AddEventListener(CAPlay.user, "OnViewHavenInfo", OnUIViewHavenInfo);
      // The view-script button works only in the Windows editor; on other platforms it is disposed
      // and nulled, so later code must not assume it exists.
      if (Application.platform == RuntimePlatform.WindowsEditor)
      {
        eventManager.AddEventListener(btn_view_script, EVENT_CLICK, OnClickViewScript);
      }
      else
      {
        btn_view_script.Dispose();
        btn_view_script = null;
      }
    }

    /// <summary>
    /// Click counter for the view-script button; reset to zero each time it reaches 6.
    /// </summary>
    int _count_view_script = 0;

    /// <summary>
    /// Static, so the last script name entered survives a new HUD instance and pre-fills the next
    /// prompt.
    /// </summary>
    static string _view_script_last = null;

    /// <summary>
    /// Only every sixth click opens the prompt; the first five just count. The prompt is pre-filled
    /// with the last name, or "script/Test.xml" when none is stored.
    /// </summary>
    private void OnClickViewScript(GEvent evt)
    {
      _count_view_script++;
      if (_count_view_script >= 6)
      {
        _count_view_script = 0;
        PopTextInput pop = PopTextInput.New();
        if (string.IsNullOrEmpty(_view_script_last))
        {
          _view_script_last = "script/Test.xml";
        }
        pop.SetTexts(string.Empty, "input script file name", _view_script_last);
        pop.SetButtonTexts(CAText.Get("TEXT_CONFIRM"), CAText.Get("TEXT_CANCEL"));
        eventManager.AddEventListener(pop, EVENT_DISPOSE, OnDisposeTarget);
        eventManager.AddEventListener(pop, "OnOk", (GEvent e) =>
        {
          // The entered text is read before the popup is disposed; an empty entry is stored too,
          // so the next prompt falls back to the default path and no talk starts.
          eventManager.RemoveEventListener(e.currentTarget);
          PopTextInput t = e.GetTarget<PopTextInput>();
          string s = t.text_input;
          e.currentTarget.Dispose();
          _view_script_last = s;
          if (string.IsNullOrEmpty(s)) { return; }
          CATalk.New(s);
        });
      }
    }

    /// <summary>
    /// Cap on visible top messages; every AddMsg overload returns without creating anything once
    /// the list holds 9, so the add order in RefreshTopMsg decides which messages survive.
    /// </summary>
    const int MAX_TOP_MSG = 9;
    /// <summary>
    /// Live top-message widgets in display order; the list index gives each its vertical slot in
    /// RefreshMsgPos and its "top_msg_" name suffix.
    /// </summary>
    List<CAUISimNotify> _list_top_msg = new List<CAUISimNotify>();

    /// <summary>
    /// Build placement is starting: the open full-screen popup is moved away by setting Y to 5760
    /// instead of being disposed, so OnUIBuildLocateEnd can restore it at 0, and the HUD is hidden
    /// meanwhile.
    /// </summary>
    public void OnUIBuildLocatePrepare(GEvent evt)
    {
      if (_obj_full_screen != null)
      {
        _obj_full_screen.SetY(5760);
        this.dispatchEvent(EVENT_SCREEN_ON);
      }
      menu_on = false;
    }

    /// <summary>
    /// Build placement ended: puts the parked popup back at Y 0 and shows the HUD again.
    /// </summary>
    public void OnUIBuildLocateEnd(GEvent evt)
    {
      if (_obj_full_screen != null)
      {
        _obj_full_screen.SetY(0);
        this.dispatchEvent(EVENT_SCREEN_OFF);
      }
      menu_on = true;
    }

    /// <summary>
    /// Static one-shot switch read by ShowHavenReport: when true, the pending report is discarded
    /// instead of shown and the switch is cleared.
    /// </summary>
    public static bool isNotDisplayHavenReport = false;

    /// <summary>
    /// Must run once before UpdateUI does any work; it registers all data listeners, wires the
    /// buttons, then seeds every display from the current haven.
    /// </summary>
    public void Init()
    {
      hasInited = true;

      // Localizes labels whose prefab text starts with '#': the text is trimmed and every '#'
      // removed, so "#TEXT_CONFIRM" becomes the key "TEXT_CONFIRM"; labels whose key is not found
      // keep their raw text.
      UILabel[] labels = this.GetComponentsInChildren<UILabel>();
      if (labels != null)
      {
        for (int i = labels.Length - 1; i >= 0; i--)
        {
          UILabel l = labels[i];
          if (!l.text.StartsWith("#")) { continue; }
          string s = l.text.Trim().Replace("#", string.Empty);
          if (CAText.Has(s))
          {
            GN.SetText(l, CAText.Get(s));
          }
        }
      }

      // Haven updates, message list changes and invasion penalty changes all route to
      // OnChangeHavenForTopMsg, which only schedules a rebuild on the next tick instead of
      // rebuilding at once.
      eventManager.AddEventListener(CAPlay.user, "OnHavenUpdate", OnChangeHavenForTopMsg);
      eventManager.AddEventListener(CAPlay.user, "OnHavenUpdateStorage", OnChangeHavenStorage);
      eventManager.AddEventListener(CAPlay.user, "OnCocoonChangeList", OnChangeCocoonList);
      eventManager.AddEventListener(CAPlay.user, "OnHavenUpdateTurn", (GEvent ev) => { OnUpdateHavenTurn(ev.GetValue<CAHaven>()); });
      eventManager.AddEventListener(CAPlay.user, "OnHavenUpdateReport", OnHavenUpdateReport);
      eventManager.AddEventListener(CAPlay.user, "OnHavenUpdateBaseInfo", (GEvent ev) => { OnUpdateHavenBasicInfo(ev.GetValue<CAHaven>()); });
      eventManager.AddEventListener(CAPlay.user, "OnHavenUpdateShopExist", OnHavenUpdateShopExist);
      eventManager.AddEventListener(CAPlay.user, "OnHavenMsgChangeList", OnChangeHavenForTopMsg);
      eventManager.AddEventListener(CAPlay.user, "OnMailChangeCount", OnUpdateMailCount);

      eventManager.AddEventListener(CAPlay.user, "OnUserResearchChangeList", OnResearchChangeList);

      // Item, build and agent list changes refresh the research and build badges immediately
      // through RefreshCmdable.
      eventManager.AddEventListener(CAPlay.user, "OnUserItemChangeList", RefreshCmdable);
      eventManager.AddEventListener(CAPlay.user, "OnBuildChangeList", RefreshCmdable);
      eventManager.AddEventListener(CAPlay.user, "OnAgentChangeList", RefreshCmdable);

      // Work, acting and transport changes recount the jobs badge and also mark the basic UI dirty
      // through OnChangeListActWork.
      eventManager.AddEventListener(CAPlay.user, "OnOperateWorkChangeList", OnChangeListActWork);
      eventManager.AddEventListener(CAPlay.user, "OnOperateActingChangeList", OnChangeListActWork);
      eventManager.AddEventListener(CAPlay.user, "OnOperateTransportChangeList", OnChangeListActWork);
      eventManager.AddEventListener(CAPlay.user, "OnInvasionPenaltyChangeList", OnChangeHavenForTopMsg);

      eventManager.AddEventListener(CAPlay.user, "OnPvpAttackedChange", OnChangePvpAttacked);

      eventManager.AddEventListener(CAPlay.user, "OnBoutHistoryChange", OnChangeBoutHistory);

      eventManager.AddEventListener(CAPlay.user, "OnUserFriendInfoChange", OnChangeFriendInfo);

      // Jobs, mail and game menu buttons send fixed ids straight to OnRequestMenu; the other
      // buttons store their id in button_id_enum and share OnClickMenuButton.
      eventManager.AddEventListener(btn_jobs, EVENT_CLICK, (GEvent evt) => { OnRequestMenu(new MenuRequest(MENU_ID.jobs, null)); });
      eventManager.AddEventListener(btn_mail, EVENT_CLICK, (GEvent evt) => { OnRequestMenu(new MenuRequest(MENU_ID.mail, null)); });
      eventManager.AddEventListener(btn_menu, EVENT_CLICK, (GEvent evt) => { OnRequestMenu(new MenuRequest(MENU_ID.gamemenu, null)); });

      btn_tech.button_id_enum = MENU_ID.research;
      eventManager.AddEventListener(btn_tech, EVENT_CLICK, OnClickMenuButton);
      btn_trade.DisableButtonTween();
      btn_trade.button_id_enum = MENU_ID.trade;
      eventManager.AddEventListener(btn_trade, EVENT_CLICK, OnClickMenuButton);
      btn_store.button_id_enum = MENU_ID.store;
      eventManager.AddEventListener(btn_store, EVENT_CLICK, OnClickMenuButton);
      btn_agent_shop.button_id_enum = MENU_ID.agent_shop;
      eventManager.AddEventListener(btn_agent_shop, EVENT_CLICK, OnClickMenuButton);
      button_haven.button_id_enum = MENU_ID.haven;
      eventManager.AddEventListener(button_haven, EVENT_CLICK, OnClickMenuButton);
      btn_build.button_id_enum = MENU_ID.build;
      eventManager.AddEventListener(btn_build, EVENT_CLICK, OnClickMenuButton);
      btn_item.button_id_enum = MENU_ID.item;
      eventManager.AddEventListener(btn_item, EVENT_CLICK, OnClickMenuButton);
      btn_agent.button_id_enum = MENU_ID.agent;
      eventManager.AddEventListener(btn_agent, EVENT_CLICK, OnClickMenuButton);
      btn_ship.button_id_enum = MENU_ID.ship;
      eventManager.AddEventListener(btn_ship, EVENT_CLICK, OnClickMenuButton);

      btn_bout.button_id_enum = MENU_ID.bout;
      eventManager.AddEventListener(btn_bout, EVENT_CLICK, OnClickMenuButton);
      btn_orbit.button_id_enum = MENU_ID.orbit;
      eventManager.AddEventListener(btn_orbit, EVENT_CLICK, OnClickMenuButton);

      btn_fleet.button_id_enum = MENU_ID.fleet;
      eventManager.AddEventListener(btn_fleet, EVENT_CLICK, OnClickMenuButton);

      btn_friend.button_id_enum = MENU_ID.friend;
      eventManager.AddEventListener(btn_friend, EVENT_CLICK, OnClickMenuButton);

      btn_quest.button_id_enum = MENU_ID.quest;
      eventManager.AddEventListener(btn_quest, EVENT_CLICK, OnClickMenuButton);

      ui_points.Init();

      // Handlers are called with no event so they read CAPlay.view_haven instead of an event
      // payload; SetHaven sets _delay_refresh_msg to 1, so the top messages are first built on the
      // next UpdateUI tick.
      OnChangeListActWork();
      OnUpdateMailCount(null);
      OnChangeBoutHistory(null);
      OnChangeFriendInfo(null);
      OnChangeHavenStorage();
      OnHavenUpdateShopExist();
      OnResearchChangeList();
      SetHaven(CAPlay.view_haven);
      OnUpdateHavenTurn(CAPlay.view_haven);
      OnUpdateMailCount(null);
      // Called last with bFirstShow true, so the daily gift check in OnEndHavenReport can run only
      // on this first pass.
      ShowHavenReport(true);

      // Help pointers are attached to the quest, research and build buttons only when their flags
      // are set; the numbers are offsets from each button.
      if (CAPlayConst.CheckFlag("flags_help_quest"))
      {
        CAHelpClick.New(btn_quest, 0, 35);
      }
      if (CAPlayConst.CheckFlag("flags_help_research"))
      {
        CAHelpClick.New(btn_tech, -30, 25);
      }
      if (CAPlayConst.CheckFlag("flags_help_build"))
      {
        CAHelpClick.New(btn_build, 0, 20);
      }
    }

    /// <summary>
    /// Every path ends in OnEndHavenReport with the same bFirstShow: directly when the report is
    /// suppressed or absent, or after the report popup closes, with the HUD hidden until then.
    /// </summary>
    void ShowHavenReport(bool bFirstShow)
    {
      CAHaven hv = CAPlay.user.view_haven;
      if (isNotDisplayHavenReport)
      {
        hv.RemoveReport();
        isNotDisplayHavenReport = false;
        OnEndHavenReport(bFirstShow);
        return;
      }
      if (hv == null || hv.report == null)
      {
        OnEndHavenReport(bFirstShow);
        return;
      }
      PopHavenReport pop = PopHavenReport.New(CAPlay.trans);
      eventManager.AddEventListener(pop, EVENT_CLOSE, (GEvent ev) =>
      {
        if (eventManager != null) { eventManager.RemoveEventListener(ev.currentTarget); }
        menu_on = true;
        OnEndHavenReport(bFirstShow);
      });
      // The HUD is hidden before the popup initializes; the close listener shows it again and
      // removes its own listeners.
      menu_on = false;
      pop.Init();
    }

    void OnUIViewHavenReport(GEvent evt)
    {
      ShowHavenReport(false);
    }

    /// <summary>
    /// Runs the talk check for the main menu first; only when that ends does it finish ready
    /// research, start the haven's music for its tier, and, on the first show, fetch the daily gift
    /// list and claim the gift when it is due.
    /// </summary>
    void OnEndHavenReport(bool bFirstShow)
    {
      CAUISimTalkChecker.New(CASD_Script.MENU.sim_main, (GEvent evt_end_talk) =>
      {
        CAUO_Research rs = CAPlay.user.research_progress;
        if (rs != null && rs.status == WorkStatus.ready_to_complete)
        {
          CAUIUtil.ProcResearchComplete(rs);
        }
        CAPlay.snd.BGMPlay(CAPlayConst.GetMusHaven(CAPlay.view_haven.tier), 1.0f);
        if (bFirstShow && CA.Service.CASvr_DailyGift.GetIsNeedDailyGiftCheck(CAPlay.user))
        {
          // The gift request happens only when the daily gift quest has been cleared at least
          // once.
          if (CAPlay.GetQuestClearCount(CAPlayConst.TidQuestDailyGift) > 0)
          {
            CAPlay.net.Req_User_DailyGift_List().Add((wrlt) =>
            {
              if (CA.Service.CASvr_DailyGift.GetIsNeedDailyGiftGet(CAPlay.user))
              {
                ReqDailyGiftGet();
              }
            });
          }
        }
      });
    }

    /// <summary>
    /// An error response ends the callback silently; otherwise the gift popup appears only if the
    /// user's daily gift is marked Received after the reply.
    /// </summary>
    void ReqDailyGiftGet()
    {
      CAPlay.net.Req_User_DailyGift_Get().Add((wrlt) =>
      {
        if (wrlt.CheckError()) { return; }
        if (CAPlay.user.daily_gift != null && CAPlay.user.daily_gift.Received)
        {
          PopDailyGift.New(true);
        }
      });
    }

    /// <summary>
    /// Shows the penalties at most once: an empty or null list returns, and after the popup is
    /// created the penalties are removed from the haven.
    /// </summary>
    void OnUIViewHavenInvasionPenalty(GEvent evt=null)
    {
      CAHaven hv = CAPlay.user.view_haven;
      if (hv.invasion_penalties == null || hv.invasion_penalties.Count <= 0) { return; }
      PopInvasionPenalty.New(hv.invasion_penalties);
      hv.RemoveInvasionPenalty();
    }

    /// <summary>
    /// Adapter for EVENT_REQ_MENU events, whose value carries the MenuRequest.
    /// </summary>
    void OnRequestMenu(GEvent evt)
    {
      OnRequestMenu(evt.GetValue<CAUISim.MenuRequest>());
    }

    void OnUIViewHavenInfo(GEvent evt=null)
    {
      ViewHavenInfo();
    }

    /// <summary>
    /// Opens the info popup for the viewed haven; when it is disposed after an extension,
    /// EVENT_HAVEN_MOVE is raised with the current view haven. The popup is returned so the haven
    /// menu case can track it.
    /// </summary>
    PopHavenInfo ViewHavenInfo()
    {
      PopHavenInfo pop = PopHavenInfo.New(CAPlay.trans);
      pop.Init(CAPlay.view_haven_Id);
      pop.addEventListener(EVENT_DISPOSE, (GEvent ev) =>
      {
        if (pop.hasHavenExtend)
        {
          this.dispatchEvent(EVENT_HAVEN_MOVE, CAPlay.view_haven);
        }
      });
      return pop;
    }

    /// <summary>
    /// Most recent popup opened through OnRequestMenu; the build-locate handlers move it, and the
    /// agent shop, orbit and bout cases dispose it before opening.
    /// </summary>
    GMonoBehaviour _obj_full_screen = null;

    /// <summary>
    /// Listeners are removed before Dispose and the field is nulled, so a later call does nothing.
    /// </summary>
    void ClearFullScreenObject()
    {
      if (_obj_full_screen != null)
      {
        eventManager.RemoveEventListener(_obj_full_screen);
        _obj_full_screen.Dispose();
        _obj_full_screen = null;
      }
    }

    /// <summary>
    /// Returns at once on a null request or when no haven is being viewed; each case builds its
    /// popup under CAPlay.trans and most of them set pop so the shared screen handling at the end
    /// applies.
    /// </summary>
    void OnRequestMenu(MenuRequest mr)
    {
      if (mr == null) { return; }
      CAHaven hv = CAPlay.view_haven;
      if (hv == null) { return; }
      GMonoBehaviour pop = null;
      switch (mr.menu_id)
      {
        case MENU_ID.haven:
          {
            pop = ViewHavenInfo();
            break;
          }
        case MENU_ID.build:
          {
            // A request from a top message can carry a mode, e.g. LIST_MODE.construct opens the
            // build list on construction; any other option, including null, falls back to all.
            ViewListBuild.LIST_MODE mode = (mr.option is ViewListBuild.LIST_MODE) ? (ViewListBuild.LIST_MODE)mr.option : ViewListBuild.LIST_MODE.all;
            PopBuildList p_list_build = GMonoBehaviour.New<PopBuildList>("Scenes/Sim/Pop/PopBuildList", CAPlay.trans); ;
            p_list_build.Init(CAPlay.view_haven_Id, mode);
            pop = p_list_build;
            break;
          }
        case MENU_ID.item:
          {
            ViewListItem.LIST_MODE mode = (mr.option is ViewListItem.LIST_MODE) ? (ViewListItem.LIST_MODE)mr.option : ViewListItem.LIST_MODE.all_with_user_use;
            PopItemList p_list_item = GMonoBehaviour.New<PopItemList>("Scenes/Sim/Pop/PopItemList", CAPlay.trans);
            p_list_item.Init(CAPlay.view_haven_Id, mode);
            pop = p_list_item;
            break;
          }
        case MENU_ID.agent:
          {
            PopAgent p_agent = GMonoBehaviour.New<PopAgent>("Scenes/Sim/Pop/PopAgent", CAPlay.trans);
            p_agent.Init(CAPlay.view_haven_Id, PopAgent.TAB.AGENT);
            pop = p_agent;
            p_agent.addEventListener(EVENT_REQ_MENU, OnRequestMenu);
            break;
          }
        case MENU_ID.ship:
          {
            ViewListShip.LIST_MODE mode = (mr.option is ViewListShip.LIST_MODE) ? (ViewListShip.LIST_MODE)mr.option : ViewListShip.LIST_MODE.all;
            PopShipList p_list_ship = GMonoBehaviour.New<PopShipList>("Scenes/Sim/Pop/PopShipList", CAPlay.trans);
            p_list_ship.Init(CAPlay.view_haven_Id, mode);
            pop = p_list_ship;
            break;
          }
        case MENU_ID.fleet:
          {
            PopFleet p_fleet = GMonoBehaviour.New<PopFleet>("Scenes/Sim/Pop/PopFleet", CAPlay.trans);
            p_fleet.Init(CAPlay.view_haven_Id);
            pop = p_fleet;
            break;
          }
        case MENU_ID.quest:
          {
            PopQuestList p_quest = GMonoBehaviour.New<PopQuestList>("Scenes/Sim/Pop/PopQuestList", CAPlay.trans);
            p_quest.Init();
            pop = p_quest;
            break;
          }
        case MENU_ID.research:
          {
            // An ongoing research's tier overrides the user's tier, so a tier 3 user researching a
            // tier 4 tech gets the tech view at tier 4.
            int tier = CAPlay.user.tier;
            CAUO_Research rs = CAPlay.user.research_progress;
            if (rs != null) { tier = rs.Tier; }
            PopTech p_tech = GMonoBehaviour.New<PopTech>("Scenes/Sim/Pop/PopTech", CAPlay.trans);
            p_tech.Init(CAPlay.view_haven_Id, tier);
            pop = p_tech;
            break;
          }
        case MENU_ID.trade:
          {
            // Without a shop in the haven only an alert is shown; pop stays null, so no screen
            // events fire and _obj_full_screen is left as it was.
            if (hv.is_shop_exist)
            {
              PopTrade p = GMonoBehaviour.New<PopTrade>("Scenes/Sim/Pop/PopTrade", CAPlay.trans);
              p.Init(CAPlay.view_haven_Id);
              pop = p;
            }
            else
            {
              PopBasic.Alert(null, CAText.Get("MSG_NO_TRADER"));
            }
            break;
          }
        case MENU_ID.store:
          {
            pop = PopGameShop.New(PopGameShop.TAB.INTRO_KIT);
            break;
          }
        case MENU_ID.agent_shop:
          {
            // These full-screen views first dispose the previous tracked popup, so two of them are
            // not stacked.
            ClearFullScreenObject();
            PopAgentShop p_agent_shop = GMonoBehaviour.New<PopAgentShop>("Scenes/Sim/Pop/PopAgentShop", CAPlay.trans);
            p_agent_shop.Init(CAPlay.view_haven_Id, CAPlay.user.tier);
            pop = p_agent_shop;
            break;
          }
        case MENU_ID.mail:
          {
            // Mail, jobs and friends keep their own field and leave pop null: any existing
            // instance is disposed first, the dispose listener nulls the field, and they do not
            // trigger EVENT_SCREEN_OFF or replace _obj_full_screen.
            if (_pop_mail != null)
            {
              _pop_mail.Dispose(eventManager);
            }
            _pop_mail = null;
            PopMailbox p_mail = GMonoBehaviour.New<PopMailbox>("Scenes/Sim/Pop/PopMailbox", CAPlay.trans);
            p_mail.Init(CAPlay.view_haven_Id);
            _pop_mail = p_mail;
            eventManager.AddEventListener(_pop_mail, EVENT_DISPOSE, (GEvent ev) =>
            {
              _pop_mail = null;
            });
            break;
          }
        case MENU_ID.jobs:
          {
            if (_pop_selector_job != null)
            {
              _pop_selector_job.Dispose(eventManager);
            }
            _pop_selector_job = null;
            _pop_selector_job = PopSelectorJob.New(CAPlay.view_haven_Id, ViewListJob.LIST_MODE.all);
            eventManager.AddEventListener(_pop_selector_job, EVENT_DISPOSE, (GEvent ev) =>
            {
              _pop_selector_job = null;
            });
            break;
          }
        case MENU_ID.gamemenu:
          {
            PopGameMenu p = GMonoBehaviour.New<PopGameMenu>("Scenes/Sim/Pop/PopGameMenu", CAPlay.trans);
            pop = p;
            break;
          }
        case MENU_ID.orbit:
          {
            ClearFullScreenObject();
            CAOrbit p = GMonoBehaviour.New<CAOrbit>("Scenes/World/CAOrbit", CAPlay.trans);
            p.Init(CAPlay.user.view_haven.orbitX, CAPlay.user.view_haven.orbitY);
            // Relays the orbit screen's haven move, passing on the CAHaven it carries.
            eventManager.AddEventListener(p, EVENT_HAVEN_MOVE, (GEvent evt) =>
            {
              this.dispatchEvent(EVENT_HAVEN_MOVE, evt.GetValue<CAHaven>());
            });
            pop = p;
            break;
          }
        case MENU_ID.bout:
          {
            ClearFullScreenObject();
            CABout p = GMonoBehaviour.New<CABout>("Scenes/PVPBout/CABout", CAPlay.trans);
            p.Init();
            pop = p;
            break;
          }
        case MENU_ID.friend:
          {
            if (_pop_friends != null)
            {
              _pop_friends.Dispose(eventManager);
            }
            _pop_friends = null;
            _pop_friends = PopFriends.New();
            eventManager.AddEventListener(_pop_friends, EVENT_DISPOSE, (GEvent ev) =>
            {
              _pop_friends = null;
            });
            break;
          }
      }
      // For any tracked popup: EVENT_SCREEN_OFF fires now, EVENT_SCREEN_ON fires when it is
      // disposed, and it becomes the object parked or cleared by the other handlers.
      if (pop != null)
      {
        this.dispatchEvent(EVENT_SCREEN_OFF);
        eventManager.AddEventListener(pop, EVENT_DISPOSE, (GEvent ev_full_screen) =>
        {
          eventManager.RemoveEventListener(ev_full_screen.currentTarget);
          this.dispatchEvent(EVENT_SCREEN_ON);
        });
        _obj_full_screen = pop;
      }
    }

    /// <summary>
    /// Jobs badge is the sum of completed acting for this haven, completed works and completed
    /// transports, e.g. 1 + 2 + 0 shows 3; it then reloads the next-turn time and marks the basic
    /// UI dirty.
    /// </summary>
    void OnChangeListActWork(GEvent evt=null)
    {
      CAHaven hv = CAPlay.view_haven;
      if (hv == null) { return; }
      int total = CAPlay.user.GetActingCountComplete(hv.Id) + hv.GetWorkCountComplete() + CAPlay.user.GetTransportComplete();
      if (btn_jobs != null) {
        btn_jobs.SetCount(total, CAIndicatorNewCount.Color.orange);
      }

      OnChangeHavenStorage();
    }

    /// <summary>
    /// Handles the attacked flag once: a toast, the local flag cleared, the server told to unset
    /// it, and a turn refresh requested to pick up the new state.
    /// </summary>
    void OnChangePvpAttacked(GEvent evt)
    {
      if (CAPlay.user.isPvpAttacked)
      {
        CAToast.New(CAText.Get("TOAST_HAVEN_ATTACKED"), 240);
        CAPlay.user.isPvpAttacked = false;
        CAPlay.net.Req_User_PvpAttackedUnset();
        ReqTurnRefresh();
      }
    }

    /// <summary>
    /// Tick countdown that spaces turn-refresh requests; it is reloaded with DELAY_REFRESH_TURN
    /// (300 ticks) after each reply and decremented in UpdateUI.
    /// </summary>
    int _delay_refresh_turn = 0;
    const int DELAY_REFRESH_TURN = 60 * 5;
    /// <summary>
    /// Consecutive failed turn refreshes; any successful reply resets it to 0.
    /// </summary>
    int _count_refresh_turn_failed = 0;
    bool _is_requesting_turn_refresh = false;
    /// <summary>
    /// The requesting flag stops UpdateUI from sending another request while one is pending; a
    /// reply with ErrCode above 0 counts as a failure, and from the 13th failure in a row each
    /// further failure shows an alert that restarts the app when closed.
    /// </summary>
    void ReqTurnRefresh()
    {
      _is_requesting_turn_refresh = true;
      CAPlay.net.Req_Haven_Turn_Refresh(CAPlay.view_haven_Id).Add((wrlt) =>
      {
        if (wrlt.ErrCode > 0)
        {
          _count_refresh_turn_failed++;
        }
        else
        {
          _count_refresh_turn_failed = 0;
        }
        _is_requesting_turn_refresh = false;
        _delay_refresh_turn = DELAY_REFRESH_TURN;

        if (_count_refresh_turn_failed > 12)
        {
          eventManager.AddEventListener(PopBasic.Alert(string.Empty, CAText.Get("MSG_NETWORK_DISABLED")), EVENT_DISPOSE, (GEvent evt) => { CAScene.RestartApp(); });
        }
      });
    }

    /// <summary>
    /// Countdown in ticks for rebuilding top messages: 0 means idle, 1 means rebuild on the next
    /// tick, and after each rebuild it reloads to DELAY_REFRESH_TOP (360) for a periodic rebuild.
    /// </summary>
    int _delay_refresh_msg = 0;
    const int DELAY_REFRESH_TOP = 60 * 6;

    /// <summary>
    /// A null haven is ignored; otherwise the header is updated and a message rebuild is scheduled
    /// for the next tick.
    /// </summary>
    public void SetHaven(CAHaven hv)
    {
      if (hv == null) { return; }
      OnUpdateHavenBasicInfo(hv);
      _delay_refresh_msg = 1;
    }

    /// <summary>
    /// Updates only for the viewed haven, since haven events can carry other havens; the altitude
    /// label uses a fixed light green color.
    /// </summary>
    public void OnUpdateHavenBasicInfo(CAHaven hv)
    {
      if (hv == null || hv.Id != CAPlay.view_haven_Id) { return; }

      GN.SetText(lb_tier, hv.tier);

      GN.SetText(lb_haven_name, hv.Name);

      CAUIUtil.SetTextAltitude(lb_altitude, hv.Altitude, new Color32(180, 255, 165, 255));
    }

    public void OnUpdateHavenTurn(CAHaven hv)
    {
      if (hv == null || hv.Id != CAPlay.view_haven_Id) { return; }
    }

    /// <summary>
    /// Reads the count from CAPlay.user, not the event, so it can be called with null.
    /// </summary>
    public void OnUpdateMailCount(GEvent ev = null)
    {
      if (btn_mail != null)
      {
        btn_mail.SetCount(CAPlay.user.mail_count, CAIndicatorNewCount.Color.orange);
      }
    }

    void OnChangeBoutHistory(GEvent evt = null)
    {
      if (btn_bout != null)
      {
        btn_bout.SetCount(CAPlay.user.bout_history_unread_count, CAIndicatorNewCount.Color.orange);
      }
    }

    /// <summary>
    /// Invites show as the button's orange badge, while raids use the separate green indicator.
    /// </summary>
    void OnChangeFriendInfo(GEvent evt = null)
    {
      if (CAPlay.user == null) { return; }
      SetCountFriendInvite(CAPlay.user.count_friend_invited);
      SetCountFriendRaid(CAPlay.user.count_friend_raid);
    }

    /// <summary>
    /// Latch set once the running research reaches its end time, so UpdateUI stops resizing the
    /// bar; OnResearchChangeList clears it whenever research exists.
    /// </summary>
    bool _dont_check_research_in_progress = false;
    /// <summary>
    /// Trader fetched in OnHavenUpdateShopExist; its EndDt drives the trade countdown, and null
    /// hides that label.
    /// </summary>
    CASD_Trader _trader = null;
    PopMailbox _pop_mail = null;
    PopSelectorJob _pop_selector_job = null;
    PopFriends _pop_friends = null;

    /// <summary>
    /// Full width of the research bar; width is 101 times progress truncated, e.g. rate 0.5 gives
    /// 50.
    /// </summary>
    const float W_TECH_PROGRESS = 101f;

    /// <summary>
    /// tick 1fps
    /// </summary>
    public void UpdateUI()
    {
      // Until Init has run nothing is updated; after that RefreshBasicUI applies pending badge
      // changes at most once per tick.
      if (!hasInited) { return; }

      RefreshBasicUI();

      // The next-turn countdown comes from _dt_next_turn; a refresh is requested once time runs
      // out, no request is pending and the spacing delay has reached 0, which keeps retries at
      // least DELAY_REFRESH_TURN ticks apart.
      int sec = CAPlay.GetRemainSecServerTime(_dt_next_turn);
      GN.SetText(lb_time_remain_next_turn, CAG.FormatTimeSimple(sec));
      if (_delay_refresh_turn > 0) { _delay_refresh_turn--; }
      if (sec <= 0 && !_is_requesting_turn_refresh && _delay_refresh_turn <= 0)
      {
        ReqTurnRefresh();
      }

      // Counts down only while positive; reaching 0 rebuilds the messages and reloads the
      // countdown to 360 ticks.
      if (_delay_refresh_msg > 0)
      {
        _delay_refresh_msg--;
        if (_delay_refresh_msg <= 0)
        {
          _delay_refresh_msg = DELAY_REFRESH_TOP;
          RefreshTopMsg();
        }
      }

      // When the end time is reached the bar is drawn full, the help marker shown and the latch
      // set, so this runs once until research changes; before that the bar follows rate_progress
      // and the marker is hidden.
      if (CAPlay.user.research_progress != null && _dont_check_research_in_progress == false)
      {
        if ((CAPlay.user.research_progress.EndDt - CAPlay.server_time).TotalSeconds <= 0)
        {
          _dont_check_research_in_progress = true;
          tx_tech_progress.width = (int)W_TECH_PROGRESS;
          if (!Zenbenia.Unity.GUnity.GetActive(go_research_help))
          {
            Zenbenia.Unity.GUnity.ActiveOn(go_research_help);
          }
        }
        else
        {
          tx_tech_progress.width = (int)(W_TECH_PROGRESS * CAPlay.user.research_progress.rate_progress);
          if(Zenbenia.Unity.GUnity.GetActive(go_research_help))
          {
            Zenbenia.Unity.GUnity.ActiveOff(go_research_help);
          }
        }
      }

      // Trade label shows only while a trader is known, and is blank once its remaining time is 0
      // or less.
      GUnity.SetActive(lb_remain_time_trade, !(_trader == null));
      if (_trader != null)
      {
        int sec_trader = CAPlay.GetRemainSecServerTime(_trader.EndDt);
        string s_trader = (sec_trader <= 0) ? string.Empty : CAG.FormatTimeSimple(System.Math.Max(0, sec_trader));
        GN.SetText(lb_remain_time_trade, s_trader);
      }
    }

    /// <summary>
    /// Schedules a rebuild only when the viewed haven's report has been cleared, so the report
    /// message is dropped on the next tick.
    /// </summary>
    void OnHavenUpdateReport(GEvent evt)
    {
      CAHaven hv = evt.GetValue<CAHaven>();
      if (hv == null || hv.Id != CAPlay.view_haven_Id) { return; }
      if (hv.report == null)
      {
        _delay_refresh_msg = 1;
      }
    }

    void OnChangeHavenForTopMsg(GEvent evt)
    {
      CAHaven hv = evt.GetValue<CAHaven>();
      if (hv == null || hv.Id != CAPlay.view_haven_Id) { return; }
      _delay_refresh_msg = 1;
    }

    /// <summary>
    /// Null title and button text fall back to defaults; choosing yes opens the new-build dialog
    /// filtered to the given building group, and the popup is returned so callers can chain
    /// SetTitleAlertAni.
    /// </summary>
    PopBasic DisplayConfirmPopWithNewBuild(string s_title, string s_text, BUILD_TGROUP tgroup_build_new, string s_button_text=null)
    {
      if (s_title == null) { s_title = CAText.Get("HELP");}
      if (s_button_text == null){s_button_text = CAText.Get("GOTO_ADD_BUILD");}
      PopBasic pop = PopBasic.Confirm(s_title, s_text, s_button_text, CAText.Get("TEXT_CONFIRM"));
      pop.SetChrImage(CAPlay.view_haven.HOI_ImgPath);

      eventManager.AddEventListener(pop, EVENT_DISPOSE, OnDisposeTarget);
      eventManager.AddEventListener(pop, "OnYes", (GEvent ev) =>
      {
        PopCreate.DisplayNewBuild(CAPlay.view_haven_Id, tgroup_build_new);
      });

      return pop;
    }

    /// <summary>
    /// Without a shop the trade button is dimmed to half grey and the trader cleared; with a shop
    /// the trader is requested only while none is held, so repeated events do not send repeated
    /// requests.
    /// </summary>
    void OnHavenUpdateShopExist(GEvent ev = null)
    {
      CAHaven hv = CAPlay.view_haven;
      if (hv == null) { return; }
      if (btn_trade != null)
      {
        btn_trade.color = (hv.is_shop_exist) ? new Color(1f, 1f, 1f) : new Color(0.5f, 0.5f, 0.5f);
      }

      if (hv.is_shop_exist)
      {
        if (_trader == null)
        {
          CAPlay.net.Req_Shop_Trade_Simple().Add((wrlt) =>
          {
            // The trader is parsed from the first token named by INDEX_DATA_OBJECT_0; if none is
            // found _trader stays null and the next shop event requests again.
            JToken jt = GJSConvert.FirstTokenInTree(wrlt.result, GString.EnumToString(PACKET_CODE.INDEX_DATA_OBJECT_0));
            if (jt != null)
            {
              _trader = new CASD_Trader();
              _trader.Parse(jt);
            }
          });
        }
      }
      else
      {
        _trader = null;
      }
    }

    /// <summary>
    /// Feature flags set the visibility of the orbit, bout and fleet buttons; the help marker is
    /// hidden here and RefreshCmdable may show it again when research can start.
    /// </summary>
    void OnResearchChangeList(GEvent ev = null)
    {
      if (CAPlay.user == null) { return; }

      Zenbenia.Unity.GUnity.SetActive(btn_orbit, CAPlayConst.isEnableOrbit);
      Zenbenia.Unity.GUnity.SetActive(btn_bout, CAPlayConst.isEnableBout);
      Zenbenia.Unity.GUnity.SetActive(btn_fleet, CAPlayConst.isEnableHunt || CAPlayConst.isEnableDispatch);

      CAUO_Research rs = CAPlay.user.research_progress;

      Zenbenia.Unity.GUnity.SetActive(tx_tech_progress, rs != null);
      Zenbenia.Unity.GUnity.ActiveOff(go_research_help);
      if (rs != null)
      {
        _dont_check_research_in_progress = false;
      }
      RefreshCmdable();
      // Help text is chosen by whether research is running; the marker itself is shown by
      // RefreshCmdable or, at completion, by UpdateUI.
      GN.SetText(lb_research_help, (rs != null)?CAText.Get("MSG_RESEARCH_COMPLETE"):CAText.Get("MSG_RESEARCH_READY"));
    }

    /// <summary>
    /// Research badge counts executable research; the help marker shows only when that count is
    /// above 0 and nothing is being researched. The build badge counts buildings that can be
    /// created now.
    /// </summary>
    void RefreshCmdable(GEvent ev=null)
    {
      CAHaven hv = CAPlay.view_haven;
      if (hv == null) { return; }
      if (btn_tech != null)
      {
        int total = hv.GetResearchCountExcuteable(0);
        btn_tech.SetCount(total, CAIndicatorNewCount.Color.orange);
        bool b_research = total > 0 && CAPlay.user.research_progress == null;
        if (b_research)
        {
          GUnity.ActiveOn(this.go_research_help);
        }
        else
        {
          GUnity.ActiveOff(this.go_research_help);
        }
      }
      if (btn_build != null)
      {
        int total = hv.GetCountCreateBuildNewExcutable();
        btn_build.SetCount(total, CAIndicatorNewCount.Color.orange);
      }
    }

    /// <summary>
    /// Shared click handler: the menu id comes from the button_id_enum set in Init, and the request
    /// carries no option.
    /// </summary>
    void OnClickMenuButton(GEvent evt)
    {
      CAButton btn = evt.GetTarget<CAButton>();
      if (btn==null){return;}

      MENU_ID menu_id = (MENU_ID)btn.button_id_enum;
      MenuRequest mr = new MenuRequest(menu_id);

      OnRequestMenu(mr);
    }

    /// <summary>
    /// Next-turn time read from NextTurnDt in OnChangeHavenStorage; UpdateUI counts down against
    /// it.
    /// </summary>
    DateTime _dt_next_turn;
    /// <summary>
    /// Dirty flag consumed by RefreshBasicUI on the next tick, so several storage or cocoon events
    /// in one tick cause one refresh.
    /// </summary>
    bool _isNeedUpdateBasicUI = false;

    /// <summary>
    /// Uses the event's haven when there is one, otherwise the view haven; any other haven is
    /// ignored.
    /// </summary>
    void OnChangeHavenStorage(GEvent evt=null)
    {
      CAHaven hv = (evt != null) ? evt.GetValue<CAHaven>() : CAPlay.view_haven;
      if (hv == null || hv.Id != CAPlay.view_haven_Id) { return; }
      _dt_next_turn = hv.NextTurnDt;
      _isNeedUpdateBasicUI = true;
    }

    void OnChangeCocoonList(GEvent evt=null)
    {
      _isNeedUpdateBasicUI = true;
    }

    /// <summary>
    /// The flag is cleared before the haven check, so a refresh skipped for lack of a haven is not
    /// retried until the next event.
    /// </summary>
    void RefreshBasicUI()
    {
      if (!_isNeedUpdateBasicUI) { return; }
      _isNeedUpdateBasicUI = false;

      CAHaven hv = CAPlay.view_haven;
      if (hv == null) { return; }

      RefreshCmdable();

      if (btn_agent != null && hv.op_works != null)
      {
        // Agent badge: completed cocoon-release works plus cocoons limited by free hospital
        // buildings, e.g. 1 completed, 5 cocoons and 2 free hospitals show 1 + 2 = 3.
        int count = hv.op_works.Count(work => work.isCocoonRelease && work.isComplete);
        if (hv.cocoons.Count > 0)
        {
          count += System.Math.Min(hv.cocoons.Count, hv.GetBuildCountFreeHospital());
        }
        btn_agent.SetCount(count, CAIndicatorNewCount.Color.orange);
      }

      if (btn_ship != null && hv.op_works != null)
      {
        // Ship badge counts completed dockyard works.
        int count_arrived = hv.op_works.Count(work => work.WorkerType == WORKER_TYPE.DOCKYARD && work.isComplete);
        btn_ship.SetCount(count_arrived, CAIndicatorNewCount.Color.orange);
      }

      if (btn_fleet != null)
      {
        btn_fleet.SetCount(CAPlay.user.GetActingCountComplete(hv.Id), CAIndicatorNewCount.Color.orange);
      }

      OnUpdateHavenBasicInfo(hv);
    }

    /// <summary>
    /// No indicator is created while the count is 0; once created it stays and later receives 0 as
    /// well. It sits at (-31, 38) one depth above the button's next free depth so it draws on top.
    /// </summary>
    void SetCountFriendRaid(int i)
    {
      if (btn_friend == null) { return; }

      if (i > 0 && _counter_friend_raid == null)
      {
        int depth = NGUITools.CalculateNextDepth(btn_friend.gameObject);
        _counter_friend_raid = CAIndicatorNewCount.New(btn_friend.transform, "indicator", CAIndicatorNewCount.Color.green);
        _counter_friend_raid.transform.localPosition = new Vector2(-31, 38);
        GN.AddDepth(_counter_friend_raid, depth + 1);
      }
      if (_counter_friend_raid != null)
      {
        _counter_friend_raid.SetCount(i);
      }
    }

    void SetCountFriendInvite(int i)
    {
      if (btn_friend == null) { return; }
      btn_friend.SetCount(i, CAIndicatorNewCount.Color.orange);
    }

    /// <summary>
    /// Clicking dispatches OnViewHavenReport on the user, which reaches OnUIViewHavenReport through
    /// the listener from Awake.
    /// </summary>
    void Util_AddMsg_HavenReport(CAHaven hv)
    {
      if (hv.report != null)
      {
        AddMsg(CAUISimNotify.MsgType.NOTIFY_REPORT, CAText.Get("TOPMENU_MSG_REPORT"), (GEvent evt) =>
        {
          CAPlay.user.dispatchEvent("OnViewHavenReport");
        });
      }
    }

    /// <summary>
    /// Clicking dispatches OnViewInvasionPenalty, which reaches OnUIViewHavenInvasionPenalty and
    /// shows the penalties once.
    /// </summary>
    void Util_AddMsg_InvasionPenalty(CAHaven hv)
    {
      if (hv.hasInvasionPenalty)
      {
        AddMsg(CAUISimNotify.MsgType.ALERT, CAText.Get("TOPMENU_MSG_INVASION_PENALTY"), (GEvent evt) =>
        {
          CAPlay.user.dispatchEvent("OnViewInvasionPenalty");
        });
      }
    }

    /// <summary>
    /// Disposes every current message and rebuilds the list in a fixed order: report, penalty,
    /// alerts, client and server messages, raid and completion notices, warnings, then build and
    /// agent notices; with the 9-message cap, later entries are dropped when earlier ones fill it.
    /// </summary>
    void RefreshTopMsg()
    {
      if (_list_top_msg == null) { return; }
      foreach (CAUISimNotify msg in _list_top_msg)
      {
        msg.Dispose(eventManager);
      }
      _list_top_msg.Clear();

      CAHaven hv = CAPlay.view_haven;
      int i_total_item = hv.items.Count;
      int i_total_cocoon = hv.cocoons.Count;
      int i_total_agent = hv.agents.Count;
      int i_total_gladia = hv.gladias.Count;

      Util_AddMsg_HavenReport(hv);
      Util_AddMsg_InvasionPenalty(hv);

      #region ALERT

      if (hv.hasInvasion)
      {
        AddMsg(CAUISimNotify.MsgType.ALERT, CAText.Get("TOPMENU_MSG_INVASION"), (GEvent evt) =>
        {
          PopBasic pop = PopBasic.Alert(CAText.Get("MSG_ALERT"), CAText.Get("TOPMENU_HELP_INVASION")).SetTitleAlertAni();
          pop.SetChrImage(CAPlay.view_haven.HOI_ImgPath);
        });
      }

      // Food alert when stock is below ten turns of use or at most 0, e.g. 40 food against a use
      // of 50 raises it.
      if (hv.Food < hv.Food_using_per_10_turn || hv.Food <= 0)
      {
        AddMsg(CAUISimNotify.MsgType.ALERT_NO_FOOD, CAText.Get("TOPMENU_MSG_NO_FOOD"), (GEvent evt) =>
        {
          // Custom popup: a confirm button, a hunt shortcut only when hunting is enabled, and a
          // quest shortcut; each shortcut disposes the popup before opening its target.
          PopBasic pop = PopBasic.CreatePopCommon(CAText.Get("MSG_ALERT"), CAText.Get("TOPMENU_HELP_NO_FOOD"));
          CAButton btn = pop.AddButton("UICommon/Button/btn_mid_blue_151x63", CAText.Get("TEXT_CONFIRM"));
          eventManager.AddEventListener(btn, EVENT_CLICK, pop.OnClickButtonOK);
          if (CAPlayConst.isEnableHunt)
          {
            btn = pop.AddButton("UICommon/Button/btn_mid_yellow_154x63", CAText.Get("GOTO_HUNT"));
            eventManager.AddEventListener(btn, EVENT_CLICK, (GEvent ev) =>
             {
               pop.Dispose();
               PopShipActList.New(CAPlay.view_haven_Id, SelectorShipAct.MODE.hunt, null, true);
             });
          }
          btn = pop.AddButton("UICommon/Button/btn_mid_yellow_154x63", CAText.Get("GOTO_QUEST"));
          eventManager.AddEventListener(btn, EVENT_CLICK, (GEvent ev) =>
           {
             pop.Dispose();
             OnRequestMenu(new MenuRequest(MENU_ID.quest));
           });
          pop.SetTitleAlertAni();
          pop.SetChrImage(CAPlay.view_haven.HOI_ImgPath);
          pop.isAutoDispose = true;
          pop.FinalizePop(true);
          eventManager.AddEventListener(pop, EVENT_DISPOSE, OnDisposeTarget);
        });
      }

      // Low-altitude alert at 50000 or below; its help text is filled with the haven's weight and
      // weight limit.
      if (hv.Altitude <= 50000)
      {
        AddMsg(CAUISimNotify.MsgType.ALERT_ALTITUDE, CAText.Get("TOPMENU_MSG_LOW_ALTITUDE"), (GEvent evt) =>
        {
          PopBasic pop = PopBasic.Alert(CAText.Get("MSG_ALERT"), CAText.Get("TOPMENU_HELP_LOW_ALTITUDE", hv.weight, hv.limit_weight)).SetTitleAlertAni();
          pop.SetChrImage(CAPlay.view_haven.HOI_ImgPath);
        });
      }

      // Alert at or above the weight limit; the weight warning further down applies only below the
      // limit.
      if (hv.weight >= hv.limit_weight)
      {
        AddMsg(CAUISimNotify.MsgType.ALERT_WEIGHT, CAText.Get("TOPMENU_MSG_WEIGHT_OVER"), (GEvent evt) =>
        {
          PopBasic pop = PopBasic.Alert(CAText.Get("MSG_ALERT"), CAText.Get("TOPMENU_HELP_WEIGHT_OVER", hv.weight, hv.limit_weight)).SetTitleAlertAni();
          pop.SetChrImage(CAPlay.view_haven.HOI_ImgPath);
        });
      }

      if (hv.HasBuildDestroy())
      {
        AddMsg(CAUISimNotify.MsgType.ALERT_BUILD_DESTORY, CAText.Get("TOPMENU_MSG_BUILD_DESTORY"), (GEvent evt) =>
        {
          PopBasic pop = PopBasic.Confirm(CAText.Get("MSG_ALERT"), CAText.Get("TOPMENU_HELP_BUILD_DESTORY"), CAText.Get("TXT_BUILD_REPAIR_ALL"), CAText.Get("TEXT_CONFIRM")).SetTitleAlertAni();
          pop.SetChrImage(CAPlay.view_haven.HOI_ImgPath);
          pop.addEventListener("OnYes", (GEvent evt_yes_repair_all) =>
           {
             CAUIUtil.ProcBuildRepairAll(CAPlay.view_haven_Id);
           });
        });
      }

      // Item storage alert once the item count reaches the limit; its popup offers a new storage
      // building.
      if (i_total_item >= hv.limit_item)
      {
        AddMsg(CAUISimNotify.MsgType.ALERT_STORAGE_MAX, CAText.Get("TOPMENU_MSG_ALERT_STORAGE_MAX"), (GEvent evt) =>
        {
          PopBasic pop = DisplayConfirmPopWithNewBuild(CAText.Get("MSG_ALERT"), CAText.Get("TOPMENU_HELP_ALERT_STORAGE_MAX", hv.items.Count, hv.limit_item), BUILD_TGROUP.STORAGE).SetTitleAlertAni();
        });
      }

      // Fires when either processed or raw resources reach their limit; the help text shows raw
      // then processed sums, each marked for warning at 80%.
      if (hv.rsc.sum >= hv.limit_rsc || hv.rsc_Raw.sum >= hv.limit_rscRaw)
      {
        AddMsg(CAUISimNotify.MsgType.ALERT_RSC_MAX, CAText.Get("TOPMENU_MSG_ALERT_RSC_MAX"), (GEvent evt) =>
        {
          string s = CAText.Get("TOPMENU_HELP_ALERT_RSC_MAX", CAUIUtil.SetBBCodeForWarning(hv.rsc_Raw.sum, hv.limit_rscRaw, 0.8), hv.limit_rscRaw, CAUIUtil.SetBBCodeForWarning(hv.rsc.sum, hv.limit_rsc, 0.8), hv.limit_rsc);
          PopBasic pop = PopBasic.Confirm(CAText.Get("MSG_ALERT"), s, CAText.Get("GOTO_ADD_BUILD"), CAText.Get("TEXT_CONFIRM"));
          pop.SetChrImage(CAPlay.view_haven.HOI_ImgPath);
          eventManager.AddEventListener(pop, EVENT_DISPOSE, OnDisposeTarget);
          eventManager.AddEventListener(pop, "OnYes", (GEvent ev) =>
          {
            PopCreate.DisplayNewBuild(CAPlay.view_haven_Id, BUILD_TGROUP.STORAGE);
          });
          pop.SetTitleAlertAni();
        });
      }

      // A limit of 0 or less disables this check, since any count is at least 0; the same guard is
      // used for agents, gladia, nyang and food.
      if (hv.limit_cocoon > 0 && i_total_cocoon >= hv.limit_cocoon)
      {
        AddMsg(CAUISimNotify.MsgType.ALERT_COCOON_MAX, CAText.Get("TOPMENU_MSG_ALERT_COCOON_MAX"), (GEvent evt) =>
        {
          PopBasic pop = DisplayConfirmPopWithNewBuild(CAText.Get("MSG_ALERT"), CAText.Get("TOPMENU_HELP_ALERT_COCOON_MAX", hv.cocoons.Count, hv.limit_cocoon), BUILD_TGROUP.HOSPITAL).SetTitleAlertAni();
        });
      }

      if (hv.limit_agent > 0 && i_total_agent >= hv.limit_agent)
      {
        AddMsg(CAUISimNotify.MsgType.ALERT_AGENT_MAX, CAText.Get("TOPMENU_MSG_ALERT_AGENT_MAX"), (GEvent evt) =>
        {
          PopBasic pop = DisplayConfirmPopWithNewBuild(CAText.Get("MSG_ALERT"), CAText.Get("TOPMENU_HELP_ALERT_AGENT_MAX", hv.agents.Count, hv.limit_agent), BUILD_TGROUP.HOUSE).SetTitleAlertAni();
        });
      }

      // Gladia capacity, like agents, points to house buildings.
      if (hv.limit_gladia > 0 && i_total_gladia >= hv.limit_gladia)
      {
        AddMsg(CAUISimNotify.MsgType.ALERT_GLADIA_MAX, CAText.Get("TOPMENU_MSG_ALERT_GLADIA_MAX"), (GEvent evt) =>
        {
          PopBasic pop = DisplayConfirmPopWithNewBuild(CAText.Get("MSG_ALERT"), CAText.Get("TOPMENU_HELP_ALERT_GLADIA_MAX", hv.gladias.Count, hv.limit_gladia), BUILD_TGROUP.HOUSE).SetTitleAlertAni();
        });
      }

      if (hv.limit_nyang > 0 && hv.Nyang >= hv.limit_nyang)
      {
        AddMsg(CAUISimNotify.MsgType.ALERT_NYANG_MAX, CAText.Get("TOPMENU_MSG_ALERT_NYANG_MAX"), (GEvent evt) =>
        {
          PopBasic pop = DisplayConfirmPopWithNewBuild(CAText.Get("MSG_ALERT"), CAText.Get("TOPMENU_HELP_ALERT_NYANG_MAX", hv.Nyang, hv.limit_nyang), BUILD_TGROUP.BANK).SetTitleAlertAni();
        });
      }

      if (hv.limit_food > 0 && hv.Food >= hv.limit_food)
      {
        AddMsg(CAUISimNotify.MsgType.ALERT_FOOD_MAX, CAText.Get("TOPMENU_MSG_ALERT_FOOD_MAX"), (GEvent evt) =>
        {
          PopBasic pop = DisplayConfirmPopWithNewBuild(CAText.Get("MSG_ALERT"), CAText.Get("TOPMENU_HELP_ALERT_FOOD_MAX", hv.Food, hv.limit_food), BUILD_TGROUP.STORAGE).SetTitleAlertAni();
        });
      }

      #endregion

      // Client and server messages are added in stored order, each subject to the cap; clicking
      // one removes it from the haven's list so later rebuilds do not add it again.
      if (hv.msgs_client.Count > 0)
      {
        for (int i = 0, imax = hv.msgs_client.Count; i < imax; i++)
        {
          AddMsg(hv.msgs_client[i]);
        }
      }

      if (hv.msgs_server.Count > 0)
      {
        for (int i = 0, imax = hv.msgs_server.Count; i < imax; i++)
        {
          AddMsg(hv.msgs_server[i]);
        }
      }

      // Raid notice only while orbit is enabled; clicking opens the orbit menu.
      if (CAPlayConst.isEnableOrbit && hv.is_raid_exist)
      {
        AddMsgWithMenuRequest(CAUISimNotify.MsgType.NOTIFY_RAID_EXIST, CAText.Get("TOPMENU_MSG_RAID_EXIST"), MENU_ID.orbit);
      }

      // 완료된 기계
      if (hv.op_works.Find(wk=>wk.WorkerType == WORKER_TYPE.BUILDER && wk.isComplete)!=null)
      {
        // Completed construction opens the build list in construct mode.
        AddMsgWithMenuRequest(CAUISimNotify.MsgType.NOTIFY_END_CONSTRUCT, CAText.Get("TOPMENU_MSG_END_CONSTRUCT"), MENU_ID.build, ViewListBuild.LIST_MODE.construct);
      }
      // Completed hospital work that is not agent medical opens the build list in hospital mode.
      if (hv.op_works.Find(wk => wk.WorkerType == WORKER_TYPE.HOSPITAL && !wk.isAgentMedical && wk.isComplete) != null)
      {
        AddMsgWithMenuRequest(CAUISimNotify.MsgType.NOTIFY_END_COCOON, CAText.Get("TOPMENU_MSG_END_COCOON"), MENU_ID.build, ViewListBuild.LIST_MODE.hospital);
      }
      if (hv.op_works.Find(wk => wk.isProduction && wk.isComplete) != null)
      {
        AddMsgWithMenuRequest(CAUISimNotify.MsgType.NOTIFY_END_PRODUCTION, CAText.Get("TOPMENU_MSG_END_PRODUCTION"), MENU_ID.build, ViewListBuild.LIST_MODE.produce);
      }
      // Completed dispatch and hunting acts both open the fleet menu.
      if (CAPlay.user.GetActingCountComplete(hv.Id, ACT_TYPE.DISPATCH) > 0)
      {
        AddMsgWithMenuRequest(CAUISimNotify.MsgType.NOTIFY_END_DISPATCH, CAText.Get("TOPMENU_MSG_END_DISPATCH"), MENU_ID.fleet);
      }
      if (CAPlay.user.GetActingCountComplete(hv.Id, ACT_TYPE.HUNTING) > 0)
      {
        AddMsgWithMenuRequest(CAUISimNotify.MsgType.NOTIFY_END_HUNT, CAText.Get("TOPMENU_MSG_END_HUNT"), MENU_ID.fleet);
      }

      #region WARNING

      // Weight warning only below the limit and at 80% or more, e.g. 850 of 1000 warns while 1000
      // raises the alert above instead.
      AddMsgWarning(hv.weight, hv.limit_weight, 0.8, CAUISimNotify.MsgType.WARNING_WEIGHT, CAText.Get("TOPMENU_MSG_WEIGHT_WARNING"), true, (GEvent evt) =>
      {
        PopBasic pop = PopBasic.Alert(CAText.Get("MSG_ALERT"), CAText.Get("TOPMENU_HELP_WEIGHT_WARNING", hv.weight, hv.limit_weight)).SetTitleAlertAni();
        pop.SetChrImage(CAPlay.view_haven.HOI_ImgPath);
      });

      // Warns from six items below the limit, e.g. limit 50 warns from 45 items; there is no upper
      // bound, so at the limit both this warning and the storage alert are added.
      if (i_total_item > (hv.limit_item - 6))
      {
        AddMsg(CAUISimNotify.MsgType.WARNING_STORAGE_MAX, CAText.Get("TOPMENU_MSG_WARNING_STORAGE_MAX"), (GEvent evt) =>
        {
          DisplayConfirmPopWithNewBuild(CAText.Get("MSG_WARNING"), CAText.Get("TOPMENU_HELP_WARNING_STORAGE_MAX", hv.items.Count, hv.limit_item), BUILD_TGROUP.STORAGE);
        });
      }

      // Warns only while both sums are below their limits and either ratio with a positive limit
      // is at least 0.8.
      if (hv.rsc.sum < hv.limit_rsc && hv.rsc_Raw.sum < hv.limit_rscRaw)
      {
        if( ( hv.limit_rsc > 0 && (((double)hv.rsc.sum)/((double)hv.limit_rsc)) >= 0.8) || ( hv.limit_rscRaw > 0 && (((double)hv.rsc_Raw.sum)/((double)hv.limit_rscRaw)) >= 0.8) )
        {
          AddMsg(CAUISimNotify.MsgType.WARNING_RSC_MAX, CAText.Get("TOPMENU_MSG_WARNING_RSC_MAX"), (GEvent evt) =>
          {
            string s = CAText.Get("TOPMENU_HELP_WARNING_RSC_MAX", CAUIUtil.SetBBCodeForWarning(hv.rsc_Raw.sum, hv.limit_rscRaw, 0.8), hv.limit_rscRaw, CAUIUtil.SetBBCodeForWarning(hv.rsc.sum, hv.limit_rsc, 0.8), hv.limit_rsc);
            DisplayConfirmPopWithNewBuild(CAText.Get("MSG_WARNING"), s, BUILD_TGROUP.STORAGE);
          });
        }
      }

      AddMsgWarning(i_total_cocoon, hv.limit_cocoon, 0.8, CAUISimNotify.MsgType.WARNING_COCOON_MAX, CAText.Get("TOPMENU_MSG_WARNING_COCOON_MAX"), true, (GEvent evt) =>
      {
        DisplayConfirmPopWithNewBuild(CAText.Get("MSG_WARNING"), CAText.Get("TOPMENU_HELP_WARNING_COCOON_MAX", hv.cocoons.Count, hv.limit_cocoon), BUILD_TGROUP.HOSPITAL);
      });

      // Agent warning needs a count strictly below the limit and above max(limit - 3, 8): limit 20
      // warns at 18 or 19, limit 10 only at 9, and a limit of 8 or less never warns.
      if ( i_total_agent < hv.limit_agent && i_total_agent > Math.Max(hv.limit_agent-3, 8))
      {
        AddMsg(CAUISimNotify.MsgType.WARNING_AGENT_MAX, CAText.Get("TOPMENU_MSG_WARNING_AGENT_MAX"), (GEvent evt) =>
        {
          DisplayConfirmPopWithNewBuild(CAText.Get("MSG_WARNING"), CAText.Get("TOPMENU_HELP_WARNING_AGENT_MAX", hv.agents.Count, hv.limit_agent), BUILD_TGROUP.HOUSE);
        });
      }

      AddMsgWarning(hv.Nyang, hv.limit_nyang, 0.8, CAUISimNotify.MsgType.WARNING_NYANG_MAX, CAText.Get("TOPMENU_MSG_WARNING_NYANG_MAX"), true, (GEvent evt) =>
      {
        DisplayConfirmPopWithNewBuild(CAText.Get("MSG_WARNING"), CAText.Get("TOPMENU_HELP_WARNING_NYANG_MAX", hv.Nyang, hv.limit_nyang), BUILD_TGROUP.BANK);
      });

      AddMsgWarning(hv.Food, hv.limit_food, 0.8, CAUISimNotify.MsgType.WARNING_FOOD_MAX, CAText.Get("TOPMENU_MSG_WARNING_FOOD_MAX"), true, (GEvent evt) =>
      {
        DisplayConfirmPopWithNewBuild(CAText.Get("MSG_WARNING"), CAText.Get("TOPMENU_HELP_WARNING_FOOD_MAX", hv.Food, hv.limit_food), BUILD_TGROUP.STORAGE);
      });

      // The popup lists an icon for each currently buildable building; yes opens the new-build
      // dialog with no group filter.
      if (hv.GetHasCreateBuildNewExcutable())
      {
        AddMsg(CAUISimNotify.MsgType.NOTIFY_NEW_BUILD_BUILDABE, CAText.Get("TOPMENU_MSG_NEW_BUILD_BUILDABE"), (GEvent evt_msg) =>
        {
          CAPopFactory bg = new CAPopFactory(CAText.Get("TOPMENU_MSG_NEW_BUILD_BUILDABE"), CAText.Get("TOPMENU_HELP_NEW_BUILD_BUILDABE"), 34, null);
          List<CACFG_Create_Building> li_build = CAPlay.view_haven.GetListCreateBuildNewExcutable();
          if (li_build != null)
          {
            for (int i = 0, imax = li_build.Count; i < imax; i++)
            {
              bg.AddIcon(li_build[i].Tid);
            }
          }
          PopBasic pop = bg.EndWithConfirm(CAText.Get("GOTO_BUILD"), CAText.Get("TEXT_CLOSE"));
          eventManager.AddEventListener(pop, EVENT_DISPOSE, OnDisposeTarget);
          eventManager.AddEventListener(pop, "OnYes", (GEvent ev_yes) =>
          {
            PopCreate.DisplayNewBuild(CAPlay.view_haven_Id, BUILD_TGROUP.NONE);
          });
          pop.SetChrImageHOI();
        });
      }

      // Shows up to 40 upgradeable agents; each icon keeps only the agent Id and looks the agent
      // up again when clicked, so an agent gone by then shows nothing.
      if (hv.GetHasCreateAgentNewExcutable())
      {
        AddMsg(CAUISimNotify.MsgType.NOTIFY_AGENT_UPGRADEABLE, CAText.Get("TOPMENU_MSG_AGENT_UPGRADEABLE"), (GEvent evt_msg) =>
        {
          CAPopFactory bg = new CAPopFactory(CAText.Get("TOPMENU_MSG_AGENT_UPGRADEABLE"), CAText.Get("TOPMENU_HELP_AGENT_UPGRADEABLE"), 34, null);
          List<CAUO_Agent> li_agent = CAPlay.view_haven.GetAgentsUpgradeable();
          if (li_agent != null)
          {
            for (int i = 0, imax = li_agent.Count; i < imax; i++)
            {
              if (i >= 40) { break; }
              CAUO_Agent agent = li_agent[i];
              CAItemSlot slot = bg.AddIcon();
              slot.SetByUserObject(agent).OnViewArea();
              slot.isUseContext = false;
              long l_Id_Agent = agent.Id;
              slot.addEventListener(EVENT_CLICK, (GEvent ev) =>
              {
                CAUO_Agent p_agent = CAPlay.GetAgent(l_Id_Agent);
                if (p_agent != null)
                {
                  CAUIUtil.ShowAgentDetail(p_agent);
                }
              });
            }
          }
          bg.EndWithAlert().SetChrImageHOI();
        });
      }

      #endregion

      // Lays out whatever was added, top to bottom in add order.
      RefreshMsgPos();
    }

    /// <summary>
    /// Warns when agents needing care reach the medical slots plus a margin of 4, raised to 6 at 12
    /// agents and 8 at 20, e.g. 15 agents and 3 slots warn at 9 needing care.
    /// </summary>
    void AddMsgWarningHopitalCount()
    {
      CAHaven hv = CAPlay.view_haven;
      if (hv == null) { return; }

      int i_all_agent = hv.GetAgentCount();
      int i_need_medical = hv.GetAgentCountNeedMedical();
      int i_medical = hv.AgentMedicalSlotCount;

      int i_rel = 4;

      if (i_all_agent >= 12) { i_rel = 6; }
      if (i_all_agent >= 20) { i_rel = 8; }

      if (i_need_medical >= i_medical+i_rel)
      {
        AddMsg(CAUISimNotify.MsgType.WARNING_MEDICAL, CAText.Get("TOPMENU_MSG_WARNING_MEDICAL"), (GEvent evt) =>
        {
          DisplayConfirmPopWithNewBuild(CAText.Get("MSG_WARNING"), CAText.Get("TOPMENU_HELP_WARNING_MEDICAL", hv.GetAgentCountNeedMedical(), hv.AgentMedicalSlotCount), BUILD_TGROUP.HOSPITAL);
        });
      }
    }

    /// <summary>
    /// Guards on a null message, no message anchor, or a full list; on click, types with special
    /// handling get their own popup, others a plain alert, and the message is removed from the
    /// haven and from the display.
    /// </summary>
    void AddMsg(CASD_HavenMsgClient haven_msg)
    {
      if (haven_msg == null) { return; }
      if (go_msg_place == null) { return; }
      if (_list_top_msg.Count >= MAX_TOP_MSG){ return; }

      CAUISimNotify msg = CAUISimNotify.New(haven_msg.msgType, haven_msg.Title, go_msg_place.transform, "top_msg_" + _list_top_msg.Count);
      msg.haven_msg_client = haven_msg;
      eventManager.AddEventListener(msg, EVENT_CLICK, (GEvent evt) =>
      {
        if (msg.haven_msg_client != null)
        {
          PopBasic pop = OnClickHavenMsgClient(msg.haven_msg_client);
          if (pop == null)
          {
            PopBasic.Alert(msg.haven_msg_client.Title, msg.haven_msg_client.Text).SetChrImageHOI();
          }
          CAHaven hv = CAPlay.view_haven;
          if (hv != null && hv.msgs_client != null)
          {
            hv.msgs_client.Remove(msg.haven_msg_client);
          }
        }
        RemoveMsg(msg);
      });

      OnAddMsg(msg);
    }

    /// <summary>
    /// Only a shield-off message gets a confirm popup that can open orbit; every other type returns
    /// null so the caller shows a plain alert.
    /// </summary>
    PopBasic OnClickHavenMsgClient(CASD_HavenMsgClient msg_c)
    {
      switch (msg_c.msgType)
      {
        case CAUISimNotify.MsgType.WARNING_SHIELD_STATUS_OFF:
          {
            PopBasic pop = PopBasic.Confirm(msg_c.Title, msg_c.Text, CAText.Get("MENU_ORBIT"));
            pop.SetChrImageHOI();
            pop.addEventListener("OnYes", (GEvent evt_yes) =>
             {
               OnRequestMenu(new MenuRequest(MENU_ID.orbit));
             });
            return pop;
          }
      }
      return null;
    }

    /// <summary>
    /// The popup title follows the message type; types other than ALERT, WARNING and NOTIFY get an
    /// empty title. Clicking removes the message from the haven's server list and from the display.
    /// </summary>
    void AddMsg(CASD_HavenMsgServer haven_msg)
    {
      if (haven_msg == null) { return; }
      if (go_msg_place == null) { return; }
      if (_list_top_msg.Count >= MAX_TOP_MSG) { return; }

      CAUISimNotify msg = CAUISimNotify.New(haven_msg.msgType, haven_msg.Name, go_msg_place.transform, "top_msg_" + _list_top_msg.Count);
      msg.haven_msg = haven_msg;
      eventManager.AddEventListener(msg, EVENT_CLICK, (GEvent evt) =>
      {
        if (msg.haven_msg != null)
        {
          string s = string.Empty;
          switch (msg.haven_msg.msgType)
          {
            case CAUISimNotify.MsgType.ALERT:
              {
                s = CAText.Get("MSG_ALERT");
                break;
              }
            case CAUISimNotify.MsgType.WARNING:
              {
                s = CAText.Get("MSG_NWARNING");
                break;
              }
            case CAUISimNotify.MsgType.NOTIFY:
              {
                s = CAText.Get("MSG_NOTIFY");
                break;
              }
          }
          PopBasic pop = PopBasic.Alert(s, msg.haven_msg.Desc);
          pop.SetChrImage(CAPlay.view_haven.HOI_ImgPath);
          eventManager.AddEventListener(pop, EVENT_DISPOSE, OnDisposeTarget);
          CAHaven hv = CAPlay.view_haven;
          if (hv != null && hv.msgs_server != null)
          {
            hv.msgs_server.Remove(msg.haven_msg);
          }
        }
        RemoveMsg(msg);
      });

      OnAddMsg(msg);
    }

    /// <summary>
    /// Generic entry used by the alert and warning checks; the caller's listener decides what a
    /// click does, and the message is not removed on click.
    /// </summary>
    void AddMsg(CAUISimNotify.MsgType t, string s, GEvent.EventFunction listener)
    {
      if (go_msg_place == null) { return; }
      if (_list_top_msg.Count >= MAX_TOP_MSG) { return; }

      CAUISimNotify msg = CAUISimNotify.New(t, s, go_msg_place.transform, "top_msg_" + _list_top_msg.Count);
      eventManager.AddEventListener(msg, EVENT_CLICK, listener);

      OnAddMsg(msg);
    }

    /// <summary>
    /// The starting position is only temporary; RefreshMsgPos later places every message in the
    /// column.
    /// </summary>
    void OnAddMsg(CAUISimNotify msg)
    {
      msg.SetXY(-613, 254);

      _list_top_msg.Add(msg);
    }

    /// <summary>
    /// Removes from the list before disposing, then re-lays the rest so the gap closes.
    /// </summary>
    void RemoveMsg(CAUISimNotify msg)
    {
      if (msg == null) { return; }
      if (_list_top_msg != null)
      {
        _list_top_msg.Remove(msg);
      }
      msg.Dispose();
      RefreshMsgPos();
    }

    /// <summary>
    /// Captures the menu id and option, so the menu opens with the same mode each time the message
    /// is clicked.
    /// </summary>
    void AddMsgWithMenuRequest(CAUISimNotify.MsgType t, string s, MENU_ID menu_id, object option=null)
    {
      AddMsg(t, s, (GEvent evt) =>
      {
        OnRequestMenu(new MenuRequest(menu_id, option));
      });
    }

    /// <summary>
    /// With bAfterWarning the warning needs the value below the limit, otherwise only the ratio
    /// counts; a limit of 0 or less never warns, e.g. 8 of 10 at rate 0.8 warns in both modes, 10
    /// of 10 only without bAfterWarning.
    /// </summary>
    void AddMsgWarning(long i_v, long i_limit, double d_rate_warning, CAUISimNotify.MsgType msg_type, string msg_text, bool bAfterWarning, GEvent.EventFunction listener)
    {
      if (bAfterWarning)
      {
        if (i_limit > 0 && i_v < i_limit && (((double)i_v) / ((double)i_limit)) >= d_rate_warning)
        {
          AddMsg(msg_type, msg_text, listener);
        }
      }
      else
      {
        if (i_limit > 0 && (((double)i_v) / ((double)i_limit)) >= d_rate_warning)
        {
          AddMsg(msg_type, msg_text, listener);
        }
      }
    }

    /// <summary>
    /// Stacks messages downward 46 units apart by list index, e.g. the fourth message sits at Y
    /// -138.
    /// </summary>
    void RefreshMsgPos()
    {
      if (_list_top_msg == null || _list_top_msg.Count <= 0) { return; }
      for (int i = 0; i < _list_top_msg.Count; i++)
      {
        _list_top_msg[i].SetXY(0, -46 * i);
      }
    }
  }
}
