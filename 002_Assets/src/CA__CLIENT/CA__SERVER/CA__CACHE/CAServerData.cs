/*
 * Parses server packet JSON into an act-entry record and an act-result record. CASD_ActEnter.Get
 * searches the whole token tree for the ACT_ID_TID packet node and builds an instance only when
 * both the id and the tid are usable. The CASD_ActResult constructor reads ship, capacity, score,
 * fixed and random rewards, per-agent experience results, messages, and an ActInfo block; the Tid
 * prefix of that block picks the quest, dispatch or hunt parser. The fixed and random rewards are
 * combined lazily, and the combined TidIds are resolved through CAPlay to list the agents and
 * gladia that were newly received.
 */
using System;
using System.Collections.Generic;
using Zenbenia;
using Zenbenia.Json;
using Newtonsoft.Json.Linq;
using CaGameLib;
using CA.Graphic;
using Zenbenia.Util;

namespace CA.ServerData {
	public class CASD_ActEnter {
		public long actID;
		public string tid;

		CASD_ActEnter(long actID, string tid, ACT_TYPE t) {
			this.actID = actID;
			this.tid = tid;
			act_type = t;
		}

		/// <summary>
		/// Returns null when the packet node is absent, when ActId is not positive, or when Tid is
		/// null or empty, so callers must check for null. When no type is passed, act_type is none.
		/// </summary>
		public static CASD_ActEnter Get(JToken jt, ACT_TYPE type = ACT_TYPE.none) {
			string s = GString.EnumToString(CaGameLib.CONSTANT.PACKET_CODE.ACT_ID_TID);
			var tx = GJSConvert.FirstTokenInTree(jt, s);
			if (tx == null) return null;

			long actID = GJSConvert.To<long>(tx, "ActId");
			string tid = GJSConvert.To<string>(tx, "Tid");
			if (actID > 0 && !String.IsNullOrEmpty(tid)) {
				return new CASD_ActEnter(actID, tid, type);
			}

			return null;
		}

		public ACT_TYPE act_type { get; private set; }
		public enum ACT_TYPE {
			none,
			quest,
			war_pillage, war_general,
			bout,
			invasion,

			etc,
		}
	}

	/// <summary>
	/// 5/22 class 이름 : ActResult -> CASD_ActResult 변경 
	/// </summary>
	public class CASD_ActResult : CAServerData {
		public bool isWin = true;

		/// <summary>
		/// 자동습득 규칙 - Reward는 확률과 관련되서 Fixed가 없이 들어 왔으나, 서버에서 Reward 태그 인식을 FixedReward로 바뀌어 들어옴.
		/// </summary>
		public CaGameLib.CONSTANT.ACT_TYPE type;
		public long ShipId;
		public long CapacityRewards;
		public long CapacityShip;
		public CASD_ActResult_Reward reward_random;
		public CASD_ActResult_Reward reward_fixed;
		public List<AgentResult> agents;
		public List<string> Messages;

		/// <summary>
		/// Cache for reward_total; it stays null until the property is first read.
		/// </summary>
		CASD_ActResult_Reward _reward_total = null;
		/// <summary>
		/// Combines fixed and random rewards on the first read and then returns that same object,
		/// so reassigning reward_fixed or reward_random after the first read is not reflected here.
		/// </summary>
		public CASD_ActResult_Reward reward_total {
			get {
				if (_reward_total == null) {
					_reward_total = CASD_ActResult_Reward.Combine(reward_fixed, reward_random);
				}
				return _reward_total;
			}
		}

		//액션 업데이트
		public CASD_Quest actInfo_quest;
		public CASD_Dispatch actInfo_dispatch;
		public CASD_Hunt actInfo_hunt;

		public bool HasMailReward;

