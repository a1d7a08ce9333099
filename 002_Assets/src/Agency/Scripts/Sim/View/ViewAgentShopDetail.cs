/*
 * Shows one agent shop entry in full and confirms a purchase. Init builds one price button for
 * each currency the entry can be bought with and places them in a row. It fills the active-skill
 * and other-skill lists, loads the character art, and slides the detail panel in. A buy click
 * checks the data, whether that currency can be used and whether a unique agent is already owned.
 * It then opens the confirm panel and stores the chosen mode in _mode. OK dispatches the matching
 * event, and a listener outside this view carries out the purchase.
 */
using System.Collections.Generic;
using Zenbenia.Unity;
using Zenbenia.Unity.Motion;
using CA.ServerData;
using CA.Graphic;
using CA.App;
using UnityEngine;

namespace CA.UI
{
    public class ViewAgentShopDetail : GMonoBehaviour
    {
        public const string PREFAB = "Scenes/Sim/View/ViewAgentShopDetail";

        /// <summary>
        /// Dispatched only from OnClickConfirmOK; this view spends nothing itself.
        /// </summary>
        public const string EVENT_BUY_NYANG = "OnBuyNyang";
        public const string EVENT_BUY_SPHERE = "OnBuySphere";
        public const string EVENT_BUY_FAME = "OnBuyFame";
        public const string EVENT_BUY_ITEM = "OnBuyItem";

        #region inspector
        // - 닫기
        public CAButton btn_close;
        public CAButton btn_close2;

        // - 요원 상세 보기
        public CAButton btn_view_chr;
        // - 요원 캐릭터
        public UITexture tx_chr;

        // - 요원 정보
        public GameObject go_detail;

        public UILabel lb_tier; // 요원 티어
        public UILabel lb_name;
        public UILabel lb_name_sub;
        public GScrollView view_desc; // 설명 스크롤
        public UITexture tx_unique; // 츄라이언지

        public GScrollView list_view_active; // 스킬 목록 - 액티브
        public GScrollView list_view_random; // 스킬 목록 - 랜덤

        // - 버튼 추가 영역
        public GameObject go_button_place;

        // - 구입 컨펌
        public GameObject go_confirm;
        public CAIconPrice go_confirm_icon;
        public UILabel lb_confirm_cnt;
        public CAButton btn_confirm_cancel;
        public CAButton btn_confirm_ok;
        #endregion

        #region pub
        public ViewAgentShopDetail()
            : base()
        {
        }
        /// <summary>
        /// Set by Init. Every buy handler returns early while it is null.
        /// </summary>
        public CASD_AgentShop data { get; private set; }
        public override void Awake()
        {
            base.Awake();

            // The character texture stays hidden until its load callback succeeds, and the confirm
            // panel stays hidden until a buy click.
            GUnity.ActiveOff(tx_chr);
            GUnity.ActiveOff(go_confirm);
        }
        public override void Start()
        {
            base.Start();

            // Caches lb_name's starting x, which Init uses as the base for both name layouts. If
            // Init runs before Start, the layouts are computed from 0.
            _x_name = GUnity.x(lb_name);

            eventManager.AddEventListener(btn_close, EVENT_CLICK, OnClickClose);
            eventManager.AddEventListener(btn_close2, EVENT_CLICK, OnClickClose);
            eventManager.AddEventListener(btn_confirm_cancel, EVENT_CLICK, OnClickConfirmCancel);
            eventManager.AddEventListener(btn_confirm_ok, EVENT_CLICK, OnClickConfirmOK);
            eventManager.AddEventListener(btn_view_chr, EVENT_CLICK, OnClickToggleViewChr);
        }

