/*
 * Turns an act-data value, either a JSON number or a formula string, into a parsed ACCalculator
 * and evaluates it for a character on demand. Create is the only way to build one, and it returns
 * null when there is nothing usable to parse.
 */
using CA.Act;
using CA.GActObject;
using Zenbenia.Json;
using Newtonsoft.Json.Linq;
namespace CA.GActData
{
	/// <summary>
	/// 계수식. act data 의 값(숫자 또는 "Dps*1.5+Tech" 같은 식)을 캐릭터에 대해 계산한다.
	/// </summary>
	public class GADFormula
	{
		readonly ACCalculator _calc;

		private GADFormula(string s_formula)
		{
			_calc = ACCalculator.Parse(s_formula);
		}

		public static GADFormula Create(JToken jt, string attribname)
		{
			return GADFormula.Create(GJSConvert.GetToken(jt, attribname));
		}

		public static GADFormula Create(JToken jt)
		{
			// A missing token gives no formula, so callers must null-check the field before
			// calling Caculate.
			if (jt == null)
			{
				return null;
			}
			switch (jt.Type)
			{
			case JTokenType.Integer:
			case JTokenType.Float:
				// Numbers are printed with the invariant culture and parsed like string formulas,
				// so 1.5 becomes "1.5" and never "1,5" under a comma-decimal locale.
				return new GADFormula(GJSConvert.ToDouble(jt).ToString(System.Globalization.CultureInfo.InvariantCulture));
			case JTokenType.String:
				{
					string s = GJSConvert.ToString(jt);
					if (string.IsNullOrEmpty(s))
					{
						return null;
					}
					return new GADFormula(s);
				}
			}
			// Any other token type, such as bool, object or array, gives no formula.
			return null;
		}

		public int Caculate(ChrState cs, GAOFactor f, bool b_use_chr_factor_value = true)
		{
			return _calc.Caculate(cs, f, b_use_chr_factor_value);
		}

		public int Caculate(ChrState cs, int i_quality, int i_damage_result)
		{
			// The two middle arguments are fixed at 0 for this overload.
			return _calc.Caculate(cs, i_quality, 0, 0, i_damage_result);
		}
	}
}
