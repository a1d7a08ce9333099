/*
 * Ship recipe rows from the create_ship node. The constructor marks them create_ship and assigns
 * the DOCKYARD work group, which cannon recipes share. The static members load the table, look
 * rows up by TID and list the rows whose IsUse is set.
 */
using Zenbenia.Json;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Zenbenia;

namespace CA
{
	public class CACFG_Create_Ship : CACFG_Create
	{
		public CACFG_Create_Ship(JToken tx):base(tx)
		{
			this.config_type = CACFG.Type.create_ship;
			_build_tgroup_work = BUILD_TGROUP.DOCKYARD;
		}
		
		//--------------------------
		
		public static CACFG_Table_Create_Ship table;
		public const string TID_HEAD = "DS";

		//--------------------------

		public static void InitClass(JToken root)
		{
			table = new CACFG_Table_Create_Ship();
			table.Init(root);
		}

		public static CACFG_Create_Ship Get(string tID)
		{
			// Null until InitClass has built the table.
			return(table != null? table.GetRow(tID): null);
		}

		public static List<CACFG_Create_Ship> GetList()
		{
			List<CACFG_Create_Ship> ans = table.GetList();

			ans.RemoveAll(c => { return !c.IsUse; });
			return ans;
		}

		public class CACFG_Table_Create_Ship : GJSTable<CACFG_Create_Ship, string>
		{
			public override string DEFINE_NODE_NAME(){return "create_ship";}
			public override CACFG_Create_Ship CreateRow(JToken tx){return new CACFG_Create_Ship(tx);}
		}
	}
}
