/*
 * An equipment slot button in an agent detail view, shown in one of three states: locked, empty
 * and addable, or holding an item. SetItem disposes any earlier thumbnail and builds a scaled,
 * display-only item thumbnail under this transform. The status setter then shows only the parts
 * for the current state: the lock icon, the add icon, or the thumbnail with its label. Set status
 * after SetItem, because the setter toggles whichever thumbnail exists at that moment.
 */
using Zenbenia.Unity;
using UnityEngine;

namespace CA.UI {
    public class ViewAgentDetailEquipSlot : CAButton {
        public const string PREFAB = "Scenes/Sim/View/ViewAgentDetailEquipSlot";

        public enum STATUS {
            EQUIP, ADD, LOCK
        }

        public UITexture tx_lock;
        public UITexture tx_add;
        public GameObject go_addable;

        public int slotNo { get; set; }
        public long Id_Haven { get; set; }

        public bool isSelected {
            get {
                // With no thumbnail this reads false. Setting it with no thumbnail is ignored, so
                // selection is not kept across SetItem.
                return _thumb != null && _thumb.isSelected;
            }

            set {
                if (_thumb != null) {
                    _thumb.isSelected = value;
                }
            }
        }

        public CAItemSlot thumb {
            get {
                return _thumb;
            }
        }

        private CAItemSlot _thumb;

        private STATUS _status;
        public STATUS status {
            get { return _status; }
            set {
                _status = value;

                GUnity.SetActive(tx_lock, _status == STATUS.LOCK);
                GUnity.SetActive(tx_add, _status == STATUS.ADD);
                // If a thumbnail is built by a later SetItem, it is not shown or hidden until
                // status is assigned again.
                GUnity.SetActive(_thumb, _status == STATUS.EQUIP);
                GUnity.SetActive(label, _status == STATUS.EQUIP);
            }
        }

        public CAUO_Item_Equip item { get; private set; }
        public string Tid_item {
            get {
                // Returns an empty string rather than null when the slot holds no item.
                return item == null ? string.Empty : item.Tid;
            }
        }

        public override void Awake() {
            base.Awake();
            // go_addable starts hidden, and nothing in this class turns it on.
            GUnity.ActiveOff(go_addable);
        }

        public void Init(int i_slotNo, long l_id_Haven) {
            slotNo = i_slotNo;
            Id_Haven = l_id_Haven;
        }

        public void SetItem(CAUO_Item_Equip it) {
            if(_thumb != null) {
                // The old thumbnail is disposed before a new one is built, so the slot does not
                // stack thumbnails.
                _thumb.Dispose(null);
            }

            if(it != null) {
                var t = CAItemSlot.New(transform, null);
                t.SetScales(0.4477612f);

                // The thumbnail is display-only, so clicks are handled by this slot button.
                t.DisableButtonMode();
                t.isViewButton = false;
                t.SetByUserObject(it);
                t.OnViewArea();
                _thumb = t;
            }

            item = it;
        }

        public void ShowReleaseContext() {
            // Does nothing on a slot with no thumbnail.
            if(_thumb == null) {
                return;
            }

            var ctx = _thumb.ShowContext();
            if (ctx != null) {
                // An empty description comes first, then the release hint in red.
                ctx.AddDesc(string.Empty, null, true);
                ctx.AddDesc(CAText.Get("CLICK_TO_RELEASE_EQUIP"), "FF5555", true);
            }
        }
    }
}
