/*
 * Parses one buff-add entry, or a list of them, from act data into readonly settings, then works
 * out its value and time formulas when used. Create turns a single token or an array into an array
 * through AddTo. AddTo builds each entry with the private constructor and drops the ones it can't
 * use. The constructor resolves the buff code and type through GADBuff before it reads targets and
 * formulas. GetHasHealToSelf scans a built array, and GetValue and GetTime run the stored formulas
 * for a given invoker and factor.
 */
using System.Collections.Generic;
using CA.Act;
using CA.GActObject;
using Zenbenia.Json;
using Newtonsoft.Json.Linq;
namespace CA.GActData
{
	/// <summary>
	/// 버프 추가 설정 : 어떤 버프(또는 "heal", "dispel" 같은 즉시 효과)를, 누구에게, 어떤 값과 시간으로.
	/// </summary>
	public class GADBuffAdd
	{
		public readonly int cd_buff;
		public readonly string type = string.Empty;
		public readonly int lv_default = 1;

		public readonly bool to_self;
		public readonly bool to_hit;
		public readonly bool to_ally_all;
		public readonly bool to_enemy_all;
		public readonly GADFormula to_ally_range;
		public readonly GADFormula to_enemy_range;
		public readonly GADChrStatus status_ally;
		public readonly GADChrStatus status_enemy;

		public readonly GADFormula v1;
		public readonly GADFormula v2;
		public readonly GADFormula v3;
		public readonly GADFormula time;

		private GADBuffAdd(JToken jt)
		{
			// An object carries the buff under "buff"; a bare integer or string is itself the
			// buff.
			JToken jt_buff = jt.Type == JTokenType.Object ? GJSConvert.GetToken(jt, "buff") : jt;
			if (jt_buff != null)
			{
				if (jt_buff.Type == JTokenType.Integer)
				{
					this.cd_buff = GJSConvert.ToInt32(jt_buff);
				}
				else if (jt_buff.Type == JTokenType.String)
				{
					this.type = GJSConvert.ToString(jt_buff);
					this.cd_buff = GADBuff.GetCode(this.type);
				}
			}
			// When the code resolves to a registered buff, that buff's type and lv_default replace
			// what was read. A string is kept as type only when no buff is found for its code.
			GADBuff bf = this.cd_buff != 0 ? GADBuff.Get(this.cd_buff) : null;
			if (bf != null)
			{
				this.type = bf.type;
				this.lv_default = bf.lv_default;
			}

			// A bare code or name has no target or formula keys, so it always goes to the hit
			// target. v1..v3 and time stay null, and GetValue and GetTime then give 0.
			if (jt.Type != JTokenType.Object)
			{
				this.to_hit = true;
				return;
			}

			// Read after the buff lookup so that an explicit lv_default in the object overrides
			// the buff's own default.
			GJSConvert.To(ref this.lv_default, jt, "lv_default", false);
			GJSConvert.To(ref this.to_self, jt, "to_self");
			GJSConvert.To(ref this.to_hit, jt, "to_hit");
			GJSConvert.To(ref this.to_ally_all, jt, "to_ally_all");
			GJSConvert.To(ref this.to_enemy_all, jt, "to_enemy_all");
			this.to_ally_range = GADFormula.Create(jt, "to_ally_range");
			this.to_enemy_range = GADFormula.Create(jt, "to_enemy_range");
			this.status_ally = GADChrStatus.Create(jt, "status_ally");
			this.status_enemy = GADChrStatus.Create(jt, "status_enemy");

			this.v1 = GADFormula.Create(jt, "v1");
			this.v2 = GADFormula.Create(jt, "v2");
			this.v3 = GADFormula.Create(jt, "v3");
			this.time = GADFormula.Create(jt, "time");
		}

		public static GADBuffAdd[] Create(JToken jt, string attribname)
		{
			return GADBuffAdd.Create(GJSConvert.GetToken(jt, attribname));
		}

		/// <summary>
		/// 하나(오브젝트, 버프 코드, 버프 이름) 또는 그 배열.
		/// </summary>
		public static GADBuffAdd[] Create(JToken jt)
		{
			if (jt == null)
			{
				return null;
			}
			var list = new List<GADBuffAdd>();
			if (jt.Type == JTokenType.Array)
			{
				foreach (var jt_one in (JArray)jt)
				{
					GADBuffAdd.AddTo(list, jt_one);
				}
			}
			else
			{
				GADBuffAdd.AddTo(list, jt);
			}
			// Gives null rather than an empty array when nothing usable was found.
			return list.Count > 0 ? list.ToArray() : null;
		}

		static void AddTo(List<GADBuffAdd> list, JToken jt)
		{
			if (jt == null)
			{
				return;
			}
			// Booleans, floats, nested arrays and other token kinds are skipped without error.
			if (jt.Type != JTokenType.Object && jt.Type != JTokenType.Integer && jt.Type != JTokenType.String)
			{
				return;
			}
			var ab = new GADBuffAdd(jt);
			// An entry with neither a code nor a type is dropped. A type-only entry such as "heal"
			// with code 0 is kept.
			if (ab.cd_buff == 0 && string.IsNullOrEmpty(ab.type))
			{
				return;
			}
			list.Add(ab);
		}

		/// <summary>
		/// 자신에게 회복을 거는 설정이 있는가.
		/// </summary>
		public static bool GetHasHealToSelf(GADBuffAdd[] arr)
		{
			if (arr == null)
			{
				return false;
			}
			for (int i = 0; i < arr.Length; i++)
			{
				var ab = arr[i];
				if (ab != null && ab.type == "heal" && ab.to_self)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// v1, v2, v3 의 값.
		/// </summary>
		public int GetValue(int i_v_num, ChrState cs_invoker, GAOFactor f)
		{
			GADFormula fm = null;
			switch (i_v_num)
			{
			case 1:
				fm = this.v1;
				break;
			case 2:
				fm = this.v2;
				break;
			case 3:
				fm = this.v3;
				break;
			}
			// Any number other than 1, 2 or 3, or a formula that isn't set, yields 0.
			return fm != null ? fm.Caculate(cs_invoker, f, true) : 0;
		}

		/// <summary>
		/// 지속 시간(프레임).
		/// </summary>
		public int GetTime(ChrState cs_invoker, GAOFactor f)
		{
			return this.time != null ? this.time.Caculate(cs_invoker, f, true) : 0;
		}
	}
}
