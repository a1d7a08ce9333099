/*
 * Loads every game configuration table from one JSON root and routes lookups by ID to the right
 * table. GetTypeFromTID strips all digits from an ID and maps the remaining letters to a
 * CACFG.Type. GetConfig then sends the ID to that type's table, and the name, tier, image and
 * item-type helpers all build on that path. Init calls InitClass on the table classes that
 * GetConfig later queries with Get. CACFG_Row and its subclasses hold the fields every row reads
 * from its JSON token, and CACFG_Item adds stack, sale and use settings on top.
 */
using System;
using System.Collections.Generic;

using Zenbenia.Json;
using System.Text.RegularExpressions;

using Newtonsoft.Json.Linq;

using CaGameLib;

using Zenbenia.Debugs;
using Zenbenia.Util;

using UnityEngine;

using CA.Graphic;

namespace CA
{
    public static class CACFG
    {
        static Dictionary<string, int> dicTidType;


        /// <summary>
        /// Passes the same root token to each table class in a fixed order, then runs the
        /// UpdateSubOptions passes last.
        /// </summary>
        public static void Init(JToken root)
        {
            // 최상위 배치 어셋 데이터부터
            CACFG_Grp_Tip.InitClass(root);

            CACFG_Grp_Chr.InitClass(root);
            CACFG_Grp_Trader.InitClass(root);

            CACFG_Grp_Ship_Body.InitClass(root);
            CACFG_Grp_Ship_Bridge.InitClass(root);
            CACFG_Grp_Ship_Cannon.InitClass(root);

            CACFG_Agent.InitClass(root);
            CACFG_Gladia.InitClass(root);
            CACFG_AgentExp.InitClass(root);

            CACFG_Building.InitClass(root);
            CACFG_Research.InitClass(root);

            CACFG_Item_Canon.InitClass(root);
            CACFG_Item_Equip.InitClass(root);
            CACFG_Item_Material.InitClass(root);
            CACFG_Item_Use.InitClass(root);

            CACFG_Quest.InitClass(root);
            CACFG_Hunt_Simple.InitClass(root);
            CACFG_Dispatch_Simple.InitClass(root);

            CACFG_HOI.InitClass(root);
            CACFG_Haven.InitClass(root);
            CACFG_Cocoon.InitClass(root);
            CACFG_Ship.InitClass(root);

            CACFG_Tribe.InitClass(root);

            CACFG_Create_Gladia.InitClass(root);
            CACFG_Create_Building.InitClass(root);
            CACFG_Create_Canon.InitClass(root);
            CACFG_Create_Forge.InitClass(root);
            CACFG_Create_Ship.InitClass(root);
            CACFG_Create_Workshop.InitClass(root);
            CACFG_Create_Agent.InitClass(root);

            CACFG_Skill.InitClass(root);

            // These passes come after every InitClass call, so any other table they read from is
            // already loaded when they run; moving them above the InitClass calls would run them
            // before those tables are filled.
            CACFG_Item_Material.UpdateSubOptions();
            CACFG_Item_Use.UpdateSubOptions();

            CACFG_Building.UpdateSubOptions();
        }


