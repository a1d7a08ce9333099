/*
 * Material item wrapper around a material config row, exposing its typed config and tier. New
 * returns null when the tid has no row. SetFromServerJS adds nothing beyond the base item's
 * parsing.
 */
using UnityEngine;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Zenbenia;
using Zenbenia.Json;
using Zenbenia.Unity;
using Zenbenia.Util;

namespace CA
{
	public class CAUO_Item_Material : CAUO_Item
	{
		private CAUO_Item_Material( CACFG_Item_Material con ) : base( con ) { _type = TYPE.ITEM_MATERIAL; }

		public static CAUO_Item_Material New( string s_tID )
		{
			CACFG_Item_Material	con		= CACFG_Item_Material.table.GetRow( s_tID );

			return	con != null ? new CAUO_Item_Material( con ) : null;
		}





		public	CACFG_Item_Material			config				{ get { return (CACFG_Item_Material)_config; } }
		public	override int				Tier				{ get { return config.Tier; } }







		public override void SetFromServerJS( JToken js, List<GEvent> event_record )
		{
			base.SetFromServerJS( js, event_record );
		}
	};
};
