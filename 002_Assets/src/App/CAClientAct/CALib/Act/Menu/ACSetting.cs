/*
 * Static settings for the current act: mode, PvP flag, bout and detection state, act ids, and the
 * pause and light switches. Two derived properties decide whether auto skill and double speed may
 * be offered. Each checks its rules in a fixed order, and the first rule that matches decides the
 * result.
 */
using CA;

namespace CA
{
    namespace Act
    {
        /// <summary>
        /// AC設定
        /// ACで必要なそれぞれの設定を保持されているのか含めて
        /// </summary>
        public static class ACSetting
        {
            /// <summary>
            /// MODEの値対応状況
            /// 1:出撃MODE
            /// 2:GODMODE対応
            /// 3:次回出撃パーティー決め
            /// </summary>
            public static byte MODE;

            /// <summary>
            /// PvPかどうか
            /// </summary>
            public static bool isPVP;

            /// <summary>
            /// アクトの検知状態(isdetectedから遷移)
            /// </summary>
            public static bool detected;

            /// <summary>
            /// 敵を倒した後のOKボタン判定のための変数
            /// </summary>
            public static bool isBout;

            /// <summary>
            /// ActイベントID
            /// </summary>
            public static long actId;

            /// <summary>
            /// Updateで光量調整しないモード（光量調整はLateUpdateで行う）
            /// </summary>
            public static bool disableLightUp = false;

            /// <summary>
            /// ポーズ解除を一時的に禁止する
            /// </summary>
            public static bool disablePause = false;

            /// <summary>
            /// ActイベントTID
            /// </summary>
            public static string actTid = string.Empty;

			/// <summary>
            /// オートドライブの使用が有効かどうか
            /// MODE1の場合はクエストTIDのクリア記録があるときのみ有効
            /// </summary>
            public static bool IsSupportModeAutoSkill
            {
                get
                {
                    // Checked first, so during a bout both options are off, even in PvP.
                    if (isBout)
                    {
                        return false;
                    }

                    if (isPVP)
                    {
                        return true;
                    }

                    // In mode 1 the option unlocks only after the quest named by actTid has been
                    // cleared at least once. The count is looked up by actTid, so actTid must hold
                    // the current quest's tid before this property is read.
                    if (MODE == 1)
                    {
                        return CAPlay.GetQuestClearCount(actTid) > 0;
                    }

                    // Any other mode, for example 2 or 3, allows auto skill.
                    return true;
                }
            }

			/// <summary>
            /// 2倍速画面の使用が有効かどうか
			/// </summary>
            public static bool IsSupportMode2xQuest
            {
                get
                {
                    if (isBout)
                    {
                        return false;
                    }

                    // Unlike auto skill, PvP never allows double speed.
                    if (isPVP)
                    {
                        return false;
                    }

                    if (MODE == 1)
                    {
                        return CAPlay.GetQuestClearCount(actTid) > 0;
                    }
                  
                    // The remaining modes allow double speed; apart from PvP, this matches the
                    // auto skill rule.
                    return true;
                }
            }
        }
    }
}
