/*
 * Captures the screen, shrinks it by area averaging, blurs it a set number of times and shows the
 * result on this GameObject. Init stores the settings and starts a coroutine that does the whole
 * job once. The image is shown either as a UITexture or as a child GTextureObject, and the color
 * and alpha overrides keep that child in step. Dispose destroys the generated texture. The start
 * and end events bracket the job, and neither fires if the object is disposed before the capture.
 */
using System;
using System.Collections;
using UnityEngine;

namespace Zenbenia.Unity
{
    /// <summary>
    /// 画面をキャプチャして縮小・ぼかしをかけ、自分の GameObject に表示する。
    /// キャプチャ開始時に EVENT_JOB_START、表示できたら EVENT_JOB_END を dispatch する。
    /// </summary>
    public class GScreenCaptureBlur : GMonoBehaviour
    {
        public const string EVENT_JOB_START = "OnJobStart";
        public const string EVENT_JOB_END = "OnJobEnd";

        // キャプチャの縮小率 (実画面ピクセルに対して)
        private float _scale = 1f;

        // ぼかしの回数
        private int _blur_count = 0;

        // NGUI (UITexture) で表示するか
        private bool _isNGUI = true;

        // 作ったテクスチャ
        private Texture2D _texture;

        // NGUI でない時の表示
        private GTextureObject _texture_object;

        /// <summary>
        /// キャプチャを始める
        /// </summary>
        /// <param name="f_scale">実画面に対する縮小率</param>
        /// <param name="i_blur_count">ぼかしをかける回数</param>
        /// <param name="bIsCaptureAtEndOfFrame">このフレームの描画が終わってからキャプチャするか</param>
        /// <param name="bNGUI">UITexture で表示するか (false なら GTextureObject)</param>
        public void Init(float f_scale, int i_blur_count, bool bIsCaptureAtEndOfFrame, bool bNGUI)
        {
            _scale = f_scale;
            _blur_count = i_blur_count;
            _isNGUI = bNGUI;

            // The capture runs in a coroutine so it can optionally wait for the frame to finish
            // rendering.
            StartCoroutine(CoroutineCapture(bIsCaptureAtEndOfFrame));
        }

        private IEnumerator CoroutineCapture(bool bIsCaptureAtEndOfFrame)
        {
            if (bIsCaptureAtEndOfFrame)
            {
                // Waiting for the end of the frame lets ReadPixels see the fully rendered frame.
                yield return new WaitForEndOfFrame();
            }

            // If the object was disposed during the wait, the job stops without dispatching either
            // event.
            if (isDisposed)
            {
                yield break;
            }

            dispatchEvent(EVENT_JOB_START);

            // キャプチャ
            int sw = Screen.width;
            int sh = Screen.height;
            Texture2D tx_screen = new Texture2D(sw, sh, TextureFormat.RGBA32, false);
            // ReadPixels copies the whole screen from the current render target into the temporary
            // texture.
            tx_screen.ReadPixels(new Rect(0, 0, sw, sh), 0, 0);
            Color32[] pixels_screen = tx_screen.GetPixels32();
            // The temporary texture is destroyed once its pixels have been copied out.
            Destroy(tx_screen);

            // 縮小
            int w = Math.Max(1, (int)(sw * _scale));
            int h = Math.Max(1, (int)(sh * _scale));
            Color32[] pixels = Shrink(pixels_screen, sw, sh, w, h);

            // ぼかし
            for (int i = 0; i < _blur_count; i++)
            {
                // Each pass averages over a 3x3 neighbourhood, so more passes spread the blur
                // wider.
                pixels = Blur(pixels, w, h);
            }

            _texture = new Texture2D(w, h, TextureFormat.RGBA32, false);
            _texture.SetPixels32(pixels);
            _texture.Apply(false, false);

            // 表示
            if (_isNGUI)
            {
                UITexture ut = gameObject.AddComponent<UITexture>();
                ut.mainTexture = _texture;
                ut.width = w;
                ut.height = h;
            }
            else
            {
                _texture_object = GTextureObject.New(_texture);
                GUnity.AddChildTo(_texture_object.gameObject, gameObject);
                InitObjectView(_texture_object.gameObject);
            }
            // The current color and alpha are reapplied so the new display matches them.
            SetColor(color, true);
            SetAlpha(alpha, true);

            dispatchEvent(EVENT_JOB_END);
        }

        // 面積平均で縮小
        private static Color32[] Shrink(Color32[] src, int sw, int sh, int w, int h)
        {
            Color32[] dst = new Color32[w * h];
            for (int y = 0; y < h; y++)
            {
                // Output row y covers source rows sy0 to sy1; with sh=1080 and h=270, row 0 uses
                // rows 0 to 3. The Max keeps at least one row when the output is larger than the
                // source.
                int sy0 = y * sh / h;
                int sy1 = Math.Max(sy0 + 1, (y + 1) * sh / h);
                for (int x = 0; x < w; x++)
                {
                    int sx0 = x * sw / w;
                    int sx1 = Math.Max(sx0 + 1, (x + 1) * sw / w);

                    int r = 0, g = 0, b = 0, n = 0;
                    // The bounds checks keep indices inside the source even if sy1 or sx1
                    // overshoots.
                    for (int yy = sy0; yy < sy1 && yy < sh; yy++)
                    {
                        for (int xx = sx0; xx < sx1 && xx < sw; xx++)
                        {
                            Color32 c = src[yy * sw + xx];
                            r += c.r; g += c.g; b += c.b; n++;
                        }
                    }
                    if (n < 1) n = 1;
                    // Channels are averaged with truncation, and alpha is forced to 255, so the
                    // result is fully opaque.
                    dst[y * w + x] = new Color32((byte)(r / n), (byte)(g / n), (byte)(b / n), 255);
                }
            }
            return dst;
        }

        // 3x3 の平均でぼかす
        private static Color32[] Blur(Color32[] src, int w, int h)
        {
            Color32[] dst = new Color32[w * h];
            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    int r = 0, g = 0, b = 0, n = 0;
                    // Neighbours outside the image are skipped, so n is 9 inside the image, 6 on
                    // edges and 4 in corners; the center pixel keeps n at least 1.
                    for (int dy = -1; dy <= 1; dy++)
                    {
                        int yy = y + dy;
                        if (yy < 0 || yy >= h) continue;
                        for (int dx = -1; dx <= 1; dx++)
                        {
                            int xx = x + dx;
                            if (xx < 0 || xx >= w) continue;
                            Color32 c = src[yy * w + xx];
                            r += c.r; g += c.g; b += c.b; n++;
                        }
                    }
                    dst[y * w + x] = new Color32((byte)(r / n), (byte)(g / n), (byte)(b / n), 255);
                }
            }
            return dst;
        }

        public override void SetAlpha(float value, bool bWithUIWidget)
        {
            base.SetAlpha(value, bWithUIWidget);
            // The GTextureObject exists only in the non-NGUI mode, so it needs the value passed on
            // by hand.
            if (_texture_object != null)
            {
                _texture_object.alpha = value;
            }
        }

        public override void SetColor(Color value, bool bWithUIWidget)
        {
            base.SetColor(value, bWithUIWidget);
            if (_texture_object != null)
            {
                _texture_object.color = value;
            }
        }

        public override void Dispose(EventManager evtm = null)
        {
            // A second call returns at once, so the texture is destroyed only once.
            if (isDisposed) { return; }

            if (_texture != null)
            {
                // The texture was created by this component, so it is destroyed here.
                Destroy(_texture);
            }
            _texture = null;
            _texture_object = null;
            base.Dispose(evtm);
        }
    }
}
