using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using CaGameLib;
using static CaGameLib.CONSTANT;
using CA.UI;
using CA.ServerData;
using Zenbenia;
using Zenbenia.Util;
using Zenbenia.Unity;
using Zenbenia.Unity.Util;
using Zenbenia.Unity.Twn;
using Zenbenia.Json;
using Newtonsoft.Json.Linq;

namespace CA
{
	public static class CAUIUtil
	{
		/// <summary>
		/// Uses the agent config's ImgPathThumb when tidAgent resolves to a config and that path is
		/// non-empty. In every other case (empty tid, unknown agent, empty path) it loads a
		/// fallback texture, choosing the representative-agent placeholder when b_repre_agent is
		/// true. A null texture returns before anything is loaded.
		/// </summary>
		public static void SetAgentThumbTexture(UITexture tx_thumb, string tidAgent, bool b_repre_agent=false)
		{
			if (tx_thumb == null)
				return;
			// One flag covers all three guard failures, so a single fallback branch handles them.
			bool isSetedThumb = false;
			if (string.IsNullOrEmpty(tidAgent) == false)
			{
				CACFG_Agent cfgAg = CACFG_Agent.Get(tidAgent);
				if (cfgAg != null && string.IsNullOrEmpty(cfgAg.ImgPathThumb)==false)
				{
					CAPlay.rsc.SetTextureFullPath(tx_thumb, cfgAg.ImgPathThumb);
					isSetedThumb = true;
				}
			}
			if (isSetedThumb == false)
			{
				GNGUI.SetTexture(tx_thumb, GUnity.LoadTexture(b_repre_agent?"UICommon/Blank/img_empty_repre_agent":"UICommon/Blank/Blank_icon"));
			}
		}

		/// <summary>
		/// Two-step research time cut: ask for the price, then let the player's PopTimeCut choice
		/// call TimeCutResearchExec with true for spheres or false for time points. The name and
		/// tid are captured before the request, so the popup title and the tid check use the values
		/// from the moment the request was sent.
		/// </summary>
		public static void TimeCutPrepare( CAUO_Research rs )
		{
			if (rs == null)
				return;
			string s_name_rs = rs.Name;
			string s_tid_rs = rs.Tid;
			CAPlay.net.Req_Research_TimeCut_GetPrice(rs.Tid).Add(
				delegate(CAWebResult wrlt)
			{
				if (wrlt.CheckError())
					return;

				if (rs == null)
					return;

				// Only the first entry typed RESEARCH is used. Entries of any other price type in
				// the same reply are ignored.
				List<SpherePrice> arrSp = SpherePrice.Parse(wrlt.result);
				SpherePrice sp = arrSp.Find(
					(SpherePrice s) =>
					{
						return s.SpherePriceType == SPHERE_PRICE_TYPE.RESEARCH;
					}
				);

				// No popup opens when no research price is present or the sphere price is zero or
				// negative.
				if (sp == null || sp.Sphere <= 0)
					return;

				// The price must belong to the same research tid captured before the request. A
				// reply for any other research is dropped without feedback.
				if (sp.Tid != s_tid_rs)
					return;

				PopTimeCut pop = PopTimeCut.New(CAText.Get("TITLE_TIMECUT_RESEARCH", s_name_rs), CAText.Get("CONFIRM_TIME_CUT_RESEARCH"), sp.Sphere, sp.TimePoint);
				pop.addEventListener("OnUseSphere", 
					(GEvent evt_sp) =>
					{
						TimeCutResearchExec(s_name_rs, rs, true);
					}
					);
				pop.addEventListener("OnUseTimePoint",
					(GEvent evt_tp) =>
					{
						TimeCutResearchExec(s_name_rs, rs, false);
					}
					);
			});

		}

		/// <summary>
		/// Sends the execute request. On success it reads the RESULT_PAYWORK_TIMECUT token and
		/// builds a CASD_TimeCutResult from it. Only when the echoed Tid equals the research's Tid
		/// does it show the result toast and the completion popup.
		/// </summary>
		private static void TimeCutResearchExec(string s_name_work, CAUO_Research rs, bool bSphere)
		{
			if (rs == null)
				return;

			string s_tid_rs = rs.Tid;
			CAPlay.net.Req_Research_TimeCut_Excute(rs.Tid, bSphere).Add(
				delegate(CAWebResult wrlt)
				{
					if (wrlt.CheckError(true))
						return;

					JToken jt_timecut = wrlt.result.FirstTokenInTree(GString.EnumToString(PACKET_CODE.RESULT_PAYWORK_TIMECUT));
					CASD_TimeCutResult r_timecut = new CASD_TimeCutResult(jt_timecut);
					string s_tid_rx = jt_timecut != null ? jt_timecut.ToString("Tid") : string.Empty;
					if (s_tid_rx == rs.Tid)
					{
						DisplayTimeCutResult(r_timecut, s_name_work);
						// No separate completion request is sent after a time cut. The completion
						// popup is driven directly from the tid captured before the request.
						OnResearchComplete(s_tid_rs);
					}
				}
				);
		}


		/// <summary>
		/// Completes the user's current research only once its remaining time has run out. For
		/// example, remain_sec 0 or -5 sends the request, while remain_sec 30 does nothing. No
		/// research in progress also does nothing.
		/// </summary>
		public static void ProcResearchCompleteAuto(  )
		{
			CAUO_Research rs = CAPlay.user.research_progress;
			if (rs != null && rs.remain_sec <= 0)
			{
				ProcResearchComplete(rs);
			}


		}

		/// <summary>
		/// Sends the completion request. On success it hands the tid captured before the request to
		/// OnResearchComplete, which opens the result popup.
		/// </summary>
		public static void ProcResearchComplete(CAUO_Research rs)
		{
			if (rs == null)
				return;

			string s_tid_rs = rs.Tid;
			CAPlay.net.Req_Research_Complete(rs.Tid).Add(
				delegate(CAWebResult wrlt)
				{
					if (wrlt.CheckError(true))
						return;
					OnResearchComplete(s_tid_rs);

				});
		}

		/// <summary>
		/// Builds the popup from the research config found by tid, not from the user's research
		/// object, so an unknown tid shows nothing. The alert carries the config's name in its
		/// title, its description, and icons from GetTid. When the popup is disposed,
		/// CAUISimTalkChecker is opened with MENU.none.
		/// </summary>
		private static void OnResearchComplete(string s_tid_rs)
		{
			CACFG_Research rs = CACFG_Research.Get(s_tid_rs);
			if (rs == null)
				return;

			CAPopFactory factory = new CAPopFactory(CAText.Get("TITLE_RESEARCH_COMPLETE", rs.Name), rs.Desc);
			factory.AddIconsTIDCount(rs.GetTid);

			PopBasic pop = factory.EndWithAlert();
			pop.addEventListener("OnDispose", 
				(GEvent evt)=>
				{
					CAUISimTalkChecker.New(CASD_Script.MENU.none);
				});
		}

		/// <summary>
		/// Picks the price request and the expected price type from ActType. Only HUNTING and
		/// DISPATCH are handled; any other type returns before a request is sent.
		/// </summary>
		public static void TimeCutPrepare( CAOP_Acting acting )
		{
			if (acting == null)
				return;

			string s_name_work = acting.NameActing;


			List<CAWebResultCallBack> arr_cb = null;
			// This initial value is replaced in both handled cases. The default case returns, so
			// the value is never read as-is.
			SPHERE_PRICE_TYPE sphere_price_type = SPHERE_PRICE_TYPE.HUNTING;
			switch(acting.ActType)
			{
			case ACT_TYPE.HUNTING:
				arr_cb = CAPlay.net.Req_Hunt_TimeCut_GetPrice(acting.Id);
				sphere_price_type = SPHERE_PRICE_TYPE.HUNTING;
				break;
			case ACT_TYPE.DISPATCH:
				arr_cb = CAPlay.net.Req_Dispatch_TimeCut_GetPrice(acting.Id);
				sphere_price_type = SPHERE_PRICE_TYPE.DISPATCH;
				break;
			default:
				return;
			}

			// A null callback list leaves nothing to attach the reply handler to, so the flow
			// stops here.
			if(arr_cb == null)
				return;

			arr_cb.Add(
				delegate(CAWebResult wrlt)
				{
					if (wrlt.CheckError())
						return;

					if (acting == null)
						return;

					
					List<SpherePrice> arrSp = SpherePrice.Parse(wrlt.result);
					// The closure holds sphere_price_type, so a hunt looks for the HUNTING row and
					// a dispatch looks for the DISPATCH row.
					SpherePrice sp = arrSp.Find(
						(SpherePrice s) =>
						{
							return s.SpherePriceType == sphere_price_type;
						}
					);

					if (sp == null || sp.Sphere <= 0)
						return;

					// Actings are matched by numeric Id here, whereas research is matched by tid
					// string.
					if (sp.Id != acting.Id)
						return;

					PopTimeCut pop = PopTimeCut.New(CAText.Get("TITLE_TIMECUT", s_name_work), CAText.Get("CONFIRM_TIME_CUT"), sp.Sphere, sp.TimePoint);
					pop.addEventListener("OnUseSphere", 
						(GEvent evt_sp) =>
						{
							TimeCutActingExec(s_name_work, acting, true);
						}
					);
					pop.addEventListener("OnUseTimePoint",
						(GEvent evt_tp) =>
						{
							TimeCutActingExec(s_name_work, acting, false);
						}
					);
				}
			);

		}

		/// <summary>
		/// Mirrors the type switch in the acting TimeCutPrepare, but calls the execute endpoints.
		/// On success it reads RESULT_PAYACT_TIMECUT and compares its ActId with the acting's Id.
		/// On a match it shows the result toast, then runs the normal completion flow for the
		/// acting as it is now stored in CAPlay.
		/// </summary>
		private static void TimeCutActingExec(string s_name_work, CAOP_Acting acting, bool bSphere)
		{
			if (acting == null)
				return;

			long l_id_haven = acting.Id_Haven;
			List<CAWebResultCallBack> arr_cb = null;
			switch(acting.ActType)
			{
			case ACT_TYPE.HUNTING:
				arr_cb = CAPlay.net.Req_Hunt_TimeCut_Excute(acting.Id, bSphere);
				break;
			case ACT_TYPE.DISPATCH:
				arr_cb = CAPlay.net.Req_Dispatch_TimeCut_Excute(acting.Id, bSphere);
				break;

			default:
				return;
			}

			if (arr_cb == null)
				return;

			arr_cb.Add(
				delegate(CAWebResult wrlt)
				{
					if (wrlt.CheckError(true))
						return;

					JToken jt_timecut = wrlt.result.FirstTokenInTree(GString.EnumToString(PACKET_CODE.RESULT_PAYACT_TIMECUT));
					CASD_TimeCutResult r_timecut = new CASD_TimeCutResult(jt_timecut);
					long l_acting_Id = jt_timecut != null ? jt_timecut.ToInt64("ActId") : 0;
					if (l_acting_Id == acting.Id)
					{
						DisplayTimeCutResult(r_timecut, s_name_work);
						// The acting is looked up again by id after the time cut. If CAPlay no
						// longer holds it, ProcActingComplete receives null and returns without
						// sending the completion request.
						CAOP_Acting acting_cb = CAPlay.GetActing(l_acting_Id);
						ProcActingComplete(acting_cb);
					}
				}
			);
		}

