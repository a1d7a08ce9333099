/*
 * Shows one item slot: the item icon, its count, and a half-transparent cooldown overlay with a
 * seconds label. SetUseItem loads the icon once and sets the count. UpdateItem redraws the overlay
 * from the remaining count and cooldown.
 */
using UnityEngine;
namespace CA.Act
{
    /// <summary>
    /// アイテム欄
    /// </summary>
    public class CsItemSlot : MonoBehaviour
    {
        /// <summary>
        /// フレームオブジェクト
        /// </summary>
        public GameObject itemFrameObj;
        /// <summary>
        /// テクスチャ
        /// </summary>
        public UITexture itemTexture;
        /// <summary>
        /// 数表示
        /// </summary>
        public UILabel itemLabel;
        /// <summary>
        /// 残クール
        /// </summary>
        public UISprite itemCoolFiil;
        public UILabel itemCoolTimeLabel;

        private UnityEngine.Color _color_alpha_zero = new UnityEngine.Color32(255 ,255,255,0);
        private UnityEngine.Color _color_alpha_half = new UnityEngine.Color32(255, 255, 255, 123);
        /// <summary>
        /// クール描画サイズ
        /// </summary>
        private const float COOL_WIDTH = 55;
        void Start()
        {

        }

        void Update()
        {

        }

        /// <summary>
        /// 設定
        /// </summary>
        /// <param name="it"></param>
        public void SetUseItem(AC.UseItem it)
        {
            // The icon is requested only while the texture is empty, so later calls just refresh
            // the count. The overlay is cleared only at that first load.
            this.itemFrameObj.SetActive(true);
            if (this.itemTexture.mainTexture == null)
            {
                CAPlay.rsc.SetTextureThumbNail(
                    this.itemTexture,
                    CACFG.GetImgName(it.tid),
                    null, 0, 0);
                this.itemCoolFiil.color = this._color_alpha_zero;
            }
            this.itemLabel.text = it.count.ToString();
        }

        public void UpdateItem(AC.UseItem it)
        {
            // With none left, a full-width half-transparent overlay is shown; the cooldown label
            // is left as it was.
            if (it.count == 0)
            {    // 全部使った
                this.itemCoolFiil.color = this._color_alpha_half;
            this.itemCoolFiil.width = (int)COOL_WIDTH;
            }
            else
            {
                if(it.nowCool == 0)
                {   // リキャスト済
                    this.itemCoolFiil.color = this._color_alpha_zero;
                    this.itemCoolTimeLabel.text = string.Empty;
                }
                else
                {
                    this.itemCoolFiil.color = this._color_alpha_half;
                    // Overlay width is proportional to the remaining cooldown and truncated to an
                    // int. Example: nowCool 150 of coolTime 300 gives 27. The label divides by 60
                    // and shows whole numbers above 10, otherwise one decimal: 150 gives "2.5" and
                    // 900 gives "15".
                    this.itemCoolFiil.width = (int)(COOL_WIDTH * ((float)it.nowCool / it.exItem.coolTime));
                    double d_cool_nokori = (double)it.nowCool / 60;
                    this.itemCoolTimeLabel.text =  d_cool_nokori > 10 ? ((int)(d_cool_nokori)).ToString() : string.Format("{0:f1}" , d_cool_nokori);
                }
            }
        }
    }
}
