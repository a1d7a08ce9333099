/*
 * Raises one agent's four base stats (DPS, DEF, HP, TECH) one point at a time, each on its own
 * row. Init builds the rows once from a template and then refreshes each row with its stat, its
 * value and its material requirement. Clicking an enabled row sends an add-stat request for 1
 * point. On success every row is refreshed, and if the response names this agent with a positive
 * added count, a toast is shown and OnStatUp is dispatched to listeners.
 */
using UnityEngine;

using Newtonsoft.Json.Linq;

using Zenbenia;
using Zenbenia.Json;
using Zenbenia.Unity;
using Zenbenia.Util;
using static CaGameLib.CONSTANT;
using CA.CATable;
using CA.ServerData;

namespace CA.UI
{
	public class PopAgentStatUP : GMonoBehaviour
	{
		public const string PREFAB = "Scenes/Sim/Pop/PopAgentStatUP";

    public const string EVENT_STAT_UP = "OnStatUp";  // 능력치 강화 결과

    const int MAX_AGENT_BASE_STAT = 4;        // 기본 능력치 최대치

    public CAButton btn_close;

    public GameObject go_stat_org;   // 성장 줄 Prefab

    public GameObject[] go_stats_locator = new GameObject[MAX_AGENT_BASE_STAT];   // 성장 업 줄의 목록

    public CAUO_Agent agent
     {
      get;
      private set;
     }

    bool _hasInitUI;

		/// <summary>
		/// InitUI is guarded, so calling Init again for another agent reuses the existing rows.
		/// </summary>
		public void Init(CAUO_Agent ag)
     {
      InitUI();

      agent = ag;
      Refresh();
     }

    void Refresh()
     {
      if(agent == null) return;

      if(_lines == null) return;

      // Row index fixes the stat: 0 DPS, 1 DEF, 2 HP, 3 TECH, the same order GetBaseStatAt uses in
      // the row's Refresh.
      for(int i = 0; i < MAX_AGENT_BASE_STAT; ++i)
       {
        PopAgentStatUPLine line = _lines[i];
        // A row left null (its locator was missing) ends the loop, so the rows after it are not
        // refreshed.
        if(line == null) return;

        ACTOR_STAT aStat = ACTOR_STAT.DPS;
        switch(i)
         {
          case 0: aStat = ACTOR_STAT.DPS; break;
          case 1: aStat = ACTOR_STAT.DEF; break;
          case 2: aStat = ACTOR_STAT.HP; break;
          case 3: aStat = ACTOR_STAT.TECH; break;
         }

        line.Refresh(agent, aStat);
       }
     }

    void OnClickLine(GEvent evt)
     {
      PopAgentStatUPLine line = evt.GetTarget<PopAgentStatUPLine>();
      if(line == null) return;

      if(agent == null) return;

      ACTOR_STAT aStat = line.stat;

      // Always asks for a single point.
      CAPlay.net.Req_Agent_AddStat(agent.Id, aStat, 1)
               .Add((CAWebResult wrlt) =>
                {
                 // A true result from CheckError means the request failed, so nothing is refreshed
                 // or announced.
                 if(wrlt.CheckError(false, false)) return;

                 Refresh();

                 // The record under the stat-upgrade packet code gives the agent id and how many
                 // points were added.
                 JObject recO = GJSConvert.FirstObjectInTree(wrlt.result, GString.EnumToString(PACKET_CODE.AGENT_STAT_UPGRADE));
                 if(recO != null)
                  {
                   long   l_Id_agent   = GJSConvert.ToInt64(recO, "AgentId");
                   int    i_CountAdded = GJSConvert.ToInt32(recO, "AddedCount");

                   if(l_Id_agent == agent.Id && i_CountAdded > 0)
                    {
                     CAToast.New(CAText.Get("MSG_AGENT_STAT_UP_RESULT", CAG.GetAgentBaseStatName(aStat), i_CountAdded));
                     dispatchEvent(EVENT_STAT_UP);
                    }
                  }
                });
     }


    #region UI

    PopAgentStatUPLine[] _lines = new PopAgentStatUPLine[MAX_AGENT_BASE_STAT];