		/// <summary>
		/// Picks one of three toast texts, checking time points first. UseTimePoint &gt; 0 gives
		/// the time-point text. Otherwise AddTimePoint &gt; 0 gives the
		/// sphere-plus-gained-time-points text. Otherwise the sphere-only text is shown. Example:
		/// UseTimePoint 0, UseSphere 5, AddTimePoint 2 gives the second text, formatted with 5 and
		/// 2.
		/// </summary>
		private static void DisplayTimeCutResult(CASD_TimeCutResult tcr, string s_name_work)
		{
			if (tcr.UseTimePoint > 0)
			{
				CAToast.New(CAText.Get("TITLE_TIMECUT_RESULT_TIMEPOINT", s_name_work, tcr.UseTimePoint), 240);
			}
			else if (tcr.AddTimePoint > 0)
			{
				CAToast.New(CAText.Get("TITLE_TIMECUT_RESULT_SPHERE_ADD_TIMEP", s_name_work, tcr.UseSphere, tcr.AddTimePoint), 240);
			}
			else
			{
				CAToast.New(CAText.Get("TITLE_TIMECUT_RESULT_SPHERE", s_name_work, tcr.UseSphere), 240);
			}
		}

		/// <summary>
		/// Collects the haven's buildings that need repair and shows their summed HpRepairCost as
		/// one nyang price. Example: costs 30, 10 and 20 give 60. An unknown haven does nothing,
		/// and an empty list shows the no-repair toast instead of the popup.
		/// </summary>
		public static void ProcBuildRepairAll( long Id_Haven)
		{
			CAHaven hv = CAPlay.GetHaven(Id_Haven);
			if (hv == null)
				return;

			List<CAUO_Building> arr_bd = hv.GetBuildsNeedRepair();
			if (arr_bd.Count <= 0)
			{
				CAToast.New(CAText.Get("MSG_BUILD_REPAIR_NO"), 240);
				return;
			}

			int i_price_sum = arr_bd.Sum((CAUO_Building bd)=>{return bd.HpRepairCost;});
			PopBasic pop = PopSinglePrice.NewForNyang(CAText.Get("TITLE_BUILD_REPAIR"), CAText.Get("MSG_BUILD_REPAIR_ALL"), i_price_sum, false);
			pop.addEventListener("OnYes", 
				(GEvent evt_yes)=>
				{
					// Sorting happens only after the player confirms. It sets the request order,
					// cheapest first, so the example runs 10, 20, 30.
					arr_bd.Sort((CAUO_Building s1, CAUO_Building s2) => { return s1.HpRepairCost.CompareTo(s2.HpRepairCost); });
					BuildAllRepair(arr_bd);
				});
		}

		/// <summary>
		/// Repairs buildings one at a time. It removes the head of the list, sends its repair, and
		/// recurses only after that request succeeds, with one toast per building. An error reply
		/// stops the chain and leaves the remaining buildings in the list. The caller's list is
		/// mutated and is empty after a fully successful run.
		/// </summary>
		public static void BuildAllRepair( List<CAUO_Building> arr_bd)
		{
			if (arr_bd.Count <= 0)
			{
				return;
			}
			// The head is taken and removed before the request, so the recursive call in the
			// callback always sees the shorter list.
			CAUO_Building bd = arr_bd[0];
			arr_bd.RemoveAt(0);
			long l_build_Id = bd.Id;
			string s_bd_name = bd != null ? bd.Name_Build : string.Empty;
			CAPlay.net.Req_Build_Repair(l_build_Id).Add(
				delegate(CAWebResult wrlt)
				{
					if (wrlt.CheckError(true))
						return;

					CAToast.New(CAText.Get("MSG_BUILD_REPAIRED", s_bd_name), 240);
					BuildAllRepair(arr_bd);
				}
			);

		}

		/// <summary>
		/// Routes to the hunt or dispatch completion with bThrow false. Any other acting type is
		/// ignored.
		/// </summary>
		public static void ProcActingComplete(CAOP_Acting acting)
		{
			if (acting == null)
				return;

			long l_acting_Id = acting.Id;
			switch (acting.ActType)
			{
			case ACT_TYPE.HUNTING:
				ProcActingHuntComplete(l_acting_Id, false);
				break;
			case ACT_TYPE.DISPATCH:
				ProcActingDispatchComplete(l_acting_Id, false);
				break;
			}

		}

		/// <summary>
		/// Sends the hunt completion request. bThrow is true only when it is called from the throw
		/// button in DisplayActingResultFail. A successful reply goes to OnRecvCompleteHunt with
		/// the acting id.
		/// </summary>
		private static void ProcActingHuntComplete(long l_acting_Id, bool bThrow)
		{
			CAPlay.net.Req_Hunt_Complete(l_acting_Id, bThrow).Add(
				delegate(CAWebResult wrlt)
				{
					if (wrlt.CheckError(true))
						return;

					OnRecvCompleteHunt( l_acting_Id, wrlt.result);
				});
		}

		/// <summary>
		/// Dispatch counterpart of ProcActingHuntComplete. It uses the same bThrow convention and
		/// passes the reply to OnRecvCompleteDispatch.
		/// </summary>
		private static void ProcActingDispatchComplete(long l_acting_Id, bool bThrow)
		{
			CAPlay.net.Req_Dispatch_Complete(l_acting_Id, bThrow).Add(
				delegate(CAWebResult wrlt)
				{
					if (wrlt.CheckError(true))
						return;

					OnRecvCompleteDispatch( l_acting_Id, wrlt.result);
				});
		}


		/// <summary>
		/// Transport time cut. The popup title uses the generic TEXT_TRANSPORT text, and both
		/// requests use ToHolId together with the transport Id.
		/// </summary>
		public static void TimeCutPrepare( CAOP_Transport ts )
		{
			if (ts == null)
				return;
			long l_Id_trans = ts.Id;
			string s_name_transport = CAText.Get("TEXT_TRANSPORT");
			CAPlay.net.Req_Transport_TimeCut_GetPrice(ts.ToHolId, ts.Id).Add(
				delegate(CAWebResult wrlt)
			{
				if (wrlt.CheckError())
					return;

				if (ts == null)
					return;

				List<SpherePrice> arrSp = SpherePrice.Parse(wrlt.result);
				SpherePrice sp = arrSp.Find(
					(SpherePrice s) =>
					{
						// Type and id are matched in one predicate, so no separate id check is
						// needed after the Find.
						return s.SpherePriceType == SPHERE_PRICE_TYPE.TRANSPORT && s.Id == l_Id_trans;
					}
				);

				if (sp == null || sp.Sphere <= 0)
					return;

				PopTimeCut pop = PopTimeCut.New(CAText.Get("TITLE_TIMECUT", s_name_transport), CAText.Get("CONFIRM_TIME_CUT"), sp.Sphere, sp.TimePoint);
				pop.addEventListener("OnUseSphere", 
					(GEvent evt_sp) =>
					{
						TimeCutTransportExec(s_name_transport, ts, true);
					}
				);
				pop.addEventListener("OnUseTimePoint",
					(GEvent evt_tp) =>
					{
						TimeCutTransportExec(s_name_transport, ts, false);
					}
				);
			});
		}

		/// <summary>
		/// Unlike the research, acting and work paths, this one does not compare an id from the
		/// reply before acting on it. Any successful reply shows the toast, then completes the
		/// transport found again by id. ProcTransportComplete returns when that lookup gives null.
		/// </summary>
		private static void TimeCutTransportExec(string s_name_work, CAOP_Transport ts, bool bSphere)
		{
			if (ts == null)
				return;

			long l_id_transport = ts.Id;
			CAPlay.net.Req_Transport_TimeCut_Excute(ts.ToHolId, ts.Id, bSphere).Add(
				delegate(CAWebResult wrlt)
				{
					if (wrlt.CheckError(true))
						return;

					JToken jt_timecut = wrlt.result.FirstTokenInTree(GString.EnumToString(PACKET_CODE.RESULT_PAYTRANSPORT_TIMECUT));
					CASD_TimeCutResult r_timecut = new CASD_TimeCutResult(jt_timecut);
					DisplayTimeCutResult(r_timecut, s_name_work);
					CAOP_Transport ts_cb = CAPlay.GetTransport(l_id_transport);
					ProcTransportComplete(ts_cb);
				}
			);
		}

		/// <summary>
		/// Sends the completion request. On success it shows the plain completion alert through
		/// OnCompleteTransport.
		/// </summary>
		public static void ProcTransportComplete(CAOP_Transport ts)
		{
			if (ts == null)
				return;

			long l_Id_trans = ts.Id;
			CAPlay.net.Req_Transport_Complete(ts.ToHolId, l_Id_trans).Add(
				delegate(CAWebResult wrlt)
				{
					if (wrlt.CheckError())
						return;

					OnCompleteTransport(wrlt.result);

				});
		}

		/// <summary>
		/// Shows a title-less alert with the TRANSPORT_COMPLETED text. No values from root are
		/// shown.
		/// </summary>
		public static void OnCompleteTransport(JObject root)
		{
			CAPopFactory factory = new CAPopFactory(null, CAText.Get("TRANSPORT_COMPLETED"));
			PopBasic pop = factory.EndWithAlert();

		}

		/// <summary>
		/// Wraps a single agent id in a one-element array so both overloads share one request path.
		/// </summary>
		public static void ProcAgentsRestore(long id_agent)
		{
			ProcAgentsRestore(new long[]{id_agent});
		}

		/// <summary>
		/// Returns true when the caller must not open dispatch. That happens when the feature is
		/// not enabled (a toast names the tier and name of the required research) or when active
		/// dispatches have reached the slot count, e.g. 3 running with 3 slots. False means the
		/// caller may proceed.
		/// </summary>
		public static bool CheckGotoDispatch()
		{
			if (CAPlayConst.isEnableDispatch == false)
			{
				CAToast.New(CAText.Get("MSG_CANNOT_USE_FUNC_NEED_TECH",
				                       CACFG.GetTier(CAPlayConst.TidResearchDispatch),
				                       CACFG.GetName(CAPlayConst.TidResearchDispatch)
				), 240);
				return true;
			}
			int i_dispatch_cnt = CAPlay.user.GetActingCount(ACT_TYPE.DISPATCH);
			if (i_dispatch_cnt >= CAPlay.user.SlotCountDispatch)
			{
				PopBasic.Alert(null, CAText.Get("MSG_CANNOT_DISPATCH_SLOT_MAX"));
				return true;
			}
			return false;
		}

		/// <summary>
		/// Hunting counterpart of CheckGotoDispatch, with the same return convention: true means
		/// blocked, either by the missing research or by the hunting slots being full.
		/// </summary>
		public static bool CheckGotoHunt()
		{
			if (CAPlayConst.isEnableHunt == false)
			{
				CAToast.New(CAText.Get("MSG_CANNOT_USE_FUNC_NEED_TECH",
				                       CACFG.GetTier(CAPlayConst.TidResearchHunt),
				                       CACFG.GetName(CAPlayConst.TidResearchHunt)
				                       ), 240);
				return true;
			}
			int i_dispatch_cnt = CAPlay.user.GetActingCount(ACT_TYPE.HUNTING);
			if (i_dispatch_cnt >= CAPlay.user.SlotCountHunting)
			{
				PopBasic.Alert(null, CAText.Get("MSG_CANNOT_HUNT_SLOT_MAX"));
				return true;
			}
			return false;
		}


		/// <summary>
		/// Sends the restore request and sums the Sphere value of each entry in the
		/// CASHOP_AGENT_RESTORE array, skipping entries of zero or less. The number of charged
		/// entries picks the plural or singular toast. Example: [5, 0, 3] gives total 8 from 2
		/// entries, so the plural toast shows 8. [4] gives the singular toast. All zeros, or a
		/// token that is not an array, show nothing.
		/// </summary>
		public static void ProcAgentsRestore(long[] arr_ids)
		{
			CAPlay.net.Req_Agent_Restore(arr_ids).Add(
				delegate(CAWebResult wrlt) 
				{
					if (wrlt.CheckError(true))
						return;

					JToken jt_res = wrlt.result.FirstTokenInTree(GString.EnumToString(PACKET_CODE.CASHOP_AGENT_RESTORE));
					if (jt_res==null || jt_res.Type != Newtonsoft.Json.Linq.JTokenType.Array)
						return;

					JArray arr_res = (JArray)jt_res;
					int i_total_sphere = 0;
					int i_count_sphere = 0;
					for (int i = 0, i_len = arr_res.Count; i < i_len; i++) {
						int i_price = arr_res[i].ToInt32("Sphere");
						if (i_price <= 0)
							continue;

						i_total_sphere += i_price;
						i_count_sphere++;
					}
					if (i_total_sphere > 0)
					{
						if(i_count_sphere > 1)
						{
							CAToast.New(CAText.Get("MSG_FATIGUE_RESTORE_RESULT_PLURAL", i_total_sphere), 240);
						}
						else
						{
							CAToast.New(CAText.Get("MSG_FATIGUE_RESTORE_RESULT_SOLO", i_total_sphere), 240);
						}
					}
				}
			);
		}

