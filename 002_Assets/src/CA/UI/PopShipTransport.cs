/*
 * A popup for loading a ship with nyang, food, four processed and four raw resources, and items,
 * then asking the server to send it to another haven. New builds it from a prefab and Init stores
 * the ship and destination. Start wires every button, keeps the start button off and requests the
 * transport price; only the price reply (OnRecvCost) fills the cost labels, ship and haven views,
 * and the gear carried by agents aboard. Each amount is picked in a count popup capped by the
 * origin haven's stock and the ship's shared point capacity. Refresh redraws from the private move
 * state, and confirming start sends all amounts plus the comma-joined item ids.
 */
using System.Collections.Generic;
using UnityEngine;
using Zenbenia.Unity;
using CoroutineJob = System.Collections.IEnumerator;
using System.Text;
using CaGameLib;
using System.Linq;
using Newtonsoft.Json.Linq;
using CA.UI.Haviour;

namespace CA.UI
{
	/// <summary>
    /// 함선 수송
	/// </summary>
	public class PopShipTransport : GMonoBehaviour
	{
		/// <summary>
		/// Prefab path New loads the window from; it is parented under CAPlay.trans.
		/// </summary>
		const string PREFAB = "Scenes/Sim/Pop/PopShipTransport";

		/// <summary>
		/// Parent for the ship line view that OnRecvCost creates; Init also requires it, so without
		/// it ship stays unset.
		/// </summary>
		public GameObject go_selector_ship_line;

		public CAButton btn_close;

		public UITexture tx_bg;

        /// <summary>
        /// Both cost labels stay unfilled until the price reply reaches OnRecvCost.
        /// </summary>
        public UILabel lb_cost_nyang;
        public UILabel lb_cost_time;
        
        /// <summary>
        /// Set to the origin and destination havens in OnRecvCost.
        /// </summary>
        public CAHaviourHavenData haven_from;
        public CAHaviourHavenData haven_to;

        /// <summary>
        /// Shows chosen points against capacity as "sum/capacity".
        /// </summary>
        public UILabel lb_capacity;

        /// <summary>
        /// Each label shows the amount chosen for its point type and the button beside it opens the
        /// count popup; OnRecvCost dims a button to alpha 0.3 when the origin haven holds none of
        /// that type.
        /// </summary>
        public UILabel lb_nyang;
        public CAButton btn_nyang;

        public UILabel lb_food;
        public CAButton btn_food;

        /// <summary>
        /// Processed resources A to D map to indexes 0 to 3 of _move_rsc.
        /// </summary>
        public UILabel lb_rsc_A;
        public CAButton btn_rsc_A;
        public UILabel lb_rsc_B;
        public CAButton btn_rsc_B;
        public UILabel lb_rsc_C;
        public CAButton btn_rsc_C;
        public UILabel lb_rsc_D;
        public CAButton btn_rsc_D;

        /// <summary>
        /// Raw resources A to D map to indexes 0 to 3 of _move_rsc_raw.
        /// </summary>
        public UILabel lb_rsc_raw_A;
        public CAButton btn_rsc_raw_A;
        public UILabel lb_rsc_raw_B;
        public CAButton btn_rsc_raw_B;
        public UILabel lb_rsc_raw_C;
        public CAButton btn_rsc_raw_C;
        public UILabel lb_rsc_raw_D;
        public CAButton btn_rsc_raw_D;

        /// <summary>
        /// Shows picked items against the ship's separate item capacity.
        /// </summary>
        public UILabel lb_capacity_item;

        public CAButton btn_add_item;
        /// <summary>
        /// Rebuilt by Refresh with one slot per item in _move_items.
        /// </summary>
        public GScrollView list_view_item;

        /// <summary>
        /// Inactive from Start until the price reply arrives.
        /// </summary>
        public CAButton btn_start;

		/// <summary>
		/// Init runs right after creation, so Start, which sends the price request for Id_Haven_To,
		/// depends on it having run first.
		/// </summary>
		public static PopShipTransport New(CAUO_Ship sh, long l_Id_Haven_to)
		{
			var wnd = GMonoBehaviour.New<PopShipTransport>(PREFAB, CAPlay.trans);
			wnd.Init(sh, l_Id_Haven_to);
			return wnd;
		}

