/*
 * Lists the haven's quests under the All, Event, Normal and Replay tabs, filtered by a tier
 * selector. It requests quest lists from the server and rebuilds the scroll lines whenever a list
 * reply arrives or the tab changes. Lines are placed in a fixed group order, and each quest
 * appears once because placed quests are removed from the working lists. Line select and command
 * events are passed on to listeners such as PopQuestList. In QUEST_START mode, selecting a line
 * also opens a detail view. Static fields keep the last tier and the last played loop quest across
 * window instances.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using static CaGameLib.CONSTANT;
using Newtonsoft.Json.Linq;
using Zenbenia;
using Zenbenia.Json;
using Zenbenia.Util;
using Zenbenia.Unity;
using CA.ServerData;
using CA.UI.Talk;

namespace CA.UI {
	public class SelectorQuest : CAUIWindow {
		public const string 	PREFAB					= "Scenes/Sim/Selector/SelectorQuest";
		public const string		EVENT_QUEST_SELECT		= "OnQuestSelect";
		public const string		EVENT_QUEST_COMMAND		= "OnQuestStart";

        public enum     TAB {
            NONE            = 0,
            ALL             = 1,
            EVENT           = 2,
            NORMAL          = 3,
            REPLAY          = 4
        }
        public enum     MODE {
			LIST_ONLY		= 0,
			QUEST_START		= 1
		}

		/// <summary>
		/// Tab slot a is tagged with TAB value a + 1, so slot 0 is ALL and slot 3 is REPLAY.
		/// </summary>
		public CAButtonToggle[]		tabs			= new CAButtonToggle[4];
        public GScrollView			scroll_view;
		public UILabel				lb_no_list;
        public UILabel              lb_list_replay;

        private List<CASD_Quest>	_quests			= new List<CASD_Quest>();
		private List<CASD_Quest>	_quests_replay	= new List<CASD_Quest>();
        private List<SelectorQuestLine> _lines		= new List<SelectorQuestLine>();
        private bool                _hasListReplay;

        /// <summary>
        /// Static fields outlive a single window. The loop quest id is pinned near the top of the
        /// list, and the two tiers restore the last tier chosen.
        /// </summary>
        private static string       __lastQuestTidLoop;
        private static int          __lastQuestTier     = -1;
        private static int          __lastUserTier      = -1;
        private CASelectorTier		_selector_tier;
        private TAB                 _tab_current;
        public MODE                 mode                = MODE.LIST_ONLY;
        private ViewQuestDetail		_view_quest;

        /// <summary>
        /// Recording a quest that does not loop, or null, clears the pin.
        /// </summary>
        public static void SetLastPlayQuest(CASD_Quest qd) {
            __lastQuestTidLoop  = null;
            if (qd != null && qd.IsLoop) {
                __lastQuestTidLoop  = qd.Tid;
            }
        }

		public override void Awake() {
			base.Awake ();

			// CAWindow
			this.SetAppearPos(64);

            for (int a = 0; a < tabs.Length; a++) {
                CAButtonToggle tb = tabs[a];
                if (tb == null) continue;
                tb.button_id_enum = (TAB)(a + 1);
                eventManager.AddEventListener(tb, EVENT_CLICK, (GEvent ev) => {
                    CAButtonToggle tbtn = ev.GetTarget<CAButtonToggle>();
                    // A button without a TAB tag falls back to ALL.
                    tab_current = (tbtn.button_id_enum is TAB) ? (TAB)tbtn.button_id_enum : TAB.ALL;
                });
            }
            // The starting value is NONE, so this assignment counts as a change and triggers an
            // initial refresh before any list has arrived.
            tab_current = TAB.ALL;

            eventManager.AddEventListener(CAPlay.net, "OnWebResponse", OnRecvWebData);

            CAHaven hv = CAPlay.view_haven;
            if (hv == null) return;

            // __lastQuestTier starts at -1, so the first open uses the user's tier. If the user's
            // tier has changed since it was last seen, the remembered tier resets to it. For
            // example, a remembered tier of 2 with the user going from tier 3 to 4 becomes 4.
            if (__lastQuestTier < 1) __lastQuestTier = CAPlay.user.tier;
            if (__lastUserTier != CAPlay.user.tier) {
                __lastUserTier = CAPlay.user.tier;
                __lastQuestTier = __lastUserTier;
            }

            _selector_tier = GMonoBehaviour.New<CASelectorTier>("UICommon/Component/CASelectorTier", transform);
            _selector_tier.transform.localPosition = new Vector2(118f, -248f);
            _selector_tier.SetSelectedTier(__lastQuestTier);
            // A tier change marks the replay list as stale and requests the normal list for the
            // new tier.
            eventManager.AddEventListener(_selector_tier, "OnChagenTier", (GEvent ev) => {
                _hasListReplay = false;
                __lastQuestTier = _selector_tier.tier;
				CAPlay.net.Req_Quest_List (_selector_tier.tier);
            });
			CAPlay.net.Req_Quest_List (_selector_tier.tier);

            CAScrollbar scb = GMonoBehaviour.New<CAScrollbar>("UICommon/Component/CAScrollbar", scroll_view.transform);
            scb.SetXY(377f, -240f);
            scb.bar_size = 460;
            scroll_view.scroll_bar = scb;
		}

        int selected_tier {
            get {
                return (_selector_tier != null) ? _selector_tier.tier : 0;
            }
        }

        TAB tab_current {
            get {
                return _tab_current;
            }
            set {
                // OnChangeTab runs only on a real change, so clicking the tab that is already
                // active does nothing.
                bool bChange = (_tab_current != value);
                _tab_current = value;
                if (bChange) OnChangeTab();
            }
        }

        void OnChangeTab() {
            // button tab.
            if (tabs != null)
                foreach (CAButtonToggle tb in tabs)
                    tb.isOn = _tab_current.Equals(tb.button_id_enum);

            lb_list_replay.SetActive(_tab_current == TAB.REPLAY);
            // The replay list is fetched lazily, once per tier. Its reply calls OnChangeTab again,
            // which then refreshes because the flag is already set.
            if (_tab_current == TAB.REPLAY && !_hasListReplay) {
                _hasListReplay = true;
                CAPlay.net.Req_Quest_Replay_List(_selector_tier.tier);
            } else {
                RefreshList();
            }
        }
        
        /// <summary>
        /// Rebuilds the target list from the JSON array. An entry whose Tid repeats replaces the
        /// earlier one, and the list is then reversed. For example, the server order [A, B, A']
        /// gives [B, A'] and then [A', B].
        /// </summary>
        private void OnRecvQuestList(CAWebResult wrlt, PACKET_CODE pc, List<CASD_Quest> arr, bool bIsReplay) {
            if (wrlt.CheckError()) return;

            string key = GString.EnumToString(pc);
			JToken jd_arr = GJSConvert.FirstTokenInTree(wrlt.result, key);
			if (jd_arr == null || jd_arr.Type != JTokenType.Array) return ;

			arr.Clear();
			JArray jd_list = (JArray)jd_arr;
			for (int i = 0; i < jd_list.Count; i++) {
				CASD_Quest qd	= new CASD_Quest(jd_list[i], bIsReplay);
                arr.RemoveAll((CASD_Quest qt) => { return (qt.Tid == qd.Tid); } );
				arr.Add(qd);
			}
            arr.Reverse();
            OnChangeTab();
        }

		public void OnRecvWebData(GEvent evt) {
			CAWebResult webrlt = evt.GetValue<CAWebResult>();
			if (webrlt == null) return;

			switch (webrlt.request_code) {
				case CANet.REQ.QUEST_LIST :
					OnRecvQuestList(webrlt, PACKET_CODE.QUEST_FULL, _quests, false);
					break;
                case CANet.REQ.QUEST_REPLAY_LIST:
                    OnRecvQuestList(webrlt, PACKET_CODE.QUEST_REPLAY_FULL, _quests_replay, true);
                    break;
                // The list is rebuilt from the cached quests without a new request.
                case CANet.REQ.RESEARCH_COMPLETE :
                    RefreshList();
					break;
			}
		}

		private void ClearLines() {
			if (_lines == null) return;

			if (scroll_view != null) {
				scroll_view.ClearLines(eventManager);
			}

			_lines.Clear();
		}

		/// <summary>
		/// Rebuilds all lines from the cached lists. Lines are grouped in this order: playable
		/// main, unplayable main, pinned loop quest, main-end marker, playable event, and then each
		/// tier from highest to lowest, with playable quests first.
		/// </summary>
		public void RefreshList() {
			ClearLines();

			CAHaven hv = CAPlay.view_haven;
			if (hv == null) return ;

			UnityEngine.GameObject objLine = Resources.Load("Scenes/Sim/Selector/SelectorQuestLine") as UnityEngine.GameObject;

            List<CASD_Quest> arr_q = (tab_current == TAB.REPLAY) ? _quests_replay : _quests;
			if (arr_q != null && arr_q.Count > 0) {
                if (_tab_current == TAB.REPLAY) {
                    // AddLines removes entries as it places them, so the replay list is copied to
                    // keep the cache intact.
                    arr_q = arr_q.ToList<CASD_Quest>();
                    int i_tier_max = arr_q.Max<CASD_Quest>((q) => { return q.Tier; });
                    for (int i = i_tier_max; i > 0; i--) {
                        AddLines(objLine, arr_q, null, true, i);
                    }
                } else {
                    int i_sel_tier = selected_tier;

                    List<CASD_Quest>    arr_in_play = new List<CASD_Quest>();
                    List<CASD_Quest>    arr_no_play = new List<CASD_Quest>();

                    int i_tier_max = arr_q.Max<CASD_Quest>((q) => { return q.Tier; });
                    foreach (CASD_Quest q in arr_q) {
                        // Quests above the selected tier are hidden. A selected tier of 0 disables
                        // this filter.
                        if (i_sel_tier > 0 && q.Tier > i_sel_tier) continue;

                        switch (_tab_current) {
                            case TAB.ALL:
                                break;
                            case TAB.EVENT:
                                if (!q.isEvent) continue;
                                break;
                            case TAB.NORMAL:
                                if (!q.isNormal) continue;
                                break;
                        }

                        // play 
                        ((hv.CheckQuestStart(q)) ? arr_in_play : arr_no_play).Add(q);
                    }

                    AddLines(objLine, arr_in_play, "main", true);
                    AddLines(objLine, arr_no_play, "main", false);

                    // The pin is looked up after the main lines have been placed. A loop quest
                    // already shown in the main group is therefore not shown twice.
                    CASD_Quest qd_top = (__lastQuestTidLoop != null) ? arr_in_play.Find((q) => { return (q.Tid == __lastQuestTidLoop); }) : null;
                    if (qd_top != null) {
                        arr_in_play.Remove(qd_top);
                        AddLine(objLine, qd_top, true);
                    }
                    // AddLines always skips the main-end marker, so this is the only place it is
                    // added, and only when it is playable.
                    CASD_Quest qd_end = arr_in_play.Find((q) => { return (q.Tid == CAPlayConst.TidQuestMainEnd); });
                    if (qd_end != null) {
                        AddLine(objLine, qd_end, true);
                    }

                    AddLines(objLine, arr_in_play, "event", true);

                    for (int i = i_tier_max; i > 0; i--) {
                        AddLines(objLine, arr_in_play, null, true, i);
                        AddLines(objLine, arr_no_play, null, false, i);
                        // Stops the tier loop early once every quest has been placed.
                        if (arr_in_play.Count <= 0 && arr_no_play.Count <= 0) break;
                    }
                }
            }
            scroll_view.ResetPosition(true, 4);
            lb_no_list.SetActive(scroll_view.CountLine <= 0);
		}

        /// <summary>
        /// Moves matching quests from arr into lines, removing each one in place. An i_tier of 0
        /// matches any tier, and a null type matches any group. The i-- step and the il refresh
        /// keep the index valid. For example, [X(t2), Y(t1), Z(t2)] with tier 2 places X and Z and
        /// leaves [Y].
        /// </summary>
        private void AddLines(UnityEngine.GameObject obj_line, List<CASD_Quest> arr, string type, bool bPlayable, int i_tier = 0) {
            if (arr == null) return;
            for (int i = 0, il = arr.Count; i < il; i++) {
                CASD_Quest q = arr[i];

                if (i_tier > 0 && q.Tier != i_tier) continue;
                if (type != null && q.QuestGroup != type) continue;
                if (q.Tid == CAPlayConst.TidQuestMainEnd) continue;

                arr.RemoveAt(i);
                AddLine(obj_line, q, bPlayable);
                i--;
                il = arr.Count;
            }
        }
		private void AddLine(UnityEngine.GameObject obj_line_original, CASD_Quest q, bool bPlayable) {
            SelectorQuestLine line = GMonoBehaviour.Instantiate<SelectorQuestLine>(
                obj_line_original, scroll_view.transform);

            scroll_view.AddLine(line, false);
            line.SetQuest(q, bPlayable);

            eventManager.AddEventListener(line, EVENT_QUEST_SELECT, OnQuestSelect);
			eventManager.AddEventListener(line, EVENT_QUEST_COMMAND, OnQuestCommand);

            _lines.Add(line);

            // In QUEST_START mode, each line's command button gets the prepare-start label.
            switch (mode) {
                case MODE.QUEST_START:
                    line.SetCommandButtonText(CAText.Get("QUEST_PREPARE_START"));
                    break;
            }
        }

		/// <summary>
		/// Only one line is selected at a time. In QUEST_START mode, only the selected line shows
		/// its command button.
		/// </summary>
		private void OnQuestSelect(GEvent evt) {
			SelectorQuestLine line = evt.GetTarget<SelectorQuestLine>();
			CASD_Quest qd = evt.GetValue<CASD_Quest>();
			if (line == null || qd == null) return ;

			// lines
			if (_lines == null) return ;
			foreach (SelectorQuestLine ln in _lines) {
				ln.isSelected = (ln == line);
				if (mode == MODE.QUEST_START)
					ln.isViewCommandButton = (ln == line);
			}

			// View Detail
			if (mode == MODE.QUEST_START) {
				CreateViewDetail();
				_view_quest.SetQuest(qd);
                _view_quest.StartAppear();
			}

			// event
			this.dispatchEvent<CASD_Quest>(EVENT_QUEST_SELECT, qd);
		}

		// Create View Detail.
		private void CreateViewDetail() {
			// The detail view is created once and reused. It is parented beside this window and
			// stored as window_sub.
			if (_view_quest != null) return ;

			window_sub			= _view_quest = GMonoBehaviour.New<ViewQuestDetail>("Scenes/Sim/View/ViewQuestDetail", transform.parent);
			_view_quest.window_view_position = this.GetNextViewPosition();
			GNGUI.BringForward(_view_quest, true);
		}

        /// <summary>
        /// Passes the line's command upward unchanged. PopQuestList listens for it to begin the
        /// start flow.
        /// </summary>
        private void OnQuestCommand(GEvent evt) {
			SelectorQuestLine line = evt.GetTarget<SelectorQuestLine>();
			CASD_Quest qd = evt.GetValue<CASD_Quest>();
			if (line == null || qd == null) return ;

			// event
			this.dispatchEvent<CASD_Quest>(EVENT_QUEST_COMMAND, qd);
		}
	}
}