		/// <summary>
		/// A HUNTING_FAIL token takes precedence. Its RewardTypes drive the failure popup, which
		/// also offers the throw option, and the method returns. Otherwise the HUNTING_RESULT token
		/// is turned into a CASD_ActResult and shown in a PopReward.
		/// </summary>
		private static void OnRecvCompleteHunt(long l_acting_Id, JObject root)
		{
			JToken jt_failed = root.FirstTokenInTree(GString.EnumToString(PACKET_CODE.HUNTING_FAIL));
			if (jt_failed != null)
			{
				REWARD_TYPE[] arrRT = jt_failed.ToEnumArray<REWARD_TYPE>("RewardTypes");
				DisplayActingResultFail(ACT_TYPE.HUNTING, l_acting_Id, CAText.Get("TITLE_HUNT_RESULT_FAILED"), CAText.Get("MSG_ACTING_RESULT_FAILED"), arrRT);
				return;
			}
			JToken jt_complete = root.FirstTokenInTree(GString.EnumToString(PACKET_CODE.HUNTING_RESULT));
			CASD_ActResult act_result = new CASD_ActResult(jt_complete);
			CASD_ActResult_Reward rwd_result = act_result.reward_total;


			PopReward pop = PopReward.New(act_result, false, CAPlay.trans).SetFrameForDispose(0);
			pop.FinalizePop();
		}

		/// <summary>
		/// Dispatch counterpart of OnRecvCompleteHunt, using DISPATCH_FAIL and DISPATCH_RESULT. It
		/// passes ACT_TYPE.DISPATCH so a throw re-sends the dispatch completion.
		/// </summary>
		private static void OnRecvCompleteDispatch(long l_acting_Id, JObject root)
		{
			JToken jt_failed = root.FirstTokenInTree(GString.EnumToString(PACKET_CODE.DISPATCH_FAIL));
			if (jt_failed != null)
			{
				REWARD_TYPE[] arrRT = jt_failed.ToEnumArray<REWARD_TYPE>("RewardTypes");
				DisplayActingResultFail(ACT_TYPE.DISPATCH, l_acting_Id, CAText.Get("TITLE_HUNT_RESULT_FAILED"), CAText.Get("TITLE_DISPATCH_RESULT_FAILED"), arrRT);
				return;
			}
			JToken jt_complete = root.FirstTokenInTree(GString.EnumToString(PACKET_CODE.DISPATCH_RESULT));
			CASD_ActResult act_result = new CASD_ActResult(jt_complete);

			PopReward pop = PopReward.New(act_result, false, CAPlay.trans).SetFrameForDispose(0);
			pop.FinalizePop();
		}


		/// <summary>
		/// Adds one line to s_text for each failed reward type and sets flags for the building
		/// buttons. FOOD, ITEM, RESOURCE_RAW and RESOURCE_REFINED suggest storage; NYANG suggests
		/// the bank; COCOON suggests the hospital. Example: [NYANG, FOOD, ITEM] adds three lines
		/// but only bank and storage buttons, since storage is a single flag. Other types add
		/// nothing. A null array leaves the text as passed.
		/// </summary>
		private static void DisplayActingResultFail(ACT_TYPE at, long l_acting_Id, string s_title, string s_text, REWARD_TYPE[] RewardTypesFailed)
		{
			bool isOutSpace = false;
			bool hasNyang = false;
			bool hasMeDid = false;
			if (RewardTypesFailed != null)
			{
				StringBuilder sb_text_exp = new StringBuilder();
				sb_text_exp.Append(s_text);
				for (int i = 0, i_len = RewardTypesFailed.Length; i < i_len; i++)
				{
					switch (RewardTypesFailed[i])
					{
					case REWARD_TYPE.NYANG:
						hasNyang = true;
						sb_text_exp.Append("\r\n");
						sb_text_exp.Append(CAText.Get("MSG_ACTING_FAILED_NYANG"));
						break;
					case REWARD_TYPE.COCOON:
						hasMeDid = true;
						sb_text_exp.Append("\r\n");
						sb_text_exp.Append(CAText.Get("MSG_ACTING_FAILED_COCOON"));
						break;
					case REWARD_TYPE.FOOD:
						isOutSpace = true;
						sb_text_exp.Append("\r\n");
						sb_text_exp.Append(CAText.Get("MSG_ACTING_FAILED_FOOD"));
						break;
					case REWARD_TYPE.ITEM:
						isOutSpace = true;
						sb_text_exp.Append("\r\n");
						sb_text_exp.Append(CAText.Get("MSG_ACTING_FAILED_ITEM"));
						break;
					case REWARD_TYPE.RESOURCE_RAW:
						isOutSpace = true;
						sb_text_exp.Append("\r\n");
						sb_text_exp.Append(CAText.Get("MSG_ACTING_FAILED_RSC_RAW"));
						break;
					case REWARD_TYPE.RESOURCE_REFINED:
						isOutSpace = true;
						sb_text_exp.Append("\r\n");
						sb_text_exp.Append(CAText.Get("MSG_ACTING_FAILED_RSC"));
						break;
					}
				}
				s_text = sb_text_exp.ToString();
			}
			// Buttons are added in a fixed order: storage, bank, hospital (each only when
			// flagged), then confirm and throw, which are always present.
			PopBasic pop = PopBasic.CreatePopCommon(CAPlay.trans, s_title, s_text, 34);
			pop.SetChrImage(CAPlay.view_haven.HOI_ImgPath);
			CAButton btn;

			if (isOutSpace)
			{
				// Each goto button disposes this popup first, then opens the new-build popup for
				// the haven currently in view, filtered to the matching building group.
				btn = pop.AddButton("UICommon/Button/btn_mid_yellow_154x63", CAText.Get("GOTO_BUILD_STORAGE"));
				pop.eventManager.AddEventListener( btn, "OnClick",
					(GEvent ev) =>
					{
						if (pop != null)
							pop.Dispose();
                        PopCreate.DisplayNewBuild(CAPlay.view_haven_Id, BUILD_TGROUP.STORAGE);
                    }
					);
			}
			if (hasNyang)
			{
				btn = pop.AddButton("UICommon/Button/btn_mid_yellow_154x63", CAText.Get("GOTO_BUILD_BANK"));
				pop.eventManager.AddEventListener(btn, "OnClick",
					(GEvent ev) =>
					{
						if (pop != null)
							pop.Dispose();
                        PopCreate.DisplayNewBuild(CAPlay.view_haven_Id, BUILD_TGROUP.BANK);
                    }
					);
			}
			if (hasMeDid)
			{
				btn = pop.AddButton("UICommon/Button/btn_mid_yellow_154x63", CAText.Get("GOTO_BUILD_HOSPITAL"));
				pop.eventManager.AddEventListener(btn, "OnClick",
					(GEvent ev) =>
					{
						if (pop != null)
							pop.Dispose();
                        PopCreate.DisplayNewBuild(CAPlay.view_haven_Id, BUILD_TGROUP.HOSPITAL);
                    }
					);
			}
			btn = pop.AddButton("UICommon/Button/btn_mid_blue_151x63", CAText.Get("TEXT_CONFIRM"));
			pop.eventManager.AddEventListener(btn, "OnClick", pop.OnClickButtonOK);

			// Throw closes the popup through OnClickButtonOK, then re-sends the completion for the
			// same acting id with bThrow true. The reply goes through OnRecvCompleteHunt or
			// OnRecvCompleteDispatch again, so a new fail token would open this popup again.
			btn = pop.AddButton("UICommon/Button/btn_mid_red_153x63", CAText.Get("TEXT_ACTING_COMPLETE_THROW"));
			pop.eventManager.AddEventListener(btn, "OnClick",
				delegate(GEvent evt_throw) 
				{ 
					pop.OnClickButtonOK(null);
					switch (at)
					{
					case ACT_TYPE.HUNTING:
						ProcActingHuntComplete(l_acting_Id, true);
						break;
					case ACT_TYPE.DISPATCH:
						ProcActingDispatchComplete(l_acting_Id, true);
						break;
					}
				}
				);
				
			pop.FinalizePop(true);
			pop.isAutoDispose = true;
		}

		/// <summary>
		/// The price shown is computed locally as ceil((FatigueMax - Fatigue) / 6). Example: 100
		/// and 41 give 59 / 6 = 9.83, shown as 10; 100 and 40 give exactly 10. After confirmation
		/// the toast in ProcAgentsRestore shows the sphere total returned by the server.
		/// </summary>
		public static void TimeCutPrepareRestoreFatigue(CAUO_Agent ag)
		{
			int i_sphere = (int)System.Math.Ceiling((ag.FatigueMax-ag.Fatigue) / 6d);

			PopBasic pop = PopBasic.Confirm(null, CAText.Get("MSG_FATIGUE_RESTORE_SOLO", i_sphere));
			pop.addEventListener("OnYes", ( GEvent ev)=>
			                     {
									if (ag == null)
										return;
									ProcAgentsRestore(ag.Id);
			                     });
		}

		/// <summary>
		/// Unlike the other price flows, this takes the first price row without filtering by type.
		/// It then requires that row's Id to equal the work's Id before opening the popup.
		/// </summary>
		public static void TimeCutPrepare( CAOP_Work work )
		{
			if (work == null)
				return;
			
			string s_name_work = work.NameWork;
			CAPlay.net.Req_Work_TimeCut_GetPrice(work.Id).Add(
				delegate(CAWebResult wrlt)
				{
					if (wrlt.CheckError())
						return;

					if (work == null)
						return;

					List<SpherePrice> arrSp = SpherePrice.Parse(wrlt.result);
					SpherePrice sp = arrSp.Count > 0 ? arrSp[0] : null;

					if (sp == null || sp.Sphere <= 0)
						return;

					if (sp.Id != work.Id)
						return;

					PopTimeCut pop = PopTimeCut.New(CAText.Get("TITLE_TIMECUT", s_name_work), CAText.Get("CONFIRM_TIME_CUT"), sp.Sphere, sp.TimePoint);
					pop.addEventListener("OnUseSphere", 
						(GEvent evt_sp) =>
						{
							TimeCutWorkExec(s_name_work, work, true);
						}
					);
					pop.addEventListener("OnUseTimePoint",
						(GEvent evt_tp) =>
						{
							TimeCutWorkExec(s_name_work, work, false);
						}
					);
				});
		}

		/// <summary>
		/// Success is keyed on the WorkId in the RESULT_PAYWORK_TIMECUT token. The same reply is
		/// handed to OnRecvCompleteWork before the toast is shown, so the completion popups open
		/// first and no separate completion request is sent.
		/// </summary>
		private static void TimeCutWorkExec( string s_name_work, CAOP_Work work, bool bSphere)
		{
			if (work == null)
				return;

			CAPlay.net.Req_Work_TimeCut_Excute(work.Id, bSphere).Add(
				delegate(CAWebResult wrlt)
				{
					if (wrlt.CheckError(true))
						return;

					JToken jt_timecut = wrlt.result.FirstTokenInTree(GString.EnumToString(PACKET_CODE.RESULT_PAYWORK_TIMECUT));
					CASD_TimeCutResult r_timecut = new CASD_TimeCutResult(jt_timecut);
					long l_work_Id = jt_timecut != null ? jt_timecut.ToInt64("WorkId") : 0;
					if (l_work_Id == work.Id)
					{
						OnRecvCompleteWork(wrlt.result);
						DisplayTimeCutResult(r_timecut, s_name_work);
					}
				}
			);
		}

