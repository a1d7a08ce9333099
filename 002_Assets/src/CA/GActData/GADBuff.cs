/*
 * Loads buff definitions from a JSON array into a static list and a map from type name to code,
 * and answers lookups by name or code. InitClass first scans every entry for its "type" and
 * "cd_buff" to fill the map, then builds one GADBuff per entry. Each constructor reads its own
 * token, clamps level and heap limits, and turns the string options for heaping, stacking and
 * display into HEAP_TYPE and STACK_AS byte codes. GetCode and GetCodesFromArray resolve buff
 * references given as integers or names through the map. Get returns null until InitClass has run
 * and again after DisposeClass.
 */
using System.Collections.Generic;
using CA.Act;
using Zenbenia;
using Zenbenia.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
namespace CA.GActData
{
	public class GADBuff : GADFactor
	{
		/// <summary>
		/// Null means not loaded, which HAS_INITED and both Get overloads test; InitClass fills it
		/// and DisposeClass empties and nulls it.
		/// </summary>
		static List<GADBuff> __data;
		public readonly int cd_buff;
		public readonly string type;
		public readonly int lv_default;
		public readonly bool is_bad;
		public readonly string icon;
		/// <summary>
		/// Starts as opaque white; only the object form of "icon" changes it, one channel per key
		/// present, so a missing channel keeps 255.
		/// </summary>
		public readonly Color32 icon_color = new Color32(255, 255, 255, 255);
		public readonly bool no_dispel;
		/// <summary>
		/// One of the HEAP_TYPE codes; it is forced to HEAP_TYPE.NO whenever a "stack" object is
		/// present.
		/// </summary>
		public readonly byte heap;
		public readonly int heap_max;
		public readonly byte stack_select;
		public readonly int stack_max;
		public readonly bool stack_reset_time = true;
		/// <summary>
		/// A STACK_AS code read from look.view_stack_as; it stays 0 (NONE) without a look object.
		/// </summary>
		public readonly byte view_stack_as;
		public readonly GADEffect look_eff_start;
		public readonly GADEffect look_eff_end;
		public readonly GADEffect look_eff;
		public readonly int look_reverse_x;
		public readonly float add_scale;

		public readonly GADBuffColor color;
		public readonly bool cc_3_atk;
		public readonly bool cc_3_guard;
		public readonly bool cc_3_sk;
		public readonly bool cc_3_move;
		public readonly bool cc_2_fear;
		public readonly bool cc_1_stop;
		public readonly bool cc_1_stun;
		/// <summary>
		/// Non-null only when option.shield is an object; isShield tests this, and GAOBuff
		/// evaluates it once at creation to set its shield.
		/// </summary>
		public readonly GADFormula shield_value;
		public readonly int[] shield_el;
		/// <summary>
		/// GAOBuff evaluates this and count_retain_damaged once at creation into its remaining
		/// counters, and only when they are non-null.
		/// </summary>
		public readonly GADFormula count_retain_hit;
		public readonly GADFormula count_retain_damaged;
		public readonly GADF_FxActive fx_on_add_this;

