/*
 * Loads dispatch config rows from the "dispatch" node into a single static table keyed by tid
 * string, and tags each row with the dispatch config type. InitClass must run before Get, which
 * returns null until then.
 */
using UnityEngine;
using System;
using Newtonsoft.Json.Linq;

namespace CA
{
	public class CACFG_Dispatch_Simple : CACFG_Data
	{
		static public CACFG_Table_Dispatch_Simple table;
		
		public const string TID_HEAD				= "DP";
		
		public CACFG_Dispatch_Simple( JToken tx ) : base( tx ) 
		{
			config_type = CACFG.Type.dispatch;
		}
		
		static public void InitClass( JToken root )
		{
			table = new CACFG_Table_Dispatch_Simple();
			table.Init( root );
		}
		
		static public CACFG_Dispatch_Simple Get( string tID )
		{
			return table == null ? null : table.GetRow( tID );
		}
		
		public class CACFG_Table_Dispatch_Simple : Zenbenia.Json.GJSTable< CACFG_Dispatch_Simple, string >
		{
			public override string DEFINE_NODE_NAME () { return "dispatch"; }
			public override CACFG_Dispatch_Simple CreateRow ( JToken tx ) { return new CACFG_Dispatch_Simple( tx ); }
		}
	}
}
