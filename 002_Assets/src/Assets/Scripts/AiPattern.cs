/*
 * Holds an AI behaviour set: auto attack and move switches, per-skill cool times, and a list of
 * patterns. Each pattern carries timing settings, a probability, trigger conditions, an action to
 * perform and its remaining counters. Clone produces an independent copy, rebuilding the pattern
 * and condition arrays element by element so that changes to one copy's counters do not reach the
 * other.
 */
namespace CA.Act
{
    public class AiPattern
    {
        public int idInStage;
        public bool autoAtk = true;
        public bool autoMove = true;
        public int[] skillCoolTime;
        public InPattern[] pattern;

        /// <summary>
        /// Requires pattern to be non-null, and each pattern's when to be non-null, since their
        /// Length is read without a check. skillCoolTime is copied through GArray.Copy into the new
        /// object's field.
        /// </summary>
        public AiPattern Clone()
        {
            AiPattern ai = new AiPattern();
            ai.idInStage = idInStage;
            ai.autoAtk = autoAtk;
            ai.autoMove = autoMove;
            // pattern
            InPattern[] a_pat = new InPattern[pattern.Length];
            for (int z = 0; z < a_pat.Length; z++) a_pat[z] = pattern[z].Clone();
            ai.pattern = a_pat;

            // skillCoolTime
            Zenbenia.Util.GArray.Copy(skillCoolTime, ref ai.skillCoolTime);

            return ai;
        }

        public class InPattern
        {
            public int checkDelayRemain;
            public int coolTimeRemain;

            public int stageDelay;
            public int checkDelay;
            public int coolTime;
            public float random = 1f;
            public WHEN[] when;
            public string doType;
            public int doTime = 60;

            public int doTimeRemain;

            /// <summary>
            /// The remaining-count fields are copied too, so a clone taken mid-run resumes from the
            /// same counters.
            /// </summary>
            public InPattern Clone()
            {
                InPattern ip = new InPattern();
                ip.checkDelayRemain = checkDelayRemain;
                ip.coolTimeRemain = coolTimeRemain;
                ip.stageDelay = stageDelay;
                ip.checkDelay = checkDelay;
                ip.coolTime = coolTime;
                ip.random = random;
                // when
                WHEN[] a_when = new WHEN[when.Length];
                for (int z = 0; z < a_when.Length; z++) a_when[z] = when[z].Clone();
                ip.when = a_when;
                ip.doType = doType;
                ip.doTime = doTime;
                ip.doTimeRemain = doTimeRemain;
                return ip;
            }

            public class WHEN
            {
                public string whenType;
                public int whenValue;
                public int whenValue2;
                public WHEN Clone()
                {
                    return new WHEN()
                    {
                        whenType = whenType,
                        whenValue = whenValue,
                        whenValue2 = whenValue2
                    };
                }
            }
        }
    }
}
