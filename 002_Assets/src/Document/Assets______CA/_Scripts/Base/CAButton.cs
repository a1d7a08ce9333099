/*
 * UI pieces for a ship detail screen and its ongoing operations. Agent and item slots show a
 * thumbnail of what is assigned and turn their button clicks into named events for a parent view
 * to handle. A static helper fills a text list with a ship's stats using NGUI color markup. An
 * abstract button follows one acting or transport operation through events on CAPlay.user and
 * redraws on a frame countdown. A concrete subclass draws the remaining time, a progress gauge, a
 * ship icon and a completion mark.
 */
using Zenbenia.Unity;
using Zenbenia.Unity.Motion;
using UnityEngine;

namespace CA.UI
{
    /// <summary>
    /// One crew slot. Its buttons never act on the agent directly: every click is re-sent through
    /// dispatchEvent as one of the EVENT_ names below, so the listening parent decides what
    /// happens. Call Init before SetAgent, because slotNo decides whether the top label shows the
    /// leader text.
    /// </summary>
    public class ViewShipDetailAgentSlot : Zenbenia.Unity.GMonoBehaviour
    {
        public const string PREFAB = "Scenes/Sim/View/ViewShipDetailAgentSlot";

        /// <summary>
        /// Listeners subscribe by these exact string values, so changing a value disconnects any
        /// subscriber that uses the literal string instead of the constant.
        /// </summary>
        public const string EVENT_AGENT_SELECT = "OnAgentSelect";
        public const string EVENT_AGENT_TOGGLE_LAZY = "OnAgentToggleLazy";
        public const string EVENT_AGENT_EDIT = "OnAgentEdit";
        public const string EVENT_AGENT_CHANGE = "OnAgentChnage";
        public const string EVENT_AGENT_REMOVE_FROM_SHIP = "OnAgentRemoveFromShip";
        public const string EVENT_AGENT_SELECT_NEW = "OnAgentSelectNew";

        public UILabel lb_top;
        public UILabel lb_power;
        public UIPanel pn_thumb_place;
        public CAButton btn_select_agent;

        public GameObject group_menu;
        public CAButton btn_set_lazy;
        public CAButton btn_edit;
        public CAButton btn_change;
        public CAButton btn_remove;

        /// <summary>
        /// Written only through the isLazy setter, so the lazy button text and the top label always
        /// change together with it.
        /// </summary>
        private bool _isLazy;
        private CAThumbAgent _thumb;
        /// <summary>
        /// Starts true without touching group_menu; group_menu's active state is only synced when
        /// the isViewMenu setter runs, for example from SetAgent or Update.
        /// </summary>
        private bool _isViewMenu = true;

        /// <summary>
        /// Update tests the first touch against this area; releasing a touch outside it closes the
        /// menu.
        /// </summary>
        private GScreenArea area_touch_out = new GScreenArea(128f, 256f, -64f, 128f);

        public int slotNo
        {
            get;
            set;
        }

        public long Id_Haven
        {
            get;
            set;
        }

        /// <summary>
        /// Slot 1 always shows the LEADER text whatever the flag is, while other slots show LAZY_ON
        /// or LAZY_OFF; the button shows SET_LAZY_OFF when lazy and SET_LAZY_ON otherwise.
        /// </summary>
        public bool isLazy
        {
            get => _isLazy;

            set
            {
                _isLazy = value;

                if (btn_set_lazy != null)
                {
                    btn_set_lazy.SetButtonText(_isLazy ?
                        CAText.Get("SET_LAZY_OFF") : CAText.Get("SET_LAZY_ON"));
                }

                if (lb_top != null)
                {
                    string s_new = (slotNo == 1 ? CAText.Get("LEADER") :
                        (_isLazy ?
                            CAText.Get("LAZY_ON") : CAText.Get("LAZY_OFF")));

                    // The intro animation only replays when the text actually changes: the label
                    // is reset to alpha 0 at y 55, then moved to y 75 while fading in, so calling
                    // SetAgent again with the same lazy state does not flicker.
                    if(s_new != lb_top.text)
                    {
                        GNGUI.SetAlpha(lb_top, 0f);
                        GUnity.SetY(lb_top, 55f);
                        GMotion.New(lb_top, 8, false)
                            .SetMotionY(75f, 0f)
                            .SetMotionAlpha(1f, 0f);
                    }
                    
                    GNGUI.SetText(lb_top, s_new);
                }
            }
        }

