/*
 * Shared base for runtime buff and passive instances. It exposes their values and definition,
 * counts how often the effect has fired against a limit, and keeps three cooldown counters. Init
 * sets the limit once from the definition's fx_active.max_count_active formula.
 * CheckPercentAndCool gates a triggered effect on its cooldown and chance and restarts the
 * cooldown on success, while UpdateCool lowers every counter by one per call.
 */
using CA.Act;
using CA.GActData;
using Zenbenia;
using UnityEngine;
namespace CA.GActObject
{
	public abstract class GAOFactor
	{
		public abstract int quality
		{
			get;
		}
		public abstract int v1
		{
			get;
		}
		public abstract int v2
		{
			get;
		}
		public abstract int v3
		{
			get;
		}
		public abstract GADFactor factor
		{
			get;
		}

		public int damage_result
		{
			get;
			private set;
		}
		public int count_active
		{
			get;
			protected set;
		}
		public virtual int max_count_active
		{
			get;
			protected set;
		}
		public int count_active_remain
		{
			get
			{
				// A limit of 0 gives 0 remaining; e.g. limit 3 with 1 activation leaves 2.
				return this.max_count_active == 0 ? 0 : this.max_count_active - this.count_active;
			}
		}
		
		public int cool_active;
		public int cool_deal;
		public int cool_damaged;


		protected bool _has_inited;

		protected void Init(ChrState cs_invoker, int i_quality)
		{
			// Runs once per instance, so later calls keep the first limit even with another
			// invoker.
			if (_has_inited)
			{
				return;
			}
			_has_inited = true;

			this.max_count_active = this.factor.fx_active != null && this.factor.fx_active.max_count_active != null ?
				this.factor.fx_active.max_count_active.Caculate(cs_invoker, this, true) : 0;
		}//Init end
		public void AddCountActive(int i = 1)
		{
			this.count_active += i;
		}
		public void UpdateCool()
		{
			if (this.cool_active > 0)
			{ this.cool_active--; }
			if (this.cool_deal > 0)
			{ this.cool_deal--; }
			if (this.cool_damaged > 0)
			{ this.cool_damaged--; }
		}
		public static class COOL_TYPE
		{
			public const int ACTIVE = 1;
			public const int DEAL = 2;
			public const int DAMAGED = 3;
		}
		public bool CheckPercentAndCool(GADF_FxWithCondition fx, ChrState cs_owner, int GAOFactor_COOL_TYPE)
		{
			bool b = true;
			int i_cool = 0;
			switch (GAOFactor_COOL_TYPE)
			{
			case COOL_TYPE.ACTIVE:
				i_cool = this.cool_active;
				break;
			case COOL_TYPE.DEAL:
				i_cool = this.cool_deal;
				break;
			case COOL_TYPE.DAMAGED:
				i_cool = this.cool_damaged;
				break;
			}
			// An active cooldown fails the check without rolling the chance.
			if (fx.cool != null && i_cool > 0)
			{
				b = false;
			}
			else if (fx.percent != null)
			{
				int i_percent = fx.percent.Caculate(cs_owner, this, true);
				// Random.Range(0, 100) gives 0 to 99 and the check passes when the roll is at most
				// i_percent; e.g. 30 passes on 31 of 100 rolls, and 99 or more always passes.
				if (Random.Range(0, 100) > i_percent)
				{
					b = false;
				}
			}
			// Only a passing check restarts its counter; an unknown cool type neither reads nor
			// restarts any counter.
			if (b && fx.cool != null)
			{
				switch (GAOFactor_COOL_TYPE)
				{
				case COOL_TYPE.ACTIVE:
					this.cool_active = fx.cool.Caculate(cs_owner, this, true);
					break;
				case COOL_TYPE.DEAL:
					this.cool_deal = fx.cool.Caculate(cs_owner, this, true);
					break;
				case COOL_TYPE.DAMAGED:
					this.cool_damaged = fx.cool.Caculate(cs_owner, this, true);
					break;
				}
			}
			return b;
		}
		public void SetDamageResult(int i_damage_result)
		{
			this.damage_result = i_damage_result;
		}
	}//cls factor
}
