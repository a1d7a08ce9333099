/*
 * Fleet popup for one haven, with hunting ships on a left panel and dispatch ships on a right
 * panel, each with a list, two go-buttons and a slot-add button. Awake places both panels
 * off-screen and slides them in, wires button and list events, and dims the go-buttons of a locked
 * feature. Init sets Id_Haven, and Start sends that id in a request for acting and research data,
 * so Init has to run before Start. When the reply arrives, the lists refresh and user events keep
 * slot counts and slot-add buttons current. Going to hunt or dispatch creates one SelectorShipAct
 * and slides the panels out; when it disposes, they slide back. Buying a slot takes a price
 * request, a confirm popup, then a purchase request.
 */
using UnityEngine;
using Zenbenia.Unity;
using Zenbenia.Unity.Motion;
using Newtonsoft.Json.Linq;
using Zenbenia.Json;
using CaGameLib;
using CA.ServerData;

namespace CA.UI
{
    public class PopFleet : Zenbenia.Unity.GMonoBehaviour
    {
        public const string PREFAB = "Scenes/Sim/Pop/PopFleet";

        // 상단 UI
        public CAButton btn_back;
        public UILabel lb_title;
        public CAMenuTopGauge gauge_hunt;       // 메뉴에서만 사용
        public CAMenuTopGauge gauge_dispatch;   // 메뉴에서만 사용

        // 사냥
        public GameObject group_hunt;
        public UILabel lb_title_hunt;
        public ViewListShip list_dp_hunt;
        public CAButton btn_hunt;
        public CAButton btn_hunt_2;
        public CAButton btn_slotadd_hunt;

        // 파견
        public GameObject group_dispatch;
        public UILabel lb_title_dispatch;
        public ViewListShip list_dp_dispatch;
        public CAButton btn_dispatch;
        public CAButton btn_dispatch_2;
        public CAButton btn_slotadd_dispatch;

        // 배경
        public UITexture tx_bg;

        /// <summary>
        /// Ship selector shown over the panels. CreateSelectorShip makes it on the first hunt or
        /// dispatch click and reuses it while it is non-null. While it is set, the back button and
        /// list detail requests close it before anything else.
        /// </summary>
        SelectorShipAct _sel_shipact = null;

        /// <summary>
        /// Haven this popup shows. Init copies it into both lists, and Start sends it with the info
        /// request.
        /// </summary>
        public long Id_Haven { get; private set; }


        public override void Awake()
        {
            base.Awake();

            CAPlay.rsc.SetTexture(tx_bg, "Etc/bg_fleet_quest_blured.jpg", null, 0, 0);

            // 초기 위치
            Zenbenia.Unity.GUnity.SetX(group_hunt, -562f);
            Zenbenia.Unity.GUnity.SetX(group_dispatch, 562f);
            // Panels start 562 units off each side, and MoveBaseUI(true) tweens them to x = 0, so
            // the popup opens with both panels sliding in.
            MoveBaseUI(true);

            // 리스트 모드지정.
            list_dp_hunt.mode = ViewListShip.LIST_MODE.acting_hunt;
            list_dp_dispatch.mode = ViewListShip.LIST_MODE.acting_dispatch;

            // 이벤트 걸기
            eventManager.AddEventListener(btn_hunt, EVENT_CLICK, _ => OnClickGotoHunt(_));
            // Each feature has two buttons that share one handler, so either button starts the
            // same flow.
            eventManager.AddEventListener(btn_hunt_2, EVENT_CLICK, _ => OnClickGotoHunt(_));
            eventManager.AddEventListener(btn_dispatch, EVENT_CLICK, _ => OnClickGotoDispatch(_));
            eventManager.AddEventListener(btn_dispatch_2, EVENT_CLICK, _ => OnClickGotoDispatch(_));
            eventManager.AddEventListener(btn_slotadd_hunt, EVENT_CLICK, _ => OnClickSlotAddHunt(_));
            eventManager.AddEventListener(btn_slotadd_dispatch, EVENT_CLICK, _ => OnClickSlotAddDispatch(_));

            // An OnPrepareSubWindow event from either list closes the selector and any sub-window
            // already open in both lists.
            eventManager.AddEventListener(list_dp_hunt, "OnPrepareSubWindow", _ => OnListPrepareDetailView(_));
            eventManager.AddEventListener(list_dp_dispatch, "OnPrepareSubWindow", _ => OnListPrepareDetailView(_));
            eventManager.AddEventListener(btn_back, EVENT_CLICK, _ => OnClickClose(_));

            // 사냥, 파견 함선이 제대로 되어 있지 않으면 기능 막음.
            if(CAPlayConst.isEnableHunt == false)
            {
                // Locked buttons keep their listeners and are only dimmed to half alpha with their
                // tween off. A click still reaches OnClickGotoHunt or OnClickGotoDispatch, where
                // the CAUIUtil check decides.
                btn_hunt.DisableButtonTween();
                btn_hunt.SetAlpha(0.5f);
                
                btn_hunt_2.DisableButtonTween();
                btn_hunt_2.SetAlpha(0.5f);
            }
            if (CAPlayConst.isEnableDispatch == false)
            {
                btn_dispatch.DisableButtonTween();
                btn_dispatch.SetAlpha(0.5f);

                btn_dispatch_2.DisableButtonTween();
                btn_dispatch_2.SetAlpha(0.5f);
            }
        }