        // TID의 두문자로 타입 체크
        public static Type GetTypeFromTID(string sTid)
        {
            // A null or empty ID is turned away here, before Regex.Replace, which throws on a null
            // input.
            if (sTid == null || sTid.Length <= 0)
            {
                return Type.none;
            }

            // Removes every digit wherever it sits, so "AG0012" becomes "AG" and so does "A1G2";
            // the switch is case-sensitive, so "ag12" leaves "ag" and falls through to none.
            sTid = Regex.Replace(sTid, @"[0-9]", string.Empty);
            switch (sTid)
            {
                case "AG":
                    return Type.agent;
                case "GG":
                    return Type.agent_group;
                case "BD":
                    return Type.building;
                case "CC":
                    return Type.cocoon;
                case "HI":
                    return Type.hoi;
                case "GD":
                    return Type.gladia;
                case "CN":
                    return Type.item_canon;
                case "EQ":
                    return Type.item_equip;
                case "MA":
                    return Type.item_material;
                case "US":
                    return Type.item_use;
                case "RS":
                    return Type.research;
                case "VS":
                    return Type.ship;
                case "GC":
                    return Type.create_gladia;
                case "AC":
                    return Type.create_agent;
                case "CB":
                    return Type.create_building;
                case "DC":
                    return Type.create_canon;
                case "FG":
                    return Type.create_forge;
                case "DS":
                    return Type.create_ship;
                case "WS":
                    return Type.create_workshop;
                case "QE":
                    return Type.quest;
                case "DP":
                    return Type.dispatch;
                case "HA":
                    return Type.hunt;
                case "SA":
                    return Type.skill_active;
                case "PS":
                    return Type.skill_passive;
                case "TB":
                    return Type.tribe;
            }

            // Any letter set not listed above, including a known prefix with extra letters such as
            // "AGX", gives none.
            return Type.none;
        }
        /// <summary>
        /// Inverse of GetTypeFromTID for the listed types; none, haven and skill_manager have no
        /// prefix and give an empty string. A prefix added to one switch needs the matching case in
        /// the other for an ID to round-trip.
        /// </summary>
        public static string GetTIDHeadFromType(Type t)
        {
            switch (t)
            {
                case Type.agent:
                    return "AG";
                case Type.agent_group:
                    return "GG";
                case Type.building:
                    return "BD";
                case Type.hoi:
                    return "HI";
                case Type.item_canon:
                    return "CN";
                case Type.cocoon:
                    return "CC";
                case Type.gladia:
                    return "GD";
                case Type.item_equip:
                    return "EQ";
                case Type.item_material:
                    return "MA";
                case Type.item_use:
                    return "US";
                case Type.research:
                    return "RS";
                case Type.ship:
                    return "VS";
                case Type.create_gladia:
                    return "GC";
                case Type.create_agent:
                    return "AC";
                case Type.create_building:
                    return "CB";
                case Type.create_canon:
                    return "DC";
                case Type.create_forge:
                    return "FG";
                case Type.create_ship:
                    return "DS";
                case Type.create_workshop:
                    return "WS";
                case Type.quest:
                    return "QE";
                case Type.dispatch:
                    return "DP";
                case Type.hunt:
                    return "HA";
                case Type.skill_active:
                    return "SA";
                case Type.skill_passive:
                    return "PS";
                case Type.tribe:
                    return "TB";
            }

            return string.Empty;
        }


        /// <summary>
        /// 타입명
        /// </summary>
        public enum Type : int
        {
            /// <summary>
            /// Only none and agent have explicit values; every later member counts up from agent =
            /// 1 (gladia 2, agent_group 3, building 4 and so on), so inserting or reordering
            /// members renumbers all that follow wherever the value is kept as an int.
            /// </summary>
            none = 0,


            // agda config

            agent = 1,
            gladia,
            agent_group,


            // base config

            building,
            cocoon,
            hoi,
            haven,

            item_canon,
            item_equip,
            item_material,
            item_use,
            research,

            ship,

            create_gladia,
            create_agent,
            create_building,
            create_canon,
            create_forge,
            create_ship,
            create_workshop,

            quest,
            hunt,
            dispatch,

            skill_active,
            skill_manager,
            skill_passive,

            tribe,
        }