        public bool isViewMenu
        {
            get => _isViewMenu;

            set
            {
                _isViewMenu = value;
                GUnity.SetActive(group_menu, value);
            }
        }

        public CAUO_Agent agent
        {
            get;
            private set;
        }

        /// <summary>
        /// Returns 0 when no agent is set; SetAgent compares the incoming agent's Id with this to
        /// decide whether to rebuild the thumbnail.
        /// </summary>
        public long Id_agent => (agent == null ? 0 : agent.Id);

        /// <summary>
        /// The five button listeners are registered once through eventManager and only forward the
        /// click as this slot's own event.
        /// </summary>
        public override void Awake()
        {
            base.Awake();

            eventManager.AddEventListener(btn_set_lazy, EVENT_CLICK, (Zenbenia.Unity.GEvent evt) =>
            {
                dispatchEvent(EVENT_AGENT_TOGGLE_LAZY);
            });

            eventManager.AddEventListener(btn_edit, EVENT_CLICK, (Zenbenia.Unity.GEvent evt) =>
            {
                dispatchEvent(EVENT_AGENT_EDIT);
            });

            eventManager.AddEventListener(btn_change, EVENT_CLICK, (Zenbenia.Unity.GEvent evt) =>
            {
                dispatchEvent(EVENT_AGENT_CHANGE);
            });

            eventManager.AddEventListener(btn_remove, EVENT_CLICK, (Zenbenia.Unity.GEvent evt) =>
            {
                dispatchEvent(EVENT_AGENT_REMOVE_FROM_SHIP);
            });

            eventManager.AddEventListener(btn_select_agent, EVENT_CLICK, (Zenbenia.Unity.GEvent evt) =>
            {
                dispatchEvent(EVENT_AGENT_SELECT_NEW);
            });
        }

        /// <summary>
        /// Slot 1 is the leader: its lazy button is dimmed to alpha 0.5 and disabled. Nothing here
        /// re-enables it, so calling Init again with another slot number leaves it disabled.
        /// </summary>
        public void Init(int i_slotNo, long l_id_Haven)
        {
            slotNo = i_slotNo;
            Id_Haven = l_id_Haven;

            if(i_slotNo == 1) // leader, can't setting lazy or not
            {
                btn_set_lazy.alpha = 0.5f;
                btn_set_lazy.DisableButtonMode();
            }
        }

        /// <summary>
        /// Switches the slot between its filled look (top label, power label, thumbnail) and its
        /// empty look (select button), always closes the menu, and stores the agent last so the
        /// comparisons below still see the previous one.
        /// </summary>
        public void SetAgent(CAUO_Agent ag, bool bLazy)
        {
            bool bHasAgent = (ag != null);
            if(lb_top != null)
            {
                GUnity.SetActive(lb_top, bHasAgent);
            }
            if(lb_power != null)
            {
                GUnity.SetActive(lb_power, bHasAgent);
            }
            if(btn_select_agent != null)
            {
                // Plays the pop-in only when the select button was hidden and the slot is now
                // empty, meaning an agent was just removed; it grows from scale and alpha 0.1 to
                // 1.
                if(!btn_select_agent.gameObject.activeSelf && !bHasAgent)
                {
                    GUnity.SetScales(btn_select_agent, 0.1f);
                    GNGUI.SetAlpha(btn_select_agent, 0.1f);
                    GMotion.New(btn_select_agent, 5, false)
                        .SetMotionScales(1f, 0f)
                        .SetMotionAlpha(1f, 0f);
                }

                GUnity.SetActive(btn_select_agent, !bHasAgent);
            }

            isViewMenu = false;
            // Compares against the previous agent. For example, old Id 5 and new Id 5 keeps the
            // existing thumbnail, a new Id 7 replaces it, and null removes it without adding one.
            if(ag == null || ag.Id != Id_agent)
            {
                if (_thumb != null)
                {
                    // The click listener is detached before the shrink animation, so clicking the
                    // outgoing thumbnail cannot dispatch EVENT_AGENT_SELECT.
                    eventManager.RemoveEventListener(_thumb);
                    GMotion.New(_thumb, 5, true).SetMotionScales(0f, 0f);
                    _thumb = null;
                }

                if (ag != null)
                {
                    // The new thumbnail is parented under pn_thumb_place and its view flags are
                    // set before SetAgent; it then grows from scale 0.1 to 0.9765625.
                    CAThumbAgent thumb = CAThumbAgent.New(pn_thumb_place.transform, null);
                    thumb.isView_healing = false;
                    thumb.isView_lv_name = true;
                    thumb.isView_injury = true;
                    thumb.SetAgent(ag);
                    thumb.OnViewArea();

                    thumb.SetScales(0.1f);
                    GMotion.New(thumb, 5, false)
                        .SetMotionScales(0.9765625f, -1f);

                    eventManager.AddEventListener(thumb, EVENT_CLICK, (Zenbenia.Unity.GEvent evt) =>
                    {
                        dispatchEvent(EVENT_AGENT_SELECT);
                    });

                    _thumb = thumb;
                }
            }
            // Guarded because ag is dereferenced here; an empty slot has its power label hidden
            // above instead.
            if (bHasAgent)
            {
                GNGUI.SetText(lb_power, CAG.FormatNum(ag.TotalScore));
            }

            // isLazy only needs slotNo, so it can run before agent is assigned.
            isLazy = bLazy;
            agent = ag;
        }

