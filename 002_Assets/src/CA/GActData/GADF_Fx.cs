/*
 * Parses the factor effect blocks of act data: on-hit modifiers, triggered active effects,
 * battle-start buffs and always-on modifiers. Each block's static Create takes a parent token and
 * a key, and returns null unless that key holds an object, so an absent block becomes a null
 * field. GADF_FxOnHit and GADF_FxActive extend GADF_FxWithCondition, which reads percent and cool
 * from the same object as the effect keys. Every formula field is null on its own when its key is
 * missing. Buff lists come from GADBuff codes, buff additions from GADBuffAdd.Create and effects
 * from GADEffect.Create.
 */
using Zenbenia.Json;
using Newtonsoft.Json.Linq;
namespace CA.GActData
{
	/// <summary>
	/// 확률(percent)과 쿨(cool)을 조건으로 갖는 효과. GAOFactor.CheckPercentAndCool 로 검사.
	/// </summary>
	public class GADF_FxWithCondition
	{
		public readonly GADFormula percent;
		public readonly GADFormula cool;

		public GADF_FxWithCondition(JToken jt)
		{
			// Both formulas are read from the object that also holds the effect keys, so
			// subclasses pass their whole token to this constructor.
			this.percent = GADFormula.Create(jt, "percent");
			this.cool = GADFormula.Create(jt, "cool");
		}
	}

	/// <summary>
	/// 타격/피격 시 그 대미지에 더해지는 값(fx_on_deal, fx_on_damaged).
	/// </summary>
	public class GADF_FxOnHit : GADF_FxWithCondition
	{
		public readonly GADFormula pure_dmg;
		public readonly GADFormula dps;
		public readonly GADFormula tech;
		public readonly GADFormula damage_up;
		public readonly GADFormula damage_up_per;
		public readonly GADFormula def;
		public readonly GADFormula cri_atk;
		public readonly GADFormula cri_sk;
		public readonly GADFormula cri_def_atk;
		public readonly GADFormula cri_def_sk;
		public readonly GADFormula cri_rate;
		public readonly GADFormula push_x;
		public readonly GADFormula push_x_per;
		public readonly GADFormula push_y;
		public readonly GADFormula push_y_per;
		public readonly GADFormula push_per;
		public readonly GADFormula time_stiff;
		public readonly GADFormula time_stiff_per;
		public readonly GADFormula time_stun;
		public readonly int[] rate_el_weak;
		public readonly GADEffect effect;
		public readonly GADSound sound;

		public GADF_FxOnHit(JToken jt)
			: base(jt)
		{
			this.pure_dmg = GADFormula.Create(jt, "pure_dmg");
			this.dps = GADFormula.Create(jt, "dps");
			this.tech = GADFormula.Create(jt, "tech");
			this.damage_up = GADFormula.Create(jt, "damage_up");
			this.damage_up_per = GADFormula.Create(jt, "damage_up_per");
			this.def = GADFormula.Create(jt, "def");
			this.cri_atk = GADFormula.Create(jt, "cri_atk");
			this.cri_sk = GADFormula.Create(jt, "cri_sk");
			this.cri_def_atk = GADFormula.Create(jt, "cri_def_atk");
			this.cri_def_sk = GADFormula.Create(jt, "cri_def_sk");
			this.cri_rate = GADFormula.Create(jt, "cri_rate");
			this.push_x = GADFormula.Create(jt, "push_x");
			this.push_x_per = GADFormula.Create(jt, "push_x_per");
			this.push_y = GADFormula.Create(jt, "push_y");
			this.push_y_per = GADFormula.Create(jt, "push_y_per");
			this.push_per = GADFormula.Create(jt, "push_per");
			this.time_stiff = GADFormula.Create(jt, "time_stiff");
			this.time_stiff_per = GADFormula.Create(jt, "time_stiff_per");
			this.time_stun = GADFormula.Create(jt, "time_stun");
			this.rate_el_weak = GJSConvert.ToIntArray(jt, "rate_el_weak");
			// effect accepts either a positive effect number or an options object.
			this.effect = GADEffect.Create(GJSConvert.GetToken(jt, "effect"));
			this.sound = GADSound.Create(jt, "sound");
		}

		public static GADF_FxOnHit Create(JToken jt, string attribname)
		{
			var jo = GJSConvert.GetObject(jt, attribname);
			// A non-object value under the key, such as true or a number, gives no block.
			return jo != null ? new GADF_FxOnHit(jo) : null;
		}
	}