        /// <summary>
        /// Finds the row through the prefix-based GetConfig and maps its config_type; an ID with no
        /// row gives none.
        /// </summary>
        public static CAItemType GetItemType(string sTid)
		{
            CACFG_Row c = GetConfig(sTid);
            if (c == null)
			{
                return CAItemType.none;
			}

            return GetItemTypeFromCFG(c.config_type);
		}
        /// <summary>
        /// Only the listed types have an item type, and quest maps to quest_clear; hoi, haven, the
        /// create_ types, dispatch, hunt, the skills, tribe and none all give none.
        /// </summary>
        public static CAItemType GetItemTypeFromCFG(Type t)
		{
            switch (t)
            {
                case Type.agent:
                    return CAItemType.agent;
                case Type.agent_group:
                    return CAItemType.agent_group;
                case Type.building:
                    return CAItemType.building;
                case Type.cocoon:
                    return CAItemType.cocoon;
                case Type.ship:
                    return CAItemType.ship;
                case Type.gladia:
                    return CAItemType.gladia;
                case Type.item_canon:
                    return CAItemType.item_canon;
                case Type.item_equip:
                    return CAItemType.item_equip;
                case Type.item_material:
                    return CAItemType.item_material;
                case Type.item_use:
                    return CAItemType.item_use;
                case Type.research:
                    return CAItemType.research;
                case CACFG.Type.quest:
                    return CAItemType.quest_clear;
            }

            return CAItemType.none;
        }
        /// <summary>
        /// Gives an empty string when no row is found.
        /// </summary>
        public static string GetName(string tID)
        {
            CACFG_Row c = GetConfig(tID, GetTypeFromTID(tID));
            return c != null ? c.Name : string.Empty;
        }
        /// <summary>
        /// Gives 0 both when no row is found and when the row does not derive from CACFG_Object, so
        /// 0 can also mean there is no row at all.
        /// </summary>
        public static int GetTier(string tID)
        {
            CACFG_Row c = GetConfig(tID, GetTypeFromTID(tID));
            return c != null && c is CACFG_Object ? ((CACFG_Object)c).Tier : 0;
        }
        /// <summary>
        /// Falls back to the ID itself when no row is found, which matches a row's own ImgName
        /// fallback to its Tid.
        /// </summary>
        public static string GetImgName(string tID)
        {
            CACFG_Row c = GetConfig(tID, GetTypeFromTID(tID));
            return c != null ? c.ImgName : tID;
        }

        /// <summary>
        /// Derives the type from the ID's letters and delegates to the two-argument overload.
        /// </summary>
        public static CACFG_Row GetConfig(string tID)
		{
            return GetConfig(tID, GetTypeFromTID(tID));
        }
        /// <summary>
        /// Gives null both for a missing row and for a row that is not an item, such as an agent
        /// row.
        /// </summary>
        public static CACFG_Item GetConfigItem(string tID)
        {
            CACFG_Row c = GetConfig(tID);
            return c != null && c is CACFG_Item ? (CACFG_Item)c : null;
        }

        /// <summary>
        /// Sends the ID to the table for the given type; agent_group uses GetFirst rather than Get,
        /// the three skill types share CACFG_Skill, and none and haven have no case, so they give
        /// null. The type is not checked against the ID, so a mismatched pair queries the wrong
        /// table.
        /// </summary>
        public static CACFG_Row GetConfig(string tID, Type t)
        {
            switch (t)
            {
                case Type.agent:
                    return CACFG_Agent.Get(tID);
                case Type.agent_group:
                    return CACFG_AgentGroup.GetFirst(tID);
                case Type.building:
                    return CACFG_Building.Get(tID);
                case Type.hoi:
                    return CACFG_HOI.Get(tID);
                case Type.item_canon:
                    return CACFG_Item_Canon.Get(tID);
                case Type.cocoon:
                    return CACFG_Cocoon.Get(tID);
                case Type.gladia:
                    return CACFG_Gladia.Get(tID);
                case Type.item_equip:
                    return CACFG_Item_Equip.Get(tID);
                case Type.item_material:
                    return CACFG_Item_Material.Get(tID);
                case Type.item_use:
                    return CACFG_Item_Use.Get(tID);
                case Type.research:
                    return CACFG_Research.Get(tID);
                case Type.ship:
                    return CACFG_Ship.Get(tID);
                case Type.create_gladia:
                    return CACFG_Create_Gladia.Get(tID);
                case Type.create_agent:
                    return CACFG_Create_Agent.Get(tID);
                case Type.create_building:
                    return CACFG_Create_Building.Get(tID);
                case Type.create_canon:
                    return CACFG_Create_Canon.Get(tID);
                case Type.create_forge:
                    return CACFG_Create_Forge.Get(tID);
                case Type.create_ship:
                    return CACFG_Create_Ship.Get(tID);
                case Type.create_workshop:
                    return CACFG_Create_Workshop.Get(tID);

                case Type.quest:
                    return CACFG_Quest.Get(tID);

                case Type.dispatch:
                    return CACFG_Dispatch_Simple.Get(tID);
                case Type.hunt:
                    return CACFG_Hunt_Simple.Get(tID);

                case Type.skill_active:
                    return CACFG_Skill.Get(tID);
                case Type.skill_manager:
                    return CACFG_Skill.Get(tID);
                case Type.skill_passive:
                    return CACFG_Skill.Get(tID);

                case Type.tribe:
                    return CACFG_Tribe.Get(tID);
            }

            return null;
        }
    }

