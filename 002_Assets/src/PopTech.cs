/*
 * Shows one haven's research tree for a chosen tier as a scrollable grid of tech nodes, with links
 * between them and a small minimap. Init stores the haven id, builds the tier selector once and
 * requests research data; when the reply arrives, OnChangeTier fetches that tier's nodes and
 * RefreshList rebuilds lines, scroll bounds, links, focus target and minimap. Update eases go_mid
 * toward the focus target for a set number of frames, otherwise applies drag inertia, then clamps
 * positions and moves the minimap frame. Clicking a node either finishes or speeds up the running
 * research, or opens a detail view whose command button starts research after status checks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using static CaGameLib.CONSTANT;

using Zenbenia.Unity;
using Zenbenia.Unity.Motion;
using CA.ServerData;
using CA.UI.Tech;

namespace CA.UI
{
	public class PopTech : GMonoBehaviour
	{
		#region VIEW_ITEMS
		public const string PREFAB = "Scenes/Sim/Pop/PopTech";
		public UIPanel pn_ui;
		public UILabel lb_title;
		public CAButton btn_close;
		public GameObject go_mid;
		public UILabel lb_no_list;

		public UILabel lb_per;

		public GameObject go_bottom;
		public UITexture bg_bottom;

		public UIPanel pn_map;
		public UITexture tx_map_bg;
		public UITexture tx_map_focus;
		public UITexture tx_line;

		/// <summary>
		/// Minimap scale: content coordinates are multiplied by 0.1, so the 1024×576 viewport
		/// becomes the 102×57 focus frame set in ResizeMap.
		/// </summary>
		public const float SIZE_MAP = 0.1f;
		/// <summary>
		/// Subtracted from node x when sizing content width and placing minimap dots, so a node at
		/// x = -370 maps to minimap x 4.
		/// </summary>
		public const int START_X = -370;
		public const int START_Y = 180;
		public const int TERM_Y = -85;
		public const int TERM_X = 340;
		public const int LINKER_EDGE = 20;
		/// <summary>
		/// Fraction of the remaining distance covered per frame; after the 30 focus frames about
		/// 0.9^30 ≈ 4% of the original offset is left.
		/// </summary>
		private const float FOCUS_SPEED = 0.1f;
		#endregion

		/// <summary>
		/// Prefab templates loaded lazily by NewLine, NewLineLink and NewLineLinkCorner and reused
		/// for every later instance.
		/// </summary>
		private GameObject _obj_org_tech_line, _obj_org_link, _obj_org_link_corner;
		private List<SelectorTechLine> _lines = new List<SelectorTechLine>();
		private List<GameObject> _map_lines = new List<GameObject>();
		private CASelectorTier _selector_tier = null;


		/// <summary>
		/// Content width in pixels, never below the 1024 viewport width.
		/// </summary>
		private int _max_w = 0;
		public long Id_Haven { get; private set; }

		/// <summary>
		/// Falls back to tier 1 until Init has created the selector.
		/// </summary>
		public int selected_tier { get { return _selector_tier != null ? _selector_tier.tier : 1; } }
		/// <summary>
		/// Scroll limits for go_mid: x is kept between _scroll_left (zero or negative) and 0; y
		/// between _scroll_top and _scroll_bottom + _map_h.
		/// </summary>
		private float _scroll_left = 0;
		private float _scroll_top = 0;
		private float _scroll_bottom = 0;

		private int _map_w = 0, _map_h = 0;
		private int _map_focus_w = 0, _map_focus_h = 0;

		private ViewTechDetail _view = null;
		/// <summary>
		/// Frames of focus easing left; while above zero, Update and OnGDrag ignore dragging.
		/// </summary>
		private int _count_focusing = 0;
		private float _focus_x = 0, _focus_y = 0;


		public override void Dispose(EventManager evtm = null)
		{
			base.Dispose(evtm);
			_selector_tier = null;

			// ClearLines and ClearLinesMap return early on null lists, so nulling the lists
			// afterwards keeps a second Dispose harmless for them.
			ClearLines();
			_lines = null;

			ClearLinesMap();
			_map_lines = null;

			_obj_org_tech_line = null;
			_obj_org_link = null;
			_obj_org_link_corner = null;
		}

		public override void Awake()
		{
			base.Awake();
			eventManager.AddEventListener(btn_close, EVENT_CLICK, OnClickClose);
			eventManager.AddEventListener(CAPlay.user, "OnUserResearchChangeList", OnResearchChange);

			// Same 1024×576 viewport size that the scroll and minimap math in RefreshList and
			// ResizeMap assume.
			areaGDrag = new GScreenArea(1024, 576, -512, 288);

			// tx_line is only a template cloned for each minimap dot, so the original stays
			// hidden.
			tx_line.ActiveOff();
		}

		public override void Start()
		{
			base.Start();
		}

		public void Init(long l_Id_Haven, int iTier)
		{
			Id_Haven = l_Id_Haven;

			// The selector and its listeners are created once; later Init calls only change the
			// selected tier.
			if (_selector_tier == null)
			{
				_selector_tier = New<CASelectorTier>("UICommon/Component/CASelectorTier", pn_ui.transform);
				_selector_tier.SetXY(440, 258);
				_selector_tier.isCreateToTop = false;

				eventManager.AddEventListener(_selector_tier, "OnChagenTier", OnChangeTier);
				eventManager.AddEventListener(_selector_tier, "OnShow", OnShowTierSelector);
				eventManager.AddEventListener(_selector_tier, "OnClear", OnClearTierSelector);

				var pn = _selector_tier.GetComponent<UIPanel>();
				if (pn != null)
				{
					// Raises the selector's panel depth above this popup's panel so it draws on
					// top.
					pn.depth += pn_ui.depth + 1;
				}
			}
			_selector_tier.SetSelectedTier(iTier);
			OnClearTierSelector();

			CAPlay.net.Req_Haven_Info(Id_Haven, DB_DATA_TYPE.RESEARCH).Add(delegate (CAWebResult wrlt)
				{
					// The reply can arrive after the popup was closed, so nothing is rebuilt then.
					if (isDisposed) return;

					OnChangeTier();
				});

			CAUISimTalkChecker.New(CASD_Script.MENU.research);

		}
		private void OnResearchChange(GEvent evt)
		{
			// Only the completion percentage and minimap colours are refreshed after the delay;
			// the node list itself is not rebuilt here.
			GDelayFunction.New(this, 3, () =>
				{
					RefreshTechPer();
					RefreshLinesMap();

					if (_selector_tier != null) _selector_tier.ClearList();
				});
		}
		private void OnChangeTier(GEvent e = null)
		{
			var hv = CAPlay.GetHaven(Id_Haven);
			if (hv == null) return;
			var arr_nd = CATechNode.GetNodeList(hv, this.selected_tier);

			RefreshList(arr_nd);
		}

		private void ClearLines()
		{
			if (_lines == null) return;

			for(int i = _lines.Count - 1; i >= 0; i--)
			{
				var line = _lines[i];
				if (line == null) continue;
				line.Dispose(eventManager);
			}
			_lines.Clear();
		}

		private void ClearLinesMap()
		{
			if (_map_lines == null) return;

			for(int i = _map_lines.Count-1; i>= 0; i--)
			{
				var line = _map_lines[i];
				if (line == null) continue;

				line.DestroyGameObject();
			}
			_map_lines.Clear();
		}

		private void RefreshList(List<CATechNode> arr_nd)
		{
			ClearLines();
			_max_w = 1024;
			bool b_bottom = false;

			go_bottom.SetActive(b_bottom);

			// Sorting by TreePlace orders nodes by TreePlace / 100 first, then by TreePlace % 100;
			// a value of 305 is passed to SetPos as 3 and 5.
			arr_nd.Sort((s1, s2) => s1.TreePlace.CompareTo(s2.TreePlace));

			for (int i = 0, m = arr_nd.Count; i < m; i++)
			{
				var nd = arr_nd[i];
				var target_line = AddLine(nd, go_mid);
				target_line.SetPos(nd.TreePlace / 100, nd.TreePlace % 100);
			}

			// Width is the rightmost node x plus TERM_X minus START_X: a rightmost x of 1200 gives
			// 1200 + 340 + 370 = 1910.
			_max_w = Math.Max(_max_w, _lines.Count > 0 ? (int)_lines.Max(l => l.x) + TERM_X - START_X : 0);
			bg_bottom.width = _max_w;
			// With width 1910 the content may scroll left to -886; content no wider than 1024
			// gives 0, so there is no horizontal scroll.
			_scroll_left = (_max_w - 1024) * -1;
			// Node y values from 180 down to -400 give a top limit of -2 and, with go_bottom
			// hidden, a bottom value of 400 - 148 - 100 = 152.
			_scroll_top = _lines.Count > 0 ? (int)_lines.Max(l => l.y) * -1 + 178 : 0;
			_scroll_bottom = _lines.Count > 0 ? (int)_lines.Min(l => l.y) * -1 - 148 - (b_bottom ? 0 : 100) : 0;

			// This clamp still uses _map_h from the previous ResizeMap (0 on the first build),
			// because ResizeMap runs only at the end of this method.
			RefreshUIPos();

			// Links are drawn only after every line exists, since DrawLink looks up target nodes
			// in _lines.
			for(int i = 0, m = _lines.Count; i < m; i++)
			{
				DrawLink(_lines[i]);
			}
			// Brings node lines forward so they sit above the linker objects created after them.
			for(int i=0, m = _lines.Count; i<m; i++)
			{
				this._lines[i].BringForward(true);
			}

			lb_no_list.SetActive(_lines.Count < 1);

			RefreshTechPer();
			// Focus order: research in progress, then runnable nodes that are executable, lacking
			// price, or unable to run yet, else the last line.
			SelectorTechLine l_to_focus = null;
			l_to_focus = _lines.Find(l => l.status == ResearchStatus.s4_progress);
			if (l_to_focus == null) l_to_focus = _lines.Find(l => !l.node.config.CannotRun && l.status == ResearchStatus.s3_excuteable);
			if (l_to_focus == null) l_to_focus = _lines.Find(l => !l.node.config.CannotRun && l.status == ResearchStatus.s2_no_have_price);
			if (l_to_focus == null) l_to_focus = _lines.Find(l => !l.node.config.CannotRun && l.status == ResearchStatus.s1_cannot_do);
			if (l_to_focus == null) l_to_focus = _lines.Count > 0 ? _lines.Last() : null;
			FocusTo(l_to_focus);
			ResizeMap();
			RefreshLinesMap();
		}

		private void RefreshTechPer()
		{
			if (isDisposed) return;

			if (_lines != null)
			{
				lb_per.SetActive(_lines.Count > 0);
				if (_lines.Count > 0)
				{
					// For example, 3 of 8 complete gives "37.50%", while 4 of 8 gives "50.00%",
					// which the Replace shortens to "50%".
					var per = (double)_lines.Count(l => l.status == ResearchStatus.s5_complete) / _lines.Count;

					lb_per.SetText(string.Format("{0:F2}%", per * 100).Replace(".00%", "%"));
				}
			}
		}

		private void RefreshLinesMap()
		{
			if (isDisposed) return;

			var b_bottom = go_bottom.GetActive();
			ClearLinesMap();

			// Anchors the minimap's right edge at x 510; its vertical position depends on whether
			// go_bottom is shown.
			pn_map.SetXY(510 - tx_map_bg.width, (b_bottom ? -189 : -289) + tx_map_bg.height);

			for(int i = 0, m = _lines.Count; i< m; i++)
			{
				var line = _lines[i];
				var obj = UnityEngine.Object.Instantiate(tx_line.gameObject);
				obj.AddChildTo(pn_map.gameObject);
				// Each node becomes a dot at its scaled position plus a 4 pixel margin.
				obj.SetXY((line.x - START_X) * SIZE_MAP + 4, line.y * SIZE_MAP + 4);

				var tx = obj.GetComponent<UITexture>();
				if (tx != null)
				{
					// Colour by status: complete blue, in progress pulsing green, executable
					// pulsing yellow, lacking price orange, all others grey.
					switch (line.status)
					{
						case ResearchStatus.s5_complete:
							tx.color = new Color(0.3f, 0.8f, 1);
							break;
						case ResearchStatus.s4_progress:
							tx.color = new Color(0.5f, 1, 0.5f);
							GMotion.New(tx, 60, false).SetLoop(true)
								.SetMotionAlpha(0.5f, 0, 0, 30)
								.SetMotionAlpha(1, 0, 30, 30);
							break;
						case ResearchStatus.s3_excuteable:
							tx.color = new Color(1, 1, 0.2f);
							GMotion.New(tx, START_Y, false).SetLoop(true).SetMotionAlpha(0.5f, 0, 0, 90).SetMotionAlpha(1, 0, 90, 90);
							break;
						case ResearchStatus.s2_no_have_price:
							tx.color = new Color(1, 0.5f, 0.25f);
							break;
						default:
							tx.color = new Color(0.5f, 0.5f, 0.5f);
							break;
					}
				}

				_map_lines.Add(obj);
			}
		}

		private void ResizeMap()
		{
			// A scroll_left of -886 gives (886 + 1024) × 0.1 = 191 pixels of width; height scales
			// the vertical scroll range plus 576 the same way.
			_map_w = (int)((Math.Abs(_scroll_left) + 1024) * SIZE_MAP);
			_map_h = (int)((Math.Abs(_scroll_bottom - _scroll_top) + 576) * SIZE_MAP);
			_map_focus_w = 102;
			_map_focus_h = 57;

			if (tx_map_bg != null)
			{
				tx_map_bg.width = _map_w;
				tx_map_bg.height = _map_h;
			}
			if (tx_map_focus != null)
			{
				tx_map_focus.width = _map_focus_w;
				tx_map_focus.height = _map_focus_h;
			}
		}

		private void DrawLink(SelectorTechLine l_1)
		{
			// Draws nothing for nodes without successors.
			if (l_1 == null || l_1.node == null || l_1.node.next == null || l_1.node.next.Count < 1) return;

			for (int i = 0, m = l_1.node.next.Count; i < m; i++)
			{
				// Successors that are not in this tier's list, or whose config sets IsSkipLink,
				// get no link.
				var l_2 = _lines.Find(l => l.node == l_1.node.next[i]);
				if (l_2 == null) continue;
				if (l_2.node != null && l_2.node.config != null && l_2.node.config.IsSkipLink) continue;

				// Nodes in the same row get one straight linker and nodes in the same column a
				// vertical one; any other pair gets two corner pieces, one starting at l_1 and one
				// ending at l_2.
				if (l_1.posY == l_2.posY)
				{
					l_1.linkers.Add(NewLineLink(go_mid).SetToStarter(l_1, l_2));
				}
				else if (l_1.posX == l_2.posX)
				{
					l_1.linkers.Add(NewLineLink(go_mid).SetToStarterVertical(l_1, l_2));
				}
				else
				{
					l_1.linkers.Add(NewLineLinkCorner(go_mid).SetToStarter(l_1, l_2));
					l_1.linkers.Add(NewLineLinkCorner(go_mid).SetToEnder(l_1, l_2));
				}
				l_1.RefreshLinkers();
			}
		}

		SelectorTechLine AddLine(CATechNode nd, GameObject parent)
		{
			var new_line = NewLine(parent);
			new_line.Set(nd, true);

			_lines.Add(new_line);
			// Every line's click goes to OnClickLine; ClearLines later disposes the lines through
			// the same eventManager.
			eventManager.AddEventListener(new_line, EVENT_CLICK, OnClickLine);
			return new_line;
		}

		public void FocusTo(string sTid)
		{
			if (_lines == null) return;
			// An unknown Tid finds no line, and the null then makes FocusTo a no-op.
			var line = _lines.Find(l => l.node != null && l.node.Tid == sTid);
			FocusTo(line);
		}

		public void FocusTo(SelectorTechLine ln)
		{
			if (ln == null) return;
			_count_focusing = 30;
			// Negating the node position makes go_mid move so that the node lands at its parent's
			// origin, subject to the RefreshUIPos clamp.
			_focus_x = ln.x * -1;
			_focus_y = ln.y * -1;
		}

		protected SelectorTechLine NewLine(GameObject parent)
		{
			if (_obj_org_tech_line == null) _obj_org_tech_line = (GameObject)Resources.Load("Scenes/Sim/Selector/SelectorTechLine");
			return GMonoBehaviour.Instantiate<SelectorTechLine>(_obj_org_tech_line, parent != null ? parent.transform : null, null);
		}

		protected SelectorTechLinker NewLineLink(GameObject parent)
		{
			if (_obj_org_link == null) _obj_org_link = (GameObject)Resources.Load("Scenes/Sim/Selector/SelectorTechLinker");
			return GMonoBehaviour.Instantiate<SelectorTechLinker>(_obj_org_link, parent != null ? parent.transform : null, null);
		}

		protected SelectorTechLinkerCorner NewLineLinkCorner(GameObject parent)
		{
			if (_obj_org_link_corner == null) _obj_org_link_corner = (GameObject)Resources.Load("Scenes/Sim/Selector/SelectorTechLinkerCorner");
			return GMonoBehaviour.Instantiate<SelectorTechLinkerCorner>(_obj_org_link_corner, parent != null ? parent.transform : null, null);
		}

		public override void Update()
		{
			base.Update();

			// Focus easing takes priority; otherwise, when no touch is active, the remaining drag
			// speed keeps scrolling the content.
			if (_count_focusing > 0)
			{
				_count_focusing--;
				var x_before = GUnity.x(go_mid);
				var y_before = GUnity.y(go_mid);
				GUnity.SetXY(go_mid, x_before + (_focus_x - x_before) * FOCUS_SPEED, y_before + (_focus_y - y_before) * FOCUS_SPEED);
				
			}
			else if (!GUnity.isTouching)
			{
				ProcDrag(dragSpeedX, dragSpeedY);
			}
			// Clamping every frame keeps both focus easing and drag inside the scroll limits.
			RefreshUIPos();
		}

		private void RefreshUIPos()
		{
			if (GUnity.x(go_mid) > 0) GUnity.SetX(go_mid, 0);
			if (GUnity.x(go_mid) < _scroll_left) GUnity.SetX(go_mid, _scroll_left);
			if (GUnity.y(go_mid) > _scroll_bottom + _map_h) GUnity.SetY(go_mid, _scroll_bottom + _map_h);
			if (GUnity.y(go_mid) < _scroll_top) GUnity.SetY(go_mid, _scroll_top);

			// go_bottom follows only horizontal scrolling, within the same x range as go_mid.
			if (GUnity.x(go_bottom) < _scroll_left) GUnity.SetX(go_bottom, _scroll_left);
			if (GUnity.x(go_bottom) > 0) GUnity.SetX(go_bottom, 0);

			if (tx_map_bg != null && tx_map_focus != null)
			{
				var t_h = Math.Abs(this._scroll_top - this._scroll_bottom);
				if (t_h > 0)
				{
					// Fraction of the vertical range scrolled, which moves the focus frame down
					// inside the minimap background.
					var ydiv = Math.Abs(GUnity.y(go_mid) - _scroll_top) / t_h;
					tx_map_focus.SetY((tx_map_bg.height - tx_map_focus.height) * ydiv * -1);
				}

				var t_w = Math.Abs(this._scroll_left);
				if (t_w > 0)
				{
					// With t_w 886 and go_mid at x -443, xdiv is 0.5, placing the frame at (191 -
					// 102) × 0.5 ≈ 44.5.
					var xdiv = Math.Abs(GUnity.x(go_mid)) / t_w;
					tx_map_focus.SetX((tx_map_bg.width - tx_map_focus.width) * xdiv);
				}
			}
		}

		public override void OnGDrag(Vector2 delta)
		{
			base.OnGDrag(delta);
			// Drags during focus easing are dropped so they do not fight the animation.
			if (_count_focusing > 0) return;

			ProcDrag(delta.x, delta.y);
		}

		private void ProcDrag(float fx, float fy)
		{
			GUnity.SetX(go_bottom, GUnity.x(go_bottom) + fx);
			GUnity.SetX(go_mid, GUnity.x(go_mid) + fx);
			GUnity.SetY(go_mid, GUnity.y(go_mid) + fy);
		}

		private void OnClickLine(GEvent evt)
		{
			var line = evt.GetTarget<SelectorTechLine>();
			if (line == null || line.node == null) return;

			// For an in-progress node, the click acts on the user's current research_progress: it
			// completes the research once its time has run out, otherwise it prepares a time cut.
			if(line.status == ResearchStatus.s4_progress)
			{
				var re = CAPlay.user.research_progress;
				if (re == null) return;

				if(re.remain_sec <= 0)
				{//시간 지남.
					CAUIUtil.ProcResearchComplete(re);
				}else
					CAUIUtil.TimeCutPrepare(re);

			}else ProcViewDetail(line);
		}

		private void ClearDetailView()
		{
			if (_view == null) return;
			_view.StartDispose(this.eventManager);
			_view = null;
		}

		private void ProcViewDetail(SelectorTechLine line)
		{
			var hv = CAPlay.GetHaven(Id_Haven);
			if (hv == null) return;

			ClearDetailView();

			// The detail view is built only when the screen block raises OnJobStart, so _view
			// stays null until then.
			var cbs = CAScreenBlock.New(CAPlay.trans, true);
			cbs.BringForward(true);

			eventManager.AddEventListener(cbs, "OnJobStart", (GEvent evt_screen) =>
				{
					var view = GMonoBehaviour.New<ViewTechDetail>("Scenes/Sim/View/ViewTechDetail", CAPlay.trans);
					view.window_view_position = CAUIWindow.VIEW_POSITION.CENTER;
					cbs.SetTarget(view);

					view.SetResearch(line.node.config, hv);
					view.isViewCloseButton = true;

					// The command button is shown for nodes that cannot run, lack price or are
					// executable, and it is dimmed for anything not executable.
					if (line.node.config.CannotRun || line.status == ResearchStatus.s2_no_have_price || line.status == ResearchStatus.s3_excuteable)
					{
						view.isViewCommandButton = true;
						view.SetCommandText(CAText.Get("RESEARCH_START"));
					}

					if (line.status != ResearchStatus.s3_excuteable && view.btn_command != null)
					{
						view.btn_command.alpha = 0.6f;
					}

					eventManager.AddEventListener(view, GMonoBehaviour.EVENT_DISPOSE, OnDisposeTarget);

					eventManager.AddEventListener(view, "OnCommand", OnViewCommand);


					view.StartAppear(true);
					view.BringForward(true);
					_view = view;
				});
		}

		public void OnViewCommand(GEvent evt = null)
		{
			// Status is recomputed from the config and haven instead of trusting the line's cached
			// status.
			if (_view == null || _view.config_research == null) return;
			var hv = CAPlay.GetHaven(this.Id_Haven);
			if (hv == null) return;
			var rs = _view.config_research;
			var st = CACFG_Research.GetStatus(rs, hv);
			var re = CAPlay.user.research_progress;
			// Checks run in order: another running research blocks first, then CannotRun, then
			// lack of price; only an executable status starts research, and any other status does
			// nothing.
			if (re != null)
			{
				PopBasic.Alert(string.Empty, CAText.Get("MSG_CANNOT_RESEARCH_ANOTHER_PROGRESS", re.Name));
			}
			else if (rs.CannotRun)
			{
				PopBasic.Alert(string.Empty, CAText.Get("MSG_CANNOT_RESEARCH_CANNOT_RUN"));
			}
			else if (st == ResearchStatus.s2_no_have_price)
			{
				PopBasic.Alert(string.Empty, CAText.Get("MSG_CANNOT_RESEARCH_START_NO_PRICE"));
			}
			else if (st == ResearchStatus.s3_excuteable)
			{
				// The detail view closes before any confirmation or request is made.
				ClearDetailView();

				// The war-enabling research needs an extra confirmation, and it starts only from
				// the OnYes handler.
				if (rs.Tid == CAPlayConst.TidResearchWarEnable)
				{
					var pop = PopBasic.Confirm(CAText.Get("TITLE_ALERT_ENABLE_WAR"), CAText.Get("MSG_ALERT_ENABLE_WAR"), CAText.Get("TEXT_CONFIRM"), CAText.Get("TEXT_CANCEL"), null);
					pop.SetChrImageHOI();
					eventManager.AddEventListener(pop, EVENT_DISPOSE, OnDisposeTarget);
					eventManager.AddEventListener(pop, "OnYes", (GEvent ev_yes) => { StartResearch(rs); });
				}
				else StartResearch(rs);	
			}
		}

		private void StartResearch(CACFG_Research rs)
		{
			// The name is read before the request so the toast can use it when the reply arrives.
			string s_name_rs = rs.Name;
			CAPlay.net.Req_Research_Start(rs.Tid).Add(delegate (CAWebResult wrlt)
			{
				// The toast appears only when CheckError reports no error.
				if (wrlt.CheckError(true, false)) return;
				CAToast.New(CAText.Get("RESEARCH_STARTED", s_name_rs), 240);
			});
		}

		private void OnClearTierSelector(GEvent evt = null)
		{
			if (_selector_tier == null) return;
			var hv = CAPlay.GetHaven(this.Id_Haven);
			if (hv == null) return;

			// The collapsed selector shows the count returned for argument 0, while
			// OnShowTierSelector puts per-tier counts on the individual buttons.
			var cnt = hv.GetResearchCountExcuteable(0);
			_selector_tier.SetCount(cnt);
		}

		private void OnShowTierSelector(GEvent evt = null)
		{
			if (_selector_tier == null) return;
			var hv = CAPlay.GetHaven(this.Id_Haven);
			if (hv == null) return;

			for (int i = 1; i <= _selector_tier.max_tier; i++)
			{
				var btn = _selector_tier.GetButton(i);
				// The first missing button ends the method, so later tiers get no count and the
				// selector count is not reset to 0.
				if (btn == null) return;
				var cnt = hv.GetResearchCountExcuteable(i);
				btn.SetCount(cnt, CAIndicatorNewCount.Color.orange);
			}

			_selector_tier.SetCount(0);
		}

		public void OnClickClose(GEvent evt = null)
		{
			// With a detail view open, the first close only dismisses that view; the popup itself
			// is disposed on the next close.
			if(_view != null)
			{
				ClearDetailView();
			}else
				Dispose(null);
		}
	}
}
