namespace Zenbenia.Util
{
	/**
     * int 的范围 (min ~ max)
     */
	public class GRangeInt
	{
		public readonly int min;
		public readonly int max;

		public GRangeInt(int i_min, int i_max)
		{
			min = i_min;
			max = i_max;
		}

		/**
         * 有范围的数值 (min 和 max 不都是 0)
         */
		public bool hasRange
		{
			get
			{
				// Only (0, 0) means no range, so (5, 0) still has one.
				return min != 0 || max != 0;
			}
		}
	}
}
