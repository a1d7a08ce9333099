/*
 * Defines the integer action ids used for motions and converts them to and from other forms:
 * attack or skill numbers counted from 1, lowercase motion codes, z_-prefixed codes, debug names
 * and base motions. Ids come in blocks: skills 0 to 7, skill specials 8 to 15, attacks 16 to 21,
 * attack specials 22 to 27, then single states from 28. Each converter has its own fallback (IDLE,
 * 0, null or empty), so callers must check for it.
 */
using UnityEngine;
using Newtonsoft.Json;


namespace CA
{
	namespace Act
	{
		/// <summary>
		/// アクションデータと表情データを分類します.
		/// </summary>
		public static class ACTION
		{
            /// <summary>
            /// SK1 is 0, the default value of an int, so an action field that was never assigned
            /// reads as SK1.
            /// </summary>
            public const int SK1 = 0;       //硬直時間 12F
            public const int SK2 = 1;       //硬直時間 13F
            public const int SK3 = 2;       //硬直時間  2F
            public const int SK4 = 3;       //硬直時間 35F
            public const int SK5 = 4;       //硬直時間 10F
            public const int SK6 = 5;       //硬直時間  7F
            public const int SK7 = 6;       //硬直時間  7F
            public const int SK8 = 7;       //硬直時間 31F
            /// <summary>
            /// Each special skill id is its base skill plus 8; for example SK3_SPE is 10 and SK3 is
            /// 2.
            /// </summary>
            public const int SK1_SPE = 8;
            public const int SK2_SPE = 9;
            public const int SK3_SPE = 10;
            public const int SK4_SPE = 11;
            public const int SK5_SPE = 12;
            public const int SK6_SPE = 13;
            public const int SK7_SPE = 14;
            public const int SK8_SPE = 15;
            /// <summary>
            /// Attack ids run from 16 to 21 in order of attack count, so ATKn equals 15 plus n.
            /// </summary>
            public const int ATK1 = 16;     //硬直時間 30F
            public const int ATK2 = 17;     //硬直時間 30F
            public const int ATK3 = 18;     //硬直時間 30F
            public const int ATK4 = 19;     //硬直時間 30F
            public const int ATK5 = 20;     //硬直時間 30F
            public const int ATK6 = 21;     //硬直時間 30F
            /// <summary>
            /// Each attack special is its base attack plus 6; for example ATK2_SPECIAL is 23 and
            /// ATK2 is 17.
            /// </summary>
            public const int ATK1_SPECIAL = 22;     //硬直時間 30F
            public const int ATK2_SPECIAL = 23;     //硬直時間 30F
            public const int ATK3_SPECIAL = 24;     //硬直時間 30F
            public const int ATK4_SPECIAL = 25;     //硬直時間 30F
            public const int ATK5_SPECIAL = 26;     //硬直時間 30F
            public const int ATK6_SPECIAL = 27;     //硬直時間 30F
            /// <summary>
            /// IDLE is the fallback of every converter below that returns an action id, so a failed
            /// lookup shows up as 28.
            /// </summary>
            public const int IDLE = 28;     //常にループ
            public const int RUN = 29;      //19F
            public const int DOWN = 30;     //硬直時間 40F
            public const int DMG1 = 31;     //硬直時間 40F
            public const int DMG2 = 32;     //硬直時間 40F
            public const int DROP1 = 33;    //転倒（1回目）
            public const int DROP2 = 34;    //転倒（2回目）
            public const int KBACK = 35;    //強後退10F
            public const int BDASH = 36;    //ダッシュ後退 4F
            public const int DEATH = 37;
            public const int WAKE = 38;    //硬直時間なし 31F
            public const int AERIAL_UP = 39;
            public const int AERIAL_DOWN = 40;
            public const int FINISH = 41;   //トドメの瞬間
            public const int KO = 42;       //気絶
            public const int GUARD = 43;    //防御 2F
            public const int GUARD_HIT = 44;    //防御
            public const int NORMAL = 45;           // デフォルトポーズ
            public const int DEATH_SPECIAL = 46;
            public const int FINISH_DOWN = 47;   //トドメの瞬間

