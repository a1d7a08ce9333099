/*
 * Resolves a summon definition's stat formulas against the owner and a factor into fixed numbers
 * for one summon.
 */
using System;
using CA.Act;
using CA.GActData;
using Zenbenia;
namespace CA.GActObject
{
	public class GAOSummon
	{
		public readonly int frame_alive;
		public readonly int hp;
		public readonly int tier;
		public readonly int lv;
		public readonly int dps;
		public readonly int tech;
		public readonly int def;
		public readonly int cri_atk;
		public readonly int cri_sk;
		public readonly int cri_def_atk;
		public readonly int cri_def_sk;
		public readonly int cri_rate;
		public readonly string[] passive;

		public GAOSummon(int i_frame_alive, int i_hp, GADSummon sm, ChrState cs_owner, GAOFactor f)
		{
			this.frame_alive = i_frame_alive;
			this.hp = i_hp;
			// tier, lv and dps are kept at 1 or more and default to 1 when their formula is
			// absent; e.g. a tier formula giving 0 yields 1.
			this.tier = sm.tier != null ? Math.Max(sm.tier.Caculate(cs_owner, f, true), 1) : 1;
			this.lv = sm.lv != null ? Math.Max(sm.lv.Caculate(cs_owner, f, true), 1) : 1;
			this.dps = sm.dps != null ? Math.Max(sm.dps.Caculate(cs_owner, f, true), 1) : 1;
			// The remaining stats default to 0 and are not clamped, so a formula may leave them
			// negative.
			this.tech = sm.tech != null ? sm.tech.Caculate(cs_owner, f, true) : 0;
			this.def = sm.def != null ? sm.def.Caculate(cs_owner, f, true) : 0;
			this.cri_atk = sm.cri_atk != null ? sm.cri_atk.Caculate(cs_owner, f, true) : 0;
			this.cri_sk = sm.cri_sk != null ? sm.cri_sk.Caculate(cs_owner, f, true) : 0;
			this.cri_def_atk = sm.cri_def_atk != null ? sm.cri_def_atk.Caculate(cs_owner, f, true) : 0;
			this.cri_def_sk = sm.cri_def_sk != null ? sm.cri_def_sk.Caculate(cs_owner, f, true) : 0;
			this.cri_rate = sm.cri_rate != null ? sm.cri_rate.Caculate(cs_owner, f, true) : 0;
			// Holds the same array as sm.passive, not a copy.
			this.passive = sm.passive;
		}//ctor end
	}
}
