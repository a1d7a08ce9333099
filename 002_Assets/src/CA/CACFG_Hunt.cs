/*
 * Loads hunting config rows from the "hunting" node into a static table keyed by tid, adding no
 * fields beyond the base data. Get returns null until InitClass has run.
 */
using UnityEngine;
using System;
using Newtonsoft.Json.Linq;

namespace CA
{
	public class CACFG_Hunt_Simple : CACFG_Data
	{
		static public CACFG_Table_Hunt_Simple table;
		
		public const string TID_HEAD				= "HA";
		
		public CACFG_Hunt_Simple( JToken tx ) : base( tx )
		{
			config_type = CACFG.Type.hunt;
		}
		
		static public void InitClass( JToken root )
		{
			table = new CACFG_Table_Hunt_Simple();
			table.Init( root );
		}
		
		static public CACFG_Hunt_Simple Get( string tID )
		{
			return table == null ? null : table.GetRow( tID );
		}
		
		public class CACFG_Table_Hunt_Simple : Zenbenia.Json.GJSTable< CACFG_Hunt_Simple, string >
		{
			public override string DEFINE_NODE_NAME () { return "hunting"; }
			public override CACFG_Hunt_Simple CreateRow ( JToken tx ) { return new CACFG_Hunt_Simple( tx ); }
		}
	}
}
