/*
 * Float version of the per-frame display animation; min_step passes through unchanged.
 */
using System;

namespace Zenbenia.Util
{
	/** 显示用的数值动画 (float): Animate<T> */
	public class AnimateFloat : Animate<float>
	{
		public AnimateFloat(double rate, float min_step) : base(rate, min_step) {}
	}
}
