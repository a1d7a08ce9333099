/*
 * Fills a ViewTextList with an agent's profile and combat stats as coloured title/value pairs. New
 * creates the view from its prefab path and calls Refresh. Refresh clears the list and re-adds
 * fixed sections in this order: gender and tribe, base stats, attack, attribute defence, then
 * defence. Titles are wrapped in [RRGGBB]...[-] colour tags. GetStatColor and GetStatString
 * compare a stat's pure value with its total so that gains and losses show in different colours.
 */
using System.Text;
using Zenbenia.Unity;

namespace CA.UI {
    public static class ViewAgentInfo {
        private const string TEXTCOLOR_SUBTITLE = "AAAAAA";
        private const string TEXTCOLOR_LINE_TITLE = "7EF4FF";

        public static ViewTextList New(CAUO_Agent ag, UnityEngine.Transform parent) {
            var view = GMonoBehaviour.New<ViewTextList>("Scenes/Sim/View/ViewTextList", parent, null);
            Refresh(view, ag);
            return view;
        }

        public static void Refresh(ViewTextList view, CAUO_Agent ag) {
            // A null agent or view leaves the view unchanged.
            if(ag == null || view == null) {
                return;
            }

            view.title = CAText.Get("TITLE_AGENT_INFO", ag.NameAgentFull);
            view.text_no_list = string.Empty;
            // The old lines are cleared first, so calling Refresh again does not append duplicate
            // rows.
            view.ClearLines();

            var cTribe = CACFG_Tribe.Get(ag.config.TribeTid);
            // Shows "??" when no tribe config matches the agent's TribeTid.
            string sTribe = cTribe != null ? cTribe.Name : "??";

            AddLine(view, CAText.Get("GENDER"), CAG.GetGenderText(ag.config.Gender), CAText.Get("TRIBE"), sTribe);

            AddSubTitle(view, string.Format("{0} ({1} {2})",
                CAText.Get("AGENT_BASE_STAT"), CAText.Get("SUM"), ag.baseStatTotal.ToString()
            ));
            // GetBaseStatAt indices 0 to 3 pair with the ATK, DEF, HP and TECH labels in that
            // order.
            AddLine(view, CAText.Get("AGENT_BASE_STAT_NAME_ATK"), ag.GetBaseStatAt(0), CAText.Get("AGENT_BASE_STAT_NAME_DEF"), ag.GetBaseStatAt(1));
            AddLine(view, CAText.Get("AGENT_BASE_STAT_NAME_HP"), ag.GetBaseStatAt(2), CAText.Get("AGENT_BASE_STAT_NAME_TECH"), ag.GetBaseStatAt(3));

            AddSubTitle(view, CAText.Get("AGENT_STATS_IN_BATTLE_ATK"));
            AddLine(view, CAText.Get("EQStat.dps"), GetStatString(ag.stat_pure.Dps, ag.stat_total.Dps));
            AddLine(view, CAText.Get("EQStat.tech"), GetStatString(ag.stat_pure.Tech, ag.stat_total.Tech));

            AddSubTitle(view, CAText.Get("AGENT_STATS_IN_BATTLE_ATTRDEF"));
            AddLine(view, CAText.Get("CONSTANT.ATTACK_TYPE.E1_BEAT"), ag.stat_total.DefAttr.s0_strike, CAText.Get("CONSTANT.ATTACK_TYPE.E2_CHOP"), ag.stat_total.DefAttr.s1_slash);
            AddLine(view, CAText.Get("CONSTANT.ATTACK_TYPE.E3_FIRE"), ag.stat_total.DefAttr.s2_fire, CAText.Get("CONSTANT.ATTACK_TYPE.E4_ICE"), ag.stat_total.DefAttr.s3_ice);
            // The lightning row gets an empty right-hand pair to keep the two-column layout, so
            // holy and dark share the next row.
            AddLine(view, CAText.Get("CONSTANT.ATTACK_TYPE.E5_LIGHTNING"), ag.stat_total.DefAttr.s4_lightning, string.Empty, string.Empty);
            AddLine(view, CAText.Get("CONSTANT.ATTACK_TYPE.E6_HOLY"), ag.stat_total.DefAttr.s5_divine, CAText.Get("CONSTANT.ATTACK_TYPE.E7_DARK"), ag.stat_total.DefAttr.s6_dark);

            AddSubTitle(view, CAText.Get("AGENT_STATS_IN_BATTLE_DEF"));
            AddLine(view, CAText.Get("EQStat.def"), GetStatString(ag.stat_pure.Def, ag.stat_total.Def));
            // The colour here follows Def pure versus total, not the reduction value. The fraction
            // is shown as a percent with two decimals, e.g. 0.1234 becomes "12.34%".
            AddLine(view, CAText.Get("AGENT_INFO_DMG_REDUCE"),
                GetStatColor(ag.stat_pure.Def, ag.stat_total.Def, true) + string.Format("{0:F2}%", ag.LastStatDamageReduce * 100d)
            );
            // Critical rates get no colour prefix because they have no pure/total pair to compare.
            AddLine(view, CAText.Get("AGENT_INFO_CRI_ATK"), string.Format("{0:F2}%", ag.LastStatCriAttack * 100d));
            AddLine(view, CAText.Get("AGENT_INFO_CRI_SK"), string.Format("{0:F2}%", ag.LastStatCriSkill * 100d));
            AddLine(view, CAText.Get("EQStat.hp"), GetStatString(ag.stat_pure.Hp, ag.stat_total.Hp));

            AddLine(view, CAText.Get("EQStat.weight"),
                GetStatColor(ag.stat_pure.Weight, ag.stat_total.Weight) + CAG.GetWeightText(ag.stat_total.Weight)
            );

            // Passing false marks weight as worse when higher. For example, pure 10 and total 15
            // gives "[FF5555]", so the evade value turns red when gear adds weight.
            AddLine(view, CAText.Get("AGENT_INFO_EVADE"),
                GetStatColor(ag.stat_pure.Weight, ag.stat_total.Weight, false) + ag.LastStatEvade
            );
            AddLine(view, CAText.Get("AGENT_INFO_TOUGH_STIFF"),
                GetStatColor(ag.stat_pure.tough.stiff, ag.stat_total.tough.stiff) + ag.LastStatToughStiff
            );
            AddLine(view, CAText.Get("AGENT_INFO_TOUGH_REGIST"),
                GetStatColor(ag.stat_pure.tough.regist, ag.stat_total.tough.regist)
                    + string.Format("{0:F2}%", ag.LastStatToughRegist * 100d)
            );

            // Called once, after every line has been added.
            view.RefreshList(true);
        }