        /// <summary>
        /// Sets the haven id on the popup and both lists in one chained assignment, then runs the
        /// tutorial talk check for the fleet menu.
        /// </summary>
        public void Init(long l_id_Haven)
        {
            list_dp_hunt.Id_Haven = list_dp_dispatch.Id_Haven = Id_Haven = l_id_Haven;
            
            // 튜토리얼 진행
            CAUISimTalkChecker.New(CASD_Script.MENU.fleet, null);
        }

        // Use this for initialization
        public override void Start()
        {
            base.Start();

            // 정보를 받아오기 위한 것
            CAPlay.net.Req_Haven_Info(Id_Haven, CONSTANT.DB_DATA_TYPE.ACTING, CONSTANT.DB_DATA_TYPE.RESEARCH)
                .Add(wrlt =>
                {
                    // 상세 정보 새로고침.
                    if (list_dp_hunt != null)
                        list_dp_hunt.RefreshList();
                    if (list_dp_dispatch != null)
                        list_dp_dispatch.RefreshList();

                    // 유저 정보 갱신.
                    UpdateTopInfo();
                    // Called once directly so the slot-add buttons show the current state before
                    // any OnUserChange event arrives.
                    OnUserChange();

                    // Listeners are added only inside the reply callback, so no top-info redraw
                    // runs before the first refresh.
                    eventManager.AddEventListener(CAPlay.user, "OnUserChange", OnUserChange);

                    // 탑 정보 추가
                    eventManager.AddEventListener(CAPlay.user, "OnUserChange", UpdateTopInfo);
                    // UpdateTopInfo also reruns on ship-list, acting-list and transport-list
                    // changes, because acting counts can change through any of them.
                    eventManager.AddEventListener(CAPlay.user, "OnShipChangeList", UpdateTopInfo);
                    eventManager.AddEventListener(CAPlay.user, "OnOperateActingChangeList", UpdateTopInfo);
                    eventManager.AddEventListener(CAPlay.user, "OnOperateTransportChangeList", UpdateTopInfo);
                });
        }

        /// <summary>
        /// Slot-add buttons never get a real disabled state. The tween is turned off, and alpha
        /// shows whether another slot can be opened (1) or not (0.5). The click handlers repeat
        /// this check and show the max-slot alert.
        /// </summary>
        void OnUserChange(Zenbenia.Unity.GEvent evt = null)
        {
            // 일단 슬롯 추가 버튼 처리
            btn_slotadd_dispatch.DisableButtonTween();
            btn_slotadd_dispatch.alpha = CAPlay.user.SlotOpenableDispatch ? 1f : 0.5f;
            btn_slotadd_hunt.DisableButtonTween();
            btn_slotadd_hunt.alpha = CAPlay.user.SlotOpenableHunting ? 1f : 0.5f;
        }

