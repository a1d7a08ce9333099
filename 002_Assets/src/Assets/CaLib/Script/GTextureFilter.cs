/*
 * Applies per-pixel color filters to a Texture2D and returns a new RGBA32 texture of the same
 * size, leaving the source as it was. Each filter reads the pixels with GetPixels32 (the source
 * must be readable), rewrites that array, clamps each channel through ToByte and hands the array
 * to NewTexture; alpha is copied unchanged. A null source gives null.
 */
using UnityEngine;

namespace Zenbenia.Unity
{
    /// <summary>
    /// テクスチャの色加工 (元のテクスチャはそのまま、加工した新しいテクスチャを返す)
    /// </summary>
    public static class GTextureFilter
    {
        // 輝度の係数
        private const float LUM_R = 0.2125f;
        private const float LUM_G = 0.7154f;
        private const float LUM_B = 0.0721f;

        /// <summary>
        /// 白黒
        /// </summary>
        public static Texture2D Grayscale(Texture2D src)
        {
            if (src == null)
            {
                return null;
            }

            Color32[] pixels = src.GetPixels32();
            for (int i = 0; i < pixels.Length; i++)
            {
                Color32 c = pixels[i];
                // The weights add up to 1, so white stays 255 and black 0; pure red 255 gives 76.
                byte l = ToByte(c.r * 0.299f + c.g * 0.587f + c.b * 0.114f);
                pixels[i] = new Color32(l, l, l, c.a);
            }
            return NewTexture(src, pixels);
        }

        /// <summary>
        /// セピア
        /// </summary>
        public static Texture2D Sepia(Texture2D src)
        {
            if (src == null)
            {
                return null;
            }

            Color32[] pixels = src.GetPixels32();
            for (int i = 0; i < pixels.Length; i++)
            {
                Color32 c = pixels[i];
                // Each output channel is a weighted sum of all three inputs; the first row sums to
                // 1.351, so white becomes about 344 and is clamped to 255.
                pixels[i] = new Color32(
                    ToByte(c.r * 0.393f + c.g * 0.769f + c.b * 0.189f),
                    ToByte(c.r * 0.349f + c.g * 0.686f + c.b * 0.168f),
                    ToByte(c.r * 0.272f + c.g * 0.534f + c.b * 0.131f),
                    c.a);
            }
            return NewTexture(src, pixels);
        }

        /// <summary>
        /// コントラスト・彩度・明度 (1 でそのまま)
        /// </summary>
        public static Texture2D ContrasteSaturationBrightness(Texture2D src, float f_contrast, float f_saturation, float f_brightness)
        {
            if (src == null)
            {
                return null;
            }

            Color32[] pixels = src.GetPixels32();
            for (int i = 0; i < pixels.Length; i++)
            {
                // Brightness scales the 0..1 channels first; values above 1 are kept here and only
                // clamped at the end.
                Color32 c = pixels[i];

                // 明度
                float r = c.r / 255f * f_brightness;
                float g = c.g / 255f * f_brightness;
                float b = c.b / 255f * f_brightness;

                // 彩度 (輝度との補間)
                float intensity = r * LUM_R + g * LUM_G + b * LUM_B;
                // f_saturation 0 turns every channel into the weighted intensity, a gray; 1 keeps
                // the color; above 1 pushes channels away from gray.
                r = intensity + (r - intensity) * f_saturation;
                g = intensity + (g - intensity) * f_saturation;
                b = intensity + (b - intensity) * f_saturation;

                // コントラスト (中間の灰色との補間)
                r = 0.5f + (r - 0.5f) * f_contrast;
                g = 0.5f + (g - 0.5f) * f_contrast;
                b = 0.5f + (b - 0.5f) * f_contrast;

                // Contrast stretched each channel around 0.5 (f_contrast 2 turns 0.75 into 1.0 and
                // 0.25 into 0) before scaling back to 0..255 here.
                pixels[i] = new Color32(ToByte(r * 255f), ToByte(g * 255f), ToByte(b * 255f), c.a);
            }
            return NewTexture(src, pixels);
        }

        /// <summary>
        /// Clamps to 0..255 and cuts off the fraction, so 127.9 becomes 127.
        /// </summary>
        private static byte ToByte(float f)
        {
            if (f <= 0f)
            {
                return 0;
            }
            if (f >= 255f)
            {
                return 255;
            }
            return (byte)f;
        }

        private static Texture2D NewTexture(Texture2D src, Color32[] pixels)
        {
            // No mipmaps; Apply(false, false) uploads the pixels and keeps the texture readable,
            // so it can be filtered again.
            Texture2D tx = new Texture2D(src.width, src.height, TextureFormat.RGBA32, false);
            tx.SetPixels32(pixels);
            tx.Apply(false, false);
            return tx;
        }
    }
}
