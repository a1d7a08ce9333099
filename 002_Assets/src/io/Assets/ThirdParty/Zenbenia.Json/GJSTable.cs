/*
 * Loads rows from one or more named JSON arrays into an abstract table and indexes them both by
 * key and by load order. A subclass names the source nodes and builds each row with CreateRow, and
 * Init walks those arrays. GetRow and GetRowAt read the dictionary and the list, and return
 * defaults until Init has run. ClearRows resets both collections and the init flag.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Zenbenia.Json
{
	/**
     * 表格 使用这个类的时候有几点
     * DEFINE_NODE_NAME()必须是一个在json中存在的node.
     * json必须是数组的表示
     * list条目中的每一项都必须是一个实现了IGJSTableKey<TYPE_KEY>接口的对象
     * 
     */
	public abstract class GJSTable<TYPE_OBJECT, TYPE_KEY> where TYPE_OBJECT : IGJSTableKey<TYPE_KEY>
	{
		// 列表
		private List<TYPE_OBJECT> _list = new List<TYPE_OBJECT> ();
		// 字典
		protected Dic<TYPE_KEY, TYPE_OBJECT> _dic = new Dic<TYPE_KEY, TYPE_OBJECT> ();
		// 释放检查. 不被公开可编辑是为了不容易被修改
		protected bool _has_inited;
		
		/**
         * 需要实现的
         */
		// 定义node名
		public abstract string DEFINE_NODE_NAME ();
		// 从json语法中创建一个新的实例
		public abstract TYPE_OBJECT CreateRow (JToken tx);

		/**
		 * 因为添加了合表的功能 增加一个对应的方法
		 */
		public virtual string[] DEFINE_NODE_NAMES()
		{
			return null;
		}
		
		/**
         * 不需要实现的
         */
		// 构造函数
		protected GJSTable ()
		{
			
		}
		
		public bool has_inited {
			get {
				return _has_inited;
			}
		}
		
		public void Dispose ()
		{
			ClearRows ();
		}
		
		/**
         * 清空表的行
         */
		public void ClearRows ()
		{
			_dic = new Dic<TYPE_KEY, TYPE_OBJECT> ();
			_list.Clear ();
			_has_inited = false;
		}
		
		/**
         * 根据一个json对象init自身
         * GJS.root 作为一个Token的参数
         */
		public void Init (JToken root)
		{
			// Names from DEFINE_NODE_NAMES come first, then DEFINE_NODE_NAME if it is not already
			// among them; a null from either is skipped. Init does not clear earlier rows, so
			// reloading needs ClearRows first.
			List<string> list = new List<string>();

			// 合表中新加的名称
			string[] ss = DEFINE_NODE_NAMES();
			if(ss != null)
			{
				list.AddRange(ss);
			}

			string s_node_name = DEFINE_NODE_NAME();
			if(s_node_name != null && list.IndexOf(s_node_name) < 0)
			{
				list.Add(s_node_name);
			}

			int c0 = list.Count;

			for(int i=0; i<c0; i++)
			{
				string n = list[i];
				JArray arr = root[n] as JArray;
				
				// Each collected name must refer to a JSON array in root for arr to be usable
				// here.
				int c1 = arr.Count;
				
				for (int i1=0; i1<c1; i1++)
				{
					JToken x = arr[i1];
					
					TYPE_OBJECT row = CreateRow (x);
					
					// Null rows, and rows whose tableKey is null, are skipped. Every other row
					// enters both the dictionary and the list, so the list keeps the source order.
					if(row == null)
					{
						continue;
					}

					if(row is IGJSTableKey<TYPE_KEY>)
					{
						TYPE_KEY key = row.tableKey;
						if(key == null)
						{
							continue;
						}

						_dic.Add(key, row);
						_list.Add(row);
					}
				}
			}
			_has_inited = true;
		}
		
		/**
         * 根据Key获取其在表中的某一条目
         * @param cd 所需的Key
         * @return 返回一个包含该条目的具体对象
         */
		public TYPE_OBJECT GetRow (TYPE_KEY cd)
		{
			if (!_has_inited)
			{
				return default(TYPE_OBJECT);
			}
			if ((cd == null) || (!_dic.ContainsKey (cd)))
			{
				return default(TYPE_OBJECT);
			}
			return _dic [cd];
		}
		
		/**
         * 根据顺序号获取其在表中的某一条目
         * @param idx 顺序号
         * @return 返回一个包含该条目的具体对象
         */
		public TYPE_OBJECT GetRowAt (int idx)
		{
			if ( !_has_inited )
			{
				return default(TYPE_OBJECT);
			}
			if ( idx < 0 || idx >= _list.Count )
			{
				return default(TYPE_OBJECT);
			}
			return _list [idx];
		}
		
		/**
         * 获取map的List
         * @return 返回map的List
         */
		public List<TYPE_OBJECT> GetList (){
			// Returns a new list, so callers can change it without touching the table's own rows.
			return _list.ToList();
		}
		
		public int Count {
			get {
				return _list != null ? _list.Count : 0;
			}
		}
	}
}
