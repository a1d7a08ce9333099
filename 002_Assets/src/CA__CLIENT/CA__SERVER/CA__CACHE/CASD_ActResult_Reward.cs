/*
 * Extends CASD_RewardBase with flags for reward kinds that were lost, and merges two rewards into
 * a new one: Combine starts from an empty reward and folds in each side through Add.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Zenbenia.Json;

namespace CA.ServerData {
	/// <summary>
	/// 액트 보상 (ActReward / FixedReward). 받지 못한(창고가 차서 버려진) 보상은 missed_ 로 표시된다.
	/// </summary>
	public class CASD_ActResult_Reward : CASD_RewardBase {
		public bool missed_cocoons;
		public bool missed_gladias;
		public bool missed_items;
		public bool missed_food;
		public bool missed_nyang;
		public bool missed_rsc;
		public bool missed_rsc_raw;

		public CASD_ActResult_Reward(JObject jo) : base(jo) {
			// Combine passes null here to get an empty reward; every missed flag then stays false.
			if (jo == null) return;

			GJSConvert.To(ref missed_cocoons, jo, "MissedCocoons");
			GJSConvert.To(ref missed_gladias, jo, "MissedGladias");
			GJSConvert.To(ref missed_items, jo, "MissedItems");
			GJSConvert.To(ref missed_food, jo, "MissedFood");
			GJSConvert.To(ref missed_nyang, jo, "MissedNyang");
			GJSConvert.To(ref missed_rsc, jo, "MissedRefined");
			GJSConvert.To(ref missed_rsc_raw, jo, "MissedRaw");
		}

		/// <summary> 두 보상을 합친 새 보상 </summary>
		public static CASD_ActResult_Reward Combine(CASD_ActResult_Reward a, CASD_ActResult_Reward b) {
			CASD_ActResult_Reward sum = new CASD_ActResult_Reward(null);
			Add(sum, a);
			Add(sum, b);
			return sum;
		}

		/// <summary>
		/// Counters and resource sets are summed and Tid lists appended as they are, without
		/// merging equal Tids; a missed flag ends true when either side had it. A null source adds
		/// nothing, so Combine(a, null) carries only a's values.
		/// </summary>
		static void Add(CASD_ActResult_Reward target, CASD_ActResult_Reward src) {
			if (src == null) return;

			target.Nyang += src.Nyang;
			target.Food += src.Food;
			target.FamePoint += src.FamePoint;
			target.TimePoint += src.TimePoint;
			target.Sphere += src.Sphere;

			target.rsc.Add(src.rsc);
			target.rsc_raw.Add(src.rsc_raw);

			if (src.TidCounts != null) target.TidCounts.AddRange(src.TidCounts);
			if (src.TidIds != null) target.TidIds.AddRange(src.TidIds);

			target.missed_cocoons |= src.missed_cocoons;
			target.missed_gladias |= src.missed_gladias;
			target.missed_items |= src.missed_items;
			target.missed_food |= src.missed_food;
			target.missed_nyang |= src.missed_nyang;
			target.missed_rsc |= src.missed_rsc;
			target.missed_rsc_raw |= src.missed_rsc_raw;
		}
	}
}
