/*
 * Shows the result of a war scout as a popup, either a failure panel with an optional injured
 * label or a success panel listing property items, guard buildings, and agents and ships split
 * into present and away tabs. One of the Init overloads fills it, and both success paths go
 * through SetToSuccess. Start wires the close, tab and haven-view buttons. The success flag and
 * scout_result set during Init are read later by the haven-view click handler.
 */
using UnityEngine;
using Zenbenia;
using Zenbenia.Json;
using Zenbenia.Unity;
using UnityEngine.SceneManagement;
using Newtonsoft.Json.Linq;

using CaGameLib;
using CA.ServerData;

namespace CA.UI.World
{
	public class PopScoutResult : GMonoBehaviour
	{
		public const string PREFAB = "Scenes/World/ui/PopScoutResult";

		public JObject data { get; private set; }

		public CASD_WarScoutResult scout_result { get; private set; }

		public bool isScoutSuccess { get; private set; }

		[SerializeField] public CAButton btn_close;

		[SerializeField] public CAButton btn_close_failed;
		[SerializeField] public GameObject go_failed; 
		[SerializeField] public UILabel lb_failed_injured; 

		[SerializeField] public GameObject go_success;

		// [用品]
		[SerializeField] public GScrollView listview_property;
		[SerializeField] public UILabel lb_no_list_property;

		// [守軍兵營]
		[SerializeField] public GScrollView listview_guard_build;
		[SerializeField] public UILabel lb_no_list_guard_build;

		[SerializeField] public CAButton tab_agent_on;
		[SerializeField] public CAButton tab_agent_off;
		[SerializeField] public GameObject go_agent_on;
		[SerializeField] public GScrollView listview_agent_on;
		[SerializeField] public UILabel lb_no_list_agent_on;
		[SerializeField] public UILabel lb_count_on;

		[SerializeField] public GameObject go_agent_off;
		[SerializeField] public GScrollView listview_agent_off;
		[SerializeField] public UILabel lb_no_list_agent_off;
		[SerializeField] public UILabel lb_count_off;

		[SerializeField] public CAButton btn_view_haven;
		
		/// <summary>
		/// Gathers this popup's item slots back through CAItemSlot before base disposal, so it runs
		/// whichever close button triggered it.
		/// </summary>
		public override void Dispose (EventManager evtm = null)
		{
			CAItemSlot.GatherToPool(this);
			base.Dispose(evtm);
		}

		/// <summary>
		/// Both result panels and every empty-list label start hidden. Init later turns on one
		/// panel, and SetToSuccess shows each empty label only when its list ends with zero lines.
		/// </summary>
		public override void Awake ()
		{
			base.Awake();
			go_failed.ActiveOff();	
			go_success.ActiveOff();	
			lb_no_list_property.ActiveOff();
			lb_no_list_guard_build.ActiveOff();
			lb_no_list_agent_on.ActiveOff();
			lb_no_list_agent_off.ActiveOff();
		}

		public override void Start ()
		{
			base.Start();
			eventManager.AddEventListener(btn_close, CAButton.EVENT_CLICK, (GEvent evt) =>
			{
				Dispose();
			});

			eventManager.AddEventListener(btn_close_failed, CAButton.EVENT_CLICK, (GEvent evt) =>
			{
				Dispose();
			});

			eventManager.AddEventListener(tab_agent_on, CAButton.EVENT_CLICK, (GEvent evt) =>
			{
				ToggleAgentTab(true);
			});
			eventManager.AddEventListener(tab_agent_off, CAButton.EVENT_CLICK, (GEvent evt) =>
			{
				ToggleAgentTab(false);
			});

			eventManager.AddEventListener(btn_view_haven, CAButton.EVENT_CLICK, OnClickViewHaven);
		}

		/// <summary>
		/// True shows the present-agent panel and checks its tab, false the away panel. Only the
		/// tab buttons are null-checked, so both panels must be assigned.
		/// </summary>
		void ToggleAgentTab(bool v)
		{
			go_agent_on.SetActive(v);
			go_agent_off.SetActive(!v);

			if (tab_agent_on != null)
			{
				tab_agent_on.isChecked = v;
			}
			if (tab_agent_off != null)
			{
				tab_agent_off.isChecked = !v;
			}
		}

		/// <summary>
		/// Takes success for granted without reading any flag from the result.
		/// </summary>
		public void Init (CASD_WarScoutResult rlt)
		{
			isScoutSuccess = true;
			SetToSuccess(rlt);
		}

		public void Init (JObject root_org)
		{
			// On failure only the failed panel is shown and scout_result stays unset, so the
			// haven-view button later does nothing.
			isScoutSuccess = GJSConvert.To<bool>(root_org, "Success");
			if (!isScoutSuccess)
			{
				var injured = GJSConvert.To<bool>(root_org, "IsInjured");
				lb_failed_injured.SetActive(injured);
				go_failed.ActiveOn();
				return;
			}

			var rlt = new CASD_WarScoutResult(root_org);
			SetToSuccess(rlt);
		}