        /// <summary>
        /// Writes acting count over total slots into each gauge and panel title. For example, 2
        /// acting hunts with 3 slots gives the gauge 2/3 and a title of the hunt text followed by a
        /// gray "(2/3)" in NGUI colour markup. A side is skipped, title included, when its gauge is
        /// null. Nothing is drawn until the haven can be found.
        /// </summary>
        void UpdateTopInfo(Zenbenia.Unity.GEvent evt = null)
        {
            CAHaven haven = CAPlay.GetHaven(Id_Haven);
            if (haven == null)
                return;
            
            if (gauge_hunt != null)
            {
                int l_actingCount = CAPlay.user.GetActingCount(CONSTANT.ACT_TYPE.HUNTING);
                int l_totalSlotCount = CAPlay.user.SlotCountHunting;

                gauge_hunt.SetCount(l_actingCount, l_totalSlotCount);
                Zenbenia.Unity.GNGUI.SetText(lb_title_hunt, string.Format("{0}[CCCCCC] ({1}/{2})[-]", CAText.Get("TEXT_HUNT"), l_actingCount, l_totalSlotCount));
            }

            if (gauge_dispatch != null)
            {
                int l_actingCount = CAPlay.user.GetActingCount(CONSTANT.ACT_TYPE.DISPATCH);
                int l_totalSlotCount = CAPlay.user.SlotCountDispatch;

                gauge_dispatch.SetCount(l_actingCount, l_totalSlotCount);
                Zenbenia.Unity.GNGUI.SetText(lb_title_dispatch, string.Format("{0}[CCCCCC] ({1}/{2})[-]", CAText.Get("TEXT_DISPATCH"), l_actingCount, l_totalSlotCount));
            }
        }

        /// <summary>
        /// Closes one layer per press, innermost first: the selector, then a hunt-list sub-window,
        /// then a dispatch-list sub-window. The popup is disposed only when none of these is open.
        /// </summary>
        void OnClickClose(Zenbenia.Unity.GEvent evt)
        {
            // 메모리 해제.
            if (_sel_shipact != null)
            {
                _sel_shipact.OnBackbutton();
            }
            else if (list_dp_hunt != null && list_dp_hunt.hasSubWindow == true)
            {
                list_dp_hunt.RemoveSubWindow();
            }
            else if (list_dp_dispatch != null && list_dp_dispatch.hasSubWindow == true)
            {
                list_dp_dispatch.RemoveSubWindow();
            }
            else
            {
                Dispose();
            }
        }

        /// <summary>
        /// Unlike OnClickClose, this clears every layer at once, and it slides the panels back in
        /// when the selector was open. A new detail view then opens with no other window over it.
        /// </summary>
        void OnListPrepareDetailView(Zenbenia.Unity.GEvent evt = null)
        {
            if (_sel_shipact != null)
            {
                _sel_shipact.OnBackbutton();
                MoveBaseUI(true);
            }

            if (list_dp_hunt != null && list_dp_hunt.hasSubWindow == true)
            {
                list_dp_hunt.RemoveSubWindow();
            }
            if (list_dp_dispatch != null && list_dp_dispatch.hasSubWindow == true)
            {
                list_dp_dispatch.RemoveSubWindow();
            }
        }

        /// <summary>
        /// Stops when CheckGotoHunt returns true. Otherwise it creates or reuses the selector, sets
        /// hunt mode for this haven, animates it in and slides the panels out.
        /// </summary>
        void OnClickGotoHunt(Zenbenia.Unity.GEvent evt)
        {
            // 사냥 진행 여부 검사.
            if (CAUIUtil.CheckGotoHunt() == true)
                return;

            CreateSelectorShip();
            _sel_shipact.Init(Id_Haven, SelectorShipAct.MODE.hunt, true);
            _sel_shipact.StartAppear();

            // 모달 관리
            MoveBaseUI(false);
        }

