/*
 * Shows the hunt or dispatch activities of one haven as selectable rows, filtered by a tier
 * selector, and takes the player from choosing an activity to choosing a ship and sending the
 * start request. Awake subscribes to every web response and builds the tier selector. Init stores
 * the haven and mode and requests the list for the selected tier. OnRecvWebData parses the
 * matching reply into _list_data, and RefreshList rebuilds the rows from it. Selecting a row opens
 * a ViewShipActDetail beside this window; a row's command button hides both and opens a
 * SelectorShip, whose ship choice passes crew checks in OnShipCommand before StartAct sends the
 * request. The mode field picks the request, reply key, button text and ship-list mode throughout.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using Zenbenia.Unity;
using Zenbenia.Util;
using Zenbenia.Json;

using CaGameLib;

using CA.ServerData;

namespace CA.UI
{
	//---------------------------------------------------------------------
	//---------------------------------------------------------------------
	public class SelectorShipAct : CAUIWindow
	{
		private const string PREFAB = "Scenes/Sim/Selector/SelectorShipAct";

		// 선박 활동 선택
		public const string EVENT_ACTING_SELECT = "OnActingSelect";

		// 선박 활동 시작
		public const string EVENT_ACTING_COMMAND = "OnActingStart";

		public Zenbenia.Unity.GScrollView	list_view;

		public UILabel					lb_no_list;

		public enum MODE
		{
			hunt,
			dispatch,
		}

		List<CAServerData_ShipAct>		_list_data = new List<CAServerData_ShipAct>();

		List<SelectorShipActLine>		_lines = new List<SelectorShipActLine>();

		MODE							mode;

		CASelectorTier					_selector_tier = null;

		/// <summary>
		/// Only instantiates the prefab: Init and StartAppear are not called, so mode keeps its
		/// default (hunt) and no list is requested until Init runs.
		/// </summary>
		public static SelectorShipAct New(UnityEngine.Transform parent = null, bool bAutoInit=true)
		{
			return GMonoBehaviour.New<SelectorShipAct>(PREFAB, parent);
		}

		/// <summary>
		/// Falls back to CAPlay.trans as parent; bAutoInit is passed to Init as bRefreshList, so
		/// false skips the first list request.
		/// </summary>
		public static SelectorShipAct New(long l_Id_Haven, MODE md, UnityEngine.Transform parent = null, bool bAutoInit=true)
		{
			if (parent == null)
			{
				parent = CAPlay.trans;
			}

			var	ud = GMonoBehaviour.New<SelectorShipAct>(PREFAB, parent);

			ud.Init(l_Id_Haven, md, bAutoInit);

			ud.StartAppear();

			return	ud;
		}

		public long Id_Haven { get; set; }

		public override void Awake()
		{
			base.Awake();

			// Stays hidden until RefreshList finds no rows.
			lb_no_list.ActiveOff();

			_pos_left_appear = -314f;
			_pos_left_disappear = -1082f;
			_pos_right_appear = 314f;
			_pos_right_disappear = 1082f;

			// Every web response from CAPlay.net arrives here; OnRecvWebData keeps only the two
			// list request codes.
			eventManager.AddEventListener(CAPlay.net, "OnWebResponse", OnRecvWebData);

			// The tier selector starts at the user's tier, and each change re-requests the list
			// through OnChangeTier.
			_selector_tier = GMonoBehaviour.New<CASelectorTier>("UICommon/Component/CASelectorTier",
				transform);
			_selector_tier.transform.localPosition = new UnityEngine.Vector2(
				118f,
				-248f);
			_selector_tier.SetSelectedTier(CAPlay.user.tier);
			eventManager.AddEventListener(_selector_tier, "OnChagenTier",
				OnChangeTier);
		}

		public override void Start()
		{
			base.Start();
			
			// Draws the tier selector one depth above the list view so it stays on top of the
			// rows.
			GNGUI.SetDepthPanel(_selector_tier, GNGUI.GetDepth(list_view) + 1);
		}

		/// <summary>
		/// Mode must be set before OnChangeTier, because Req chooses the request by mode.
		/// </summary>
		public void Init(long l_Id_Haven, MODE md, bool bRefreshList=true)
		{
			Id_Haven = l_Id_Haven;

			mode = md;

			if (bRefreshList)
			{
				OnChangeTier();
			}
			
		}
		
		/// <summary>
		/// Also called directly with a null event from Init.
		/// </summary>
		private void OnChangeTier(GEvent evt=null)
		{
			if (_selector_tier == null)
			{
				return;
			}

			// Tier 정보를 가져오는 요청을 날림
			Req(_selector_tier.tier);
		}

		/// <summary>
		/// The reply comes back asynchronously through OnRecvWebData; no request is sent for any
		/// other mode.
		/// </summary>
		private void Req(int iTier)
		{
			if (mode == MODE.hunt)
			{
				CAPlay.net.Req_Hunt_List(iTier);
			}
			else if (mode == MODE.dispatch)
			{
				CAPlay.net.Req_Dispatch_List(iTier);
			}
		}

		public void OnRecvWebData(GEvent evt)
		{
			CAWebResult	ret = evt.GetValue<CAWebResult>();

			if (ret == null)
			{
				return;
			}

			// On a network error, or when the reply has no JSON array under the packet-code key,
			// the current rows are left as they are.
			switch (ret.request_code)
			{
			case CANet.REQ.HUNT_LIST:
				if (ret.isNetworkError == true)
				{
					return;
				}
				else
				{
					var	code_msg_result = CONSTANT.PACKET_CODE.HUNTING_FULL.EnumToString();
					
					var	j_msg_result = ret.result.FirstTokenInTree(code_msg_result);

					if (j_msg_result == null || j_msg_result.Type != Newtonsoft.Json.Linq.JTokenType.Array)
					{
						return;
					}
					
					OnRecvList(j_msg_result as Newtonsoft.Json.Linq.JArray, CAServerData_ShipAct.TYPE.hunt);
				}
				break;

			case CANet.REQ.DISPATCH_LIST:
				if (ret.isNetworkError == true)
				{
					return;
				}
				else
				{
					var	code_msg_result = CONSTANT.PACKET_CODE.DISPATCH_FULL.EnumToString();
					
					var	j_msg_result = ret.result.FirstTokenInTree(code_msg_result);

					if (j_msg_result == null || j_msg_result.Type != Newtonsoft.Json.Linq.JTokenType.Array)
					{
						return;
					}

					this.OnRecvList(j_msg_result as Newtonsoft.Json.Linq.JArray, CAServerData_ShipAct.TYPE.dispatch);
				}
				break;
			}
		}

		/// <summary>
		/// Rebuilds _list_data from scratch. If any entry fails to parse or has no Tid, the method
		/// returns at once: the entries parsed so far stay in _list_data, but RefreshList and the
		/// tier fallback are skipped.
		/// </summary>
		private void OnRecvList(Newtonsoft.Json.Linq.JArray arr_list, CAServerData_ShipAct.TYPE t)
		{
			_list_data.Clear();

			for (int i = 0; i < arr_list.Count; i++)
			{
				CAServerData_ShipAct	q = CAServerData_ShipAct.Parse(arr_list[i], t);

				if (q == null || string.IsNullOrEmpty(q.Tid) == true)
				{
					return;
				}

				// Entries sharing a Tid keep only the later one: entries with Tid 5, 7, 5 leave
				// the 7 entry and the second 5 entry.
				_list_data.RemoveAll(qt => qt.Tid == q.Tid);

				_list_data.Add(q);
			}

			RefreshList();

			//---------------------------------------------
			// 현재 데이터에 해당 Tier가 존재하지 않으면 그 Tier로 이동한다.
			if (_list_data.Count <= 0 && _selector_tier != null && _selector_tier.tier > 1)
			{
				// An empty reply steps the selector down one tier and requests again. Tier 3 empty
				// goes to 2, then to 1, and stops at tier 1 even if that is empty too.
				_selector_tier.SetSelectedTier(_selector_tier.tier-1);

				Req(_selector_tier.tier);
			}
		}

		/// <summary>
		/// list_view removes its lines using this window's eventManager, which subscribed to them
		/// in AddLine; _lines only drops the references.
		/// </summary>
		private void ClearLines()
		{
			if (_lines == null)
			{
				return;
			}

			if (list_view != null)
			{
				list_view.ClearLines(eventManager);
			}

			_lines.Clear();
		}

		/// <summary>
		/// Row order comes from distinct tiers walked from highest to lowest. Tiers above the
		/// selected one are skipped when the selection is above 0, and within a tier rows run by
		/// RequirePower, highest first. With tier 2 selected and data in tiers 1 to 3, tier 3 is
		/// hidden, then tier 2 rows appear, then tier 1 rows.
		/// </summary>
		private void RefreshList()
		{
			ClearLines();
			
			// 데이터는 이미 Tier 순서대로 들어와 있다고 가정한다
			var		haven = CAPlay.view_haven;

			// Without a view haven the rows stay cleared and lb_no_list is not updated.
			if (haven == null)
			{
				return;
			}

			var	go_line_original = UnityEngine.Resources.Load(
				"Scenes/Sim/Selector/SelectorShipActLine") as GameObject;

			int	tier_sel = _selector_tier != null ? _selector_tier.tier : 0;

			var	ls_tier = new List<int>();

			for (int i = _list_data.Count-1; i >= 0; i--)
			{
				var	q = _list_data[i];

				var	iTier = q.Tier;

				if (ls_tier.IndexOf(iTier) < 0)
				{
					ls_tier.Add(iTier);
				}
			}

			ls_tier.Sort((s1,s2) => s1.CompareTo(s2));

			var	ls_shipact = new List<CAServerData_ShipAct>();

			for (int t = ls_tier.Count-1; t >= 0; t--)
			{
				var	iTier = ls_tier[t];

				if (tier_sel > 0 && iTier > tier_sel)
				{
					continue;
				}

				var	ls_slot = _list_data.FindAll(sa => sa.Tier == iTier);

				// Multiplying the comparison by -1 makes the sort descending.
				ls_slot.Sort((s1, s2) => s1.RequirePower.CompareTo(s2.RequirePower) * -1);

				for (int i = 0, n = ls_slot.Count; i < n; i++)
				{
					ls_shipact.Add(ls_slot[i]);
				}
			}

			foreach (var q in ls_shipact)
			{
				AddLine(go_line_original, q);
			}
			
			list_view.ResetPosition(true, 4f);

			// The empty-list label shows only when no row was added.
			GUnity.SetActive(lb_no_list, list_view.CountLine <= 0);
		}

		/// <summary>
		/// The same line prefab is instantiated for each row; this window listens to every row for
		/// select and command.
		/// </summary>
		private void AddLine(GameObject obj_line_original, CAServerData_ShipAct q)
		{
			var	line = GMonoBehaviour.Instantiate<SelectorShipActLine>(obj_line_original, list_view.transform);

			list_view.AddLine(line, false);
			
			line.SetData(q);

			eventManager.AddEventListener(line, EVENT_ACTING_SELECT, OnActingSelect);

			eventManager.AddEventListener(line, EVENT_ACTING_COMMAND, OnActingCommand);
			
			_lines.Add(line);

			switch (mode)
			{
			case MODE.hunt:
				line.SetCommandButtonText(CAText.Get("HUNT_PREPARE_START"));
				break;

			case MODE.dispatch:
				line.SetCommandButtonText(CAText.Get("DISPATCH_PREPARE_START"));
				break;
			}
		}

		/// <summary>
		/// Set by both select and command; OnShipCommand and StartAct read it.
		/// </summary>
		CAServerData_ShipAct	_selected_acting = null;

		ViewShipActDetail		_view_acting = null;

		/// <summary>
		/// Only the clicked row is marked selected and shows its command button. The detail view is
		/// created once, then refilled and shown again on each selection, and the choice is
		/// re-dispatched to this window's listeners.
		/// </summary>
		private void OnActingSelect(GEvent evt)
		{
			var	obj = evt.GetTarget<SelectorShipActLine>();
			
			var	sa = evt.GetValue<CAServerData_ShipAct>();

			if (obj == null || sa == null)
			{
				return;
			}

			if (_lines == null)
			{
				return;
			}

			foreach (var	line in _lines)
			{
				line.isSelected = (line == obj);

				line.isViewCommandButton = (line == obj);
			}

			_selected_acting = sa;
			
			CreateViewDetail();

			_view_acting.SetData(sa);

			_view_acting.StartAppear();
			
			dispatchEvent(EVENT_ACTING_SELECT, sa);
		}
		
		private void CreateViewDetail()
		{
			if (_view_acting != null)
			{
				return;
			}

			// The detail view is also kept as window_sub, sits under the same parent as this
			// window, and takes the next view position.
			window_sub = _view_acting = GMonoBehaviour.New<ViewShipActDetail>(
				"Scenes/Sim/View/ViewShipActDetail", transform.parent);

			_view_acting.window_view_position = this.GetNextViewPosition();

			GNGUI.BringForward(_view_acting);
		}

		/// <summary>
		/// Opens or reuses the ship selector with the activity's fatigue and required power,
		/// refreshes its list, then hides this window and the detail view; they come back when the
		/// selector starts disposing.
		/// </summary>
		private void OnActingCommand(GEvent evt)
		{
			var	obj = evt.GetTarget<SelectorShipActLine>();
			
			var	sa = evt.GetValue<CAServerData_ShipAct>();

			if (obj == null || sa == null)
			{
				return;
			}

			dispatchEvent(EVENT_ACTING_COMMAND, sa);

			_selected_acting = sa;

			CreateShipSelector();

			_sel_ship.UseFatigue = sa.UseFatigue;

			_sel_ship.RequirePower = sa.RequirePower;

			_sel_ship.StartAppear();

			_sel_ship.RefreshList();

			StartDisappear();

			if (_view_acting != null)
			{
				_view_acting.StartDisappear();
			}
			return;
		}

		/// <summary>
		/// Created on the first command; OnBackbutton clears it once its back handling returns the
		/// selector itself.
		/// </summary>
		SelectorShip	_sel_ship = null;

		// 출항 선박 선택을 위한 SelectorShip을 출력한다
		private void CreateShipSelector()
		{
			if (_sel_ship != null)
			{
				return;
			}

			_sel_ship = SelectorShip.New(Id_Haven, transform.parent);

			switch (mode)
			{
			case MODE.dispatch:
				_sel_ship.mode = ViewListShip.LIST_MODE.act_start_dispatch;
				break;

			case MODE.hunt:
				_sel_ship.mode = ViewListShip.LIST_MODE.act_start_hunt;
				break;
			}

			GNGUI.BringForward(_sel_ship);

			eventManager.AddEventListener(_sel_ship, "OnShipCommand", OnShipCommand);

			// When the selector starts disposing, every listener this window holds on it is
			// removed, and this window and the detail view are shown again.
			eventManager.AddEventListener(_sel_ship, CAUIWindow.EVENT_START_DISPOSE, ev =>
			{
				eventManager.RemoveEventListener(_sel_ship);

				this.StartAppear();

				if (_view_acting != null)
				{
					_view_acting.StartAppear();
				}
			});
		}
		
		/// <summary>
		/// Each warning opens a confirm popup and returns, so the act starts only when Yes is
		/// pressed; passing both checks, or having no haven, starts it at once.
		/// </summary>
		private void OnShipCommand(GEvent evt)
		{
			if (_selected_acting == null)
			{
				return;
			}

			var	ship = evt.GetValue<CAUO_Ship>();

			if (ship == null)
			{
				return;
			}

			var	h = CAPlay.GetHaven(Id_Haven);

			if (h != null)
			{
				//---------------------------------------------------
				// 전속인원을 제외하고 최소 하나의 선원은 선박에 남겨둬야 한다.

				if (h.GetShipCountFree() <= 1)
				{
					// 제대로 된 경고창을 출력해준다.
					var	confirm = PopBasic.Confirm(null, CAText.Get("MSG_WARNING_ACT_NO_SHIP_REMAIN"), null, null, null);

					eventManager.AddEventListener(confirm, CAUIWindow.EVENT_DISPOSE,
						OnDisposeTarget);

					eventManager.AddEventListener(confirm, "OnYes",
						delegate(GEvent evt_continue)
					{
						StartAct(ship);
					});

					return;
				}

				//------------------------------------------------
				// 출항 했을 때 인원이 최소 한명은 남아있는지 검사한다.
				
				var	il_id_crew_in_ship = h.GetAgentIdsInShip(ship.Id);
				
				// Counts agents who would still crew ships at home: those on the chosen ship and
				// those on acting or transporting ships are removed. Example: a1 on the chosen
				// ship, a2 on a hunting ship and a3 with ShipId 0 leave a3, so there is no
				// warning; without a3 the warning opens.
				var	ls_agent	= h.agents.ToList();

				// Walking backwards lets RemoveAt run without shifting entries not yet visited.
				for (int i = ls_agent.Count-1; i >= 0; i--)
				{
					var	ag = ls_agent[i];

					if (Array.IndexOf(il_id_crew_in_ship, ag.Id) >= 0)
					{
						ls_agent.RemoveAt(i);
					}
					else if (ag.ShipId > 0)
					{
						var	sh = h.GetShip(ag.ShipId);

						if (sh != null)
						{
							if (sh.isActing == true || sh.isTransport == true)
							{
								//사냥 선박이나 파견 선박이면 누구를 옮기건 항해는 이상 없다
								ls_agent.RemoveAt(i);
							}
						}
					}
				}

				if (ls_agent.Count <= 0)
				{
					// 제대로 된 경고창을 출력해준다.
					var	confirm = PopBasic.Confirm(null, CAText.Get("MSG_WARNING_ACT_NO_AGENT_REMAIN"), null, null, null);
					
					eventManager.AddEventListener(confirm, CAUIWindow.EVENT_DISPOSE,
						OnDisposeTarget);

					eventManager.AddEventListener(confirm, "OnYes",
						delegate(GEvent evt_continue)
					{
						StartAct(ship);
					});

					return;
				}
				//-----------------------------------------
			}

			// 검사를 통과한 경우 바로 실행
			StartAct(ship);
			return;
		}

		/// <summary>
		/// Dispatch sends its start request at once, while hunt may first ask for confirmation
		/// about capacity. The start request is sent without waiting for a response before the
		/// sub-window removal at the end.
		/// </summary>
		private void StartAct(CAUO_Ship ship)
		{
			if (ship == null)
			{
				return;
			}

			var	h = CAPlay.GetHaven(Id_Haven);

			// Captured now so the toast in the reply callback shows these names.
			var	act_name = _selected_acting.Name;

			var	ship_name = ship.NameShip;

			switch (mode)
			{
			case MODE.dispatch:
				CAPlay.net.Req_Dispatch_Start(_selected_acting.Tid, ship.Id).Add(wrlt =>
				{
					if (wrlt.CheckError() == true)
					{
						return;
					}
					
					///////TOAST
					CAToast.New(CAText.Get("ACTING_STARTED_DISPATCH",
						act_name, ship_name), 240);
					
				});
				break;

			case MODE.hunt:
				// Expected food is RewardFoodEach times (agents on the ship + 1). For example, 20
				// × (3 + 1) = 80; with Capacity 60, the confirm popup shows 80 and 60. Data that
				// is not CASD_Hunt gives 0.
				var	food_show = _selected_acting is CASD_Hunt ? ((CASD_Hunt)_selected_acting).RewardFoodEach * (h.GetAgentCountInShip(ship.Id) + 1) : 0;
				
				// Wrapped so the same request can run directly or as the popup's Yes handler;
				// _selected_acting is read when it runs.
				var	evt_yes = new GEvent.EventFunction(delegate(GEvent evt_yes_do)
				{
					CAPlay.net.Req_Hunt_Start(_selected_acting.Tid, ship.Id).Add(wrlt =>
					{
						if (wrlt.CheckError() == true)
						{
							return;
						}

						///////TOAST
						CAToast.New(CAText.Get("ACTING_STARTED_HUNT",
							act_name, ship_name), 240);
					});
				});

				if (ship.config != null && ship.config.Capacity < food_show)
				{
					var confirm = PopBasic.Confirm(
						CAText.Get("TITLE_HUNT_COMFIRM_CAPACITY"),
						CAText.Get("MSG_HUNT_COMFIRM_CAPACITY", food_show, ship.config.Capacity));
					
					eventManager.AddEventListener(confirm, CAUIWindow.EVENT_DISPOSE,
						OnDisposeTarget);

					eventManager.AddEventListener(confirm, "OnYes", evt_yes);
				}
				else
				{
					evt_yes(null);
				}
				break;
			}
			//---------------------------------------
			// 함대 선택 창을 제거한다.

			if (_sel_ship != null && _sel_ship.hasSubWindow == true)
			{
				// Closes whatever sub-window the ship selector has open.
				_sel_ship.RemoveSubWindow();
			}
		}

		/// <summary>
		/// While a ship selector exists, back is handed to it. Otherwise, when base handling
		/// returns the detail view, both the detail view and this window are disposed, using the
		/// mother window's eventManager if there is one, and this window is returned.
		/// </summary>
		public override CAUIWindow OnBackbutton()
		{
			CAUIWindow	ret = null;

			if (_sel_ship != null)
			{
				ret = _sel_ship.OnBackbutton();

				if (ret == _sel_ship)
				{
					_sel_ship = null;
				}

				return	ret;
			}

			ret = base.OnBackbutton();
			
			if (ret == _view_acting)
			{
				_view_acting.StartDispose(eventManager);

				StartDispose(window_mother != null ? window_mother.eventManager : null);

				return	this;
			}
				
			return ret;
		}
	} // class

	//---------------------------------------------------------------------
	//---------------------------------------------------------------------
	public class SelectorShipActLine : SelectorLine
	{
		public const string PREFAB = "Scenes/Sim/Selector/SelectorShipActLine";

		public UILabel			lb_name;
		
		public GameObject		go_hunt;
		public UILabel			lb_result_food;
		
		public UILabel			lb_time;
		public UILabel			lb_use_fatigue;

		public GameObject		go_selected;

		/// <summary>
		/// Only toggles the highlight object; there is no getter override.
		/// </summary>
		public override	bool isSelected
		{
			set
			{
				GUnity.SetActive(go_selected, value);
			}
		}

		/// <summary>
		/// Keeps the base flag and shows or hides the command button to match.
		/// </summary>
		public override bool isViewCommandButton
		{
			set
			{
				base.isViewCommandButton = value;

				GUnity.SetActive(commandButton, value);
			}
		}

		public CAServerData_ShipAct		data { get; private set; }

		/// <summary>
		/// Dispatch rows center the name and reuse lb_result_food for the activity name. Hunt rows
		/// raise the name, show the hunt group and a food range from one to five times
		/// RewardFoodEach: 12 shows "12 ~ 60".
		/// </summary>
		public override void SetContents()
		{
			if (data == null)
			{
				return;
			}

			lb_name.SetText(data.Name);
			
			go_hunt.ActiveOff();
			
			switch (data.shipact_type)
			{
			case CAServerData_ShipAct.TYPE.dispatch:
				lb_name.SetY(0f);
				var	q_dispatch = (CASD_Dispatch)data;
				lb_result_food.SetText(q_dispatch.Name);
				break;
			case CAServerData_ShipAct.TYPE.hunt:
				lb_name.SetY(10f);
				go_hunt.ActiveOn();
				var	q_hunt = (CASD_Hunt)data;
				lb_result_food.SetText(string.Format("{0} ~ {1}",
					q_hunt.RewardFoodEach, q_hunt.RewardFoodEach * 5));
				break;
			}
			
			lb_use_fatigue.SetText(data.UseFatigue);

			lb_time.SetText(CAG.FormatTime(data.TimeSec, "FFFFFF"));
		}

		public void SetData(CAServerData_ShipAct q)
		{
			data = q;

			// Clears _hasView; SetContents is not called from here.
			_hasView = false;
		}

		// Event Receiver
		public void OnClickThis()
		{
			// Caught by SelectorShipAct.OnActingSelect, which subscribed in AddLine.
			dispatchEvent(SelectorShipAct.EVENT_ACTING_SELECT, data);
		}
		
		public void OnClickCommand()
		{
			dispatchEvent(SelectorShipAct.EVENT_ACTING_COMMAND, data);
		}
	} // class
}
