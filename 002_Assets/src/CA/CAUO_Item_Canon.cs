/*
 * Represents a canon item built from a CACFG_Item_Canon row. Its tier is taken from that row, and
 * it adds no server fields of its own. New returns null for an unknown tID.
 */
using System.Collections.Generic;
using Zenbenia.Util;
using Zenbenia.Json;
using Zenbenia.Unity;
using Newtonsoft.Json.Linq;
using Ionic.Zlib;

namespace CA
{
    public class CAUO_Item_Canon : CAUO_Item
    {
        #region constructor

        CAUO_Item_Canon(CACFG_Item_Canon con) : base(con)
        {
            _type = TYPE.ITEM_CANON;
        }

        public static CAUO_Item_Canon New(string s_tID)
        {
            var con = CACFG_Item_Canon.table.GetRow(s_tID);
            
            if(con == null)
            {
                return null;
            }
            return new CAUO_Item_Canon(con);
        }

        #endregion

        #region abstract

        public CACFG_Item_Canon config
        {
            get
            {
                return (CACFG_Item_Canon)_config;
            }
        }

        public override int Tier
        {
            get
            {
                return config.Tier;
            }
        }

        #endregion

        #region override : CAUO_Item

        /// <summary>
        /// Has no canon-specific fields to read, so all parsing is done by the base item class.
        /// </summary>
        public override void SetFromServerJS(JToken js, List<GEvent> event_record)
        {
            base.SetFromServerJS(js, event_record);
        }

        #endregion
    }
}