        /// <summary>
        /// Same flow as OnClickGotoHunt, using the dispatch check and dispatch mode.
        /// </summary>
        void OnClickGotoDispatch(Zenbenia.Unity.GEvent evt)
        {
            if (CAUIUtil.CheckGotoDispatch() == true)
                return;

            CreateSelectorShip();
            _sel_shipact.Init(Id_Haven, SelectorShipAct.MODE.dispatch, true);
            _sel_shipact.StartAppear();

            // 모달 관리
            MoveBaseUI(false);
        }

        /// <summary>
        /// Creates the selector once under this transform. When it raises OnStartDispose, its
        /// listeners are removed and the panels slide back into view.
        /// </summary>
        void CreateSelectorShip()
        {
            if (_sel_shipact != null)
                return;

            // 그린다
            _sel_shipact = SelectorShipAct.New(transform, true);
            eventManager.AddEventListener(_sel_shipact, "OnStartDispose", _ =>
            {
                eventManager.RemoveEventListener(_sel_shipact);
                MoveBaseUI(true);
            });
        }

        /// <summary>
        /// Tweens both panels with 0.2 as the motion argument. Appearing moves both to x = 0.
        /// Hiding moves hunt to -562 and dispatch to +562, the same offsets Awake starts them at.
        /// </summary>
        void MoveBaseUI(bool bAppear)
        {
            // 좌측 그룹
            GMotion.New(group_hunt, 8, false).SetMotionX(bAppear ? 0f : -562f, 0.2f);

            // 우측 그룹
            GMotion.New(group_dispatch, 8, false).SetMotionX(bAppear ? 0f : 562f, 0.2f);
        }

        /// <summary>
        /// Two guards run first. A locked feature shows a toast with the tier and name of the
        /// required research, and having no openable slot shows the max alert. Only after both pass
        /// is the price requested from the server.
        /// </summary>
        void OnClickSlotAddHunt(Zenbenia.Unity.GEvent evt)
        {
            if (CAPlayConst.isEnableHunt == false)
            {
                CAToast.New(CAText.Get("MSG_CANNOT_USE_FUNC_NEED_TECH",
                    CACFG.GetTier(CAPlayConst.TidResearchHunt),
                    CACFG.GetName(CAPlayConst.TidResearchHunt))); 
                return;
            }

            if (CAPlay.user.SlotOpenableHunting == false)
            {
                PopBasic.Alert(string.Empty, CAText.Get("MSG_SLOT_HUNT_MAX"), null);
                return;
            }

            // 결제 정보를 보여줄 것.
            CAPlay.net.Req_Hunt_SlotAdd_GetPrice()
            .Add(wrlt =>
            {
                if (wrlt.CheckError() == true)
                    return;

                // The price comes from the first entry of SPHERE_PRICE_LIST found anywhere in the
                // reply. A missing, non-array or empty list, or a first entry that is not an
                // object, ends the callback with no popup.
                JToken jtkPrice = wrlt.result.FirstTokenInTree("SPHERE_PRICE_LIST");
                if (jtkPrice == null || jtkPrice.Type != JTokenType.Array)
                    return;

                JArray jary = (JArray)jtkPrice;

                // 가격 리스트는 0번에 넣어서.
                if (jary.Count <= 0)
                    return;
                if (jary[0].Type != JTokenType.Object)
                    return;

                JObject jobj = (JObject)jary[0];
                var ePriceType = jobj.ToEnum<CONSTANT.SPHERE_PRICE_TYPE>("SpherePriceType");
                var lPriceSp = jobj.ToInt32("Sphere");

                // An entry of another price type is ignored. A price of 0 or less means no more
                // slots can be added. For example, Sphere 50 opens a confirm showing 50 and the
                // user's current sphere balance.
                if (ePriceType != CONSTANT.SPHERE_PRICE_TYPE.HUNTING_SLOT)
                    return;

                // 더 슬롯 추가가 불가능한 경우. 가격 표시지만 값이 0인 경우로 판단.
                if (lPriceSp <= 0)
                {
                    PopBasic.Alert(string.Empty, CAText.Get("MSG_SLOT_HUNT_MAX"), null);
                }
                else // 슬롯 추가가 가능한 경우
                {
                    var pop = PopBasic.Confirm(string.Empty,
                        CAText.Get("CONFIRM_SLOTADD_HUNT", lPriceSp, CAPlay.user.Sphere), null);
                    // Choosing yes calls ProcSlotAddHunt, which sends the purchase request.
                    pop.addEventListener("OnYes", ProcSlotAddHunt);
                }
            });
        }

