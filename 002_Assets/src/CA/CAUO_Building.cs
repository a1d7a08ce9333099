/*
 * Models a haven building. SetFromServerJS fills its position, current Hp, assigned agent id and
 * capacity values from server JSON, and most descriptive properties read straight from its
 * CACFG_Building config row. The works list is split into one main work and the medical repair
 * works. After parsing, Hp is forced to 1000 for the HOL group.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenbenia.Util;
using Zenbenia.Json;
using Zenbenia.Localize;
using Zenbenia.Unity;
using Newtonsoft.Json.Linq;
using Ionic.Zlib;

namespace CA
{
    public class CAUO_Building : CAUO_InHaven
    {
        #region constant

        public const int MAX_MEDICAL = 4;

        #endregion

        #region variable

        public long Id;
        public int PositionX;
        public int PositionY;
        public int Hp;
        public long AgentId;
        public int value_MaxNyang;
        public int value_MaxShipCount;
        public int value_MaxAgentCount;
        public int value_MaxResourceRaw;
        public int value_MaxResource;
        public int value_MaxFood;
        public int value_MaxInventory;
        public int value_MaxWeight;
        public string ImgName;
        
        public List<CAOP_Work> works;

        #endregion

        #region constructor

        CAUO_Building(CACFG_Building con) : base(con)
        {
            _type = TYPE.BUILD;
        }

        /// <summary>
        /// Returns null when the tID has no row in the building config table.
        /// </summary>
        public static CAUO_Building New(string s_tID)
        {
            var con = CACFG_Building.table.GetRow(s_tID);
            if(con == null)
            {
                return null;
            }
            return new CAUO_Building(con);
        }

        #endregion

        #region abstract

        public CACFG_Building config
        {
            get { return (CACFG_Building)_config; }
        }

        public override int Tier
        {
            get { return config.Tier; }
        }

        public string TgroupString
        {
            get { return config.TgroupString; }
        }

        public BUILD_TGROUP Tgroup
        {
            get { return config.Tgroup; }
        }

        public bool isWorkable
        {
            get { return config.isWorkable; }
        }

        public bool IsWonder
        {
            get { return config.IsWonder; }
        }

        public bool UseManager
        {
            get { return config.UseManager; }
        }

        public int Size
        {
            get { return config.Size; }
        }

        public string Name_Build
        {
            get
            {
                // Appends " Lv.N" only for levels above 0 on non-wonder buildings. For example,
                // level 3 gives "Name Lv.3".
                return Name + (config.Lv > 0 && !IsWonder ? " Lv." + config.Lv : string.Empty);
            }
        }

        public int Lv
        {
            get { return config.Lv; }
        }
        
        public int MaxHp
        {
            get
            {
                // Never below the current Hp, which keeps HpRepairCost from going negative. A null
                // config counts as 0.
                return Math.Max(Hp, config != null ? config.Hp : 0);
            }
        }

        public int HpRepairCost
        {
            get
            {
                // Missing hit points, floored at 0. For example, MaxHp 800 and Hp 650 give 150.
                return Math.Max(MaxHp - Hp, 0);
            }
        }

        public int SlotMedical
        {
            get
            {
                return config != null ? config.SlotMedical : 0;
            }
        }

        #endregion

        #region image

        public string ImgName_Display
        {
            get
            {
                // Falls back to the config image name when the server sent no ImgName or an empty
                // one.
                return string.IsNullOrEmpty(ImgName) ? config.ImgName : ImgName;
            }
        }

        public string ImgPathThumb
        {
            get
            {
                return CAPath.GetPathFullThumb(ImgName_Display, "jpg");
            }
        }

        public string ImgPathBuild
        {
            get
            {
                // Builds a png path under /SimBuild from the displayed image name.
                return CAPath.GetPathFile(string.Format("/SimBuild/{0}.png", ImgName_Display));
            }
        }

        #endregion

        #region work

        public bool isWorking
        {
            get
            {
                return work_main != null;
            }
        }

        public CAOP_Work work_main
        {
            get
            {
                if(works == null)
                {
                    return null;
                }
                // Returns the first work not flagged isAgentMedical, or null if there is none.
                for(int i = 0, imax = works.Count; i < imax; i++)
                {
                    var wk = works[i];
                    if(wk.isAgentMedical)
                    {
                        continue;
                    }
                    return wk;
                }
                return null;
            }
        }

        public List<CAOP_Work> work_medical
        {
            get
            {
                if(works == null)
                {
                    return null;
                }
                // Selects works by worker and work type rather than by the isAgentMedical flag
                // that work_main uses. It returns null only when works is null, and may otherwise
                // return an empty list.
                return works.FindAll(wk => wk.WorkerType == CaGameLib.CONSTANT.WORKER_TYPE.HOSPITAL && wk.WorkType == CaGameLib.CONSTANT.WORK_TYPE.REPAIR);
            }
        }

        #endregion

        #region override : CAUC

        public override void SetFromServerJS(JToken js, List<GEvent> event_record)
        {
            base.SetFromServerJS(js, event_record);
            GJSConvert.To(ref Id, js, "Id", false);
            GJSConvert.To(ref PositionX, js, "PositionX", false);
            GJSConvert.To(ref PositionY, js, "PositionY", false);
            GJSConvert.To(ref Hp, js, "Hp", false);
            GJSConvert.To(ref AgentId, js, "AgentId", false);
            GJSConvert.To(ref value_MaxNyang, js, "MaxNyang", false);
            GJSConvert.To(ref value_MaxShipCount, js, "MaxShipCount", false);
            GJSConvert.To(ref value_MaxAgentCount, js, "MaxAgentCount", false);
            GJSConvert.To(ref value_MaxResourceRaw, js, "MaxResourceRaw", false);
            GJSConvert.To(ref value_MaxResource, js, "MaxResource", false);
            GJSConvert.To(ref value_MaxFood, js, "MaxFood", false);
            GJSConvert.To(ref value_MaxInventory, js, "MaxInventory", false);
            GJSConvert.To(ref value_MaxWeight, js, "MaxWeight", false);
            GJSConvert.To(ref ImgName, js, "ImgName", false);
            // Overrides the server Hp after parsing. Because MaxHp takes the larger of Hp and
            // config Hp, a HOL building shows at least 1000 and usually no repair cost.
            if(Tgroup == BUILD_TGROUP.HOL)
            {
                Hp = 1000;
            }
        }
        #endregion
    }
}
