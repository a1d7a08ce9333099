/*
 * Parses a character-status condition from act data into readonly fields. Each optional part is
 * marked absent either by its has_ flag or by a null reference. Create accepts only JSON objects,
 * and the constructor calls Create again for the nested ally condition, so conditions can nest.
 * HasBuff holds the buff-presence sub-conditions read from has_buff and has_buff_not.
 */
using Zenbenia.Json;
using Newtonsoft.Json.Linq;
namespace CA.GActData
{
	/// <summary>
	/// 캐릭터 상태 조건. 모든 조건을 만족해야 통과(AC.Util_CheckStatus).
	/// </summary>
	public class GADChrStatus
	{
		public readonly bool has_lv_over;
		public readonly int lv_over;
		public readonly bool has_lv_under;
		public readonly int lv_under;
		public readonly bool has_hp_over;
		public readonly float hp_over;
		public readonly bool has_hp_under;
		public readonly float hp_under;
		public readonly bool has_range;
		public readonly int[] range;
		public readonly bool has_size;
		public readonly int[] size;
		public readonly bool has_tid;
		public readonly string[] tid;
		public readonly bool has_tribe;
		public readonly string[] tribe;
		public readonly bool has_weight;
		public readonly int[] weight;
		public readonly bool has_el;
		public readonly int[] el;
		public readonly GADChrStatus has_ally;
		public readonly int has_ally_count;
		public readonly string[] has_passive;
		public readonly int has_passive_count;
		public readonly HasBuff has_buff;
		public readonly HasBuff has_buff_not;

		private GADChrStatus(JToken jt)
		{
			// Each of these two has_ flags takes the bool result of GJSConvert.To for its key.
			this.has_lv_over = GJSConvert.To(ref this.lv_over, jt, "lv_over", false);
			this.has_lv_under = GJSConvert.To(ref this.lv_under, jt, "lv_under", false);
			// hp 는 퍼센트(0~100)로 적고, 잔여 생명력 비율(0~1)과 비교한다.
			if (GJSConvert.Has(jt, "hp_over"))
			{
				this.has_hp_over = true;
				// e.g. "hp_over": 30 is stored as 0.3.
				this.hp_over = GJSConvert.ToFloat(jt, "hp_over") / 100f;
			}
			if (GJSConvert.Has(jt, "hp_under"))
			{
				this.has_hp_under = true;
				this.hp_under = GJSConvert.ToFloat(jt, "hp_under") / 100f;
			}
			this.range = GJSConvert.ToIntArray(jt, "range");
			// An empty array counts the same as a missing key, so "range": [] sets no range
			// condition; the same holds for size, tid, tribe, weight and el.
			this.has_range = this.range != null && this.range.Length > 0;
			this.size = GJSConvert.ToIntArray(jt, "size");
			this.has_size = this.size != null && this.size.Length > 0;
			this.tid = GADUtil.ParseTids(GJSConvert.GetToken(jt, "tid"));
			this.has_tid = this.tid != null && this.tid.Length > 0;
			this.tribe = GJSConvert.ToStringArray(jt, "tribe");
			this.has_tribe = this.tribe != null && this.tribe.Length > 0;
			this.weight = GJSConvert.ToIntArray(jt, "weight");
			this.has_weight = this.weight != null && this.weight.Length > 0;
			this.el = GJSConvert.ToIntArray(jt, "el");
			this.has_el = this.el != null && this.el.Length > 0;

			// The ally condition has no has_ flag, so a null has_ally means none. If the has_ally
			// object lacks an object under "status", has_ally stays null even though
			// has_ally_count is set.
			var jo_ally = GJSConvert.GetObject(jt, "has_ally");
			if (jo_ally != null)
			{
				this.has_ally = GADChrStatus.Create(GJSConvert.GetToken(jo_ally, "status"));
				// has_ally_count is 1 unless "count" is given.
				this.has_ally_count = 1;
				GJSConvert.To(ref this.has_ally_count, jo_ally, "count", false);
			}

			// has_passive is null when the key is absent, and its count is also 1 unless "count"
			// is given.
			var jo_passive = GJSConvert.GetObject(jt, "has_passive");
			if (jo_passive != null)
			{
				this.has_passive = GJSConvert.ToStringArray(jo_passive, "tid");
				this.has_passive_count = 1;
				GJSConvert.To(ref this.has_passive_count, jo_passive, "count", false);
			}

			this.has_buff = HasBuff.Create(GJSConvert.GetObject(jt, "has_buff"));
			this.has_buff_not = HasBuff.Create(GJSConvert.GetObject(jt, "has_buff_not"));
		}

		public static GADChrStatus Create(JToken jt, string attribname)
		{
			return GADChrStatus.Create(GJSConvert.GetToken(jt, attribname));
		}

		public static GADChrStatus Create(JToken jt)
		{
			// Any non-object token, such as a number or an array, gives no condition.
			if (jt == null || jt.Type != JTokenType.Object)
			{
				return null;
			}
			return new GADChrStatus(jt);
		}

		/// <summary>
		/// 버프 보유 조건 : 지정된 버프(비면 모든 버프) 중 count 개 이상.
		/// </summary>
		public class HasBuff
		{
			public readonly int[] cd_buffs;
			public readonly bool is_bad;
			public readonly bool is_good;
			/// <summary>
			/// Stays 1 unless the object gives "count".
			/// </summary>
			public readonly int count = 1;

			private HasBuff(JObject jo)
			{
				var jar = GJSConvert.GetArray(jo, "buff");
				// A missing "buff" array gives an empty code list rather than null; per the
				// summary, an empty list stands for all buffs.
				this.cd_buffs = jar != null ? GADBuff.GetCodesFromArray(jar) : new int[0];
				GJSConvert.To(ref this.is_bad, jo, "is_bad");
				GJSConvert.To(ref this.is_good, jo, "is_good");
				GJSConvert.To(ref this.count, jo, "count", false);
			}

			public static HasBuff Create(JObject jo)
			{
				return jo != null ? new HasBuff(jo) : null;
			}
		}
	}
}
