/*
 * Shows one buff in a slot: an icon texture tinted with the buff's colour and a label with one
 * chosen buff value. SetBuff stores the buff, shows or hides the slot, and then fills the label
 * through RefreshStackText, which can also be called on its own to update the number.
 */
using Zenbenia.Unity;
using UnityEngine;

namespace CA.Act {
    /// <summary>
    /// 유닛 착용장착 버블 하단 상태정보박스, 슬롯 단일
    /// </summary>
    public class CsBottomCharacterSlotBuff : GMonoBehaviour {
        public const string PREFAB = "Prefab/BottomCharacterSlotBuff";
        public UITexture tx_img;
        public UILabel lb_count;

        /// <summary>
        /// Buff last given to SetBuff, kept so RefreshStackText can read it again; null means the
        /// slot is hidden.
        /// </summary>
        GActObject.GAOBuff _linked_buff;
        public void SetBuff( GActObject.GAOBuff bf) {
            _linked_buff = bf;
            if( bf == null) {
                GUnity.ActiveOff( this);
            } else {
                GUnity.ActiveOn( this);
                CAPlay.rsc.SetTextureBuffIcon( tx_img, bf.data.icon, null, 0, 0);
                if( tx_img != null) {
                    tx_img.color = bf.data.icon_color;
                }
            }
            // Runs in both branches; with a null buff it returns early, so the label keeps its old
            // text while hidden.
            RefreshStackText();
        }

        public void RefreshStackText() {
            var bf = _linked_buff;
            if( bf == null) {
                return;
            }
            var cvs = string.Empty;
            // view_stack_as selects the value shown; 0 and unlisted values leave an empty string,
            // clearing the label.
            switch( bf.data.view_stack_as) {
                default:
                case 0: break;
                case 1: cvs = bf.v1.ToString(); break;
                case 2: cvs = bf.v2.ToString(); break;
                case 3: cvs = bf.v3.ToString(); break;
                case 4:
                    // Frames become seconds at 60 per second; if frames remain but the quotient is
                    // zero or less, 1 is shown, so a running buff never reads 0.
                    var sec = bf.frame_remain/60;
                    if ( bf.frame_remain > 0 && sec <= 0) {
                        sec = 1;
                    }
                    cvs = sec.ToString(); break;
                case 5: cvs = bf.shield.ToString(); break;
                case 6: cvs = bf.count_active_remain.ToString(); break;
                case 7: cvs = bf.remain_count_retain_hit.ToString(); break;
                case 8: cvs = bf.remain_count_retain_damaged.ToString(); break;
                case 9: cvs = bf.Lv.ToString(); break;
            }
            GNGUI.SetText( lb_count, cvs);
        }
    }
}