        // pub
        public void Init(CASD_AgentShop dt)
        {
            data = dt;

            #region 구매버튼 갯수 카운팅, 가격 표시
            // Buttons are collected in the order nyang, sphere, fame, item, which is also their
            // left-to-right order below.
            List<CAButtonSpecial> arr = new List<CAButtonSpecial>();
            if (dt.isBuyableNyang)
            {
                CAButtonSpecial btn = New<CAButtonSpecial>("UICommon/Button/btn_special_fx_191x79", go_button_place.transform);
                btn.icon_price.SetIconNyang();
                btn.SetButtonText("[" + CALabel.GetColorText(CALabel.TextColor.nyang) + "]" + CAG.FormatNum(dt.Nyang) + "[-]");
                arr.Add(btn);

                eventManager.AddEventListener(btn, EVENT_CLICK, OnClickBuyNyang);
            }
            if (dt.isBuyableSphere)
            {
                CAButtonSpecial btn = New<CAButtonSpecial>("UICommon/Button/btn_special_fx_191x79", go_button_place.transform);
                btn.icon_price.SetIconSphere();
                btn.SetButtonText("[" + CALabel.GetColorText(CALabel.TextColor.sphere) + "]" + CAG.FormatNum(dt.Sphere) + "[-]");
                arr.Add(btn);

                eventManager.AddEventListener(btn, EVENT_CLICK, OnClickBuySphere);
            }
            if (dt.isBuyableFame)
            {
                CAButtonSpecial btn = New<CAButtonSpecial>("UICommon/Button/btn_special_fx_191x79", go_button_place.transform);
                btn.icon_price.SetIconFame();
                btn.SetButtonText(CAG.FormatNum(dt.FamePoint));
                arr.Add(btn);

                eventManager.AddEventListener(btn, EVENT_CLICK, OnClickBuyFame);
            }
            if (dt.isBuyableItem)
            {
                CAButtonSpecial btn = New<CAButtonSpecial>("UICommon/Button/btn_special_fx_191x79", go_button_place.transform);
                btn.icon_price.SetIcon(dt.material.tid, dt.material.count, SK_TERM_Y);
                btn.SetButtonText(CAG.FormatNum(dt.material.count));
                arr.Add(btn);

                eventManager.AddEventListener(btn, EVENT_CLICK, OnClickBuyItem);
            }
            // Holds the first button's x, despite its name. The step between buttons is 184. Two
            // buttons sit at x 133 and 317; three sit at 36, 220 and 404; all sit at y -247.
            int i_button_total_width = BUTTON_CENTER_X - (arr.Count - 1) * (BUTTON_TERM + BUTTON_SIZE / 2); // 시작 x좌표
            for (int i = 0, im = arr.Count; i < im; ++i)
            {
                GUnity.SetXY(arr[i], i_button_total_width + (BUTTON_TERM + BUTTON_SIZE) * i, BUTTON_Y);
            }
            #endregion

            #region 스킬 목록
            // Two passes over dt.skills: the first sends only active skills to list_view_active,
            // and the second sends everything else to list_view_random. Each list keeps its own
            // counter, so entry delays restart for each list.
            int cnt_active = 0;
            for (int i = 0, im = dt.skills.Count; i < im; ++i)
            {
                CACFG_Skill sk_cfg = dt.skills[i];
                if (sk_cfg.sk_type != CASkillType.active)
                {
                    continue;
                }

                AddSkillSlot(sk_cfg, true, ref cnt_active);
            }
            int cnt_random = 0;
            for (int i = 0, im = dt.skills.Count; i < im; ++i)
            {
                CACFG_Skill sk_cfg = dt.skills[i];
                if (sk_cfg.sk_type == CASkillType.active)
                {
                    continue;
                }

                AddSkillSlot(sk_cfg, false, ref cnt_random);
            }
            // Called after all lines are added, so each list's position is reset with its full
            // contents.
            list_view_active.ResetPosition(false);
            list_view_random.ResetPosition(false);
            #endregion

            #region 요원 아이콘, 설명, 이름, 티어
            // A missing config returns after the buttons and skill slots are built. The names,
            // description, art and slide-in are then skipped, and go_detail stays where it was.
            CACFG_Agent cfg = CACFG_Agent.Get(dt.AgentTid);
            if (cfg == null)
            {
                return;
            }

            GNGUI.SetText(lb_name_sub, cfg.IsUnique ? cfg.SubName : string.Empty);
            GNGUI.SetText(lb_name, cfg.IsUnique ? cfg.Name : cfg.SubName);

            // A unique agent keeps both labels at _x_name with lb_name at y 244. Any other agent
            // shifts them 48 to the left, puts lb_name at y 253 and empties the sub name.
            if (cfg.IsUnique)
            {
                GUnity.SetX(lb_name, _x_name);
                GUnity.SetX(lb_name_sub, _x_name);
                GUnity.SetY(lb_name, 244);
            }
            else
            {
                GUnity.SetX(lb_name, _x_name - 48);
                GUnity.SetX(lb_name_sub, _x_name - 48);
                GUnity.SetY(lb_name, 253);
            }

            CALabel.SetScrollLabel(view_desc, cfg.Desc, 24, 576, true);

            GNGUI.SetText(lb_tier, cfg.Tier);
            GUnity.SetActive(tx_unique, cfg.IsUnique);

            string path_chr = CAPath.GetPathFullBigImage(cfg.ImgName, "png");
            // The callback can fire after the view is gone, which is why it checks tx_chr.
            // _grp_chr is assigned only here, so toggling the view before the art loads has no
            // config to restore.
            CAPlay.rsc.SetTextureFullPath(tx_chr, path_chr, (gtx) =>
            {
                if (gtx.hasTexture == false || tx_chr == null)
                {
                    return;
                }
                GUnity.ActiveOn(tx_chr);
                _grp_chr = CACFG_Grp_Chr.Get(cfg.ImgName);
                if (_grp_chr != null)
                {
                    _grp_chr.SetTexturePosWithFace(tx_chr, 0, 140, 1);
                }
            }, 0, 0);

            // The panel is moved to x 1024 before SetMotionX(0, 0.9f) is applied, so it slides in
            // from the right.
            GUnity.SetX(go_detail, 1024);
            GMotion.New(go_detail, 8).SetMotionX(0, 0.9f);
            #endregion
        }
        #endregion

