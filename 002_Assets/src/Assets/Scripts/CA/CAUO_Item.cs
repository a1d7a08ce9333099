/*
 * Base for inventory items. It marks the object as an item, adds an Id and a stack count read from
 * server JSON, and builds the matching item subclass from the letters of a Tid.
 */
namespace CA
{
    using System;
    using System.Collections.Generic;
    using Zenbenia.Json;
    using Zenbenia.Unity;
    using Newtonsoft.Json.Linq;
    public abstract class CAUO_Item : CAUO_InHaven
    {
        public long Id;
        /// <summary>
        /// Starts at 1 until SetFromServerJS reads a Count.
        /// </summary>
        public int item_count = 1;
        public CAUO_Item(CACFG_Row con) : base(con)
        {
            _isItemType = true;
        }
        public static CAUO_Item NewWith(string Tid)
        {
            // Digits are stripped and the remaining letters pick the subclass: "EQ12" becomes "EQ"
            // and goes to CAUO_Item_Equip.New, while any other letter set returns null.
            switch(System.Text.RegularExpressions.Regex.Replace(Tid, "[0-9]", string.Empty))
            {
                case "CN":
                    {
                        return CAUO_Item_Canon.New(Tid);
                    }
                case "EQ":
                    {
                        return CAUO_Item_Equip.New(Tid);
                    }
                case "MA":
                    {
                        return CAUO_Item_Material.New(Tid);
                    }
                case "US":
                    {
                        return CAUO_Item_Use.New(Tid);
                    }
                default:
                    {
                        return null;
                    }
            }
        }
        public bool isUseShipFatigue { get { return config_item != null && config_item.UseType == "shipFatigue"; } }
        public bool isUseToAgent { get { return config_item != null ? config_item.isUseToAgent : false; } }
        /// <summary>
        /// Null when the row is not a CACFG_Item, which makes both use flags above false.
        /// </summary>
        public CACFG_Item config_item { get { return _config is CACFG_Item ? (CACFG_Item)_config : null; } }
        public override void SetFromServerJS(JToken js, List<GEvent> event_record)
        {
            // The base runs first so any config swap happens before Id and Count are read.
            base.SetFromServerJS(js, event_record);
            js.To(ref Id, "Id", false);
            js.To(ref item_count, "Count", false);
        }
        public virtual bool CheckAgentUseable(CAUO_Agent ag)
        {
            return isUseToAgent;
        }
        public virtual bool CheckAgentEquipable(CAUO_Agent ag)
        {
            return false;
        }
    }
}