        public override void Update()
        {
            base.Update();

            // Runs only while the menu is open, and closes it on a touch release outside
            // area_touch_out.
            if(isViewMenu && GUnity.isTouchUp && !CheckVectorInArea(area_touch_out, GUnity.firstTouch))
            {
                isViewMenu = false;
            }
        }
    }

    /// <summary>
    /// An item slot that is itself a button. It shows the configured item as a thumbnail that
    /// reflects how many the haven owns.
    /// </summary>
    public class ViewShipDetailItemSlot : CAButton
    {
        public const string PREFAB = "Scenes/Sim/View/ViewShipDetailItemSlot";

        private CAItemSlot _thumb;

        public int slotNo
        {
            get;
            set;
        }

        public long Id_Haven
        {
            get;
            set;
        }

        public CACFG_Item item
        {
            get;
            private set;
        }

        /// <summary>
        /// Empty string when no item is set, which never matches a real Tid in SetItem.
        /// </summary>
        public string Tid_item => (item == null ? string.Empty : item.Tid);

        public void Init(int i_slotNo, long l_id_Haven)
        {
            slotNo = i_slotNo;
            Id_Haven = l_id_Haven;
        }

        public void SetItem(CACFG_Item it)
        {
            // Rebuilds only on null or a different Tid. Passing the same item keeps the old
            // thumbnail, so the owned count shown is the one read when that thumbnail was built.
            if (it == null || Tid_item != it.Tid)
            {
                if (_thumb != null)
                {
                    _thumb.Dispose(null);
                    _thumb = null;
                }

                if (it != null)
                {
                    CAHaven haven = CAPlay.GetHaven(Id_Haven);
                    // A missing haven counts as owning 0, which gives the disabled look below.
                    int numOwned = (haven == null ? 0 : haven.GetItemCount(it.Tid, false));

                    CAItemSlot thumb = CAItemSlot.New(transform, null);
                    thumb.SetScales(0.4477612f);
                    thumb.SetByTid(it.Tid, numOwned);
                    if (numOwned <= 0)
                    {
                        thumb.SetDisabled(true);
                    }
                    thumb.DisableButtonMode();
                    thumb.OnViewArea();

                    _thumb = thumb;
                }
                // The inherited label is visible only when no thumbnail exists, for example in an
                // empty slot or for a null item.
                GUnity.SetActive(label, _thumb == null);
            }
            item = it;
        }
    }

    /// <summary>
    /// Fills a ViewTextList with ship stats. Titles are wrapped as "[RRGGBB]text[-]" color markup
    /// using the two constants.
    /// </summary>
    public static class ViewShipInfo
    {
        private const string TEXTCOLOR_SUBTITLE = "AAAAAA";
        private const string TEXTCOLOR_LINE_TITLE = "7EF4FF";

        public static ViewTextList New(CAUO_Ship sh, Transform parent)
        {
            // Instantiates the shared text-list prefab under parent and fills it immediately.
            var renew = GMonoBehaviour.New<ViewTextList>("Scenes/Sim/View/ViewTextList", parent, null);
            Refresh(renew, sh);
            return renew;
        }