        private const int BUTTON_CENTER_X = 230;
        private const int BUTTON_Y = -247;
        private const int BUTTON_SIZE = 174;
        private const int BUTTON_TERM = 10;
        private const float SK_SIZE = 0.55f;
        private const int SK_TERM_X = 88;
        private const int SK_TERM_Y = 100;

        private enum BUY_MODE { nyang, sphere, fame, item }
        private float _x_name;
        /// <summary>
        /// Holds the mode last set by SetConfirm, which OnClickConfirmOK reads.
        /// </summary>
        private BUY_MODE _mode;

        private CACFG_Grp_Chr _grp_chr;
        /// <summary>
        /// Starts false, meaning the character is shown at its full, face-positioned scale.
        /// </summary>
        private bool _isChrViewSmall;

        // - 스킬 슬롯 생성 + 리스트에 추가
        private void AddSkillSlot(CACFG_Skill sk, bool b_sk_act, ref int i_cnt)
        {
            // The slot is parented to go_detail and then moved under an empty scroll item, and
            // that scroll item is what goes into the list.
            ViewAgentSkillSlot item = New<ViewAgentSkillSlot>(ViewAgentSkillSlot.PREFAB, go_detail.transform);
            item.SetSkill(sk);
            item.isLock = false;
            item.isClosed = false;

            GScrollItemEmpty itemSpace = GScrollItemEmpty.New();
            GUnity.AddChildTo(item, itemSpace);

            // The slot starts at scale 0.01 and grows to SK_SIZE (0.55) after a delay of 8 + 5 ×
            // i_cnt, so the third slot in a list (i_cnt 2) waits 18.
            item.SetScales(0.01f);
            GMotion.New(item, BUTTON_TERM).SetMotionScales(SK_SIZE, SK_SIZE).SetDelay(8 + i_cnt * 5);

            if (b_sk_act)
            {
                list_view_active.AddLine(itemSpace);
            }
            else
            {
                list_view_random.AddLine(itemSpace);
            }

            // Clicking a slot opens a description-only context box for that slot's skill; a slot
            // without a skill config opens nothing.
            eventManager.AddEventListener(item, EVENT_CLICK, (evt) => { DisplaySkillContext(evt.GetTarget<ViewAgentSkillSlot>()); });

            // The counter is passed by ref, so each added slot increases the caller's count and
            // the next slot gets a longer delay.
            i_cnt++;
        }

        // - 스킬 컨텍스트 표시
        private void DisplaySkillContext(ViewAgentSkillSlot slot)
        {
            if (slot == null || slot.skill_cfg == null)
            {
                return;
            }

            CAContext sk_box = CAContext.New(slot);
            sk_box.SetDescOnly();
            sk_box.AddDescSkill(slot.skill_cfg);
        }

        /// <summary>
        /// Returns true after showing an alert when the shop data says a unique agent is already
        /// owned; every buy handler then stops.
        /// </summary>
        private bool CheckHasUnique()
        {
            if (data != null && data.HasUnique)
            {
                // - 유니크 요원을 보유하고 있으면 구매 불가
                PopBasic.Alert(CAText.Get("TITLE_AGENT_SHOP_CANNOT_BUY_UNIQUE"), CAText.Get("MSG_AGENT_SHOP_CANNOT_BUY_UNIQUE"));
                return true;
            }
            return false;
        }