        /// <summary>
        /// With a null ship or no selector parent, nothing is stored, so capacity reads 0 and
        /// ProcStartTransPort returns at once.
        /// </summary>
        private void Init(CAUO_Ship sh, long l_Id_Haven_to)
        {
            if (sh == null) return;
            if (go_selector_ship_line == null) return;
            ship = sh;
            Id_Haven_To = l_Id_Haven_to;
        }

        public CAUO_Ship ship { get; private set; }

        /// <summary>
        /// Origin haven id, taken from the ship; 0 when no ship is set.
        /// </summary>
        public long Id_Haven { get { return ship != null ? ship.Id_Haven : 0; } }
        public long Id_Haven_To { get; private set; }

        private SelectorShipLine _ship_info;

        /// <summary>
        /// One capacity is shared by nyang, food and both resource sets; items count against
        /// capacity_item instead.
        /// </summary>
        public long capacity { get { return ship != null ? ship.config.Capacity : 0; } }

        /// <summary>
        /// For example capacity 1000 with 300 food and 200 raw A loaded leaves 500.
        /// </summary>
        public long capacity_remain { get { return capacity - move_points_sum; } }

        public int capacity_item { get { return ship != null ? ship.config.CapacityItem : 0; } }

        /// <summary>
        /// Amounts chosen so far, read and written by index through GetAt/SetAt and read as A..D
        /// for labels and the start request.
        /// </summary>
        private CAResourceSet _move_rsc = new CAResourceSet();
        private CAResourceSet _move_rsc_raw = new CAResourceSet();

        private long _move_nyang = 0;
        private long _move_food = 0;

        /// <summary>
        /// Items the player picked; only these are listed, counted against capacity_item and
        /// removable by clicking their slot.
        /// </summary>
        private List<CAUO_Item> _move_items = new List<CAUO_Item>();
        /// <summary>
        /// Equipment and gladia carried by agents on the ship, filled by OnRecvCost; they are not
        /// listed or counted but are sent with the start request and excluded from the item
        /// selector.
        /// </summary>
        private List<CAUO_Item> _move_items_eq = new List<CAUO_Item>();
        private List<CAUO_Gladia> _move_items_gd = new List<CAUO_Gladia>();

        /// <summary>
        /// Fee and duration in minutes from the price reply; the fee is subtracted from the haven's
        /// nyang before any nyang is offered for loading.
        /// </summary>
        private long _cost_nyang = 0;
        private int _cost_min = 0;

        /// <summary>
        /// Total points loaded, e.g. 100 nyang, 200 food, 50 processed and 30 raw gives 380.
        /// </summary>
        public long move_points_sum { get { return _move_food + _move_nyang + _move_rsc.sum + _move_rsc_raw.sum; } }
        public long move_item_count { get { return _move_items != null ? _move_items.Count : 0; } }

		/// <summary>
		/// The item lists are cleared and nulled after the base dispose.
		/// </summary>
		override public void Dispose(EventManager evtm = null)
		{
			base.Dispose(evtm);

            if (_move_items != null) _move_items.Clear(); _move_items = null;
            if (_move_items_eq != null) _move_items_eq.Clear(); _move_items_eq = null;
            if (_move_items_gd != null) _move_items_gd.Clear(); _move_items_gd = null;
		}

		// Use this for initialization
		override public void Awake ()
		{
			base.Awake();

            CAPlay.rsc.SetTexture(tx_bg, "Etc/bg_fleet_quest_blured.jpg");
		}

        /// <summary>
        /// Redraws every label from the move state and rebuilds the item list; each change handler
        /// calls it after updating state.
        /// </summary>
        private void Refresh()
        {
            GNGUI.SetText(lb_capacity, string.Format("{0}/{1}", move_points_sum, capacity));
            GNGUI.SetText(lb_capacity_item, string.Format("{0}/{1}", move_item_count, capacity_item));

            GNGUI.SetText(lb_food, _move_food);
            GNGUI.SetText(lb_nyang, _move_nyang);

            GNGUI.SetText(lb_rsc_A, _move_rsc.A);
            GNGUI.SetText(lb_rsc_B, _move_rsc.B);
            GNGUI.SetText(lb_rsc_C, _move_rsc.C);
            GNGUI.SetText(lb_rsc_D, _move_rsc.D);

            GNGUI.SetText(lb_rsc_raw_A, _move_rsc_raw.A);
            GNGUI.SetText(lb_rsc_raw_B, _move_rsc_raw.B);
            GNGUI.SetText(lb_rsc_raw_C, _move_rsc_raw.C);
            GNGUI.SetText(lb_rsc_raw_D, _move_rsc_raw.D);

            if (list_view_item != null)
            {
                // All slots are cleared and recreated on each call, so their click listeners are
                // always attached to fresh slots.
                list_view_item.ClearLines(eventManager);

                if(_move_items != null)
                {
                    for (int i = 0, imax = _move_items.Count; i < imax; ++i)
                    {
                        var item = _move_items[i];
                        if (item == null) continue;

                        var slot = CAItemSlot.New();
                        slot.SetByUserObject(item);
                        // Clicking a listed slot removes that item through OnClickItemInMove.
                        eventManager.AddEventListener(slot, EVENT_CLICK, OnClickItemInMove);

                        list_view_item.AddLine(slot);

                        slot.SetScales(0.6f);
                    }

                    // Scroll position is reset once, after all slots are added.
                    list_view_item.ResetPosition(false, 4f);
                }
            }
        }
        
