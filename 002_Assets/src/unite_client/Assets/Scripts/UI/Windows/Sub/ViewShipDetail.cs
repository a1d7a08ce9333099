/*
 * Shows one ship's detail window: its stats, HP gauge, cannon, item slots, crew slots and a 3D
 * model, and turns clicks into ship network requests. SetShip fills the window: it rebuilds the
 * crew and item slot widgets from the ship's config, then calls RefreshShipInfo and
 * RefreshSlotsAgent. Those two refresh methods run again when user or network events arrive for
 * the same haven and ship. Clicks are gated by CheckBusy, then send a request or open a popup or
 * sub window, and the server's answer comes back through the event handlers. Update animates the
 * HP number and gauge toward the value RefreshShipInfo last set.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Zenbenia.Util;
using Zenbenia.Unity;
using Zenbenia.Unity.Style;
using Zenbenia.Unity.Motion;

namespace CA.UI{
    public class ViewShipDetail : CAUIWindow {

        public const string PREFAB = "Scenes/Sim/View/ViewShipDetail";

        public UILabel lb_tier;

        public UILabel lb_name;

        public CAButton btn_close;

        public UILabel lb_ship_type;

        public UILabel lb_weight_limit;

        public UILabel lb_time_limit;

        public UILabel lb_hp;

        public UILabel lb_hp_max;

        public UITexture tx_gauge_hp;

        public CAButton btn_repair;

        public GameObject group_canon;

        public CAButton btn_name_change;

        public CAButton btn_upgrade;

        public CAButton btn_view_detail;

        public UIPanel pn_ui;

        public UIPanel pn_thumb_canon;

        public CAButton btn_cannon_select;

        public UILabel lb_power;

        public UIPanel pn_ship_area;

        public GameObject go_ship_view;

        





        /// <summary>
        /// Write-only switch for the close button; a caller embedding this view can hide it.
        /// </summary>
        public bool isViwCloseButton { set{ GUnity.SetActive(btn_close, value); }}
        public CAUO_Ship ship { get; private set; }
        /// <summary>
        /// Zero when no ship is set, so comparisons against real ship ids in the refresh methods
        /// and event handlers fail while the window is empty.
        /// </summary>
        public long Id_ship { get { return ship == null ? 0 : ship.Id;}}
        /// <summary>
        /// Zero when no ship is set; OnUpdateShip and OnChangeAgentList use it to drop events from
        /// other havens.
        /// </summary>
        public long Id_Haven { get { return ship != null ? ship.Id_Haven : 0; }}


        CAItemSlot _thumb_canon;
        CAShipViewer _ship_view;
        ViewTextList _info;
        /// <summary>
        /// When true, OnClickClose disposes this window itself after dispatching EVENT_CLOSE.
        /// </summary>
        public bool isSelfDispose;
        /// <summary>
        /// Speech bubble over one crew slot; RemoveDialog disposes it before a new one is made, so
        /// at most one is held.
        /// </summary>
        CATextDialog _dialog;


        List<ViewShipDetailAgentSlot> _list_chr_slot = new List<ViewShipDetailAgentSlot>();
        List<ViewShipDetailItemSlot> _list_item_slot = new List<ViewShipDetailItemSlot>();
        /// <summary>
        /// Animated HP counter: RefreshShipInfo sets its target value and Update reads
        /// value_display while it moves.
        /// </summary>
        AnimateInt _hp = new AnimateInt(0.05, 1);

        
        /// <summary>
        /// Disposes the info popup and the speech bubble after the base window, and clears both
        /// references so later calls skip them.
        /// </summary>
        public override void Dispose(EventManager evtm = null) {
            base.Dispose(evtm);
            if (_info != null) _info.Dispose();
            _info = null;
            if (_dialog != null) _dialog.Dispose();
            _dialog = null;
        }


        public override void Awake () {
            base.Awake ();

            window_view_position = VIEW_POSITION.LEFT;

            // Ship updates and agent list changes from the user model, and web responses from the
            // network layer, all come in here.
            eventManager.AddEventListener( CAPlay.user, "OnShipUpdate", OnUpdateShip);
            eventManager.AddEventListener( CAPlay.user, "OnAgentChangeList", OnChangeAgentList);
            eventManager.AddEventListener( CAPlay.net, "OnWebResponse", OnRecvWebData);

            btn_cannon_select.EnableButtonMode(100, 100);

            eventManager.AddEventListener( btn_name_change, EVENT_CLICK, OnClickNameChange);
            eventManager.AddEventListener( btn_upgrade, EVENT_CLICK, OnClickUpgrade);
            eventManager.AddEventListener( btn_view_detail, EVENT_CLICK, OnClickViewInfoDetail);
            eventManager.AddEventListener( btn_repair, EVENT_CLICK, OnClickRepair);
            eventManager.AddEventListener( btn_cannon_select, EVENT_CLICK, OnClickCanonSlot);
            eventManager.AddEventListener( btn_close, EVENT_CLICK, OnClickClose);

            // Hidden until RefreshShipInfo works out the upgrade status for the shown ship.
            GUnity.ActiveOff(btn_upgrade);


            // The 3D ship viewer is made once here and reused by each SetShip and each cannon
            // response.
            _ship_view = CAShipViewer.New(go_ship_view.transform);
            _ship_view.InitForUI();
        }

        /// <summary>
        /// Reacts to server replies after they arrive; the widgets themselves are refreshed through
        /// OnShipUpdate, so most cases here only check for errors.
        /// </summary>
        public void OnRecvWebData(GEvent evt) {
            CAWebResult rlt = evt.GetValue<CAWebResult>();
            if (rlt == null) return;

            switch (rlt.request_code) {
            // On a successful cannon change, the model's cannon is cleared, rebuilt from
            // ship.Canon and its animation restarted.
            case CANet.REQ.SHIP_CANNON_SET:
            case CANet.REQ.SHIP_CANNON_UNSET:
                if(rlt.CheckError(false)) return;

                if (_ship_view != null && ship != null) {
                    _ship_view.ClearCannon(true);
                    _ship_view.SetConfigCannon( ship.Canon );
                    _ship_view.StartAniCannon(0);
                }
                break;
            case CANet.REQ.SHIP_UNSET_AGENT:
            case CANet.REQ.SHIP_SET_STARTING:
            case CANet.REQ.SHIP_ITEM_USE_SET:
            case CANet.REQ.SHIP_ITEM_USE_UNSET:
                if (rlt.CheckError()) return;
                break;
            case CANet.REQ.SHIP_SET_AGENT:
                if (rlt.CheckError()) return;
                break;
            // A successful rename only shows a toast; the new name reaches lb_name through the
            // ship update event.
            case CANet.REQ.SHIP_NAME_CHANGE:
                if (rlt.CheckError()) return;
                CAToast.New(CAText.Get("MSG_SHIP_NAME_CHANGED"), 240);
                break;
            }
        }


        




        /// <summary>
        /// Pass null to empty the window: the old slots are still disposed before the null check
        /// returns.
        /// </summary>
        public void SetShip(CAUO_Ship sh) {

            

            // Assigned before anything else because RefreshShipInfo and RefreshSlotsAgent reject
            // any ship whose Id differs from Id_ship.
            ship = sh;


            foreach(ViewShipDetailAgentSlot s in _list_chr_slot ) {
                s.Dispose(eventManager);
            }
            _list_chr_slot.Clear();

            foreach(ViewShipDetailItemSlot s in _list_item_slot) {
                s.Dispose(eventManager);
            }
            _list_item_slot.Clear();

            if (ship == null ) return;

            // The cannon group follows the config; RefreshShipInfo applies the same rule to the
            // cannon thumbnail panel.
            GUnity.SetActive(group_canon, sh.config.EnableCannon);

            // One crew slot per config agent slot, laid out right to left: x is 187, 62 and -63
            // for i = 0, 1, 2, all at y -123.
            for (int i = 0; i < ship.config.SlotCountAgent; ++ i ) {

                ViewShipDetailAgentSlot slot = GMonoBehaviour.New<ViewShipDetailAgentSlot>("Scenes/Sim/View/ViewShipDetailAgentSlot", pn_ui.transform);
                GUnity.SetActive(slot, true);
                slot.SetXY(187 - 125 * i, -123);

                // Slot numbers start at 1; RefreshSlotsAgent passes this slotNo to the haven
                // lookup, but indexes lazy flags by the 0-based i.
                slot.Init( i + 1, ship.Id_Haven);
                slot.SetScales(0.1f);
                
                // Each slot starts at scale 0.1 and grows in with a staggered delay: 8, 11, 14 for
                // the first three slots.
                GMotion.New(slot, 5).SetMotionScales(1f, 0f).SetDelay(8 + i * 3);
                _list_chr_slot.Add(slot);


                eventManager.AddEventListener( slot, "OnAgentSelect", OnAgentSelect);
                eventManager.AddEventListener( slot, "OnAgentChnage", OnAgentSelectNew);
                eventManager.AddEventListener( slot, "OnAgentToggleLazy", OnAgentToggleLazy);
                eventManager.AddEventListener( slot, "OnAgentEdit", OnAgentEdit);
                eventManager.AddEventListener( slot, "OnAgentRemoveFromShip", OnAgentRemoveFromShip);
                eventManager.AddEventListener( slot, "OnAgentSelectNew", OnAgentSelectNew);
            }



            // Item slots run left to right from x -215 in steps of 61: -215, -154, -93.
            for (int i = 0; i < ship.config.SlotCount; ++ i ) {

                ViewShipDetailItemSlot slot = GMonoBehaviour.New<ViewShipDetailItemSlot>("Scenes/Sim/View/ViewShipDetailItemSlot", pn_ui.transform);
                GUnity.SetActive(slot, true);
                slot.SetXY(-215 + 61 * i, -6);

                slot.Init( i + 1, ship.Id_Haven);
                slot.Id_Haven = ship.Id_Haven;
                _list_item_slot.Add(slot);

                eventManager.AddEventListener( slot, EVENT_CLICK, OnClickItemSlot);
            }

            



            // Resetting the shown HP to zero makes the gauge count up from empty to the ship's HP
            // on every SetShip.
            if (_hp != null) _hp.value_display = 0;
            RefreshShipInfo(sh);
            RefreshSlotsAgent(sh);

            if (_ship_view != null) {
                _ship_view.SetShip(sh);
                _ship_view.StartAniUnion(12);
            }

            // Collects the slots that hold an agent, then puts a speech bubble over one chosen at
            // random; a fatally injured agent gets the hurt dialog type.
            List<ViewShipDetailAgentSlot> agents = new List<ViewShipDetailAgentSlot>();
            for (int i = 0; i < _list_chr_slot.Count; ++i ) {
                if (_list_chr_slot[i].agent == null) continue;
                agents.Add(_list_chr_slot[i]);
            }

            if (agents.Count > 0) {
                ViewShipDetailAgentSlot slot = agents[CAPlay.random.Next(agents.Count)];
                RemoveDialog();
                _dialog = CATextDialog.NewDialog(slot.transform, slot.agent.isInjuryFatal ? CA.Texts.CAD_DialogAgent.TYPE.VIEW_HURT : CA.Texts.CAD_DialogAgent.TYPE.VIEW, slot.agent, offsetX: 0, offsetY: 30, frameView: 180);
            }
        }

        void RemoveDialog() {
            if (_dialog != null) _dialog.Dispose();
            _dialog = null;
        }


        /// <summary>
        /// Does nothing for a null ship, for a ship other than the one shown, or when its haven
        /// can't be found.
        /// </summary>
        public void RefreshShipInfo(CAUO_Ship sh) {
            if (sh == null) return;
            if (sh.Id != Id_ship ) return;

            CAHaven haven = CAPlay.GetHaven(sh.Id_Haven);
            if (haven == null) return;

            GNGUI.SetText(lb_tier, sh.Tier);
            GNGUI.SetText(lb_name, sh.NameShip);
            GNGUI.SetText(lb_ship_type, CAG.GetShipTypeText(sh.config.type));
            GNGUI.SetText(lb_weight_limit, CAG.FormatNum(sh.config.Capacity));
            GNGUI.SetText(lb_time_limit, CAG.FormatTime(sh.config.TimeLimitSec, "99FF00"));


            // Only the animation target is set here; Update moves lb_hp and the gauge toward it
            // over later frames.
            if (_hp != null) _hp.value = sh.Hp;
            GNGUI.SetText(lb_hp_max, sh.Hp_max);

            // Repair is offered only while HP is below its maximum.
            GUnity.SetActive(btn_repair, sh.Hp < sh.Hp_max);

            // Upgrade
            {
                // Starts at the lowest status and keeps the highest one found among the recipes
                // that can upgrade this ship's Tid; the > test relies on the enum values being
                // ordered.
                CAHaven.ExcuteStatus estatus = CAHaven.ExcuteStatus.S1_NO_VIEW;

                List<CACFG_Create_Ship> list = CACFG_Create_Ship.table.GetList();
                // Walks the recipe table from the end and stops early on the first recipe that can
                // run now, because nothing ranks above S6.
                for (int i = list.Count - 1; i >= 0 ; --i ) {
                    CACFG_Create_Ship c = list[i];
                    if (!c.GetUpgradeable(sh.Tid)) continue;

                    CAHaven.ExcuteStatus result = haven.CheckCreation(c, sh.Tid);
                    if (result == CAHaven.ExcuteStatus.S6_EXCUTEABLE) {
                        estatus = result;
                        break;
                    }
                    if (result > estatus) {
                        estatus = result;
                    }
                }

                // S1 hides the button, S3 to S5 show it greyed at half brightness, and S6 shows it
                // at full colour; a value matched by no case leaves the button as it was.
                switch (estatus) {
                case CAHaven.ExcuteStatus.S1_NO_VIEW:
                    GUnity.ActiveOff(btn_upgrade);
                    break;

                case CAHaven.ExcuteStatus.S3_VIEW_BUT_CANNOT_DO:
                case CAHaven.ExcuteStatus.S4_DO_BUT_NO_HAVE_PRICE:
                case CAHaven.ExcuteStatus.S5_EXCUTE_BUT_NO_WORKER:
                    GUnity.ActiveOn(btn_upgrade);
                    if (btn_upgrade != null) btn_upgrade.color = new Color(0.5f,0.5f,0.5f);
                    break;

               case CAHaven.ExcuteStatus.S6_EXCUTEABLE:
                    GUnity.ActiveOn(btn_upgrade);
                    if (btn_upgrade != null) btn_upgrade.color = new Color(1,1,1);
                    break;
                }
            }


            GUnity.SetActive(pn_thumb_canon, sh.config.EnableCannon);
            // The thumbnail is rebuilt only when the cannon's Tid changes, or when there is no
            // thumbnail or no cannon; with no cannon the old thumbnail is disposed and none is
            // made.
            if (sh.Canon == null || _thumb_canon == null || _thumb_canon.Tid != sh.Canon.Tid) {
                if (_thumb_canon != null) { _thumb_canon.Dispose(); _thumb_canon = null; }
                if (sh.Canon != null) {
                    CAItemSlot slot = CAItemSlot.New(pn_thumb_canon.transform);
                    slot.isEnableUI = false;
                    slot.SetScales(0.597014916f);
                    slot.SetByConfig(sh.Canon);
                    slot.DisableButtonMode();
                    slot.OnViewArea();

                    _thumb_canon = slot;
                }
            }


            for (int i = 0;i < _list_item_slot.Count; ++i ) {
                
                // A slot beyond the end of the ship's ItemSlot array, or any slot when the array
                // is null, is set to empty.
                _list_item_slot[i].SetItem(sh.ItemSlot == null || sh.ItemSlot.Length <= i ? null : sh.ItemSlot[i]);
            }
            

            


        }

        public override void Update () {
            base.Update ();

            if (_hp != null) {
                // The label and gauge are only touched on frames where the HP animation reports a
                // change.
                if (_hp.Update()) {
                    GNGUI.SetText(lb_hp, _hp.value_display);
                    if (ship != null && tx_gauge_hp != null) {
                        // Fill ratio, clamped to at most 1; Max(1, …) prevents dividing by zero
                        // when Hp_max is 0. Example: 60 of 120 gives d = 0.5, so the height is
                        // (int)76.5 = 76 of 153.
                        float d = Math.Min(1, (float)_hp.value_display / Math.Max(1, ship.Hp_max));
                        tx_gauge_hp.height = Math.Min(153, (int)(153 * d));
                        // An empty gauge is made invisible, since a zero height alone may still
                        // draw.
                        tx_gauge_hp.alpha = d > 0 ? 1 : 0;
                    }
                }
            }
        }

        /// <summary>
        /// Same guards as RefreshShipInfo. For each crew slot it asks the haven which agent sits at
        /// that slot number, then updates the power total.
        /// </summary>
        public void RefreshSlotsAgent(CAUO_Ship sh) {
            if (sh == null) return;
            if (sh.Id != Id_ship ) return;

            CAHaven haven = CAPlay.GetHaven(sh.Id_Haven);
            if (haven == null) return;

            for (int i = 0; i < _list_chr_slot.Count; ++ i ) {

                int slotNo = _list_chr_slot[i].slotNo;
                CAUO_Agent agent = haven.GetAgentInShipAt(Id_ship, slotNo);

                // The agent lookup uses the 1-based slotNo, but LazyAgentSlot is read with the
                // 0-based list index i.
                _list_chr_slot[i].SetAgent(agent, sh.LazyAgentSlot.Get(i));
            }

            long power = haven.GetShipTotalPower(sh);
            GNGUI.SetText(lb_power, CAG.FormatNum(power));
        }


        /// <summary>
        /// Other havens' ships are filtered here; other ships of the same haven are rejected inside
        /// RefreshShipInfo.
        /// </summary>
        void OnUpdateShip (GEvent e) {
            CAUO_Ship sh = e.GetValue<CAUO_Ship>();
            if (sh == null) return; 

            CAHaven hv = CAPlay.GetHaven(sh.Id_Haven);
            if (hv == null || hv.Id != Id_Haven) return;

            RefreshShipInfo(sh);
            RefreshThumbAgents(hv);


        }

        void OnChangeAgentList (GEvent e) {
            CAHaven hv = e.GetValue<CAHaven>();
            if (hv == null || hv.Id != Id_Haven) return; 

            // RefreshThumbAgents reads ship.LazyAgentSlot, so it runs only when a ship is shown.
            if (Id_ship <= 0) return;
            RefreshThumbAgents(hv);
        }

        /// <summary>
        /// Previous crew ids and lazy flags, kept so RefreshThumbAgents can compare against the
        /// last snapshot.
        /// </summary>
        long[] _agent_ids_in_ship = new long[CAUO_Ship.MAX_AGENT_IN_SHIP];
        bool[] _lazys_in_ship = new bool[CAUO_Ship.MAX_AGENT_IN_SHIP];
        /// <summary>
        /// Takes the haven's crew ids and the ship's lazy flags for every slot, calls
        /// RefreshSlotsAgent unless both match the stored snapshot, then stores the new arrays.
        /// </summary>
        void RefreshThumbAgents (CAHaven hv) {
            long[] ids = hv.GetAgentIdsInShip(Id_ship);
            bool[] lazys = new bool[CAUO_Ship.MAX_AGENT_IN_SHIP];
            for (int i = 0; i < CAUO_Ship.MAX_AGENT_IN_SHIP; ++ i ) {
                lazys[i] = ship.LazyAgentSlot.Get(i);
            }

            if (!object.Equals(_agent_ids_in_ship, ids) || !object.Equals(_lazys_in_ship, lazys)) {
                RefreshSlotsAgent(ship);
            }
            _agent_ids_in_ship = ids;
            _lazys_in_ship = lazys;
        }



        /// <summary>
        /// Returns true and shows a toast when the ship is acting, upgrading or transporting; the
        /// checks run in that order, so only the first matching message appears.
        /// </summary>
        bool CheckBusy() {
            if (ship != null && ship.isActing) { CAToast.New(CAText.Get("IS_ACTING_SHIP"), 240); return true; }
            if (ship != null && ship.isUpgrading) { CAToast.New(CAText.Get("IS_UPGRADING_SHIP"), 240); return true; }
            if (ship != null && ship.isTransport) { CAToast.New(CAText.Get("IS_TRANSPORT_SHIP"), 240); return true; }
            return false;
        }


        /// <summary>
        /// An occupied slot is emptied with one request. An empty slot opens an item picker that
        /// leaves out items already placed in any slot, so the same item can't be picked twice.
        /// </summary>
        void OnClickItemSlot(GEvent evt) {

            ViewShipDetailItemSlot cSlot = evt.GetTarget<ViewShipDetailItemSlot>();
            if (cSlot == null) return;

            if (ship == null) return;
            if (CheckBusy()) return;

            if (cSlot.item != null) {
                CAPlay.net.Req_Ship_ItemUseUnset(ship.Id, cSlot.slotNo);
                return;
            }

            PopSelectorItem popsl = PopSelectorItem.New(CAText.Get("TITLE_POP_SELECT_SHIP_ITEM"));
            if (_list_item_slot != null) {
                for (int i = 0, i_max = _list_item_slot.Count; i < i_max; ++i ) {
                    string tid_in = _list_item_slot[i].Tid_item;
                    if(string.IsNullOrEmpty(tid_in))continue;

                    popsl.AddExceptionItem(tid_in);
                }
            }

            popsl.InitForHaven(ViewListItem.LIST_MODE.use, Id_Haven);
            eventManager.AddEventListener( popsl, EVENT_DISPOSE, OnDisposeTarget);

            eventManager.AddEventListener( popsl, "OnSelectItem",
                (GEvent e) => {

                    CAUO_Item item = e.GetValue<CAUO_Item>();


                    // The picker is released and disposed before the request; cSlot and item are
                    // captured when the click happens.
                    OnDisposeTarget(e);
                    e.currentTarget.Dispose();

                    if (item != null && ship != null && cSlot != null) {
                        // A toast naming the item appears only when the reply has no error.
                        CAPlay.net.Req_Ship_ItemUseSet(item.Id, ship.Id, cSlot.slotNo).Add(
                            new CAWebResultCallBack( (wrlt) => {
                                if (wrlt.CheckError(false)) return;
                                CAToast.New(CAText.Get("ITEM_USE_SET_TO_SHIP", item.Name), 240);
                            }
                        ));
                    }
                }
            );

            popsl.StartAppear(cSlot.transform);
        }

        

        /// <summary>
        /// A second press while the agent selector is open closes it through OnBackbutton instead
        /// of opening another.
        /// </summary>
        void OnAgentSelectNew (GEvent evt) {
            ViewShipDetailAgentSlot slot = evt.GetTarget<ViewShipDetailAgentSlot>();
            if (slot == null) return;
            slot.isViewMenu = false;


            if (window_sub != null && window_sub is SelectorAgent) {
                OnBackbutton();
                return;
            }

            if (CheckBusy()) return;

            CreateSelectorAgent(slot.slotNo);
        }

        void OnAgentRemoveFromShip (GEvent evt) {
            ViewShipDetailAgentSlot slot = evt.GetTarget<ViewShipDetailAgentSlot>();
            if (slot == null || slot.agent == null) return;

            if (ship == null) return;
            if (CheckBusy()) return;


            slot.isViewMenu = false;
            // An agent id of 0 asks the server to clear this slot.
            CAPlay.net.Req_Ship_SetAgent(ship.Id, slot.slotNo, 0);
        }

        

        void OnAgentEdit(GEvent evt) {
            ViewShipDetailAgentSlot slot = evt.GetTarget<ViewShipDetailAgentSlot>();
            if (slot == null || slot.agent == null) return;

            slot.isViewMenu = false;

            CAUO_Agent ag = slot.agent;

            // Any open sub window is closed before the busy check, so it closes even when the ship
            // is busy.
            if (window_sub != null) { window_sub.StartDispose(eventManager); window_sub = null; }

            if (CheckBusy()) return;


            // The parent window hides and the agent detail view is made only once the screen block
            // fires OnJobStart; closing the detail view disposes it and shows the parent again.
            if (window_mother != null) window_mother.StartDisappear(false);
            dispatchEvent(EVENT_PREPARE_SUB_WINDOW);

            CAScreenBlock cbs = CAScreenBlock.New(CAPlay.trans, true);

            eventManager.AddEventListener(cbs, "OnJobStart", delegate( GEvent evt_screen ) {
                ViewAgentDetail view_agent = ViewAgentDetail.New();

                cbs.SetTarget ( view_agent );
                view_agent.window_view_position = GetNextViewPosition();

                window_sub = view_agent;

                GNGUI.BringForward(view_agent);
                view_agent.StartAppear(true);
                view_agent.SetAgent (ag);

                eventManager.AddEventListener( view_agent, EVENT_CLOSE, delegate( GEvent ev ) {
                    view_agent.StartDispose(eventManager);
                    view_agent = null;

                    if (window_mother != null) { window_mother.StartAppear(false); }
                });
            });
        }

        void OnAgentToggleLazy(GEvent evt) {
            ViewShipDetailAgentSlot slot = evt.GetTarget<ViewShipDetailAgentSlot>();
            if (slot == null || slot.agent == null) return;

            if (ship == null) return;

            slot.isViewMenu = false;
            if (CheckBusy()) return;
            // Slot 1 can't be switched; other slots request the opposite of their current lazy
            // flag.
            if (slot.slotNo == 1) return;

            CAPlay.net.Req_Ship_SetStarting(ship.Id, slot.slotNo, !slot.isLazy);
        }


        void OnAgentSelect(GEvent evt) {
            ViewShipDetailAgentSlot slot = evt.GetTarget<ViewShipDetailAgentSlot>();
            if(slot == null || slot.agent == null) return;

            if (_list_chr_slot == null) return;

            if (CheckBusy()) return;

            // Opens the menu only on the chosen slot and closes it on all others.
            foreach (ViewShipDetailAgentSlot s in _list_chr_slot) {
                s.isViewMenu = slot == s;
            }
            RemoveDialog();
        }

        

        void OnClickUpgrade (GEvent evt) {
            if (ship == null) return;
            if (CheckBusy()) return;

            PopCreate.NewForUpgrade(ship.Id_Haven, SelectorCreate.MODE.shipyard_ship_only, ship, null);

            // This window closes right after the upgrade popup opens.
            OnClickClose();
        }

        void OnClickViewInfoDetail(GEvent evt) {
            // Acts as a toggle: a second click disposes the open info window instead of opening
            // another.
            if (_info != null) { _info.StartDispose(eventManager); _info = null; return; }
            if (ship == null) return;

            ViewTextList vtxt = ViewShipInfo.New(ship, CAPlay.trans);
            vtxt.window_view_position = window_view_position;
            vtxt.isSelfDispose = true;
            GNGUI.BringForward(vtxt);
            vtxt.StartAppear(true);
            _info = vtxt;
        }

        void OnClickRepair(GEvent evt) {
            if (ship == null) return;
            if (CheckBusy()) return;

            // The repair flow takes a list of ship ids; here it holds only this ship.
            CAUIUtil.ShipRepairPrepare (new List<long>() { ship.Id });
        }

        void OnClickNameChange(GEvent evt) {
            if (ship == null) return;
            if (CheckBusy()) return;

            PopTextInput pop = PopTextInput.New();
            pop.SetTexts(CAText.Get("INPUT_SHIP_NAME_CHANGE_TITLE"), CAText.Get("INPUT_SHIP_NAME_CHANGE_MID"), ship.NameShip);

            eventManager.AddEventListener(pop, EVENT_DISPOSE, OnDisposeTarget);
            eventManager.AddEventListener(pop, "OnOk",
                (GEvent e) => {
                    // Listeners on the popup are removed before it is disposed; an empty name
                    // sends no request.
                    eventManager.RemoveEventListener(e.currentTarget);
                    if (ship == null) return;

                    PopTextInput pIn = e.GetTarget<PopTextInput>();
                    string str = pIn.text_input;
                    e.currentTarget.Dispose();
                    if (string.IsNullOrEmpty(str)) return;

                    CAPlay.net.Req_Ship_NameChange(ship.Id, str);
                }
            );

            
        }




        /// <summary>
        /// Does nothing if an agent selector is already open. l_Id_Agent preselects an agent, 0 by
        /// default; the selector is built once the screen block fires OnJobStart.
        /// </summary>
        public void CreateSelectorAgent(int iSlotNo, long l_Id_Agent = 0) {
            if (window_sub != null && window_sub is SelectorAgent) return;

            CAScreenBlock cbs = CAScreenBlock.New(CAPlay.trans, true);

            eventManager.AddEventListener(cbs, "OnJobStart", delegate( GEvent evt_screen ) {
                SelectorAgent view = SelectorAgent.New();
                cbs.SetTarget ( view );

                

                if( window_sub != null ) { window_sub.StartDispose(eventManager); window_sub = null; }
                view.mode = SelectorAgent.MODE.SHIP_SELECT;
                view.ShipSlotNo = iSlotNo;
                view.SetTitle (CAText.Get("TITLE_AGENT_SET_TO_SHIP"));
                GNGUI.BringForward(view);

                view.SetDefaultSelectId(l_Id_Agent);
                // The list covers agents of this ship's haven, with no filter on attack range or
                // type.
                view.SetList(Id_Haven, CaGameLib.CONSTANT.ATTACK_RANGE.E0_NONE, CaGameLib.CONSTANT.ATTACK_TYPE.E0_NONE);

                eventManager.AddEventListener( view, "OnAgentSelect", OnSelectorAgentSelect);
                eventManager.AddEventListener( view, "OnAgentCommand", OnSelectorAgentCommand);
            });
        }
        void OnSelectorAgentSelect(GEvent evt) {
        }
        /// <summary>
        /// The selector's slot number is read before the selector is disposed; the agent is sent
        /// for that slot only when both the slot number and Id_ship are positive.
        /// </summary>
        void OnSelectorAgentCommand(GEvent evt) {
            SelectorAgent selector = evt.GetTarget<SelectorAgent>();
            if (selector == null) return;

            if (_window_mother != null) _window_mother.StartAppear(false);
            int sn = selector != null ? selector.ShipSlotNo : 0;
            if (selector != null) selector.StartDispose(eventManager);


            CAUO_Agent newAgent = evt.GetValue<CAUO_Agent>();
            if (newAgent == null) return;
            if (sn > 0 && Id_ship > 0) {
                long l_id_agent = newAgent.Id;
                CAPlay.net.Req_Ship_SetAgent(Id_ship, sn, l_id_agent).Add(
                    new CAWebResultCallBack( (wrlt) => {
                        if (_list_chr_slot != null) {
                            // After the reply, the slot now holding the new agent is found by id
                            // and a speech bubble is shown over it.
                            ViewShipDetailAgentSlot s = _list_chr_slot.Find( (t) => { return t.agent != null && t.agent.Id == l_id_agent; });
                            if (s != null) {
                                RemoveDialog();
                                _dialog = CATextDialog.NewDialog(s.transform, s.agent.isInjuryFatal ? CA.Texts.CAD_DialogAgent.TYPE.VIEW_HURT : CA.Texts.CAD_DialogAgent.TYPE.VIEW, s.agent, offsetX: 0, offsetY: 30, frameView: 180);
                            }
                        }
                    }
                ));
            }

            // Brings this window back if it was hidden while the selector was open.
            if (!isAppear) StartAppear();
        }



        /// <summary>
        /// Acts as a toggle: an equipped cannon is removed with one request, otherwise a cannon
        /// picker for this haven opens.
        /// </summary>
        void OnClickCanonSlot(GEvent evt) {
            if (ship == null) return;
            if (CheckBusy()) return;

            if (ship.Canon != null) {
                CAPlay.net.Req_Ship_CanonUnset(ship.Id);
                return;
            }

            PopSelectorItem popsl = PopSelectorItem.NewHaven (ViewListItem.LIST_MODE.canon, CAText.Get("TITLE_POP_SELECT_SHIP_CANON"), Id_Haven);
            eventManager.AddEventListener( popsl, EVENT_DISPOSE, OnDisposeTarget);

            eventManager.AddEventListener( popsl, "OnSelectItem",
                (GEvent e) => {

                    CAUO_Item item = e.GetValue<CAUO_Item>();

                    OnDisposeTarget(e);
                    e.currentTarget.Dispose();

                    if (item != null && ship != null) {
                        // The request is sent only if CheckCannonToShip accepts the picked cannon
                        // for this ship.
                        if (!CAUIUtil.CheckCannonToShip(item, ship)) return;
                        CAPlay.net.Req_Ship_CanonSet(ship.Id, item.Tid);
                    }
                }
            );

            if (pn_thumb_canon != null) popsl.StartAppear(pn_thumb_canon.transform);
        }

        /// <summary>
        /// evt is optional so OnClickUpgrade can call it directly.
        /// </summary>
        void OnClickClose( GEvent evt = null ) {
            dispatchEvent (EVENT_CLOSE);
            if (isSelfDispose) StartDispose (null);
        }




        /// <summary>
        /// While a sub window is open, the parent and this window are shown again before the base
        /// class handles the back press.
        /// </summary>
        public override CAUIWindow OnBackbutton() {
            CAUIWindow sub = LastSubWindow;
            if (sub != this && window_mother != null) {
                window_mother.StartAppear(false);
                if (!isAppear) StartAppear(false);
            }

            return base.OnBackbutton();
        }
    }
}