            /// <summary>
            /// Only IDLE, RUN and DROP1 report looping. Every other id returns false, including the
            /// ones listed explicitly and unlisted ones such as SK7, SK8, the special variants,
            /// DEATH, KO and NORMAL.
            /// </summary>
            public static bool GetActionIsLoop(int actionType)
			{
                //ループモーションにするかしないでアニメの知らせが変わる
                switch (actionType)
				{
					// ループ
					case ACTION.IDLE:
					case ACTION.RUN:
						return true;
					// 非ループ
					case ACTION.ATK1:
					case ACTION.ATK2:
					case ACTION.ATK3:
					case ACTION.ATK4:
					case ACTION.ATK5:
					case ACTION.ATK6:
					case ACTION.SK1:
					case ACTION.SK2:
					case ACTION.SK3:
					case ACTION.SK4:
					case ACTION.SK5:
                    case ACTION.SK6:
                        return false;
                    case ACTION.DOWN:   // DMG時（1文字分の時間分アニメをストップさせる）
                    case ACTION.DMG1:   // ダメージ（力）
                    case ACTION.DMG2:
                    case ACTION.KBACK:  // 強制後退
                    case ACTION.BDASH:  // 回避後退
                    case ACTION.WAKE:
                    case ACTION.AERIAL_UP:
                    case ACTION.AERIAL_DOWN:
                    case ACTION.GUARD:
                    case ACTION.GUARD_HIT:
                        return false;
                    //既知、というかダウンを使うそうですよ
                    case ACTION.DROP1:
						// DROP1 loops while DROP2 plays once, so the two falls are treated
						// differently here.
						return true;
                    case ACTION.DROP2:
                        return false;
				}
				// Unlisted ids arrive here, so a new looping motion needs its own case above.
				return false;
			}
            /// <summary>
            /// Debug information.
            /// </summary>
            public static string ActionIntToString4Debug(int action)
            {
                // Returns the constant's own identifier, for example 20 gives ATK5. Unknown ids
                // give an empty string, never null.
                switch (action)
                {
                    case ACTION.SK1:
                        return "SK1";
                    case ACTION.SK2:
                        return "SK2";
                    case ACTION.SK3:
                        return "SK3";
                    case ACTION.SK4:
                        return "SK4";
                    case ACTION.SK5:
                        return "SK5";
                    case ACTION.SK6:
                        return "SK6";
                    case ACTION.SK7:
                        return "SK7";
                    case ACTION.SK8:
                        return "SK8";
                    case ACTION.SK1_SPE:
                        return "SK1_SPE";
                    case ACTION.SK2_SPE:
                        return "SK2_SPE";
                    case ACTION.SK3_SPE:
                        return "SK3_SPE";
                    case ACTION.SK4_SPE:
                        return "SK4_SPE";
                    case ACTION.SK5_SPE:
                        return "SK5_SPE";
                    case ACTION.SK6_SPE:
                        return "SK6_SPE";
                    case ACTION.SK7_SPE:
                        return "SK7_SPE";
                    case ACTION.SK8_SPE:
                        return "SK8_SPE";
                    case ACTION.ATK1:
                        return "ATK1";
                    case ACTION.ATK2:
                        return "ATK2";
                    case ACTION.ATK3:
                        return "ATK3";
                    case ACTION.ATK4:
                        return "ATK4";
                    case ACTION.ATK5:
                        return "ATK5";
                    case ACTION.ATK6:
                        return "ATK6";
                    case ACTION.ATK1_SPECIAL:
                        return "ATK1_SPECIAL";
                    case ACTION.ATK2_SPECIAL:
                        return "ATK2_SPECIAL";
                    case ACTION.ATK3_SPECIAL:
                        return "ATK3_SPECIAL";
                    case ACTION.ATK4_SPECIAL:
                        return "ATK4_SPECIAL";
                    case ACTION.ATK5_SPECIAL:
                        return "ATK5_SPECIAL";
                    case ACTION.ATK6_SPECIAL:
                        return "ATK6_SPECIAL";
                    case ACTION.IDLE:
                        return "IDLE";
                    case ACTION.RUN:
                        return "RUN";
                    case ACTION.DOWN:
                        return "DOWN";
                    case ACTION.DMG1:
                        return "DMG1";
                    case ACTION.DMG2:
                        return "DMG2";
                    case ACTION.DROP1:
                        return "DROP1";
                    case ACTION.DROP2:
                        return "DROP2";
                    case ACTION.KBACK:
                        return "KBACK";
                    case ACTION.BDASH:
                        return "BDASH";
                    case ACTION.DEATH:
                        return "DEATH";
                    case ACTION.WAKE:
                        return "WAKE";
                    case ACTION.AERIAL_UP:
                        return "AERIAL_UP";
                    case ACTION.AERIAL_DOWN:
                        return "AERIAL_DOWN";
                    case ACTION.FINISH:
                        return "FINISH";
                    case ACTION.KO:
                        return "KO";
                    case ACTION.GUARD:
                        return "GUARD";
                    case ACTION.GUARD_HIT:
                        return "GUARD_HIT";
                    case ACTION.NORMAL:
                        return "NORMAL";
                    case ACTION.DEATH_SPECIAL:
                        return "DEATH_SPECIAL";
                    case ACTION.FINISH_DOWN:
                        return "FINISH_DOWN";
                    case 48:
                        return string.Empty;
                    case 49:
                        return string.Empty;

                    default:
                        return string.Empty;
                }
            }
            /// <summary>
            /// ACTIONに変換。変換不可能ならIDLE。
            /// </summary>
            public static int GetActionEnumAtk(int i_atk_count_from_1)
			{
				// Takes a 1-based attack count: 1 gives ATK1 (16) and 6 gives ATK6 (21), while 0,
				// 7 or a negative count gives IDLE.
				switch (i_atk_count_from_1)
				{
				case 1:
					return ACTION.ATK1;
				case 2:
					return ACTION.ATK2;
				case 3:
					return ACTION.ATK3;
				case 4:
					return ACTION.ATK4;
				case 5:
					return ACTION.ATK5;
				case 6:
					return ACTION.ATK6;
				}
				// Any count outside 1 to 6 ends here. IDLE (28) lies outside both the attack and
				// skill blocks, so comparing against it shows the count was invalid.
				return ACTION.IDLE;
			}
            
