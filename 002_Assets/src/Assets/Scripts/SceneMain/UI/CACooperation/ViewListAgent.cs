/*
 * Lists the user's agents in a scroll view as rows or as thumbnails, filtered by position and
 * attack type and sorted by a chosen stat. RefreshList keeps an unfiltered copy in _agents_cache,
 * so the filter, sort and view-mode setters can rebuild from it. It then filters and sorts the
 * passed list in place, creates one entry per agent, and either resets or restores the scroll.
 * Clicks on agents that are acting or transporting go to completion or time cut; other agents
 * raise EVENT_AGENT_SELECT and open a detail subwindow, or raise EVENT_AGENT_COMMAND. The
 * select-box factories create each box once and bind its change event to the matching setter.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using CaGameLib;
using CA.UI;
using Zenbenia.Unity;
using GEvent = Zenbenia.Unity.GEvent;
using PlayerPrefs = UnityEngine.PlayerPrefs;

namespace CA.UI
{
	/// <summary>
	/// [에이전트 목록 보기 UI Class]
	/// </summary>
	public class ViewListAgent : CAUIViewList
	{
		/// <summary>
		/// Stores the view mode as an int. It is read in Awake and written whenever the mode button
		/// toggles.
		/// </summary>
		public const string PLAYERPREFS_AGENT_VIEW_MODE = "SelectorAgentViewMode";
		public const string EVENT_AGENT_SELECT = "OnAgentSelect";
		public const string EVENT_AGENT_COMMAND = "OnAgentCommand";

		public enum VIEW_MODE //에이전트 리스트표시 모드
		{
			LINE,
			THUMB,
		}
		public int DepthOfList; //리스트 UI의 그려지는 깊이값

		/// <summary>
		/// Copied before each filtering pass. When a setter passes this back to RefreshList, a
		/// fresh copy replaces it first, so repeated filter changes always start from the full set.
		/// </summary>
		List<CAUO_Agent> _agents_cache;
		CaGameLib.CONSTANT.ATTACK_RANGE _type_pos;              //포지션 타입
		CaGameLib.CONSTANT.ATTACK_TYPE  _type_atk;              //공격 타입
		AgentSort                       _type_sort;             //소팅 타입
		ViewAgentDetail                 _view_agent;            //서브윈도우: 에이전트상세보기
		public GameObject layer_list_ui;                        //부가 UI가 표시될 레이어
		CASelectboxAgentType _type_select_atk;                   //셀렉터 박스 공격타입
		CASelectboxAgentPos _type_select_pos;                   //셀렉터 박스 포지션타입
		CASelectboxAgentSort _type_select_sort;                  //셀렉터 박스 소팅타입
		public bool isDisableScrollWhenViewAgent;               //에이전트 보기창 표시시 리스트 스크롤 disable

		public int ColumnPerRow_as_line = 1;                    //라인형식으로 보기일때 한줄당 칸수
		public int ColumnPerRow_as_thumb = 3;                   //썸네일로 보기일때 한줄당 칸수
		public bool isViewDetail = true;                        //상세보기 표시 여부
		public bool isUseMedicalTimeCut = true;                 //치료포션 단축 기능을 useable 상태로 변경할지 여부
		public bool isViewCommandButton = true;                 //커맨드버튼 표시여부

		public float lineScaleThumb = 0.895f;
		public float lineScaleLine = 1f;

		CAButton _btn_change_view_mode;                         //뷰 타입을 강제로 변경하는 버튼
		public VIEW_MODE view_mode;                             //리스트 UI의 표시 모드

		/// <summary>
		/// 포지션별 표시 에이전트 종류
		/// </summary>
		public CaGameLib.CONSTANT.ATTACK_RANGE type_pos
		{
			get { return _type_pos; }
			set
			{
				_type_pos = value;
				// Filter changes rebuild the list but keep the scroll position; a sort change
				// (below) scrolls back to the top.
				RefreshList(_agents_cache, false);
			}
		}
		/// <summary>
		/// 공격타입별 표시 에이전트 종류
		/// </summary>
		public CaGameLib.CONSTANT.ATTACK_TYPE type_atk
		{
			get { return _type_atk; }
			set
			{
				_type_atk = value;
				RefreshList(_agents_cache, false);
			}
		}
		/// <summary>
		/// 소팅 타입
		/// </summary>
		public AgentSort type_sort
		{
			get { return _type_sort; }
			set
			{
				_type_sort = value;
				RefreshList(_agents_cache, true);
			}
		}
		/// <summary>
		/// 현재 에이전트 상세보기 서브창이 열려 있는지 여부
		/// </summary>
		public bool hasSubWindow
		{
			get { return _view_agent != null; }
		}
		/// <summary>
		/// 뷰 타입을 강제 변경해주는 버튼
		/// </summary>
		public CAButton btn_change_view_mode
		{
			get { return _btn_change_view_mode; }
			set
			{
				// Removes the listeners of the button being replaced, so the old button no longer
				// toggles the mode.
				if (eventManager != null)
				{ eventManager.RemoveEventListener(btn_change_view_mode); }
				_btn_change_view_mode = value;
				if (_btn_change_view_mode != null)
				{
					eventManager.AddEventListener(btn_change_view_mode, EVENT_CLICK, evt =>
					{
						// Flips between LINE and THUMB. A failure to save the preference is
						// swallowed, so the toggle and rebuild still happen.
						view_mode = (view_mode == VIEW_MODE.LINE) ? VIEW_MODE.THUMB : VIEW_MODE.LINE;
						try { PlayerPrefs.SetInt(PLAYERPREFS_AGENT_VIEW_MODE, (int)view_mode); }
						catch { }
						RefreshList(_agents_cache, true);
					});
				}
			}
		}

		List<ICAAgentSetable> _lines = new List<ICAAgentSetable>();
		public override void Dispose(EventManager evtm = null)
		{
			// After disposal _lines is null, and the select handlers check for that and return
			// early.
			if (_lines != null) _lines.Clear();
			_lines = null;
			base.Dispose(evtm);
		}
		public override void Awake()
		{
			base.Awake();
			try 
			{
				// Unity's GetInt returns 0 for a missing key, which casts to LINE.
				int i_view_mode = PlayerPrefs.GetInt(PLAYERPREFS_AGENT_VIEW_MODE);
				view_mode = (VIEW_MODE)i_view_mode;
			}
			catch { }
		}
		/// <summary> 
		/// list_view 컴포넌트 생성
		/// </summary> 
		public override void CreateListView()
		{
			if (list_view == null)
			{
				list_view = gameObject.AddComponent<GScrollView>();
				// Initial cell size only; RefreshList sets the size per view mode.
				list_view.CellWidth = 134;
				list_view.CellHeight = 134;
			}
		}
		public override void ClearLines()
		{
			base.ClearLines();
			_lines.Clear();
		}
		/// <summary>
		/// 리스트 재설정
		/// </summary>
		/// <param name="arr_agent">에이전트 리스트</param>
		/// <param name="bRefreshPosition">리스트 스크롤 최상단으로 위치 변경할지 여부 (타입, 탭 변경이라던가 새로 추가될땐 true, 업데이트만 필요할땐 false)</param>
		public void RefreshList(List<CAUO_Agent> arr_agent, bool bRefreshPosition = true)
		{
			_agents_cache = (arr_agent == null) ? null : arr_agent.ToList();
			// Saved before the lines are cleared, so an update-only refresh can restore it.
			float saved_scroll_position = list_view.current_position;

			ClearLines();

			if (arr_agent != null)
			{
				// E0_NONE means no filter. RemoveAll edits the passed list itself, so the caller's
				// list loses the filtered agents.
				if (_type_pos != CaGameLib.CONSTANT.ATTACK_RANGE.E0_NONE)
				{ arr_agent.RemoveAll(ag => ag.config.Range != _type_pos); }

				if (_type_atk != CaGameLib.CONSTANT.ATTACK_TYPE.E0_NONE)
				{ arr_agent.RemoveAll(ag => ag.AttackType != _type_atk); }

				switch (type_sort)
				{
					case AgentSort.NONE: break;
					// Each comparer negates CompareTo to sort in descending order. For example,
					// levels 3, 7, 5 become 7, 5, 3.
					case AgentSort.POWER: arr_agent.Sort((s1, s2) => { return s1.TotalScore.CompareTo(s2.TotalScore) * -1; }); break;
					case AgentSort.LV: arr_agent.Sort((s1, s2) => { return s1.Level.CompareTo(s2.Level) * -1; }); break;
					case AgentSort.DPS: arr_agent.Sort((s1, s2) => { return s1.stat_total.Dps.CompareTo(s2.stat_total.Dps) * -1; }); break;
					case AgentSort.DEF: arr_agent.Sort((s1, s2) => { return s1.stat_total.Def.CompareTo(s2.stat_total.Def) * -1; }); break;
					case AgentSort.HP: arr_agent.Sort((s1, s2) => { return s1.stat_total.Hp.CompareTo(s2.stat_total.Hp) * -1; }); break;
				}

				if (view_mode == VIEW_MODE.LINE)
				{
					list_view.CellWidth = 333;
					list_view.CellHeight = 150;
					list_view.ColumnPerRow = ColumnPerRow_as_line;
					list_view.CellPaddingX = 166;
					list_view.CellPaddingY = -75;
					// The row prefab is loaded once per refresh and then instantiated for each
					// agent.
					var obj_line_original = Resources.Load("Scenes/Sim/Selector/SelectorAgentLine") as GameObject;
					foreach (var ag in arr_agent) { AddLine(obj_line_original, ag); }
				}
				else
				{
					list_view.CellWidth = 124;
					list_view.CellHeight = 145;
					list_view.ColumnPerRow = ColumnPerRow_as_thumb;
					list_view.CellPaddingX = 64.5f;
					list_view.CellPaddingY = -62.5f;
					foreach (var ag in arr_agent) { AddLineAsThumb(ag); }
				}
			}
			if (bRefreshPosition)
			{
				list_view.ResetPosition(false, 4);
			}
			else
			{
				list_view.current_position = saved_scroll_position;
			}
			// The empty-list label shows when no entries were created, including when the list
			// passed in was null.
			GUnity.SetActive(lb_no_list, (list_view.CountLine <= 0));
		}

		void AddLineAsThumb(CAUO_Agent ag)
		{
			var agent_line = CAThumbAgent.New(list_view.transform);
			list_view.AddLine(agent_line);

			agent_line.isView_lv_name = true;
			agent_line.isSelector = true;
			agent_line.isView_button = isViewCommandButton;
			agent_line.isUseMedicalTimeCut = isUseMedicalTimeCut;
			agent_line.SetAgent(ag);
			agent_line.SetScales(lineScaleThumb);

			eventManager.AddEventListener(agent_line, "OnSelect", OnAgentSelectThumb);
			_lines.Add(agent_line);
			// Pushes the entry's draw depth up only when a positive DepthOfList is set.
			if (DepthOfList > 0) { GNGUI.AddDepth(agent_line, DepthOfList); }
		}
		void AddLine(GameObject obj_line_original, CAUO_Agent ag)
		{
			var agent_line = GMonoBehaviour.Instantiate<SelectorAgentLine>(obj_line_original, list_view.transform);
			list_view.AddLine(agent_line);
			agent_line.SetAgent(ag);
			agent_line.SetScales(lineScaleLine);

			eventManager.AddEventListener(agent_line, EVENT_AGENT_SELECT, OnAgentSelect);
			eventManager.AddEventListener(agent_line, EVENT_AGENT_COMMAND, OnAgentCommand);
			_lines.Add(agent_line);
			if (DepthOfList > 0) { GNGUI.AddDepth(agent_line, DepthOfList); }
		}
		void OnAgentSelectThumb(GEvent evt)
		{
			CAThumbAgent agent_line = evt.GetTarget<CAThumbAgent>();
			CAUO_Agent ag = evt.GetValue<CAUO_Agent>();
			if (agent_line == null || ag == null || _lines == null)
				return;
			// A click on an unselected thumb selects it. A click on an already selected thumb, or
			// any click when isSelectWithDoubleClick is false, raises the command instead.
			if (isSelectWithDoubleClick && !agent_line.isSelected)
			{
				if (CheckActing(ag))
					return;
				// Without the detail window, the highlight marks only the clicked thumb, and every
				// other thumb is deselected.
				if (!isViewDetail)
				{
					foreach (var line in _lines)
					{
						if (!(line is CAThumbAgent))
							continue;
						var agent_line_2 = (CAThumbAgent)line;
						agent_line_2.isSelected = (agent_line_2 == agent_line);
					}
				}
				OnAgentSelect(ag);
			}
			else 
			{ OnAgentCommand(ag); }
		}
		void OnAgentSelect(GEvent evt)
		{
			SelectorAgentLine agent_line = evt.GetTarget<SelectorAgentLine>();
			CAUO_Agent ag = evt.GetValue<CAUO_Agent>();
			if (agent_line == null || ag == null || _lines == null)
				return;
			if (isSelectWithDoubleClick)
			{
				if (CheckActing(ag))
					return;
				if (!isViewDetail)
				{
					foreach (var line in _lines)
					{
						if (!(line is SelectorAgentLine))
							continue;
						var agent_line_2 = (SelectorAgentLine)line;
						agent_line_2.isSelected = (agent_line_2 == agent_line);
						// The command button stays visible only on the selected row, and only if
						// command buttons are enabled.
						agent_line_2.isViewCommandButton = isViewCommandButton && agent_line_2 == agent_line;
					}
				}
				OnAgentSelect(ag);
			}
			else
				OnAgentCommand(ag);
		}
		void OnAgentCommand(GEvent evt)
		{
			CAUO_Agent ag = evt.GetValue<CAUO_Agent>();
			if (ag == null)
				return;
			OnAgentCommand(ag);
		}
		void OnAgentSelect(CAUO_Agent ag)
		{
			this.dispatchEvent(EVENT_AGENT_SELECT, ag);
			CreateViewAgent(ag);
		}
		bool CheckActing(CAUO_Agent ag)
		{
			if (ag == null)
				return false;
			if (ag.isActing)
			{ 
				// Hides an open detail window before showing the completion or time-cut step for
				// the busy agent.
				if (_view_agent != null && _view_agent.isAppear)
				{ _view_agent.StartDisappear(true); }
				CAOP_Acting acting = ag.acting;
				if (acting.isComplete)
				{ CAUIUtil.ProcActingComplete(acting); }
				else
				{ CAUIUtil.TimeCutPrepare(acting); }
				// Returning true stops the selection, so busy agents never open the detail window.
				return true;
			}
			if (ag.isTransport)
			{
				if (_view_agent != null && _view_agent.isAppear)
				{ _view_agent.StartDisappear(true); }
				CAOP_Transport transport = ag.transport;
				if (transport.isComplete)
				{ CAUIUtil.ProcTransportComplete(transport); }
				else
				{ CAUIUtil.TimeCutPrepare(transport); }
				return true;
			}
			return false;
		}
		void OnAgentCommand(CAUO_Agent ag)
		{
			this.dispatchEvent(EVENT_AGENT_COMMAND, ag);
		}
		void CreateViewAgent(CAUO_Agent ag)
		{
			if (!isViewDetail)
				return;
			// Reuses the existing window by swapping in the new agent and playing its appear
			// animation again.
			if (_view_agent != null)
			{
				_view_agent.SetAgent(ag);
				_view_agent.StartAppear(true);
				return;
			}
			// The detail window is built only after the screen block raises OnJobStart; until then
			// _view_agent stays null.
			var cbs = CAScreenBlock.New(CAPlay.trans, true);
			eventManager.AddEventListener(cbs, "OnJobStart", evt_screen =>
			{
				_view_agent = ViewAgentDetail.New();
				cbs.SetTarget(_view_agent);
				_view_agent.window_view_position = CAUIWindow.VIEW_POSITION.CENTER;
				GNGUI.BringForward(_view_agent, true);
				_view_agent.StartAppear(true);
				_view_agent.mode_selector = SelectorAgent.MODE.LIST_ONLY;
				_view_agent.SetAgent(ag);
				_view_agent.isSelfDispose = true;
				if (isDisableScrollWhenViewAgent)
				{
					// Scrolling is switched back on by OnDisposeViewAgent.
					list_view.isTouchToScroll = false;
				}
				eventManager.AddEventListener(_view_agent, EVENT_DISPOSE, OnDisposeViewAgent);
				eventManager.AddEventListener(_view_agent, "OnStartDispose", OnDisposeViewAgent);
				// Closing disposes the window and clears the reference, so the next selection
				// builds a new one.
				eventManager.AddEventListener(_view_agent, EVENT_CLOSE, ev =>
				{
					_view_agent.StartDispose(eventManager);
					_view_agent = null;
				});
			});
		}
		void OnDisposeViewAgent(GEvent evt)
		{
			// Runs on both the start-dispose and dispose events, so scrolling comes back however
			// the window goes away.
			list_view.isTouchToScroll = true;
		}
		public override CAUIWindow RemoveSubWindow()
		{
			if (_view_agent != null)
			{
				_view_agent.StartDispose(eventManager);
				_view_agent = null;
			}
			return base.RemoveSubWindow();
		}
		/// <summary>
		/// 에이전트 타입별 대상 선택 셀렉트 박스 생성
		/// </summary>
		public CASelectboxAgentType CreateSelectBoxAgentType()
		{
			// Returns the existing box, or null when there is no layer to put one on, so each box
			// is created at most once.
			if (this.layer_list_ui == null || this._type_select_atk != null)
			{
				return this._type_select_atk;
			}
			CASelectboxAgentType caselectboxAgentType = GMonoBehaviour.New<CASelectboxAgentType>(
				"UICommon/Component/CASelectboxAgentType", this.layer_list_ui.transform);
			caselectboxAgentType.type_selected = this.type_atk;
			if (this.eventManager != null)
			{
				this.eventManager.AddEventListener(
					caselectboxAgentType, "OnChange",
					delegate(Zenbenia.Unity.GEvent e)
					{
						CaGameLib.CONSTANT.ATTACK_TYPE value = e.GetValue<CaGameLib.CONSTANT.ATTACK_TYPE>();
						// Goes through the setter, so the list rebuilds at once and keeps its
						// scroll position.
						this.type_atk = value;
					});
			}
			this._type_select_atk = caselectboxAgentType;
			return caselectboxAgentType;
		}
		/// <summary>
		/// 에이전트 포지션별 대상 선택 셀렉트 박스 생성
		/// </summary>
		public CASelectboxAgentPos CreateSelectBoxAgentPos()
		{
			if (this.layer_list_ui == null || this._type_select_pos != null)
			{
				return this._type_select_pos;
			}
			CASelectboxAgentPos caselectboxAgentPos = GMonoBehaviour.New<CASelectboxAgentPos>(
				"UICommon/Component/CASelectboxAgentPos", this.layer_list_ui.transform);
			caselectboxAgentPos.type_selected = this.type_pos;
			if (this.eventManager != null)
			{
				this.eventManager.AddEventListener(
					caselectboxAgentPos, "OnChange",
					delegate(Zenbenia.Unity.GEvent e)
					{
						CaGameLib.CONSTANT.ATTACK_RANGE value = e.GetValue<CaGameLib.CONSTANT.ATTACK_RANGE>();
						this.type_pos = value;
					});
			}
			this._type_select_pos = caselectboxAgentPos;
			return caselectboxAgentPos;
		}
		/// <summary>
		/// 에이전트 스펙별 대상 선택 셀렉트 박스 생성
		/// </summary>
		public CASelectboxAgentSort CreateSelectBoxAgentSort()
		{
			if (this.layer_list_ui == null || this._type_select_sort != null)
			{
				return this._type_select_sort;
			}
			CASelectboxAgentSort caselectboxAgentSort = GMonoBehaviour.New<CASelectboxAgentSort>(
				"UICommon/Component/CASelectboxAgentSort", this.layer_list_ui.transform);
			caselectboxAgentSort.type_selected = this.type_sort;
			if (this.eventManager != null)
			{
				this.eventManager.AddEventListener(
					caselectboxAgentSort, "OnChange",
					delegate(Zenbenia.Unity.GEvent e)
					{
						AgentSort value = e.GetValue<AgentSort>();
						// Sort changes go through type_sort, which rebuilds the list and resets
						// the scroll to the top.
						this.type_sort = value;
					});
			}
			this._type_select_sort = caselectboxAgentSort;
			return caselectboxAgentSort;
		}
	}
}
