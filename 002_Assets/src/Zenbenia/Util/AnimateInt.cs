/*
 * Int display animation; a min_step under 1 becomes 1, so truncated steps still move.
 */
using System;

namespace Zenbenia.Util
{
	/** 显示用的数值动画 (int): Animate<T> */
	public class AnimateInt : Animate<int>
	{
		public AnimateInt(double rate, int min_step = 1) : base(rate, Math.Max(1, min_step)) {}
	}
}
