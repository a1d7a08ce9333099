using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

namespace Zenbenia.Xml
{
	/**
     * 从 XmlNode 的属性读取数值 (GJSConvert 的 XML 版)
     * 属性不存在时: 数值为 0 (或默认值), string 为空的 string
     */
	public static class GXMLConvert
	{
		/**
         * 判断某属性是否存在
         * @param tx 源数据节点
         * @param attribname 属性名
         */
		public static bool HasAttrib(XmlNode tx, string attribname)
		{
			// A present but empty attribute counts as present. This is the only way to tell it
			// apart from a missing one.
			return GetAttrib(tx, attribname) != null;
		}

		/**
         * 节点的文本. ex. <custom>テキスト</custom> => "テキスト"
         * @param tx 源数据节点
         */
		public static string GetNodeValue(XmlNode tx)
		{
			// InnerText joins the text of all descendants.
			return tx != null ? tx.InnerText : string.Empty;
		}

		/**
         * 名称为 name 的子节点列表
         * @param tx 源数据节点
         * @param name 子节点名
         */
		public static List<XmlNode> SelectNodes(XmlNode tx, string name)
		{
			List<XmlNode> list = new List<XmlNode>();
			if(tx == null)
			{
				return list;
			}
			// name is an XPath expression, so "a/b" also works. The returned list is a copy, not a
			// live XmlNodeList.
			XmlNodeList nodes = tx.SelectNodes(name);
			if(nodes != null)
			{
				foreach(XmlNode node in nodes)
				{
					list.Add(node);
				}
			}
			return list;
		}

		/**
         * 名称为 name 的第一个子节点, 没有时 null
         * @param tx 源数据节点
         * @param name 子节点名
         */
		public static XmlNode SelectSingleNode(XmlNode tx, string name)
		{
			return tx != null ? tx.SelectSingleNode(name) : null;
		}

		/**
         * 转换一个string变量
         * @param v 目标数据源（ref）
         * @param tx 源数据节点
         * @param attribname 属性名
         * @param isWriteWhenEmpty 如果不存在数值，是否意味者数值变为空的string
         * @return 数值有变化时 true
         */
		public static bool To(ref string v, XmlNode tx, string attribname, bool isWriteWhenEmpty = true)
		{
			// With isWriteWhenEmpty false, a missing attribute leaves v as it is. With true, v
			// becomes empty, 0 or false.
			if(!isWriteWhenEmpty && !HasAttrib(tx, attribname))
			{
				return false;
			}
			string vv = ToString(tx, attribname);
			if(v == vv)
			{
				return false;
			}
			v = vv;
			return true;
		}

		/**
         * 转换一个int变量
         * @param isWriteWhenEmpty 如果不存在数值，是否意味者数值变为0
         */
		public static bool To(ref int v, XmlNode tx, string attribname, bool isWriteWhenEmpty = true)
		{
			if(!isWriteWhenEmpty && !HasAttrib(tx, attribname))
			{
				return false;
			}
			int vv = ToInt32(tx, attribname);
			if(v == vv)
			{
				return false;
			}
			v = vv;
			return true;
		}

		/**
         * 转换一个float变量
         * @param isWriteWhenEmpty 如果不存在数值，是否意味者数值变为0
         */
		public static bool To(ref float v, XmlNode tx, string attribname, bool isWriteWhenEmpty = true)
		{
			if(!isWriteWhenEmpty && !HasAttrib(tx, attribname))
			{
				return false;
			}
			float vv = ToFloat(tx, attribname, 0f);
			// The compare is exact. A "NaN" attribute never equals v, so it reports a change on
			// every call.
			if(v == vv)
			{
				return false;
			}
			v = vv;
			return true;
		}

		/**
         * 转换一个bool变量
         * @param isWriteWhenEmpty 如果不存在数值，是否意味者数值变为false
         */
		public static bool To(ref bool v, XmlNode tx, string attribname, bool isWriteWhenEmpty = true)
		{
			if(!isWriteWhenEmpty && !HasAttrib(tx, attribname))
			{
				return false;
			}
			bool vv = ToBoolean(tx, attribname);
			if(v == vv)
			{
				return false;
			}
			v = vv;
			return true;
		}

		/**
         * 转换一个string类型. 属性不存在时为空的string
         */
		public static string ToString(XmlNode tx, string attribname)
		{
			XmlAttribute attr = GetAttrib(tx, attribname);
			return attr != null ? attr.Value : string.Empty;
		}

		/**
         * 转换一个Int32类型. 属性不存在或不是数字时为0
         */
		public static int ToInt32(XmlNode tx, string attribname)
		{
			int v = 0;
			XmlAttribute attr = GetAttrib(tx, attribname);
			if(attr != null)
			{
				string s = attr.Value.Trim();
				if(!int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out v))
				{
					double d;
					// Text that is not an integer is read as a double and truncated toward zero:
					// "2.9" gives 2, "-2.9" gives -2, and "1e3" gives 1000.
					v = double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? (int)d : 0;
				}
			}
			return v;
		}

		/**
         * 转换一个float类型
         * @param vdefault 属性不存在或不是数字时的值
         */
		public static float ToFloat(XmlNode tx, string attribname, float vdefault)
		{
			XmlAttribute attr = GetAttrib(tx, attribname);
			float v;
			// Invariant culture is used, so "1,5" fails and gives vdefault.
			if(attr != null && float.TryParse(attr.Value.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out v))
			{
				return v;
			}
			return vdefault;
		}

		/**
         * 转换一个bool类型. "true" 或大于0的数字 => true
         * @param vdefault 属性不存在时的值
         */
		public static bool ToBoolean(XmlNode tx, string attribname, bool vdefault = false)
		{
			XmlAttribute attr = GetAttrib(tx, attribname);
			// A present but empty or non-numeric attribute gives false, not vdefault.
			return attr != null
				? Zenbenia.Util.GString.StringToBool(attr.Value)
				: vdefault;
		}

		private static XmlAttribute GetAttrib(XmlNode tx, string attribname)
		{
			// A null node, or a node with no attribute collection such as a text node, gives null.
			if(tx == null || tx.Attributes == null)
			{
				return null;
			}
			// The lookup is by exact, case-sensitive name. A missing name gives null.
			return tx.Attributes[attribname];
		}
	}
}