		/// <summary>
		/// Maps a building's group to its work flow. Hospital runs the cocoon release check and
		/// selector. Forge, workshop, dockyard and builder open PopCreate in equip-item, use-item,
		/// shipyard and build modes. Any other group does nothing.
		/// </summary>
		public static void DisplayBuildWorkSelector(Transform transform, CAUO_Building bd)
		{
			if (bd == null)
				return;

			switch (bd.Tgroup)
			{
			case BUILD_TGROUP.HOSPITAL:
				CocoonReleasePrepare(transform, bd.Id_Haven);
				break;
			case BUILD_TGROUP.FORGE:
				PopCreate.New(bd.Id_Haven, SelectorCreate.MODE.item_equip);
				break;
			case BUILD_TGROUP.WORKSHOP:
				PopCreate.New(bd.Id_Haven, SelectorCreate.MODE.item_use);
				break;
			case BUILD_TGROUP.DOCKYARD:
				PopCreate.New(bd.Id_Haven, SelectorCreate.MODE.shipyard_all);
				break;
			case BUILD_TGROUP.BUILDER:
				PopCreate.New(bd.Id_Haven, SelectorCreate.MODE.build);
				break;
			}
		}

		/// <summary>
		/// Sends the work completion request and passes the whole reply to OnRecvCompleteWork.
		/// </summary>
		public static void ProcWorkComplete( CAOP_Work work)
		{
			if (work == null)
				return;

			long l_work_Id = work.Id;
			CAPlay.net.Req_Work_Complete(l_work_Id).Add(
				delegate(CAWebResult wrlt)
				{
					if (wrlt.CheckError(true))
						return;

					OnRecvCompleteWork( wrlt.result);
				});
		}

		/// <summary>
		/// Reads WORKED_LIST and rebuilds a CAOP_Work from each entry flagged IsDeleted. It sorts
		/// their results into buckets by type_simple, then picks one display path from the
		/// combination of non-empty buckets: cannon only, equipment only, workshop only, or a mixed
		/// path. A missing or non-array list shows nothing.
		/// </summary>
		public static void OnRecvCompleteWork(JToken root)
		{
			JToken jt_list = root.FirstTokenInTree(GString.EnumToString(PACKET_CODE.WORKED_LIST));
			if (jt_list==null || jt_list.Type != Newtonsoft.Json.Linq.JTokenType.Array)
				return;
			JArray arr_jo_complist = (JArray)jt_list;
			List<CAOP_Work> arr_cs_worklist = new List<CAOP_Work>();

			for (int i = 0, i_len = arr_jo_complist.Count; i < i_len; i++)
			{
				JToken jo_complist = arr_jo_complist[i];
				bool isDeleted = jo_complist.To<bool>("IsDeleted");
				if (isDeleted == false)
					continue;//삭제된것만 적용한다.

				// Each entry gets a fresh work object with isStop cleared before the server fields
				// are applied.
				CAOP_Work cs_works = new CAOP_Work();
				cs_works.isStop = false;
				cs_works.SetFromServerJS((JObject)jo_complist);
				arr_cs_worklist.Add(cs_works);
			}

			List<CATIDCount> arr_rlt_workshop = new List<CATIDCount>();
			List<CATIDCount> arr_rlt_canon = new List<CATIDCount>();
			List<CATIDCount> arr_rlt_ship = new List<CATIDCount>();
			List<CAUO_Building> arr_rlt_build = new List<CAUO_Building>();
			List<CAUO_Item_Equip> arr_rlt_eq = new List<CAUO_Item_Equip>();
			List<CAUO_Agent> arr_rlt_agent = new List<CAUO_Agent>();
			List<CAUO_Gladia> arr_rlt_gd = new List<CAUO_Gladia>();
			for(int i_cp=0, i_len=arr_cs_worklist.Count; i_cp < i_len; i_cp++)
			{
				CAOP_Work ws = arr_cs_worklist[i_cp];
				if (ws.isAgentMedical)
					continue;//AGENT_MEDICAL
				
				switch (ws.type_simple)
				{
				case CAOP_Work.TYPE.build_new:
				case CAOP_Work.TYPE.build_upgrade:
					{
						// Results are looked up in CAPlay by ResultId and haven, so only objects
						// already in local state are collected. A missing object is skipped
						// without notice.
						CAUO_Building bd = CAPlay.GetBuild(ws.ResultId, ws.Id_Haven);
						if (bd != null)
							arr_rlt_build.Add(bd);
					}
					break;

				case CAOP_Work.TYPE.canon_new:
				case CAOP_Work.TYPE.canon_upgrade:
					CAOP_Work.GetResultSingle(ws, arr_rlt_canon);
					break;
				case CAOP_Work.TYPE.cocoon:
					// A cocoon result counts as an agent by default. It is treated as a gladia
					// only when ResultTid resolves to a config whose type is not agent. An empty
					// or unknown tid stays on the agent path.
					bool isCocoon = true;
					if (string.IsNullOrEmpty(ws.ResultTid) == false)
					{
						CACFG_Row cfgType = CACFG.GetConfig(ws.ResultTid);
						if (cfgType != null)
						{
							isCocoon = cfgType.config_type == CACFG.Type.agent;
						}
					}
					if(isCocoon)
					{
						CAUO_Agent agResult = CAPlay.GetAgent(ws.ResultId, ws.Id_Haven);
						if (agResult != null)
							arr_rlt_agent.Add(agResult);
					}
					else
					{
						CAUO_Gladia agResult = CAPlay.GetGladia(ws.ResultId, ws.Id_Haven);
						if (agResult != null)
							arr_rlt_gd.Add(agResult);
					}
					break;
				case CAOP_Work.TYPE.forge_new:
				case CAOP_Work.TYPE.forge_upgrade:
					{
						CAUO_Item _it = CAPlay.GetItem(ws.ResultId, ws.Id_Haven);
						// Forge results that are not equipment are left out of every bucket.
						if (_it != null && _it is CAUO_Item_Equip)
							arr_rlt_eq.Add((CAUO_Item_Equip)_it);
					}
					break;

				case CAOP_Work.TYPE.ship_new:
				case CAOP_Work.TYPE.ship_upgrade:
					CAOP_Work.GetResultSingle(ws, arr_rlt_ship);
					break;
				case CAOP_Work.TYPE.workshop_new:
				case CAOP_Work.TYPE.workshop_upgrade:
					CAOP_Work.GetResultCounts(ws, arr_rlt_workshop);
					break;
				}

			}

			int i_cnt_wk = arr_rlt_workshop.Count;
			int i_cnt_sy = arr_rlt_ship.Count;
			int i_cnt_ca = arr_rlt_canon.Count;
			int i_cnt_bd = arr_rlt_build.Count;
			int i_cnt_eq = arr_rlt_eq.Count;
			int i_cnt_ag = arr_rlt_agent.Count;
			int i_cnt_gd = arr_rlt_gd.Count;
			// Cannon-only path. Every other bucket, including agents and gladias, must be empty;
			// any new agent or gladia sends the results to the final else branch instead.
			if (i_cnt_wk <= 0 && i_cnt_bd <= 0 && i_cnt_sy <= 0 && i_cnt_ca > 0 && i_cnt_eq <= 0 && i_cnt_ag <= 0 && i_cnt_gd <= 0)
			{
				if(i_cnt_ca == 1)
				{
					CATIDCount tc = arr_rlt_canon[0];
					CACFG_Item_Canon cfg_cannon = CACFG_Item_Canon.Get(tc.tid);
					// The ship-placement offer needs exactly one cannon result, a known cannon
					// config, and at least one of that tid held in the viewed haven. Otherwise the
					// generic end-of-work popup is shown.
					if (cfg_cannon != null && CAPlay.view_haven.GetItemCount(tc.tid) > 0)
					{
	                    CAPopFactory factory = new CAPopFactory(CAText.Get("TITLE_NEW_CANNON_TO_SHIP_CONFIRM", cfg_cannon.Name), CAText.Get("MSG_NEW_CANNON_TO_SHIP_CONFIRM"));
                        factory.AddIconTIDCount(tc);

                        PopBasic pop = factory.EndWithConfirm();
	                    pop.SetChrImageHOI();
	                    // Confirm, then screen block, then ship selector: the selector is created
	                    // only once the block reports OnJobStart and is set as its target. Both
	                    // disposing the selector and answering No lead to
	                    // OnEndWorkCompleteDisplay.
	                    pop.addEventListener("OnYes", new GEvent.EventFunction( (GEvent evt_yes) => 
	                    {
							CAScreenBlock cbs = CAScreenBlock.New(CAPlay.trans);
							cbs.addEventListener("OnJobStart", 
								(GEvent evt_screen)=>
								{
									SelectorShip pop_new_cannon = SelectorShip.New(CAPlay.view_haven_Id, CAPlay.trans);
									cbs.SetTarget(pop_new_cannon);
									pop_new_cannon.SetModeSetCanon(cfg_cannon);
									pop_new_cannon.BringForward(true);
									pop_new_cannon.StartAppear(true);

									pop_new_cannon.RefreshList();
									pop_new_cannon.addEventListener("OnDispose", (GEvent.EventFunction)OnEndWorkCompleteDisplay);
								}
							);
	                    }
	                    ));
						pop.addEventListener("OnNo", (GEvent.EventFunction)OnEndWorkCompleteDisplay);
						return;
					}
				}

				DisplayEndWorkPop(arr_rlt_workshop, arr_rlt_ship, arr_rlt_canon, arr_rlt_build, arr_rlt_eq);
			}
			else if (i_cnt_wk <= 0 && i_cnt_bd <= 0 && i_cnt_sy <= 0 && i_cnt_ca <= 0 && i_cnt_eq > 0 && i_cnt_ag <= 0 && i_cnt_gd <= 0)
			{
				CAUO_Item_Equip eq = null;
				if (i_cnt_eq == 1)
				{
					eq = arr_rlt_eq[0];
				}
				if (eq != null && eq.AgentId > 0)
					eq = null;
				if (eq != null)
				{
					PopBasic pop = (new CAPopFactory(null, CAText.Get("MSG_NEW_EQUIP_TO_AGENT_CONFIRM"))
					                .AddIconUserObject(eq)
					                .EndWithConfirm()
					                );
					pop.SetChrImageHOI();
					pop.addEventListener("OnYes", new GEvent.EventFunction( (GEvent evt_yes) => 
					{
						ViewEquipToAgent(eq, (GEvent.EventFunction)OnEndWorkCompleteDisplay);
					}));
					pop.addEventListener("OnNo", (GEvent.EventFunction)OnEndWorkCompleteDisplay);
				} 
				else
				{
					DisplayEndWorkPop(arr_rlt_workshop, arr_rlt_ship, arr_rlt_canon, arr_rlt_build, arr_rlt_eq);
				}
			}
			else if (i_cnt_wk > 0 && i_cnt_bd <= 0 && i_cnt_sy <= 0 && i_cnt_ca <= 0 && i_cnt_eq <= 0 && i_cnt_ag <= 0 && i_cnt_gd <= 0)
			{//공방에서 완성.
				if(i_cnt_wk == 1)
				{
					CATIDCount tcwk = arr_rlt_workshop[0];
					CACFG_Item_Use it_use = CACFG_Item_Use.Get(tcwk.tid);
					if(it_use != null)
					{
						List<CAUO_Ship> arrShipAll = CAPlay.user.GetShipAll();
						if(arrShipAll.Find(
							(CAUO_Ship sh) =>
							{
								return sh.GetHasItemSet(it_use.Tid);
							}
						) == null)
						{
		                    CAPopFactory factory = new CAPopFactory(CAText.Get("TITLE_NEW_ITEM_USE_TO_SHIP_CONFIRM", it_use.Name), CAText.Get("MSG_NEW_ITEM_USE_TO_SHIP_CONFIRM"));
		                    factory.AddIconTIDCount(tcwk);

		                    PopBasic pop = factory.EndWithConfirm();
							pop.SetChrImageHOI();
							pop.addEventListener("OnYes", new GEvent.EventFunction( (GEvent evt_yes) => 
							{
								CAScreenBlock cbs = CAScreenBlock.New(CAPlay.trans);
								cbs.addEventListener("OnJobStart", 
									(GEvent evt_screen)=>
									{
										SelectorShip pop_itemuse_ready = SelectorShip.New(CAPlay.view_haven_Id, CAPlay.trans);
										cbs.SetTarget(pop_itemuse_ready);
										pop_itemuse_ready.SetModeSetItem(it_use);
										pop_itemuse_ready.BringForward(true);
										pop_itemuse_ready.StartAppear(true);

										pop_itemuse_ready.RefreshList();
										pop_itemuse_ready.addEventListener("OnDispose", (GEvent.EventFunction)OnEndWorkCompleteDisplay);
									}
								);
							}));
							pop.addEventListener("OnNo", (GEvent.EventFunction)OnEndWorkCompleteDisplay);
							
							return;
						}
					}
				}
				for(int i_wk=0; i_wk < i_cnt_wk; i_wk++)
				{
					CATIDCount tc = arr_rlt_workshop[i_wk];
					CAToast.New(CAText.Get("MSG_GET", CACFG.GetName(tc.tid), tc.count), 240);
				}
				OnEndWorkCompleteDisplay();
			}
			else
			{
				// Mixed path: new agents are shown one by one, then gladias, then either the
				// summary popup or the talk checker. When every bucket is empty, both sequences
				// finish at once and only the talk checker runs.
				DisplayPopAgentNew(arr_rlt_agent,
				                   ()=>
				                   {
					DisplayPopGladiaNew(arr_rlt_gd,
					                    ()=>
					                    {
						// The summary popup is skipped when the workshop, ship, building and
						// equipment buckets are all empty.
						if (i_cnt_wk < 1 && i_cnt_sy < 1 && i_cnt_bd < 1 && i_cnt_eq < 1)
						{
							OnEndWorkCompleteDisplay();
						}
						else
							DisplayEndWorkPop(arr_rlt_workshop, arr_rlt_ship, arr_rlt_canon, arr_rlt_build, arr_rlt_eq);
					}
					                    );
				}
				                   );
			}
		}

