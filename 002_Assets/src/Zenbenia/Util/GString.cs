using System;
using System.Collections.Generic;

namespace Zenbenia.Util
{
	/**
     * 字符串工具
     */
	public static class GString
	{
		/**
         * 把字符串补足到指定长度
         * ex. AddString("5", "0", 2, true) => "05"
         * @param s 源字符串
         * @param s_add 用来补足的字符串
         * @param i_length 目标长度
         * @param isFront true: 补在前面, false: 补在后面
         */
		public static string AddString(string s, string s_add, int i_length, bool isFront)
		{
			if(s == null)
			{
				s = string.Empty;
			}
			// Returning here avoids an endless loop with an empty s_add.
			if(string.IsNullOrEmpty(s_add))
			{
				return s;
			}
			// A longer s_add can overshoot: AddString("5", "ab", 4, true) gives "ab5" and then
			// "abab5", length 5.
			while(s.Length < i_length)
			{
				s = isFront ? s_add + s : s + s_add;
			}
			return s;
		}

		/**
         * 字符串为空时返回默认字符串
         * @param s 源字符串
         * @param s_default 为空时使用的字符串
         */
		public static string CheckEmpty(string s, string s_default)
		{
			return string.IsNullOrEmpty(s) ? s_default : s;
		}

		/**
         * Enum 的名称. 服务器返回的 json 节点名与 Enum 名称一致
         * ex. EnumToString(PACKET_CODE.SHOP_TRADE_INFO) => "SHOP_TRADE_INFO"
         */
		public static string EnumToString(this Enum e)
		{
			return e.ToString();
		}

		/**
         * 顺序的表示
         * ex. 1 => "1st", 2 => "2nd", 3 => "3rd", 4 => "4th", 11 => "11th", 21 => "21st"
         */
		public static string OrderString(int i)
		{
			int i_100 = Math.Abs(i) % 100;
			int i_10 = Math.Abs(i) % 10;
			string s_suffix = "th";
			// 11 to 13 in the last two digits keep "th": 112 gives "112th" and 101 gives "101st".
			// The sign is kept, so -1 gives "-1st".
			if(i_100 < 11 || i_100 > 13)
			{
				switch(i_10)
				{
				case 1: s_suffix = "st"; break;
				case 2: s_suffix = "nd"; break;
				case 3: s_suffix = "rd"; break;
				}
			}
			return i.ToString() + s_suffix;
		}

		/**
         * 字符串 => bool
         * "true" / "True" => true, 大于0的数字 => true, 其他 => false
         */
		public static bool StringToBool(string s)
		{
			if(string.IsNullOrEmpty(s))
			{
				return false;
			}
			s = s.Trim();
			bool b;
			// bool.TryParse ignores case. "yes" falls through and ends as false.
			if(bool.TryParse(s, out b))
			{
				return b;
			}
			double d;
			if(double.TryParse(s, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out d))
			{
				// "0.5" gives true, while "0" and "-1" give false.
				return d > 0;
			}
			return false;
		}

		/**
         * 字符串 => Enum. 名称(不区分大小写)或数字都可以, 失败时为 default
         */
		public static T StringToEnum<T>(string s) where T : struct
		{
			T v;
			// Enum.TryParse also accepts numbers the enum does not define: "99" gives (T)99.
			if(s != null && Enum.TryParse<T>(s.Trim(), true, out v))
			{
				return v;
			}
			return default(T);
		}

		/**
         * 用分割字符分割后转换成 int[]
         * ex. "1,2,3".StringToInt32Array(',') => {1, 2, 3}
         * 空字符串 => 长度为0的数组. 不是数字的项 => 0
         */
		public static int[] StringToInt32Array(this string s, char cDelimeter)
		{
			string[] vs = Split(s, cDelimeter);
			int[] varr = new int[vs.Length];
			for(int i=0; i<vs.Length; i++)
			{
				// Empty items were already dropped by Split, so "1,,2" gives {1, 2}, while "1,x,2"
				// gives {1, 0, 2}. This uses the current culture.
				int.TryParse(vs[i], out varr[i]);
			}
			return varr;
		}

		/**
         * 用分割字符分割后转换成 long[]
         * 空字符串 => 长度为0的数组. 不是数字的项 => 0
         */
		public static long[] StringToInt64Array(string s, char cDelimeter)
		{
			string[] vs = Split(s, cDelimeter);
			long[] varr = new long[vs.Length];
			for(int i=0; i<vs.Length; i++)
			{
				long.TryParse(vs[i], out varr[i]);
			}
			return varr;
		}

		private static string[] Split(string s, char cDelimeter)
		{
			if(string.IsNullOrEmpty(s))
			{
				return new string[0];
			}
			List<string> list = new List<string>();
			string[] vs = s.Split(cDelimeter);
			for(int i=0; i<vs.Length; i++)
			{
				string v = vs[i].Trim();
				if(v.Length > 0)
				{
					list.Add(v);
				}
			}
			return list.ToArray();
		}
	}
}