    /// <summary>
    /// Base of every config row: the constructor reads Tid, Name, Desc and ImgName from the row's
    /// token, and Tid also serves as the table key.
    /// </summary>
    public abstract class CACFG_Row : IGJSTableKey<string>
	{
        #region field

        protected string _Tid;
        protected readonly string _Name;
        protected string _Desc;
        protected readonly string _ImgName;

        #endregion



        #region property

        public string Tid { get { return _Tid; } }
        public virtual string Name { get { return _Name; } }
        public virtual string Desc { get { return _Desc; } }
        /// <summary>
        /// An empty or missing ImgName falls back to the Tid, so every image path below follows
        /// that fallback too.
        /// </summary>
        public virtual string ImgName { get { return string.IsNullOrEmpty(_ImgName) ? Tid : _ImgName; } }
        /// <summary>
        /// Builds the thumbnail path from ImgName with a "jpg" extension.
        /// </summary>
        public virtual string ImgPathThumb { get { return CAPath.GetPathFullThumb(ImgName, "jpg"); } }




        #endregion



        #region member func

        public CACFG_Row(JToken tx)
        {
            // A null token leaves every field at its default, so Tid, Name, Desc and ImgName all
            // read as null.
            if (tx == null)
            {
                return;
            }

            GJSConvert.To(ref _Tid, tx, "Tid");
            GJSConvert.To(ref _Name, tx, "Name");
            GJSConvert.To(ref _Desc, tx, "Desc");
            GJSConvert.To(ref _ImgName, tx, "ImgName");
        }

        #endregion



        #region extern func

        /// <summary>
        /// Not assigned in this class; unless a derived class sets it, it stays none, and
        /// GetItemType then reports none for the row.
        /// </summary>
        public CACFG.Type config_type { get; protected set; }
        #endregion



        #region implement of IGJSTableKey

        /// <summary>
        /// The row's key is its Tid unless a subclass overrides this.
        /// </summary>
        public virtual string tableKey { get { return Tid; } }
        #endregion
    }

    public abstract class CACFG_Data : CACFG_Row
	{
        public CACFG_Data(JToken tx) : base(tx)
        {
        }
    }

    public abstract class CACFG_Object : CACFG_Row
    {
        #region field

        /// <summary>
        /// Read from the row's Tier field; GetTier returns it only for rows derived from this
        /// class.
        /// </summary>
        public readonly int Tier;
        #endregion



        #region member func

        public CACFG_Object(JToken tx) : base(tx)
        {
            GJSConvert.To(ref Tier, tx, "Tier");
        }
        #endregion
    }

    /// <summary>
    /// 아이템 설정입니다.
    /// </summary>
    public abstract class CACFG_Item : CACFG_Object
    {

        #region field

        protected int _MaxStackCount;
        protected int _SaleNyangEach;
        protected bool _IsUser;
        protected bool _isUserButSellable;
        /// <summary>
        /// Raw target code read from UseTarget; the constructor turns it into the three isUse
        /// flags.
        /// </summary>
        int _UseTarget;
        protected string _UseType;
        protected string _UseValue;
        #endregion



        #region property