        public static void Refresh(ViewTextList view, CAUO_Ship sh)
        {
            // Quietly does nothing on a null ship or view.
            if (sh == null || view == null)
                return;

            view.title = CAText.Get("TITLE_SHIP_INFO", sh.NameShip);
            view.text_no_list = string.Empty;
            // Clearing first keeps repeated Refresh calls from appending duplicate lines;
            // RefreshList runs once at the end, after every line is added.
            view.ClearLines();

            var conf = sh.config;
            AddLine(view, CAText.Get("SHIP_TYPE"),
                CAG.GetShipTypeText(conf.type));

            AddLine(view, CAText.Get("SHIP_CAPACITY"),
                CAG.FormatNum(conf.Capacity));

            AddLine(view, CAText.Get("SHIP_SIZE"),
                CAG.FormatNum(conf.Size));

            AddLine(view, CAText.Get("SHIP_LIMIT_SEC"),
                CAG.FormatTime(conf.TimeLimitSec, "99FF00"));

            AddLine(view, CAText.Get("SHIP_CANNON_EQUIPABLE"),
                conf.EnableCannon ?
                    $"[55FF55]{CAText.Get("ENABLE")}[-]" :
                    $"[FF0000]{CAText.Get("DISABLE")}[-]"
                );

            // A slot count of zero or below gets a color tag, while positive counts are shown as
            // plain numbers.
            AddLine(view, CAText.Get("SHIP_LIMIT_SLOT_ITEM"),
                conf.SlotCount <= 0 ? $"[55FF55]{conf.SlotCount}[-]" : conf.SlotCount.ToString()
                );

            AddLine(view, CAText.Get("SHIP_LIMIT_SLOT_AGENT"),
                conf.SlotCountAgent);

            AddLine(view, CAText.Get("SHIP_HP"),
                conf.Hp);

            // With a cannon, attack and defense show the base value plus the cannon's bonus. For
            // example, base Atk 10 and cannon Atk 5 becomes GetStatString(10, 15).
            if(sh.Canon != null)
            {
                AddLine(view, CAText.Get("SHIP_ATK"),
                    GetStatString(conf.Atk, sh.Canon.Atk + conf.Atk));

                AddLine(view, CAText.Get("SHIP_DEF"),
                    GetStatString(conf.Def, sh.Canon.Def + conf.Def));
            }
            else
            {
                AddLine(view, CAText.Get("SHIP_ATK"),
                    conf.Atk);

                AddLine(view, CAText.Get("SHIP_DEF"),
                    conf.Def);
            }

            view.RefreshList(true);
        }

        /// <summary>
        /// The value column becomes an empty string when s_text is null or empty, so no empty color
        /// tags are added.
        /// </summary>
        public static void AddSubTitle(ViewTextList view, string s, string s_text = "")
        {
            view.AddLine($"[{TEXTCOLOR_SUBTITLE}]{s}[-]",
                string.IsNullOrEmpty(s_text) ? "" : $"[{TEXTCOLOR_SUBTITLE}]{s_text}[-]");
        }

        /// <summary>
        /// Only the title is colored; the value is passed through as an object, so ints from the
        /// config go in directly.
        /// </summary>
        public static void AddLine(ViewTextList view, object s_title, object s_text)
        {
            view.AddLine($"[{TEXTCOLOR_LINE_TITLE}]{s_title}[-]", s_text);
        }

        public static void AddLine(ViewTextList view, object s_title_1, object s_text_1,
            object s_title_2, object s_text_2)
        {
            view.AddLine($"[{TEXTCOLOR_LINE_TITLE}]{s_title_1}[-]", s_text_1,
                $"[{TEXTCOLOR_LINE_TITLE}]{s_title_2}[-]", s_text_2);
        }

        /// <summary>
        /// Returns a color tag when the total differs from the base value, empty when they are
        /// equal; bMoreIsBetter swaps which tag means a gain.
        /// </summary>
        private static string GetStatColor(int i_pure, int i_total, bool bMoreIsBetter = true)
        {
            if(i_pure < i_total)
            {
                return bMoreIsBetter ? "[55FF55]" : "[FF5555]";
            }

            if(i_pure > i_total)
            {
                return bMoreIsBetter ? "[FF5555]" : "[55FF55]";
            }

            return string.Empty;
        }

