/*
 * Represents one applied buff built from a GADBuff definition. Create refuses a null definition.
 * The constructor stores the three values and the duration, picks a level, evaluates the
 * definition's shield and retain-count formulas once, and then runs GAOFactor.Init to set the
 * activation limit. frame_remain, shield and the retain counters are public fields that other code
 * can change.
 */
using CA.Act;
using CA.GActData;
namespace CA.GActObject
{
	public class GAOBuff : GAOFactor
	{
		public readonly GADBuff data;
		int _v1;
		int _v2;
		int _v3;

		public int frame_remain;
		public readonly int frame_total;
		public int shield;
		public CsSpineEffect effect_linked;
		public int Lv = 1;
		public int remain_count_retain_hit;
		public int remain_count_retain_damaged;

		private GAOBuff(GADBuff bf_dt, int i_v1, int i_v2, int i_v3, int i_time, ChrState cs_invoker, int i_quality_of_equip)
		{
			this.data = bf_dt;
			_v1 = i_v1;
			_v2 = i_v2;
			_v3 = i_v3;
			this.frame_remain = i_time;
			this.frame_total = i_time;
			// The invoker's level wins; with no invoker the definition's lv_default, at least 1,
			// is used.
			this.Lv = cs_invoker != null ? cs_invoker.level : this.data.lv_default;
			if (this.data.isShield)
			{
				// The formulas receive this buff after the values, frames and Lv above are set and
				// before base.Init.
				this.shield = this.data.shield_value.Caculate(cs_invoker, this, true);
			}

			if (this.data.count_retain_hit != null)
			{
				this.remain_count_retain_hit = this.data.count_retain_hit.Caculate(cs_invoker, this, true);
			}
			if (this.data.count_retain_damaged != null)
			{
				this.remain_count_retain_damaged = this.data.count_retain_damaged.Caculate(cs_invoker, this, true);
			}
			base.Init(cs_invoker, i_quality_of_equip);
		}

		public static GAOBuff Create(GADBuff bf_dt, int i_v1, int i_v2, int i_v3, int i_time, ChrState cs_invoker, int i_quality_of_equip)
		{
			if (bf_dt == null)
			{
				return null;
			}
			return new GAOBuff(bf_dt, i_v1, i_v2, i_v3, i_time, cs_invoker, i_quality_of_equip);
		}

		public override int quality
		{
			get { return 0; }
		}

		public override GADFactor factor
		{
			get { return this.data; }
		}
		public override int v1
		{
			get { return _v1; }
		}
		public override int v2
		{
			get { return _v2; }
		}
		public override int v3
		{
			get { return _v3; }
		}

		public int cd_buff
		{
			get { return this.data.cd_buff; }
		}
		public string type
		{
			get { return this.data.type; }
		}
		public bool is_bad
		{
			get { return this.data.is_bad; }
		}
		/// <summary>
		/// True when any of the seven cc_ flags is set.
		/// </summary>
		public bool is_cc
		{
			get
			{
				return
				this.data.cc_1_stop || this.data.cc_1_stun || this.data.cc_2_fear ||
				this.data.cc_3_atk || this.data.cc_3_guard || this.data.cc_3_move || this.data.cc_3_sk;
			}
		}
		public int frame_elapse
		{
			get
			{
				// E.g. total 300 and remain 120 give 180 frames elapsed.
				return this.frame_total - this.frame_remain;
			}
		}
	}//cls buff
}
