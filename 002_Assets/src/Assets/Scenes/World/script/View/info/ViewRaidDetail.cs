/*
 * Shows one raid's detail. Set fills the name, tier, description and image from a CASD_Raid and
 * asks the server for the raid ranking. OnRecvRaidDetail turns that ranking into ranked lines, an
 * achievement percentage and the reward list. Update redraws the remaining time every frame while
 * a raid is set. The start button checks challenge points and opens a ship selector in single or
 * multi-select mode, depending on the raid's ship limit. The chosen ship ids go to ProcStartRaid,
 * which sends the start request once and stores the returned act entry on CAPlay.
 */
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json.Linq;
using Zenbenia.Util;
using Zenbenia.Json;
using Zenbenia.Unity;
using Zenbenia.Unity.IO;
using CaGameLib;
using CA.App;
using CA.ServerData;

namespace CA.UI.World
{
    public class ViewRaidDetail : GMonoBehaviour
    {
        public const string PREFAB = "Scenes/World/ui/ViewRaidDetail";

        public CAButton btn_close;

        public UILabel lb_tier;
        public UILabel lb_name;
        public UITexture tx_img;
        public UILabel lb_desc;

        public ViewListItem list_view_reward;

        public GScrollView list_view_rank;
        public UILabel lb_no_list_rank;

        public UILabel lb_rate_achive;
        public UILabel lb_remain_time;

        public CAButton btn_start;

        /// <summary>
        /// Assigned by Set. Update, the ranking handler and the start flow all read it, and the
        /// ranking math dereferences it without a null check, so Set must run before the reply
        /// arrives.
        /// </summary>
        public CASD_Raid raid { get; private set; }
        /// <summary>
        /// Blocks a second start request; see ProcStartRaid.
        /// </summary>
        bool _isPrepareAct;

        public override void Start()
        {
            base.Start();

            eventManager.AddEventListener(btn_close, EVENT_CLICK, delegate (GEvent evt)
            {
                Dispose();
            });

            eventManager.AddEventListener(btn_start, EVENT_CLICK, OnClickStartRaid);
        }

        public void Set(CASD_Raid rd)
        {
            raid = rd;
            GNGUI.SetText(lb_tier, rd.Tier);
            GNGUI.SetText(lb_name, rd.Name);
            GNGUI.SetText(lb_desc, rd.Desc);
            if (!string.IsNullOrEmpty(rd.FileImgDetail))
            {
                // The tint turns white only after a texture has actually loaded. tx_img is checked
                // again in case the widget is gone by the time the load finishes.
                CAPlay.rsc.SetTextureFullPath(tx_img, rd.PathImgDetail, delegate (GLoaderTexture gtx)
                {
                    if (!gtx.hasTexture)
                        return;
                    if (tx_img != null) tx_img.color = Color.white;
                });
            }
            // The ranking reply arrives later in OnRecvRaidDetail, which needs raid to be set
            // already.
            CAPlay.net.Req_World_Rank(rd.Id).Add(OnRecvRaidDetail);
        }

        public override void Update()
        {
            base.Update();
            if (raid != null)
            {
                // Recomputed every frame from the server clock so the countdown stays current.
                int sec = CAPlay.GetRemainSecServerTime(raid.ExpireDt);
                GNGUI.SetText(lb_remain_time, CAG.FormatTimeSimple(sec));
            }
        }

