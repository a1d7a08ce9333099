using UnityEngine;

namespace CA
{
    namespace Act
    {
        /// <summary>
        /// <para>AI関係の定数</para>
        /// <para>数値の小ささの定義</para>
        /// <para>　#人間の覚醒度</para>
        /// <para>　0～5</para>
        /// <para>　0:夢の中（何が何だか分からない）</para>
        /// <para>　5:明晰（完全に頭が覚醒しきっている状態）</para>
        /// </summary>
        public static class ACConstAI
        {
            /// <summary>戦闘開始後何秒間は積極性を保つか</summary>
            public const int AI_AWARE_APPROCH_ADD = 100;
            /// <summary>この距離内に敵がいたら積極性を見せる</summary>
            public const float AI_AWARE_MIN_DIST = 1536f;
            /// <summary>スキルが1/この確率で出る（100%が基準）</summary>
            public const int RATE_BASE_SK_USE = 36;
            /// <summary>スキルが最低でも1/この確率で出る（100%が基準）</summary>
            public const int RATE_MIN_SK_USE = 18;
            /// <summary>標準クールタイム（C3080Plasmaのクリティカル率3.3%に置いている）【この数値の100％に置いて計算している】</summary>
            public const double STANDARD_COOL = 720;
            /// <summary>スキル使用確率の常数に掛かる基本倍率（1/(30*720)*720=1/(30*1.5*100～150)）</summary>
            public const double RATE_ADD_SK_USE_BY_COOL = 1.5;
            /// <summary>スキル順番のランダム</summary>
            public static int[][] _random_skill_order = {
                new int[ 3]{0,1,2},
                new int[ 3]{0,2,1},
                new int[ 3]{1,0,2},
                new int[ 3]{1,2,0},
                new int[ 3]{2,0,1},
                new int[ 3]{2,1,0} };
        }
    }
}