        /// <summary>
        /// Equal values give a plain number. Otherwise, for pure 10 and total 15 the result is
        /// "[A0A0A0]10[-] [22AAFF]+5[-][A0A0A0] =[-] [55FF55]15". For a drop from 10 to 8, the "-2"
        /// comes from the negative difference itself, since "+" is only added for gains.
        /// </summary>
        private static string GetStatString(int i_pure, int i_total)
        {
            if (i_total == i_pure)
            {
                return i_total.ToString();
            }

            var b = new System.Text.StringBuilder();
            b.Append("[A0A0A0]");
            b.Append(i_pure);
            b.Append("[-] ");

            b.Append(i_total > i_pure ? "[22AAFF]+" : "[FF8888]");
            b.Append(i_total - i_pure);
            b.Append("[-][A0A0A0] =[-] ");

            b.Append(GetStatColor(i_pure, i_total));
            b.Append(i_total);

            return b.ToString();
        }
    }

    /// <summary>
    /// Base for buttons that follow one ship's acting or transport operation. A subclass calls one
    /// of the two Init overloads, which subscribes to CAPlay.user events and keeps acting or
    /// transport current. Subclasses draw through SetIcon and UpdateTimeRemain.
    /// </summary>
    public abstract class CAActingDisplayable : CAButton
    {
        public const string EVENT_CHANGE = "OnChange";
        private const float SECONDS_REFRESH_TERM = 0.5f;
        /// <summary>
        /// Redraw interval in frames. _frame_refresh_remain counts down to it, and setting it to 0
        /// forces a redraw on the next Update.
        /// </summary>
        private readonly int _frame_refresh = 30;
        protected int _frame_refresh_remain;

        protected CAActingDisplayable()
        {
        }

        public long Id_Ship
        {
            get;
            private set;
        }

        public long Id_Haven
        {
            get;
            private set;
        }

        public string shipTid
        {
            get;
            private set;
        }

        #region Acting

        public long Id_Acting
        {
            get;
            private set;
        }

        public CAOP_Acting acting
        {
            get;
            private set;
        }

        public bool hasActing => (acting != null);

        #endregion Acting

        #region Transport

        public long Id_Transport
        {
            get;
            private set;
        }

        public CAOP_Transport transport
        {
            get;
            private set;
        }

        public bool hasTransport => (transport != null);

        #endregion Transport

        /// <summary>
        /// After a reset to 30, the next 29 frames decrement to 29 down to 1 and skip; the 30th
        /// reaches 0 and redraws. After SetActing or SetTransport sets 0, the next frame gives -1
        /// and redraws at once.
        /// </summary>
        public override void Update()
        {
            base.Update();
            if (acting == null && transport == null)
                return;

            // 일정 프레임동안은 스킵해서 성능 효율을 상승
            if ((_frame_refresh_remain -= 1) > 0)
            {
                return;
            }
            _frame_refresh_remain = _frame_refresh;

            UpdateTimeRemain();
        }

        protected virtual void UpdateTimeRemain()
        {

        }

        /// <summary>
        /// act must not be null because it is dereferenced at once. SetIcon runs before shipTid is
        /// assigned, so a subclass can compare the new Tid with the previous one.
        /// </summary>
        protected void Init(CAOP_Acting act)
        {
            Id_Acting = act.Id;
            Id_Haven = act.Id_Haven;
            Id_Ship = act.ShipId;

            eventManager.AddEventListener(CAPlay.user, "OnOperateActingChangeList",
                OnOperateActingChangeList);
            eventManager.AddEventListener(CAPlay.user, "OnOperateActingUpdate",
                OnOperateActingUpdateOrAdd);
            eventManager.AddEventListener(CAPlay.user, "OnOperateActingRemove",
                OnOperateActingRemove);

            CAUO_Ship sh = CAPlay.GetShip(Id_Ship, Id_Haven);
            // A ship that cannot be found gives an empty Tid, which the subclass treats as no
            // icon.
            string s_tid = (sh == null ? string.Empty : sh.Tid);

            SetIcon(s_tid);
            shipTid = s_tid;
            SetActing(act);
        }

        protected void Init(CAOP_Transport act)
        {
            Id_Transport = act.Id;
            Id_Haven = act.Id_Haven;
            Id_Ship = act.ShipId;

            eventManager.AddEventListener(CAPlay.user, "OnOperateTransportChangeList",
                OnOperateTransportChangeList);
            eventManager.AddEventListener(CAPlay.user, "OnOperateTransportUpdate",
                OnOperateTransportUpdateOrAdd);
            eventManager.AddEventListener(CAPlay.user, "OnOperateTransportRemove",
                OnOperateTransportRemove);

            // The transport variant takes the Tid from the operation's ship config instead of
            // looking the ship up.
            var conf = act.config_ship;
            string s_tid = (conf == null ? string.Empty : conf.Tid);

            SetIcon(s_tid);
            shipTid = s_tid;
            SetTransport(act);
        }