        public int MaxStackCount { get { return _MaxStackCount; } }
        public int SaleNyangEach { get { return _SaleNyangEach; } }
        public bool IsUser { get { return _IsUser; } }
        public bool isUserButSellable { get { return _isUserButSellable; } }
        /// <summary>
        /// True only for a positive price, so 0 or a negative value means the item cannot be sold.
        /// </summary>
        public bool isSellable { get { return _SaleNyangEach > 0; } }
        public string UseType { get { return _UseType; } }
        public string UseValue { get { return _UseValue; } }

        public bool isUseNoneTarget { get; protected set; }
        public bool isUseToAgent { get; protected set; }
		public bool isUseForBuild { get; protected set; }

		/// <summary>
		/// Empty unless the item targets a build; in that case UseValue is returned as the
		/// building's Tid.
		/// </summary>
		public string BuildTid { get { return isUseForBuild ? UseValue : string.Empty; } }
        #endregion



        #region message

        public const string USETYPE_SHIP_FATIGUE = "shipFatigue";
        public const string USETYPE_EXP = "exp";
        #endregion



        #region member func

        public CACFG_Item(JToken tx) : base(tx)
        {
            GJSConvert.To(ref _MaxStackCount, tx, "MaxStackCount");
            // A stack size of 0 after reading is raised to 1, so every item holds at least one per
            // stack; a negative value is kept as read.
            if (_MaxStackCount == 0)
            {
                _MaxStackCount = 1;
            }
            GJSConvert.To(ref _SaleNyangEach, tx, "SaleNyangEach");
            GJSConvert.To(ref _IsUser, tx, "IsUser");
            GJSConvert.To(ref _isUserButSellable, tx, "isUserButSellable");
            GJSConvert.To(ref _UseTarget, tx, "UseTarget");
            GJSConvert.To(ref _UseType, tx, "UseType");
            GJSConvert.To(ref _UseValue, tx, "UseValue");

            // At most one flag is set: 1 sets isUseToAgent, 2 isUseForBuild and 3 isUseNoneTarget,
            // while any other value leaves all three false.
            isUseToAgent = _UseTarget == 1;
            isUseForBuild = _UseTarget == 2;
            isUseNoneTarget = _UseTarget == 3;

            // A shipFatigue use type clears isUseToAgent even when UseTarget is 1 and sets no
            // other flag, so such an item ends with all three flags false.
            switch (_UseType)
            {
                case USETYPE_SHIP_FATIGUE:
                    isUseToAgent = false;
                    break;
            }

            // Source is split on '&' into TidsGain only when the field exists; otherwise TidsGain
            // stays null, so readers need to check for null.
            if (GJSConvert.Has(tx, "Source"))
            {
                TidsGain = GJSConvert.ToStringArray(tx, "Source", '&');
            }
        }
        #endregion

        /// <summary>
        /// 획득 아이템 리스트 (보유처)
        /// </summary>
        public string[] TidsGain;

        /// <summary>
        /// 사용시 건설전 링크입니다.
        /// </summary>
        public CACFG_Building BuildWhenUse { get; protected set; }
        /// <summary>
        /// Scans the material table and then the use table in row order and returns the first item
        /// whose BuildWhenUse row has the given Tid. A material item therefore wins when both
        /// tables link the same building. Rows with a null BuildWhenUse are skipped, and null comes
        /// back when nothing matches.
        /// </summary>
        public static CACFG_Item GetBuildLinked(string tid)
        {
            for (int i = 0, i_end = CACFG_Item_Material.table.Count; i < i_end; i++)
            {
                CACFG_Item cfg = CACFG_Item_Material.table.GetRowAt(i);
                if (cfg.BuildWhenUse != null && cfg.BuildWhenUse.Tid == tid)
                {
                    return cfg;
                }
            }

            for (int i = 0, i_end = CACFG_Item_Use.table.Count; i < i_end; i++)
            {
                CACFG_Item cfg = CACFG_Item_Use.table.GetRowAt(i);
                if (cfg.BuildWhenUse != null && cfg.BuildWhenUse.Tid == tid)
                {
                    return cfg;
                }
            }

            return null;
        }
    }
}
