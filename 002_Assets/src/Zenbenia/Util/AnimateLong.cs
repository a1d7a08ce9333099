/*
 * Long display animation; a min_step under 1 becomes 1, so truncated steps still move.
 */
using System;

namespace Zenbenia.Util
{
	/** 显示用的数值动画 (long): Animate<T> */
	public class AnimateLong : Animate<long>
	{
		public AnimateLong(double rate, long min_step = 1) : base(rate, Math.Max(1L, min_step)) {}
	}
}