		/// <summary>
		/// Opens the agent selector at the right side in item-equip mode, titled with an icon slot
		/// for the equipment and listed for the equipment's haven with no range or type filter.
		/// OnDipose is attached to the selector's OnDispose only when non-null.
		/// </summary>
		public static void ViewEquipToAgent(CAUO_Item_Equip eq, GEvent.EventFunction OnDipose)
		{
			CAScreenBlock cbs = CAScreenBlock.New(CAPlay.trans);
			cbs.addEventListener("OnJobStart", 
				(GEvent evt_screen)=>
				{
					SelectorAgent pop_itemequip_ready = SelectorAgent.New(null);
					cbs.SetTarget(pop_itemequip_ready);
					pop_itemequip_ready.window_view_position = CAUIWindow.VIEW_POSITION.RIGHT;
					pop_itemequip_ready.SetModeItemEquip(eq);
					pop_itemequip_ready.SetTitle(CAText.Get("TITLE_NEW_EQUIP_TO_AGENT"));
					CAItemSlot titleIcon = CAItemSlot.New(null);
					titleIcon.SetByUserObject(eq);
					pop_itemequip_ready.SetTitleIcon(titleIcon);
					titleIcon.OnViewArea();
					pop_itemequip_ready.BringForward(true);
					pop_itemequip_ready.SetList(eq.Id_Haven, ATTACK_RANGE.E0_NONE, ATTACK_TYPE.E0_NONE);
					if (OnDipose != null)
						pop_itemequip_ready.addEventListener("OnDispose", OnDipose);
				}
			);
		}

		/// <summary>
		/// One alert lists the icons in a fixed order: workshop counts, ships, cannons, then
		/// buildings and equipment as user objects. New agents and gladias are not included here
		/// because they have their own popups. Disposing the alert runs the talk checker.
		/// </summary>
		public static void DisplayEndWorkPop(List<CATIDCount> arr_rlt_workshop, List<CATIDCount> arr_rlt_shipyard, List<CATIDCount> arr_rlt_canon, List<CAUO_Building> arr_rlt_build, List<CAUO_Item_Equip> arr_rlt_eq)
		{
			
			CAPopFactory factory = new CAPopFactory(CAText.Get("TITLE_RESULT_WORKS_END"), CAText.Get("MSG_RESULT_WORKS_END"));
			factory.AddIconsTIDCount(arr_rlt_workshop);
			factory.AddIconsTIDCount(arr_rlt_shipyard);
			factory.AddIconsTIDCount(arr_rlt_canon);
			for (int i = 0, i_len = arr_rlt_build.Count; i < i_len; i++)
			{
				factory.AddIconUserObject(arr_rlt_build[i]);
			}
			for (int i = 0, i_len = arr_rlt_eq.Count; i < i_len; i++)
			{
				factory.AddIconUserObject(arr_rlt_eq[i]);
			}
			PopBasic pop = factory.EndWithAlert();
			pop.addEventListener("OnDispose", (GEvent.EventFunction)OnEndWorkCompleteDisplay);
		}

		/// <summary>
		/// The default null parameter lets this run as a GEvent handler or as a plain call.
		/// </summary>
		static void OnEndWorkCompleteDisplay(GEvent evt = null)
		{
			CAUISimTalkChecker.New(CASD_Script.MENU.none);
		}

		/// <summary>
		/// Sends one repair with no price or confirmation step. The name is read before the request
		/// for the toast; if the building is not found, the toast gets an empty name but the
		/// request is still sent.
		/// </summary>
		public static void BuildRepairExec(long l_build_Id)
		{
			CAUO_Building bd = CAPlay.GetBuild(l_build_Id);
			string s_bd_name = bd != null ? bd.Name_Build : string.Empty;
			CAPlay.net.Req_Build_Repair(l_build_Id).Add(
				delegate(CAWebResult wrlt)
				{
					if (wrlt.CheckError(true))
						return;

					CAToast.New(CAText.Get("MSG_BUILD_REPAIRED", s_bd_name), 240);
				}
			);
		}

		/// <summary>
		/// Shows one gladia popup at a time, consuming the list from the head. The next popup opens
		/// when the previous one is disposed. OnComplete runs once the list is empty, immediately
		/// if the list is null or empty on the first call.
		/// </summary>
		public static void DisplayPopGladiaNew(List<CAUO_Gladia> arr_gd, EmptyFunction OnComplete)
		{
			if (arr_gd == null || arr_gd.Count <= 0)
			{
				OnComplete();
				return;
			}
			CAUO_Gladia gd = arr_gd[0];
			PopGladiaNew pop_new_gladia = PopGladiaNew.NewWith(gd);
			// Removal follows popup creation but precedes the listener, so the recursive call sees
			// the list without the gladia just shown.
			arr_gd.RemoveAt(0);
			pop_new_gladia.addEventListener("OnDispose",
				delegate(GEvent evt_dispose)
				{
					DisplayPopGladiaNew(arr_gd, OnComplete);
				}
			);

		}

		/// <summary>
		/// Plays the new-agent popups like DisplayPopGladiaNew. After the last agent's popup
		/// closes, it offers placing that agent on a ship if any of the user's ships has fewer than
		/// 4 agents in that agent's haven; OnComplete runs when that offer closes, or directly
		/// otherwise. Example: two agents give two popups, then the ship check uses the second one.
		/// </summary>
		public static void DisplayPopAgentNew(List<CAUO_Agent> arr_ag, EmptyFunction OnComplete)
		{
			if (arr_ag == null || arr_ag.Count <= 0)
			{
				OnComplete();
				return;
			}
			// bLastAgent is computed before RemoveAt, so a single-element list is recognized as
			// its last agent.
			bool bLastAgent = arr_ag.Count == 1;
			CAUO_Agent ag = arr_ag[0];
			CAHaven hv = CAPlay.GetHaven( ag.Id_Haven );
			PopAgentNew pop_new_agent = PopAgentNew.NewAsAgentNew(ag);
			arr_ag.RemoveAt(0);

			pop_new_agent.addEventListener("OnDispose",
				delegate(GEvent evt_dispose)
				{
					if (bLastAgent == false)
					{
						DisplayPopAgentNew(arr_ag, OnComplete);
					}
					else
					{
						List<CAUO_Ship> arrSh = CAPlay.user.GetShipAll();
						if (arrSh.Find(
							(CAUO_Ship sh) =>
							{
								// The ship list covers all the user's ships, but the occupancy
								// count is taken from the haven captured from the agent before the
								// popups.
								return hv.GetAgentCountInShip(sh.Id) < 4;
							}
						) != null)
						{
							ProcAgentToShip(ag, (GEvent evt)=>{ OnComplete(); });
						}
						else
						{
							OnComplete();
						}
					}
				}
			);
		}

		/// <summary>
		/// A null agent calls OnClose(null) at once so the caller's chain continues. Otherwise
		/// OnClose is attached both to No and to the disposal of the ship selector opened by Yes.
		/// </summary>
		public static void ProcAgentToShip(CAUO_Agent ag, GEvent.EventFunction OnClose)
		{
			if (ag == null)
			{
				if (OnClose != null)
					OnClose(null);
				return;
			}
            PopBasic pop = (new CAPopFactory(null, CAText.Get("MSG_NEW_AGENT_TO_SHIP_CONFIRM"))
                .AddIconUserObject(ag)
                .EndWithConfirm()
                );
			pop.SetChrImageHOI();

			pop.addEventListener("OnYes", new GEvent.EventFunction( (GEvent evt_yes) => 
			                                                {
				CAScreenBlock cbs = CAScreenBlock.New(CAPlay.trans);
				cbs.addEventListener("OnJobStart", 
					(GEvent evt_screen)=>
					{
						SelectorShip pop_new_ag_ship = SelectorShip.New(CAPlay.view_haven_Id, CAPlay.trans);
						cbs.SetTarget(pop_new_ag_ship);
						pop_new_ag_ship.SetModeSetAgent(ag);
						pop_new_ag_ship.BringForward(true);
						pop_new_ag_ship.StartAppear(true);
						pop_new_ag_ship.RefreshList();
						pop_new_ag_ship.addEventListener("OnDispose", OnClose);

					}
				);
			}));
			pop.addEventListener("OnNo", OnClose);
		}
		/// <summary>
		/// Opens the ship selector in use-item mode behind a screen block. No dispose callback is
		/// attached, unlike the other ship selector flows here.
		/// </summary>
		public static void ProcUseItemToShip(CAUO_Item it)
		{
			if (it == null)
				return;
			
			CAScreenBlock cbs = CAScreenBlock.New(CAPlay.trans);
			cbs.addEventListener("OnJobStart", 
			                     (GEvent evt_screen)=>
			                     {
				SelectorShip pop_new_ag_ship = SelectorShip.New(CAPlay.view_haven_Id, CAPlay.trans);
				cbs.SetTarget(pop_new_ag_ship);
				pop_new_ag_ship.SetModeUseItem(it);
				pop_new_ag_ship.BringForward(true);
				pop_new_ag_ship.StartAppear(true);
				pop_new_ag_ship.RefreshList();
				
			}
			                     );
		}

