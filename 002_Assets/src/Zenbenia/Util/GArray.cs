using System;

namespace Zenbenia.Util
{
	/**
     * 数组工具
     */
	public static class GArray
	{
		/**
         * 数组不为 null 并且有至少一个元素
         */
		public static bool Vaild<T>(T[] arr)
		{
			return arr != null && arr.Length > 0;
		}

		/**
         * 数组中是否有该值
         */
		public static bool Has<T>(T[] arr, T v)
		{
			// Uses default equality. A null array gives false.
			return arr != null && Array.IndexOf(arr, v) >= 0;
		}

		/**
         * 取数组的第 idx 个元素. 数组为 null 或超出范围时返回 default
         */
		public static T Get<T>(T[] arr, int idx)
		{
			if(arr == null || idx < 0 || idx >= arr.Length)
			{
				return default(T);
			}
			return arr[idx];
		}

		/**
         * 复制数组 (新的数组). 源数组为 null 时目标也为 null
         * @param src 源数组
         * @param dst 目标数组 (ref)
         */
		public static void Copy<T>(T[] src, ref T[] dst)
		{
			if(src == null)
			{
				dst = null;
				return;
			}
			dst = new T[src.Length];
			// The copy is shallow: reference elements are shared with src.
			Array.Copy(src, dst, src.Length);
		}
	}
}
