namespace Zenbenia.Util
{
	/**
     * 按 flag 值 (1, 2, 4, 8 ...) 读取的 bit flag
     * ex. value = 5 => Get(1) true, Get(2) false, Get(4) true
     */
	public class GBitFlagByValue
	{
		public readonly int value;

		public GBitFlagByValue(int v)
		{
			value = v;
		}

		/**
         * flag 的所有位是否都为 1
         * @param i_flag flag 值
         */
		public bool Get(int i_flag)
		{
			// A multi-bit flag needs all of its bits. i_flag 0 always gives true.
			return (value & i_flag) == i_flag;
		}
	}
}
