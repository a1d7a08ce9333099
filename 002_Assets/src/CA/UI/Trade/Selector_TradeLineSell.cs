/*
 * Shows one row in the trade sell list, for one of three sources: the amount of a point resource,
 * one owned item, or a tid with a count. SetUserPoint, SetSingle and Set each choose one source
 * and clear the other two along with the equip and upgrade flags, but none of them redraws, so
 * SetContents must be called after them. Whether the row can be sold is the item config's sell
 * flag, the equipped and upgrading state, and isTraderBuy taken together. Clicks raise select or
 * command events in the same way as the buy row, and ShowContext opens the matching detail popup.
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
    /// 거래소 라인 판매 셀렉터 클래스
    /// </summary>
    public class SelectorTradeLineSell : SelectorLine
    {
        public const string	PREFAB = "Scenes/Sim/Selector/SelectorTradeLineSell";

        public const string EVENT_SELECT = "OnSelect";
        public const string EVENT_COMMAND = "OnCommand";

        public GameObject go_selected;
        public CAIconPrice icon_price;
        public UILabel lb_price;
        public CAButton btn_bg;

        CAItemSlot _thumb;

        // 단품일 경우
        CAUO_Item _item;
        /// <summary>
        /// 단품일 경우 아이템 객체
        /// </summary>
        public CAUO_Item item { get { return _item; } }
        public bool isSingleItem { get { return _item != null; } }

        // 종류별 단일 아이템일 경우
        CATIDCount _tid_count;
        /// <summary>
        /// 종류별 일 경우 아이템 tid와 개수
        /// </summary>
        public CATIDCount tid_count { get { return _tid_count; } }
        /// <summary>
        /// 타입 포인트일 경우 포인트 타입
        /// </summary>
        public CAItemType _type_point;
        public CAItemType type_point { get { return _type_point; } }

        /// <summary>
        /// Starts true and is overwritten only by SetUserPoint; SetSingle and Set keep whatever
        /// value it had before.
        /// </summary>
        public bool isTraderBuy = true;

        /// <summary>
        /// 타입이 아이템일 경우 해당 아이템의 판매가
        /// </summary>
        public CACFG_Item config_item
        {
            // A single item uses its own config, a tid stack looks its config up by tid, and a
            // point type gives null.
            get
            {
                if(item != null)
                    return item.config_item;
                if(tid_count != null)
                    return CACFG.GetConfigItem(tid_count.tid);
                return null;
            }
        }
        /// <summary>
        /// 판매 가격
        /// </summary>
        public int sell_price
        {
            get
            {
                // Point types are priced by the trader table; items give SaleNyangEach, the price
                // of one unit, so a stack of 10 at 5 each returns 5.
                if(_type_point != CAItemType.none)
                    return CASD_Trader.GetPriceSell(_type_point);

                var cg = config_item;
                return cg != null ? cg.SaleNyangEach : 0;
            }
        }

        /// <summary>
        /// SetContents and ShowContext return early while no source is set.
        /// </summary>
        public bool isEmpty { get { return _item == null && _tid_count == null  && _type_point == CAItemType.none;  } }

        bool _isSelected;
        public override bool isSelected
        {
            set
            {
                _isSelected = value;
                GUnity.SetActive(go_selected, value);
            }
        }

        public bool isEquipSet;    // 장비 장착 중인 경우 판매불가 체크
        public bool isUpgrading;   // 장비 강화 중인 경우 판매불가 체크

        public bool isSellable
        {
            get
            {
                // Any one blocker makes the row unsellable; with no config, as for point types,
                // only the flags and isTraderBuy count.
                if(config_item != null && !config_item.isSellable)
                    return false;
                if(isEquipSet)
                    return false;
                if(isUpgrading)
                    return false;
                if(!isTraderBuy)
                    return false;
                return true;
            }
        }

        public override void Awake()
        {
            base.Awake();

            if(icon_price != null)
                icon_price.SetIcon(CAItemType.nyang);

            eventManager.AddEventListener(btn_bg, EVENT_CLICK, OnClickThis);

            // Saves the label position from the prefab, so SetContents can put it back after
            // centring it at x 0 for an unsellable row.
            _x_lb_price = lb_price.x();
        }

        void OnClickThis(GEvent evt)
        {
            if(_isSelected)
            {
                dispatchEvent(EVENT_COMMAND);
            }
            else
            {
                dispatchEvent(EVENT_SELECT);
            }
        }

        float _x_lb_price;
        public override void SetContents()
        {
            if(isEmpty)
                return;

            CreateItemSlot();

            // A tid stack or a point type cannot be equipped or upgrading, so both flags are
            // cleared for them.
            if(_item == null)
            {
                isEquipSet = false;
                isUpgrading = false;
            }

            if(_thumb != null)
            {
                if(_type_point != CAItemType.none)
                {
                    // A point row shows how much of that point the current haven holds.
                    var haven = CAPlay.view_haven;
                    _thumb.SetByType(_type_point, haven.GetPoint(_type_point));
                }
                else if(_tid_count != null)
                {
                    _thumb.SetByTid(_tid_count.tid, _tid_count.count);
                }
                else if(_item != null)
                {
                    _thumb.SetByUserObject(_item);

                    // An equipable item also shows the agent from its own haven with its AgentId.
                    if(_item is CAUO_Item_Equipable)
                    {
                        var ued = (CAUO_Item_Equipable)_item;
                        var haven = CAPlay.GetHaven(ued.Id_Haven);
                        if(haven != null)
                        {
                           var agent = haven.GetAgent(ued.AgentId);
                            _thumb.SetOwnerAgent(agent);
                        }
                    }
                }

                _thumb.OnViewArea();
            }

            // A block from the config or the trader shows a red X without the icon; a block only
            // from equipping or upgrading still shows the price, in grey.
            if((config_item != null && !config_item.isSellable) || !isTraderBuy)
            {
                lb_price.SetText("X");
                lb_price.SetColor(new Color(1f, 0.3f, 0.3f));
                icon_price.ActiveOff();
                lb_price.SetX(0);
            }
            else
            {
                lb_price.SetText(sell_price);
                lb_price.SetColor(isSellable ? CALabel.GetColor(CALabel.TextColor.nyang) : new Color(0.4f, 0.4f, 0.4f));
                icon_price.ActiveOn();
                lb_price.SetX(_x_lb_price);
            }
            // Dims the price icon to 0.8 alpha when the row cannot be sold.
            icon_price.SetAlpha(isSellable ? 1f : 0.8f);

            if(_thumb != null)
            {
                _thumb.SetDisabled(!isSellable);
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
            // Smaller and lower than the buy row's slot, and the item count is not forced to show.
            slot.SetScales(0.6f);
            slot.SetXY(0, 20f);
            slot.DisableButtonMode();

            _thumb = slot;
        }

        public void SetUserPoint(CAItemType t, bool b_isTraderBuy)
        {
            _type_point = t;
            _item = null;
            _tid_count = null;
            isEquipSet = false;
            isUpgrading = false;
            isTraderBuy = b_isTraderBuy;
        }
        public void SetSingle(CAUO_Item it)
        {
            _type_point = CAItemType.none;
            _item = it;
            _tid_count = null;
            isEquipSet = false;
            isUpgrading = false;

            // An equipable item counts as equipped if its haven has an agent with its AgentId, and
            // as upgrading if the haven has upgrade work for it; if the haven is not found, both
            // stay false.
            var item_eq = _item as CAUO_Item_Equipable;
            if(item_eq != null)
            {
                var haven = CAPlay.GetHaven(item_eq.Id_Haven);
                if(haven != null)
                {
                    isEquipSet = haven.GetAgent(item_eq.AgentId) != null;
                    isUpgrading = haven.GetWorkUpgradeItem(item_eq) != null;
                }
            }
        }
        public void Set(string s_tid, int i_cnt)
        {
            _type_point = CAItemType.none;
            _item = null;
            _tid_count = new CATIDCount(s_tid, i_cnt);
            isEquipSet = false;
            isUpgrading = false;
        }

        public void ShowContext()
        {
            if(isEmpty)
                return;

            var ctx = CAContext.New(this);
            // A point type gets a basic resource popup and returns without any sell note.
            if(_type_point != CAItemType.none)
            {
                ctx.SetBasicResouce(_type_point);
                return;
            }
            else if(_item != null)
            {
                ctx.SetUserObject(_item);
            }
            else
            {
                // A tid with no config returns before any sell note is added.
                var cfg = CACFG.GetConfig(_tid_count.tid);
                if(cfg == null)
                    return;
                ctx.SetConfig(cfg);
            }

            // The note explains the first blocker found, the config before the trader; otherwise
            // it shows the normal sell help.
            if(config_item != null && !config_item.isSellable)
            {
                ctx.AddDesc(CAText.Get("HELP_TRADE_CONTEXT_SELL_NOT_DISABLE"), "FF5555", true);
            }
            else if(!isTraderBuy)
            {
                ctx.AddDesc(CAText.Get("HELP_TRADE_CONTEXT_SELL_NOT_TRADER_BY"), "FF5555", true);
            }
            else
            {
                ctx.AddDesc(CAText.Get("HELP_TRADE_CONTEXT_SELL"), "00AEFF", true);
            }
        }
    }
}
