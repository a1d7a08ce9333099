/*
 * Renders one page of a world orbit map and the popups opened from it. Init stores the X and Y
 * coordinates and sends a single request for all orbit data, and OnRecvOrbitInfo merges the haven
 * and raid entries into cached lists. After the images download, OnDownloadEnd builds on-screen
 * objects only for entries whose orbit X and Y match the current page, and SetLocate places each
 * one on an anchor chosen by its orbit Z. The prev and next buttons change _Y and redraw from the
 * cache without a new request, while Update refreshes the shield countdown every frame.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenbenia.Json;
using Zenbenia.Unity.Motion;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

using Zenbenia.Unity;
using CaGameLib;
using CA.ServerData;
using CA.UI.Haviour;

namespace CA.UI.World
{
    /// <summary>
    /// Screen component for one orbit page; it owns its popups through the fields below and
    /// releases them all in Dispose.
    /// </summary>
    public class CAOrbit : GMonoBehaviour
    {
        #region CONSTANT
        public const string PREFAB = "Scenes/World/CAOrbit";
        public const int COUNT_LOCATES = 16;
        #endregion

        #region VARIABLES

        public UILabel lb_title;

        public CAButton btn_prev;
        public CAButton btn_next;
        public CAButton btn_close;

        public GameObject go_planet;
        public GameObject go_bg;

        public CAButton btn_my_havens;
        public CAButton btn_find_enemy;
        public CAButton btn_war_log;
        public CAButton btn_neutral;
        public UILabel lb_time_neutral;
        public UILabel lb_shield_status;
        public CAEloDisplay elo_dp;

        /// <summary>
        /// Raid detail view; only one exists at a time and it is replaced on each raid click.
        /// </summary>
        ViewRaidDetail _detail_raid;

        /// <summary>
        /// Position anchors indexed by orbit Z minus one; Awake hides them and SetLocate only reads
        /// their transforms.
        /// </summary>
        public GameObject[] objs_locates = new GameObject[COUNT_LOCATES];

        /// <summary>
        /// Cache of every haven in the orbit response, kept across page changes and merged by Id on
        /// each reception.
        /// </summary>
        List<CAHavenSimple> _datas_haven = new List<CAHavenSimple>();
        List<CASD_Raid> _datas_raid = new List<CASD_Raid>();

        
        /// <summary>
        /// On-screen objects for the current page only; Clear empties both lists before each
        /// redraw.
        /// </summary>
        List<CAOrbitHaven> _havens = new List<CAOrbitHaven>();
        List<CAOrbitRaid> _raids = new List<CAOrbitRaid>();

        /// <summary>
        /// Haven context menu; at most one is open, and its dispose listener resets this field to
        /// null.
        /// </summary>
        CAOrbitContextHaven _context_haven;

        PopWarLog _pop_war_log;

        PopHavensNoShield _pop_haven_no_shield;

        /// <summary>
        /// Set on the first successful reception, so enemy search stays disabled until the haven
        /// cache is filled.
        /// </summary>
        bool _hasLoaded = false;

        int _X;

        /// <summary>
        /// Distinct orbit Y values found among the havens, in the order they arrived in the
        /// response; raids do not add to it.
        /// </summary>
        List<int> _Y_near = new List<int>();

        long _Y;
        #endregion

        #region PROPERTIES

        /// <summary>
        /// Returns the last entry in list order that is below _Y, or 0 from FindLast when none is
        /// below it. Callers treat any value of 0 or less as no previous page. Example: _Y_near =
        /// [2, 5, 7] and _Y = 5 gives 2, while _Y = 2 gives 0.
        /// </summary>
        long Y_prev
        {
            get
            {
                return _Y_near.FindLast(l => l < _Y);
            }
        }

        /// <summary>
        /// Returns the first entry in list order that is above _Y, or 0 when none is. With [2, 5,
        /// 7] and _Y = 5 this gives 7, and with _Y = 7 it gives 0, which disables the next button.
        /// </summary>
        long Y_next
        {
            get
            {
                return _Y_near.Find(l => l > _Y);
            }
        }

        #endregion
        #region UNITY_EVENTS

        #endregion

        #region SYSTEM

        /// <summary>
        /// Calls the base Dispose first, then disposes each popup this page still holds and nulls
        /// its field, so a second Dispose call finds nothing left to release.
        /// </summary>
        public override void Dispose(EventManager evtm = null)
        {
            base.Dispose(evtm);  

            if (_context_haven != null)
                _context_haven.Dispose();
            _context_haven = null;

            if (_detail_raid != null)
                _detail_raid.Dispose();
            _detail_raid = null;

            if (_pop_war_log != null)
                _pop_war_log.Dispose();
            _pop_war_log = null;

            if (_pop_haven_no_shield != null)
                _pop_haven_no_shield.Dispose();
            _pop_haven_no_shield = null;
        }

        /// <summary>
        /// Hides all COUNT_LOCATES anchors, which Awake expects to be assigned. The find-enemy
        /// button is hidden when CAPlayConst disables that feature.
        /// </summary>
        public override void Awake()
        {
            base.Awake();

            for (int i = 0; i < COUNT_LOCATES; i++)
            {
                objs_locates[i].ActiveOff();
            }

            if( false == CAPlayConst.isEnableFindEnemy)
            {
                btn_find_enemy.ActiveOff();
            }
        }
        #endregion

        #region METHODS
        /// <summary>
        /// Entry point after creation. The orbit request returns asynchronously, so the page stays
        /// empty until OnRecvOrbitInfo runs.
        /// </summary>
        public void Init(int iX, int iY)
        {
            _X = iX;
            _Y = iY;

            ReqOrbitInfo();

            CAPlay.net.Req_World_PVP_Ticket();

            // Listens for haven updates from the user object so the neutral button follows changes
            // to the viewed haven.
            eventManager.AddEventListener(CAPlay.user, "OnHavenUpdate", OnChangeHaven);


            eventManager.AddEventListener(btn_close, EVENT_CLICK, OnClickClose);

            eventManager.AddEventListener(btn_my_havens, EVENT_CLICK, OnClickMyHavens);
            eventManager.AddEventListener(btn_find_enemy, EVENT_CLICK, OnClickFindEnemy);
            eventManager.AddEventListener(btn_war_log, EVENT_CLICK, OnClickWarLog);
            eventManager.AddEventListener(btn_neutral, EVENT_CLICK, OnClickNeutral);
            eventManager.AddEventListener(btn_prev, EVENT_CLICK, OnClickOrbitPrev);
            eventManager.AddEventListener(btn_next, EVENT_CLICK, OnClickOrbitNext);

            CAUISimTalkChecker.New(CASD_Script.MENU.orbit, null);

            elo_dp.Init(CAPlay.user.elo);


            // Runs the update handler once with no event to set the neutral button's initial state
            // from CAPlay.view_haven.
            OnChangeHaven(null);
        }

        /// <summary>
        /// With an event it uses the haven carried by the event, otherwise the current view haven.
        /// It ignores any haven that is not the same instance as CAPlay.view_haven, then dims the
        /// neutral button to half alpha when neutral mode is disabled for it.
        /// </summary>
        void OnChangeHaven(GEvent evt = null)
        {
            CAHaven hv = evt != null ? evt.GetValue<CAHaven>() : CAPlay.view_haven;
            if (object.ReferenceEquals(hv, CAPlay.view_haven) == false)
                return;

            if (btn_neutral != null)
            {
                btn_neutral.DisableButtonTween();
                btn_neutral.alpha = (hv.isDisableNuetral ? 0.5f : 1);
            }

        }
        /// <summary>
        /// Shows a button as active with the normal shader and full alpha when a page exists in its
        /// direction, otherwise with the grayscale shader and half alpha. Each direction is skipped
        /// when its button is null.
        /// </summary>
        void RefreshPageButtons()
        {
            var texs = btn_prev != null ? btn_prev.GetComponentsInChildren<UITexture>() : null;

            if(texs != null)
            {
                bool isActive = Y_prev > 0;

                for (int i = 0; i < texs.Length; i++)
                {
                    texs[i].shader = isActive
                        ? Zenbenia.Unity.Dic.GShader.GetShader("Unlit/Transparent Colored")
                        : Zenbenia.Unity.Dic.GShader.GetShader("Grayscale");
                }

                btn_prev.alpha = isActive ? 1.0f : 0.5f;
            }



            texs = btn_next != null ? btn_next.GetComponentsInChildren<UITexture>() : null;
            if (texs != null)
            {
                bool isActive = Y_next > 0;

                for (int i = 0; i < texs.Length; i++)
                {
                    texs[i].shader = isActive
                        ? Zenbenia.Unity.Dic.GShader.GetShader("Unlit/Transparent Colored")
                        : Zenbenia.Unity.Dic.GShader.GetShader("Grayscale");
                }

                btn_next.alpha = (isActive ? 1.0f : 0.5f);
            }
        }


        /// <summary>
        /// Jumps to the next Y value from _Y_near and redraws from cached data. A result of 0,
        /// meaning none, leaves the page unchanged.
        /// </summary>
        void OnClickOrbitNext(GEvent evt)
        {
            long Y_p = Y_next;
            if (Y_p <= 0)
                return;

            _Y = Y_p;
            RefreshPage();
        }

        /// <summary>
        /// Same as the next handler but toward lower Y values.
        /// </summary>
        void OnClickOrbitPrev(GEvent evt)
        {
            long Y_p = Y_prev;
            if (Y_p <= 0)
                return;

            _Y = Y_p;
            RefreshPage();
        }




        /// <summary>
        /// Opens the haven selector. Its dispose event goes to OnDisposeTarget and its transport
        /// request goes to OnHavenTransport.
        /// </summary>
        void OnClickMyHavens(GEvent evt)
        {
            PopSelectorHaven pop = New<PopSelectorHaven>("Scenes/Sim/Pop/PopSelectorHaven", CAPlay.trans);
            pop.Init();
            pop.SetTitle(CAText.Get("TITLE_HAVEN_SELECT_FOR_VIEW"));

            eventManager.AddEventListener(pop, EVENT_DISPOSE, OnDisposeTarget);

            eventManager.AddEventListener(pop, "OnTransport", OnHavenTransport);
            // On a move request, disposes the selector and re-dispatches the chosen haven as
            // OnHavenMove from this page, so the page's own listeners handle the move. A null
            // haven leaves the selector open.
            eventManager.AddEventListener(pop, "OnMoveHaven", evt_select_haven =>
            {
                CAHaven hv = evt_select_haven.GetValue<CAHaven>();
                if (hv == null)
                    return;

                if (evt_select_haven.currentTarget != null)
                    evt_select_haven.currentTarget.Dispose();

                dispatchEvent("OnHavenMove", hv);
            });
        }



        /// <summary>
        /// Starts moving a ship to another haven. The current view haven is rejected with a toast,
        /// and a null target is ignored. Otherwise the selector that sent the event is disposed and
        /// a screen block is opened.
        /// </summary>
        void OnHavenTransport(GEvent evt)
        {
            CAHaven hv_target = evt.GetValue<CAHaven>();
            if (hv_target == null)
                return;

            if (hv_target.Id == CAPlay.view_haven_Id)
            {
                CAToast.New(CAText.Get("CANNOT_TRANSPORT_HAVEN_CURRENT"), 240);
                return;
            }

            if (evt.currentTarget != null)
                evt.currentTarget.Dispose();

            CAScreenBlock cbs = CAScreenBlock.New(CAPlay.trans);

            // The ship list is built only after the screen block reports OnJobStart. It lists
            // ships of the current view haven in single-start mode and is set as the block's
            // target.
            cbs.addEventListener("OnJobStart", evt_screen =>
            {
                SelectorShip sel_sh = SelectorShip.New(CAPlay.view_haven_Id, CAPlay.trans);
                cbs.SetTarget(sel_sh);

                sel_sh.mode = ViewListShip.LIST_MODE.act_start_single;

                GNGUI.BringForward(sel_sh);

                sel_sh.StartAppear(true);
                sel_sh.RefreshList();

                eventManager.AddEventListener(sel_sh, EVENT_DISPOSE, OnDisposeTarget);

                // When a ship is chosen, the ship list is disposed before the transport popup
                // opens for the target haven captured from the outer handler.
                eventManager.AddEventListener(sel_sh, "OnShipCommand", evt_ship_select =>
                {
                    CAUO_Ship sh = evt_ship_select.GetValue<CAUO_Ship>();
                    if (sh == null)
                        return;

                    if (sel_sh != null)
                        sel_sh.Dispose(eventManager);

                    ProcShipTransport(sh, hv_target.Id);
                });
            });
        }

        void ProcShipTransport(CAUO_Ship sh, long l_Id_Haven_to)
        {
            if (sh == null)
                return;


            PopShipTransport.New(sh, l_Id_Haven_to);
        }

        /// <summary>
        /// Checks the two blocking cases in order. When neutral mode is disabled by an attack, it
        /// reports the ShieldDisableDt time in local time. When it is disabled by the shield, it
        /// shows the shield message with the value 24. Only after both checks pass does it ask for
        /// confirmation.
        /// </summary>
        void OnClickNeutral(GEvent evt)
        {
            CAHaven hv = CAPlay.view_haven;
            if (hv == null)
                return;

            if (hv.isDisableNuetralByAttack)
            {
                PopBasic.Alert
                    (CAText.Get("TITLE_HAVEN_CANNOT_NEUTRAL")
                    , CAText.Get("MSG_HAVEN_CANNOT_NEUTRAL_BY_ATTACK", hv.ShieldDisableDt.ToLocalTime().ToString("yy/MM/dd HH:mm"))
                    )
                    .SetChrImageHOI()
                    ;

                return;
            }
            if (hv.isDisableNuetralByShield)
            {

                PopBasic.Alert
                    (CAText.Get("TITLE_HAVEN_CANNOT_NEUTRAL")
                    , CAText.Get("MSG_HAVEN_CANNOT_NEUTRAL_BY_SHIELD", 24)
                    )
                    .SetChrImageHOI()
                    ;
                return;
            }

            // A configured day count of 0 falls back to 3 days in the confirmation text.
            int i_neutral_day_count = CAPlayConst.GetInt("DayCountNeutral");
            if (i_neutral_day_count == 0)
                i_neutral_day_count = 3;

            PopBasic pop = PopBasic.Confirm(null, CAText.Get("MSG_HAVEN_NEUTRAL_ON_CONFIRM", i_neutral_day_count))
                .SetChrImageHOI();
            eventManager.AddEventListener(pop, EVENT_DISPOSE, OnDisposeTarget);

            eventManager.AddEventListener(pop, "OnYes", ev_yes  =>
                {
                    // After the server accepts the request, view_haven is read again so the
                    // message reflects the updated shield. The message without a time is used when
                    // the expiry date is null.
                    CAPlay.net.Req_Haven_Neutral().Add(new CAWebResultCallBack(wrlt =>
                    {
                        if (wrlt.CheckError())
                            return;

                        CAHaven hv_now =  CAPlay.view_haven;
                        if (hv_now.isNull_ShieldExpireDt)
                            PopBasic.Alert(null, CAText.Get("MSG_HAVEN_NEUTRAL_ON")).SetChrImageHOI();
                        else
                            PopBasic.Alert(null, CAText.Get("MSG_HAVEN_NEUTRAL_ON_WITH", hv_now.ShieldExpireDt.ToLocalTime().ToString("yy/MM/dd HH:mm"))).SetChrImageHOI();

                    }));
                }
                );
        }

        /// <summary>
        /// Ignored until orbit data has loaded. Any earlier popup is disposed first. The popup
        /// receives a new list holding the same cached haven objects, so it can reorder or trim its
        /// list without affecting _datas_haven.
        /// </summary>
        void OnClickFindEnemy(GEvent evt)
        {
            if (!_hasLoaded)
                return;

            if (_pop_haven_no_shield != null)
                _pop_haven_no_shield.Dispose(eventManager);
            _pop_haven_no_shield = null;

            var pop = New<PopHavensNoShield>("Scenes/World/ui/PopHavensNoShield", CAPlay.trans);
            pop.Init(CAPlay.user.elo, CAPlay.view_haven, _datas_haven.ToList());
            _pop_haven_no_shield = pop;

            eventManager.AddEventListener(pop, "OnViewContext", OnViewContextFromSub);
            // When the enemy popup closes, its listeners are removed and any haven context it
            // opened is disposed with it.
            eventManager.AddEventListener(pop, EVENT_DISPOSE, evt_dispose =>
            {
                eventManager.RemoveEventListener(evt_dispose.currentTarget);
                if (_context_haven != null)
                    _context_haven.Dispose();
            });
        }
        /// <summary>
        /// Opens the haven context over a war command's GameObject. Commands without an object are
        /// ignored.
        /// </summary>
        void OnViewContextFromSub(GEvent evt)
        {
            CAUIWarCmd war_cmd = evt.GetValue<CAUIWarCmd>();
            if (war_cmd == null || war_cmd.gameObject == null)
                return;

            ViewHavenContext(war_cmd.gameObject, war_cmd.haven);

        }

        /// <summary>
        /// Replaces any open war log with a new one for the current view haven.
        /// </summary>
        void OnClickWarLog(GEvent evt)
        {
            if (_pop_war_log != null)
                _pop_war_log.Dispose(eventManager);
            _pop_war_log = null;


            PopWarLog pop = New<PopWarLog>("Scenes/World/ui/PopWarLog", CAPlay.trans);

            pop.Init(CAPlay.view_haven_Id);

            _pop_war_log = pop;
        }

        void OnClickClose(GEvent evt)
        {
            Dispose();
        }
        #endregion

        #region DATA
        /// <summary>
        /// Passes true to CheckError on a failed result and then stops, so _hasLoaded stays false
        /// and the page stays empty.
        /// </summary>
        void ReqOrbitInfo()
        {
            CAPlay.net.Req_World_Orbit_DataAll()
                .Add(new CAWebResultCallBack(wrlt =>
                {
                    if (wrlt.CheckError(true))
                        return;

                    OnRecvOrbitInfo(wrlt.result);
                }));
        }

        /// <summary>
        /// Marks the data loaded and removes the current objects before parsing. The response is
        /// read in two blocks, and each do/while(false) lets a missing array skip just its own
        /// block.
        /// </summary>
        void OnRecvOrbitInfo(JToken root)
        {
            _hasLoaded = true;


            Clear();
            GNGUI.SetText(lb_title, CAText.Get("TITLE_ORBIT", _X, _Y)); 

            if (_Y_near != null)
                _Y_near.Clear();

            do
            {
                if(_datas_haven != null)
                {
                    // Merges each haven entry by Id, reusing an existing cached object or adding a
                    // new one, and parses the JSON into it. Entries that are not objects are
                    // skipped.
                    JArray jarr = root.FirstArrayInTree(CONSTANT.PACKET_CODE.orbits.ToString());
                    if (jarr == null)
                        break;

                    for (int i = 0, i_Count = jarr.Count; i < i_Count; i++)
                    {
                        JObject jobj = jarr[i] is JObject ? (JObject)jarr[i] : null;
                        if (jobj == null)
                            continue;

                        long l_Id_Haven = 0;
                        GJSConvert.To(ref l_Id_Haven, jobj, "Id", false);

                        CAHavenSimple hv = _datas_haven.Find(hvst => hvst.Id == l_Id_Haven);
                        if (hv == null)
                        {
                            hv = new CAHavenSimple();
                            _datas_haven.Add(hv);
                        }

                        hv.Parse(jobj);

                        // Records each orbit Y only once. Havens at every X contribute here, not
                        // just havens at the current X.
                        if (_Y_near.IndexOf(hv.orbitY) < 0)
                            _Y_near.Add(hv.orbitY);
                    }
                }
            } while (false);

            // Updated between the two blocks because only the haven block changes _Y_near.
            RefreshPageButtons();

            do
            {
                if (_datas_raid != null)
                {
                    // Merges raids by Id into _datas_raid the same way as havens.
                    JArray jarr = root.FirstArrayInTree(CONSTANT.PACKET_CODE.worldorbits.ToString());
                    if (jarr == null)
                        break;

                    for (int i = 0, i_Count = jarr.Count; i < i_Count; i++)
                    {
                        JObject jobj = jarr[i] is JObject ? (JObject)jarr[i] : null;
                        if (jobj == null)
                            continue;

                        long l_Id_Raid = 0;
                        GJSConvert.To(ref l_Id_Raid, jobj, "Id", true);

                        CASD_Raid rd = _datas_raid.Find(rds => rds.Id == l_Id_Raid);
                        if (rd == null)
                        {
                            rd = new CASD_Raid();
                            _datas_raid.Add(rd);
                        }

                        rd.Parse( jobj);
                    }
                }
            } while (false);

            // Gathers every image the page may need: each haven's orbit image always, and a raid's
            // detail and orbit images only when their paths are non-empty. Nothing is drawn until
            // the download ends.
            List<string> datas_file = new List<string>();
            foreach (var hvs in _datas_haven)
            {
                datas_file.Add(hvs.config.FileImgOrbit);
            }

            foreach (var rd in _datas_raid)
            {
                if(string.IsNullOrEmpty(rd.FileImgDetail) == false)
                    datas_file.Add(rd.FileImgDetail);
                if (string.IsNullOrEmpty(rd.FileImgOrbit) == false)
                    datas_file.Add(rd.FileImgOrbit);
            }

            DisplayFileDownloadMini.NewOnline(datas_file, OnDownloadEnd);
        }

        /// <summary>
        /// Disposes the current orbit objects and detaches their listeners through the base helper;
        /// the cached data is kept.
        /// </summary>
        void Clear()
        {
            ClearListDispatcher(_havens, eventManager);
            ClearListDispatcher(_raids, eventManager);
        }

        /// <summary>
        /// Filters the cached data to the current X and Y and creates one object per match. A page
        /// with no matches stays empty.
        /// </summary>
        void OnDownloadEnd()
        {
            var chvs = _datas_haven.FindAll(hvs => hvs.orbitX == _X && hvs.orbitY == _Y);
            var crd = _datas_raid.FindAll(rd => rd.orbitX == _X && rd.orbitY == _Y);

            foreach (var hv in chvs)
            {
                AddHaven(hv);
            }

            foreach (var rd in crd)
            {
                AddRaid(rd);
            }
        }

        /// <summary>
        /// Redraws after a Y change from cache alone. The title and buttons are updated to the new
        /// _Y.
        /// </summary>
        void RefreshPage()
        {
            Clear();
            GNGUI.SetText(lb_title, CAText.Get("TITLE_ORBIT", _X, _Y));
            OnDownloadEnd();
            RefreshPageButtons();
        }

        #endregion

        #region HAVEN
        
        /// <summary>
        /// Creates the haven object under go_planet, routes its click to OnClickHaven, then
        /// positions it by orbit Z and tracks it for Clear.
        /// </summary>
        void AddHaven(CAHavenSimple hv)
        {
            if (hv == null)
                return;

            var ohv = New<CAOrbitHaven>(CAOrbitHaven.PREFAB, go_planet.transform);
            eventManager.AddEventListener(ohv, EVENT_CLICK, OnClickHaven);

            ohv.Set(hv);
            SetLocate(ohv);

            _havens.Add(ohv);
        }

        void OnClickHaven(GEvent evt)
        {
            CAOrbitHaven orhv = evt.GetTarget<CAOrbitHaven>();
            if (orhv == null || orhv.haven == null)
                return;

            ViewHavenContext(orhv.gameObject, orhv.haven);
        }

        /// <summary>
        /// Keeps a single context menu, disposing the previous one first. The whole orbit page is
        /// deactivated while a ship battle started from the context runs, and reactivated when it
        /// ends.
        /// </summary>
        void ViewHavenContext(GameObject go, CAHavenSimple hv)
        {
            if (go == null || hv == null)
                return;

            if (_context_haven != null)
                _context_haven.Dispose();
            CAOrbitContextHaven ctx = New<CAOrbitContextHaven>("Scenes/World/ui/CAOrbitContextHaven", CAPlay.trans);
            ctx.SetLocate(go);

            eventManager.AddEventListener(ctx, "OnShipBattleStart", ev => GUnity.SetActive(this, false));
            eventManager.AddEventListener(ctx, "OnShipBattleEnd", ev => GUnity.SetActive(this, true));

            // The dispose listener clears _context_haven so later calls do not dispose a menu that
            // is already gone.
            eventManager.AddEventListener(ctx, EVENT_DISPOSE, evt_dispose_context =>
            {
                eventManager.RemoveEventListener(evt_dispose_context.currentTarget);
                _context_haven = null;
            });

            ctx.Set(hv);
            _context_haven = ctx;
        }
        #endregion

        #region RAID
        /// <summary>
        /// Mirror of AddHaven for raids, with clicks routed to OnClickRaid.
        /// </summary>
        void AddRaid(CASD_Raid rd)
        {
            if (rd == null)
                return;

            var ohv = New<CAOrbitRaid>(CAOrbitRaid.PREFAB, go_planet.transform);
            eventManager.AddEventListener(ohv, EVENT_CLICK, OnClickRaid);

            ohv.Set(rd);
            SetLocate(ohv);

            _raids.Add(ohv);
        }

        /// <summary>
        /// The previous detail is disposed before the target check, so even a click without a raid
        /// target closes it. The new detail view is parented to this page's transform.
        /// </summary>
        void OnClickRaid(GEvent evt)
        {
            if (_detail_raid != null)
                _detail_raid.Dispose(eventManager);
            _detail_raid = null;

            
            CAOrbitRaid or = evt.GetTarget<CAOrbitRaid>();
            if (or == null)
                return;

            var rd = or.raid;
            var pop = New<ViewRaidDetail>("Scenes/World/ui/ViewRaidDetail", transform);
            pop.Set( rd);

            _detail_raid = pop;
        }
        #endregion

        #region UTIL
        /// <summary>
        /// Maps orbit Z from 1 to COUNT_LOCATES onto anchors 0 to 15. For example, orbitZ 1 uses
        /// objs_locates[0] and orbitZ 16 uses objs_locates[15]. A Z of 0, which also covers missing
        /// data, or 17 matches no anchor, so the object keeps its spawn transform.
        /// </summary>
        void SetLocate(CAOrbitObject ohv)
        {
            int i_e = ohv.orbitZ - 1;
            var loc_go = (i_e >= 0 && i_e < COUNT_LOCATES) ? objs_locates[i_e] : null;
            if (loc_go == null)
                return;

            loc_go.transform.CopyTramsform(ohv.transform, true, true, true);
        }
        #endregion

        /// <summary>
        /// Refreshes the countdown every frame.
        /// </summary>
        public override void Update()
        {
            base.Update();

            UpdateNeutralTime();
        }

        /// <summary>
        /// Counts down to the shield's expiry while the shield is on, or to ShieldDisableDt while
        /// it is off, using server time. A null date leaves the count at 0.
        /// </summary>
        void UpdateNeutralTime()
        {
            CAHaven hv = CAPlay.view_haven;
            if (hv == null)
                return;

            int secTime_left = 0;
            if(hv.Shield)
            {
                if(false == hv.isNull_ShieldExpireDt)
                {
                    // The cast to int truncates fractional seconds, so 0.9 s left becomes 0 and
                    // the labels are hidden.
                    secTime_left = (int)(hv.ShieldExpireDt - CAPlay.server_time).TotalSeconds;
                }
            }
            else
            {
                if (false == hv.isNull_ShieldDisableDt)
                {
                    secTime_left = (int)(hv.ShieldDisableDt - CAPlay.server_time).TotalSeconds;
                }
            }


            // Both labels appear only while time remains. They are yellow while the shield is on
            // and red while it is off, and the text comes from CAG.FormatTimeSimple.
            GUnity.SetActive(lb_time_neutral , secTime_left > 0);
            GUnity.SetActive(lb_shield_status, secTime_left > 0);

            if (secTime_left > 0)
            {
                GNGUI.SetColor(lb_time_neutral, hv.Shield ? new Color32(0xff, 0xe7, 0x49, 0xff) : new Color32(0xff, 0x49, 0x49, 0xff));
                GNGUI.SetText(lb_time_neutral, CAG.FormatTimeSimple(secTime_left));

                GNGUI.SetColor(lb_shield_status, hv.Shield ? new Color32(0xff, 0xe7, 0x49, 0xff) : new Color32(0xff, 0x49, 0x49, 0xff));
                GNGUI.SetText(lb_shield_status, hv.Shield ? CAText.Get("TEXT_HAVEN_IN_NEUTRAL") : CAText.Get("TEXT_HAVEN_IN_CHAOS"));
            }
        }
    }

    /// <summary>
    /// Orbit marker for a haven. Its coordinates come from the assigned haven data and are 0 before
    /// Set is called.
    /// </summary>
    public class CAOrbitHaven : CAOrbitObject
    {
        public const string PREFAB = "Scenes/World/CAOrbitHaven";

        public UITexture tx_my_haven;
        public UITexture tx_img;
        public UILabel lb_name_haven;
        public UILabel lb_tier;
        public GameObject go_shiled;
        public GameObject go_revenge;

        #region PROPERTIES
        public CAHavenSimple haven
        {
            get;
            private set;
        }

        public override int orbitX
        {
            get
            {
                return haven != null ? haven.orbitX : 0;
            }
        }
        public override int orbitY
        {
            get
            {
                return haven != null ? haven.orbitY : 0;
            }
        }
        public override int orbitZ
        {
            get
            {
                return haven != null ? haven.orbitZ : 0;
            }
        }
        #endregion
        #region SYSTEM
        /// <summary>
        /// Hides the own-haven mark until Set decides whether the haven belongs to the current
        /// user.
        /// </summary>
        public override void Awake()
        {
            base.Awake();

            tx_my_haven.ActiveOff();
        }
        #endregion
        #region METHODS
        /// <summary>
        /// Stores the data first. A null haven returns early and leaves the earlier visuals in
        /// place. Otherwise it shows the own-haven mark, name, tier and orbit image, then starts
        /// the fade-in.
        /// </summary>
        public void Set(CAHavenSimple hvs)
        {
            haven = hvs;

            if (hvs == null)
                return;

            GUnity.SetActive(tx_my_haven, hvs.UserId == CAPlay.user.Id);

            GNGUI.SetText(lb_name_haven, hvs.Name);
            GNGUI.SetText(lb_tier, hvs.tier);


            CAPlay.rsc.SetTextureFullPath(tx_img, hvs.config.PathImgOrbit);

            bool b_is_shield = hvs.Shield;
            // A revenge ticket against the haven's owner hides the shield mark even when the haven
            // is shielded, so at most one of the two marks is shown.
            bool b_is_revenge = CAPlay.user.GetHasRevengeTicket(haven.UserId);

            if (b_is_revenge)
                b_is_shield = false;

            GUnity.SetActive(go_revenge, b_is_revenge);
            GUnity.SetActive(go_shiled, b_is_shield);

            SetMotion();
        }
        #endregion
    }
    /// <summary>
    /// Base for orbit markers. It exposes orbit coordinates for placement and fade timing, and
    /// forwards its child button's click as its own click event so the page can listen on the
    /// marker itself.
    /// </summary>
    public abstract class CAOrbitObject : GMonoBehaviour
    {
        public GSimpleButton btn;

        public abstract int orbitX
        {
            get;
        }
        public abstract int orbitY
        {
            get;
        }
        public abstract int orbitZ
        {
            get;
        }
        #region SYSTEM
        public override void Awake()
        {
            base.Awake();

            eventManager.AddEventListener(btn, EVENT_CLICK, evt => dispatchEvent(EVENT_CLICK));
        }

        #endregion

        #region METHODS
        /// <summary>
        /// Starts from transparent and fades to full alpha with GMotion, delayed by orbitZ times 2.
        /// Higher slots therefore appear later: Z 1 starts after 2 and Z 16 after 32. It then
        /// clears the tween target of every child UIButton.
        /// </summary>
        protected void SetMotion()
        {
            alpha = 0;
           GMotion.New(this, 30).SetFirst(GMotion.TYPE.alpha, 0.0f).SetMotionAlpha(1).SetDelay(orbitZ * 2);
            

            var btns = GetComponentsInChildren<UIButton>();
            if(btns != null)
            {
                for (int i = 0; i < btns.Length; i++)
                {
                    btns[i].tweenTarget = null;
                }
            }
        }


        #endregion

    }


    /// <summary>
    /// Orbit marker for a raid. Its coordinates come from the raid data and are 0 before Set is
    /// called.
    /// </summary>
    public class CAOrbitRaid : CAOrbitObject
    {
        public const string PREFAB = "Scenes/World/CAOrbitRaid";

        public UITexture tx_img;

        public UILabel lb_name;
        public UILabel lb_tier;
        public UILabel lb_rate_achive;

        #region PROPERTIES
        
        public CASD_Raid raid
        {
            get;
            private set;
        }

        public override int orbitX
        {
            get
            {
                return raid != null ? raid.orbitX : 0;
            }
        }
        public override int orbitY
        {
            get
            {
                return raid != null ? raid.orbitY : 0;
            }
        }
        public override int orbitZ
        {
            get
            {
                return raid != null ? raid.orbitZ : 0;
            }
        }
        #endregion

        #region METHODS
        /// <summary>
        /// sd_rd is dereferenced right away, so it must not be null. The contribution rate is shown
        /// as a whole number with a percent sign, for example 42 becomes "42%".
        /// </summary>
        public void Set(CASD_Raid sd_rd)
        {
            raid = sd_rd;

            CAPlay.rsc.SetTextureFullPath(tx_img, sd_rd.PathImgOrbit);

            GNGUI.SetText(lb_name, sd_rd.Name);
            GNGUI.SetText(lb_tier, sd_rd.Tier);
            GNGUI.SetText(lb_rate_achive, string.Format("{0}%", sd_rd.ContributionRateInt));

            SetMotion();
        }

        #endregion



    }


    /// <summary>
    /// Scroll list row for a raid ranking. Init and SetRank only store values, and SetContents
    /// draws them, so both must run before drawing.
    /// </summary>
    public class RaidRankLine : GScrollItem
    {
        public const string PREFAB = "Scenes/World/ui/RaidRankLine";

        public UILabel lb_rank;
        public UILabel lb_nick;
        public UILabel lb_point;
        public UILabel lb_rate;

        public UITexture tx_thumb;

        public UITexture tx_top;

        #region PROPERTIES
        public int rank
        {
            get;
            private set;
        }

        public CAUserSimple user
        {
            get;
            private set;
        }

        public int Score
        {
            get;
            private set;
        }

        public int rate
        {
            get;
            private set;
        }
        #endregion

        #region SYSTEM
        #endregion

        #region METHODS
        public void Init(CAUserSimple us, int i_point, int i_rate)
        {
            user = us;
            Score = i_point;
            rate = i_rate;
        }

        public void SetRank(int i_rank)
        {
            rank = i_rank;
        }
        #endregion

        /// <summary>
        /// Loads the thumbnail only when the user has an AgentTid. The top mark is shown for every
        /// rank of 3 or less, so ranks 1 to 3 show it and rank 4 does not.
        /// </summary>
        public override void SetContents()
        {
            if (string.IsNullOrEmpty(user.AgentTid) == false)
            {
                CAPlay.rsc.SetTextureFullPath(tx_thumb, user.ImgPathThumb);
            }

            GNGUI.SetText(lb_nick, user.Name);
            GNGUI.SetText(lb_rank, rank);
            GNGUI.SetText(lb_point, string.Format("{0}pt", Score));
            GNGUI.SetText(lb_rate, string.Format("{0}%", rate));

            GUnity.SetActive(tx_top, rank <= 3);
        }
    }
}