		public GADBuff(JToken jt)
			: base(jt)
		{
			GJSConvert.To(ref this.cd_buff, jt, "cd_buff");
			GJSConvert.To(ref this.type, jt, "type");
			GJSConvert.To(ref this.lv_default, jt, "lv_default");
			// A level of 0 or below becomes 1, so GAOBuff's fallback Lv is at least 1.
			if (this.lv_default <= 0)
			{
				this.lv_default = 1;
			}
			GJSConvert.To(ref this.is_bad, jt, "is_bad");
			// The icon may be a plain file name string or an object with "file" and optional "a",
			// "r", "g", "b" channels; any other token type leaves icon unset.
			var jt_icon = GJSConvert.GetToken(jt, "icon");
			if (jt_icon != null)
			{
				if (jt_icon.Type == JTokenType.String)
				{
					GJSConvert.To(ref this.icon, jt, "icon");
				}
				else if (jt_icon.Type == JTokenType.Object)
				{
					GJSConvert.To(ref this.icon, jt_icon, "file");
					if (GJSConvert.Has(jt_icon, "a"))
					{
						// Each channel is cast to byte, so values outside 0-255 wrap: 300 becomes
						// 44.
						this.icon_color.a = (byte)GJSConvert.ToInt32(jt_icon, "a");
					}
					if (GJSConvert.Has(jt_icon, "r"))
					{
						this.icon_color.r = (byte)GJSConvert.ToInt32(jt_icon, "r");
					}
					if (GJSConvert.Has(jt_icon, "g"))
					{
						this.icon_color.g = (byte)GJSConvert.ToInt32(jt_icon, "g");
					}
					if (GJSConvert.Has(jt_icon, "b"))
					{
						this.icon_color.b = (byte)GJSConvert.ToInt32(jt_icon, "b");
					}
				}
			}
			GJSConvert.To(ref this.no_dispel, jt, "no_dispel");

			{
				// Defaults to "yes"; an unrecognised string also ends as YES, because heap starts
				// at YES and the switch has no default.
				string heap_type = "yes";
				GJSConvert.To(ref heap_type, jt, "heap", false);
				byte heap = HEAP_TYPE.YES;
				switch (heap_type)
				{
				case "yes":
					heap = HEAP_TYPE.YES;
					break;
				case "no":
					heap = HEAP_TYPE.NO;
					break;
				case "large_v1":
					heap = HEAP_TYPE.LARGE_V1;
					break;
				case "small_v1":
					heap = HEAP_TYPE.SMALL_V1;
					break;
				case "large_v2":
					heap = HEAP_TYPE.LARGE_V2;
					break;
				case "small_v2":
					heap = HEAP_TYPE.SMALL_V2;
					break;
				case "large_v3":
					heap = HEAP_TYPE.LARGE_V3;
					break;
				case "small_v3":
					heap = HEAP_TYPE.SMALL_V3;
					break;
				case "large_time":
					heap = HEAP_TYPE.LARGE_TIME;
					break;
				case "small_time":
					heap = HEAP_TYPE.SMALL_TIME;
					break;
				}
				this.heap = heap;
				GJSConvert.To(ref this.heap_max, jt, "heap_max");
				if (this.heap_max <= 0)
				{
					this.heap_max = 1;
				}

				var jo_stack = GJSConvert.GetObject(jt, "stack");
				if (jo_stack != null)
				{
					// A stack block overrides whatever heap mode was parsed above, so heaping and
					// stacking never both apply.
					this.heap = HEAP_TYPE.NO;
					{
						this.stack_select = GADBuff.STACK_AS.Get(GJSConvert.ToString(jo_stack, "select"));
						if (this.stack_select > 0)
						{
							// reset_time and max are read only for a recognised select; an unknown
							// select name gives NONE and leaves stack_reset_time true and
							// stack_max 0.
							GJSConvert.To(ref this.stack_reset_time, jo_stack, "reset_time", false);
							GJSConvert.To(ref this.stack_max, jo_stack, "max");
						}
					}
				}

				this.view_stack_as = 0;
				var jo_look = GJSConvert.GetObject(jt, "look");
				if (jo_look != null)
				{
					this.view_stack_as = GADBuff.STACK_AS.Get(GJSConvert.ToString(jo_look, "view_stack_as"));
					this.look_eff_start = GADEffect.Create(GJSConvert.GetToken(jo_look, "eff_start"));
					this.look_eff_end = GADEffect.Create(GJSConvert.GetToken(jo_look, "eff_end"));
					this.look_eff = GADEffect.Create(GJSConvert.GetToken(jo_look, "eff"));
					GJSConvert.To(ref this.add_scale, jo_look, "add_scale");
					GJSConvert.To(ref this.look_reverse_x, jo_look, "reverse_x");

					{
						var jt_color = GJSConvert.GetObject(jo_look, "color");
						if (jt_color != null)
						{
							this.color = new GADBuffColor(jt_color);
						}
					}
				}
			}

			#region handle JO_OPTION
			// Without an option object every cc_ flag stays false and the shield and retain
			// formulas stay null.
			var jo_option = GJSConvert.GetObject(jt, "option");
			if (jo_option != null)
			{
				GJSConvert.To(ref this.cc_3_atk, jo_option, "cc_3_atk");
				GJSConvert.To(ref this.cc_3_guard, jo_option, "cc_3_guard");
				GJSConvert.To(ref this.cc_3_sk, jo_option, "cc_3_sk");
				GJSConvert.To(ref this.cc_3_move, jo_option, "cc_3_move");
				GJSConvert.To(ref this.cc_2_fear, jo_option, "cc_2_fear");
				GJSConvert.To(ref this.cc_1_stop, jo_option, "cc_1_stop");
				GJSConvert.To(ref this.cc_1_stun, jo_option, "cc_1_stun");
				{
					var jo_shield = GJSConvert.GetObject(jo_option, "shield");
					if (jo_shield != null)
					{
						this.shield_value = GADFormula.Create(jo_shield, "value");
						this.shield_el = GJSConvert.ToIntArray(jo_shield, "el");
					}
				}
				this.count_retain_hit = GADFormula.Create(jo_option, "count_retain_hit");
				this.count_retain_damaged = GADFormula.Create(jo_option, "count_retain_damaged");
			}
			#endregion

			var jo_fx_on_add = GJSConvert.GetObject(jt, "fx_on_add_this");
			if (jo_fx_on_add != null)
			{
				this.fx_on_add_this = new GADF_FxActive(jo_fx_on_add);
			}
		}//ctor end