        protected abstract void SetIcon(string s_tid);


        private void OnOperateActingChangeList(Zenbenia.Unity.GEvent evt)
        {
            // Reloads by the stored id. If that lookup yields null, SetActing clears the acting
            // and raises EVENT_CHANGE.
            var wk_new = CAPlay.GetActing(Id_Acting);

            SetActing(wk_new);
        }

        private void OnOperateActingUpdateOrAdd(Zenbenia.Unity.GEvent evt)
        {
            var wk = evt.GetValue<CAOP_Acting>();
            // Ignores events for other havens or ships, then uses CAPlay's current copy instead of
            // the event payload.
            if (wk == null || wk.Id_Haven != Id_Haven || wk.ShipId != Id_Ship)
                return;

            var wk_new = CAPlay.GetActing(wk.Id);
            SetActing(wk_new);
        }

        private void OnOperateActingRemove(Zenbenia.Unity.GEvent evt)
        {
            var wk = evt.GetValue<CAOP_Acting>();
            if (wk == null || wk.Id_Haven != Id_Haven || wk.ShipId != Id_Ship)
                return;

            // Also reloads after a removal; if the removed operation now looks up as null, the
            // display clears.
            var wk_new = CAPlay.GetActing(wk.Id);
            SetActing(wk_new);
        }

        private void OnOperateTransportChangeList(Zenbenia.Unity.GEvent evt)
        {
            // SetTransport writes the transport's id into Id_Acting, so this lookup uses the
            // latest transport id.
            var wk_new = CAPlay.GetTransport(Id_Acting);

            SetTransport(wk_new);
        }

        private void OnOperateTransportUpdateOrAdd(Zenbenia.Unity.GEvent evt)
        {
            var wk = evt.GetValue<CAOP_Transport>();
            // The transport handlers filter on the ship id only.
            if (wk == null || wk.ShipId != Id_Ship)
                return;

            var wk_new = CAPlay.GetTransport(wk.Id);
            SetTransport(wk_new);
        }

        private void OnOperateTransportRemove(Zenbenia.Unity.GEvent evt)
        {
            var wk = evt.GetValue<CAOP_Transport>();
            if (wk == null || wk.ShipId != Id_Ship)
                return;

            var wk_new = CAPlay.GetTransport(wk.Id);
            SetTransport(wk_new);
        }

        public virtual void SetTransport(CAOP_Transport opact)
        {
            // Change detection compares references. Passing the same object again raises no event
            // but still forces a redraw.
            bool bOldNew = (transport != opact);
            transport = opact;
            Id_Acting = opact == null ? 0 : opact.Id;

            _frame_refresh_remain = 0;
            if (bOldNew)
                dispatchEvent(EVENT_CHANGE);
        }

        public virtual void SetActing(CAOP_Acting opact)
        {
            bool bOldNew = (acting != opact);
            acting = opact;
            Id_Acting = opact == null ? 0 : opact.Id;

            _frame_refresh_remain = 0; // immediate refresh
            if (bOldNew) // call changed event only if difference exists
                dispatchEvent(EVENT_CHANGE);
        }

        /// <summary>
        /// Acting takes priority over transport. A finished operation is completed, an unfinished
        /// one goes to TimeCutPrepare, and with neither set only the base click runs.
        /// </summary>
        public override void OnButtonClick()
        {
            base.OnButtonClick();

            if (acting != null)
            {
                if (acting.isComplete)
                {
                    CAUIUtil.ProcActingComplete(acting);
                    return;
                }
                CAUIUtil.TimeCutPrepare(acting);
            }
            else if (transport != null)
            {
                if(transport.isComplete)
                {
                    CAUIUtil.ProcTransportComplete(transport);
                    return;
                }
                CAUIUtil.TimeCutPrepare(transport);
            }
        }

    }

    /// <summary>
    /// Concrete displayer that draws the remaining-time label, a shrinking gauge, the ship icon, a
    /// completion mark, and a tint on the background and arrow while a job is stopped.
    /// </summary>
    public class CAActingDisplayer : CAActingDisplayable
    {
        private const string PREFAB = "UICommon/Component/CAActingDisplayer";