		private void OnClickAddFood(Zenbenia.Unity.GEvent evt)
        {
            // The popup starts at the food already loaded; CreatePointPop returns null after
            // showing a toast when nothing can be loaded.
            var pop = CreatePointPop(CAItemType.food, _move_food);
            if (pop == null) return;

            eventManager.AddEventListener(pop, "OnYes", (Zenbenia.Unity.GEvent ev_yes) =>
            {
                // The selected count replaces, not adds to, the previous amount.
                _move_food = (int)pop.selected_count;
                pop.Dispose();
                Refresh();
            });
        }

        private void OnClickAddNyang(Zenbenia.Unity.GEvent evt)
        {
            var pop = CreatePointPop(CAItemType.nyang, _move_nyang);
            if (pop == null) return;

            eventManager.AddEventListener(pop, "OnYes", (Zenbenia.Unity.GEvent ev_yes) =>
            {
                _move_nyang = (int)pop.selected_count;
                pop.Dispose();
                Refresh();
            });
        }

        
        private void OnClickAddRscA(Zenbenia.Unity.GEvent evt)
        {
            // Index 0 matches _move_rsc.A, as B, C and D match 1, 2 and 3 below.
            OnClickAddRsc(CAItemType.rscA, 0);
        }

        private void OnClickAddRscB(Zenbenia.Unity.GEvent evt)
        {
            OnClickAddRsc(CAItemType.rscB, 1);
        }

        private void OnClickAddRscC(Zenbenia.Unity.GEvent evt)
        {
            OnClickAddRsc(CAItemType.rscC, 2);
        }

        private void OnClickAddRscD(Zenbenia.Unity.GEvent evt)
        {
            OnClickAddRsc(CAItemType.rscD, 3);
        }

        /// <summary>
        /// Shared by the four processed-resource buttons; idx picks the slot in _move_rsc for both
        /// reading and writing.
        /// </summary>
        private void OnClickAddRsc(CAItemType t, int idx)
        {
            var pop = CreatePointPop(t, _move_rsc.GetAt(idx));
            if (pop == null) return;

            eventManager.AddEventListener(pop, "OnYes", (Zenbenia.Unity.GEvent ev_yes) =>
            {
                _move_rsc.SetAt(idx, pop.selected_count);
                pop.Dispose();
                Refresh();
            });
        }

        private void OnClickAddRscRawA(Zenbenia.Unity.GEvent evt)
        {
            OnClickAddRscRaw(CAItemType.rscA_raw, 0);
        }

        private void OnClickAddRscRawB(Zenbenia.Unity.GEvent evt)
        {
            OnClickAddRscRaw(CAItemType.rscB_raw, 1);
        }

        private void OnClickAddRscRawC(Zenbenia.Unity.GEvent evt)
        {
            OnClickAddRscRaw(CAItemType.rscC_raw, 2);
        }

        private void OnClickAddRscRawD(Zenbenia.Unity.GEvent evt)
        {
            OnClickAddRscRaw(CAItemType.rscD_raw, 3);
        }

        /// <summary>
        /// Same flow as OnClickAddRsc, writing into the raw set instead.
        /// </summary>
        private void OnClickAddRscRaw(CAItemType t, int idx)
        {
            var pop = CreatePointPop(t, _move_rsc_raw.GetAt(idx));
            if (pop == null) return;

            eventManager.AddEventListener(pop, "OnYes", (Zenbenia.Unity.GEvent ev_yes) =>
            {
                _move_rsc_raw.SetAt(idx, pop.selected_count);
                pop.Dispose();
                Refresh();
            });
        }

