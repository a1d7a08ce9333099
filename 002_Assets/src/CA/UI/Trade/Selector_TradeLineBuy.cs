/*
 * Shows one product row in the trade buy list: an item-slot thumbnail, the product name and its
 * price in either sphere or nyang. SetProduct stores a server product and redraws right away only
 * once the view exists; SetContents rebuilds the thumbnail on each call. A click on an unselected
 * row raises the select event, and a click on a row whose isSelected was set true raises the
 * command event. ShowContext opens a detail popup for item products or a tooltip for type
 * products.
 */
using UnityEngine;

using Zenbenia;
using Zenbenia.GInput;
using Zenbenia.Unity;

using CA.P;
using CA.F;
using CA.ServerData;
using UnityEngine.UI;
using Zenbenia.Xml;

namespace CA.UI.Trade
{
    /// <summary>
    /// 거래소 라인 구매 셀렉터 클래스
    /// </summary>
    public class SelectorTradeLineBuy : SelectorLine
    {
        public const string	PREFAB = "Scenes/Sim/Selector/SelectorTradeLineBuy";

        public const string EVENT_SELECT = "OnSelect";
        public const string EVENT_COMMAND = "OnCommand";

        public GameObject go_selected;
        public UILabel lb_name;
        public CAIconPrice icon_price;
        public UILabel lb_price;
        public CAButton btn_bg;

        CAItemSlot _thumb;

        public CASD_TradeProduct product { get; private set; }

        bool _isSelected;
        /// <summary>
        /// Only a setter: the stored flag decides which event OnClickThis raises, and the highlight
        /// object follows it.
        /// </summary>
        public override bool isSelected
        {
            set
            {
                _isSelected = value;
                GUnity.SetActive(go_selected, value);
            }
        }

        public override void Awake()
        {
            base.Awake();

            eventManager.AddEventListener(btn_bg, EVENT_CLICK, OnClickThis);
        }

        void OnClickThis(GEvent evt)
        {
            // Clicking twice on the same row gives select, then command, but only if the listener
            // has set isSelected true in between.
            if(_isSelected)
            {
                dispatchEvent(EVENT_COMMAND);
            }
            else
            {
                dispatchEvent(EVENT_SELECT);
            }
        }

        public void SetProduct(CASD_TradeProduct pd)
        {
            this.product = pd;
            // Without a view the product is just stored, so the row must be drawn later through
            // SetContents.
            if(_hasView)
            {
                SetContents();
            }
        }

        public override void SetContents()
        {
            if(product == null)
                return;

            // The old thumbnail is disposed first, so calling SetContents again does not stack
            // slots on the transform.
            CreateItemSlot();

            if(_thumb != null)
            {
                // Item products are shown by tid and other products by type, both with
                // RemainAmount as count; a count of 0 or less greys the slot out.
                if(product.isTypeItem)
                {
                    _thumb.SetByTid(product.ItemTid, product.RemainAmount);
                }
                else
                {
                    _thumb.SetByType(product.type, product.RemainAmount);
                }
                _thumb.SetDisabled(product.RemainAmount <= 0);

                _thumb.OnViewArea();
            }

            lb_name.SetText(CACFG.GetName(product.ItemTid));

            // A sphere price wins over nyang: Sphere 5 with Nyang 100 shows 5 with the sphere
            // icon, and only Sphere 0 falls back to the nyang price.
            if(product.Sphere > 0)
            {
                icon_price.SetIconSphere();
                lb_price.SetText(product.Sphere);
                if(lb_price != null)
                    lb_price.color = CALabel.GetColor(CALabel.TextColor.sphere);
            }
            else
            {
                icon_price.SetIconNyang();
                lb_price.SetText(product.Nyang);
                if(lb_price != null)
                    lb_price.color = CALabel.GetColor(CALabel.TextColor.nyang);
            }
        }

        void CreateItemSlot()
        {
            if(_thumb != null)
            {
                _thumb.Dispose();
                _thumb = null;
            }

            var slot = CAItemSlot.New(transform);
            slot.SetScales(0.7f);
            slot.SetXY(0, 29f);
            // Keeps the remaining amount visible on the thumbnail at all times.
            slot.isViewCountAlways = true;
            slot.DisableButtonMode();

            _thumb = slot;
        }

        public void ShowContext()
        {
            if(product == null)
                return;

            // An item product with no config shows nothing, and a type product with empty type
            // text shows no tooltip.
            if(product.isTypeItem)
            {
                var cfg = CACFG.GetConfig(product.ItemTid);
                if(cfg == null)
                    return;

                var ctx = CAContext.New(this);
                ctx.SetConfig(cfg);
                ctx.AddDesc(CAText.Get("HELP_TRADE_CONTEXT_BUY"), "00AEFF", true);
            }
            else
            {
                string str = CAG.GetItemTypeText(product.type);
                if(string.IsNullOrEmpty(str) == false)
                {
                    CAContextToolTip.New(transform, str, 0f, 48f, true);
                }
            }
        }
    }
}
