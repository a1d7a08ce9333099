/*
 * Shows the quest-start popup for the haven that is in view when it opens, and takes the player
 * from choosing a quest to sending the start request. Init asks for the haven's quest, haven and
 * item data, and builds a SelectorQuest when the reply comes in. That selector's quest command
 * sends control into OnQuestCommand. Quests that need no act start at once after a cost check. All
 * other quests open a SelectorShip, and the chosen ships go through ProcStartQuest's chain of
 * confirmation popups and then StartQuest. The fields _selected_quest, _sel_ship and _isPrepareAct
 * carry state between these asynchronous callbacks.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using static CaGameLib.CONSTANT;
using Newtonsoft.Json.Linq;
using Zenbenia;
using Zenbenia.Json;
using Zenbenia.Util;
using Zenbenia.Unity;
using CA.ServerData;
using CA.UI.Talk;

namespace CA.UI {
	public class PopQuestList : GMonoBehaviour {
		public const string PREFAB = "Scenes/Sim/Pop/PopQuestList";

		public UILabel					lb_title;
		public CAButton					btn_close;
		public UITexture				tx_bg;

		/// <summary>
		/// Read once in Awake from CAPlay.view_haven_Id, so every later request and check in this
		/// popup uses the haven that was in view when it opened.
		/// </summary>
		private long			        Id_Haven;
        private SelectorQuest			_sel_quest;
		private SelectorShip			_sel_ship;
		private CASD_Quest				_selected_quest;

        /// <summary>
        /// Set by the web-response handler and acted on in Update, so disposal happens on the next
        /// frame update rather than inside the network event dispatch.
        /// </summary>
        private bool                    _isDisposeNextFrame;
		/// <summary>
		/// Blocks StartQuest from sending a second start request while one is pending. It is
		/// cleared only on an error result or a missing act-enter block, and stays set after a
		/// successful start.
		/// </summary>
		private bool					_isPrepareAct;

		public override void Awake() {
			base.Awake ();
			CAPlay.rsc.SetTexture(tx_bg, "Etc/bg_fleet_quest_blured.jpg");

			Id_Haven = CAPlay.view_haven_Id;
			eventManager.AddEventListener(btn_close, EVENT_CLICK, OnClickClose);
		}

		/// <summary>
		/// Must run after creation. The quest selector is built only when the haven-info reply
		/// comes back, not inside this call.
		/// </summary>
		public void Init() {
            CAUISimTalkChecker.New(CASD_Script.MENU.quest);

			CAPlay.net.Req_Haven_Info (Id_Haven, new DB_DATA_TYPE [] {
				DB_DATA_TYPE.QUEST,
				DB_DATA_TYPE.HAVEN,
				DB_DATA_TYPE.HOL_ITEM
			}).Add (new CAWebResultCallBack ( (CAWebResult wrlt) => {
                // Disposes a selector left by an earlier Init before creating the new one, so that
                // two quest selectors are never stacked.
                if (_sel_quest != null) {
                    _sel_quest.Dispose();
                }
                _sel_quest = null;
				_sel_quest = GMonoBehaviour.New<SelectorQuest> (SelectorQuest.PREFAB, transform);
				_sel_quest.mode = SelectorQuest.MODE.QUEST_START;
				GNGUI.BringForward (_sel_quest, true);
				_sel_quest.StartAppear();
				// Quest commands from the selector are the entry point for the whole start flow
				// below.
				eventManager.AddEventListener(_sel_quest, SelectorQuest.EVENT_QUEST_COMMAND, OnQuestCommand);
			}));

			// Receives every web response. Only a WORK_BUILD_NEW response is acted on, by
			// scheduling this popup for disposal.
			eventManager.AddEventListener(CAPlay.net, "OnWebResponse", OnRecvWebData);
		}

		public void OnRecvWebData(GEvent evt) {
			CAWebResult webrlt = evt.GetValue<CAWebResult>();
			if (webrlt == null) return;

			switch (webrlt.request_code) {
                case CANet.REQ.WORK_BUILD_NEW:
                    _isDisposeNextFrame = true;
                    break;
            }
		}

		public override void Update() {
			base.Update ();
            if (_isDisposeNextFrame) {
                Dispose();
            }
		}

		/// <summary>
		/// While a ship selector exists, close is passed on to its back handler. Only when no ship
		/// selector exists does the popup dispose itself.
		/// </summary>
		public void OnClickClose(GEvent evt = null) {
            if (_sel_ship != null) {
                _sel_ship.OnBackbutton();
            }
            else {
                Dispose();
            }
        }

        private void OnQuestCommand(GEvent ev) {
			CASD_Quest qd = ev.GetValue<CASD_Quest>();
			if (qd == null) return;

            // quest main end.
            if (qd.Tid == CAPlayConst.TidQuestMainEnd) {
                PopBasic.Alert(null, CAText.Get("MSG_QUEST_MAIN_END"));
                return;
            }

            // if quest is not require select ship. ask cost.
            if (qd.NoAct) {
                QuestCostChecker checker = new QuestCostChecker();
                checker.addEventListener("OnStart", (GEvent evt_start) => {
                    List<CAWebResultCallBack> arr_wrlt;
                    if (qd.isReplay)
                        arr_wrlt = CAPlay.net.Req_Quest_Replay_Start(qd.Tid);
                    else
                        arr_wrlt = CAPlay.net.Req_Quest_Start(qd.Tid);                    
                    arr_wrlt.Add(new CAWebResultCallBack((CAWebResult wrlt) => {
                        // On an error result the popup stays open and no talk or reward is shown.
                        if (wrlt.CheckError(false)) {
                            return;
                        }

                        CASD_ActResult atrlt = null;
                        // The reply may carry an ACT_PLAY_RESULT block. When it is present, it is
                        // parsed so that the reward popup can be shown.
                        JToken jd = GJSConvert.FirstTokenInTree(wrlt.result, GString.EnumToString(PACKET_CODE.ACT_PLAY_RESULT));
                        if (jd != null)
                            atrlt = new CASD_ActResult(jd);

                        string script = qd.GetScriptAtStart();
                        // If the quest has a start script, the reward popup waits until that talk
                        // is disposed. Without a script, the reward popup opens at once.
                        if (!string.IsNullOrEmpty(script)) {
                            CATalk talk		= CATalk.New(script);
                            talk.addEventListener(EVENT_DISPOSE, (GEvent evt_end_talk) => {
                                if (atrlt != null)
                                    PopReward.New(atrlt, true).SetFrameForDispose(0).FinalizePop();
                            });
                        }
                        else if (atrlt != null)
                            PopReward.New(atrlt, true).SetFrameForDispose(0).FinalizePop();

                        // The popup disposes right after handling the reply, without waiting for
                        // the talk to end.
                        Dispose();
                    }));
                });
                checker.CheckQuestCost(Id_Haven, qd, true);
                return;
            }

			// if quest is require select ship. ask select ship first.
			QuestCostChecker c = new QuestCostChecker();
			c.addEventListener("OnStart", (GEvent evt_start) => {
				// Stored for ProcStartQuest and StartQuest, which run later from ship-selector
				// events.
				_selected_quest = qd;
                // The ship selector is built and configured only once. A later quest command
                // replaces _selected_quest but keeps the existing selector and its settings.
                if (_sel_ship == null) {
                    CAUISimTalkChecker.New(CASD_Script.MENU.quest_ship);

                    this.CreateSelectorShip(qd.MaxShip);
                    _sel_ship.UseFatigue = qd.UseFatigue;
                    _sel_ship.LimitAgent = qd.LimitAgent;
                    _sel_ship.AgentMin = qd.AgentMin;
                    _sel_ship.RefreshList();

                    // The quest list is hidden while ships are chosen. The OnStartDispose handler
                    // in CreateSelectorShip brings it back.
                    if (_sel_quest != null) _sel_quest.StartDisappear();

                    GNGUI.SetText(lb_title, CAText.Get("POP_TITLE_QUEST_SELECT_SHIP", qd.Name));
                }
            });
			c.CheckQuestCost(Id_Haven, qd, false);
		}

        /// <summary>
        /// A quest allowing at most one ship uses single-click selection. For example, a MaxShip of
        /// 3 switches the selector to multi-select with a limit of 3 and an ACT_START button.
        /// </summary>
        private void CreateSelectorShip(int i_max_ship) {
            _sel_ship = SelectorShip.New(Id_Haven, transform);
			_sel_ship.mode = ViewListShip.LIST_MODE.act_start_single;
			GNGUI.BringForward (_sel_ship, true);
			_sel_ship.StartAppear();

            if (i_max_ship <= 1)
                eventManager.AddEventListener(_sel_ship, "OnShipCommand", OnShipCommand);
            else {
                _sel_ship.SetToMultiSelect(CAText.Get("ACT_START"), i_max_ship);
                eventManager.AddEventListener(_sel_ship, "OnShipSelectMulti", OnShipSelectMulti);
            }
            // When the ship selector starts disposing, the quest list reappears and the title
            // reverts to the plain quest title.
            eventManager.AddEventListener(_sel_ship, "OnStartDispose", (GEvent ev) => {
                if (_sel_quest != null)
                    _sel_quest.StartAppear();

                GNGUI.SetText(lb_title, CAText.Get("POP_TITLE_QUEST"));
            });
        }

		/// <summary>
		/// The single ship is wrapped in a list so that both selection modes share ProcStartQuest.
		/// </summary>
		private void OnShipCommand(GEvent evt) {
            CAUO_Ship sh = evt.GetValue<CAUO_Ship>();
            if (sh == null) return;

            List<CAUO_Ship> __lst = new List<CAUO_Ship>();
            __lst.Add(sh);

            this.ProcStartQuest(__lst, true, true, true);
		}

        private void OnShipSelectMulti(GEvent evt) {
            List<CAUO_Ship> sh = evt.GetValue<List<CAUO_Ship>>();
            if (sh == null) return;

            this.ProcStartQuest(sh, true, true, true);
        }

        /// <summary>
        /// Runs up to three confirmation checks in order: inventory space, reward stacks, then ship
        /// power. A Yes on any popup calls this method again with that check and all earlier ones
        /// turned off. For example, Yes on the inventory popup calls (false, true, true), Yes on
        /// the stack popup calls (false, false, true), and Yes on the power popup calls (false,
        /// false, false), which reaches StartQuest.
        /// </summary>
        private void ProcStartQuest(List<CAUO_Ship> sh, bool bCheckInven, bool bCheckUserItem, bool bCheckPower)
        {
            if (_selected_quest == null) return;
            CAHaven hv = CAPlay.GetHaven(Id_Haven);
            if (hv == null) return;

            // Warns when two or fewer free slots remain. With limit_item 50, holding 48 items
            // triggers the popup and holding 47 does not.
            if (bCheckInven && hv.items.Count >= hv.limit_item - 2) {
                PopBasic ppc = PopBasic.Confirm(
                    CAText.Get("TITLE_CONFIRM_QUEST_INVEN_FULL"),
                    CAText.Get("MSG_CONFIRM_QUEST_INVEN_FULL", hv.items.Count, hv.limit_item)
                );
                ppc.SetChrImageHOI();
                eventManager.AddEventListener(ppc, EVENT_DISPOSE, OnDisposeTarget);
                eventManager.AddEventListener(ppc, "OnYes", (GEvent evt_yes) => {
                    ProcStartQuest(sh, false, true, true);
                });
                return;
            }

            if (bCheckUserItem) {
                // if user item has reward.
                List<CATIDCount> items_over = new List<CATIDCount>();
                // Flags each fixed reward whose count would push a held item past its maximum
                // stack. With 98 held, MaxStackCount 99 and a reward of 3, the total is 101, so
                // that reward is flagged. Rewards for items the user does not hold are skipped.
                if (_selected_quest.Reward_Fix_TidCounts != null) {
                    foreach (CATIDCount ct in _selected_quest.Reward_Fix_TidCounts) {
                        CAUO_Item user_item = CAPlay.user.items_user.Find((CAUO_Item itt) => { return (itt.Tid == ct.tid); });
                        if (user_item == null) continue;
                        if (user_item.item_count + ct.count > user_item.config_item.MaxStackCount)
                            items_over.Add(ct);
                    }
                }
                if (items_over.Count > 0) {
                    // ask keep item over stack or not.
                    CAPopFactory pf = new CAPopFactory(
                        CAText.Get("TITLE_CONFIRM_QUEST_USER_ITEM_FULL"),
                        CAText.Get("MSG_CONFIRM_QUEST_USER_ITEM_FULL", hv.items.Count, hv.limit_item)
                    );
                    foreach (CATIDCount d in items_over) {
                        pf.AddIcon(d.tid, d.count);
                    }
                    PopBasic ppc = pf.EndWithConfirm();
                    ppc.SetChrImageHOI();
                    eventManager.AddEventListener(ppc, EVENT_DISPOSE, OnDisposeTarget);
                    eventManager.AddEventListener(ppc, "OnYes", (GEvent evt_yes) => {
                        ProcStartQuest(sh, false, false, true);
                    });
                    return;
                }
            }

            // Skipped when the quest has no BattleScore. Otherwise the summed power of the chosen
            // ships must reach BattleScore; falling short asks for confirmation.
            if (bCheckPower && _selected_quest.BattleScore > 0) {
                long l_power = (hv != null) ? hv.GetShipTotalPower(sh) : 0;
                if (l_power < _selected_quest.BattleScore) {
                    PopBasic ppc = PopBasic.Confirm(
                        CAText.Get("TITLE_CONFIRM_QUEST_TO_HARD"),
                        CAText.Get("MSG_CONFIRM_QUEST_TO_HARD", _selected_quest.BattleScore, l_power)
                    );
                    ppc.SetChrImageHOI();
                    eventManager.AddEventListener(ppc, EVENT_DISPOSE, OnDisposeTarget);
                    eventManager.AddEventListener(ppc, "OnYes", (GEvent evt_yes) => {
                        ProcStartQuest(sh, false, false, false);
                    });
                    return;
                }
            }

            StartQuest(sh);
        }

        /// <summary>
        /// Runs the confirming cost check. Once the checker fires OnStart, this sends the start
        /// request with the chosen ship ids, and the act is prepared from the reply.
        /// </summary>
        private void StartQuest(List<CAUO_Ship> sh) {
			if (sh == null) return;
			if (_selected_quest == null) return;

			// A start already in flight makes any further call here do nothing.
			if (_isPrepareAct) return;

            List<long> arr_ids = CAUO_Ship.GetIds (sh);
			QuestCostChecker checker = new QuestCostChecker();
			checker.addEventListener("OnStart", (GEvent evt_start) => {
				_isPrepareAct = true;
				List<CAWebResultCallBack> arr_wrlt;
				if (_selected_quest.isReplay)
					arr_wrlt = CAPlay.net.Req_Quest_Replay_Start(_selected_quest.Tid, arr_ids);
				else
					arr_wrlt = CAPlay.net.Req_Quest_Start(_selected_quest.Tid, arr_ids);
				arr_wrlt.Add(new CAWebResultCallBack((CAWebResult wrlt) => {
					if (wrlt.CheckError(false)) {
						_isPrepareAct = false;
						return;
					}

                    // A reply with no quest act-enter data clears the pending flag so the player
                    // can try again.
                    CASD_ActEnter aer = CASD_ActEnter.Get(wrlt.result, CASD_ActEnter.ACT_TYPE.quest);
                    if (aer == null) {
                        _isPrepareAct = false;
                        return;
                    }

                    // Only non-replay quests are recorded. SetLastPlayQuest keeps the quest only
                    // when it loops.
                    if (!_selected_quest.isReplay)
                        SelectorQuest.SetLastPlayQuest(_selected_quest);

                    string script = _selected_quest.GetScriptAtStart();
					if (!string.IsNullOrEmpty(script)) {
						CATalk talk		= CATalk.New(script);
						talk.addEventListener(EVENT_DISPOSE, (GEvent ev_end_talk) => {
                            // With a start script, preparedAct is set only after the talk is
                            // disposed. Without one, it is set at once. The popup itself is not
                            // disposed on this path.
                            CAPlay.preparedAct = aer;
                        });
					}
					else {
                        CAPlay.preparedAct = aer;
                    }
                }));
			});
			checker.CheckQuestCost(Id_Haven, _selected_quest, true);
		}

        /// <summary>
        /// Fires OnStart only when the quest has no attached cost, or when the haven can pay it
        /// and, if confirmation was asked for, the player pressed Yes. An unaffordable cost shows
        /// an alert and fires nothing. A new checker is created for each check.
        /// </summary>
        class QuestCostChecker : Zenbenia.Unity.EventDispatcher {
            public const string 	EVENT_START			= "OnStart";

            public void CheckQuestCost(long l_id_haven, CASD_Quest qd, bool bWithConfirm) {
				if (qd == null) return;

				// check Cost
				if (qd.Cost != null && qd.Cost.rowCountAttach > 0) {
					CAHaven hv = CAPlay.GetHaven (l_id_haven);
					if (!hv.CheckRequirePriceAttach (qd.Cost)) {
						CAPopFactory pf = new CAPopFactory (
							CAText.Get ("TITLE_ACT_CANNOT_START"),
							CAText.Get ("MSG_ACT_CANNOT_START_COST"));
						pf.AddIconsAttach (qd.Cost);
						pf.EndWithAlert ();
						return ;
					}
					// The confirm popup lists the cost icons. Only Yes fires OnStart; any other
					// close leaves the start untouched.
					if (bWithConfirm) {
						CAPopFactory pf = new CAPopFactory (
							string.Empty,
							CAText.Get ("MSG_ACT_START_COST_CONFIRM"));
						pf.AddIconsAttach (qd.Cost);
						PopBasic ppc = pf.EndWithConfirm ();
						ppc.addEventListener ("OnYes", (GEvent evt) => {
							dispatchEvent (EVENT_START);
						});
                    }
					else {
						dispatchEvent (EVENT_START);
					}
                }
				else {
					dispatchEvent (EVENT_START);
				}
            }
        }
    }
}
