/*
 * Reads typed values out of Newtonsoft JSON tokens with lenient fallbacks, and adds helpers that
 * look up, test and search tokens. Each scalar or array type has a keyed reader and an unkeyed
 * reader. The keyed reader first checks presence with Has and returns zero, empty or default when
 * the key is absent; the unkeyed reader converts one token. The ref-based To, ToEnum and ToArray
 * overloads wrap those readers: they can skip absent keys, then write the converted value and
 * return whether it changed. To<E> picks a reader by the requested type, and the tree functions
 * walk objects and arrays depth-first.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Globalization;

namespace  Zenbenia.Json
{
	public static class GJSConvert
	{
		/// <summary>
		/// With isWriteWhenEmpty false, a missing key leaves obj untouched and returns false.
		/// Otherwise the looked-up token is passed on, so a missing key resets obj to default(T).
		/// </summary>
		public static bool ToObject<T>(ref T obj, JToken tx, string attribname, bool isWriteWhenEmpty=true)
		{
			if(!isWriteWhenEmpty)
			{
				if(!Has(tx, attribname))
				{
					return false;
				}
			}

			// GetToken gives null for a missing key, and the overload below turns that null into
			// default(T) when writing is allowed.
			JToken t = GetToken(tx, attribname);

			return ToObject<T>(ref obj, t, isWriteWhenEmpty);
		}

		/// <summary>
		/// Deserializes by round-tripping the token through its compact JSON text. Unlike the
		/// scalar To overloads it does not compare with the old value: whenever it writes it
		/// returns true, even if the result equals obj.
		/// </summary>
		public static bool ToObject<T>(ref T obj, JToken tx, bool isWriteWhenEmpty=true)
		{
			if(!isWriteWhenEmpty)
			{
				if(tx == null)
				{
					return false;
				}
			}

			obj = tx == null
				? default(T)
				: JsonConvert.DeserializeObject<T>(tx.ToString(Formatting.None));

            return true;
		}

		/**
         * 转换一个int变量
         * @param v 目标数据源（ref）
         * @param jo 源数据节点
         * @param attribname 属性名
         * @param isWriteWhenEmpty 如果不存在数值，是否意味者数值变为0
         */
		public static bool To(ref int v, JToken tx, string attribname, bool isWriteWhenEmpty=true)
		{
			if(!isWriteWhenEmpty)
			{
				if(!Has(tx, attribname))
				{
					return false;
				}
			}
			// The result is true only when the stored value changes. Example: v = 5 and the key is
			// absent; with isWriteWhenEmpty true, ToInt32 yields 0, so v becomes 0 and true is
			// returned. With false, the Has check returns false and v stays 5. The long, bool,
			// string, float, double and enum overloads below follow the same pattern.
			int vv = ToInt32(tx, attribname);
			if(v == vv)
			{
				return false;
			}
			v = vv;
			return true;
		}
		
		/**
         * 转换一个long变量
         * @param v 目标数据源（ref）
         * @param jo 源数据节点
         * @param attribname 属性名
         * @param isWriteWhenEmpty 如果不存在数值，是否意味者数值变为0
         */
		public static bool To(ref long v, JToken tx, string attribname, bool isWriteWhenEmpty=true)
		{
			if(!isWriteWhenEmpty)
			{
				if(!Has(tx, attribname))
				{
					return false;
				}
			}
			long vv = ToInt64(tx, attribname);
			if(v == vv)
			{
				return false;
			}
			v = vv;
			return true;
		}
		
		/**
         * 转换一个bool变量
         * @param v 目标数据源（ref）
         * @param jo 源数据节点
         * @param attribname 属性名
         * @param isWriteWhenEmpty 如果不存在数值，是否意味者数值变为false
         */
		public static bool To(
			ref bool v, 
			JToken tx, 
			string attribname, 
			bool isWriteWhenEmpty=true)
		{
			if(!isWriteWhenEmpty)
			{
				if(!Has(tx, attribname))
				{
					return false;
				}
			}
			// A missing key reads as false here, because ToBoolean is called with its default
			// fallback of false.
			bool vv = ToBoolean(tx, attribname);
			if(v == vv)
			{
				return false;
			}
			v = vv;
			return true;
		}
		
		/**
         * 转换一个Dictionary变量
         * @param jo 源数据节点
         */
		public static Dictionary<T1, T2> ToDic<T1, T2>(JObject jo)
		{
			// Returns null when jo is null, and also when the conversion to the requested
			// dictionary type throws, since any exception there is caught and dropped.
			Dictionary<T1, T2> dic = null;
			if(jo == null)
			{
				return dic;
			}
			try
			{
				dic = jo.ToObject<Dictionary<T1, T2>>();
			}
			catch{ }
			return dic;
		}
		
		/**
         * 转换一个string变量
         * @param v 目标数据源（ref）
         * @param jo 源数据节点
         * @param attribname 属性名
         * @param isWriteWhenEmpty 如果不存在数值，是否意味者数值变为空的string
         */
		public static bool To(
			ref string v, 
			JToken tx, 
			string attribname, 
			bool isWriteWhenEmpty=true)
		{
			if(!isWriteWhenEmpty)
			{
				if(!Has(tx, attribname))
				{
					return false;
				}
			}
			// Absent keys read as string.Empty, so with isWriteWhenEmpty true a null v becomes ""
			// and the call reports a change.
			string vv = ToString(tx, attribname);
			if(v == vv)
			{
				return false;
			}
			v = vv;
			return true;
		}
		
		/**
         * 转换一个float变量
         * @param v 目标数据源（ref）
         * @param jo 源数据节点
         * @param attribname 属性名
         * @param isWriteWhenEmpty 如果不存在数值，是否意味者数值变为默认float
         */
		public static bool To(
			ref float v, 
			JToken tx,
			string attribname,
			bool isWriteWhenEmpty=true)
		{
			if(!isWriteWhenEmpty)
			{
				if(!Has(tx, attribname))
				{
					return false;
				}
			}
			float vv = ToFloat(tx, attribname);
			// Compared with exact equality, so any difference in the parsed float, however small,
			// counts as a change.
			if(v == vv)
			{
				return false;
			}
			v = vv;
			return true;
		}
		
		/**
         * 转换一个double变量
         * @param v 目标数据源（ref）
         * @param jo 源数据节点
         * @param attribname 属性名
         * @param isWriteWhenEmpty 如果不存在数值，是否意味者数值变为默认double
         */
		public static bool To(
			ref double v, 
			JToken tx,
			string attribname,
			bool isWriteWhenEmpty=true)
		{
			if(!isWriteWhenEmpty)
			{
				if(!Has(tx, attribname))
				{
					return false;
				}
			}
			double vv = ToDouble(tx, attribname);
			if(v == vv)
			{
				return false;
			}
			v = vv;
			return true;
		}
		
		/**
         * 转换一个Enum类型的变量
         * @param v 目标数据源（ref）
         * @param jo 源数据节点
         * @param attribname 属性名
         * @param isWriteWhenEmpty 如果不存在数值，是否意味者数值变为默认Enum中的第一个值
         */
		public static bool ToEnum<T>
			(ref T v, 
			 JToken tx, 
			 string attribname,
			 bool isWriteWhenEmpty=true)
		{
			if(!isWriteWhenEmpty)
			{
				if(!Has(tx, attribname))
				{
					return false;
				}
			}
			T vv = ToEnum<T>(tx, attribname);
			// Compared with Equals so enum values match by value. A missing key yields default(T),
			// the enum value whose underlying number is 0.
			if(v.Equals(vv))
			{
				return false;
			}
			v = vv;
			return true;
		}
		
		/**
         * 转换一个string[]变量
         * @param v 目标数据源（ref）
         * @param jo 源数据节点
         * @param attribname 属性名
         * @param isWriteWhenEmpty 如果不存在数值，是否意味者数值变为Array.先判断字符串长度，然后以cDelimeter分割
         * @param cDelimeter 分割字符
         */
		public static bool ToArray(
			ref string[] v, 
			JToken tx, 
			string attribname, 
			bool isWriteWhenEmpty=true, 
			char cDelimeter = ' ')
		{
			if(!isWriteWhenEmpty)
			{
				if(!Has(tx, attribname))
				{
					return false;
				}
			}
			string[] vv = ToStringArray(tx, attribname, cDelimeter);
			// Arrays are compared element by element; when either side is null the new array is
			// assigned and true returned. ToStringArray never returns null, so a missing key gives
			// an empty array.
			if(v != null && vv != null && v.SequenceEqual(vv))
			{
				return false;
			}
			v = vv;
			return true;
		}
		
		/**
         * 转换一个int[]变量
         * @param v 目标数据源（ref）
         * @param jo 源数据节点
         * @param attribname 属性名
         * @param isWriteWhenEmpty 如果不存在数值，是否意味者数值变为Array.先判断字符串长度，然后以cDelimeter分割
         * @param cDelimeter 分割字符
         */
		public static bool ToArray(
			ref int[] v, 
			JToken tx, 
			string attribname, 
			bool isWriteWhenEmpty=true, 
			char cDelimeter = ' ')
		{
			if(!isWriteWhenEmpty)
			{
				if(!Has(tx, attribname))
				{
					return false;
				}
			}
			int[] vv = ToIntArray(tx, attribname, cDelimeter);

			// Non-array tokens are converted by GString.StringToInt32Array, so what an empty or
			// missing value becomes depends on that helper.
			if(v != null && vv != null && v.SequenceEqual(vv))
			{
				return false;
			}
			v = vv;
			return true;
		}

		/**
         * 转换一个long[]变量
         * @param v 目标数据源（ref）
         * @param jo 源数据节点
         * @param attribname 属性名
         * @param isWriteWhenEmpty 如果不存在数值，是否意味者数值变为Array.先判断字符串长度，然后以cDelimeter分割
         * @param cDelimeter 分割字符
         */
		public static bool ToArray(
			ref long[] v, 
			JToken tx, 
			string attribname, 
			bool isWriteWhenEmpty=true, 
			char cDelimeter = ' ')
		{
			if(!isWriteWhenEmpty)
			{
				if(!Has(tx, attribname))
				{
					return false;
				}
			}
			// Array tokens are read element by element with ToInt64, and text is split by
			// GString.StringToInt64Array.
			long[] vv = ToInt64Array(tx, attribname, cDelimeter);
			if(v != null && vv != null && v.SequenceEqual(vv))
			{
				return false;
			}
			v = vv;
			return true;
		}
		
		/**
         * 转换
         * @param jo 源数据节点
         * @param attribname 属性名
         * @param cDelimeter 分割字符
         */
		public static E To<E>(JToken tx, string attribname, char cDelimeter = ' ')
		{
			// A missing key gives default(E) without any conversion. So To<bool> returns false and
			// To<string> returns null, not the empty string that ToString would give.
			if(!Has(tx, attribname))
			{
				return default(E);
			}
			return To<E>(tx[attribname], cDelimeter);
		}
		
		/**
         * 转换
         * @param jo 源数据节点
         * @param cDelimeter 分割字符
         */
		public static E To<E>(JToken tx, char cDelimeter = ' ')
		{
			// Dispatches on the exact requested type; any type not listed, including nullable
			// types and other array types, returns default(E). For the array cases the value
			// already has type E, so the cast holds.
			Type t = typeof(E);
			if(t == typeof(int))
			{
				return (E)Convert.ChangeType(ToInt32(tx), typeof(E));
			}
			else if(t == typeof (long))
			{
				return (E)Convert.ChangeType(ToInt64(tx), typeof(E));
			}
			else if(t == typeof(bool))
			{
				return (E)Convert.ChangeType(ToBoolean(tx), typeof(E));
			}
			else if(t == typeof(string))
			{
				return (E)Convert.ChangeType(ToString(tx), typeof(E));
			}
			else if(t == typeof(float))
			{
				return (E)Convert.ChangeType(ToFloat(tx), typeof(E));
			}
			else if(t == typeof(double))
			{
				return (E)Convert.ChangeType(ToDouble(tx), typeof(E));
			}
			else if(t == typeof(string[]))
			{
				return (E)Convert.ChangeType(ToStringArray(tx, cDelimeter), typeof(E));
			}
			else if(t == typeof(int[]))
			{
				return (E)Convert.ChangeType(ToIntArray(tx, cDelimeter), typeof(E));
			}
			else if(t == typeof(long[]))
			{
				return (E)Convert.ChangeType(ToInt64Array(tx, cDelimeter), typeof(E));
			}
			else if(t.IsEnum)
			{
				// Enums are parsed from the token text, so a member name or a numeric string is
				// accepted. Enum.Parse is case-sensitive and throws on an unknown name or an empty
				// string.
				return (E)Enum.Parse(t, ToString(tx));
			}
			return default(E);
		}
		
		/**
         * 转换一个Enum[]类型的变量
         * @param jo 源数据节点
         * @param attribname 属性名
         * @param cDelimeter 分割字符
         */
		public static T[] ToEnumArray<T>(JToken tx, string attribname, char cDelimeter)
		{
			// Returns an empty array, not null, when the key is absent or T is not an enum.
			if(!Has(tx, attribname) || !typeof(T).IsEnum)
			{
				return new T[0];
			}
			return ToEnumArray<T>(tx[attribname], cDelimeter);
		}
	
		/**
         * 转换一个Enum[]类型的变量
         * @param jo 源数据节点
         * @param cDelimeter 分割字符
         */
		public static T[] ToEnumArray<T>(JToken tx, char cDelimeter)
		{
			if(tx == null || !typeof(T).IsEnum)
			{
				return new T[0];
			}
			// Each element is read as an int and mapped to the enum value with that underlying
			// number; Enum.Parse accepts numbers the enum does not name. Example: [1, 3] gives the
			// values numbered 1 and 3.
			int[] ar = ToIntArray(tx, cDelimeter);
			int c = ar != null ? ar.Length : 0;
			T[] arr = new T[c];
			for(int i=0; i<c; i++)
			{
				arr[i] = (T)Enum.Parse(typeof(T), ar[i].ToString());
			}
			return arr;
		}

		/**
         * 转换一个long类型
         * @param jo 源数据节点
         * @param attribname 属性名
         */
		public static long ToInt64(JToken tx, string attribname)
		{
            // Keyed readers share this shape. Has guards the lookup, so an absent key, a null or
            // array parent, or a null tx gives 0 instead of throwing.
            return Has(tx, attribname)
                ? ToInt64(tx[attribname])
                : (long)0;
		}
	
		/**
         * 转换一个long类型
         * @param jo 源数据节点
         */
		public static long ToInt64(JToken tx)
		{
            long v = 0;
            if(tx != null)
            {
                // Integer tokens are cast directly. A value the cast cannot represent makes it
                // throw, and that is rethrown as a plain Exception with a fixed message.
                if(tx.Type == JTokenType.Integer)
                {
                    try
                    {
                        v = (long)tx;
                    }
                    catch
                    {
                        throw new Exception("GJSConvert.ToInt64 error.");
                    }
                }
                else
                {
                    // Any other token is parsed from its text, and TryParse leaves 0 on failure.
                    // Example: "12" gives 12, while a float token 1.5 or the text "abc" gives 0.
                    try
                    {
                        Int64.TryParse(tx.ToString(), out v);
                    }
                    catch
                    {
                        throw new Exception("GJSConvert.ToInt64 error.");
                    }
                }
			}
			return v;
		}
		
		/**
         * 转换一个Int32类型
         * @param jo 源数据节点
         * @param attribname 属性名
         */
		public static Int32 ToInt32(JToken tx, string attribname)
		{
            return Has(tx, attribname)
                ? ToInt32(tx[attribname])
                : (Int32)0;
		}

		/**
         * 转换一个Int32类型
         * @param jo 源数据节点
         */
		public static Int32 ToInt32(JToken tx)
		{
            Int32 v = 0;
            if(tx != null)
            {
                // Integer tokens outside the int range, such as 3000000000, make the cast throw
                // and surface as a plain Exception. Other tokens fall back to TryParse and read as
                // 0 when unparsable.
                if(tx.Type == JTokenType.Integer)
                {
                    try
                    {
                        v = (Int32)tx;
                    }
                    catch
                    {
                        throw new Exception("GJSConvert.ToInt32 error.");
                    }
                }
                else
                {
                    try
                    {
                        Int32.TryParse(tx.ToString(), out v);
                    }
                    catch
                    {
                        throw new Exception("GJSConvert.ToInt32 error.");
                    }
                }
			}
			return v;
		}

		/**
         * 转换一个string类型
         * @param jo 源数据节点
         * @param attribname 属性名
         */
		public static string ToString(JToken tx, string attribname)
		{
            return Has(tx, attribname)
                ? ToString(tx[attribname])
                : string.Empty;
		}

		/**
         * 转换一个string类型
         * @param jo 源数据节点
         */
		public static string ToString(JToken tx)
		{
			// Every token becomes its text: strings give their raw value, objects and arrays their
			// JSON text. A null tx gives string.Empty.
			string v = string.Empty;
            if(tx != null)
            {
                if(tx != null)
                {
                    if(tx.Type == JTokenType.String)
                    {
                        v = tx.ToString();
                    }
                    else
                    {
                        v = tx.ToString();
                    }
                }
            }
			return v;
		}
		
		/**
         * 转换一个bool类型
         * @param jo 源数据节点
         * @param attribname 属性名
         * @param vdefault 默认值
         */
		public static bool ToBoolean(JToken tx, string attribname, bool vdefault = false)
		{
            // vdefault applies only when the key is absent; a present key is always converted,
            // because the inner fallback is used only for a null token.
            return Has(tx, attribname)
                ? ToBoolean(tx[attribname], false)
                : vdefault;
		}
		
		/**
         * 转换一个bool类型
         * @param jo 源数据节点
         * @param vdefault 默认值
         */
		public static bool ToBoolean(JToken tx, bool vdefault = false)
		{
			bool v = vdefault;
			if(tx != null)
			{
				// Booleans are returned as they are. Integers are true only when greater than
				// zero, so -1 reads as false. Everything else goes to GString.StringToBool on the
				// token text.
				if(tx.Type == JTokenType.Boolean)
				{
					return (bool)tx;
				}
				else if(tx.Type == JTokenType.Integer)
				{
					v = (int)tx > 0;
				}
				else
				{
					v = Zenbenia.Util.GString.StringToBool(tx.ToString());
				}
			}
			return v;
		}
		
		/**
         * 转换一个float类型
         * @param jo 源数据节点
         * @param attribname 属性名
         */
		public static float ToFloat(JToken tx, string attribname)
		{
            return Has(tx, attribname)
                ? ToFloat(tx[attribname])
                : (float)0;
		}

		/**
         * 转换一个float类型
         * @param jo 源数据节点
         */
		public static float ToFloat( JToken tx )
		{
			float fv = 0;
            if(tx != null && tx.Type != JTokenType.Null)
            {
                string v = tx is JValue ? ((JValue)tx).ToString(CultureInfo.InvariantCulture) : tx.ToString();
                if(v.Length > 0)
                {
                    fv = float.Parse(v, CultureInfo.InvariantCulture);
                }
                else
                {
                    fv = 0;
                }
			}
			return fv;
		}
		
		/**
         * 转换一个double类型
         * @param jo 源数据节点
         * @param attribname 属性名
         */
		public static double ToDouble(JToken tx, string attribname)
		{
            return Has(tx, attribname)
                ? ToDouble(tx[attribname])
                : (double)0;
		}
		
		/**
         * 转换一个double类型
         * @param jo 源数据节点
         */
		public static double ToDouble(JToken tx)
		{
			double fv = 0;
            if(tx != null && tx.Type != JTokenType.Null)
            {
                string v = tx is JValue ? ((JValue)tx).ToString(CultureInfo.InvariantCulture) : tx.ToString();
                if(v.Length > 0)
                {
                    // TryParse leaves 0 on failure. AllowThousands lets "1,234.5" parse as 1234.5.
                    double.TryParse(v, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out fv);
                }
			}
			return fv;
		}
		
		/**
         * 转换一个Enum类型
         * @param jo 源数据节点
         * @param attribname 属性名
         */
		public static T ToEnum<T>(JToken tx, string attribname)
		{
            return Has(tx, attribname) 
                ? ToEnum<T>(tx[attribname])
                :default(T);
		}
		
		/**
         * 转换
         * @param jo 源数据节点
         */
		public static T ToEnum<T>(JToken tx)
		{
            if(tx == null || !typeof(T).IsEnum)
            {
				return default(T);
			}
            // Empty text gives default(T). Otherwise Enum.Parse takes a case-sensitive member name
            // or a number and throws on a name it does not know.
            string v = tx.ToString();
            if(string.IsNullOrEmpty(v))
            {
                return default(T);
            }
			return (T)Enum.Parse(typeof(T), tx.ToString());
		}
		
		/**
         * 转换一个string[]类型
         * @param jo 源数据节点
         * @param attribname 属性名
         * @param cDelimeter 分割字符
         */
		public static string[] ToStringArray(JToken tx, string attribname, char cDelimeter = ' ')
		{
            return Has(tx, attribname)
                ? ToStringArray(tx[attribname], cDelimeter)
                : new string[0];
		}	
		
		/**
         * 转换
         * @param jo 源数据节点
         * @param cDelimeter 分割字符
         */
		public static string[] ToStringArray(JToken tx, char cDelimeter = ' ')
		{
			string[] varr = null;
            if(tx != null && tx.Type != JTokenType.Null)
            {
                // Array elements are turned into text one by one, so a nested object or array
                // becomes its JSON text.
                if(tx.Type == JTokenType.Array)
                {
                    JArray ja = (JArray)tx;
                    int c = ja.Count;
                    varr = new string[c];
                    for(int i=0; i<ja.Count; i++)
                    {
                        varr[i] = ja[i].ToString();
                    }
                }
                else
                {
                    string val = ToString(tx);
                    if(val.Length > 0)
                    {
                        // Split keeps empty entries: with the default space delimiter, "a  b"
                        // gives ["a", "", "b"]. Empty text leaves varr null, which becomes an
                        // empty array below, so the result is never null.
                        varr = val.Split(cDelimeter);
                    }
                }
			}
            if(varr == null)
            {
                varr = new string[0];
            }

			return varr;
		}

		/**
         * 转换一个bool[]类型
         * @param jo 源数据节点
         * @param attribname 属性名
         * @param cDelimeter 分割字符
         */
		public static bool[] ToBooleanArray(JToken tx, string attribname, char cDelimeter = ' ')
		{
            return Has(tx, attribname)
                ? ToBooleanArray(tx[attribname], cDelimeter)
                : new bool[0];
		}

		/**
         * 转换
         * @param jo 源数据节点
         * @param cDelimeter 分割字符
         */
		public static bool[] ToBooleanArray(JToken tx, char cDelimeter = ' ')
		{
            bool[] varr = null;
            if(tx != null && tx.Type != JTokenType.Null)
            {
                if(tx.Type == JTokenType.Array)
                {
                    JArray ja = (JArray)tx;
                    int c = ja.Count;
                    varr = new bool[c];
                    for(int i=0; i<c; i++)
                    {
                        // Elements go through ToBoolean: booleans stay as they are, integers above
                        // zero are true, and other values go through GString.StringToBool.
                        varr[i] = ToBoolean(ja[i]);
                    }
                }
                else
                {
                    string val = ToString(tx);
                    if( val.Length > 0 )
                    {
                        string[] vs = val.Split(cDelimeter);
                        int c = vs.Length;
                        varr = new bool[c];
                        for(int i=0; i<c; i++)
                        {
                            varr[i] = Zenbenia.Util.GString.StringToBool(vs[i]);
                        }
                    }
                }
            }
            if(varr == null)
            {
                varr = new bool[0];
            }

            return varr;
        }

		/**
         * 转换一个int[]类型
         * @param jo 源数据节点
         * @param attribname 属性名
         * @param cDelimeter 分割字符
         */
		public static int[] ToIntArray(JToken tx, string attribname, char cDelimeter = ' ')
		{
            return Has(tx, attribname)
                ? ToIntArray(tx[attribname], cDelimeter)
                : new int[0];
		}

		/**
         * 转换
         * @param jo 源数据节点
         * @param cDelimeter 分割字符
         */
		public static int[] ToIntArray(JToken tx, char cDelimeter = ' ')
		{
			// Array elements go through ToInt32. An element that throws, such as an out-of-range
			// integer, stays 0 at its index instead of failing the whole array. Example: [1,
			// 3000000000, 2] gives [1, 0, 2].
			if(tx != null && tx.Type == JTokenType.Array)
			{
                //处理 array
                int[] varr = null;
                JArray ja = (JArray)tx;
                int c = ja.Count;
                varr = new int[c];
                for(int i=0; i<ja.Count; i++)
                {
                    try
                    {
						varr[i] = ToInt32(ja[i]);
                    }
                    catch
                    {
                    }
                }
                return varr;
            }

            //处理 字符串
            string val = ToString(tx);
            // Any non-array token, including a null tx which reads as string.Empty, is handed as
            // text to GString.StringToInt32Array to be split on cDelimeter.
            return Zenbenia.Util.GString.StringToInt32Array(val, cDelimeter);
        }

		/**
         * 转换一个long[]类型
         * @param jo 源数据节点
         * @param attribname 属性名
         * @param cDelimeter 分割字符
         */
		public static long[] ToInt64Array(JToken tx, string attribname, char cDelimeter = ' ')
		{
            return Has(tx, attribname)
                ? ToInt64Array(tx[attribname], cDelimeter)
                : new long[0];
		}
		
		/**
         * 转换
         * @param jo 源数据节点
         * @param cDelimeter 分割字符
         */
		public static long[] ToInt64Array(JToken tx, char cDelimeter = ' ')
		{
            // Same handling as ToIntArray with long values: failing elements stay 0 and text is
            // split by GString.StringToInt64Array.
            if(tx != null && tx.Type == JTokenType.Array)
            {
                //处理 array
                long[] varr = null;
                JArray ja = (JArray)tx;
                int c = ja.Count;
                varr = new long[c];
                for(int i=0; i<ja.Count; i++)
                {
                    try
                    {
                        varr[i] = ToInt64(ja[i]);
                    }
                    catch
                    {
                    }
                }
                return varr;
            }

            //处理 字符串
            string val = ToString(tx);
            return Zenbenia.Util.GString.StringToInt64Array(val, cDelimeter);
		}
		
		/**
         * 判断某属性是否存在
         * @param jo 源数据节点
         * @param v 属性名
         */
		public static bool Has(JToken jo, string v)
		{
			// Null tokens and arrays are rejected up front, since an array indexer takes integer
			// positions, not property names. A property explicitly set to JSON null still counts
			// as present, because its value is a null-typed token, not a C# null.
			if(jo == null)
			{
				return false;
			}

            if(jo.Type == JTokenType.Null)
            {
                return false;
            }

            if(jo.Type == JTokenType.Array)
           {
                return false;
            }
            return (jo[v] != null);
		}

        /**
         * 判断某属性是否存在，并且值不为空
         * @param jo 源数据节点
         * @param v 属性名
         */
        public static bool NotNull(JToken jo, string v)
        {
            // For {"a": null}, Has is true, NotNull is false and HasAndNull is true; for {} all
            // three are false.
            return (Has(jo, v) && jo[v].Type != JTokenType.Null);
        }

        /**
         * 判断某属性存在，并且值为null
         * @param jo 源数据节点
         */
        public static bool HasAndNull(JToken jo, string v)
        {
            return (Has(jo, v) && jo[v].Type == JTokenType.Null);
        }
		
		/**
         * 直接取出某节点
         * @param jo 源数据节点
         * @param v 属性名
         */
		public static JObject GetObject(JToken jo, string v)
		{
            // Returns null when jo is null, when the key is missing, or when the value is not an
            // object, because the failed cast is caught.
            if(jo == null || jo[v] == null)
            {
                return null;
            }
            JObject lo = null;
            try
            {
                lo = (JObject)jo[v];
            }
            catch
            {
            }
            return lo;
		}
		
		/**
         * 直接取出某节点
         * @param jo 源数据节点
         */
		public static JObject GetObject(JToken jo)
		{
            if(jo == null)
            {
                return null;
            }
            // Checking the type first means the cast below only runs on object tokens.
            if(jo.Type != JTokenType.Object)
            {
                return null;
            }

            JObject lo = null;
            try
            {
                lo = (JObject)jo;
            }
            catch
            {
            }
            return lo;
		}

		public static Dic<string, JToken> GetDic(JToken jo, string v)
		{
			// A missing or non-object value makes GetObject return null, which GetDic passes
			// through as a null result.
			return GetDic(GetObject(jo, v));
		}

		/// <summary>
		/// Copies each property of jo into a new Dic keyed by property name. A null jo gives null
		/// rather than an empty Dic.
		/// </summary>
		public static Dic<string, JToken> GetDic(JObject jo) 
		{
			Dic<string, JToken> dic = null;
			if(jo != null)
			{
				dic = new Dic<string, JToken>();
				foreach(KeyValuePair<string, JToken> ob in jo)
				{
					string k = ob.Key;
					JToken po = ob.Value;
					if (dic.ContainsKey (k))
	                {
						dic[k] = po;
	                }
					else
					{
						dic.Add(k, po);
	                }
				}
			}
			return dic;
		}
		
		/**
         * 直接取出某节点
         * @param jo 源数据节点
         * @param v 属性名
         */
		public static JToken GetToken(JToken jo, string v)
		{
            // Returns the property value, or null when jo is null or the key is absent. A property
            // holding JSON null comes back as a null-typed token.
            if(jo == null || jo[v] == null)
            {
                return null;
            }
            JToken lo = null;
            try
            {
                lo = jo[v];
            }
            catch
            {
            }
            return lo;
		}

		/**
         * 直接取出某节点
         * @param jo 源数据节点
         * @param v 属性名
         */
		public static JArray GetArray(JToken jo, string v)
		{
            // Returns null unless the value exists and is a JSON array.
            if(jo == null || jo[v] == null || jo[v].Type != JTokenType.Array)
            {
                return null;
            }
            JArray lo = null;
            try
            {
                lo = (JArray)jo[v];
            }
            catch
            {
            }
            return lo;
		}

		/**
         * 递归查找某节点
         * @param jo 源数据节点
         * @param v 属性名
         */
		public static List<JToken> FindTokensInTree(this JToken tk, string name)
		{
			// Collects the value of every property named name at any depth, in depth-first order.
			// Matching does not stop the descent, so a match nested inside another match is also
			// returned, after its parent.
			List<JToken> matches = new List<JToken>();
			FindTokensInTree(tk, name, matches);
			return matches;
		}

		private static void FindTokensInTree(JToken tk, string name, List<JToken> matches)
		{
			// Only objects and arrays are walked; any other token ends that branch. tk must not be
			// null.
			if (tk.Type == JTokenType.Object)
			{
				foreach (JProperty child in tk.Children<JProperty>())
				{
					if (child.Name == name)
					{
						matches.Add(child.Value);
					}
					FindTokensInTree(child.Value, name, matches);
				}
			}
			else if (tk.Type == JTokenType.Array)
			{
				foreach (JToken child in tk.Children())
				{
					FindTokensInTree(child, name, matches);
				}
			}
		}

		/**
         * 递归查找某节点
         * @param jo 源数据节点
         * @param v 属性名
         */
		public static JArray FirstArrayInTree(this JToken tk, string name)
		{
			// Only the first match is examined, so if that value is not an array the result is
			// null even when a later match would be one. FirstObjectInTree works the same way for
			// objects.
			JToken token = FirstTokenInTree(tk, name);
			return token != null && token.Type == JTokenType.Array
					? (JArray)token
					: null;
		}
		
		/**
         * 递归查找某节点
         * @param jo 源数据节点
         * @param v 属性名
         */
		public static JObject FirstObjectInTree(this JToken tk, string name)
		{
			JToken token = FirstTokenInTree(tk, name);
			return token != null && token.Type == JTokenType.Object
					? (JObject)token
					: null;
		}
		
		/**
         * 递归查找某节点
         * @param jo 源数据节点
         * @param v 属性名
         */
		public static JToken FirstTokenInTree(this JToken tk, string name)
		{
			JToken matches = null;
			if(tk == null)
			{
				return matches;
			}
			// The search is depth-first: each property's name is checked, then its subtree is
			// searched before the next sibling. Example: for {"a":{"x":1},"x":2} and name "x", the
			// result is 1, not the shallower 2.
			if (tk.Type == JTokenType.Object)
			{
				foreach (JProperty child in tk.Children<JProperty>())
				{
					if (child.Name == name)
					{
						return child.Value;
					}
					matches = FirstTokenInTree(child.Value, name);
					if(matches != null)
					{
						return matches;
					}
				}
			}
			else if (tk.Type == JTokenType.Array)
			{
				foreach (JToken child in tk.Children())
				{
					matches = FirstTokenInTree(child, name);
					if(matches != null)
					{
						return matches;
					}
				}
			}
			return matches;
		}
			
		/**
         * 遍历取出所有属性值Token
         * @param jo 源数据节点
		 * @return 返回包含这些Token的List
         */
		public static List<JToken> GetAllTokens(JToken tk)
		{
			List<JToken> matches = new List<JToken>();
			GetAllTokens(tk, matches);
			return matches;
		}

		private static void GetAllTokens(JToken tk, List<JToken> matches)
		{
			// Adds every property value at any depth in pre-order; array elements are descended
			// into but not added themselves. Example: {"a":[1,{"b":2}]} yields the array and then
			// 2.
			if (tk.Type == JTokenType.Object)
			{
				foreach (JProperty child in tk.Children<JProperty>())
				{
					matches.Add(child.Value);
					GetAllTokens(child.Value, matches);
				}
			}
			else if (tk.Type == JTokenType.Array)
			{
				foreach (JToken child in tk.Children())
				{
					GetAllTokens(child, matches);
				}
			}
		}
	}
}
