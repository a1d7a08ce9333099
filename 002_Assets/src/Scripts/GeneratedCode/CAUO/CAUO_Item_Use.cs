/*
 * Usable item wrapper around a use-item config row; New returns null for an unknown tid. The
 * config property hides the inherited one with a typed cast. SetFromServerJS only defers to the
 * base item.
 */
using UnityEngine;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Zenbenia;
using Zenbenia.Json;
using Zenbenia.Unity;
using Zenbenia.Util;
using CaGameLib;


namespace CA
{
	public class CAUO_Item_Use : CAUO_Item
	{
		private CAUO_Item_Use( CACFG_Item_Use con ) : base( con ) { _type = TYPE.ITEM_USE; }

		public static CAUO_Item_Use New( string s_tID )
		{
			CACFG_Item_Use	con		= CACFG_Item_Use.table.GetRow( s_tID );

			return	con != null ? new CAUO_Item_Use( con ) : null;
		}





		public	new CACFG_Item_Use	config				{ get { return (CACFG_Item_Use)_config; } }
		public	override int		Tier				{ get { return config.Tier; } }






		public override void SetFromServerJS( JToken js, List<GEvent> event_record )
		{
			base.SetFromServerJS( js, event_record );
		}
	};
};