		/// <summary>
		/// Checks agent and gladia capacity before opening the cocoon selector. A selection runs
		/// CocoonReleaseExec, and the selector is disposed only when that returns true, so after a
		/// refusal it stays open for another choice.
		/// </summary>
		public static void CocoonReleasePrepare(Transform transform, long Id_Haven)
		{
			if (CocoonReleaseCheckHouse(Id_Haven)==false)
				return;

		    PopSelectorItem se = PopSelectorItem.NewCocoonRelease(Id_Haven, null);
		    se.addEventListener("OnSelectCocoon",
		        (GEvent evt) =>
		        {
					PopSelectorItem pop = evt.GetTarget<PopSelectorItem>();
            	    CAUO_Cocoon cc = evt.GetValue<CAUO_Cocoon>();
					if(CocoonReleaseExec(cc))
					{
						if(pop!=null)
							pop.Dispose();
					}
		        }
		    );
			se.StartAppear(transform);
		}

		/// <summary>
		/// Returns false for an unknown haven, or with an alert when agents or gladias have reached
		/// their limit. Example: 20 agents with limit_agent 20 stops here. True means both counts
		/// are below their limits.
		/// </summary>
		public static bool CocoonReleaseCheckHouse(long Id_Haven)
		{
			CAHaven hv = CAPlay.GetHaven(Id_Haven);
			if (hv == null)
				return false;

			if (hv.GetAgentCount() >= hv.limit_agent)
			{
				PopBasic.Alert(CAText.Get("TOPMENU_MSG_ALERT_AGENT_MAX"), CAText.Get("TOPMENU_HELP_ALERT_AGENT_MAX", hv.GetAgentCount(), hv.limit_agent));
				return false;
			}
			if (hv.GetGladiaCount() >= hv.limit_gladia)
			{
				PopBasic.Alert(CAText.Get("TOPMENU_MSG_ALERT_GLADIA_MAX"), CAText.Get("TOPMENU_HELP_ALERT_GLADIA_MAX", hv.GetGladiaCount(), hv.limit_gladia));
				return false;
			}

			return true;
		}

		/// <summary>
		/// Re-checks capacity, needs a free hospital found with the cocoon config's MinBdLv, and
		/// takes the haven's first cocoon with the same Tid rather than the instance passed in. It
		/// returns true as soon as the incubate request is sent, before the reply, so true does not
		/// mean the server accepted it.
		/// </summary>
		public static bool CocoonReleaseExec(CAUO_Cocoon cc)
		{
			if (cc == null)
				return false;
			
			if (CocoonReleaseCheckHouse(cc.Id_Haven) == false)
				return false;
			
			CAHaven hv = CAPlay.GetHaven(cc.Id_Haven);
			if (hv == null)
				return false;

			CAUO_Building bd_hosp = hv.GetBuildFreeFirst(BUILD_TGROUP.HOSPITAL, cc.config.MinBdLv);
			if (bd_hosp == null)
			{
				PopBasic.Alert( string.Empty, CAText.Get("CREATE_NO_WORKER_HOSPITAL", cc.config.MinBdLv));
				return false;
			}	
			
			CAUO_Cocoon ccGet = hv.GetCocoonFirst(cc.Tid, true);
			if (ccGet == null)
				return false;

			string s_name_cc = ccGet.Name;
			CAPlay.net.Req_Work_CocoonIncubate(ccGet.Id, bd_hosp.Id).Add(
				delegate(CAWebResult wrlt)
				{
					if (wrlt.CheckError(true))
						return;
					CAToast.New(CAText.Get("MSG_COCOON_RELEASE_STARTED", s_name_cc), 240);
				}
			);

			return true;

						
		}

		/// <summary>
		/// Bound items: not yet bound (BindAgentId &lt;= 0) asks a warning confirmation first;
		/// bound to another agent shows an alert and stops; bound to this agent equips directly.
		/// Unbound items worn by another agent ask to move, unsetting first and equipping only
		/// after the unset succeeds. Items on no agent are equipped at once.
		/// </summary>
		public static void AgentEquipSet(CAUO_Item_Equip it_eq, CAUO_Agent ag, int i_slot_no)
		{
			if (it_eq == null || ag == null)
				return;

			if (it_eq.IsBind)
			{
				if (it_eq.BindAgentId <= 0)
				{
					PopBasic pop = PopBasic.Confirm(CAText.Get("MSG_WARNING"), CAText.Get("MSG_CONFIRM_EQUIP_BIND_SET", it_eq.Name));
					pop.addEventListener("OnYes", (GEvent ev) =>
					{
						AgentEquipSet(it_eq.Id, ag.Id, i_slot_no);
					});

					return;
				}
				else if (it_eq.BindAgentId != ag.Id)
				{
					CAUO_Agent agBinded = CAPlay.GetAgent(it_eq.BindAgentId);
					PopBasic.Alert(null, CAText.Get("MSG_EQUIP_BINDED", agBinded!=null?agBinded.NameAgent:string.Empty));
					return;
				}

				AgentEquipSet(it_eq.Id, ag.Id, i_slot_no);
				return;
			}

			if (it_eq.AgentId > 0)
			{
				CAUO_Agent agBinded = CAPlay.GetAgent(it_eq.AgentId, it_eq.Id_Haven);
				if (agBinded == null)
				{
					// When the current wearer is not found locally, only the unset request is
					// sent; no equip is attempted in this call.
					CAPlay.net.Req_Agent_EquipUnset(it_eq.AgentId, it_eq.AgentSlotNo);
					return;
				}

				// Ids are copied into locals for the nested unset callback, which runs after the
				// move is confirmed and the unset reply arrives.
				long local_it_eq_Id = it_eq.Id;
				long local_agent_Id = ag.Id;

				PopBasic pop = PopBasic.Confirm(CAText.Get("CONFIRM_EQUIP_MOVE_TITLE"), CAText.Get("CONFIRM_EQUIP_MOVE_TEXT", it_eq.Name, agBinded.NameAgent, ag.NameAgent));
				pop.addEventListener("OnYes", (GEvent ev) =>
				{
					CAPlay.net.Req_Agent_EquipUnset(it_eq.AgentId, it_eq.AgentSlotNo).Add(
						delegate(CAWebResult wrlt)
						{
							if (wrlt.CheckError())
								return;

							AgentEquipSet(local_it_eq_Id, local_agent_Id, i_slot_no);
						});
				});
			}
			else
			{
				AgentEquipSet(it_eq.Id, ag.Id, i_slot_no);
			}


		}

		/// <summary>
		/// Sends the equip request by ids with no client-side checks and shows a toast on success.
		/// The object overload calls this after its bind and move rules.
		/// </summary>
		public static void AgentEquipSet(long id_item, long id_agent, int i_slot_no)
		{
			CAPlay.net.Req_Agent_EquipSet(id_item, id_agent, i_slot_no).Add(
				delegate(CAWebResult wrlt)
				{
					if (wrlt.CheckError())
						return;

					CAToast.New(CAText.Get("MSG_AGENT_EQUIP_SET"), 240);
				}
			);
		}

		/// <summary>
		/// Converts the haven's ships needing repair into an id list for the list overload. An
		/// unknown haven does nothing, and no damaged ships gives the no-repair toast.
		/// </summary>
		public static void ShipRepairPrepare(long l_id_haven)
		{
			CAHaven hv = CAPlay.GetHaven(l_id_haven);
			if (hv == null)
				return;
			List<CAUO_Ship> arrSh = hv.GetShipsNeedRepair();
			if (arrSh.Count <= 0)
			{
				CAToast.New(CAText.Get("MSG_SHIP_REPAIR_NO"), 240);
				return;
			}
			List<long> arrShId = new List<long>();
            for (int i = 0, i_len = arrSh.Count; i < i_len; i++)
            {
                arrShId.Add(arrSh[i].Id);
            }
            ShipRepairPrepare(arrShId);
		}
						
		/// <summary>
		/// Asks the server for the total repair price. A confirmation with a nyang icon appears
		/// only when SHIP_REPAIR_PRICE is present with Nyang &gt; 0; a zero price ends the flow
		/// without a repair request. Yes passes the same ids and price on to ShipRepairExec.
		/// </summary>
		public static void ShipRepairPrepare(List<long> arr_ship_ids)
		{
			if (arr_ship_ids == null || arr_ship_ids.Count <= 0)
				return;
			
			int i_ship_count = arr_ship_ids.Count;
			CAPlay.net.Req_Ship_Repair_Price(arr_ship_ids).Add(
				delegate(CAWebResult wrlt)
				{
					if (wrlt.CheckError())
						return;

					JToken jt = wrlt.result.FirstTokenInTree(GString.EnumToString(PACKET_CODE.SHIP_REPAIR_PRICE));
					if (jt != null)
					{
						int Nyang = jt.To<int>("Nyang");
						if (Nyang <= 0)
							return;

		                CAPopFactory factory = new CAPopFactory(null, CAText.Get("CONFIRM_SHIP_REPAIR", i_ship_count));
                        factory.AddIcon(CAItemType.nyang, Nyang);

                        PopBasic pop = factory.EndWithConfirm();
						pop.addEventListener("OnYes", 
						                     (GEvent evt_yes)=>
						                     {
							ShipRepairExec(arr_ship_ids, Nyang);
						}
						                     );
					}
					
				});
		}

		/// <summary>
		/// Nyang is used only in the toast text; the request itself sends only the ids. Example: 3
		/// ships and price 150 give a toast formatted with 3 and 150.
		/// </summary>
		public static void ShipRepairExec(List<long> arr_ship_ids, int Nyang)
		{
			if (arr_ship_ids == null || arr_ship_ids.Count <= 0)
				return;
			
			int i_ship_count = arr_ship_ids.Count;
			CAPlay.net.Req_Ship_Repare(arr_ship_ids).Add(
				delegate(CAWebResult wrlt)
				{
                    if (wrlt.CheckError())
                        return;

                    CAToast.New(CAText.Get("MSG_SHIP_REPAIRED", i_ship_count, Nyang), 240);
                });

		}

		/// <summary>
		/// Fetches the unequip price. A price of zero or less unsets at once without asking;
		/// otherwise a confirmation shows the nyang cost first. A reply without
		/// GLADIA_UNEQUIP_PRICE does nothing.
		/// </summary>
		public static void GladiaUnsetPrepare(string s_name_gladia, long l_id_agent, int i_slot_no)
		{
			CAPlay.net.Req_Gladia_UnsetPrice(l_id_agent, i_slot_no).Add(
				delegate(CAWebResult wrlt)
				{
					JToken jt = wrlt.result.FirstTokenInTree(GString.EnumToString(PACKET_CODE.GLADIA_UNEQUIP_PRICE));
					if (jt != null)
					{
						int Nyang = jt.To<int>("Nyang");
						if (Nyang <= 0)
						{
							GladiaUnsetExec(s_name_gladia, l_id_agent, i_slot_no);
							return;
						}

		                CAPopFactory factory = new CAPopFactory(null, CAText.Get("CONFIRM_GLADIA_UNSET", s_name_gladia, Nyang));
                        factory.AddIcon(CAItemType.nyang, Nyang);

                        PopBasic pop = factory.EndWithConfirm();
						pop.addEventListener("OnYes", 
						                     (GEvent evt_yes)=>
						                     {
							GladiaUnsetExec(s_name_gladia, l_id_agent, i_slot_no);
						}
						                     );
					}

				});
		}
		
		/// <summary>
		/// Sends the gladia unset request for the agent and slot, and shows a toast with the
		/// gladia's name on success.
		/// </summary>
		public static void GladiaUnsetExec(string s_name_gladia, long l_id_agent, int i_slot_no)
		{
			CAPlay.net.Req_Gladia_Unset(l_id_agent, i_slot_no).Add(
			    delegate(CAWebResult wrlt_unset)
			    {
			        if (wrlt_unset.CheckError())
			            return;
					
					CAToast.New(CAText.Get("MSG_GLADIA_UNSET", s_name_gladia), 240);
					
			    });
		}

