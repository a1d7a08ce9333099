/*
 * Abstract base for the game's user objects that wrap a config row. CAUO holds the CACFG_Row plus
 * a TYPE tag and an item flag that subclasses set, and SetFromServerJS lets server JSON replace
 * the row when the JSON names a different Tid.
 */
namespace CA
{
    using System;
    using System.Collections.Generic;
    using Zenbenia.Json;
    using Zenbenia.Unity;
    using Newtonsoft.Json.Linq;
    public abstract class CAUO
    {
        public enum TYPE
        {
            NONE,
            AGENT,
            GLADIA,
            BUILD,
            COCOON,
            HOI,
            SHIP,
            RESEARCH,
            QUESTCLEAR,
            ITEM_CANON,
            ITEM_EQUIP,
            ITEM_MATERIAL,
            ITEM_USE,
        }
        protected CACFG_Row _config;
        protected TYPE _type;
        protected bool _isItemType;
        /// <summary>
        /// Subclasses assign _type and _isItemType; the base leaves them at NONE and false.
        /// </summary>
        protected CAUO(CACFG_Row con)
        {
            _config = con;
        }
        public CACFG_Row config_row { get { return _config; } }
        public CACFG.Type config_type { get { return _config != null ? _config.config_type : CACFG.Type.none; } }
        public string Tid { get { return _config.Tid; } }
        public virtual string Name { get { return _config.Name; } }
        public virtual int Tier { get { return 0; } }
        public TYPE type { get { return _type; } }
        public bool isItemType { get { return _isItemType; } }
        public virtual void SetFromServerJS(JToken js, List<GEvent> event_record)
        {
            // The row is swapped only when the JSON carries a non-empty Tid that differs from the
            // current one, so a repeated or blank Tid keeps the existing config.
            if(js.Has("Tid"))
            {
                string Tid = js.ToString("Tid");
                if(!string.IsNullOrEmpty(Tid) && Tid != this.Tid)
                {
                    _config = CACFG.GetConfig(Tid);
                }
            }
        }
    }
}