        public UITexture tx_arrow;
        public UILabel lb_work_remain_time;
        public UITexture tx_work_gauge;
        public UITexture tx_icon;
        public UITexture tx_complete;
        public UITexture tx_bg;

        /// <summary>
        /// Returns null for a null operation, so callers must check the result.
        /// </summary>
        public static CAActingDisplayer New(CAOP_Acting act, Transform parent)
        {
            if (act == null)
                return null;

            var renew = GMonoBehaviour.New<CAActingDisplayer>(PREFAB, parent, null);
            renew.Init(act);
            return renew;
        }

        public static CAActingDisplayer New(CAOP_Transport act, Transform parent)
        {
            if (act == null)
                return null;

            var renew = GMonoBehaviour.New<CAActingDisplayer>(PREFAB, parent, null);
            renew.Init(act);
            return renew;
        }

        /// <summary>
        /// Write-only; it just shows or hides the arrow texture.
        /// </summary>
        public bool isViewArrow
        {
            set => GUnity.SetActive(tx_arrow, value);
        }

        public override void Start()
        {
            base.Start();
        }

        /// <summary>
        /// The base call runs first, so EVENT_CHANGE is dispatched before this label changes. A
        /// non-null job leaves the label to UpdateTimeRemain, which the countdown reset runs on the
        /// next frame.
        /// </summary>
        public override void SetActing(CAOP_Acting wk)
        {
            base.SetActing(wk);
            bool bValid = (wk != null);

            if (!bValid)
            {
                GNGUI.SetText(lb_work_remain_time, CAText.Get("BUILD_NO_WORK"));
            }

            if (wk == null)
            {
                GUnity.SetActive(tx_complete, false);
            }
        }

        public override void SetTransport(CAOP_Transport wk)
        {
            base.SetTransport(wk);
            bool bValid = (wk != null);

            if (!bValid)
            {
                GNGUI.SetText(lb_work_remain_time, CAText.Get("BUILD_NO_WORK"));
            }

            if (wk == null)
            {
                GUnity.SetActive(tx_complete, false);
            }
        }

        /// <summary>
        /// Hides the icon for an empty Tid. Textures load only when the Tid differs from the
        /// previous shipTid, and the same thumbnail image is used for both the icon and the gauge.
        /// </summary>
        protected override void SetIcon(string s_tid)
        {
            if (tx_icon == null)
                return;

            GUnity.SetActive(tx_icon, !string.IsNullOrEmpty(s_tid));

            if(!string.IsNullOrEmpty(s_tid) && !s_tid.Equals(shipTid))
            {
                var conf = CACFG.GetConfig(s_tid);
                if(conf != null)
                {
                    CAPlay.rsc.SetTextureFullPath(tx_icon, conf.ImgPathThumb, null, 0, 0, false);
                    CAPlay.rsc.SetTextureFullPath(tx_work_gauge, conf.ImgPathThumb, null, 0, 0, false);
                }
            }
        }

        protected override void UpdateTimeRemain()
        {
            // Acting is preferred when both are set.
            CAOperate wk = null;
            if(acting != null)
            {
                wk = acting;
            }
            else if(transport != null)
            {
                wk = transport;
            }

            if (wk == null)
                return;

            if (tx_work_gauge != null)
            {
                // The gauge shrinks as work progresses. For example, rate_progress 0.25 gives
                // 0.75, so the height is (int)(69 * 0.75) = 51; at rate 1 the height is 0 and the
                // gauge is hidden.
                float f_rate = 1f - wk.rate_progress;
                tx_work_gauge.height = (int) (69 * f_rate);
                GUnity.SetActive(tx_work_gauge, f_rate > 0f);
            }

            GNGUI.SetText(lb_work_remain_time,
                wk.isComplete ? CAText.Get("COMPLETE_JOB") : CAG.FormatTime(wk.remain_sec, "-")
            );
            // A stopped, unfinished job tints the background and arrow with (255,50,50); otherwise
            // both reset to plain white.
            GNGUI.SetColor(tx_bg, !wk.isComplete && wk.isStop ? 
                new Color32(255, 50, 50, 255) : new Color32(255, 255, 255, 255));
            GNGUI.SetColor(tx_arrow, !wk.isComplete && wk.isStop ? 
                new Color32(255, 50, 50, 255) : new Color32(255, 255, 255, 255));
            GUnity.SetActive(tx_complete, wk.isComplete);
        }
    }

}
