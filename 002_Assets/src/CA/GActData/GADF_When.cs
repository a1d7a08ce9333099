/*
 * Reads the trigger conditions of a factor from act data. The constructor fills plain flags,
 * skill-number lists and buff-code lists. It builds the hit triggers through OnHit.Create and
 * OnHitResult.Create, which return null when the trigger is missing or false. At run time the
 * caller tests a non-null trigger with Check, passing whether the hit was a skill, whether
 * guarding was on and, for results, whether it was critical.
 */
using Zenbenia.Json;
using Newtonsoft.Json.Linq;
namespace CA.GActData
{
	/// <summary>
	/// factor(버프, 패시브)가 발동하는 때.
	/// </summary>
	public class GADF_When
	{
		public readonly bool on_tick;
		public readonly bool on_die;
		public readonly bool on_back_dash;
		public readonly bool on_use_sk;
		public readonly int[] on_use_sk_num;
		public readonly int on_keep_guard;
		public readonly int[] on_add_buff;
		public readonly OnHit on_deal;
		public readonly OnHit on_damaged;
		public readonly OnHitResult on_deal_result;
		public readonly OnHitResult on_damaged_result;
		public readonly int[] hit_sk_num;

		public GADF_When(JToken jt)
		{
			// A null token leaves every trigger off: flags false, on_keep_guard 0, lists and hit
			// triggers null.
			if (jt == null)
			{
				return;
			}
			GJSConvert.To(ref this.on_tick, jt, "on_tick");
			GJSConvert.To(ref this.on_die, jt, "on_die");
			GJSConvert.To(ref this.on_back_dash, jt, "on_back_dash");
			GJSConvert.To(ref this.on_use_sk, jt, "on_use_sk");
			this.on_use_sk_num = GJSConvert.ToIntArray(jt, "on_use_sk_num");
			// 가드를 이 프레임 이상 유지했을 때
			GJSConvert.To(ref this.on_keep_guard, jt, "on_keep_guard");
			var jar_add_buff = GJSConvert.GetArray(jt, "on_add_buff");
			// on_add_buff is read only from an array; any other form leaves it null.
			if (jar_add_buff != null)
			{
				this.on_add_buff = GADBuff.GetCodesFromArray(jar_add_buff);
			}
			this.on_deal = OnHit.Create(GJSConvert.GetToken(jt, "on_deal"));
			this.on_damaged = OnHit.Create(GJSConvert.GetToken(jt, "on_damaged"));
			this.on_deal_result = OnHitResult.Create(GJSConvert.GetToken(jt, "on_deal_result"));
			this.on_damaged_result = OnHitResult.Create(GJSConvert.GetToken(jt, "on_damaged_result"));
			this.hit_sk_num = GJSConvert.ToIntArray(jt, "hit_sk_num");
		}

		/// <summary>
		/// 타격/피격 시. true 이면 모든 타격, 오브젝트이면 atk(평타), sk(스킬), guard(가드 중), no_guard(가드 아닐 때) 로 거른다.
		/// </summary>
		public class OnHit
		{
			/// <summary>
			/// All filters start true, so a plain true, or an object that names only some keys,
			/// lets the unnamed cases pass.
			/// </summary>
			public readonly bool atk = true;
			public readonly bool sk = true;
			public readonly bool guard = true;
			public readonly bool no_guard = true;

			protected OnHit(JToken jt)
			{
				if (jt.Type != JTokenType.Object)
				{
					return;
				}
				GJSConvert.To(ref this.atk, jt, "atk", false);
				GJSConvert.To(ref this.sk, jt, "sk", false);
				GJSConvert.To(ref this.guard, jt, "guard", false);
				GJSConvert.To(ref this.no_guard, jt, "no_guard", false);
			}

			public static OnHit Create(JToken jt)
			{
				if (!OnHit.IsOn(jt))
				{
					return null;
				}
				return new OnHit(jt);
			}

			protected static bool IsOn(JToken jt)
			{
				if (jt == null)
				{
					return false;
				}
				if (jt.Type == JTokenType.Boolean)
				{
					return GJSConvert.ToBoolean(jt);
				}
				// Numbers, strings and arrays count as off.
				return jt.Type == JTokenType.Object;
			}

			public bool Check(bool b_is_skill, bool b_is_guarding)
			{
				// e.g. with {"atk": false} a basic hit fails here, while a skill hit goes on to
				// the guard test.
				if (b_is_skill ? !this.sk : !this.atk)
				{
					return false;
				}
				if (b_is_guarding ? !this.guard : !this.no_guard)
				{
					return false;
				}
				return true;
			}
		}

		/// <summary>
		/// 타격/피격 결과(대미지 확정) 시. OnHit 의 조건에 cri(크리티컬일 때), no_cri(크리티컬 아닐 때).
		/// </summary>
		public class OnHitResult : OnHit
		{
			public readonly bool cri = true;
			public readonly bool no_cri = true;

			private OnHitResult(JToken jt)
				: base(jt)
			{
				// The base constructor has already stopped on a non-object token; this return also
				// skips the critical keys for a bare true.
				if (jt.Type != JTokenType.Object)
				{
					return;
				}
				GJSConvert.To(ref this.cri, jt, "cri", false);
				GJSConvert.To(ref this.no_cri, jt, "no_cri", false);
			}

			/// <summary>
			/// Hides OnHit.Create so that the result triggers are built as OnHitResult.
			/// </summary>
			public static new OnHitResult Create(JToken jt)
			{
				if (!OnHit.IsOn(jt))
				{
					return null;
				}
				return new OnHitResult(jt);
			}

			public bool Check(bool b_is_skill, bool b_is_guarding, bool b_is_cri)
			{
				if (!base.Check(b_is_skill, b_is_guarding))
				{
					return false;
				}
				// e.g. {"no_cri": false} lets only critical hits through.
				return b_is_cri ? this.cri : this.no_cri;
			}
		}
	}
}
