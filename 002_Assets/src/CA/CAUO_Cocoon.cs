/*
 * Represents a cocoon in a haven. It is created from a CACFG_Cocoon row, takes its tier from that
 * row, and reads only its Id from server JSON on top of the base fields.
 */
using System.Collections.Generic;
using Zenbenia.Util;
using Zenbenia.Json;
using Zenbenia.Unity;
using Newtonsoft.Json.Linq;
using Ionic.Zlib;

namespace CA
{
    public class CAUO_Cocoon : CAUO_InHaven
    {
        #region variable

        public long Id;
        
        #endregion

        #region constructor

        CAUO_Cocoon(CACFG_Cocoon con) : base(con)
        {
            _type = TYPE.COCOON;
        }

        /// <summary>
        /// Returns null when the tID has no row in the cocoon config table, so callers must check
        /// the result.
        /// </summary>
        public static CAUO_Cocoon New(string s_tID)
        {
            var con = CACFG_Cocoon.table.GetRow(s_tID);
            if(con == null)
            {
                return null;
            }
            return new CAUO_Cocoon(con);
        }

        #endregion

        #region abstract

        public CACFG_Cocoon config
        {
            get { return (CACFG_Cocoon)_config; }
        }

        public override int Tier
        {
            get { return config.Tier; }
        }

        #endregion

        #region image

        #endregion

        #region override : CAUC

        public override void SetFromServerJS(JToken js, List<GEvent> event_record)
        {
            base.SetFromServerJS(js, event_record);
            GJSConvert.To(ref Id, js, "Id", false);
        }

        #endregion
    }
}