		/// <summary>
		/// Finds the first use item in the ship's haven whose Tid matches the config and sends it
		/// to the slot from GetItemSlotEmpty. A returned 0 is sent as slot 1. No matching item, or
		/// an unknown haven, sends nothing.
		/// </summary>
		public static void SetItemToShipEmptySlot(CAUO_Ship sh, CACFG_Item_Use cfg_it)
		{
			if (sh == null || cfg_it == null)
				return;
			CAHaven hv = CAPlay.GetHaven(sh.Id_Haven);
			if (hv == null)
				return;
			CAUO_Item it = hv.GetItems(CACFG.Type.item_use).Find((CAUO_Item itt)=>{return itt.Tid == cfg_it.Tid; });

			if (it == null)
				return;

			int i_slot_no = sh.GetItemSlotEmpty();
			if (i_slot_no == 0)
				i_slot_no = 1;

			CAPlay.net.Req_Ship_ItemUseSet(it.Id, sh.Id, i_slot_no).Add(
			    delegate(CAWebResult wrlt)
			    {
					if (wrlt.CheckError())
						return;
					
					CAToast.New(CAText.Get("ITEM_USE_SET_TO_SHIP", it.Name), 240);
					
			    });
		}
		
		/// <summary>
		/// Opens the agent detail view centered and self-disposing, created only after the screen
		/// block reports OnJobStart.
		/// </summary>
		public static void ShowAgentDetail(CAUO_Agent ag_view)
		{
			CAScreenBlock cbs = CAScreenBlock.New(CAPlay.trans);
			cbs.addEventListener("OnJobStart",
				(GEvent evt_screen) => {
					ViewAgentDetail v = ViewAgentDetail.New(null);
					cbs.SetTarget(v);
					v.isSelfDispose = true;
					v.window_view_position = CAUIWindow.VIEW_POSITION.CENTER;
					v.BringForward(true);
					v.StartAppear(true);
					v.SetAgent(ag_view);
				}
			);


		}

		/// <summary>
		/// When the ship already carries a cannon, that cannon is unset first and the new one is
		/// set only after the unset succeeds. Otherwise the new one is set directly. The haven is
		/// only checked for existence.
		/// </summary>
		public static void SetCanonToShipEmptySlot(CAUO_Ship sh, CACFG_Item_Canon cfg_it, bool bRemovePrev = true)
		{
			if (sh == null || cfg_it == null)
				return;

			CAHaven hv = CAPlay.GetHaven(sh.Id_Haven);
			if (hv == null)
				return;
			if (sh.Canon != null)
			{
				CAPlay.net.Req_Ship_CanonUnset(sh.Id).Add(
				delegate(CAWebResult wrlt_unset)
				{
					if (wrlt_unset.CheckError())
						return;

					SetCannonToShip( sh, cfg_it );

				}
				);
			}
			else
			{
				SetCannonToShip( sh, cfg_it );
			}

		}

		/// <summary>
		/// Checks ship-type compatibility before the set request. On success it shows a toast with
		/// the cannon and ship names.
		/// </summary>
		public static void SetCannonToShip(CAUO_Ship sh, CACFG_Item_Canon cfg_it )
		{
			if (sh == null || cfg_it == null)
				return;

			if (CheckCannonToShip(cfg_it, sh) == false)
				return;

			CAPlay.net.Req_Ship_CanonSet(sh.Id, cfg_it.Tid).Add(
				delegate (CAWebResult wrlt_set)
				{
					if (wrlt_set.CheckError())
						return;

					CAToast.New(CAText.Get("MSG_CANNON_SET", cfg_it.Name, sh.NameShip), 240);
				}
			);
		}

		/// <summary>
		/// Items whose config is not a cannon config return false without a toast.
		/// </summary>
		public static bool CheckCannonToShip(CAUO_Item it, CAUO_Ship ship)
		{
			if (it.config_item != null && it.config_item is CACFG_Item_Canon)
			{
				CACFG_Item_Canon cfgC = (CACFG_Item_Canon)it.config_item;
				return CheckCannonToShip(cfgC, ship);
			}
			return false;
		}

		/// <summary>
		/// Null arguments give false without a toast. When the cannon lists ship types, the ship's
		/// config type must be among them; otherwise a toast lists the allowed types and the result
		/// is false. Cannons without ship types fit any ship.
		/// </summary>
		public static bool CheckCannonToShip(CACFG_Item_Canon cfg_cn, CAUO_Ship ship)
		{
			if (cfg_cn == null || ship == null)
				return false;

			if (cfg_cn.hasShipType)
			{
                if (System.Array.IndexOf(cfg_cn.ShipType, ship.config.type) < 0)
                {
                    CAToast.New(CAText.Get("MSG_CANNOT_EQUIP_CANNON", CAG.GetShipTypesText(cfg_cn.ShipType)), 240);
                    return false;
                }
			}
			return true;
		}
		
		/// <summary>
		/// Re-reads the agent from the ship's haven by id and stops if the agent is missing or
		/// already on a ship (ShipId &gt; 0). It scans slots 1 to 4 for the first empty one; with
		/// slots 1 and 2 taken, slot 3 is used. With all four taken, no request is sent.
		/// </summary>
		public static void  SetAgentToShipEmptySlot(CAUO_Ship sh, CAUO_Agent ag_org)
		{
			if (sh == null || ag_org == null)
				return;

			CAHaven hv = CAPlay.GetHaven(sh.Id_Haven);
			if (hv == null)
				return;



			CAUO_Agent ag = hv.GetAgent(ag_org.Id);
			if (ag == null || ag.ShipId > 0)
				return;

			int i_slot_no = 0;
			for(int i = 1; i <= 4; i++)
			{
				if (hv.GetAgentInShipAt(sh.Id, i) == null)
				{
				    i_slot_no = i;
				    break;
				}
			}

            if (i_slot_no <= 0)
                return;

            long l_agt_id = ag.Id;
			string s_name_agent = ag.Name;
			CAPlay.net.Req_Ship_SetAgent(sh.Id, i_slot_no, l_agt_id).Add(
			    delegate(CAWebResult wrlt)
			    {
					if (wrlt.CheckError())
						return;
					CAToast.New(CAText.Get("AGENT_SET_TO_SHIP", s_name_agent), 240);
					
			    });
		}

		/// <summary>
		/// Returns false when the user's Sphere is at least i, meaning the caller may spend.
		/// Otherwise it offers the shop's sphere tab, with s prefixed to the message, and returns
		/// true. Example: Sphere 10 and i 15 show the offer and return true; Sphere 15 and i 15
		/// return false.
		/// </summary>
		public static bool CheckCash(int i, string s="")
		{
			if (CAPlay.user.Sphere >= i)
				return false;

			PopBasic pop = PopBasic.Confirm(CAText.Get("TITLE_NOT_ENOUGH_SPHERE"), s + CAText.Get("MSG_NOT_ENOUGH_SPHERE_CONFIRM_BUY", i, CAPlay.user.Sphere));
			pop.SetChrImageHOI();
			pop.addEventListener("OnYes", (GEvent evt_yes) => 
			                             {
				CA.UI.Shop.PopGameShop.New(CA.UI.Shop.PopGameShop.TAB.SPHERE);
			                             });
			
			return true;
		}

		/// <summary>
		/// Colors the label by altitude thresholds, then prints whole kilometres using integer
		/// division. Example: 45999 uses the second color and prints "45km"; 40000 uses the first
		/// color; 50001 uses c_Normal.
		/// </summary>
		public static void SetTextAltitude(UILabel lb, int i_altitude, Color c_Normal)
		{
			if (lb == null)
				return;

			if (i_altitude <= 40000)
			{
				lb.color = new Color32(0xFF, 0x44, 0x44, 0xFF);//40km Lteq
			}
			else if (i_altitude <= 50000)
			{
				lb.color = new Color32(0xFF, 0xB6, 0x44, 0xFF);//50km Lteq
			}
			else
			{
				lb.color = c_Normal;
			}

			GNGUI.SetText(lb, (i_altitude/1000) + "km");
		}

		/// <summary>
		/// Colors the label with GetColorForWarning and prints the value formatted by
		/// CAG.FormatNum.
		/// </summary>
		public static void SetTextForWarning(UILabel lb, long l_value, long l_limit, double d_rate_warning, Color c_Normal)
		{
			if (lb == null)
				return;
			lb.color = GetColorForWarning(l_value, l_limit, d_rate_warning, c_Normal);
			GNGUI.SetText(lb, CAG.FormatNum(l_value));
		}

		/// <summary>
		/// A limit of 0 is treated as 1. Values above the limit use the over color; values above
		/// limit times rate (cast to long) use the warning color. Example with limit 100 and rate
		/// 0.8: 101 is over, 100 and 81 are warning, 80 is normal.
		/// </summary>
		public static Color GetColorForWarning(long l_value, long l_limit, double d_rate_warning, Color c_Normal)
        {
            if (l_limit == 0) l_limit = 1;
			if (l_value > l_limit)
			{
				return new Color32(0xFF, 0x44, 0x44, 0xFF);//Over
			}
			else if (l_value > (long)(l_limit * d_rate_warning))
			{
				return new Color32(0xFF, 0xB6, 0x44, 0xFF);//Warning
			}
			else
			{
				return c_Normal;
			}
			
		}

		/// <summary>
		/// Wraps the value in NGUI color tags closed by "[-]". Unlike GetColorForWarning, the over
		/// test is &gt;=, so with limit 100 and rate 0.8 a value of 100 gets the over tag here.
		/// Below the warning threshold, c_Normal is prefixed; its default "[-]" gives "[-]80[-]".
		/// </summary>
		public static string SetBBCodeForWarning(long l_value, long l_limit, double d_rate_warning, string c_Normal="[-]")
		{
			if (l_limit == 0) l_limit = 1;
			if (l_value >= l_limit)
			{
				return "[FF4444]" + l_value.ToString() + "[-]";//Over
			}
			else if (l_value > (long)(l_limit * d_rate_warning))
			{
				return "[FFB644]" + l_value.ToString() + "[-]";//Warning
			}
			else
			{
				return c_Normal + l_value.ToString() + "[-]";
			}
			
		}

		/// <summary>
		/// Ignores non-positive user ids. On OK, an empty message is ignored without notice, a
		/// message under 8 characters or an active send cooldown shows an alert, and the input
		/// popup stays open in each case. Otherwise attachments are summed per type and the mail is
		/// sent, after an extra confirmation when any attachment slot exists.
		/// </summary>
		public static void ProcSendMail(long l_Id_User, string s_user_name)
		{
			if (l_Id_User <= 0)
				return;
			bool b_is_friend = CAPlay.user.GetIsFriend(l_Id_User);
			PopMessageInput pop_input_new = PopMessageInput.New(b_is_friend);
			pop_input_new.SetTexts(CAText.Get("INPUT_MAIL_TITLE", s_user_name), string.Empty);
			pop_input_new.addEventListener("OnOk", (GEvent e) => 
			                           {
				if (l_Id_User <= 0)
					return;

				PopMessageInput pop_input = e.GetTarget<PopMessageInput>();
				string s_msg = pop_input.text_input;
				if (string.IsNullOrEmpty(s_msg))
					return;
				
				if (s_msg.Length < 8)
				{
					PopBasic.Alert(null, CAText.Get("INPUT_MAIL_TOO_SHORT"));
					return;
				}
				int i_sec = CASvr_Mail.GetMailNextSendableSec(l_Id_User);
				if (i_sec > 0)
				{
					PopBasic.Alert(null, CAText.Get("INPUT_MAIL_LIMIT", CAG.FormatTime(i_sec, "99FF00")));
					return;
				}

				List<CAItemSlot> arrAttach = pop_input.GetAttach();
				long i_nyang = 0;
				long i_food = 0;
				long i_a = 0;
				long i_b = 0;
				long i_c = 0;
				long i_d = 0;
				if (arrAttach.Count > 0)
				{
					// Counts are summed per type; two nyang slots of 100 and 50 give i_nyang 150.
					// Slot types outside these six are not sent.
					foreach (CAItemSlot s in arrAttach)
					{
						if (s == null)
							continue;

						switch (s.type)
						{
						case CAItemType.rscA:
							i_a += s.count;
							break;
						case CAItemType.rscB:
							i_b += s.count;
							break;
						case CAItemType.rscC:
							i_c += s.count;
							break;
						case CAItemType.rscD:
							i_d += s.count;
							break;
						case CAItemType.food:
							i_food += s.count;
							break;
						case CAItemType.nyang:
							i_nyang += s.count;
							break;
						}
					}

					// With attachments, the input popup is disposed only when the confirmation is
					// accepted, so declining returns to the open input.
					PopBasic pop_free = PopBasic.Confirm(string.Empty, CAText.Get("MSG_CONFIRM_SEND_FRIEND"));
					pop_free.addEventListener("OnYes",
						(GEvent ev_yes) =>
						{
							pop_input.Dispose();
							SendMail(b_is_friend, l_Id_User, s_msg, i_a, i_b, i_c, i_d, i_food, i_nyang);
						}
					);

				}
				else
				{
					pop_input.Dispose();
					SendMail(b_is_friend, l_Id_User, s_msg, i_a, i_b, i_c, i_d, i_food, i_nyang);
				}

			});

		}

