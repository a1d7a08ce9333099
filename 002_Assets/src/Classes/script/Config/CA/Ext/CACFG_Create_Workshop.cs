/*
 * Workshop recipe rows from the create_workshop node. The constructor marks them create_workshop
 * and assigns the WORKSHOP work group. The static members load the table, look rows up by TID and
 * list the rows whose IsUse is set.
 */
using Zenbenia.Json;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Zenbenia;

namespace CA
{
	public class CACFG_Create_Workshop : CACFG_Create
	{
		public CACFG_Create_Workshop(JToken tx):base(tx)
		{
			this.config_type = CACFG.Type.create_workshop;
			_build_tgroup_work = BUILD_TGROUP.WORKSHOP;
		}
		
		//--------------------------
		
		public static CACFG_Table_Create_Workshop table;
		public const string TID_HEAD = "WS";

		//--------------------------

		public static void InitClass(JToken root)
		{
			table = new CACFG_Table_Create_Workshop();
			table.Init(root);
		}

		public static CACFG_Create_Workshop Get(string tID)
		{
			// Null until InitClass has built the table.
			return(table != null? table.GetRow(tID): null);
		}

		public static List<CACFG_Create_Workshop> GetList()
		{
			List<CACFG_Create_Workshop> ans = table.GetList();

			ans.RemoveAll(c=>!c.IsUse);

			return ans;
		}

		public class CACFG_Table_Create_Workshop : GJSTable<CACFG_Create_Workshop, string>
		{
			public override string DEFINE_NODE_NAME(){return "create_workshop";}
			public override CACFG_Create_Workshop CreateRow(JToken tx){return new CACFG_Create_Workshop(tx);}
		}
	}
}
