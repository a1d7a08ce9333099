/*
 * Shows a single price: an icon followed by a " x count" label on one line in the popup, then
 * either an alert button or yes/no buttons. Each static New builds the popup, places the icon and
 * label through Set, adds the buttons, and returns the PopBasic. The icons are created directly on
 * the popup rather than through AddIcon, so End finalizes without moving them.
 */
using UnityEngine;
using Zenbenia;
using Zenbenia.Unity;

namespace CA.UI
{
    public class PopSinglePrice : CAPopFactory
    {
        const float SIZE_ICON = 32f;

        private PopSinglePrice(string s_title, string s_msg)
        {
            InitAsPopCommon(s_title, s_msg, 20);
        }

        public static PopBasic NewForSphere(string s_title, string s_msg, long i_cnt, bool bAlert)
        {
            PopSinglePrice p = new PopSinglePrice(s_title, s_msg);
            p.SetSphere(i_cnt);
            p.SetButtons(bAlert);
            return p.GetPopupAndDispose();
        }
        public static PopBasic NewForNyang(string s_title, string s_msg, long i_cnt, bool bAlert)
        {
            var p = new PopSinglePrice(s_title, s_msg);
            p.SetNyang(i_cnt);
            p.SetButtons(bAlert);
            return p.GetPopupAndDispose();
        }
        public static PopBasic NewForItem(string s_title, string s_msg, string s_tid, long i_cnt, bool bAlert)
        {
            var p = new PopSinglePrice(s_title, s_msg);
            p.SetItem(s_tid, i_cnt);
            p.SetButtons(bAlert);
            return p.GetPopupAndDispose();
        }

        public override void Dispose()
        {
            base.Dispose();
        }

        /// <summary>
        /// bAlert true gives one confirm button; false gives yes and no buttons.
        /// </summary>
        void SetButtons(bool bAlert)
        {
            if (bAlert)
                EndWithAlert();
            else
                EndWithConfirm();
        }

        /// <summary>
        /// Places the icon and the count label on one line, 10 units below contents_bottom. sx
        /// moves left by half of the label's printed width plus the icon width; a 60-unit label
        /// gives sx = -46, with the label at -30. The icon's scale is read before AddContents and
        /// written back afterwards, so the scale set by the caller is kept.
        /// </summary>
        void Set(MonoBehaviour icon, long i_cnt, Color c)
        {
            var y = _pop.contents_bottom - 10;

            UILabel s = _pop.CreateText(string.Empty, "UICommon/Label/text_normal", 22);
            s.pivot = UIWidget.Pivot.Left;
            s.alignment = NGUIText.Alignment.Left;
            s.color = c;
            GNGUI.SetText(s, " x " + i_cnt);

            var sx = (s.printedSize.x + SIZE_ICON) / -2f;

            var icon_scale_x = icon.scaleX();
            var icon_scale_y = icon.scaleY();
            _pop.AddContents(icon.transform, sx, y, SIZE_ICON, SIZE_ICON, UIWidget.Pivot.Center);
            _pop.AddContents(s.transform, sx + SIZE_ICON / 2, y, SIZE_ICON, SIZE_ICON, UIWidget.Pivot.Center);

            icon.SetScale(icon_scale_x, icon_scale_y);
        }

        private void SetSphere(long i_cnt)
        {
            // Sphere and nyang icons get 10 more depth and a 0.125 scale before Set places them.
            var ic = CACommonIcon.New(CAItemType.sphere, _pop.transform);
            ic.AddDepth(10);
            ic.SetScales(0.125f);
            Set(ic, i_cnt, CALabel.GetColor(CALabel.TextColor.sphere));
        }
        private void SetNyang(long i_cnt)
        {
            var ic = CACommonIcon.New(CAItemType.nyang, _pop.transform);
            ic.AddDepth(10);
            ic.SetScales(0.125f);
            Set(ic, i_cnt, CALabel.GetColor(CALabel.TextColor.nyang));
        }
        private void SetItem(string s_tid, long i_cnt)
        {
            var ic = CAItemSlot.New(_pop.transform);
            ic.SetByTid(s_tid, i_cnt);
            ic.OnViewArea();
            ic.SetScales(0.23880596f);  // item icons are 134 px; 32/134
            Set(ic, i_cnt, new Color(1f, 1f, 1f));
        }
    }
}
