/*
 * Holds a lightweight user record, built from server JSON or from explicit values, along with the
 * user's Elo standing. CreateSimple reads Id, Name, AgentTid and an optional LastDt from a JToken.
 * The Name property falls back to a localized default when the stored name is empty. CAElo is
 * filled separately through Parse or SetGrade, and GetGradeText turns a grade into localized text.
 */
using System;
using UnityEngine;
using CaGameLib;
using Newtonsoft.Json.Linq;
using Zenbenia.Json;

namespace CA {
    public class CAUserSimple :
     Zenbenia.Unity.EventDispatcher 
    {
        public long              Id;
        public string            AgentTid;
        public DateTime          LastDt;
        /// <summary>
        /// True only when the JSON had a "LastDt" key. When it is false, LastDt keeps its default
        /// value, so check this flag before reading LastDt.
        /// </summary>
        public bool              hasLastDt;
        /// <summary>
        /// Starts unranked. Neither CreateSimple overload fills it, so callers populate it through
        /// Parse or SetGrade.
        /// </summary>
        public readonly CAElo    elo = new CAElo();

        protected string _Name = string.Empty;

        public CAUserSimple() {}


        public string Name {
            get {
                return GetName(_Name);
            }
        }

        /// <summary>
        /// Returns s unchanged unless it is null or empty; for example, "" yields the
        /// DEFAULT_NAME_USER text.
        /// </summary>
        public static string GetName(string s)
        {
            return string.IsNullOrEmpty(s) ? CAText.Get("DEFAULT_NAME_USER") : s;
        }

        public bool hasRepreAgent 
        {
            get { return false == System.String.IsNullOrEmpty(AgentTid); }
        }

        public string ImgPathThumb {
            // The thumbnail is derived from AgentTid, not from Id.
            get { return CAPath.GetPathFullThumb(CACFG.GetImgName(AgentTid), "jpg"); }
        }

        static public CAUserSimple 
            CreateSimple(long l_id, string s_name, string s_AgentTid)
        {
            return new CAUserSimple 
            {
                Id = l_id,
                _Name = s_name,
                AgentTid = s_AgentTid,
            };
        }

        static public CAUserSimple CreateSimple(JToken jt)
        {
            // Null input yields null rather than an empty user, so callers must null-check the
            // result.
            if ( null == jt )
                return null;

            var sr = new CAUserSimple();
            sr.Id =        GJSConvert.ToInt64(jt,"Id");
            sr._Name =     GJSConvert.ToString(jt,"Name");
            sr.AgentTid =  GJSConvert.ToString(jt,"AgentTid");
            sr.hasLastDt = GJSConvert.Has(jt,"LastDt");
            if ( sr.hasLastDt )
                CAPlay.ParseServerTime(ref sr.LastDt, jt,"LastDt");

            return sr;
         }

    }

    public class CAElo
    {
        public CaGameLib.CONSTANT.ELO_GRADE      grade = CaGameLib.CONSTANT.ELO_GRADE.E7_UNRANK;
        public int                               grade_sub;
        public long                              point;
        public int                               rank;
        public int                               grade_as_int; // 테이블의 이미지를 얻을때 엉뚱한 Enum값이 되지 않게 유효값 체크용

        

        public CAElo() { }


        static public string GetGradeText(CONSTANT.ELO_GRADE grade, int i_grade_sub=0) {
            string s = String.Empty;
            // A sub-grade of 0 becomes an empty string. For example, DIAMOND with sub-grade 2
            // passes "2", while sub-grade 0 passes "".
            string s_sub = 0 == i_grade_sub ? String.Empty : i_grade_sub.ToString();
            switch (grade) 
            {
            // MASTER and UNRANK ignore the sub-grade, and any grade not listed here returns
            // String.Empty.
            case CONSTANT.ELO_GRADE.E1_MASTER  :          s = CAText.Get("ELO_GRADE.E1_MASTER");       break;
            case CONSTANT.ELO_GRADE.E2_DIAMOND :          s = CAText.Get("ELO_GRADE.E2_DIAMOND",  s_sub);       break;
            case CONSTANT.ELO_GRADE.E3_PLATINUM:          s = CAText.Get("ELO_GRADE.E3_PLATINUM", s_sub);       break;
            case CONSTANT.ELO_GRADE.E4_GOLD    :          s = CAText.Get("ELO_GRADE.E4_GOLD",     s_sub);       break;
            case CONSTANT.ELO_GRADE.E5_SILVER  :          s = CAText.Get("ELO_GRADE.E5_SILVER",   s_sub);       break;
            case CONSTANT.ELO_GRADE.E6_BRONZE  :          s = CAText.Get("ELO_GRADE.E6_BRONZE",   s_sub);       break;
            case CONSTANT.ELO_GRADE.E7_UNRANK  :          s = CAText.Get("ELO_GRADE.E7_UNRANK");       break;
            }
            return s;
        }

        public void Parse(JToken tk_elo)
        {
            if (null == tk_elo) return;
            grade      = GJSConvert.To<CaGameLib.CONSTANT.ELO_GRADE>(tk_elo, "Grade", ' ');
            // Kept in step with grade after every update so that numeric table lookups can be
            // range-checked.
            grade_as_int = (int)grade; 
            GJSConvert.To(ref grade_sub, tk_elo, "SubGrade", true);
            GJSConvert.To(ref point,     tk_elo, "Point"   , true);
            GJSConvert.To(ref rank,      tk_elo, "MyRanking",true);

        }

        // Elo 레벨이 저장된 경우 데이터가 숫자 형태로 옴
        public void SetGrade(int i) {
            // Only 1 through 7 are mapped, by parsing the number's text into the enum. Any other
            // value, such as 0 or 8, falls back to E7_UNRANK.
            if (i >= 1 && i <= 7)
                grade = (CONSTANT.ELO_GRADE)Enum.Parse(typeof(CONSTANT.ELO_GRADE), i.ToString());
            else
                grade = CONSTANT.ELO_GRADE.E7_UNRANK;
            grade_as_int = (int)grade;
        }


    }
}
