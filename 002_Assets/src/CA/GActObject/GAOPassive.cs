/*
 * Runtime instance of a passive definition for an owner, with a given quality and all three values
 * at 0. Create returns null when the tid is not loaded.
 */
using CA.Act;
using CA.GActData;
namespace CA.GActObject
{
	public class GAOPassive : GAOFactor
	{
		public readonly GADPassive data;
		readonly int _quality;
		public readonly ChrState cs_owner;

		public GAOPassive(ChrState obj_cs_owner, GADPassive ps, int i_quality)
		{
			this.cs_owner = obj_cs_owner;
			this.data = ps;
			_quality = i_quality;
		}

		public static GAOPassive Create(ChrState cs_owner, string s_tid_sk, int i_quality)
		{
			GADPassive sy_ps = GADPassive.Get(s_tid_sk);
			if (sy_ps == null)
			{
				return null;
			}
			return new GAOPassive(cs_owner, sy_ps, i_quality);
		}
		public override int quality
		{
			get { return _quality; }
		}
		public override int v1
		{
			get { return 0; }
		}
		public override int v2
		{
			get { return 0; }
		}
		public override int v3
		{
			get { return 0; }
		}

		public override GADFactor factor
		{
			get { return this.data; }
		}

		public string tid
		{
			get { return this.data.tid; }
		}
		public override int max_count_active
		{
			// The constructor never calls Init, so the limit is computed on first read from the
			// owner and quality; Init's assignment goes through the setter below into the base
			// storage.
			get
			{
				this.Init(this.cs_owner, _quality);
				return base.max_count_active;
			}
			protected set
			{
				base.max_count_active = value;
			}
		}
	}//cls Passive
}