        public void OnRecvRaidDetail(CAWebResult wrlt)
        {
            wrlt.CheckError();

            // Old lines are cleared first so that repeated replies do not stack up.
            list_view_rank.ClearLines(eventManager);

            int contribution_sum = 0;
            JArray arr_json = GJSConvert.FirstArrayInTree(wrlt.result, GString.EnumToString(CONSTANT.PACKET_CODE.RAID_RANGKING_FULL));
            if (arr_json != null)
            {
                RaidRankLine line;
                List<RaidRankLine> lst = new List<RaidRankLine>();
                for (int i = 0, iLen = arr_json.Count; i < iLen; ++i)
                {
                    var v_json = arr_json[i];

                    int contribution = GJSConvert.To<int>(v_json, "Score", ' ');
                    JToken user_json = GJSConvert.GetObject(v_json, "User");

                    // A player's share of the raid's target contribution, truncated: for example,
                    // Score 250 against raid.Contribution 1000 gives 25.
                    int rate = (int)(((double)contribution / raid.Contribution) * 100);

                    // Entries with a zero or negative score are skipped and count toward neither
                    // the sum nor the ranks.
                    if (contribution <= 0)
                        continue;

                    contribution_sum += contribution;

                    var user_simple = CAUserSimple.CreateSimple(user_json);
                    line = New<RaidRankLine>("Scenes/World/ui/RaidRankLine", null);
                    line.Init(user_simple, contribution, rate);
                    lst.Add(line);
                }

                // Ranks follow the order the server sent, since no sorting happens here, so rank 1
                // is the first entry with a positive score.
                for(int i=0, iLen = lst.Count; i<iLen; ++i)
                {
                    line = lst[i];
                    line.SetRank(i + 1);
                    list_view_rank.AddLine(line);
                }
            }

            // The empty-list label shows when no positive score was received, including when the
            // array is absent.
            GUnity.SetActive(lb_no_list_rank, list_view_rank.CountLine <= 0);

            // Uses the same formula on the summed scores: scores of 250 and 500 against 1000 show
            // 75%. There is no cap, so sums above the target show more than 100%.
            int rate_archive = (int)(((double)contribution_sum / raid.Contribution) * 100);
            GNGUI.SetText(lb_rate_achive, string.Format("{0}%", rate_archive));

            CATIDCount[] rewards = raid.rewards;
            if (list_view_reward != null)
            {
                list_view_reward.ClearLines();
                // Rewards are for display only, with no buttons and no double-click selection, and
                // each tid is added with count 0.
                list_view_reward.isViewButton = false;
                list_view_reward.isSelectWithDoubleClick = false;
                if (rewards != null)
                {
                    for (int i = 0, iLen = rewards.Length; i < iLen; ++i)
                    {
                        list_view_reward.AddLine(rewards[i].tid, 0);
                    }
                }
                // The scroll is reset so the reward list starts at the top.
                if (list_view_reward.list_view != null)
                    list_view_reward.list_view.ResetPosition(true);
            }
        }

        void OnClickStartRaid(GEvent evt)
        {
            if (raid == null)
                return;

            // With no challenge points left, the player is told so and no selector opens.
            if (CAPlay.user.ChanllengePoint <= 0)
            {
                CAUIUtil.DisplayChallengePointZero();
                return;
            }

            var sel_sh = SelectorShip.New(CAPlay.view_haven_Id, CAPlay.trans);
            sel_sh.mode = ViewListShip.LIST_MODE.act_start_single;
            GNGUI.BringForward(sel_sh, true);
            sel_sh.StartAppear(true);
            sel_sh.RefreshList();
            eventManager.AddEventListener(sel_sh, EVENT_DISPOSE, OnDisposeTarget);
            sel_sh.AgentMin = raid.AgentMin;

            // A limit of one or less uses the selector's single-ship command event; otherwise
            // multi-select caps the selection at MaxShip.
            if (raid.MaxShip <= 1)
            {
                eventManager.AddEventListener(sel_sh, "OnShipCommand", delegate (GEvent evt_ship_select)
                {
                    var sh = evt_ship_select.GetValue<CAUO_Ship>();
                    if (sh == null)
                        return;
                    if (sel_sh != null)
                    {
                        // Listeners registered for the selector are dropped before it is disposed,
                        // so disposing it here does not also reach OnDisposeTarget.
                        eventManager.RemoveEventListener(sel_sh);
                        sel_sh.Dispose();
                    }
                    var lst = new List<long>();
                    lst.Add(sh.Id);
                    ProcStartRaid(raid.Id, lst);
                });
            }
            else
            {
                sel_sh.SetToMultiSelect(CAText.Get("ACT_START"), raid.MaxShip);
                eventManager.AddEventListener(sel_sh, "OnShipSelectMulti", delegate (GEvent evt_ship_select)
                {
                    var lst_sh = evt_ship_select.GetValue<List<CAUO_Ship>>();
                    // An empty or missing selection leaves the selector open.
                    if (lst_sh == null || lst_sh.Count <= 0)
                        return;
                    if (sel_sh != null)
                    {
                        eventManager.RemoveEventListener(sel_sh);
                        sel_sh.Dispose();
                    }
                    ProcStartRaid(raid.Id, CAUO_Ship.GetIds(lst_sh));
                });
            }
        }

        void ProcStartRaid(long l_Id_raid, List<long> arr_ids)
        {
            // Only one start request may be in flight. The flag is reset on an error or an
            // unreadable reply but stays set after success, so this view ignores any further
            // starts.
            if (_isPrepareAct)
                return;
            _isPrepareAct = true;
            CAPlay.net.Req_World_Raid_Start(l_Id_raid, arr_ids).Add(delegate (CAWebResult wrlt)
            {
                if (wrlt.CheckError(true))
                {
                    _isPrepareAct = false;
                    return;
                }

                var act = CASD_ActEnter.Get(wrlt.result);
                if (act == null)
                {
                    _isPrepareAct = false;
                    return;
                }

                // The parsed act entry is stored on CAPlay; this view does not close itself.
                CAPlay.preparedAct = act;
            });
            
        }
    }
}
