/*
 * Cannon recipe rows from the create_canon node. The constructor marks them create_canon and
 * assigns the DOCKYARD work group, which ship recipes share. The static members load the table,
 * look rows up by TID and list the rows whose IsUse is set.
 */
using Zenbenia.Json;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Zenbenia;

namespace CA
{
	public class CACFG_Create_Canon : CACFG_Create
	{
		public CACFG_Create_Canon(JToken tx):base(tx)
		{
			this.config_type = CACFG.Type.create_canon;
			_build_tgroup_work = BUILD_TGROUP.DOCKYARD;
		}
		//--------------------------
		
		public static CACFG_Table_Create_Canon table;
		public const string TID_HEAD = "DC";

		//--------------------------

		public static void InitClass(JToken root)
		{
			table = new CACFG_Table_Create_Canon();
			table.Init(root);
		}

		public static CACFG_Create_Canon Get(string tID)
		{
			// Null until InitClass has built the table.
			return(table != null? table.GetRow(tID): null);
		}

		public static List<CACFG_Create_Canon> GetList()
		{
			List<CACFG_Create_Canon> ans = table.GetList();

			ans.RemoveAll(c=>!c.IsUse);
			return ans;
		}
		
		public class CACFG_Table_Create_Canon : GJSTable<CACFG_Create_Canon, string>
		{
			public override string DEFINE_NODE_NAME(){return "create_canon";}
			public override CACFG_Create_Canon CreateRow(JToken tx){return new CACFG_Create_Canon(tx);}
		}
	}
}