		public CASD_ActResult(JToken tx):base(tx) {
            type = GJSConvert.ToEnum<CaGameLib.CONSTANT.ACT_TYPE>(tx, "ActType");
			GJSConvert.To(ref ShipId, tx, "ShipId");

			//CapacityRewards
			GJSConvert.To(ref CapacityRewards, tx, "CapacityRewards");

			//CapacityShip
			GJSConvert.To(ref CapacityShip, tx, "CapacityShip");

            //AddScore
            GJSConvert.To(ref AddScore, tx, "AddScore");

            //Score
            GJSConvert.To(ref Score, tx, "Score");

			//ActReward
			reward_random = new CASD_ActResult_Reward(GJSConvert.GetObject(tx, "ActReward"));

			//FixedReward
			reward_fixed = new CASD_ActResult_Reward(GJSConvert.GetObject(tx, "FixedReward"));


			//AgentResult
			agents = AgentResult.Parse(GJSConvert.GetObject(tx, "AgentResult"));
			// Searched anywhere in the tree rather than only at the top level; HasMailReward keeps
			// its default of false when no token is found.
			var jt = GJSConvert.FirstTokenInTree(tx, "HasMailReward");
			if (jt != null) HasMailReward = jt.ToBoolean(false);

			//Messages
			Messages = new List<string>();
			JArray jarrMessage = GJSConvert.GetArray(tx, "Messages");
			if (jarrMessage != null) {
				for (int i = 0, imax = jarrMessage.Count; i < imax; i++) {
					Messages.Add(GJSConvert.ToString(jarrMessage[i]));
				}
			}

			//액션 결과
			JObject jot = GJSConvert.GetObject(tx, "ActInfo");
			// At most one of actInfo_quest, actInfo_dispatch and actInfo_hunt is set, chosen by
			// the Tid prefix (QE, DP or HA). With any other prefix all three stay null.
			var s_tid = GJSConvert.ToString(jot, "Tid");
			if (s_tid.StartsWith("QE")) {
				actInfo_quest = new CASD_Quest(jot, false);
			} else if (s_tid.StartsWith("DP")) {
				actInfo_dispatch = new CASD_Dispatch(jot);
			} else if (s_tid.StartsWith("HA")) {
				actInfo_hunt = new CASD_Hunt(jot);
			}
		}

		public class AgentResult : CAServerData {
			public readonly long Id_Agent;
			public long Exp_added;
			public long Exp_after;
			public long Exp_prev;
			public int Lv_after, Lv_prev;
			public bool IsLevelUp;

			/// <summary>
			/// A null token leaves every field except Id_Agent at its default.
			/// </summary>
			AgentResult(long l_Id_Agent, JToken tx):base(tx) {
				this.Id_Agent = l_Id_Agent;
				if (tx == null) return;

				GJSConvert.To(ref Exp_added, tx, "AddedExp");
				GJSConvert.To(ref Exp_after, tx, "ResultExp");
				GJSConvert.To(ref Lv_after, tx, "ResultLevel");
				GJSConvert.To(ref IsLevelUp, tx, "IsLevelUp");

				// The previous state is derived rather than sent. For example, ResultExp 150 with
				// AddedExp 40 gives Exp_prev 110, and Lv_prev is that value's level in the agent
				// experience table.
				this.Exp_prev = Exp_after - Exp_added;
				this.Lv_prev = CACFG_AgentExp.GetLv(Exp_prev);
			}

			/// <summary>
			/// Keys are agent ids. Entries whose value is not an object, or whose key does not
			/// parse to a positive long, are skipped (TryParse leaves 0 on failure). A null object
			/// yields an empty list, never null.
			/// </summary>
			public static List<AgentResult> Parse(JObject joList) {
				var arr = new List<AgentResult>();
				if (joList == null) return arr;

				foreach (var item in joList) {
					if (item.Value.Type != JTokenType.Object) continue;

					long l_Id_Eng = 0;
					Int64.TryParse(item.Key, out l_Id_Eng);
					if (l_Id_Eng <= 0) continue;

					arr.Add(new AgentResult(l_Id_Eng, item.Value));
				}
				return arr;
			}
		}

		/// <summary>
		/// Resolves every Tid id in the combined reward through CAPlay and keeps only the agents;
		/// the result is empty when nothing resolves.
		/// </summary>
		public List<CAUO_Agent> GetNewAgents() {
			var arr = new List<CAUO_Agent>();

			var arrSub = CAPlay.GetObject(reward_total.TidIds);
			if (arrSub != null) {
				foreach (var item in arrSub) {
					if (item is CAUO_Agent) {
						arr.Add(item as CAUO_Agent);
					}
				}
			}

			return arr;
		}

		/// <summary>
		/// Same lookup as GetNewAgents, filtered to gladia instead.
		/// </summary>
		public List<CAUO_Gladia> GetNewGladias() {
			var arr = new List<CAUO_Gladia>();

			var arrSub = CAPlay.GetObject(reward_total.TidIds);
			if (arrSub != null) {
				foreach (var item in arrSub) {
					if (item is CAUO_Gladia) {
						arr.Add(item as CAUO_Gladia);
					}
				}
			}

			return arr;
        }

        public int AddScore;
        public int Score;

        public int clearTimeSec;
        public List<long> ids_agents;

    }
}
