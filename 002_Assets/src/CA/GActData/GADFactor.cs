/*
 * Builds one factor's data from a JSON token: a trigger condition, the owner and enemy status
 * requirements, and several groups of effects. Each field is read from the key with the same name
 * in one pass of the constructor.
 */
using Zenbenia.Json;
using Newtonsoft.Json.Linq;
namespace CA.GActData
{
	/// <summary>
	/// factor(버프, 패시브)의 공통 데이터 : 발동 조건과 효과.
	/// </summary>
	public class GADFactor
	{
		public readonly GADF_When when;
		public readonly GADChrStatus status_owner;
		public readonly GADChrStatus status_enemy;
		public readonly GADF_FxActive fx_active;
		public readonly GADF_FxAlways fx_always;
		public readonly GADF_FxOnHit fx_on_deal;
		public readonly GADF_FxOnHit fx_on_damaged;
		public readonly GADF_FxOnStart fx_on_start;

		public GADFactor(JToken jt)
		{
			// when is built with new rather than a Create factory, so this field always holds an
			// object; every other field comes from its type's Create method.
			this.when = new GADF_When(GJSConvert.GetToken(jt, "when"));
			this.status_owner = GADChrStatus.Create(jt, "status_owner");
			this.status_enemy = GADChrStatus.Create(jt, "status_enemy");
			this.fx_active = GADF_FxActive.Create(jt, "fx_active");
			this.fx_always = GADF_FxAlways.Create(jt, "fx_always");
			this.fx_on_deal = GADF_FxOnHit.Create(jt, "fx_on_deal");
			this.fx_on_damaged = GADF_FxOnHit.Create(jt, "fx_on_damaged");
			this.fx_on_start = GADF_FxOnStart.Create(jt, "fx_on_start");
		}
	}
}