		/// <summary>
		/// Friends get the message with all attachment amounts; other users get only the message,
		/// so any amounts are not sent. On success it shows the sent toast and records the
		/// recipient with CASvr_Mail.AddMailSended.
		/// </summary>
		public static void SendMail(bool b_is_friend, long l_Id_User, string s_msg, long i_a, long i_b, long i_c, long i_d, long i_food, long i_nyang)
		{
			List<CAWebResultCallBack> wrltAsync = null;
			if (b_is_friend)
			{
				wrltAsync = CAPlay.net.Req_Mail_Send_Friend(l_Id_User, s_msg, i_a, i_b, i_c, i_d, i_food, i_nyang);
			}
			else
			{
				wrltAsync = CAPlay.net.Req_Mail_Send(l_Id_User, s_msg);
			}
			wrltAsync.Add(
				delegate(CAWebResult wrlt)
				{
					if (wrlt.CheckError())
						return;
					
					CAToast.New(CAText.Get("MSG_MAIL_SENDED"), 240);
					
					CASvr_Mail.AddMailSended(l_Id_User);
				}
			);

		}

		/// <summary>
		/// Shows the time until the next challenge point, computed from server time, together with
		/// the sphere cost of an immediate refill. Yes runs OnYesRestoreChallengePoint.
		/// </summary>
		public static void DisplayChallengePointZero()
		{
			int i_sec_next_recv_point = CAPlay.GetRemainSecServerTime(CAPlay.user.ChanllengePointNextDt);
			PopBasic pop = PopBasic.Confirm(CAText.Get("TITLE_CHALLENGE_POINT_NO"), CAText.Get("MSG_CHALLENGE_POINT_NO", CAG.FormatTime(i_sec_next_recv_point, "99FF00") , CAUser.RAID_TICKET_RECOVER_SPHERE));
			pop.addEventListener("OnYes", OnYesRestoreChallengePoint);

		}

		/// <summary>
		/// Sends the recover request only after CheckCash allows the spend, and shows a toast on
		/// success.
		/// </summary>
		public static void OnYesRestoreChallengePoint(GEvent evt = null)
		{
			if (CheckCash(CAUser.RAID_TICKET_RECOVER_SPHERE) == true)
				return; // 구매가능한지 체크, 불가능시 구매방법으로 넘겨줌

			CAPlay.net.Req_User_ChallengePointRecover().Add(
				delegate(CAWebResult wrlt)
				{
					if (wrlt.CheckError())
						return;

					CAToast.New(CAText.Get("MSG_CHALLENGE_POINT_RESTORED"), 240);
				});
		}

		/// <summary>
		/// Resolves both text keys through CAText, formatting the text with the tech's name, adds
		/// the tech icon and the HOI character image, and returns the finished alert.
		/// </summary>
		public static PopBasic  DisplayPopNeedTech(string s_cd_title, string s_cd_text, string s_tid_tech)
		{
			return new CAPopFactory(CAText.Get(s_cd_title), CAText.Get(s_cd_text, CACFG.GetName(s_tid_tech)))
				.AddIcon(s_tid_tech)
				.EndWithAlert()
				.SetChrImageHOI();
		}

		/// <summary>
		/// Plays the attachment's new agents one by one, then its new gladias, then one alert for
		/// the remaining attachments. The lists returned by att are consumed as they are shown.
		/// </summary>
		public static void ShowAttachStart(CASvr_Attach att, string s_pop_title, string s_pop_msg)
		{
			ShowAttachNewAgent(att.GetNewAgents(), att.GetNewGladias(), att, s_pop_title, s_pop_msg);
		}
		
		// 새로운 에이전트를 먼저 보여준다.
		static void ShowAttachNewAgent(List<CAUO_Agent> arr_ag, List<CAUO_Gladia> arr_gd, CASvr_Attach att, string s_pop_title, string s_pop_msg)
		{
			if (arr_ag == null || arr_ag.Count <= 0)
			{
				ShowAttachNewGladia(arr_gd, att, s_pop_title , s_pop_msg);
				return;
			}
			CAUO_Agent ag = arr_ag[0];
			PopAgentNew pop_s = PopAgentNew.NewAsAgentNew(ag);
			arr_ag.RemoveAt(0);
			pop_s.addEventListener("OnDispose",
			                    (GEvent evt_dispose_pop) => {
				ShowAttachNewAgent(arr_ag, arr_gd, att, s_pop_title , s_pop_msg);
												   });
		}

		/// <summary>
		/// Gladia stage of the attachment sequence. When the list is exhausted it moves on to
		/// ShowAttachAnother.
		/// </summary>
		static void ShowAttachNewGladia(List<CAUO_Gladia> arr_gd, CASvr_Attach att, string s_pop_title, string s_pop_msg)
		{
			if (arr_gd == null || arr_gd.Count <= 0)
			{
				ShowAttachAnother(att, s_pop_title , s_pop_msg);
				return;
			}
			CAUO_Gladia gd = arr_gd[0];
			PopGladiaNew pop_s = PopGladiaNew.NewWith(gd);
			arr_gd.RemoveAt(0);
			pop_s.addEventListener("OnDispose",
			                    (GEvent evt_dispose_pop) => {
				ShowAttachNewGladia(arr_gd, att, s_pop_title , s_pop_msg);
												   });
		}

		/// <summary>
		/// Shows the attachment alert only when rowCountAttach is positive. Otherwise the sequence
		/// ends with no popup.
		/// </summary>
		static void ShowAttachAnother(CASvr_Attach att, string s_pop_title, string s_pop_msg)
		{
			if (att.rowCountAttach <= 0)
				return;
			
			CAPopFactory factory = new CAPopFactory(s_pop_title, s_pop_msg, 20);
			factory.AddIconsAttach(att);
			factory.EndWithAlert();
		}

		/// <summary>
		/// When GRootChecker.checkRootPaths reports a hit, it sets CANet.IS_FRD, shows an alert,
		/// quits the application once that alert is disposed, and returns true. Otherwise it
		/// returns false.
		/// </summary>
		public static bool CheckRootDevice()
		{
			bool b_pass_forcelly = false;
			if (b_pass_forcelly)
				return false;

			if (GRootChecker.checkRootPaths())
			{
				CANet.IS_FRD = true;
				PopBasic pop = PopBasic.Alert(null, "Rooted device detected. Cannot run solidus.");
				pop.addEventListener("OnDispose", 
				                     (GEvent ev) =>
				                     {
					GUnity.ApplicationQuit();
				});
				return true;
			}
			return false;
		}

		/// <summary>
		/// Event-based form of the agent-then-gladia sequence that dispatches EVENT_END instead of
		/// calling a callback. Listeners for "OnEnd" must be added before Run, because with empty
		/// lists the event is dispatched inside Run itself.
		/// </summary>
		public class CADisplayNew : EventDispatcher 
		{
			public const string EVENT_END = "OnEnd";
			public CADisplayNew()
			{
			}
			
			public void Run(List<CAUO_Agent> arr_ag, List<CAUO_Gladia> arr_gd)
			{
				DisplayNewAgent(arr_ag, arr_gd);
			}
			
			/// <summary>
			/// Consumes the agent list head-first, one popup per agent, and hands over to the
			/// gladia stage once the list is null or empty.
			/// </summary>
			void DisplayNewAgent(List<CAUO_Agent> arr_ag, List<CAUO_Gladia> arr_gd)
			{
				if (arr_ag == null || arr_ag.Count <= 0)
				{
					DisplayPopGladiaNew(arr_gd);
					return;
				}
				CAUO_Agent ag = arr_ag[0];
				PopAgentNew pop_new_agent = PopAgentNew.NewAsAgentNew(ag);
				arr_ag.RemoveAt(0);
				
				pop_new_agent.addEventListener("OnDispose",
					delegate(GEvent evt_dispose_pop)
				{
					DisplayNewAgent(arr_ag, arr_gd);
				}
				);
			}

			/// <summary>
			/// Consumes the gladia list the same way. When it is empty it dispatches EVENT_END,
			/// which ends the whole run.
			/// </summary>
			public void DisplayPopGladiaNew(List<CAUO_Gladia> arr_gd)
			{
				if (arr_gd == null || arr_gd.Count <= 0)
				{
					dispatchEvent(EVENT_END);
					return;
				}
				CAUO_Gladia gd = arr_gd[0];
				PopGladiaNew pop_new_gladia = PopGladiaNew.NewWith(gd);
				arr_gd.RemoveAt(0);
				pop_new_gladia.addEventListener("OnDispose",
					delegate(GEvent evt_dispose)
				{
					DisplayPopGladiaNew(arr_gd);
				}
				);
			}
		}

		/// <summary>
		/// One row of the SPHERE_PRICE_LIST reply. Each field is read from the JSON key of the same
		/// name.
		/// </summary>
		public class SpherePrice
		{
			public SPHERE_PRICE_TYPE SpherePriceType;
			public int Sphere;
			public int TimePoint;
			public long Id;
			public string Tid;

			public SpherePrice(JToken jo)
			{
				SpherePriceType = jo.ToEnum<SPHERE_PRICE_TYPE>("SpherePriceType");
				Sphere = jo.ToInt32("Sphere");
				TimePoint = jo.ToInt32("TimePoint");
				Id = jo.ToInt32("Id");
				Tid = jo.ToString("Tid");
			}

			/// <summary>
			/// Always returns a list, empty when the token is missing or not an array, so callers
			/// can call Find or Count without a null check. Entries that are not objects are
			/// skipped; [obj, 5, obj] yields two prices.
			/// </summary>
			public static List<SpherePrice> Parse(JObject root)
			{
				List<SpherePrice> list = new List<SpherePrice>();
				
				JToken jt_list = root.FirstTokenInTree(GString.EnumToString(PACKET_CODE.SPHERE_PRICE_LIST));
				if (jt_list == null || jt_list.Type != Newtonsoft.Json.Linq.JTokenType.Array)
					return list;
				
				JArray arrSp = (JArray)jt_list;
				for (int i = 0, i_len = arrSp.Count; i < i_len; i++)
				{
					if (arrSp[i].Type != Newtonsoft.Json.Linq.JTokenType.Object)
						continue;
					
					JObject obj = (JObject)arrSp[i];
					
					list.Add(new SpherePrice(obj));
				}
				return list;
			}
		}
	}
}
