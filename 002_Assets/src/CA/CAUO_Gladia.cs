/*
 * Represents an equippable gladia. It adds experience progress, filled from server JSON, and an
 * equip check that rejects gladias already attached to an agent and otherwise applies the config's
 * requirement.
 */
using System;
using Zenbenia.Util;
using Zenbenia.Json;
using Zenbenia.Unity;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using static CaGameLib.CONSTANT;

namespace CA
{
    public class CAUO_Gladia : CAUO_Item_Equipable
    {
        #region variable

        public int Exp;
        public int MaxExp;

        #endregion

        #region constructor

        CAUO_Gladia(CACFG_Gladia con) : base(con)
        {
            _type = TYPE.GLADIA;
        }

        /// <summary>
        /// Returns null when the tID has no row in the gladia config table.
        /// </summary>
        public static CAUO_Gladia New(string s_tID)
        {
            var con = CACFG_Gladia.table.GetRow(s_tID);

            if(con == null)
            {
                return null;
            }
            return new CAUO_Gladia(con);
        }

        #endregion

        #region abstract

        public float Exp_rate
        {
            get
            {
                // A MaxExp of 0 gives a full bar of 1. Otherwise the result is Exp / MaxExp,
                // capped at 1; for example, 30 of 120 gives 0.25.
                return MaxExp == 0 ? 1f :
                    Math.Min((float)Exp / (float)MaxExp, 1f);
            }
        }

        public CACFG_Gladia config
        {
            get { return (CACFG_Gladia)_config; }
        }

        #endregion

        #region override : CAUO_Item

        #endregion

        #region override : CAUO_Item_Equipable

        #endregion

        #region override : CAUO_Tradable

        #endregion

        #region override : CAUC

        public override void SetFromServerJS(JToken js, List<GEvent> event_record)
        {
            base.SetFromServerJS(js, event_record);
            GJSConvert.To(ref Exp, js, "Exp", false);
            GJSConvert.To(ref MaxExp, js, "MaxExp", false);
        }

        #endregion
        #region override : CAUI_Equipable

        public override bool CheckAgentEquipable(CAUO_Agent ag)
        {
            // A positive AgentId means the gladia is already attached to an agent, so it cannot be
            // equipped again.
            if(AgentId > 0)
            {
                return false;
            }
            // With no requirement configured, any agent qualifies.
            return config.require == null ? true : config.require.Check(ag);
        }

        #endregion
    }
}
