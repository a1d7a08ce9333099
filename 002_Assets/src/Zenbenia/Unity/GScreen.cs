using UnityEngine;

namespace Zenbenia.Unity
{
    /// <summary>
    /// 画面サイズの管理。
    /// ゲームの基準解像度 (InitClass で指定) と実際の画面の比率を持ち、
    /// 実画面のピクセル座標と基準座標の間の変換をする。
    /// </summary>
    public static class GScreen
    {
        // 基準解像度
        private static int _base_width = 1024;
        private static int _base_height = 576;

        /// <summary>
        /// 実画面 1 ピクセルあたりの基準座標の大きさ。
        /// 基準の画面全体が実画面に収まるように決まる。
        /// </summary>
        public static float ratio { get; private set; } = 1f;

        /// <summary>
        /// 実画面の横幅 (基準座標)
        /// </summary>
        public static float width { get; private set; } = 1024f;

        /// <summary>
        /// 実画面の縦幅 (基準座標)
        /// </summary>
        public static float height { get; private set; } = 576f;

        /// <summary>
        /// 実画面と基準画面の横の差の半分 (基準座標)
        /// </summary>
        public static float margin_width_half_with_ratio { get; private set; }

        /// <summary>
        /// 実画面と基準画面の縦の差の半分 (基準座標)
        /// </summary>
        public static float margin_height_half_with_ratio { get; private set; }

        /// <summary>
        /// 基準解像度を決めて、今の画面サイズから比率を計算する
        /// </summary>
        public static void InitClass(int i_base_width, int i_base_height)
        {
            _base_width = i_base_width;
            _base_height = i_base_height;

            float sw = Screen.width;
            float sh = Screen.height;

            // The screen size can be 0 before the window is ready. Falling back to the base size
            // gives ratio 1 and zero margins.
            if (sw <= 0 || sh <= 0)
            {
                sw = _base_width;
                sh = _base_height;
            }

            // The larger ratio lets the whole base area fit on screen. Example: base 1024x576 on
            // 2048x1536 gives max(0.5, 0.375) = 0.5, width 1024, height 768.
            ratio = System.Math.Max(_base_width / sw, _base_height / sh);

            width = sw * ratio;
            height = sh * ratio;

            // Never negative, because the larger ratio makes width and height at least the base
            // size. In the example above the margins are 0 and 96.
            margin_width_half_with_ratio = (width - _base_width) / 2f;
            margin_height_half_with_ratio = (height - _base_height) / 2f;
        }

        /// <summary>
        /// 実画面座標 → 基準座標
        /// </summary>
        public static Vector2 ConvertAsRatio(Vector2 v)
        {
            return new Vector2(v.x * ratio, v.y * ratio);
        }

        /// <summary>
        /// 実画面座標 → 基準座標 (z はそのまま)
        /// </summary>
        public static Vector3 ConvertAsRatio(Vector3 v)
        {
            return new Vector3(v.x * ratio, v.y * ratio, v.z);
        }

        /// <summary>
        /// 基準座標 → 実画面座標 (z はそのまま)
        /// </summary>
        public static Vector3 DeconvertAsRatio(Vector3 v)
        {
            // Requires ratio non-zero, which holds while the base sizes are positive.
            return new Vector3(v.x / ratio, v.y / ratio, v.z);
        }
    }
}