	/// <summary>
	/// 발동 효과(fx_active) : 회복, 버프 추가/제거, 소환, 궁극기 게이지, 대미지, 스킬 쿨 감소, 이펙트, 사운드.
	/// </summary>
	public class GADF_FxActive : GADF_FxWithCondition
	{
		public readonly GADFormula max_count_active;
		public readonly FxHeal heal;
		public readonly int[] prevent_buff;
		public readonly int[] remove_buff;
		public readonly GADFormula remove_buff_count;
		public readonly GADFormula remove_buff_lv_max;
		public readonly bool remove_buff_to_self;
		public readonly bool remove_buff_to_hit;
		public readonly GADBuffAdd[] add_buff;
		public readonly GADSummon[] summon;
		public readonly GADFormula add_ulti;
		public readonly FxDamage damage_to_self;
		public readonly FxDamage damage_to_hit_target;
		public readonly int[] sk_cool_reduce_sk_num;
		public readonly GADFormula sk_cool_reduce_per;
		public readonly GADFormula sk_cool_reduce_frame;
		public readonly GADEffect effect;
		public readonly GADSound sound;

		public GADF_FxActive(JObject jo)
			: base(jo)
		{
			this.max_count_active = GADFormula.Create(jo, "max_count_active");
			this.heal = FxHeal.Create(GJSConvert.GetToken(jo, "heal"));
			// prevent_buff may be an array, true, a single code or a name; ParseBuffCodes handles
			// each form.
			this.prevent_buff = GADF_FxActive.ParseBuffCodes(GJSConvert.GetToken(jo, "prevent_buff"));

			// remove_buff must be an object, and its to_self and to_hit flags stay false unless
			// given.
			var jo_remove = GJSConvert.GetObject(jo, "remove_buff");
			if (jo_remove != null)
			{
				this.remove_buff = GADF_FxActive.ParseBuffCodes(GJSConvert.GetToken(jo_remove, "buff"));
				// An object without a usable "buff" list still gets an empty array, so remove_buff
				// is non-null exactly when the remove_buff object exists. The empty array stands
				// for every buff.
				if (this.remove_buff == null)
				{
					this.remove_buff = new int[0];
				}
				this.remove_buff_count = GADFormula.Create(jo_remove, "count");
				this.remove_buff_lv_max = GADFormula.Create(jo_remove, "lv_max");
				GJSConvert.To(ref this.remove_buff_to_self, jo_remove, "to_self");
				GJSConvert.To(ref this.remove_buff_to_hit, jo_remove, "to_hit");
			}

			// Null when add_buff is missing or holds no usable entries.
			this.add_buff = GADBuffAdd.Create(jo, "add_buff");
			this.summon = GADSummon.Create(jo, "summon");
			this.add_ulti = GADFormula.Create(jo, "add_ulti");
			this.damage_to_self = FxDamage.Create(GJSConvert.GetObject(jo, "damage_to_self"));
			this.damage_to_hit_target = FxDamage.Create(GJSConvert.GetObject(jo, "damage_to_hit_target"));

			// These three fields take effect together; hasCoolReduce tells whether the set is
			// complete.
			var jo_cool = GJSConvert.GetObject(jo, "sk_cool_reduce");
			if (jo_cool != null)
			{
				this.sk_cool_reduce_sk_num = GJSConvert.ToIntArray(jo_cool, "sk_num");
				this.sk_cool_reduce_per = GADFormula.Create(jo_cool, "per");
				this.sk_cool_reduce_frame = GADFormula.Create(jo_cool, "frame");
			}

			this.effect = GADEffect.Create(GJSConvert.GetToken(jo, "effect"));
			this.sound = GADSound.Create(jo, "sound");
		}

		public static GADF_FxActive Create(JToken jt, string attribname)
		{
			var jo = GJSConvert.GetObject(jt, attribname);
			return jo != null ? new GADF_FxActive(jo) : null;
		}

		/// <summary>
		/// 버프 목록 : 배열이면 그 버프들, true 이면 빈 배열(대상 전부).
		/// </summary>
		static int[] ParseBuffCodes(JToken jt)
		{
			if (jt == null)
			{
				return null;
			}
			if (jt.Type == JTokenType.Array)
			{
				return GADBuff.GetCodesFromArray((JArray)jt);
			}
			// false, like a missing key, gives null; only true gives the empty all-buffs array.
			if (jt.Type == JTokenType.Boolean && GJSConvert.ToBoolean(jt))
			{
				return new int[0];
			}
			if (jt.Type == JTokenType.Integer || jt.Type == JTokenType.String)
			{
				// A single code or buff name is wrapped as a one-element array.
				return new int[] { GADBuff.GetCode(jt) };
			}
			// Floats, objects and other token kinds give null.
			return null;
		}

