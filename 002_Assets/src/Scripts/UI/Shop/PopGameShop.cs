/*
 * An in-app shop popup with three tabs: sphere packs, a monthly regular package and a list of
 * other kits. Start wires the tabs and the close button, then calls ResetShop, which shows a
 * loading view and builds a fresh CAIAP child. When CAIAP raises OnInited, the buy buttons get
 * their platform-specific product ids, the monthly tab is shown or hidden, the kit list is built
 * and the starting tab is chosen. A purchase first asks the server whether the product is buyable,
 * then asks it to check the product, and only then hands the id to CAIAP. When CAIAP reports the
 * end of a purchase process, the whole shop is rebuilt through ResetShop.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Zenbenia.Unity;
using CA.UI;
using CA.ServerData;
namespace CA.UI.Shop
{
public class PopGameShop : Zenbenia.Unity.GMonoBehaviour
{
    /// <summary>
    /// Resource path of the prefab that New instantiates under CAPlay.trans.
    /// </summary>
    protected const string PREFAB = "Scenes/Sim/Pop/PopGameShop";

    public UnityEngine.GameObject go_loading;
    public UnityEngine.GameObject go_contents;
    public CAButton btn_close;
    public CAButton tab_sphere;
    public CAButton tab_daily_pack;
    public CAButton tab_intro_kit;

    public UnityEngine.GameObject go_sphere;
    public CAButton btn_sphere_buy_100;
    public CAButton btn_sphere_buy_500;
    public CAButton btn_sphere_buy_1000;
    public CAButton btn_sphere_buy_3000;
    public CAButton btn_sphere_buy_5000;
    public CAButton btn_sphere_buy_10000;

    public UnityEngine.GameObject go_daily_pack;
    public CAButton btn_sphere_buy_monthly_regular;
    public UILabel lb_daily_pack_next_dt;
    public UITexture tx_daily_pack;

    public UnityEngine.GameObject go_intro_kit;
    public UnityEngine.GameObject go_line_org_kit;
    public Zenbenia.Unity.GScrollView list_view_kit;
    public UnityEngine.GameObject lb_no_list_kit;

    public UILabel lb_ment;

    #region TAB
    /// <summary>
    /// Each value is stored in its tab button's button_id_enum and read back in OnClickTab.
    /// </summary>
    public enum TAB
    {
        NONE = 0,
        SPHERE = 1,
        DAILY_PACK,
        INTRO_KIT,
    }
    /// <summary>
    /// The tab currently shown. It is used as the fallback when _tab_default is NONE at the end of
    /// OnIAPInit.
    /// </summary>
    private TAB _tab;
    /// <summary>
    /// The tab the caller asked for. OnIAPInit may replace it with a tab that has something to buy.
    /// </summary>
    protected TAB _tab_default = TAB.SPHERE;
    /// <summary>
    /// Number of kit lines whose product can be purchased, as counted by RefreshListKit.
    /// </summary>
    protected int _count_buyable_kit = 0;
    /// <summary>
    /// True only when the monthly product exists, has a thumbnail and reports CanPurchase.
    /// </summary>
    protected bool _isEnableDailyRegular = false;
    /// <summary>
    /// Set when none of the monthly product ids appears in the store's product list.
    /// </summary>
    protected bool _isNotSaleDailyRegular = false;

    #endregion
    /// <summary>
    /// The default tab is stored right after instantiation; Start, which Unity calls later, uses it
    /// through ResetShop and OnIAPInit.
    /// </summary>
    public static PopGameShop New(TAB tab_default = TAB.SPHERE)
    {
        PopGameShop popGameShop = GMonoBehaviour.New<PopGameShop>(PREFAB, CAPlay.trans);
        popGameShop._tab_default = tab_default;
        GNGUI.BringForward(popGameShop, true);
        return popGameShop;
    }

    public override void Start()
    {
        base.Start();
        CAUISimTalkChecker.New(CASD_Script.MENU.store);

        this.InitTab(this.tab_sphere, TAB.SPHERE);
        this.InitTab(this.tab_daily_pack, TAB.DAILY_PACK);
        this.InitTab(this.tab_intro_kit, TAB.INTRO_KIT);

        this.eventManager.AddEventListener(btn_close, EVENT_CLICK, (GEvent e1) =>
        {
            Dispose();
        });
        ResetShop();
    }
    private CAIAP _iap = null;

    private void ResetShop()
    {
        // Drops the previous CAIAP and its listeners so its events no longer reach this popup.
        // This path also runs after every purchase process.
        if (_iap != null)
        {
            eventManager.RemoveEventListener(_iap);
            _iap.Dispose();
            _iap = null;
        }
        GUnity.ActiveOn(go_loading);
        GUnity.ActiveOff(go_contents);

        // The kit line template stays hidden; RefreshListKit shows clones of it instead.
        GUnity.ActiveOff(go_line_org_kit);
        GUnity.ActiveOff(lb_no_list_kit);

        GameObject go_iap = new GameObject();
        GUnity.AddChildTo(go_iap, gameObject);
        // CAIAP is created on a new GameObject added as a child of this popup.
        _iap = go_iap.AddComponent<CAIAP>();
        eventManager.AddEventListener(_iap, "OnInited", OnIAPInit);
        eventManager.AddEventListener(_iap, "OnEndProcess", OnIAPEndProcess);
        // Listeners are registered before Init so that an event raised during Init still reaches
        // them.
        _iap.Init();
    }

    void OnIAPEndProcess(GEvent evt)
    {
        ResetShop();
    }
    void OnIAPInit(GEvent evt)
    {
        GUnity.ActiveOff(go_loading);
        GUnity.ActiveOn(go_contents);
        string s_Product_Id_Daily_Mothly_Regular = string.Empty;

        // Each branch assigns the six sphere buttons and the monthly package id. An OS not listed
        // in the switch leaves the buttons unassigned and the monthly id empty.
        if(CAApp.IAP_MARKET == CAApp.AppMarket.ONESTORE)
        {
            InitBuyButton(btn_sphere_buy_100, "0910089720");
            InitBuyButton(btn_sphere_buy_500, "0910089721");
            InitBuyButton(btn_sphere_buy_1000, "0910089722");
            InitBuyButton(btn_sphere_buy_3000, "0910089723");
            InitBuyButton(btn_sphere_buy_5000, "0910089724");
            InitBuyButton(btn_sphere_buy_10000, "0910089725");
            s_Product_Id_Daily_Mothly_Regular = "0910089730";
        }
        else
            switch (GUnityPlatform.os)
            {
                case GUnityPlatform.OS.none:
                case GUnityPlatform.OS.Windows:
                case GUnityPlatform.OS.Android:
                    InitBuyButton(btn_sphere_buy_100, "ca_inapp_google_sphere100");
                    InitBuyButton(btn_sphere_buy_500, "ca_inapp_google_sphere500");
                    InitBuyButton(btn_sphere_buy_1000, "ca_inapp_google_sphere1000");
                    InitBuyButton(btn_sphere_buy_3000, "ca_inapp_google_sphere3000");
                    InitBuyButton(btn_sphere_buy_5000, "ca_inapp_google_sphere5000"); // 5000 스피어 인앱 ID
                    InitBuyButton(btn_sphere_buy_10000, "ca_inapp_google_sphere10000");
                    s_Product_Id_Daily_Mothly_Regular = "ca_inapp_google_package_monthly_regular_02";
                    break;
                case GUnityPlatform.OS.IOS:
                    InitBuyButton(btn_sphere_buy_100, "ca_inapp_ios_sphere100");
                    InitBuyButton(btn_sphere_buy_500, "ca_inapp_ios_sphere500");
                    InitBuyButton(btn_sphere_buy_1000, "ca_inapp_ios_sphere1000");
                    InitBuyButton(btn_sphere_buy_3000, "ca_inapp_ios_sphere3000");
                    InitBuyButton(btn_sphere_buy_5000, "ca_inapp_ios_sphere5000"); // 5000 스피어 인앱 ID
                    InitBuyButton(btn_sphere_buy_10000, "ca_inapp_ios_sphere10000");
                    s_Product_Id_Daily_Mothly_Regular = "ca_inapp_ios_package_monthly_regular_02";
                    break;
            }

        // The monthly package counts as on sale if the product list holds any of the three monthly
        // ids, whichever branch ran above.
        _isNotSaleDailyRegular = _iap.product_list.FindIndex(pd => (pd.ProductId == "ca_inapp_ios_package_monthly_regular_02" || pd.ProductId == "ca_inapp_google_package_monthly_regular_02" || pd.ProductId== "0910089730")) < 0? true : false;
            
        if (_isNotSaleDailyRegular)
        {
            GUnity.ActiveOff(tab_daily_pack);
        }
        else
        {
            GUnity.ActiveOn(tab_daily_pack);
            InitBuyButton(btn_sphere_buy_monthly_regular, s_Product_Id_Daily_Mothly_Regular);
        }

        // Reset before being re-evaluated, because OnIAPInit runs again after each reset.
        _isEnableDailyRegular = false;
        GUnity.ActiveOff(lb_daily_pack_next_dt);
        CAIAPProduct pd = _iap.GetProduct(s_Product_Id_Daily_Mothly_Regular);
        // With no product or no thumbnail, _isEnableDailyRegular stays false, so the daily pack
        // tab cannot become the starting tab.
        if (pd != null && !string.IsNullOrEmpty(pd.Thumbnail))
        {
            CAPlay.rsc.SetTexture(tx_daily_pack, pd.Thumbnail, (gtx) =>
            {
                if (gtx.hasTexture)
                {
                    GNGUI.SetTextureSize(tx_daily_pack, gtx.texture);
                }
            });

            _isEnableDailyRegular= pd.CanPurchase;
            // The next-buyable date label appears only when the product carries an enable date,
            // shown in local time.
            if (pd.hasEnableDt)
            {
                GUnity.ActiveOn(lb_daily_pack_next_dt);
                GNGUI.SetText(lb_daily_pack_next_dt, CAText.Get("TEXT_GAMESHOP_BUYABLE_DAY",
                    pd.lastEnableDt.ToLocalTime().ToString(CAText.Get("DATE_FORMAT_YYYYMMDD"))));
            }
        }
        // Built before the tab is chosen, because the fallback below reads _count_buyable_kit.
        RefreshListKit();
        // Fallback order: INTRO_KIT with no buyable kit becomes DAILY_PACK, and DAILY_PACK that is
        // not buyable or not on sale becomes SPHERE. For example, asking for INTRO_KIT with zero
        // buyable kits and an unbuyable monthly package ends on SPHERE.
        if (_tab_default != TAB.NONE)
        {
            if (_tab_default == TAB.INTRO_KIT
                 && _count_buyable_kit <= 0)
                _tab_default = TAB.DAILY_PACK;

            if (_tab_default == TAB.DAILY_PACK)
            {
                if (!this._isEnableDailyRegular || _isNotSaleDailyRegular)
                {
                    _tab_default = TAB.SPHERE;
                }
            }


            ChangeTab(_tab_default);
        }
        else
            ChangeTab(_tab);
    }

    private void RefreshListKit()
    {
        if (_iap == null 
            || list_view_kit == null)
            return;
        this._count_buyable_kit = 0;
        list_view_kit.ClearLines(this.eventManager);
        // Products flagged opt_1_isDisabled or isFixedProduct get no line. Lines that cannot be
        // purchased still appear but are not counted.
        for (int i = 0, i_end = _iap.product_list.Count; i < i_end; ++i)
        {
            CAIAPProduct pd = _iap.product_list[i];
            if (pd.opt_1_isDisabled)
                continue;
            if (pd.isFixedProduct)
                continue;
            GameObject go_line = GameObject.Instantiate(go_line_org_kit);
            GameShopProductsLine gspl = go_line.GetComponent<GameShopProductsLine>();
            // A clone without a GameShopProductsLine component is skipped and never added to the
            // list.
            if (gspl == null)
                continue;
            gspl.Init(pd);
            list_view_kit.AddLine(gspl, false);
            GUnity.ActiveOn(gspl);
            this.eventManager.AddEventListener(gspl, EVENT_CLICK, this.OnClickKitLine);
            if (pd.CanPurchase)
                ++this._count_buyable_kit;
        }
        // The empty-list label shows only when no line was added.
        GUnity.SetActive(lb_no_list_kit, list_view_kit.CountLine <= 0);
    }
    private void InitTab(CAButton btn, TAB t)
    {
        if (btn == null)
            return;
        // Storing the enum on the button lets a single handler serve all three tabs.
        btn.button_id_enum = t;
        this.eventManager.AddEventListener(btn, EVENT_CLICK, OnClickTab);
    }
    private void InitBuyButton(CAButton btn, string s_button_id)
    {
        if (btn == null)
            return;
        btn.button_id = s_button_id;
        // The button id is set even when the product is unknown, but that button is hidden and
        // gets no click handler.
        CAIAPProduct pd = _iap.GetProduct(s_button_id);
        if (pd == null)
        {
            GUnity.ActiveOff(btn);
            return;
        }
        string s_currency = pd.CurrencyText;
        if (!string.IsNullOrEmpty(s_currency))
            btn.SetButtonText(s_currency);
        // Old listeners are removed first because OnIAPInit runs on every reset; otherwise one
        // button would collect repeated buy handlers.
        this.eventManager.RemoveEventListener(btn);
        this.eventManager.AddEventListener(btn, EVENT_CLICK, this.OnClickBuyProduct);
        // Buttons for products that cannot be purchased stay clickable but are dimmed. The checks
        // in BuyProduct then explain why the purchase is refused.
        if (!pd.CanPurchase)
        {
            btn.DisableButtonTween();
            btn.alpha = 0.5f;
        }

    }
    private void OnClickTab(GEvent evt)
    {
        CAButton btn = evt.GetTarget<CAButton>();
        // Clicks from buttons whose id is not a TAB are ignored.
        if (btn == null || !(btn.button_id_enum is TAB))
            return;
        ChangeTab((TAB)btn.button_id_enum);
    }

    private void ChangeTab(TAB t)
    {
        // Each tab sets its button's checked state and its content object. When a tab button is
        // missing, its content object is still toggled.
        this._tab = t;
        if (this.tab_sphere != null)
            this.tab_sphere.isChecked = t == TAB.SPHERE;
        GUnity.SetActive(this.go_sphere, t == TAB.SPHERE);
        if (this.tab_daily_pack != null)
            this.tab_daily_pack.isChecked = t == TAB.DAILY_PACK;
        GUnity.SetActive(this.go_daily_pack, t == TAB.DAILY_PACK);
        if (this.tab_intro_kit != null)
            this.tab_intro_kit.isChecked = t == TAB.INTRO_KIT;
        GUnity.SetActive(this.go_intro_kit, t == TAB.INTRO_KIT);

        if (this._tab == TAB.INTRO_KIT)
        {
            GNGUI.SetText(this.lb_ment, CAText.Get("TEXT_SHOP_REFUND_1"));
        }
        else
            GNGUI.SetText(this.lb_ment, CAText.Get("TEXT_SHOP_REFUND_1"));
    }
    private void OnClickBuyProduct(GEvent evt)
    {
        CAButton btn = evt.GetTarget<CAButton>();
        if (btn == null || string.IsNullOrEmpty(btn.button_id))
            return;
        BuyProduct(btn.button_id);
    }
    private void OnClickKitLine(GEvent evt)
    {
        GameShopProductsLine gsl = evt.GetTarget<GameShopProductsLine>();
        if (gsl == null || gsl.data == null)
            return;

        CAIAPProduct pd = gsl.data;
        // True means the purchase is blocked and any message has already been shown.
        if (CheckProductBuy(pd))
            return;
        BuyProduct(gsl.data.ProductId);
    }
   protected string DateToString(DateTime dt)
    {
        // Midnight local times show only the date. For example, 00:00 uses the date format, while
        // 09:30 uses the date-and-time format.
        dt = dt.ToLocalTime();
        return dt.Hour == 0 && dt.Minute == 0 ? dt.ToString(CAText.Get("DATE_FORMAT_YYYYMMDD")):
            dt.ToString(CAText.Get("DATE_FORMAT_YYYYMMDDHHMM"));
    }
    /// <summary>
    /// Returns true when the purchase must stop. A null product stops silently. A product that
    /// cannot be purchased shows an alert with the date of the first disabled option, checked in
    /// the order opt_2, opt_3, opt_4; if none applies, a generic toast is shown.
    /// </summary>
    protected bool CheckProductBuy(CAIAPProduct pd)
    {
        if (pd == null)
            return true;
        if (!pd.CanPurchase)
        {
            if (pd.opt_2_isDisabled)
            {
                PopBasic.Alert(null, CAText.Get("MSG_GAMESHOP_CANNOT_BUY_WITH_TIME",
                    DateToString(pd.opt_2_MaxCountPerDayEnableDt)));
                return true;
            }
            if (pd.opt_3_isDisabled)
            {
                PopBasic.Alert(null, CAText.Get("MSG_GAMESHOP_CANNOT_BUY_WITH_TIME",
                    DateToString(pd.opt_3_MinDurationDayEnableDt)));
                return true;
            }
            if (pd.opt_4_isDisabled)
            {
                PopBasic.Alert(null, CAText.Get("MSG_GAMESHOP_CANNOT_BUY_WITH_TIME",
                    DateToString(pd.opt_4_RepeatDurationDayEnableDt)));
                return true;
            }

            CAToast.New(CAText.Get("MSG_GAMESHOP_CANNOT_BUY"));
            return true;
        }
        return false;
    }
    private void BuyProduct(string s_pID)
    {
        if (_iap == null)
            return;

        List<CAWebResultCallBack> rcb_check = null;
        // The ONESTORE market sends its own platform constant; all other markets send
        // CAApp.PLATFORM_SERVER.
        if (CAApp.IAP_MARKET == CAApp.AppMarket.ONESTORE)
            rcb_check = CAPlay.net.Req_Svr_IAP_CheckBuyable(CaGameLib.CONSTANT.DEVICE_PLATFORM.ONESTORE, s_pID);
        else
            rcb_check = CAPlay.net.Req_Svr_IAP_CheckBuyable(CAApp.PLATFORM_SERVER, s_pID);

        rcb_check.Add(wrlt =>
        {
            if (wrlt.CheckError())
                return;
            // The product is re-checked against the flags in the server's response, not the ones
            // loaded at init.
            List<CAIAPProduct> arr_bpg = CAIAPProduct.ParseServerData(wrlt.result);
            // If the product is absent from the response, pd is null and CheckProductBuy stops the
            // purchase silently.
            CAIAPProduct pd = arr_bpg?.Find(d => d.ProductId == s_pID);
            if (CheckProductBuy(pd))
                return;
            CheckProductBuyServer(s_pID);
        });
    }

    private void CheckProductBuyServer(string s_pID)
    {
        List<CAWebResultCallBack> rcb_check = null;
        if (CAApp.IAP_MARKET == CAApp.AppMarket.ONESTORE)
            rcb_check = CAPlay.net.Req_Svr_IAP_CheckProduct(CaGameLib.CONSTANT.DEVICE_PLATFORM.ONESTORE, s_pID);
        else
            rcb_check = CAPlay.net.Req_Svr_IAP_CheckProduct(CAApp.PLATFORM_SERVER, s_pID);

        rcb_check.Add(wrlt =>
        {
            if (wrlt.CheckError())
                return;
            // A missing result object stops the purchase silently; a false Result shows the
            // server's Message.
            Newtonsoft.Json.Linq.JObject jo = Zenbenia.Json.GJSConvert.FirstObjectInTree(wrlt.result, CaGameLib.CONSTANT.PACKET_CODE.Result_Request_BuyProduct.ToString());
            if (jo == null)
                return;
            bool b = Zenbenia.Json.GJSConvert.ToBoolean(jo, "Result", false);
            if (!b)
            {
                string s_mg = Zenbenia.Json.GJSConvert.ToString(jo, "Message");
                PopBasic.Alert(CAText.Get("MSG_GAMESHOP_CANNOT_BUY"), s_mg);
                return;
            }
            // Reads _iap at callback time, because ResetShop may have replaced or cleared it since
            // the request was sent.
            if (_iap != null)
                _iap.BuyProductID(s_pID);
        });

    }
}
}