		public void SetToSuccess (CASD_WarScoutResult rlt)
		{
			go_success.ActiveOn();

			// With a null result the success panel is visible but its lists stay empty, and the
			// empty labels stay hidden from Awake.
			if (rlt == null)
			{
				return;
			}
					
			this.scout_result = rlt;

			var attach = rlt.property;
			var lst = CAItemSlot.GetFromAttach(attach);
			for (int i = 0, n = lst.Count; i < n; ++i)
			{
				var line = lst[i];
				listview_property.AddLine(line, false);

				// Property slots are drawn at half scale; agent and ship slots below use 0.65.
				line.SetScales(0.5f);
			}
			listview_property.ResetPosition(true, 4f);
			lb_no_list_property.SetActive(listview_property.CountLine <= 0);

			if (rlt.list_build != null)
			{
				for (int i = 0, n = rlt.list_build.Count; i < n; ++i)
				{
					var line = GMonoBehaviour.New<PopScoutResultBuildLine>(PopScoutResultBuildLine.PREFAB);
					line.Init(rlt.list_build[i]);
					listview_guard_build.AddLine(line, false);
				}
			}
			listview_guard_build.ResetPosition(true, 4f);
			lb_no_list_guard_build.SetActive(listview_guard_build.CountLine <= 0);

			// Agents and ships are counted apart so each tab label shows both. For example, 3
			// present agents and 1 present ship fill TEXT_WAR_SCOUT_COUNT with 3 and 1 for the
			// present tab.
			int countAgentOn = 0;
			int countAgentOff = 0;
			int countShipOn = 0;
			int countShipOff = 0;
			if (rlt.list_agent != null)
			{
				for (int i = 0, n = rlt.list_agent.Count; i < n; ++i)
				{
					var line = CAItemSlot.New();
					var agent = rlt.list_agent[i];
					line.SetByConfig(agent.agent);
					if (line.lb_count)
					{
						// Shrinks the count font to 80 percent, truncated by the int cast, so 25
						// becomes 20 and 19 becomes 15.
						line.lb_count.fontSize = (int)(line.lb_count.fontSize * 0.8f);
					}
					line.SetCountText("Lv." + agent.Lv);

					// Agents marked IsInActAway go to the away tab and count there; all others go
					// to the present tab.
					if (agent.IsInActAway)
					{
						listview_agent_off.AddLine(line, false);
						countAgentOff++;
					}
					else
					{
						listview_agent_on.AddLine(line, false);
						countAgentOn++;
					}
					line.SetScales(0.65f);
					// Only agent slots carry this context handler and its Agent value; ship slots
					// get none.
					line.SetContextCustom(OnContextScoutAgent, agent);
				}
			}
			if (rlt.list_ship != null)
			{
				for (int i = 0, n = rlt.list_ship.Count; i < n; ++i)
				{
					var line = CAItemSlot.New();
					var ship = rlt.list_ship[i];
					line.SetByConfig(ship.ship);
					if (ship.IsInActAway)
					{
						listview_agent_off.AddLine(line, false);
						countShipOff++;
					}
					else
					{
						listview_agent_on.AddLine(line, false);
						countShipOn++;
					}
					line.SetScales(0.65f);
				}
			}
			lb_count_on.SetText(CAText.Get("TEXT_WAR_SCOUT_COUNT", countAgentOn, countShipOn));
			lb_count_off.SetText(CAText.Get("TEXT_WAR_SCOUT_COUNT", countAgentOff, countShipOff));

			listview_agent_on.ResetPosition(true, 4f);
			lb_no_list_agent_on.SetActive(listview_agent_on.CountLine <= 0);

			listview_agent_off.ResetPosition(true, 4f);
			lb_no_list_agent_off.SetActive(listview_agent_off.CountLine <= 0);

			ToggleAgentTab(true);
		}

		/// <summary>
		/// Reads the clicked slot as the event target and the Agent attached in SetContextCustom as
		/// the value. Either one missing means no context is opened; otherwise it adds one slot for
		/// each listed item.
		/// </summary>
		void OnContextScoutAgent(GEvent evt)
		{
			var line = evt.GetTarget<CAItemSlot>();
			if (line == null)
			{
				return;
			}
			var item = evt.GetValue<CASD_WarScoutResult.Agent>();
			if (item == null || item.agent == null)
			{
				return;
			}
			var context = CAContext.New(line);
			context.SetThumb(CAPath.GetPathFullThumb(item.agent.Tid));
			context.HideTier();
			context.SetName(item.agent.SubName);
			if (item.items != null)
			{
				for (int i = 0, n = item.items.Count; i < n; ++i)
				{
					var line_item = CAItemSlot.New();
					line_item.SetByUserObject(item.items[i]);
					context.AddItemSlot(line_item);
				}
			}
		}
		
		void OnClickViewHaven(GEvent evt)
		{
			if (!isScoutSuccess)
			{
				return;
			}
			if (scout_result == null || scout_result.view == null)
			{
				return;
			}

			// The haven view is parented to CAPlay.trans. This popup hides itself while the view
			// is open and turns itself back on when the view fires EVENT_DISPOSE.
			var line = GMonoBehaviour.New<CAHavenView>("UICommon/Component/CAHavenView", CAPlay.trans);
			line.InitAs(scout_result.view);

			line.SetY(-4096f);
			eventManager.AddEventListener(line, EVENT_DISPOSE, (GEvent ev_dispose) => {
				this.ActiveOn();
			});
			this.ActiveOff();
		}

	}
}