        public static void AddSubTitle(ViewTextList view, string s, string s_text = "") {
            // The second column is coloured only when s_text is non-empty; otherwise it is an
            // empty string.
            view.AddLine(string.Format("[{0}]{1}[-]", TEXTCOLOR_SUBTITLE, s),
                string.IsNullOrEmpty(s_text) ? string.Empty : string.Format("[{0}]{1}[-]", TEXTCOLOR_SUBTITLE, s_text)
            );
        }

        public static void AddLine(ViewTextList view, object s_title, object s_text) {
            view.AddLine(string.Format("[{0}]{1}[-]", TEXTCOLOR_LINE_TITLE, s_title), s_text);
        }

        public static void AddLine(ViewTextList view, object s_title_1, object s_text_1, object s_title_2, object s_text_2) {
            view.AddLine(string.Format("[{0}]{1}[-]", TEXTCOLOR_LINE_TITLE, s_title_1), s_text_1,
                string.Format("[{0}]{1}[-]", TEXTCOLOR_LINE_TITLE, s_title_2), s_text_2
            );
        }

        /// <summary>
        /// Returns an opening colour tag with no closing "[-]". For example, pure 10 and total 12
        /// with bMoreIsBetter true gives green "[55FF55]". Equal values return an empty string, so
        /// the text keeps its default colour.
        /// </summary>
        static string GetStatColor(int i_pure, int i_total, bool bMoreIsBetter = true) {
            if (i_pure < i_total) {
                return bMoreIsBetter ? "[55FF55]" : "[FF5555]";
            }
            else if (i_pure > i_total) {
                return bMoreIsBetter ? "[FF5555]" : "[55FF55]";
            }
            return string.Empty;
        }

        static string GetStatString(int i_pure, int i_total) {
            // An unchanged stat is shown as a plain number with no breakdown.
            if(i_total == i_pure) {
                return i_total.ToString();
            }

            var s = new StringBuilder();
            s.Append("[A0A0A0]");
            s.Append(i_pure);
            s.Append("[-] ");
            // A gain gets an explicit "+" in blue. A loss gets light red, and the minus sign comes
            // from the negative difference. For example, pure 100 and total 120 gives
            // "[A0A0A0]100[-] [22AAFF]+20[-][A0A0A0] =[-] [55FF55]120".
            s.Append(i_total > i_pure ? "[22AAFF]+" : "[FF8888]");
            s.Append(i_total - i_pure);
            s.Append("[-][A0A0A0] =[-] ");
            s.Append(GetStatColor(i_pure, i_total));
            s.Append(i_total);
            return s.ToString();
        }
    }
}