        /// <summary>
        /// Builds the count popup for one point type, or shows a toast and returns null when the
        /// haven has none left, or when nothing of this type is loaded yet and capacity is full.
        /// For nyang, the fee is taken off first: 500 nyang with a 120 fee leaves 380.
        /// </summary>
        private PopCountSelect CreatePointPop(CAItemType t, long l_move_current)
        {
            var haven = CAPlay.GetHaven(Id_Haven);
            if (haven == null) return null;
            
            var l_has_point = haven.GetPoint(t);
            if(t == CAItemType.nyang)
            {
                l_has_point -= _cost_nyang;
                if(l_has_point <= 0)
                {
                    CAToast.New(CAText.Get("TRANSPORT_HAVEN_NO_NYANG", CAG.GetItemTypeText(t)));
                    return null;
                }
            }

            if(l_has_point <= 0)
            {
                CAToast.New(CAText.Get("TRANSPORT_HAVEN_NO_POINT", CAG.GetItemTypeText(t)));
                return null;
            }

            // Capacity only blocks a type with nothing loaded, so an amount already loaded can
            // still be lowered when the ship is full.
            if(l_move_current <= 0)
            {
                if(move_points_sum >= capacity)
                {
                    CAToast.New(CAText.Get("TRANSPORT_CAPACITY_FULL", capacity));
                    return null;
                }
            }

            string s_target = string.Format("{0} - {1}", CAText.Get("TEXT_TRANSPORT"), CAG.GetItemTypeText(t));
            string s_msg = CAText.Get("TRANSPORT_CONFIRM_POINT_AMOUNT", l_has_point);

            var pop = PopCountSelect.New(s_target, s_msg);
            pop.isDisplaySelectResult = false;

            // The current amount of this type is added back into the free space. Example: capacity
            // 1000, total 700 of which 100 is this type, stock 380 gives min(380, 1000 - 600) =
            // 380.
            pop.SetCountMax(System.Math.Min(l_has_point, capacity - (move_points_sum - l_move_current)));
            pop.SetSelectedCount(l_move_current);

            GNGUI.BringForward(pop);

            // Only the No handler is registered here; each caller adds its own OnYes handler.
            eventManager.AddEventListener(pop, "OnNo", (Zenbenia.Unity.GEvent ev_no) =>
            {
                OnDisposeTarget(ev_no);
                pop.Dispose();
            });

            return pop;
        }
        
        /// <summary>
        /// Checks the item cap against picked items only, then opens the haven's item selector.
        /// </summary>
        private void OnClickAddItem(Zenbenia.Unity.GEvent evt)
        {
            if(move_item_count >= capacity_item)
            {
                CAToast.New(CAText.Get("TRANSPORT_CAPACITY_ITEM_FULL", capacity_item));
                return;
            }

            var wnd = PopSelectorItem.New(CAText.Get("MSG_ITEM_SELECT_FOR_TRANSPORT"), null);

            // Every item already on board, whether picked, equipped or gladia, is excluded so none
            // can be chosen twice.
            if(_move_items != null)
            {
                for(int i = 0, imax = _move_items.Count; i < imax; ++i)
                {
                    wnd.AddExceptionItem(_move_items[i]); 
                }
            }   

            if(_move_items_eq != null)
            {
                for(int i = 0, imax = _move_items_eq.Count; i < imax; ++i)
                {
                    wnd.AddExceptionItem(_move_items_eq[i]);
                }
            }

            if(_move_items_gd != null)
            {
                for(int i = 0, imax = _move_items_gd.Count; i < imax; ++i)
                {
                    wnd.AddExceptionItem(_move_items_gd[i]);
                }
            }

            wnd.InitForHaven(ViewListItem.LIST_MODE.all, Id_Haven);

            GNGUI.BringForward(wnd);

            eventManager.AddEventListener(wnd, EVENT_DISPOSE, OnDisposeTarget);
            // The selector is disposed before the null check, so it closes even when no item comes
            // back.
            eventManager.AddEventListener(wnd, "OnSelectItem", (Zenbenia.Unity.GEvent e) =>
            {
                var item = e.GetValue<CAUO_Item>();
                e.currentTarget.Dispose();

                if (item == null) return;

                _move_items.Add(item);
                Refresh();
            });
        }

