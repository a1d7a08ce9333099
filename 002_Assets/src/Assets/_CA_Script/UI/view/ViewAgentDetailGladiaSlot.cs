/*
 * A clickable slot that shows a gladia thumbnail. The inner button's click is re-dispatched as
 * this component's own EVENT_CLICK, so listeners subscribe to the slot itself. Set hides and
 * clears the image for null, or shows it and loads the config's thumbnail path.
 */
using Zenbenia.Unity;
using UnityEngine;

namespace CA.UI {
    public class ViewAgentDetailGladiaSlot : GMonoBehaviour {
        public const string PREFAB = "Scenes/Sim/View/ViewAgentDetailGladiaSlot";

        public CAButton btn;
        public UITexture tx_img;

        public int slotNo { get; set; }
        public CAUO_Gladia gladia { get; private set; }

        public override void Awake() {
            base.Awake();

            eventManager.AddEventListener(btn, EVENT_CLICK, OnClickThis);
        }

        void OnClickThis(GEvent evt) {
            dispatchEvent(EVENT_CLICK);
        }

        public void Set(CAUO_Gladia gd) {
            gladia = gd;
            if (gd == null) {
                GUnity.ActiveOff(tx_img);
                if (tx_img != null) {
                    // The texture is cleared as well as hidden, so the previous gladia's image is
                    // dropped.
                    tx_img.mainTexture = null;
                }
                return;
            }

            GUnity.ActiveOn(tx_img);
            CAPlay.rsc.SetTextureFullPath(tx_img, gd.config.ImgPathThumb, null, 0, 0, false);
        }
    }
}