		public bool hasAddBuffHealToSelf
		{
			get
			{
				return GADBuffAdd.GetHasHealToSelf(this.add_buff);
			}
		}

		public bool hasCoolReduce
		{
			get
			{
				// Needs at least one skill number and at least one of per or frame. e.g.
				// "sk_cool_reduce":{"sk_num":[2]} alone gives false.
				return this.sk_cool_reduce_sk_num != null && this.sk_cool_reduce_sk_num.Length > 0 &&
					(this.sk_cool_reduce_per != null || this.sk_cool_reduce_frame != null);
			}
		}

		/// <summary>
		/// Heal amount with display options. view_eff and view_num default to true and font_size to
		/// 1.
		/// </summary>
		public class FxHeal
		{
			public readonly GADFormula v;
			public readonly bool view_eff = true;
			public readonly bool view_num = true;
			public readonly float font_size = 1f;

			private FxHeal(JToken jt)
			{
				// The object form reads the formula from "v". Any other token, such as a plain
				// number, is passed whole to GADFormula.Create as the formula.
				if (jt.Type == JTokenType.Object)
				{
					this.v = GADFormula.Create(jt, "v");
					GJSConvert.To(ref this.view_eff, jt, "view_eff", false);
					GJSConvert.To(ref this.view_num, jt, "view_num", false);
					GJSConvert.To(ref this.font_size, jt, "font_size", false);
				}
				else
				{
					this.v = GADFormula.Create(jt);
				}
			}

			public static FxHeal Create(JToken jt)
			{
				// Any non-null token yields an FxHeal, so heal is null only when "heal" is
				// missing.
				return jt != null ? new FxHeal(jt) : null;
			}
		}

		/// <summary>
		/// Damage dealt as part of an active effect, with its own effect and sound; effect_scale is
		/// 1 unless given.
		/// </summary>
		public class FxDamage
		{
			public readonly GADFormula value;
			public readonly int el;
			public readonly float effect_scale = 1f;
			public readonly GADEffect effect;
			public readonly GADSound sound;

			private FxDamage(JObject jo)
			{
				this.value = GADFormula.Create(jo, "value");
				GJSConvert.To(ref this.el, jo, "el");
				GJSConvert.To(ref this.effect_scale, jo, "effect_scale", false);
				this.effect = GADEffect.Create(GJSConvert.GetToken(jo, "effect"));
				this.sound = GADSound.Create(jo, "sound");
			}

			public static FxDamage Create(JObject jo)
			{
				return jo != null ? new FxDamage(jo) : null;
			}
		}
	}

	/// <summary>
	/// 전투 시작 시 효과(fx_on_start).
	/// </summary>
	public class GADF_FxOnStart
	{
		/// <summary>
		/// Null when the block has no usable add_buff.
		/// </summary>
		public readonly GADBuffAdd[] add_buff;

		public GADF_FxOnStart(JObject jo)
		{
			this.add_buff = GADBuffAdd.Create(jo, "add_buff");
		}

		public static GADF_FxOnStart Create(JToken jt, string attribname)
		{
			var jo = GJSConvert.GetObject(jt, attribname);
			return jo != null ? new GADF_FxOnStart(jo) : null;
		}
	}

	/// <summary>
	/// 붙어 있는 동안 늘 적용되는 효과(fx_always).
	/// </summary>
	public class GADF_FxAlways
	{
		public readonly bool no_down;
		public readonly GADFormula dist_backdash;
		public readonly GADFormula dps;
		public readonly GADFormula tech;
		public readonly GADFormula sk_cool_add_per;

		public GADF_FxAlways(JObject jo)
		{
			// no_down stays false unless the key is given, and each formula is null when its key
			// is missing.
			GJSConvert.To(ref this.no_down, jo, "no_down");
			this.dist_backdash = GADFormula.Create(jo, "dist_backdash");
			this.dps = GADFormula.Create(jo, "dps");
			this.tech = GADFormula.Create(jo, "tech");
			this.sk_cool_add_per = GADFormula.Create(jo, "sk_cool_add_per");
		}

		public static GADF_FxAlways Create(JToken jt, string attribname)
		{
			var jo = GJSConvert.GetObject(jt, attribname);
			return jo != null ? new GADF_FxAlways(jo) : null;
		}
	}
}