		public static bool HAS_INITED
		{
			get
			{
				return GADBuff.__data != null;
			}
		}

		public static void InitClass(JToken jt)
		{
			// Both collections are replaced before the input is checked, so a null or non-array
			// token still leaves HAS_INITED true with no buffs and an empty code map.
			GADBuff.__data = new List<GADBuff>();
			GADBuff.__codes = new Dic<string, int>();
			if (jt == null || jt.Type != JTokenType.Array)
			{
				return;
			}
			var jar = (JArray)jt;
			// First pass: the whole type-to-code map exists before any GADBuff is built. A
			// repeated type keeps its last code, e.g. type "x" with codes 5 then 9 maps to 9.
			for (int i = 0, i_len = jar.Count; i < i_len; i++)
			{
				var jo = jar[i];
				int cd = GJSConvert.ToInt32(jo, "cd_buff");
				string tp = GJSConvert.ToString(jo, "type");

				if (__codes.ContainsKey(tp))
				{
					__codes[tp] = cd;
				}
				else
				{
					__codes.Add(tp, cd);
				}
			}

			// Second pass builds the buffs in array order; when types or codes repeat, Get returns
			// the earliest.
			for (int i = 0, i_len = jar.Count; i < i_len; i++)
			{
				__data.Add(new GADBuff(jar[i]));
			}
		}

		public static void DisposeClass()
		{
			if (GADBuff.__data != null)
			{
				GADBuff.__data.Clear();
			}
			// __codes is left as it is, so GetCode keeps answering from the last InitClass.
			GADBuff.__data = null;
		}

		public static GADBuff Get(string type)
		{
			if (GADBuff.__data == null)
			{
				return null;
			}
			// Linear search over the list; null when nothing matches.
			return GADBuff.__data.Find(delegate (GADBuff bf) { return bf.type == type; });
		}

		public static GADBuff Get(int cd)
		{
			if (GADBuff.__data == null)
			{
				return null;
			}
			return GADBuff.__data.Find(delegate (GADBuff bf) { return bf.cd_buff == cd; });
		}

		public bool isStack
		{
			get
			{
				return this.stack_select > STACK_AS.NONE;
			}
		}
		public bool isShield
		{
			get
			{
				return this.shield_value != null;
			}
		}


		public const string IMMUNE_TYPE_RUSH = "rush";
		public const string IMMUNE_TYPE_ATTRACT = "attract";
		private static Dic<string, int> __codes = null;
		/// <summary>
		/// An integer token is taken as the code itself and a string token is looked up by type
		/// name; null or any other token type yields 0.
		/// </summary>
		public static int GetCode(JToken jt_add_bf)
		{
			if (jt_add_bf != null)
			{
				if (jt_add_bf.Type == JTokenType.Integer)
				{
					return GJSConvert.ToInt32(jt_add_bf);
				}
				else if (jt_add_bf.Type == JTokenType.String)
				{
					return GADBuff.GetCode(GJSConvert.ToString(jt_add_bf));
				}
			}
			return 0;
		}

