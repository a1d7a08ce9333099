/*
 * Wraps a CACFG_HOI config row as a game object with an Id and a haven id. Its type is set to HOI
 * in the constructor, and New returns null when the tID has no config row.
 */
using Zenbenia.Util;
using Zenbenia.Json;
using Zenbenia.Unity;
using Newtonsoft.Json.Linq;
using Ionic.Zlib;

namespace CA
{
    public class CAUO_HOI : CAUO
    {
        #region variable

        public long Id;
        public long Id_Haven;
        
        #endregion

        #region constructor

        CAUO_HOI(CACFG_HOI con) : base(con)
        {
            _type = TYPE.HOI;
        }

        public static CAUO_HOI New(string s_tID)
        {
            var con = CACFG_HOI.table.GetRow(s_tID);
            if(con == null)
            {
                return null;
            }
            return new CAUO_HOI(con);
        }

        #endregion

        #region abstract

        public CACFG_HOI config
        {
            get { return (CACFG_HOI)_config; }
        }

        #endregion
    }
}
