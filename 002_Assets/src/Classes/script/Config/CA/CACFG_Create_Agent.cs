/*
 * Agent upgrade recipe rows, loaded from the create_agent node into a static table by InitClass.
 * Get and GetList read that table; GetList drops rows whose IsUse is false. Besides the shared
 * recipe columns, each row holds view and before/after levels, and the constructor fills defaults
 * for ViewLvMax and the description.
 */
using Zenbenia.Json;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace CA
{
	public class CACFG_Create_Agent : CACFG_Create
	{
		public const string TID_HEAD = "AC";
		public static CACFG_Table_Create_Agent table;
		public int ViewLv;
		public int ViewLvMax;
		public int BeforeLv;
		public int ResultLv;

		public CACFG_Create_Agent(JToken tx):base(tx)
		{
			this.config_type = CACFG.Type.create_agent;
			_build_tgroup_work = BUILD_TGROUP.NONE;
			GJSConvert.To(ref this.ViewLv, tx, "ViewLv", true);
			GJSConvert.To(ref this.ViewLvMax, tx, "ViewLvMax", true);
			GJSConvert.To(ref this.BeforeLv, tx, "BeforeLv", true);
			GJSConvert.To(ref this.ResultLv, tx, "ResultLv", true);
			// A missing or non-positive ViewLvMax falls back to BeforeLv; e.g. BeforeLv 10 gives
			// ViewLvMax 10.
			if(ViewLvMax <= 0) ViewLvMax = BeforeLv;
			// Runs after the base constructor, so a text built from the source's name and ResultLv
			// is used only when the row gave no description.
			if(string.IsNullOrEmpty(this._Desc))
				_Desc = CAText.Get("DESC_CREATE_AGENT_DEFAULT", CACFG.GetName(this.BeforeTid), this.ResultLv);
		}

		//--------------------------

		public static void InitClass(JToken root)
		{
			table = new CACFG_Table_Create_Agent();
			table.Init(root);
		}

		public static CACFG_Create_Agent Get(string tID)
		{
			// Null until InitClass has built the table.
			return(table != null? table.GetRow(tID): null);
		}

		public static List<CACFG_Create_Agent> GetList()
		{
			List<CACFG_Create_Agent> ans = table.GetList();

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

		public class CACFG_Table_Create_Agent : GJSTable<CACFG_Create_Agent, string>
		{
			public override string DEFINE_NODE_NAME(){return "create_agent";}
			
			public override CACFG_Create_Agent CreateRow(JToken tx){return new CACFG_Create_Agent(tx);}
		}
	}
}