			/// <summary>
			/// スキルをACTIONに変換。変換不可能ならIDLE。
			/// </summary>
			public static int GetActionEnumSkill(int i_sk_num_from_1)
			{
				// Takes a 1-based skill number, so passing a 0-based index is off by one: 1 gives
				// SK1 (0), 8 gives SK8 (7), and 0 gives IDLE (28).
				switch (i_sk_num_from_1)
				{
				case 1:
					return ACTION.SK1;
				case 2:
					return ACTION.SK2;
				case 3:
					return ACTION.SK3;
				case 4:
					return ACTION.SK4;
				case 5:
					return ACTION.SK5;
				case 6:
					return ACTION.SK6;
                case 7:
                    return ACTION.SK7;
                case 8:
                    return ACTION.SK8;
                }
				// Returning IDLE (28) instead of 0 keeps a bad number from looking like SK1.
				return ACTION.IDLE;
			}
			/// <summary>
			/// スキルSPECIALをACTIONに変換。変換不可能ならIDLE。
			/// </summary>
			public static int GetActionEnumSkillSpe(int i_sk_num_from_1)
			{
				// Uses the same numbering as GetActionEnumSkill but maps into the special block: 3
				// gives SK3_SPE (10), and anything outside 1 to 8 gives IDLE.
				switch (i_sk_num_from_1)
				{
				case 1:
					return ACTION.SK1_SPE;
				case 2:
					return ACTION.SK2_SPE;
				case 3:
					return ACTION.SK3_SPE;
				case 4:
					return ACTION.SK4_SPE;
				case 5:
					return ACTION.SK5_SPE;
				case 6:
					return ACTION.SK6_SPE;
                case 7:
                    return ACTION.SK7_SPE;
                case 8:
                    return ACTION.SK8_SPE;
                }
				return ACTION.IDLE;
			}
			/// <summary>
			/// アクション種別からスキル番号を取得する.
			/// </summary>
			/// <returns>スキル番号（1～8）.スキル以外の場合は 0 を返す.</returns>
			/// <param name="i_action">アクション種別</param>
			public static int GetSkillNum(int i_action)
			{
				// Reverses GetActionEnumSkill and GetActionEnumSkillSpe: both SK4 (3) and SK4_SPE
				// (11) give 4, so the result does not say which variant it came from.
				switch (i_action)
				{
				case ACTION.SK1:
				case ACTION.SK1_SPE:
					return 1;
				case ACTION.SK2:
				case ACTION.SK2_SPE:
					return 2;
				case ACTION.SK3:
				case ACTION.SK3_SPE:
					return 3;
				case ACTION.SK4:
				case ACTION.SK4_SPE:
					return 4;
				case ACTION.SK5:
				case ACTION.SK5_SPE:
					return 5;
				case ACTION.SK6:
				case ACTION.SK6_SPE:
					return 6;
                case ACTION.SK7:
                case ACTION.SK7_SPE:
                    return 7;
                case ACTION.SK8:
                case ACTION.SK8_SPE:
                    return 8;
                }
				// Attacks, states and unknown ids give 0, which no skill number uses; test for it
				// before using the result as a 1-based index.
				return 0;
			}
            /// <summary>
            /// 基本攻撃SPECIALをACTIONに変換。変換不可能ならIDLE。
            /// </summary>
            public static int GetActionEnumAtkSpecial(int i_atk_count_from_1)
			{
				// Counted from 1 like GetActionEnumAtk: 4 gives ATK4_SPECIAL (25), and counts
				// outside 1 to 6 give IDLE.
				switch (i_atk_count_from_1)
				{
				case 1:
					return ACTION.ATK1_SPECIAL;
				case 2:
					return ACTION.ATK2_SPECIAL;
				case 3:
					return ACTION.ATK3_SPECIAL;
				case 4:
					return ACTION.ATK4_SPECIAL;
				case 5:
					return ACTION.ATK5_SPECIAL;
				case 6:
					return ACTION.ATK6_SPECIAL;
				}
				return ACTION.IDLE;
			}
			/// <summary>
			/// アクションコードをアクション番号に変換。変換不可能ならIDLE。
			/// </summary>
			public static int ConvertCodeToAction(string s)
			{
				// Matching is exact and case-sensitive on lowercase codes, so ATK1, or atk1 with
				// spaces around it, does not match. For example, sk2_special gives SK2_SPE (9).
				switch (s)
				{
				case "run":
					return ACTION.RUN;
				case "idle":
					return ACTION.IDLE;
				case "atk1":
					return ACTION.ATK1;
				case "atk2":
					return ACTION.ATK2;
				case "atk3":
					return ACTION.ATK3;
				case "atk4":
					return ACTION.ATK4;
				case "atk5":
					return ACTION.ATK5;
				case "atk6":
					return ACTION.ATK6;
				case "aerial_down":
					return ACTION.AERIAL_DOWN;
				case "aerial_up":
					return ACTION.AERIAL_UP;
				case "bdash":
					return ACTION.BDASH;
                case "dmg1":
					return ACTION.DMG1;
                case "dmg2":
                    return ACTION.DMG2;
                    case "down":
					return ACTION.DOWN;
				case "drop1":
					return ACTION.DROP1;
                case "drop2":
                    return ACTION.DROP2;
				case "guard":
					return ACTION.GUARD;
				case "kback":
					return ACTION.KBACK;
				case "sk1":
					return ACTION.SK1;
				case "sk2":
					return ACTION.SK2;
				case "sk3":
					return ACTION.SK3;
				case "sk4":
					return ACTION.SK4;
				case "sk5":
					return ACTION.SK5;
				case "sk6":
					return ACTION.SK6;
				case "sk7":
					return ACTION.SK7;
                case "sk8":
                    return ACTION.SK8;
                case "sk1_special":
					return ACTION.SK1_SPE;
				case "sk2_special":
					return ACTION.SK2_SPE;
				case "sk3_special":
					return ACTION.SK3_SPE;
				case "sk4_special":
					return ACTION.SK4_SPE;
				case "sk5_special":
					return ACTION.SK5_SPE;
				case "sk6_special":
					return ACTION.SK6_SPE;
				case "sk7_special":
					return ACTION.SK7_SPE;
                case "sk8_special":
                    return ACTION.SK8_SPE;
                case "wake":
					return ACTION.WAKE;
				case "guard_hit":
					return ACTION.GUARD_HIT;
				case "atk1_special":
					return ACTION.ATK1_SPECIAL;
				case "atk2_special":
					return ACTION.ATK2_SPECIAL;
				case "atk3_special":
					return ACTION.ATK3_SPECIAL;
				case "atk4_special":
					return ACTION.ATK4_SPECIAL;
				case "atk5_special":
					return ACTION.ATK5_SPECIAL;
				case "atk6_special":
					return ACTION.ATK6_SPECIAL;
				case "death":
					return ACTION.DEATH;
                case "death_special":
                    return ACTION.DEATH_SPECIAL;
            }
            // Unknown codes, null, and codes with no case here, such as finish, ko or normal, all
            // give IDLE. That is the same value idle itself gives, so a failed lookup cannot be
            // told apart from a real idle.
            return ACTION.IDLE;
			}
            /// <summary>
            /// アクション番号をアクションコードに変換。変換不可能ならnull。
            /// </summary>
            public static string ConvertActionToZCode(int action)
            {
                // Produces the z_-prefixed code for an action, for example ATK2 (17) gives z_atk2.
                // This string differs from the atk2 that ConvertCodeToAction accepts, so the two
                // methods do not round-trip.
                switch (action)
                {
                    case ACTION.RUN:
                        return "z_run";
                    case ACTION.IDLE:
                        return "z_idle";
                    case ACTION.ATK1:
                        return "z_atk1";
                    case ACTION.ATK2:
                        return "z_atk2";
                    case ACTION.ATK3:
                        return "z_atk3";
                    case ACTION.ATK4:
                        return "z_atk4";
                    case ACTION.ATK5:
                        return "z_atk5";
                    case ACTION.ATK6:
                        return "z_atk6";
                    case ACTION.AERIAL_DOWN:
                        return "z_aerial_down";
                    case ACTION.AERIAL_UP:
                        return "z_aerial_up";
                    case ACTION.BDASH:
                        return "z_bdash";
                    case ACTION.DMG1:
                        return "z_dmg1";
                    case ACTION.DMG2:
                        return "z_dmg2";
                    case ACTION.DOWN:
                        return "z_down";
                    case ACTION.DROP1:
                        return "z_drop1";
                    case ACTION.DROP2:
                        return "z_drop2";
                    case ACTION.GUARD:
                        return "z_guard";
                    case ACTION.KBACK:
                        return "z_kback";
                    case ACTION.SK1:
                        return "z_sk1";
                    case ACTION.SK2:
                        return "z_sk2";
                    case ACTION.SK3:
                        return "z_sk3";
                    case ACTION.SK4:
                        return "z_sk4";
                    case ACTION.SK5:
                        return "z_sk5";
                    case ACTION.SK6:
                        return "z_sk6";
                    case ACTION.SK7:
                        return "z_sk7";
                    case ACTION.SK8:
                        return "z_sk8";
                    case ACTION.SK1_SPE:
                        return "z_sk1_special";
                    case ACTION.SK2_SPE:
                        return "z_sk2_special";
                    case ACTION.SK3_SPE:
                        return "z_sk3_special";
                    case ACTION.SK4_SPE:
                        return "z_sk4_special";
                    case ACTION.SK5_SPE:
                        return "z_sk5_special";
                    case ACTION.SK6_SPE:
                        return "z_sk6_special";
                    case ACTION.SK7_SPE:
                        return "z_sk7_special";
                    case ACTION.SK8_SPE:
                        return "z_sk8_special";
                    case ACTION.WAKE:
                        return "z_wake";
                    case ACTION.GUARD_HIT:
                        return "z_guard_hit";
                    case ACTION.ATK1_SPECIAL:
                        return "z_atk1_special";
                    case ACTION.ATK2_SPECIAL:
                        return "z_atk2_special";
                    case ACTION.ATK3_SPECIAL:
                        return "z_atk3_special";
                    case ACTION.ATK4_SPECIAL:
                        return "z_atk4_special";
                    case ACTION.ATK5_SPECIAL:
                        return "z_atk5_special";
                    case ACTION.ATK6_SPECIAL:
                        return "z_atk6_special";
                    case ACTION.DEATH:
                        return "z_death";
                    case ACTION.DEATH_SPECIAL:
                        return "z_death_special";
                    // FINISH and FINISH_DOWN have no plain code in ConvertCodeToAction, yet here
                    // they map to z_finish_1 and z_finish_2.
                    case ACTION.FINISH:                 //演出1
                        return "z_finish_1";
                    case ACTION.FINISH_DOWN:            //演出2
                        return "z_finish_2";
                }
                // KO, NORMAL and any unknown id reach this point and give null, so check for null
                // before using the string.
                return null;
            }
            /// <summary>
            /// 細かいモーションを母艦のモーションに戻す
            /// </summary>
            /// <param name="act"></param>
            /// <returns></returns>
            public static int GetMotherAction(int act)
            {
                // Maps a special variant to its base: SK5_SPE (12) gives SK5 (4), and ATK3_SPECIAL
                // (24) gives ATK3 (18).
                switch (act)
                {
                    case ACTION.ATK1_SPECIAL:
                        return ACTION.ATK1;
                    case ACTION.ATK2_SPECIAL:
                        return ACTION.ATK2;
                    case ACTION.ATK3_SPECIAL:
						return ACTION.ATK3;
					case ACTION.ATK4_SPECIAL:
						return ACTION.ATK4;
					case ACTION.ATK5_SPECIAL:
						return ACTION.ATK5;
					case ACTION.ATK6_SPECIAL:
						return ACTION.ATK6;
					case ACTION.SK1_SPE:
						return ACTION.SK1;
					case ACTION.SK2_SPE:
						return ACTION.SK2;
					case ACTION.SK3_SPE:
						return ACTION.SK3;
					case ACTION.SK4_SPE:
						return ACTION.SK4;
					case ACTION.SK5_SPE:
						return ACTION.SK5;
					case ACTION.SK6_SPE:
						return ACTION.SK6;
                    case ACTION.SK7_SPE:
                        return ACTION.SK7;
                    case ACTION.SK8_SPE:
                        return ACTION.SK8;
                    // A base action is not returned as itself: passing ATK1 or SK1 gives IDLE, as
                    // does every other id that is not a special variant.
                    default:
                        return ACTION.IDLE;
                }
            }
        }
    }

}// CAClientAct
