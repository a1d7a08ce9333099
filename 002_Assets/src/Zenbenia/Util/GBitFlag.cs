namespace Zenbenia.Util
{
	/**
     * 按位序号 (0, 1, 2 ...) 读取的 bit flag
     * ex. value = 5 (101) => Get(0) true, Get(1) false, Get(2) true
     */
	public class GBitFlag
	{
		public readonly int value;

		public GBitFlag(int v)
		{
			value = v;
		}

		/**
         * 第 i_bit 位是否为 1
         * @param i_bit 位序号 (0 开始)
         */
		public bool Get(int i_bit)
		{
			return Get(value, i_bit);
		}

		/**
         * v 的第 i_bit 位是否为 1
         * @param v 数值
         * @param i_bit 位序号 (0 开始)
         */
		public static bool Get(int v, int i_bit)
		{
			// C# uses only the low 5 bits of an int shift count, so i_bit 32 reads bit 0. A
			// negative v keeps its sign bit, so bit 31 reads true.
			return ((v >> i_bit) & 1) != 0;
		}
	}
}
