using CA;

namespace CA
{
    namespace Act
    {
        /// <summary>
        /// オプション設定。
        /// ACオプション管理のユーティリティクラス。静的クラスです。
        /// </summary>
        public static class ACOption
        {
            /// <summary>
            /// AUTOMODEの管理
            /// </summary>
            public static bool MODE_AUTOSKILL;

            /// <summary>
            /// 処理負荷軽減用のビジュアルEffectオフ
            /// </summary>
            public static bool option_visualFxOff = false;
            /// <summary>
            /// 処理負荷軽減用の戦場のFxオフ
            /// </summary>
            public static bool option_pgFxOff = false;
            
            /// <summary>
            /// A plain static flag. Nothing in this class checks ACSetting.IsSupportMode2xQuest, so
            /// callers decide when setting it is allowed.
            /// </summary>
            public static bool MODEx2 = false;

        }
    }
}
