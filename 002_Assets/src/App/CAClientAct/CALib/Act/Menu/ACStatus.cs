/*
 * Holds global in-game state flags and the time-stop countdown, and combines them in
 * isEnableAction, which reports whether actions may run. TimePauseCaster is one shared instance.
 * Set starts a stop for a caster, Update must be called once per frame to count it down, and
 * reaching zero clears it. Any one flag set, or a stop still running, blocks actions.
 */
using CA;

namespace CA
{
    namespace Act
    {
        /// <summary>
        /// アクレス状態クラス
        /// ACの状態管理系は混在してSettingやOptionで管理していたが
        /// その振分けとStateの文を作りたかった
        /// </summary>
        public static class ACStatus
        {
            /// <summary>
            /// 1コンバトレベルの状態クラス
            /// 主に停止処理の管理
            /// </summary>
            public static TimePauseCaster timePauseCaster = new TimePauseCaster();
            /// <summary>
            ///  時間停止処理を出す状態管理クラス
            /// </summary>
            public class TimePauseCaster
            {
                /// <summary>
                /// 時間停止処理を出したキャラクター
                /// </summary>
                public ChrState cs;
                /// <summary>
                /// 1アクションレベルでの時間停止の残りフレーム
                /// </summary>
                public int blackFrame;
                /// <summary>
                /// Drop判定
                /// </summary>
                public bool isDrop;
                /// <summary>
                ///  1アクションレベルの時間停止判定
                /// </summary>
                public bool nowBlackOut { get { return blackFrame != 0; } }
                /// <summary>
                /// 1アクションレベルでの時間停止計測時間
                /// </summary>
                public int time;
                /// <summary>
                /// 時間停止発生のセット
                /// </summary>
                /// <param name="cs_invoke">対象キャラクター</param>
                /// <param name="i_frame">時間</param>
                /// <param name="b_isDrop">Drop判定</param>
                public void Set(ChrState cs_invoke, int i_frame, bool b_isDrop)
                {
                    cs = cs_invoke;
                    blackFrame = i_frame;
                    isDrop = b_isDrop;
                    // A second Set during a running stop replaces the caster and the count, and
                    // restarts time at 0.
                    time = 0;
                }
                /// <summary>
                /// 時間停止状態のクリア
                /// </summary>
                public void Clear()
                {
                    cs = null;
                    blackFrame = 0;
                    isDrop = false;
                    time = 0;
                }
                /// <summary>
                /// 時間停止の消化管理
                /// 1Fに一度呼ばれ判定され消化される
                /// </summary>
                public void Update()
                {
                    // Counts of zero or below are left as they are, so Update does nothing once
                    // the stop has ended.
                    if (blackFrame <= 0)
                    {
                        return;
                    }
                    blackFrame--;
                    time++;
                    // Trace: Set with 3 frames gives counts 2, 1 and 0 over three Updates. On the
                    // third Update time reaches 3, and then Clear resets everything, time
                    // included, so the elapsed value can only be read while the stop is running.
                    if (blackFrame == 0)
                    {
                        // Clearing also drops isDrop and the caster, so the drop block ends at the
                        // same moment as the stop.
                        Clear();
                    }
                }
            }
            /// <summary>
            /// アウトゲーム処理を行っている状態かどうか
            /// ライブラリ側のインゲーム処理は行っていないので注意
            /// </summary>
            public static bool nowOutOfGameProcess { get; private set; }
            /// <summary>
            /// アウトゲーム処理を行っている状態を設定変更する
            /// </summary>
            public static void SetOutOfGameProcess(bool b)
            {
                // The property setter is private, so this method is the only way to change the
                // flag.
                nowOutOfGameProcess = b;
            }
            /// <summary>
            /// 行動可能かの判断統合してあるのでライブラリ内で判断させたい
            /// </summary>
            public static bool isEnableAction
            {
                get
                {
                    // A Set with zero frames but isDrop true never counts down. In that case
                    // isDrop alone keeps actions blocked until Clear or another Set.
                    if (
                        nowPause ||
                        nowOutOfGameProcess ||
                        clearTimeOverFailed ||
                        timePauseCaster.isDrop ||
                        nowBlackOut ||
                        nowTalkScript
                        )
                    {
                        return false;
                    }
                    return true;
                }
            }
            //--------------------------------------------------
            // Status
            //--------------------------------------------------
            // Pause
            // Dialog等
            public static bool nowPause = false;

            /// <summary>
            /// Derived from the shared caster, so it turns false on the frame its count reaches
            /// zero.
            /// </summary>
            public static bool nowBlackOut { get { return timePauseCaster.nowBlackOut; } }
            public static bool nowTalkScript = false;
            public static bool clearTimeOverFailed = false;
        }
    }
}