        /// <summary>
        /// Removing by reference drops the clicked item from the picked list.
        /// </summary>
        private void OnClickItemInMove(Zenbenia.Unity.GEvent evt)
        {
            var item_slot = evt.GetTarget<CAItemSlot>();
            if (item_slot == null || item_slot.item == null) return;

            if(_move_items != null)
            {
                _move_items.Remove(item_slot.item);
                Refresh();
            }
        }

        /// <summary>
        /// Checks the fee against the haven's nyang at press time, then asks for confirmation
        /// showing time and fee.
        /// </summary>
        private void OnClickStart(Zenbenia.Unity.GEvent evt)
        {
            var haven = CAPlay.GetHaven(Id_Haven);
            if(haven.Nyang < _cost_nyang)
            {
                CAToast.New(CAText.Get("TRANSPORT_COST_NOT_ENOUGH", _cost_nyang));
                return;
            }

            CAPopFactory f = new CAPopFactory(
                null, CAText.Get("TRANSPORT_CONFIRM_START", CAG.FormatTime(_cost_min * 60), _cost_nyang), 34);
            f.AddIcon(CAItemType.nyang, _cost_nyang);
            var pop = f.EndWithConfirm();

            eventManager.AddEventListener(pop, EVENT_DISPOSE, OnDisposeTarget);
            // Confirming runs ProcStartTransPort.
            eventManager.AddEventListener(pop, "OnYes", ProcStartTransPort);
            GNGUI.BringForward(pop);
        }

        private void ProcStartTransPort(Zenbenia.Unity.GEvent evt = null)
        {
            if (ship == null) return;
            if (Id_Haven_To <= 0) return;

            StringBuilder sb = new StringBuilder();
            // Ids are joined in order picked, equipped, gladia, e.g. "12,40,7".
            foreach (CAUO_Item item in _move_items.Concat(_move_items_eq).Concat(_move_items_gd))
            {
                if (sb.Length > 0) sb.Append(",");
                sb.Append(item.Id);
            }

            // Argument order is destination, ship, nyang, food, item ids, raw A to D, then
            // processed A to D.
            CAPlay.net.Req_Transport_Start(Id_Haven_To, ship.Id,
                _move_nyang, _move_food, sb.ToString(),
                _move_rsc_raw.A, _move_rsc_raw.B, _move_rsc_raw.C, _move_rsc_raw.D,
                _move_rsc.A, _move_rsc.B, _move_rsc.C, _move_rsc.D).Add(new CAWebResultCallBack((wrlt) =>
                {
                    // On an error the window stays open with its selections.
                    if (wrlt.CheckError()) return;


                    CAToast.New(CAText.Get("TRANSPORT_STARTED"));

                    // Closes the window only after the server accepts the transport.
                    Dispose();

                }));
        }

