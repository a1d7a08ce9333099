/*
 * Turns game values into display text: it abbreviates large numbers, formats durations in three
 * styles, maps game enums and building-group keys to localized strings, and classifies resource
 * item types. Both FormatTime overloads first call InitStringsForTime, which looks up the unit
 * words once and stores them, with the colored format templates built from them, in static fields
 * that later calls reuse. FormatTimeSimple and FormatNum build their text directly and do not
 * touch that cache. Most lookups are a switch over an enum that returns a CAText string for each
 * listed value and a fixed fallback otherwise. That fallback is null in some methods, an empty
 * string in others, and E0_HEAD in InjuryToEnum.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace CA
{
    public static class CAG
    {
        #region US

        static Dictionary<string, int> arx;

        /// <summary>
        /// Below one million the full value is shown with group separators from the current
        /// culture's "n0" format. Larger values are cut, not rounded, to a whole part and two fixed
        /// decimal digits. For example 1,234,567 gives 1 and 234567 / 10000 = 23, so "1.23M", and
        /// 2,500,000,000 gives "2.50G". From one trillion up only the whole part remains, so 1.9
        /// trillion prints "1T". The sign is added separately, so -1,234,567 prints "-1.23M".
        /// Math.Abs throws OverflowException for long.MinValue.
        /// </summary>
        public static string FormatNum(long a)
        {
            long absVal = System.Math.Abs(a);

            if (absVal < 1000000) //1 Mil. 미만
            {
                return string.Format("{0}{1}", a < 0 ? "-" : string.Empty, absVal.ToString("n0"));
            }
            else if (absVal < 1000000000) //1 Bil. 미만
            {
                return string.Format("{0}{1}.{2}M", a < 0 ? "-" : string.Empty,
                                    absVal / 1000000,
                                    (absVal % 1000000 / 10000).ToString("00"));
            }
            else if (absVal < 1000000000000) //1 Tri. 미만
            {
                return string.Format("{0}{1}.{2}G", a < 0 ? "-" : string.Empty,
                                    absVal / 1000000000,
                                    (absVal % 1000000000 / 10000000).ToString("00"));
            }
            else
            {
                return string.Format("{0}{1}T", a < 0 ? "-" : string.Empty,
                                    absVal / 1000000000000);
            }
        }

        /// <summary>
        /// The unit words are cached here and filled once by InitStringsForTime. The _sec field
        /// doubles as the "already initialized" flag.
        /// </summary>
        private static string __cache_time_string_sec = null;
        private static string __cache_time_string_min = null;
        private static string __cache_time_string_hour = null;
        private static string __cache_time_string_day = null;

        /// <summary>
        /// This is the text returned for a zero or negative TimeSpan: the digit 0 followed by the
        /// seconds word.
        /// </summary>
        private static string __cache_time_string_0sec = null;

        /// <summary>
        /// These templates take {0} = color hex and {1}/{2} = the numbers. Each number is wrapped
        /// as [color]n[-] and followed by its unit word, with a space between the two parts.
        /// </summary>
        private static string __cache_time_string_format_sec = null;
        private static string __cache_time_string_format_min_sec = null;
        private static string __cache_time_string_format_hour_min = null;
        private static string __cache_time_string_format_day_hour = null;

        private static void InitStringsForTime()
        {
            // The cache is filled all at once, so checking one field is enough to skip the
            // rebuild.
            if (__cache_time_string_sec != null)
            { return; }

            __cache_time_string_sec = CAText.Get("TIME_SEC");
            __cache_time_string_min = CAText.Get("TIME_MIN");
            __cache_time_string_hour = CAText.Get("TIME_HOUR");
            __cache_time_string_day = CAText.Get("TIME_DAY");

            __cache_time_string_0sec = string.Format("0{0}", __cache_time_string_sec);

            __cache_time_string_format_sec = "[{0}]{1}[-]" + __cache_time_string_sec;
            __cache_time_string_format_min_sec = "[{0}]{1}[-]" + __cache_time_string_min + " [{0}]{2}[-]" + __cache_time_string_sec;
            __cache_time_string_format_hour_min = "[{0}]{1}[-]" + __cache_time_string_hour + " [{0}]{2}[-]" + __cache_time_string_min;
            __cache_time_string_format_day_hour = "[{0}]{1}[-]" + __cache_time_string_day + " [{0}]{2}[-]" + __cache_time_string_hour;

        }

        /// <summary>
        /// 초 단위로 표현된 시간을 Time Format으로 변경, Full Text 정보로 변경 
        /// 시간 포멧에 대한 색상은 __cache_time_string_format_sec 을 참고 
        /// </summary>
        /// <param name="s_font_color_hex">HEX 색상</param>
        public static string FormatTime(int iSec,
                                        string s_font_color_hex = "99FF00")
        {
            // Only the two largest units are shown. Seconds are dropped from hour-level output and
            // minutes from day-level output, and all divisions truncate. A negative iSec falls
            // into the seconds branch and prints as a negative number.
            InitStringsForTime();

            if (iSec < 60) // Sec
            {
                // The iSec % 60 here has no effect because iSec is already below 60.
                return string.Format(__cache_time_string_format_sec, s_font_color_hex,
                                                                     iSec % 60);
            }
            else if (iSec < 3600) // Min, Sec
            {
                int iSecPart_Sec = iSec % 60;
                // When the seconds part is zero, only the minutes are shown, with the unit glued
                // on and no space. For example 120 gives "[99FF00]2[-]" followed by the minutes
                // word.
                return iSecPart_Sec > 0 ? string.Format(__cache_time_string_format_min_sec, s_font_color_hex,
                                                                                             iSec / 60 % 60,
                                                                                             iSecPart_Sec) :
                                          string.Format("[{0}]{1}[-]{2}", s_font_color_hex,
                                                                          iSec / 60 % 60,
                                                                          __cache_time_string_min);
            }
            else if (iSec < 86400) // Hour, Min
            {
                // From here iSec holds whole minutes, always below 1440. So iSec / 60 is the hour
                // count, and the % 60 never changes it. For example 3660 gives 61 minutes, a
                // minute part of 1 and 1 hour.
                iSec /= 60;
                int iSecPart_Min = iSec % 60;
                return iSecPart_Min > 0 ? string.Format(__cache_time_string_format_hour_min, s_font_color_hex,
                                                                                              iSec / 60 % 60,
                                                                                              iSecPart_Min) :
                                          string.Format("[{0}]{1}[-]{2}", s_font_color_hex,
                                                                          iSec / 60 % 60,
                                                                          __cache_time_string_hour);
            }
            else // Day, Hour
            {
                // From here iSec holds whole hours. For example 90000 s gives 25 h, which is 1 day
                // and 1 hour. 172800 s gives 48 h with an hour part of 0, so only "2" and the day
                // word are shown.
                iSec /= 3600;
                int iSecPart_Hour = iSec % 24;
                return iSecPart_Hour > 0 ? string.Format(__cache_time_string_format_day_hour, s_font_color_hex,
                                                                                              iSec / 24,
                                                                                              iSecPart_Hour) :
                                          string.Format("[{0}]{1}[-]{2}", s_font_color_hex,
                                                                          iSec / 24,
                                                                          __cache_time_string_day);
            }
        }

        /// <summary>
        /// 전투 기록 정보를 표시할 때 사용하는 시간 표기
        /// </summary>
        public static string FormatTime(TimeSpan tsp)
        {
            InitStringsForTime();

            // Unlike the int overload, this one adds no color markup. It also keeps a zero second
            // part, so 1 day 0 hours prints both numbers. Any span of zero or less gives the
            // cached "0" text.
            if (tsp.TotalSeconds <= 0)
            { return __cache_time_string_0sec; }
            else if (tsp.Days > 0)
            { return string.Format("{0}{1} {2}{3}", tsp.Days, __cache_time_string_day, tsp.Hours, __cache_time_string_hour); }
            else if (tsp.Hours > 0)
            { return string.Format("{0}{1} {2}{3}", tsp.Hours, __cache_time_string_hour, tsp.Minutes, __cache_time_string_min); }
            else if (tsp.Minutes > 0)
            { return string.Format("{0}{1} {2}{3}", tsp.Minutes, __cache_time_string_min, tsp.Seconds, __cache_time_string_sec); }
            else
            { return string.Format("{0}{1}", tsp.Seconds, __cache_time_string_sec); }
        }

        /// <summary>
        /// The output uses colons. With hours, minutes and seconds are always two places, and zero
        /// prints "00". Without hours, minutes print as a plain number. For example 3725 gives hour
        /// 1, minutes (3725 - 3600) / 60 = 2, seconds 5, and 125 prints minutes 2 and seconds 5.
        /// The digit padding itself comes from GString.AddString.
        /// </summary>
        public static string FormatTimeSimple(int iSeconds)
        {
            int hour = iSeconds / 3600;
            int minutes = (iSeconds - hour * 3600) / 60;
            int seconds = iSeconds % 60;
            if (0 < hour)
            { return string.Format("{0}:{1}:{2}", hour,
                                                  (minutes <= 0) ? "00" : Zenbenia.Util.GString.AddString(minutes.ToString(), "0", 2, true),
                                                  (seconds <= 0) ? "00" : Zenbenia.Util.GString.AddString(seconds.ToString(), "0", 2, true)); }
            else
            { return string.Format("{0}:{1}", (minutes <= 0) ? 0 : minutes,
                                              (seconds <= 0) ? "00" : Zenbenia.Util.GString.AddString(seconds.ToString(), "0", 2, true)); }
        }

        public static string AltitudeText(int a)
        {
            // Integer division truncates, so 40000 gives "40km" and 999 gives "0km".
            return string.Format("{0}km", a / 1000);
        }

        /// <summary>
        /// True for the four resource kinds in both their refined and _raw forms. GetItemTypeIsRaw
        /// is the subset that holds only the _raw forms.
        /// </summary>
        public static bool GetItemTypeIsRsc(CAItemType t)
        {
            switch (t)
            {
                case CAItemType.rscA:
                case CAItemType.rscB:
                case CAItemType.rscC:
                case CAItemType.rscD:
                case CAItemType.rscA_raw:
                case CAItemType.rscB_raw:
                case CAItemType.rscC_raw:
                case CAItemType.rscD_raw: return true;
            }
            return false;
        }

        public static bool GetItemTypeIsRaw(CAItemType t)
        {
            switch (t)
            {
                case CAItemType.rscA_raw:
                case CAItemType.rscB_raw:
                case CAItemType.rscC_raw:
                case CAItemType.rscD_raw: return true;
            }
            return false;
        }

        /// <summary>
        /// A type not listed gives an empty string. When cfg is given, most types append " - " and
        /// cfg.Name. Agent types instead append SubName, and only when cfg has the matching
        /// subclass, so a mismatched cfg adds nothing.
        /// </summary>
        public static string GetItemTypeText(CAItemType ca_item_type, CACFG_Row cfg = null)
        {
            string s = string.Empty;
            switch (ca_item_type)
            {
                case CAItemType.rscA: s = CAText.Get("NAME_RSC_A"); break;
                case CAItemType.rscB: s = CAText.Get("NAME_RSC_B"); break;
                case CAItemType.rscC: s = CAText.Get("NAME_RSC_C"); break;
                case CAItemType.rscD: s = CAText.Get("NAME_RSC_D"); break;
                case CAItemType.rscA_raw: s = CAText.Get("NAME_RSC_A_RAW"); break;
                case CAItemType.rscB_raw: s = CAText.Get("NAME_RSC_B_RAW"); break;
                case CAItemType.rscC_raw: s = CAText.Get("NAME_RSC_C_RAW"); break;
                case CAItemType.rscD_raw: s = CAText.Get("NAME_RSC_D_RAW"); break;
                case CAItemType.nyang: s = CAText.Get("NAME_NYANG"); break;
                case CAItemType.fatigue: s = CAText.Get("NAME_FATIGUE"); break;
                case CAItemType.sphere: s = CAText.Get("NAME_SPHERE"); break;
                case CAItemType.food: s = CAText.Get("NAME_FOOD"); break;
                case CAItemType.point_fame: s = CAText.Get("NAME_POINT_FAME"); break;
                case CAItemType.point_time: s = CAText.Get("NAME_POINT_TIME"); break;
                case CAItemType.point_challenge: s = CAText.Get("NAME_POINT_CHALLENGE"); break;
                case CAItemType.cocoon: s = CAText.Get("NAME_COCOON") + (cfg != null ? " - " + cfg.Name : string.Empty); break;
                case CAItemType.gladia: s = CAText.Get("NAME_GLADIA") + (cfg != null ? " - " + cfg.Name : string.Empty); break;
                case CAItemType.item_canon: s = CAText.Get("NAME_ITEM_CANON") + (cfg != null ? " - " + cfg.Name : string.Empty); break;
                case CAItemType.item_equip: s = CAText.Get("NAME_ITEM_EQUIP") + (cfg != null ? " - " + cfg.Name : string.Empty); break;
                case CAItemType.item_material: s = CAText.Get("NAME_ITEM_MATERIAL") + (cfg != null ? " - " + cfg.Name : string.Empty); break;
                case CAItemType.item_use: s = CAText.Get("NAME_ITEM_USE") + (cfg != null ? " - " + cfg.Name : string.Empty); break;
                // The agent_group case reads SubName through the group's agent member, not from
                // the group itself.
                case CAItemType.agent: s = CAText.Get("NAME_AGENT") + (cfg != null && cfg is CACFG_Agent ? " - " + ((CACFG_Agent)(cfg)).SubName : string.Empty); break;
                case CAItemType.agent_group: s = CAText.Get("NAME_AGENT_GROUP") + (cfg != null && cfg is CACFG_AgentGroup ? " - " + ((CACFG_AgentGroup)(cfg)).agent.SubName : string.Empty); break;
                case CAItemType.building: s = CAText.Get("NAME_BULDING") + (cfg != null ? " - " + cfg.Name : string.Empty); break;
                case CAItemType.research: s = CAText.Get("NAME_RESEARCH") + (cfg != null ? " - " + cfg.Name : string.Empty); break;
                case CAItemType.ship: s = CAText.Get("NAME_SHIP") + (cfg != null ? " - " + cfg.Name : string.Empty); break;
            }
            return s;
        }

        /// <summary>
        /// An ATTACK_TYPE value outside E1 to E7 returns null, not an empty string. GetRangeText,
        /// GetGenderText, GetShipGroupText and GetChrSizeText behave the same way for their
        /// unlisted values.
        /// </summary>
        public static string GetAttackTypeText(CaGameLib.CONSTANT.ATTACK_TYPE _type)
        {
            string ret_string = null;
            switch (_type)
            {
                case CaGameLib.CONSTANT.ATTACK_TYPE.E1_BEAT: ret_string = CAText.Get("CONSTANT.ATTACK_TYPE.E1_BEAT"); break;
                case CaGameLib.CONSTANT.ATTACK_TYPE.E2_CHOP: ret_string = CAText.Get("CONSTANT.ATTACK_TYPE.E2_CHOP"); break;
                case CaGameLib.CONSTANT.ATTACK_TYPE.E3_FIRE: ret_string = CAText.Get("CONSTANT.ATTACK_TYPE.E3_FIRE"); break;
                case CaGameLib.CONSTANT.ATTACK_TYPE.E4_ICE: ret_string = CAText.Get("CONSTANT.ATTACK_TYPE.E4_ICE"); break;
                case CaGameLib.CONSTANT.ATTACK_TYPE.E5_LIGHTNING: ret_string = CAText.Get("CONSTANT.ATTACK_TYPE.E5_LIGHTNING"); break;
                case CaGameLib.CONSTANT.ATTACK_TYPE.E6_HOLY: ret_string = CAText.Get("CONSTANT.ATTACK_TYPE.E6_HOLY"); break;
                case CaGameLib.CONSTANT.ATTACK_TYPE.E7_DARK: ret_string = CAText.Get("CONSTANT.ATTACK_TYPE.E7_DARK"); break;
            }
            return ret_string;
        }

        public static string GetRangeText(CaGameLib.CONSTANT.ATTACK_RANGE _type)
        {
            string ret_string = null;
            switch (_type)
            {
                case CaGameLib.CONSTANT.ATTACK_RANGE.E1_SHORT: ret_string = CAText.Get("CONSTANT.ATTACK_RANGE.E1_SHORT"); break;
                case CaGameLib.CONSTANT.ATTACK_RANGE.E2_MIDDLE: ret_string = CAText.Get("CONSTANT.ATTACK_RANGE.E2_MIDDLE"); break;
                case CaGameLib.CONSTANT.ATTACK_RANGE.E3_LONG: ret_string = CAText.Get("CONSTANT.ATTACK_RANGE.E3_LONG"); break;
                case CaGameLib.CONSTANT.ATTACK_RANGE.E4_REAR: ret_string = CAText.Get("CONSTANT.ATTACK_RANGE.E4_REAR"); break;
            }
            return ret_string;
        }

        public static string GetGenderText(CaGameLib.CONSTANT.GENDER _type)
        {
            string ret_string = null;
            switch (_type)
            {
                case CaGameLib.CONSTANT.GENDER.MAN: ret_string = CAText.Get("CONSTANT.GENDER.MAN"); break;
                case CaGameLib.CONSTANT.GENDER.WOMAN: ret_string = CAText.Get("CONSTANT.GENDER.WOMAN"); break;
                case CaGameLib.CONSTANT.GENDER.OTHER: ret_string = CAText.Get("CONSTANT.GENDER.OTHER"); break;
            }
            return ret_string;
        }

        public static string GetWeightText(int iWeight)
        {
            // The weight is clamped into 0 to 6 before the key is built. For example -3 gives
            // "Weight.0", 9 gives "Weight.6" and 3 gives "Weight.3".
            if (iWeight <= 0)
            { return CAText.Get("Weight.0"); }
            if (iWeight >= 6)
            { return CAText.Get("Weight.6"); }

            return CAText.Get("Weight." + iWeight);
        }

        /// <summary>
        /// Only sizes 1 to 5 have text; any other number returns null.
        /// </summary>
        public static string GetChrSizeText(int i)
        {
            string s = null;
            switch (i)
            {
                case 1: s = CAText.Get("CHR_SIZE_1"); break;
                case 2: s = CAText.Get("CHR_SIZE_2"); break;
                case 3: s = CAText.Get("CHR_SIZE_3"); break;
                case 4: s = CAText.Get("CHR_SIZE_4"); break;
                case 5: s = CAText.Get("CHR_SIZE_5"); break;
            }
            return s;
        }

        public static string GetShipGroupText(CaGameLib.CONSTANT.SHIP_GROUP _type)
        {
            string ret_string = null;
            switch (_type)
            {
                case CaGameLib.CONSTANT.SHIP_GROUP.ATTACK: ret_string = CAText.Get("CONSTANT.SHIP_GROUP.ATTACK"); break;
                case CaGameLib.CONSTANT.SHIP_GROUP.GATHER: ret_string = CAText.Get("CONSTANT.SHIP_GROUP.GATHER"); break;
            }
            return ret_string;
        }

        public static string GetInjuryText(CAUO_Agent.INJURY inj)
        {
            string ret_string = null;
            switch (inj)
            {
                case CAUO_Agent.INJURY.eye_s: ret_string = CAText.Get("INJURY_EYE_S"); break;
                case CAUO_Agent.INJURY.eye_b: ret_string = CAText.Get("INJURY_EYE_B"); break;
                case CAUO_Agent.INJURY.arm_s: ret_string = CAText.Get("INJURY_ARM_S"); break;
                case CAUO_Agent.INJURY.arm_b: ret_string = CAText.Get("INJURY_ARM_B"); break;
                case CAUO_Agent.INJURY.body_s: ret_string = CAText.Get("INJURY_BODY_S"); break;
                case CAUO_Agent.INJURY.body_b: ret_string = CAText.Get("INJURY_BODY_B"); break;
                case CAUO_Agent.INJURY.leg_s: ret_string = CAText.Get("INJURY_LEG_S"); break;
                case CAUO_Agent.INJURY.leg_b: ret_string = CAText.Get("INJURY_LEG_B"); break;
            }
            // Unlike the other enum lookups here, an unknown injury comes back as an empty string,
            // never null.
            if (ret_string == null)
            { ret_string = string.Empty; }
            return ret_string;
        }

        /// <summary>
        /// Each small and big injury of a body part maps to the same body region. A value not
        /// listed falls back to E0_HEAD, the same result as an eye injury.
        /// </summary>
        public static CaGameLib.CONSTANT.AGENT_BODY InjuryToEnum(CAUO_Agent.INJURY inj)
        {
            switch (inj)
            {
                case CAUO_Agent.INJURY.eye_s:
                case CAUO_Agent.INJURY.eye_b:
                    return CaGameLib.CONSTANT.AGENT_BODY.E0_HEAD;
                case CAUO_Agent.INJURY.body_s:
                case CAUO_Agent.INJURY.body_b:
                    return CaGameLib.CONSTANT.AGENT_BODY.E1_TRUNK;
                case CAUO_Agent.INJURY.arm_s:
                case CAUO_Agent.INJURY.arm_b:
                    return CaGameLib.CONSTANT.AGENT_BODY.E2_ARM;
                case CAUO_Agent.INJURY.leg_s:
                case CAUO_Agent.INJURY.leg_b:
                    return CaGameLib.CONSTANT.AGENT_BODY.E3_LEG;
            }
            return CaGameLib.CONSTANT.AGENT_BODY.E0_HEAD;
        }

        /// <summary>
        /// These groupings overlap. FORGE and WORKSHOP are in WORKABLE and PRODUCE, and DOCKYARD is
        /// in WORKABLE and SHIP. HOUSE, BANK, STORAGE and the four refineries are in both RESOURCE
        /// and ETC.
        /// </summary>
        public static readonly BUILD_TGROUP[] BUILD_TGROUP_WORKABLE = new BUILD_TGROUP[]{ BUILD_TGROUP.HOSPITAL, BUILD_TGROUP.FORGE, BUILD_TGROUP.WORKSHOP,
                                                                                          BUILD_TGROUP.DOCKYARD, BUILD_TGROUP.BUILDER};
        public static readonly BUILD_TGROUP[] BUILD_TGROUP_PRODUCE = new BUILD_TGROUP[] { BUILD_TGROUP.FORGE, BUILD_TGROUP.WORKSHOP };
        public static readonly BUILD_TGROUP[] BUILD_TGROUP_SHIP = new BUILD_TGROUP[] { BUILD_TGROUP.HANGAR, BUILD_TGROUP.DOCKYARD };
        public static readonly BUILD_TGROUP[] BUILD_TGROUP_RESOURCE = new BUILD_TGROUP[]{BUILD_TGROUP.HOUSE, BUILD_TGROUP.BANK, BUILD_TGROUP.STORAGE,
                                                BUILD_TGROUP.REFINERY_A, BUILD_TGROUP.REFINERY_B, BUILD_TGROUP.REFINERY_C, BUILD_TGROUP.REFINERY_D };

        public static readonly BUILD_TGROUP[] BUILD_TGROUP_ETC = new BUILD_TGROUP[] { BUILD_TGROUP.HOL, BUILD_TGROUP.HOUSE, BUILD_TGROUP.POST, BUILD_TGROUP.LAB, BUILD_TGROUP.BANK,
                                                BUILD_TGROUP.STORAGE, BUILD_TGROUP.REFINERY_A, BUILD_TGROUP.REFINERY_B, BUILD_TGROUP.REFINERY_C, BUILD_TGROUP.REFINERY_D };

        /// <summary>
        /// The match is case sensitive and exact, so "Forge" or "refinerya" give NONE. A null
        /// string also reaches the NONE fallback without throwing.
        /// </summary>
        public static BUILD_TGROUP GetBuildTgroup(string s)
        {
            switch (s)
            {
                case "hol": return BUILD_TGROUP.HOL;
                case "hospital": return BUILD_TGROUP.HOSPITAL;
                case "house": return BUILD_TGROUP.HOUSE;
                case "forge": return BUILD_TGROUP.FORGE;
                case "workshop": return BUILD_TGROUP.WORKSHOP;
                case "post": return BUILD_TGROUP.POST;
                case "lab": return BUILD_TGROUP.LAB;
                case "hangar": return BUILD_TGROUP.HANGAR;
                case "dockyard": return BUILD_TGROUP.DOCKYARD;
                case "refineryA": return BUILD_TGROUP.REFINERY_A;
                case "refineryB": return BUILD_TGROUP.REFINERY_B;
                case "refineryC": return BUILD_TGROUP.REFINERY_C;
                case "refineryD": return BUILD_TGROUP.REFINERY_D;
                case "builder": return BUILD_TGROUP.BUILDER;
                case "storage": return BUILD_TGROUP.STORAGE;
                case "bank": return BUILD_TGROUP.BANK;
            }
            return BUILD_TGROUP.NONE;
        }

        /// <summary>
        /// NONE and any other unlisted group give an empty string.
        /// </summary>
        public static string GetBuildTgroupText(BUILD_TGROUP t)
        {
            switch (t)
            {
                case BUILD_TGROUP.HOL: return CAText.Get("BUILD_TGROUP.HOL");
                case BUILD_TGROUP.HOSPITAL: return CAText.Get("BUILD_TGROUP.HOSPITAL");
                case BUILD_TGROUP.HOUSE: return CAText.Get("BUILD_TGROUP.HOUSE");
                case BUILD_TGROUP.FORGE: return CAText.Get("BUILD_TGROUP.FORGE");
                case BUILD_TGROUP.WORKSHOP: return CAText.Get("BUILD_TGROUP.WORKSHOP");
                case BUILD_TGROUP.POST: return CAText.Get("BUILD_TGROUP.POST");
                case BUILD_TGROUP.LAB: return CAText.Get("BUILD_TGROUP.LAB");
                case BUILD_TGROUP.HANGAR: return CAText.Get("BUILD_TGROUP.HANGAR");
                case BUILD_TGROUP.DOCKYARD: return CAText.Get("BUILD_TGROUP.DOCKYARD");
                case BUILD_TGROUP.REFINERY_A: return CAText.Get("BUILD_TGROUP.REFINERY_A");
                case BUILD_TGROUP.REFINERY_B: return CAText.Get("BUILD_TGROUP.REFINERY_B");
                case BUILD_TGROUP.REFINERY_C: return CAText.Get("BUILD_TGROUP.REFINERY_C");
                case BUILD_TGROUP.REFINERY_D: return CAText.Get("BUILD_TGROUP.REFINERY_D");
                case BUILD_TGROUP.BUILDER: return CAText.Get("BUILD_TGROUP.BUILDER");
                case BUILD_TGROUP.STORAGE: return CAText.Get("BUILD_TGROUP.STORAGE");
                case BUILD_TGROUP.BANK: return CAText.Get("BUILD_TGROUP.BANK");
            }
            return string.Empty;
        }

        /// <summary>
        /// The return type is object, but every path returns a string. Stats other than the four
        /// listed give an empty string, and GetAgentBaseStatHelp behaves the same way.
        /// </summary>
        public static object GetAgentBaseStatName(CaGameLib.CONSTANT.ACTOR_STAT st)
        {
            switch (st)
            {
                case CaGameLib.CONSTANT.ACTOR_STAT.DPS: return CAText.Get("AGENT_BASE_STAT_NAME_ATK");
                case CaGameLib.CONSTANT.ACTOR_STAT.DEF: return CAText.Get("AGENT_BASE_STAT_NAME_DEF");
                case CaGameLib.CONSTANT.ACTOR_STAT.HP: return CAText.Get("AGENT_BASE_STAT_NAME_HP");
                case CaGameLib.CONSTANT.ACTOR_STAT.TECH: return CAText.Get("AGENT_BASE_STAT_NAME_TECH");
            }
            return string.Empty;
        }

        public static object GetAgentBaseStatHelp(CaGameLib.CONSTANT.ACTOR_STAT st)
        {
            switch (st)
            {
                case CaGameLib.CONSTANT.ACTOR_STAT.DPS: return CAText.Get("AGENT_BASE_STAT_HELP_ATK");
                case CaGameLib.CONSTANT.ACTOR_STAT.DEF: return CAText.Get("AGENT_BASE_STAT_HELP_DEF");
                case CaGameLib.CONSTANT.ACTOR_STAT.HP: return CAText.Get("AGENT_BASE_STAT_HELP_HP");
                case CaGameLib.CONSTANT.ACTOR_STAT.TECH: return CAText.Get("AGENT_BASE_STAT_HELP_TECH");
            }
            return string.Empty;
        }

        public static string GetShipTypeText(CaGameLib.CONSTANT.SHIP_TYPE t)
        {
            switch (t)
            {
                case CaGameLib.CONSTANT.SHIP_TYPE.BALANCED: return CAText.Get("SHIP_TYPE.BALANCED");
                case CaGameLib.CONSTANT.SHIP_TYPE.ARMED: return CAText.Get("SHIP_TYPE.ARMED");
                case CaGameLib.CONSTANT.SHIP_TYPE.CRUISER: return CAText.Get("SHIP_TYPE.CRUISER");
                case CaGameLib.CONSTANT.SHIP_TYPE.FAST: return CAText.Get("SHIP_TYPE.FAST");
                case CaGameLib.CONSTANT.SHIP_TYPE.SMALL_BOAT: return CAText.Get("SHIP_TYPE.SMALL_BOAT");
                case CaGameLib.CONSTANT.SHIP_TYPE.LARGE_BOAT: return CAText.Get("SHIP_TYPE.LARGE_BOAT");
            }
            return string.Empty;
        }

        /// <summary>
        /// The names are joined with a bare comma and no spaces. A null or empty array gives an
        /// empty string. An unlisted ship type adds an empty entry, so [BALANCED, unlisted] ends in
        /// a trailing comma.
        /// </summary>
        public static string GetShipTypesText(CaGameLib.CONSTANT.SHIP_TYPE[] arr)
        {
            if (arr == null)
            { return string.Empty; }

            StringBuilder sb = new StringBuilder();
            for (int i = 0, imax = arr.Length; i < imax; ++i)
            {
                if (i > 0)
                { sb.Append(","); }
                sb.Append(GetShipTypeText(arr[i]));
            }
            return sb.ToString();
        }
        #endregion
    }
}
