/*
 * Gladia upgrade recipe rows, loaded from the create_gladia node into a static table by InitClass.
 * Rows can be looked up by TID or listed with IsUse-false rows removed. Each row adds before and
 * after levels to the shared recipe columns.
 */
using Zenbenia.Json;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace CA
{
	public class CACFG_Create_Gladia : CACFG_Create
	{
		public const string TID_HEAD = "GC";
		public static CACFG_Table_Create_Gladia table;
		public int	BeforeLv;
		public int ResultLv;

		public CACFG_Create_Gladia(JToken tx):base(tx)
		{
			this.config_type = CACFG.Type.create_gladia;
			_build_tgroup_work = BUILD_TGROUP.NONE;
			GJSConvert.To(ref this.BeforeLv, tx, "BeforeLv", true);
			GJSConvert.To(ref this.ResultLv, tx, "ResultLv", true);
		}

		//--------------------------

		public static void InitClass(JToken root)
		{
			table = new CACFG_Table_Create_Gladia();
			table.Init(root);
		}

		public static CACFG_Create_Gladia Get(string tID)
		{
			// Null until InitClass has built the table.
			return(table != null? table.GetRow(tID): null);
		}

		public static List<CACFG_Create_Gladia> GetList()
		{
			List<CACFG_Create_Gladia> ans = table.GetList();

			ans.RemoveAll(c=>!c.IsUse);

			return ans;
		}

		public override string ImgName
		{
			get
			{
				return base.ImgName;
			}
		}

		public override string ImgPathThumb
		{
			get
			{
				return base.ImgPathThumb;
			}
		}

		public static bool Has(string s_tid_before)
		{
			// Goes through GetList, so only rows with IsUse set are searched.
			List<CACFG_Create_Gladia> ls = GetList();

			// True when any such row names s_tid_before as its source TID.
			return ls.FindIndex(cc=>cc.BeforeTid == s_tid_before) >= 0;
		}

		public class CACFG_Table_Create_Gladia : GJSTable<CACFG_Create_Gladia, string>
		{
			public override string DEFINE_NODE_NAME(){return "create_gladia";}
			
			public override CACFG_Create_Gladia CreateRow(JToken tx){return new CACFG_Create_Gladia(tx);}
		}
	}
}
