/*
 * Shows one shop row for an in-app product. Init stores the product, and SetContents fills in the
 * title, description, price button, purchase-limit and availability text, and thumbnail. It
 * forwards button clicks as the row's own EVENT_CLICK so that the list owner can read data.
 */
namespace CA.UI.Shop {
    public class GameShopProductsLine : Zenbenia.Unity.GScrollItem {

        public CAIAPProduct data { get; private set; }
        public UILabel lb_name;
        public UILabel lb_desc;
        public UILabel lb_desc_disable;
        public CAButton btn_buy;
        public UITexture tx_img;

        public void Init(CAIAPProduct pd) {
            data = pd;
        }

        public override void SetContents() {
            // With no product set, nothing is drawn and no click listener is added.
            if (data == null) { return; }
            Zenbenia.Unity.GNGUI.SetText(lb_name, data.Title);
            System.Text.StringBuilder sb_disable_desc = new System.Text.StringBuilder();

            // The per-user limit is shown only when its max is above 0, as count/max. The count is
            // green while below the max and red at or above it, so 2/3 is green and 3/3 is red.
            if(data.opt_1_MaxCountPerUser > 0) {
                sb_disable_desc.Append("\n");
                sb_disable_desc.Append(CAText.Get("TEXT_GAMESHOP_LIMIT_COUNT_USER"));
                
                if( data.opt_1_SumCountPerUser < data.opt_1_MaxCountPerUser) {
                    sb_disable_desc.Append(string.Format(" [55FFCC]{0}[-][FFFFFF]/{1}[-]", data.opt_1_SumCountPerUser, data.opt_1_MaxCountPerUser));
                }
                else {
                    sb_disable_desc.Append(string.Format(" [FF5555]{0}[-][FFFFFF]/{1}[-]", data.opt_1_SumCountPerUser, data.opt_1_MaxCountPerUser));
                }
            }
            // The per-day limit follows the same rule with its own counters.
            if (data.opt_2_MaxCountPerDay > 0) {
                sb_disable_desc.Append("\n");
                sb_disable_desc.Append(CAText.Get("TEXT_GAMESHOP_LIMIT_COUNT_DAY"));

                if (data.opt_2_SumCountPerDay < data.opt_2_MaxCountPerDay) {
                    sb_disable_desc.Append(string.Format(" [55FFCC]{0}[-][FFFFFF]/{1}[-]", data.opt_2_SumCountPerDay, data.opt_2_MaxCountPerDay));
                }
                else {
                    sb_disable_desc.Append(string.Format(" [FF5555]{0}[-][FFFFFF]/{1}[-]", data.opt_2_SumCountPerDay, data.opt_2_MaxCountPerDay));
                }
            }

            // A buyable-from date line is added only when opt_3 or opt_4 disables the product and
            // a date exists; it is shown in local time with the localized date format.
            if (data.opt_3_isDisabled || data.opt_4_isDisabled) {
                if(data.hasEnableDt) {
                    sb_disable_desc.Append("\n");
                    sb_disable_desc.Append(CAText.Get("TEXT_GAMESHOP_BUYABLE_DAY", data.lastEnableDt.ToLocalTime().ToString(CAText.Get("DATE_FORMAT_YYYYMMDD"))));
                }
            }
            
            Zenbenia.Unity.GNGUI.SetText(lb_desc, data.Description);

            if (btn_buy != null) {
                btn_buy.SetButtonText(data.CurrencyText);

                // A product that cannot be bought gets a button with tweens disabled and half
                // alpha; the click listener below is still attached.
                if (!data.CanPurchase) {
                    btn_buy.DisableButtonTween();
                    btn_buy.alpha = 0.5f;
                }
            }

            Zenbenia.Unity.GNGUI.SetText(lb_desc_disable, sb_disable_desc.ToString());
            // The limit text is always built, but it is visible only when the product cannot be
            // purchased.
            Zenbenia.Unity.GUnity.SetActive(lb_desc_disable, !data.CanPurchase);
            

            if (!string.IsNullOrEmpty(data.Thumbnail)) {
                // The texture loads asynchronously; the widget is resized only if a texture
                // actually arrived.
                CAPlay.rsc.SetTexture(tx_img, data.Thumbnail, (Zenbenia.Unity.IO.GLoaderTexture gtx) => {
                    if (gtx.hasTexture) {
                        Zenbenia.Unity.GNGUI.SetTextureSize(tx_img, gtx.texture);
                    }
                });
            }

            // Rebroadcasts the buy-button click as the row's own click event.
            eventManager.AddEventListener(btn_buy, EVENT_CLICK, (Zenbenia.Unity.GEvent ev) => {
                dispatchEvent(EVENT_CLICK);
            });
        }
    }
}