		public static int GetCode(string s)
		{
			int code = 0;
			// Before InitClass the map is null and the result is 0.
			if (GADBuff.__codes != null)
			{
				GADBuff.__codes.TryGetValue(s, out code);
			}
			return code;
		}

		public static int[] GetCodesFromArray(JArray jar_p_bf)
		{
			if (jar_p_bf == null)
			{
				return null;
			}
			// The result has one slot per input element, in the same positions; null elements keep
			// 0.
			int[] arr = new int[jar_p_bf.Count];
			for (int i = 0; i < jar_p_bf.Count; i++)
			{
				var jt = jar_p_bf[i];
				if (jt == null)
				{
					continue;
				}
				int code = GADBuff.GetCode(jt);
				arr[i] = code;
			}
			return arr;
		}
		public static class STACK_AS
		{
			public const byte NONE = 0;
			public const byte V1 = 1;
			public const byte V2 = 2;
			public const byte V3 = 3;
			public const byte TIME = 4;
			public const byte SHIELD = 5;
			public const byte ACTIVE_REMAIN = 6;
			public const byte RETAIN_HIT = 7;
			public const byte RETAIN_DAMAGED = 8;
			public const byte LV = 9;


			public static byte Get(string s)
			{
				byte st = GADBuff.STACK_AS.NONE;
				switch (s)
				{
				case "v1": st = GADBuff.STACK_AS.V1; break;
				case "v2": st = GADBuff.STACK_AS.V2; break;
				case "v3": st = GADBuff.STACK_AS.V3; break;
				case "time": st = GADBuff.STACK_AS.TIME; break;
				case "shield": st = GADBuff.STACK_AS.SHIELD; break;
				case "active_remain": st = GADBuff.STACK_AS.ACTIVE_REMAIN; break;
				case "retain_hit": st = GADBuff.STACK_AS.RETAIN_HIT; break;
				case "retain_damaged": st = GADBuff.STACK_AS.RETAIN_DAMAGED; break;
				case "lv": st = GADBuff.STACK_AS.LV; break;
				}
				return st;
			}
		}
		public class GADBuffColor
		{
			public readonly bool has_blink;
			public readonly int blink_frame;
			public readonly float blink_rate = 1.0f;
			public readonly bool has_alpha;
			public readonly float a = 1.0f;
			public readonly bool has_r;
			public readonly int r = 255;
			public readonly bool has_g;
			public readonly int g = 255;
			public readonly bool has_b;
			public readonly int b = 255;

			public GADBuffColor(JToken jt)
			{
				// has_blink is true only when blink_frame was read and is positive, so blink_frame
				// 0 leaves blinking off.
				this.has_blink = GJSConvert.To(ref this.blink_frame, jt, "blink_frame", false);
				if (this.blink_frame <= 0)
				{
					this.has_blink = false;
				}
				GJSConvert.To(ref this.blink_rate, jt, "blink_rate", false);

				// Each has_ flag keeps the converter's return for its key, which separates a
				// supplied channel from the preset a 1.0 or r, g, b 255.
				this.has_alpha = GJSConvert.To(ref this.a, jt, "a", false);
				this.has_r = GJSConvert.To(ref this.r, jt, "r", false);
				this.has_g = GJSConvert.To(ref this.g, jt, "g", false);
				this.has_b = GJSConvert.To(ref this.b, jt, "b", false);
			}
		}//cls buff_look

		/// <summary>
		/// Heap modes stored in heap; YES is also what unknown strings fall back to.
		/// </summary>
		public static class HEAP_TYPE
		{
			public const byte YES = 1;
			public const byte NO = 2;

			public const byte LARGE_V1 = 3;
			public const byte SMALL_V1 = 4;
			public const byte LARGE_V2 = 5;
			public const byte SMALL_V2 = 6;
			public const byte LARGE_V3 = 7;
			public const byte SMALL_V3 = 8;
			public const byte LARGE_TIME = 9;
			public const byte SMALL_TIME = 11;
		}
	}
}
