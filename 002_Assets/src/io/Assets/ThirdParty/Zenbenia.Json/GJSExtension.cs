/*
 * Adds extension methods on JToken that pass each call unchanged to the static GJSConvert method
 * of the same name, so that the call can be chained on the token itself. No state is kept here:
 * results, defaults and what happens when an attribute is missing all come from GJSConvert. The
 * last method extends string and hands its work to GString instead.
 */
using System;
using Newtonsoft.Json.Linq;

namespace  Zenbenia.Json
{
	/**
     * GJSConvert 的扩展方法写法
     * ex. jo.ToInt32("Sphere") == GJSConvert.ToInt32(jo, "Sphere")
     */
	public static class GJSExtension
	{
		/**
         * 转换一个int变量
         * @see GJSConvert.To(ref int, JToken, string, bool)
         */
		public static bool To(this JToken tx, ref int v, string attribname, bool isWriteWhenEmpty=true)
		{
			// The ref value and isWriteWhenEmpty are passed straight through, so GJSConvert.To
			// decides whether v is overwritten when the attribute is absent.
			return GJSConvert.To(ref v, tx, attribname, isWriteWhenEmpty);
		}

		/**
         * 转换一个long变量
         * @see GJSConvert.To(ref long, JToken, string, bool)
         */
		public static bool To(this JToken tx, ref long v, string attribname, bool isWriteWhenEmpty=true)
		{
			return GJSConvert.To(ref v, tx, attribname, isWriteWhenEmpty);
		}

		/**
         * 转换一个string变量
         * @see GJSConvert.To(ref string, JToken, string, bool)
         */
		public static bool To(this JToken tx, ref string v, string attribname, bool isWriteWhenEmpty=true)
		{
			return GJSConvert.To(ref v, tx, attribname, isWriteWhenEmpty);
		}

		/**
         * 转换
         * @param attribname 属性名
         * @param cDelimeter 分割字符
         */
		public static E To<E>(this JToken tx, string attribname, char cDelimeter = ' ')
		{
			// The type argument E goes through unchanged, and the delimiter defaults to a space,
			// just as in GJSConvert.
			return GJSConvert.To<E>(tx, attribname, cDelimeter);
		}

		public static Int32 ToInt32(this JToken tx, string attribname)
		{
			return GJSConvert.ToInt32(tx, attribname);
		}

		public static long ToInt64(this JToken tx, string attribname)
		{
			return GJSConvert.ToInt64(tx, attribname);
		}

		/**
         * 不存在时为 string.Empty
         */
		public static string ToString(this JToken tx, string attribname)
		{
			// A call that passes an attribute name binds here, while tx.ToString() with no
			// argument still reaches JToken's own ToString, because instance methods win overload
			// resolution.
			return GJSConvert.ToString(tx, attribname);
		}

		/// <summary>
		/// Takes no attribute name: it converts tx itself, and vdefault is passed through.
		/// </summary>
		public static bool ToBoolean(this JToken tx, bool vdefault = false)
		{
			return GJSConvert.ToBoolean(tx, vdefault);
		}

		public static T ToEnum<T>(this JToken tx, string attribname)
		{
			return GJSConvert.ToEnum<T>(tx, attribname);
		}

		public static T[] ToEnumArray<T>(this JToken tx, string attribname, char cDelimeter = ' ')
		{
			return GJSConvert.ToEnumArray<T>(tx, attribname, cDelimeter);
		}

		public static string[] ToStringArray(this JToken tx, string attribname, char cDelimeter = ' ')
		{
			return GJSConvert.ToStringArray(tx, attribname, cDelimeter);
		}

		public static bool Has(this JToken jo, string v)
		{
			return GJSConvert.Has(jo, v);
		}

		public static JObject GetObject(this JToken jo, string v)
		{
			return GJSConvert.GetObject(jo, v);
		}

		public static JObject GetObject(this JToken jo)
		{
			// Without a name, the token itself is converted rather than one of its children.
			return GJSConvert.GetObject(jo);
		}

		public static JToken GetToken(this JToken jo, string v)
		{
			return GJSConvert.GetToken(jo, v);
		}

		public static JArray GetArray(this JToken jo, string v)
		{
			return GJSConvert.GetArray(jo, v);
		}

		/**
         * 字符串 => int[] (跟 GJSConvert.ToIntArray 的字符串处理一样)
         * ex. "1&2".ToInt32Array('&') => {1, 2}
         */
		public static int[] ToInt32Array(this string s, char cDelimeter)
		{
			// Extends string rather than JToken, so every string gets this call.
			return Zenbenia.Util.GString.StringToInt32Array(s, cDelimeter);
		}
	}
}