        /// <summary>
        /// Same flow as OnClickSlotAddHunt, but with the dispatch research, slot flag, price
        /// request, DISPATCH_SLOT price type and dispatch texts.
        /// </summary>
        void OnClickSlotAddDispatch(Zenbenia.Unity.GEvent evt)
        {
            if (CAPlayConst.isEnableDispatch == false)
            {
                CAToast.New(CAText.Get("MSG_CANNOT_USE_FUNC_NEED_TECH",
                    CACFG.GetTier(CAPlayConst.TidResearchDispatch),
                    CACFG.GetName(CAPlayConst.TidResearchDispatch)));
                return;
            }

            if (CAPlay.user.SlotOpenableDispatch == false)
            {
                PopBasic.Alert(string.Empty, CAText.Get("MSG_SLOT_DISPATCH_MAX"), null);
                return;
            }

            // 결제 정보를 보여줄 것.
            CAPlay.net.Req_Dispatch_SlotAdd_GetPrice()
                .Add(wrlt =>
            {
                if (wrlt.CheckError() == true)
                    return;

                JToken jtkPrice = wrlt.result.FirstTokenInTree("SPHERE_PRICE_LIST");
                if (jtkPrice == null || jtkPrice.Type != JTokenType.Array)
                    return;

                JArray jary = (JArray)jtkPrice;

                // 가격 리스트는 0번에 넣어서.
                if (jary.Count <= 0)
                    return;
                if (jary[0].Type != JTokenType.Object)
                    return;

                JObject jobj = (JObject)jary[0];
                var ePriceType = jobj.ToEnum<CONSTANT.SPHERE_PRICE_TYPE>("SpherePriceType");
                var lPriceSp = jobj.ToInt32("Sphere");

                // 아무튼 오류 나지 않게.
                if (ePriceType != CONSTANT.SPHERE_PRICE_TYPE.DISPATCH_SLOT)
                    return;

                // 더 슬롯 추가가 불가능한 경우. 가격 표시지만 값이 0인 경우로 판단.
                if (lPriceSp <= 0)
                {
                    PopBasic.Alert(string.Empty, CAText.Get("MSG_SLOT_DISPATCH_MAX"), null);
                }
                else // 슬롯 추가가 가능한 경우
                {
                    var pop = PopBasic.Confirm(string.Empty,
                        CAText.Get("CONFIRM_SLOTADD_DISPATCH", lPriceSp, CAPlay.user.Sphere), null);
                    pop.addEventListener("OnYes", ProcSlotAddDispatch);
                }
            });
        }

        /// <summary>
        /// CheckError(true) ends the callback when the purchase fails. On success this method only
        /// shows a toast.
        /// </summary>
        void ProcSlotAddHunt(Zenbenia.Unity.GEvent evt)
        {
            CAPlay.net.Req_Hunt_SlotAdd()
                .Add(wrlt =>
            {
                if (wrlt.CheckError(true) == true)
                    return;

                CAToast.New(CAText.Get("MSG_SLOTADD_HUNT"));
            });
        }

        /// <summary>
        /// Dispatch counterpart of ProcSlotAddHunt, with the dispatch request and toast text.
        /// </summary>
        void ProcSlotAddDispatch(Zenbenia.Unity.GEvent evt)
        {
            CAPlay.net.Req_Dispatch_SlotAdd()
                .Add(wrlt =>
            {
                if (wrlt.CheckError(true) == true)
                    return;

                CAToast.New(CAText.Get("MSG_SLOTADD_DISPATCH"));
            });
        }
    }
}
