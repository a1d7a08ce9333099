/*
 * Loads tribe config rows from the "tribe" node into a static table keyed by tid, and reads each
 * row's three group names. Get returns null until InitClass has run.
 */
using UnityEngine;
using System;
using Newtonsoft.Json.Linq;

namespace CA
{
	public class CACFG_Tribe : CACFG_Data
	{
		static public CACFG_Table_Tribe table;
		
		public const string TID_HEAD                = "TB";
		
		public readonly string Mgroup;
		public readonly string Tgroup;
		public readonly string Tsubgroup;
		
		public CACFG_Tribe( JToken tx ) : base( tx ) 
		{
			config_type = CACFG.Type.tribe;
			Zenbenia.Json.GJSConvert.To( ref Mgroup, tx, "Mgroup", true );
			Zenbenia.Json.GJSConvert.To( ref Tgroup, tx, "Tgroup", true );
			Zenbenia.Json.GJSConvert.To( ref Tsubgroup, tx, "Tsubgroup", true );
		}
		
		static public void InitClass( JToken root )
		{
			table = new CACFG_Table_Tribe();
			table.Init( root );
		}
		
		static public CACFG_Tribe Get( string tID ) { return table == null ? null : table.GetRow( tID ); }
		
		public class CACFG_Table_Tribe : Zenbenia.Json.GJSTable< CACFG_Tribe, string >
		{
			public override string DEFINE_NODE_NAME () { return "tribe"; }
			public override CACFG_Tribe CreateRow ( JToken tx ) { return new CACFG_Tribe( tx ); }
		}
	}
}