        // 수송 비용 보내서 답받음 - 끝
        private void OnRecvCost()
        {
            // Runs once per price reply: enables start, shows the fee and time, builds the ship
            // and haven views, gathers agent gear and refreshes.
            GUnity.ActiveOn(btn_start);

            GNGUI.SetText(lb_cost_nyang, CAG.FormatNum(_cost_nyang));
            GNGUI.SetText(lb_cost_time, CAG.FormatTime(_cost_min * 60));

            // A new ship line view is created under the selector parent each time this runs.
            _ship_info = GMonoBehaviour.New<SelectorShipLine>("Scenes/Sim/Selector/SelectorShipLine", go_selector_ship_line.transform);
            _ship_info.SetShip(ship);
            _ship_info.OnViewArea();

            var h_from = CAPlay.GetHaven(ship.Id_Haven);
            var h_to = CAPlay.GetHaven(Id_Haven_To);

            haven_from.Set(h_from);
            haven_to.Set(h_to);

            // Cleared before refilling so the gear lists hold only the agents' current items.
            if (_move_items_eq != null) _move_items_eq.Clear();
            if (_move_items_gd != null) _move_items_gd.Clear();

            if(h_from != null)
            {
                // Only warns and marks the fee red; start stays enabled and OnClickStart checks
                // again.
                if (h_from.Nyang < _cost_nyang)
                {
                    var pop0 = PopBasic.Alert(null, CAText.Get("TRANSPORT_COST_NOT_ENOUGH", _cost_nyang));
                    GNGUI.BringForward(pop0);

                    if (lb_cost_nyang != null)
                    {
                        lb_cost_nyang.color = Color.red;
                    }
                }

                // For each agent aboard, its equipment and gladia join the move lists.
                var aids = h_from.GetAgentIdsInShip(ship.Id);
                for(int i = 0, imax = aids != null ? aids.Length : 0; i < imax; ++i)
                {
                    var lst_eq = h_from.GetItemsEquipInAgent(aids[i]);
                    if (lst_eq != null)
                    {
                        foreach(var item in lst_eq)
                        {
                            _move_items_eq.Add(item);
                        }
                    }

                    var lst_g = h_from.GetGladiasInAgent(aids[i]);
                    if(lst_g != null)
                    {
                        foreach(var item in lst_g)
                        {
                            _move_items_gd.Add(item);
                        }
                    }
                }

                // Dimming is visual only; the buttons still fire and CreatePointPop shows the
                // no-point toast.
                if (h_from.Nyang <= 0) GNGUI.SetAlpha(btn_nyang, 0.3f);
                if (h_from.Food <= 0) GNGUI.SetAlpha(btn_food, 0.3f);

                if (h_from.rsc_A <= 0) GNGUI.SetAlpha(btn_rsc_A, 0.3f);
                if (h_from.rsc_B <= 0) GNGUI.SetAlpha(btn_rsc_B, 0.3f);
                if (h_from.rsc_C <= 0) GNGUI.SetAlpha(btn_rsc_C, 0.3f);
                if (h_from.rsc_D <= 0) GNGUI.SetAlpha(btn_rsc_D, 0.3f);

                if (h_from.rsc_Raw.A <= 0) GNGUI.SetAlpha(btn_rsc_raw_A, 0.3f);
                if (h_from.rsc_Raw.B <= 0) GNGUI.SetAlpha(btn_rsc_raw_B, 0.3f);
                if (h_from.rsc_Raw.C <= 0) GNGUI.SetAlpha(btn_rsc_raw_C, 0.3f);
                if (h_from.rsc_Raw.D <= 0) GNGUI.SetAlpha(btn_rsc_raw_D, 0.3f);
            }

            Refresh();
        }

		// Use this for initialization
		override public void Start ()
		{
			// Registers every button handler before the price request goes out.
			base.Start();

            eventManager.AddEventListener(btn_close, EVENT_CLICK, (Zenbenia.Unity.GEvent ev) => { Dispose(); });

            eventManager.AddEventListener(btn_nyang, EVENT_CLICK, OnClickAddNyang);
            eventManager.AddEventListener(btn_food, EVENT_CLICK, OnClickAddFood);

            eventManager.AddEventListener(btn_rsc_A, EVENT_CLICK, OnClickAddRscA);
            eventManager.AddEventListener(btn_rsc_B, EVENT_CLICK, OnClickAddRscB);
            eventManager.AddEventListener(btn_rsc_C, EVENT_CLICK, OnClickAddRscC);
            eventManager.AddEventListener(btn_rsc_D, EVENT_CLICK, OnClickAddRscD);

            eventManager.AddEventListener(btn_rsc_raw_A, EVENT_CLICK, OnClickAddRscRawA);
            eventManager.AddEventListener(btn_rsc_raw_B, EVENT_CLICK, OnClickAddRscRawB);
            eventManager.AddEventListener(btn_rsc_raw_C, EVENT_CLICK, OnClickAddRscRawC);
            eventManager.AddEventListener(btn_rsc_raw_D, EVENT_CLICK, OnClickAddRscRawD);

            eventManager.AddEventListener(btn_add_item, EVENT_CLICK, OnClickAddItem);

            eventManager.AddEventListener(btn_start, EVENT_CLICK, OnClickStart);

            // Kept off until OnRecvCost turns it on.
            GUnity.ActiveOff(btn_start);

            CAPlay.net.Req_Transport_GetPrice(Id_Haven_To).Add(new CAWebResultCallBack((wrlt) =>
            {
                if (wrlt.CheckError()) return;

                // The fee object is looked up by the packet code's name inside the result tree.
                var jt_cost = Zenbenia.Json.GJSConvert.FirstObjectInTree(
                    wrlt.result, Zenbenia.Util.GString.EnumToString(CONSTANT.PACKET_CODE.TRANSPORT_FEE_DURATION));

                // If the fee object is missing, OnRecvCost never runs and start stays disabled.
                if(jt_cost != null)
                {
                    _cost_nyang = Zenbenia.Json.GJSConvert.ToInt64(jt_cost, "Nyang");
                    _cost_min = Zenbenia.Json.GJSConvert.ToInt32(jt_cost, "Minute");

                    OnRecvCost();
                }
            }));
		}
	}
}
