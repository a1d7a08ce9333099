/*
 * Plays a 120-frame pop animation of an item icon. SetUseItemIcon sets the texture and restarts
 * the counter, and Update scales the object each frame and disposes it at frame 120.
 */
using UnityEngine;
namespace CA.Act
{
    /// <summary>
    /// アイテムを使ったときの表示
    /// </summary>
    public class CsItemUseEffect : Zenbenia.Unity.GMonoBehaviour
    {
        public UITexture UseItemTexture;
        /// <summary>
        /// 何フレーム目か
        /// </summary>
        private int useItemFrame = 999;

        public void SetUseItemIcon(string s_tid)
        {
            // A null or empty id leaves the counter untouched, so no animation starts.
            if (string.IsNullOrEmpty(s_tid))
            {
                return;
            }
            this.useItemFrame = 0;
            CACFG_Row cfg = CACFG.GetConfig(s_tid);
            // Without a config row, the animation still runs with the current texture.
            if (cfg != null)
            {
                CAPlay.rsc.SetTextureFullPath(this.UseItemTexture, cfg.ImgPathThumb, null, 0, 0, false);
            }
        }

        public override void Update()
        {
            base.Update();
            // アイテムをつかったとき
            if (this.useItemFrame > 125)
            {
                return;
            }
            this.useItemFrame++;
            float sc = 1f;
            // Scale grows from 0.05 to 1 over frames 1–13, stays 1 through frame 106 because
            // unlisted frames keep sc = 1, and mirrors back down over frames 107–119.
            switch (this.useItemFrame)
            {
                case 1: sc = 0.05f; break;
                case 119: sc = 0.05f; break;
                case 2: sc = 0.25f; break;
                case 118: sc = 0.25f; break;
                case 3: sc = 0.45f; break;
                case 117: sc = 0.45f; break;
                case 4: sc = 0.55f; break;
                case 116: sc = 0.55f; break;
                case 5: sc = 0.64f; break;
                case 115: sc = 0.64f; break;
                case 6: sc = 0.72f; break;
                case 114: sc = 0.72f; break;
                case 7: sc = 0.79f; break;
                case 113: sc = 0.79f; break;
                case 8: sc = 0.85f; break;
                case 112: sc = 0.85f; break;
                case 9: sc = 0.9f; break;
                case 111: sc = 0.9f; break;
                case 10: sc = 0.94f; break;
                case 110: sc = 0.94f; break;
                case 11: sc = 0.97f; break;
                case 109: sc = 0.97f; break;
                case 12: sc = 0.99f; break;
                case 108: sc = 0.99f; break;
                case 13: sc = 1f; break;
                case 107: sc = 1f; break;
            }
            Zenbenia.Unity.GUnity.SetScales(this, sc);
            // Disposed at frame 120; the counter check above stops updates once it passes 125.
            if (this.useItemFrame == 120)
            {
                this.Dispose(null);
            }
        }

        /// <summary>
        /// Resource path used to load this effect.
        /// </summary>
        public static string PREFAB = "Prefab/CsItemUseEffect";
    }
}