    /// <summary>
    /// Creates one row per locator from go_stat_org, parents it at the locator's origin and listens
    /// for its click; the template is then hidden so only the copies show.
    /// </summary>
    void InitUI()
     {
      if(_hasInitUI) return;

      _hasInitUI = true;

      eventManager.AddEventListener(btn_close, EVENT_CLICK, (GEvent evt) => 
         {
          Dispose();
         }
        );

      for(int i = 0; i < MAX_AGENT_BASE_STAT; ++i)
       {
        GameObject obj = GameObject.Instantiate(go_stat_org);
        GameObject loc = go_stats_locator[i];
        if(loc == null) continue;

        GUnity.AddChildTo(obj, loc, true, true);
        GUnity.SetXY(obj, 0, 0);

        PopAgentStatUPLine line = obj.GetComponent<PopAgentStatUPLine>();
        _lines[i] = line;

        eventManager.AddEventListener(line, EVENT_CLICK, OnClickLine);
       }

      GUnity.SetActive(go_stat_org, false);
     }

    #endregion
   }

  /// <summary>
  /// One stat row: it shows the stat's name, help text and value, and a material slot for the cost;
  /// it forwards a click only when the haven has that material.
  /// </summary>
  public class PopAgentStatUPLine : GMonoBehaviour
   {
    public UILabel     lb_name;
    public UILabel     lb_value;
    public UILabel     lb_help;
    public UITexture   tx_icon;
    public CAButton    btn_select;
    public UILabel     lb_disable;

    public ACTOR_STAT stat
     {
      get;
      private set;
     }

    CAItemSlot _item;
    bool _isEnable;

    /// <summary>
    /// Also disposes the material slot this row created.
    /// </summary>
    public override void Dispose(EventManager evtm = null)
     {
      base.Dispose(evtm);

      if(_item != null) _item.Dispose();
      _item = null;
     }

    public override void Awake()
     {
      base.Awake();

      if(tx_icon != null) tx_icon.mainTexture = null;

      // A disabled row shows a not-enough toast instead of forwarding the click.
      eventManager.AddEventListener(btn_select, EVENT_CLICK, (GEvent ev) =>
       {
        if(_isEnable)
         {
          dispatchEvent(EVENT_CLICK);
         }
        else
         {
          CAToast.New(CAText.Get("MSG_AGENT_STAT_UP_NOT_ENOUGHT"));
         }
       });
     }

    public void Refresh(CAUO_Agent ag, ACTOR_STAT acts)
     {
      stat = acts;
      if(ag == null) return;

      lb_name.SetText(CAG.GetAgentBaseStatName(acts));
      lb_help.SetText(CAG.GetAgentBaseStatHelp(acts));

      switch(acts)
      {
        case ACTOR_STAT.DPS : lb_value.SetText(ag.GetBaseStatAt(0)); break;
        case ACTOR_STAT.DEF      : lb_value.SetText(ag.GetBaseStatAt(1)); break;
        case ACTOR_STAT.HP    : lb_value.SetText(ag.GetBaseStatAt(2)); break;
        case ACTOR_STAT.TECH     : lb_value.SetText(ag.GetBaseStatAt(3)); break;
      }

      // A null requirement hides the select button and shows lb_disable; any requirement shows the
      // button.
      CAUO_Agent.AddStatRequire require = ag.GetStatUpRequire(acts);
      bool bCanUpStat = require == null;

      GUnity.SetActive(btn_select, !bCanUpStat);
      GUnity.SetActive(lb_disable, bCanUpStat);

      // The row starts enabled; only a failed material check below can disable it.
      _isEnable = true;

      // The slot from the previous refresh is disposed, so at most one slot exists under the icon.
      if(_item != null) _item.Dispose();
      _item = null;
      if(require != null && tx_icon != null)
       {
        CAItemSlot item = CAItemSlot.New(tx_icon.transform);
        item.SetScales(0.5970149f);

        item.SetByTidCount(require.material);

        // The row stays enabled only when CheckUserStatus passes for the agent's haven.
        _isEnable = item.CheckUserStatus(ag.Id_Haven);

        item.OnViewArea();

        _item = item;
      }

      if(btn_select != null)
       {
        // Button tweens are turned off here, so the alpha set next (1.0 enabled, 0.5 disabled)
        // stays in place.
        btn_select.DisableButtonTween();
        btn_select.alpha = _isEnable ? 1.0f : 0.5f;
       }
     }
   }
 }
