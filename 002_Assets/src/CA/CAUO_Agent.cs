/*
 * Holds the client-side state of one agent in a haven: level, experience, skills, fatigue, raw and
 * derived stats, injuries and the price of the next equipment slot. SetFromServerJS fills all of
 * it from one server JSON token. When a refresh raises Level, it snapshots the old raw stats and
 * unlocked skills before reading the new ones, and GetLvUpInfoAndClear later hands that snapshot
 * out once. stat_total is a lazy cache of stat_pure plus the stats of the items and gladias the
 * haven lists for this agent; ClearStatTotal drops it so the next read rebuilds it. Server injury
 * codes become INJURY entries whose summed InjuryScore picks the injured images.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Zenbenia.Util;
using Zenbenia.Json;
using Zenbenia.Localize;
using Zenbenia.Unity;
using Newtonsoft.Json.Linq;
using Ionic.Zlib;

namespace CA
{
    public class CAUO_Agent : CAUO_InHaven
    {
        #region object

        /// <summary>
        /// One stat the agent can raise and the material tID and count it costs; SetFromServerJS
        /// builds these from the AddableStat object.
        /// </summary>
        public class AddStatRequire
        {
            public readonly CaGameLib.CONSTANT.ACTOR_STAT stat;
            public readonly CATIDCount material;

            public AddStatRequire(
                CaGameLib.CONSTANT.ACTOR_STAT actst,
                string s_tID,
                int cnt)
            {
                stat = actst;
                material = new CATIDCount(s_tID, cnt);
            }
        }

        /// <summary>
        /// Snapshot taken just before a level-up overwrites the agent's values. It keeps the four
        /// raw stats and the Tids of skills already unlocked at the previous level, so GetText can
        /// compare them with the refreshed agent.
        /// </summary>
        public class InfoPrevLvUp
        {
            public int RawDps;
            public int RawDef;
            public int RawHp;
            public int RawTech;
            public List<string> skills = new List<string>();

            public InfoPrevLvUp(CAUO_Agent ag, int i_lv_prev)
            {
                RawDps = ag.RawDps;
                RawDef = ag.RawDef;
                RawHp = ag.RawHp;
                RawTech = ag.RawTech;
                if(ag.skills != null)
                {
                    for(int i = 0, imax = ag.skills.Length; i < imax; i++)
                    {
                        var ft = ag.skills[i];
                        if(ft == null)
                        {
                            continue;
                        }
                        var sk = ag.skills[i];
                        // Keeps only skills whose required level is at most the previous level.
                        // For example, with a previous level of 9, a skill requiring level 10 is
                        // not recorded, so unlocking it later counts as new.
                        if(sk == null || sk.lv > i_lv_prev)
                        {
                            continue;
                        }
                        skills.Add(sk.sk.Tid);
                    }
                }
            }

            /// <summary>
            /// Appends one line of the form "head prev &gt; next", with each number wrapped in a
            /// color tag. A newline is added only when text already exists, so there is no leading
            /// or trailing blank line.
            /// </summary>
            static void AddText(StringBuilder sb, string s_head, int i_prev, int i_next)
            {
                if(sb.Length > 0)
                {
                    sb.Append("\n");
                }
                sb.Append(s_head);
                sb.Append(" ");
                sb.Append(string.Format("[BBBBBB]{0}[-]", i_prev));
                sb.Append(" > ");
                sb.Append(string.Format("[5DE5E6]{0}[-]", i_next));
            }

            /// <summary>
            /// Lists only the raw stats whose value differs from the snapshot, and returns an empty
            /// string when nothing changed.
            /// </summary>
            public string GetText(CAUO_Agent ag)
            {
                var sb = new StringBuilder();
                if(ag.RawDps != RawDps)
                {
                    AddText(sb, CAText.Get("AGENT_BASE_STAT_NAME_ATK"), RawDps, ag.RawDps);
                }
                if(ag.RawDef != RawDef)
                {
                    AddText(sb, CAText.Get("AGENT_BASE_STAT_NAME_DEF"), RawDef, ag.RawDef);
                }
                if(ag.RawHp != RawHp)
                {
                    AddText(sb, CAText.Get("AGENT_BASE_STAT_NAME_HP"), RawHp, ag.RawHp);
                }
                if(ag.RawTech != RawTech)
                {
                    AddText(sb, CAText.Get("AGENT_BASE_STAT_NAME_TECH"), RawTech, ag.RawTech);
                }
                if(ag.skills != null)
                {
                    // Compares how many skills are unlocked at the current Level with the snapshot
                    // count. If they differ, it adds one generic "new skill" line rather than
                    // naming skills; for example, 2 skills before and 3 now adds that line.
                    int cnt_skill = ag.skills.Count(sk => sk != null && sk.lv <= ag.Level);
                    if(skills.Count != cnt_skill)
                    {
                        if(sb.Length > 0)
                        {
                            sb.Append("\n");
                        }
                        sb.Append(string.Format("[5DE5E6]{0}[-]", CAText.Get("TEXT_AGENT_NEW_SKILL")));
                    }
                }
                return sb.ToString();
            }
        }

        /// <summary>
        /// Per-body-part injury states. RefreshInjuryFatal adds 1 to InjuryScore for each _s entry
        /// and 2 for each _b entry.
        /// </summary>
        public enum INJURY : int
        {
            none = 0,
            body_s,
            body_b,
            arm_s,
            arm_b,
            leg_s,
            leg_b,
            eye_s,
            eye_b,
        }

        #endregion

        #region constant

        public const int MAX_EQUIP = 6;
        public const int MAX_GLADIA = 4;
        public const int MAX_SKILL = 5;

        /// <summary>
        /// Used whenever the server sends a FatigueMax of zero or less.
        /// </summary>
        public const int MAX_FATIGUE_DEFAULT = 120;
        public const int FATIGUE_PER_SPHERE = 6;
        public const int MAX_STAT = 4;
        /// <summary>
        /// At most this many entries are read from the server Injury array, one per body-part
        /// index.
        /// </summary>
        public const int MAX_INJURY = 4;
        /// <summary>
        /// isInjuryFatal is true once InjuryScore reaches this value, and the injured images are
        /// then used.
        /// </summary>
        public const int INJURY_FATAL = 3;

        #endregion

        #region variable

        int _Tier;
        public long Id;
        public long Exp;
        public long Exp_Min;
        public long Exp_Max;
        public int Level;
        public int MaxLevel;
        public int SlotCount;
        public int MaxSlotCount;
        public int GladiaCount = 1;
        public CaGameLib.CONSTANT.ATTACK_TYPE AttackType;
        /// <summary>
        /// Fixed-length slots. Slot i is filled from server skill key i+1, and an empty slot stays
        /// null.
        /// </summary>
        public CAUO_Agent_Skill[] skills = new CAUO_Agent_Skill[MAX_SKILL];
        public long ShipId;
        public int ShipSlotNo;
        public bool IsSenator;
        public string Comment;
        public int Fatigue;
        public int FatigueMax;
        public int RawDps;
        public int RawDef;
        public int RawHp;
        public int RawTech;
        /// <summary>
        /// The agent's own stats as sent by the server; RefreshStatTotal starts its total from a
        /// clone of this.
        /// </summary>
        public CAEquipStat stat_pure = new CAEquipStat();
        public long TotalScore;
        /// <summary>
        /// A null value means stat_total must rebuild on its next read.
        /// </summary>
        CAEquipStat _stat_total = null;
        public List<AddStatRequire> AddableStat;
        public string NameAgent;
        public string ImgName;
        public CAOP_Acting acting;
        public CAOP_Transport transport;
        public List<INJURY> injury;
        /// <summary>
        /// Set by SetFromServerJS on a level-up and emptied by GetLvUpInfoAndClear.
        /// </summary>
        InfoPrevLvUp _info_prev_lv_up = null;
        
        #endregion

        #region constructor

        CAUO_Agent(CACFG_Agent con) : base(con)
        {
            _type = TYPE.AGENT;
        }

        /// <summary>
        /// Returns null when the tID has no row in the agent config table, so callers must check
        /// the result.
        /// </summary>
        public static CAUO_Agent New(string s_tID)
        {
            var con = CACFG_Agent.table.GetRow(s_tID);
            if(con == null)
            {
                return null;
            }
            return new CAUO_Agent(con);
        }

        #endregion

        #region abstract

        public CACFG_Agent config
        {
            get { return (CACFG_Agent)_config; }
        }

        public override int Tier
        {
            get { return _Tier; }
        }

        public bool IsUnique
        {
            get { return config.IsUnique; }
        }

        /// <summary>
        /// Gives progress within the current level's experience range, capped at 1. For example,
        /// Min 100, Max 200 and Exp 150 gives 0.5. An empty range gives 1, and Exp below Min is not
        /// clamped at 0.
        /// </summary>
        public float Exp_rate
        {
            get
            {
                return Exp_Max - Exp_Min == 0 ? 1f :
                    Math.Min((float)((double)(Exp - Exp_Min) / (Exp_Max - Exp_Min)), 1f);
            }
        }

        #endregion

        #region method

        public CAUO_Agent_Skill GetSkillAt(int idx)
        {
            // Returns null for a null array or an out-of-range index instead of throwing.
            return skills == null || idx < 0 || idx >= skills.Length ? null : skills[idx];
        }

        public CAUO_Agent_Skill skill_manager
        {
            get
            {
                return skills == null ? null :
                    Array.Find(skills, sk => sk != null && sk.sk_type == CASkillType.manager);
            }
        }

        public bool isNeedMedical
        {
            get
            {
                // True whenever Fatigue is below FatigueMax.
                return Fatigue < FatigueMax; 
            }
        }

        public int baseStatTotal
        {
            get
            {
                return RawDps + RawDef + RawHp + RawTech;
            }
        }

        /// <summary>
        /// Price of unlocking the next equipment slot. SetFromServerJS sets it to null once
        /// SlotCount reaches MaxSlotCount.
        /// </summary>
        public ServerData.CASD_Require req_equip_slot {
            get;
            private set;
        }

        #endregion

        #region stat_total

        public CAEquipStat stat_total
        {
            get
            {
                // Builds the cache on first access and reuses it until ClearStatTotal runs. If
                // stat_pure is null, the result can remain null.
                if (_stat_total == null)
                {
                    RefreshStatTotal();
                }
                return _stat_total;
            }
        }

        /// <summary>
        /// Rebuilds the total from stat_pure. If the haven for Id_Haven is not found, the total
        /// holds only the pure stats. Otherwise it adds each item and gladia the haven reports as
        /// attached to this agent's Id.
        /// </summary>
        public void RefreshStatTotal()
        {
            if (stat_pure == null)
            {
                return;
            }
            _stat_total = stat_pure.Clone();

            var hv = CAPlay.GetHaven(Id_Haven);
            if (hv == null)
            {
                return;
            }
            var ar_it = hv.GetItemsEquipInAgent(Id);
            for(int i = ar_it.Count - 1; i >= 0; i--)
            {
                _stat_total.Add(ar_it[i].stat_total);
            }
            var ar_gl = hv.GetGladiasInAgent(Id);
            for(int i = ar_gl.Count - 1; i >= 0; i--)
            {
                _stat_total.Add(ar_gl[i].stat_total);
            }
        }

        /// <summary>
        /// Makes the next stat_total read run RefreshStatTotal again.
        /// </summary>
        public void ClearStatTotal()
        {
            _stat_total = null;
        }

        #endregion

        #region image

        public string NameAgentFull
        {
            get
            {
                // Formats the name as "NameAgent, SubName", with the sub-name taken from the
                // config row.
                return string.Format("{0}, {1}", NameAgent, config.SubName);
            }
        }

        public override string Name
        {
            get
            {
                return NameAgent;
            }
        }

        public string ImgName_Display
        {
            get
            {
                // Uses the injury image name only while isInjuryFatal is true.
                return isInjuryFatal ? ImgName_Display_Injury : ImgName_Display_NoInjury;
        }
        }

        public string ImgName_Display_NoInjury
        {
            get
            {
                // Falls back to the config image name when the server sent no ImgName or an empty
                // one.
                return ImgName == null || ImgName.Length <= 0 ?
                        config.ImgName : ImgName;
            }
        }

        public string ImgName_Display_Injury
        {
            get
            {
                return string.Format("{0}_injury", ImgName_Display_NoInjury);
            }
        }

        public string ImgPath
        {
            get
            {
                // For a fatal injury, the injury image is used only if its file exists on disk.
                // Otherwise the path of the normal png image is returned.
                if (isInjuryFatal)
                {
                    var s_path_in = CAPath.GetPathFullBigImage(ImgName_Display_Injury, "png");
                    if(!string.IsNullOrEmpty(s_path_in) && System.IO.File.Exists(s_path_in))
                    {
                        return s_path_in;
                    }
                }
                return CAPath.GetPathFullBigImage(ImgName_Display_NoInjury, "png");
            }
        }

        public string ImgPathThumb
        {
            get
            {
                // Works the same way as ImgPath, but for jpg thumbnails.
                if (isInjuryFatal)
                {
                    var s_path_th_ij = CAPath.GetPathFullThumb(ImgName_Display_Injury, "jpg");
                    if (!string.IsNullOrEmpty(s_path_th_ij) && System.IO.File.Exists(s_path_th_ij))
                    {
                        return s_path_th_ij;
                    }
                }
                return CAPath.GetPathFullThumb(ImgName_Display_NoInjury, "jpg");
            }
        }

        #endregion

        #region service

        public bool isActing
        {
            get
            {
                return acting != null;
            }
        }

        public bool isTransport
        {
            get
            {
                return transport != null;
            }
        }

        /// <summary>
        /// Only RefreshInjuryFatal writes this value, so it reflects the injury list as of the last
        /// refresh.
        /// </summary>
        public int InjuryScore
        {
            get;
            private set;
        }

        public bool isInjuryFatal
        {
            get
            {
                return InjuryScore >= INJURY_FATAL;
            }
        }

        public bool hasInjury
        {
            get
            {
                return InjuryScore > 0;
            }
        }

        /// <summary>
        /// Sums a weight per injury entry and starts from zero each call; a null list scores 0. For
        /// example, arm_s plus leg_b gives 1 + 2 = 3, which reaches INJURY_FATAL.
        /// </summary>
        public void RefreshInjuryFatal()
        {
            InjuryScore = 0;
            
            if (injury == null)
            {
                return;
            }
            for(int i = 0, imax = injury.Count; i < imax; i++)
            {
                switch(injury[i])
                {
                    case INJURY.arm_s:  InjuryScore++;    break;
                    case INJURY.leg_s:  InjuryScore++;    break;
                    case INJURY.eye_s:  InjuryScore++;    break;
                    case INJURY.body_s: InjuryScore++;    break;
                    case INJURY.arm_b:  InjuryScore += 2; break;
                    case INJURY.leg_b:  InjuryScore += 2; break;
                    case INJURY.eye_b:  InjuryScore += 2; break;
                    case INJURY.body_b: InjuryScore += 2; break;
                    default: break;
                }
            }
        }


        /// <summary>
        /// Index order is 0 Dps, 1 Def, 2 Hp and 3 Tech. Any other index returns 0.
        /// </summary>
        public int GetBaseStatAt(int idx)
        {
            switch(idx)
            {
                case 0: return RawDps;
                case 1: return RawDef;
                case 2: return RawHp;
                case 3: return RawTech;
                default: return 0;
            }
        }

        #endregion
        #region override : CAUO
        #endregion

        #region override : CAUC

        public override void SetFromServerJS(JToken js, List<GEvent> event_record)
        {
            base.SetFromServerJS(js, event_record);
            GJSConvert.To(ref _Tier, js, "Tier", false);
            GJSConvert.To(ref Id, js, "Id", false);
            // The old level is kept here to detect a level-up after the new value is read.
            var i_lv_prev = Level;
            GJSConvert.To(ref Level, js, "Level", false);
            // A previous level of 0 means a first load, so no level-up summary is made then. The
            // snapshot must be taken here, before the raw stats and skills below are overwritten,
            // or it would hold the new values.
            var b_lv_up = i_lv_prev > 0 && Level > i_lv_prev;
            if(b_lv_up)
            {
                _info_prev_lv_up = new InfoPrevLvUp(this, i_lv_prev);
            }
            GJSConvert.To(ref Exp, js, "Exp", false);
            // The experience bounds come from the nested ExpRange object.
            GJSConvert.To(ref Exp_Min, js["ExpRange"], "Min", false);
            GJSConvert.To(ref Exp_Max, js["ExpRange"], "Max", false);
            GJSConvert.To(ref MaxLevel, js, "MaxLevel", false);
            GJSConvert.To(ref SlotCount, js, "SlotCount", false);
            GJSConvert.To(ref MaxSlotCount, js, "MaxSlotCount", false);
            GJSConvert.To(ref GladiaCount, js, "GladiaCount", false);
            if(GJSConvert.Has(js, "AttackType"))
            {
                AttackType = GJSConvert.To<CaGameLib.CONSTANT.ATTACK_TYPE>(js, "AttackType", ' ');
            }
            if (GJSConvert.Has(js, "Skill"))
            {
                var js_sk = GJSConvert.GetToken(js, "Skill");
                // Skill keys "1" to "5" map to slots 0 to 4. A missing key or an unknown Tid skips
                // the slot and leaves its previous content in place.
                for (int i = 0; i < MAX_SKILL; ++i)
                {
                    var js_one = GJSConvert.GetToken(js_sk, (i + 1).ToString());
                    if(js_one == null)
                    {
                        continue;
                    }
                    var s_tid = GJSConvert.To<string>(js_one, "Tid", ' ');
                    var i_lv_re = GJSConvert.To<int>(js_one, "RequireLevel", ' ');
                    var sk = CACFG_Skill.Get(s_tid);
                    if(sk == null)
                    {
                        continue;
                    }
                    skills[i] = CAUO_Agent_Skill.New(this, sk, i_lv_re);
                }
            }
            GJSConvert.To(ref ShipId, js, "ShipId", false);
            GJSConvert.To(ref ShipSlotNo, js, "ShipSlotNo", false);
            GJSConvert.To(ref IsSenator, js, "IsSenator", false);
            GJSConvert.To(ref Comment, js, "Comment", false);
            GJSConvert.To(ref Fatigue, js, "Fatigue", false);
            GJSConvert.To(ref FatigueMax, js, "FatigueMax", false);
            // A zero or negative FatigueMax is replaced so that the isNeedMedical comparison has a
            // positive maximum.
            if(FatigueMax <= 0)
            {
                FatigueMax = MAX_FATIGUE_DEFAULT;
            }
            GJSConvert.To(ref RawDps, js, "RawDps", false);
            GJSConvert.To(ref RawDef, js, "RawDef", false);
            GJSConvert.To(ref RawHp, js, "RawHp", false);
            GJSConvert.To(ref RawTech, js, "RawTech", false);

            GJSConvert.To(ref stat_pure.Dps, js, "Dps", false);
            GJSConvert.To(ref stat_pure.Def, js, "Def", false);
            GJSConvert.To(ref stat_pure.Hp, js, "Hp", false);
            GJSConvert.To(ref stat_pure.Tech, js, "Tech", false);
            if (GJSConvert.Has(js, "StatusTough"))
            {
                int[] Tough = GJSConvert.ToIntArray(js, "StatusTough", ' ');
                stat_pure.tough.Parse(Tough);
            }

            if (GJSConvert.Has(js, "AttrDef"))
            {
                int[] AttrDef = GJSConvert.ToIntArray(js, "AttrDef", ' ');
                stat_pure.DefAttr.Parse(AttrDef);
            }
            // Movespeed and Weight come from the config row rather than from the server.
            stat_pure.Movespeed = config.Movespeed;
            stat_pure.Weight = config.Weight;
            // The list is rebuilt whenever the key is present. Each property name is parsed as an
            // ACTOR_STAT, and its value object supplies the material tID (Key) and count (Value).
            // Entries whose tID has no config are dropped.
            if (GJSConvert.Has(js, "AddableStat"))
            {
                if(AddableStat == null)
                {
                    AddableStat = new List<AddStatRequire>();
                }
                AddableStat.Clear();
                var js_obj = GJSConvert.GetObject(js, "AddableStat");
                if (js_obj != null)
                {
                    foreach(var kv in js_obj)
                    {
                        var actst = GString.StringToEnum<CaGameLib.CONSTANT.ACTOR_STAT>(kv.Key);
                        var js_one = GJSConvert.GetObject(kv.Value);
                        if(js_one == null)
                        {
                            continue;
                        }
                        var s_tID = GJSConvert.To<string>(js_one, "Key", ' ');
                        var cnt = GJSConvert.To<int>(js_one, "Value", ' ');
                        var con = CACFG.GetConfig(s_tID);
                        if(con == null)
                        {
                            continue;
                        }
                        var req = new AddStatRequire(actst, s_tID, cnt);
                        AddableStat.Add(req);
                    }
                }
            }
            GJSConvert.To(ref stat_pure.Score, js, "Score", false);
            GJSConvert.To(ref TotalScore, js, "TotalScore", false);
            GJSConvert.To(ref NameAgent, js, "Name", false);
            GJSConvert.To(ref ImgName, js, "ImgName", false);

            if (GJSConvert.Has(js, "Injury"))
            {
                var ar_inj = GJSConvert.ToEnumArray<CaGameLib.CONSTANT.AGENT_INJURY>(js, "Injury", ' ');
                if(ar_inj != null)
                {
                    if(injury != null)
                    {
                        injury.Clear();
                    }
                    else
                    {
                        injury = new List<INJURY>();
                    }
                    // The array index is the body part, cast to AGENT_BODY. E1_SERIOUS maps to the
                    // _s variant, and any other non-none value maps to the _b variant. An index
                    // that matches no body part stays none and is skipped.
                    for(int i = 0; i < MAX_INJURY; ++i)
                    {
                        if(i >= ar_inj.Length)
                        {
                            break;
                        }
                        var eInjury = ar_inj[i];

                        if (eInjury == CaGameLib.CONSTANT.AGENT_INJURY.E0_NONE)
                        {
                            continue;
                        }
                        var inj = INJURY.none;
                        switch((CaGameLib.CONSTANT.AGENT_BODY)i)
                        {
                            case CaGameLib.CONSTANT.AGENT_BODY.E1_TRUNK: inj = eInjury == (CaGameLib.CONSTANT.AGENT_INJURY.E1_SERIOUS) ? INJURY.body_s : INJURY.body_b; break;
                            case CaGameLib.CONSTANT.AGENT_BODY.E2_ARM:  inj = eInjury == (CaGameLib.CONSTANT.AGENT_INJURY.E1_SERIOUS) ? INJURY.arm_s  : INJURY.arm_b; break;
                            case CaGameLib.CONSTANT.AGENT_BODY.E3_LEG:  inj = eInjury == (CaGameLib.CONSTANT.AGENT_INJURY.E1_SERIOUS) ? INJURY.leg_s  : INJURY.leg_b; break;
                            case CaGameLib.CONSTANT.AGENT_BODY.E0_HEAD: inj = eInjury == (CaGameLib.CONSTANT.AGENT_INJURY.E1_SERIOUS) ? INJURY.eye_s  : INJURY.eye_b; break;
                        }
                        if(inj == INJURY.none)
                        {
                            continue;
                        }
                        injury.Add(inj);
                    }
                }
                // InjuryScore is recomputed only when the Injury key is present. If the array is
                // null, the existing list is kept and rescored.
                RefreshInjuryFatal();
            }

            // The unlock price is read only while slots remain locked. If the server omits it, the
            // previous req_equip_slot is kept.
            if(SlotCount < MaxSlotCount)
            {
                var js_ue_load = GJSConvert.GetObject(js, "UnLockSlotPrice");
                var ue_load = js_ue_load == null ? null : new ServerData.CASD_Require(js_ue_load);
                if (ue_load != null)
                {
                    this.req_equip_slot = ue_load;
                }
            }
            else
            {
                this.req_equip_slot = null;
            }
        }

        #endregion
        #region member

        /// <summary>
        /// Returns the first requirement for the stat, or null if AddableStat was never loaded or
        /// has no entry for it.
        /// </summary>
        public AddStatRequire GetStatUpRequire(CaGameLib.CONSTANT.ACTOR_STAT acts)
        {
            if(AddableStat == null)
            {
                return null;
            }
            return AddableStat.Find(a => a.stat == acts);
        }

        public bool CheckBuildManagable(BUILD_TGROUP tgroup_Build)
        {
            // Only skills unlocked at the current Level count. The method returns true as soon as
            // one manager skill lists the building group in its BuildingGroup array.
            foreach(var sk in skills)
            {
                if(sk == null || sk.lv > Level)
                {
                    continue;
                }
                if(!(sk.sk is CACFG_Skill_Manager))
                {
                    continue;
                }
                var con = (CACFG_Skill_Manager)sk.sk;
                if(con.BuildingGroup == null)
                {
                    continue;
                }
                if(Array.IndexOf(con.BuildingGroup, tgroup_Build) >= 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the level-up snapshot once; later calls get null until the next level-up.
        /// </summary>
        public InfoPrevLvUp GetLvUpInfoAndClear()
        {
            var info = _info_prev_lv_up;
            _info_prev_lv_up = null;
            return info;
        }

        public int LastStatToughStiff
        {
            get
            {
                // Ranges not listed keep a multiplier of 1. For example, Level 10, stiff 5 and
                // E3_LONG give (5 + 10 + 5) × 4 = 80.
                var mul = 1;
                switch(config.Range)
                {
                    case CaGameLib.CONSTANT.ATTACK_RANGE.MELEE:   mul = 1; break;
                    case CaGameLib.CONSTANT.ATTACK_RANGE.E3_LONG:     mul = 4; break;
                    case CaGameLib.CONSTANT.ATTACK_RANGE.E2_MIDDLE:  mul = 3; break;
                    case CaGameLib.CONSTANT.ATTACK_RANGE.ASSAULT: mul = 1; break;
                    case CaGameLib.CONSTANT.ATTACK_RANGE.ZONE:    mul = 1; break;
                }
                return (5 + Level + stat_total.tough.stiff) * mul;
            }
        }

        public double LastStatToughRegist
        {
            get
            {
                // Level 0 gives 0 to avoid dividing by zero. Otherwise the result is regist / 10 /
                // Level, capped at 0.5; for example, regist 20 at Level 10 gives 0.2.
                return Level == 0 ? 0.0 :
                    Math.Min(0.5, stat_total.tough.regist / 10.0 / (double)Level);
            }
        }

        public double LastStatDamageReduce
        {
            get
            {
                // The divisor grows with level as 1.2^(Level/20 − 1), which equals 1 at Level 20.
                // There, Def 400 gives 400 / 400 × 0.6 = 0.6, and the cap is 0.7.
                var _def = Math.Pow(1.2, (double)Level / 20.0 - 1.0);
                return Math.Min(0.7, stat_total.Def / (400 * _def) * 0.6);
            }
        }

        public double LastStatCriAttack
        {
            get
            {
                // Uses the same level scaling as damage reduction, but capped at 0.6.
                var _def = Math.Pow(1.2, (double)Level / 20.0 - 1.0);
                return Math.Min(0.6, stat_total.CriAtk / (400 * _def) * 0.6);
            }
        }

        public double LastStatCriSkill
        {
            get
            {
                // Uses the same level scaling as damage reduction, but capped at 0.6.
                var _def = Math.Pow(1.2, (double)Level / 20.0 - 1.0);
                return Math.Min(0.6, stat_total.CriSkill / (400 * _def) * 0.6);
            }
        }

        public int LastStatEvade
        {
            get
            {
                // For example, Weight 3 gives 50 × 4 = 200. A Weight above 7 gives a negative
                // value.
                return 50 * (7 - stat_total.Weight);
            }
        }

        #endregion
    }
}
