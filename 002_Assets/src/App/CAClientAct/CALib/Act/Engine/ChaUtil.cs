/*
 * Converts AI pattern names given as strings into AI_PATTERN values, and tells whether a pattern
 * is one of the skill patterns. AIStringToEnum turns text into a pattern. GetAIPatternIsSkill then
 * classifies a pattern by where it falls between SK1 and SK8.
 */
using UnityEngine;

namespace CA {
    namespace Act {

        public static class ChaUtil
        {
            /// <summary>
            /// Matching is exact and case-sensitive, so "sk1" or " SK1" does not match any case.
            /// </summary>
            public static AI_PATTERN AIStringToEnum(string str)
            {
                switch (str)
                {
                    case "NORMAL":
                        return AI_PATTERN.NORMAL;
                    // The text RUN gives RUN_AWAY, so here the input name and the enum member name
                    // differ.
                    case "RUN":
                        return AI_PATTERN.RUN_AWAY;
                    case "DASH_BACK":
                        return AI_PATTERN.DASH_BACK;
                    case "DASH_FRONT":
                        return AI_PATTERN.DASH_FRONT;
                    case "DASH_LEFT":
                        return AI_PATTERN.DASH_LEFT;
                    case "DASH_RIGHT":
                        return AI_PATTERN.DASH_RIGHT;
                    case "HEAD_DIS":
                        return AI_PATTERN.HEAD_DIS;
                    case "KEEP_DISTANCE":
                        return AI_PATTERN.KEEP_DISTANCE;
                    case "DEFENCE":
                        return AI_PATTERN.DEFENCE;
                    case "SK1":
                        return AI_PATTERN.SK1;
                    case "SK2":
                        return AI_PATTERN.SK2;
                    case "SK3":
                        return AI_PATTERN.SK3;
                    case "SK4":
                        return AI_PATTERN.SK4;
                    case "SK5":
                        return AI_PATTERN.SK5;
                    case "SK6":
                        return AI_PATTERN.SK6;
                    case "SK7":
                        return AI_PATTERN.SK7;
                    case "SK8":
                        return AI_PATTERN.SK8;
                    case "KEEP_GUARD":
                        return AI_PATTERN.KEEP_GUARD;
                }
                // Any unlisted, differently cased or null string ends here, so an unknown name
                // cannot be told apart from an explicit NORMAL.
                return AI_PATTERN.NORMAL;
            }

            /// <summary>
            /// スキルの使用をトリガに使われるパターンかどうか
            /// </summary>
            /// <param name="ai_pattern"></param>
            /// <returns></returns>
            public static bool GetAIPatternIsSkill(AI_PATTERN ai_pattern)
            {
                // This is a range test on the underlying integers: a pattern counts as a skill
                // when its value lies from SK1 to SK8 inclusive. The result therefore depends on
                // the numeric order of those members in AI_PATTERN.
                if ((int)ai_pattern >= (int)AI_PATTERN.SK1 &&
                    (int)ai_pattern <= (int)AI_PATTERN.SK8)
                {
                    return true;
                }
                return false;
            }
        }
    }

}