        // - 버튼 클릭
        private void OnClickBuyNyang(GEvent evt)
        {
            // All four buy handlers run the same checks in the same order: data present, that
            // currency usable, no unique agent owned. Only then do they open the confirm panel.
            if (data == null)
            {
                return;
            }
            if (data.isBuyableNyang == false)
            {
                return;
            }
            if (CheckHasUnique())
            {
                return;
            }

            // The price label is set first, then the confirm icon is switched to match the chosen
            // currency.
            SetConfirm(BUY_MODE.nyang, data.Nyang);
            go_confirm_icon.SetIconNyang();
        }
        private void OnClickBuySphere(GEvent evt)
        {
            if (data == null)
            {
                return;
            }
            if (data.isBuyableSphere == false)
            {
                return;
            }
            if (CheckHasUnique())
            {
                return;
            }

            SetConfirm(BUY_MODE.sphere, data.Sphere);
            go_confirm_icon.SetIconSphere();
        }
        private void OnClickBuyFame(GEvent evt)
        {
            if (data == null)
            {
                return;
            }
            if (data.isBuyableFame == false)
            {
                return;
            }
            if (CheckHasUnique())
            {
                return;
            }

            SetConfirm(BUY_MODE.fame, data.FamePoint);
            go_confirm_icon.SetIconFame();
        }
        private void OnClickBuyItem(GEvent evt)
        {
            if (data == null)
            {
                return;
            }
            if (data.isBuyableItem == false)
            {
                return;
            }
            if (CheckHasUnique())
            {
                return;
            }

            SetConfirm(BUY_MODE.item, data.material.count);
            go_confirm_icon.SetIcon(data.material.tid, data.material.count, SK_TERM_Y);
        }

        // - 컨펌
        private void SetConfirm(BUY_MODE mode, int cnt)
        {
            GUnity.ActiveOn(go_confirm);
            GNGUI.SetText(lb_confirm_cnt, CAG.FormatNum(cnt));
            // Brings the confirm panel forward so it sits above the rest of the view.
            GNGUI.BringForward(go_confirm);
            this._mode = mode;
        }
        /// <summary>
        /// Hides the confirm panel, then dispatches the event that matches the mode stored by the
        /// last SetConfirm.
        /// </summary>
        private void OnClickConfirmOK(GEvent evt)
        {
            GUnity.ActiveOff(go_confirm);
            switch (_mode)
            {
                case BUY_MODE.nyang:
                    dispatchEvent(EVENT_BUY_NYANG);
                    break;
                case BUY_MODE.sphere:
                    dispatchEvent(EVENT_BUY_SPHERE);
                    break;
                case BUY_MODE.fame:
                    dispatchEvent(EVENT_BUY_FAME);
                    break;
                case BUY_MODE.item:
                    dispatchEvent(EVENT_BUY_ITEM);
                    break;
            }
        }
        private void OnClickConfirmCancel(GEvent evt)
        {
            GUnity.ActiveOff(go_confirm);
        }

        // - 전신 보기 토글
        private void OnClickToggleViewChr(GEvent ev)
        {
            // The first click shrinks the art to 0.5625 at the origin. The next click restores the
            // config's scale and a face-based position. For example, with Scale 1, FaceX 400 and
            // FaceY 600 it moves to x 112, y 228. If no config was loaded, the flag still flips
            // but no scale or position is set.
            GMotion gm = GMotion.New(tx_chr, BUTTON_TERM);
            if (_isChrViewSmall == false)
            {
                _isChrViewSmall = true;
                gm.SetMotionScales(0.5625f, 0);
                gm.SetMotionXY(0, 0, 0);
            }
            else
            {
                _isChrViewSmall = false;
                if (_grp_chr != null)
                {
                    gm.SetMotionScales(_grp_chr.Scale, 0);
                    gm.SetMotionXY((512 - _grp_chr.FaceX) * _grp_chr.Scale, ((_grp_chr.FaceY - 512) * _grp_chr.Scale) + 140, 0);
                }
            }
        }

        // - 닫기
        private void OnClickClose(GEvent evt)
        {
            // Disposes the whole view, confirm panel included.
            Dispose();
        }
    }
}
