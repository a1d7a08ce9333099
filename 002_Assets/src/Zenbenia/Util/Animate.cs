using System;
using System.Numerics;

namespace Zenbenia.Util
{
	/**
     * 显示用的数值动画 (AnimateInt, AnimateLong, AnimateFloat 共用)
     * 设定 value 后, 每次 Update() (每帧一次) value_display 向 value 移动剩余差值的 rate 倍,
     * 至少移动 min_step, 到达 value 后固定.
     * Update() 在 value_display 有变化, 或 value / value_display 被重新设定过时返回 true (需要刷新显示)
     */
	public class Animate<T> where T : INumber<T>
	{
		private readonly double _rate;
		private readonly T _min_step;

		private T _value;
		private T _value_display;
		private bool _isChanged;

		/**
         * @param rate 每帧移动剩余差值的比例 (ex. 0.05)
         * @param min_step 每帧至少移动的量
         */
		protected Animate(double rate, T min_step)
		{
			_rate = rate;
			_min_step = min_step;
		}

		/** 目标值 */
		public T value
		{
			get { return _value; }
			set
			{
				_value = value;
				_isChanged = true;
			}
		}

		/** 当前显示的值 */
		public T value_display
		{
			get { return _value_display; }
			set
			{
				_value_display = value;
				_isChanged = true;
			}
		}

		/**
         * 每帧调用一次
         * @return 需要刷新显示时 true
         */
		public bool Update()
		{
			// The flag is cleared on every call, so a set reports true once, even when value
			// already equals value_display.
			bool isChanged = _isChanged;
			_isChanged = false;

			if(_value_display == _value)
			{
				return isChanged;
			}

			T diff = _value - _value_display;
			// For example, with value 100, display 0 and rate 0.05 the step is 5. At display 98 it
			// is 0.1, which truncates to 0 for int, so min_step is used.
			T step = T.CreateTruncating(double.CreateChecked(diff) * _rate);
			if(T.Abs(step) < _min_step)
			{
				step = diff > T.Zero ? _min_step : -_min_step;
			}
			// Snaps onto value, so the display never overshoots.
			if(T.Abs(step) >= T.Abs(diff))
			{
				_value_display = _value;
			}
			else
			{
				_value_display += step;
			}
			return true;
		}

		public static implicit operator T(Animate<T> a)
		{
			return a.value_display;
		}
	}
}
