/*
 * Shows one mail row. SetMail only stores the mail, and SetContents fills the sender, message,
 * remaining time, command text and a single attachment icon from it. A click on the command button
 * raises EVENT_CMD, and the owner listening on the line reads mail from the line to act on it. The
 * reply button opens a new mail to the sender only when the sender id is positive.
 */
using CA.ServerData;
using CaGameLib;
using Zenbenia.Unity;

using UnityEngine;


namespace CA.UI
{
    /// <summary>
    /// 메일 목록 리스트 컴포넌트
    /// </summary>
    public class SelectorMailLine : SelectorLine
    {
        /// <summary>
        /// 프리팹 경로
        /// </summary>
        public const string PREFAB = "Scenes/Sim/Selector/SelectorMailLine";

        /// <summary>
        /// Raised with no data; listeners take the mail from the event's target line.
        /// </summary>
        public const string EVENT_CMD = "OnCmd";


        public GameObject go_normal;
        public GameObject go_attach;
        /// <summary>
        /// 이름 표시 라벨
        /// </summary>
        public UILabel lb_name;
        /// <summary>
        /// 메시지 표시 라벨
        /// </summary>
        public UILabel lb_msg;
        public UILabel lb_limit;
        public CAButton btn_reply;
        /// <summary>
        /// 라인 전체 클릭 버튼
        /// </summary>
        public CAButton btn_bg;

        /// <summary>
        /// 컴포넌트에 설정된 메일
        /// </summary>
        public CASvr_Mail mail { get; private set; }


        public SelectorMailLine()
        {
        }


        /// <summary>
        /// Only the setter is overridden, and it discards the value, so selection never changes
        /// this row.
        /// </summary>
        public override bool isSelected
        {
            set { }
        }


        public override void Awake()
        {
            base.Awake();
            // The base command button is forced visible, because it is the receive or delete
            // action.
            GUnity.SetActive(commandButton, true);
            eventManager.AddEventListener(commandButton, EVENT_CLICK, (evt) => {
                dispatchEvent(EVENT_CMD);
            });
            eventManager.AddEventListener(btn_reply, EVENT_CLICK, (evt) => {
                if (mail == null) return;
                if (mail.FromUserId <= 0) return;
                CAUIUtil.ProcSendMail(mail.FromUserId, mail.FromUserName);
            });
        }

        public override void Update()
        {
            base.Update();

            // Resizes the background button every frame to its image size; the mailbox's line
            // wrapper reads that height.
            if (btn_bg != null)
                btn_bg.SetButtonSize(btn_bg.button_img_width, btn_bg.button_img_height);
        }

        /// <summary>
        /// 설정할 메일 지정
        /// </summary>
        /// <param name="m">메일</param>
        public void SetMail(CASvr_Mail m)
        {
            mail = m;
        }

        /// <summary>
        /// 리스트 라인 내용 변경. 가장 중요
        /// </summary>
        public override void SetContents()
        {
            if (mail == null) return;

            GNGUI.SetText(lb_name, mail.FromUserName);
            GNGUI.SetText(lb_msg, mail.Message);
            // Without an expiry date the remaining-time label is hidden.
            if (mail.hasExpireDt)
                GNGUI.SetText(lb_limit, CAText.Get("MAIL_REMAIN", mail.remain_time));
            else
                GUnity.ActiveOff(lb_limit);

            // Mails with an attachment say receive; mails without one say delete.
            SetCommandButtonText(mail.hasAttach ? CAText.Get("TEXT_MAIL_RECEIVE") : CAText.Get("TEXT_MAIL_DELETE"));
            GUnity.SetActive(go_normal, !mail.hasAttach);

            bool bCanReply = mail.FromUserId > 0;
            // A row without a valid sender gets a faded, disabled reply button.
            if (btn_reply != null && !bCanReply)
            {
                GNGUI.SetAlpha(btn_reply, 0.3f);
                btn_reply.DisableButtonMode();
                btn_reply.DisableButtonTween();
            }


            // The icon shows the first nonzero kind in this order: sphere, raid ticket, fame,
            // time, first tid count, nyang, food, resources D to A, raw resources D to A. For
            // example, Food 10 with rsc.A 5 shows food. go_attach is shown only when none of these
            // kinds is present.
            GUnity.SetActive(go_attach, false);
            if (mail.hasAttach)
            {
                CAItemSlot item = CAItemSlot.New(this.transform);
                item.SetScales(0.41044775f);
                item.SetX(-370);
                CASvr_Attach att = mail.attach;
                if (att.Sphere > 0)
                    item.SetByType(CAItemType.sphere, att.Sphere);
                else if (att.RaidTicket > 0)
                    item.SetByType(CAItemType.point_challenge, att.RaidTicket);
                else if (att.FamePoint > 0)
                    item.SetByType(CAItemType.point_fame, att.FamePoint);
                else if (att.TimePoint > 0)
                    item.SetByType(CAItemType.point_time, att.TimePoint);
                else if (att.TidCounts != null && att.TidCounts.Count > 0)
                    item.SetByTidCount(att.TidCounts[0]);
                else if (att.Nyang > 0)
                    item.SetByType(CAItemType.nyang, att.Nyang);
                else if (att.Food > 0)
                    item.SetByType(CAItemType.food, att.Food);
                else if (att.rsc.D > 0)
                    item.SetByType(CAItemType.rscD, att.rsc.D);
                else if (att.rsc.C > 0)
                    item.SetByType(CAItemType.rscC, att.rsc.C);
                else if (att.rsc.B > 0)
                    item.SetByType(CAItemType.rscB, att.rsc.B);
                else if (att.rsc.A > 0)
                    item.SetByType(CAItemType.rscA, att.rsc.A);
                else if (att.rsc_raw.D > 0)
                    item.SetByType(CAItemType.rscD_raw, att.rsc_raw.D);
                else if (att.rsc_raw.C > 0)
                    item.SetByType(CAItemType.rscC_raw, att.rsc_raw.C);
                else if (att.rsc_raw.B > 0)
                    item.SetByType(CAItemType.rscB_raw, att.rsc_raw.B);
                else if (att.rsc_raw.A > 0)
                    item.SetByType(CAItemType.rscA_raw, att.rsc_raw.A);
                else
                    GUnity.SetActive(go_attach, true);

                item.OnViewArea();
                GNGUI.AddDepth(item, 30);
                item.isUseContext = false;
                eventManager.AddEventListener(item, EVENT_CLICK, OnClickItem);
            }
        }
        private void OnClickItem(GEvent evt)
        {
            if (mail == null || mail.attach == null)
                return;
            // The popup lists every attached kind, not only the one on the icon.
            CAPopFactory pop = new CAPopFactory(string.Empty, CAText.Get("MSG_ATTACH_IN_MAIL"), 34);
            pop.AddIconsAttach(mail.attach);
            pop.EndWithAlert(null);
        }
    } 
}
