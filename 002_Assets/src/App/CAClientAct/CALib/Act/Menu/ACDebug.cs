/*
 * Process-wide static switches used for debugging: pausing the current frame, stepping one frame,
 * skipping skill cool time, showing the mobile log, and the id and email lists that hold debug
 * rights.
 */
using UnityEngine;
using CA.Act;

namespace CA
{
    namespace Act
    {
        /// <summary>
        /// AC上で常時使用されるデバッグ系の機能。
        /// </summary>
        public static class ACDebug
        {
            /// <summary>
            /// Starts enabled, unlike the other flags here, which start false or empty.
            /// </summary>
            public static bool MOBILE_LOG_VIEW = true;

            public static bool skillCoolTimeSkip = false;

            //--------------------------------------------------
            // Debug
            //--------------------------------------------------
            /// <summary>デバッグ権限ユーザー</summary>
            public static long[] debugId = new long[0];
            public static string[] debugEmailId = new string[0];
            public static bool debugMaster = false;

            /// <summary>今フレームをストップさせるか（他から操作する）</summary>
            public static bool debug_nowDebugPause = false;
            /// <summary>次フレームだけ進むように</summary>
            public static bool debug_nextFrame = false;
        }
    }
}
