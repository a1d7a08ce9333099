/*
 * Parses summon settings from a JSON object or an array of objects into an array of GADSummon.
 * Stats are kept as GADFormula values to be evaluated later, and an optional limit block adds a
 * maximum formula and a name. Create filters out unusable entries and returns null rather than an
 * empty array.
 */
using System.Collections.Generic;
using Zenbenia.Json;
using Newtonsoft.Json.Linq;
namespace CA.GActData
{
	/// <summary>
	/// 소환 설정 : 무엇(tid)을, 얼마 동안, 어떤 능력치로, 어디에.
	/// </summary>
	public class GADSummon
	{
		public readonly string tid;
		public readonly GADFormula time;
		public readonly GADFormula hp;
		public readonly GADFormula tier;
		public readonly GADFormula lv;
		public readonly GADFormula dps;
		public readonly GADFormula tech;
		public readonly GADFormula def;
		public readonly GADFormula cri_atk;
		public readonly GADFormula cri_sk;
		public readonly GADFormula cri_def_atk;
		public readonly GADFormula cri_def_sk;
		public readonly GADFormula cri_rate;
		public readonly string[] passive;
		public readonly int pos_x;
		public readonly int pos_y;
		/// <summary>
		/// Scale defaults to 1 and is replaced only by a scale value in the JSON.
		/// </summary>
		public readonly float scale = 1f;
		public readonly bool is_boss;
		public readonly bool has_limit;
		public readonly GADFormula limit_max;
		public readonly string limit_name;

		private GADSummon(JToken jt)
		{
			GJSConvert.To(ref this.tid, jt, "tid");
			this.time = GADFormula.Create(jt, "time");
			this.hp = GADFormula.Create(jt, "hp");
			this.tier = GADFormula.Create(jt, "tier");
			this.lv = GADFormula.Create(jt, "lv");
			this.dps = GADFormula.Create(jt, "dps");
			this.tech = GADFormula.Create(jt, "tech");
			this.def = GADFormula.Create(jt, "def");
			this.cri_atk = GADFormula.Create(jt, "cri_atk");
			this.cri_sk = GADFormula.Create(jt, "cri_sk");
			this.cri_def_atk = GADFormula.Create(jt, "cri_def_atk");
			this.cri_def_sk = GADFormula.Create(jt, "cri_def_sk");
			this.cri_rate = GADFormula.Create(jt, "cri_rate");
			GJSConvert.ToArray(ref this.passive, jt, "passive");
			GJSConvert.To(ref this.pos_x, jt, "pos_x");
			GJSConvert.To(ref this.pos_y, jt, "pos_y");
			GJSConvert.To(ref this.scale, jt, "scale", false);
			GJSConvert.To(ref this.is_boss, jt, "is_boss");

			// has_limit is true only when the limit object exists and its max gives a formula; an
			// empty or non-formula max leaves has_limit false.
			var jo_limit = GJSConvert.GetObject(jt, "limit");
			if (jo_limit != null)
			{
				this.limit_max = GADFormula.Create(jo_limit, "max");
				this.has_limit = this.limit_max != null;
				// limit_name is preset to tid before name is read from the limit object.
				this.limit_name = this.tid;
				GJSConvert.To(ref this.limit_name, jo_limit, "name", false);
			}
		}

		public static GADSummon[] Create(JToken jt, string attribname)
		{
			return GADSummon.Create(GJSConvert.GetToken(jt, attribname));
		}

		/// <summary>
		/// 하나(오브젝트) 또는 그 배열.
		/// </summary>
		public static GADSummon[] Create(JToken jt)
		{
			// A missing token gives null, not an empty array.
			if (jt == null)
			{
				return null;
			}
			var list = new List<GADSummon>();
			if (jt.Type == JTokenType.Array)
			{
				foreach (var jt_one in (JArray)jt)
				{
					// Array elements that are not objects are skipped silently.
					if (jt_one != null && jt_one.Type == JTokenType.Object)
					{
						list.Add(new GADSummon(jt_one));
					}
				}
			}
			else if (jt.Type == JTokenType.Object)
			{
				list.Add(new GADSummon(jt));
			}
			// Entries without a tid are dropped in both the array and the single-object case.
			list.RemoveAll(sm => string.IsNullOrEmpty(sm.tid));
			// An empty result gives null, so [{"tid":""}, 5] gives null, not an empty array.
			return list.Count > 0 ? list.ToArray() : null;
		}
	}
}
