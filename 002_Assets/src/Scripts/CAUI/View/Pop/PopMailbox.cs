using CA.ServerData;
using CaGameLib;
using Zenbenia.Unity;
using Zenbenia.Util;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using UnityEngine;
using static CA.ServerData.CASD_Script;

namespace CA.UI
{
    /// <summary>
    /// 메일박스 팝업
    /// </summary>
    public class PopMailbox : GMonoBehaviour
    {
        /// <summary>
        /// 메일박스 팝업 프리팹 경로
        /// </summary>
        public const string PREFAB = "Scenes/Sim/Pop/PopMailbox";

        /// <summary>
        /// 리스트 라인 위치 X 보정값
        /// </summary>
        const int LINE_PADDING_X = 415;


        /// <summary>
        /// 닫기 버튼
        /// </summary>
        public CAButton btn_close;
        /// <summary>
        /// 제목 라벨. 메일 개수 갱신
        /// </summary>
        public UILabel lb_title;
        /// <summary>
        /// 리스트 뷰
        /// </summary>
        public GScrollView list_view;
        /// <summary>
        /// 메일 없음 표시 라벨
        /// </summary>
        public UILabel lb_no_list;
        /// <summary>
        /// 모두받기 버튼
        /// </summary>
        public CAButton btn_recv_all;
        /// <summary>
        /// 로딩 표시 오브젝트
        /// </summary>
        public GameObject go_loading;


        /// <summary>
        /// 거점 아이디
        /// </summary>
        public long Id_Haven { get; private set; }
        /// <summary>
        /// 데이터 보유 메일 리스트
        /// </summary>
        private List<CASvr_Mail> _list_mail_data = new List<CASvr_Mail>();
        /// <summary>
        /// 리스트 뷰에 표시되는 라인 리스트
        /// </summary>
        private List<SelectorMailLine> _list_line = new List<SelectorMailLine>();
        /// <summary>
        /// 서버와 동기화 후 삭제해야 하는 메일들 아이디 리스트
        /// </summary>
        private List<long> _list_mail_delete_sended = new List<long>();


        public PopMailbox()
        {
        }
        

        public override void Awake()
        {
            base.Awake();


            GUnity.ActiveOff(lb_no_list);
            GUnity.ActiveOff(go_loading);


            eventManager.AddEventListener(btn_close, EVENT_CLICK, OnClickClose);
            eventManager.AddEventListener(btn_recv_all, EVENT_CLICK, OnClickRecvAll);
            eventManager.AddEventListener(CAPlay.user, "OnMailChangeCount", OnUpdateMailCount);
            eventManager.AddEventListener(CAPlay.net, "OnWebResponse", OnRecvWebData);
        }


        /// <summary>
        /// 유저 정보의 메일 카운트가 변경됨에 반응
        /// </summary>
        /// <param name="ev"></param>
        public void OnUpdateMailCount(GEvent ev = null)
        {
            GNGUI.SetText(lb_title, CAText.Get("TITLE_MAILBOX_WITH_COUNT", CAPlay.user.mail_count));
        }


        /// <summary>
        /// 초기화
        /// </summary>
        /// <param name="l_id_haven">거점 아이디</param>
        public void Init(long l_id_haven)
        {
            Id_Haven = l_id_haven;
            GUnity.ActiveOn(go_loading);
            // Loading stays visible until a MAIL_LIST or MAIL_RECEIVE response arrives.
            CAPlay.net.Req_Mail_List();
            CAUISimTalkChecker.New(MENU.mail);
        }


        /// <summary>
        /// 웹 연결로 받은 데이터 처리
        /// </summary>
        /// <param name="evt"></param>
        public void OnRecvWebData(GEvent evt)
        {
            // A response can arrive after the popup has been closed.
            if (isDisposed) return;

            CAWebResult result = evt.GetValue<CAWebResult>();
            if (result == null)
                return;

            switch (result.request_code)
            {
                case CANet.REQ.MAIL_LIST:
                case CANet.REQ.MAIL_RECEIVE:
                    // Either response ends the loading indicator turned on by Init.
                    GUnity.ActiveOff(go_loading);

                    List<CASvr_Mail> arr_m_del = new List<CASvr_Mail>();

                    // A MAIL_FULL token carries the whole mailbox, so the local list is rebuilt
                    // from it before the MAIL_LIST changes are applied on top.
                    JToken jt_all_mail = Zenbenia.Json.GJSConvert.FirstTokenInTree(result.result, GString.EnumToString(CONSTANT.PACKET_CODE.MAIL_FULL));
                    if (jt_all_mail != null)
                    {
                        _list_mail_data.Clear();
                        RefreshMailData(jt_all_mail, arr_m_del);    // 모든 메일 수신 패킷 받으면 기존 메일 리스트 모두 재구성
                    }

                    //주고받은 메일만 갱신 수행.
                    JToken jt = Zenbenia.Json.GJSConvert.FirstTokenInTree(result.result, GString.EnumToString(CONSTANT.PACKET_CODE.MAIL_LIST));
                    // MAIL_LIST holds only the mails touched by this exchange. Deleted ones go to
                    // arr_m_del, and the others update or join _list_mail_data.
                    RefreshMailData(jt, arr_m_del);

                    // Only a receive response reports results. Server-deleted mails show their
                    // attachments; otherwise the requested mails still present are reported as not
                    // deletable.
                    if (result.request_code == CANet.REQ.MAIL_RECEIVE)
                    {
                        if (arr_m_del.Count > 0)
                        {
                            NotifyMailAttachReceved(arr_m_del);
                        }
                        else
                        {
                            _list_mail_delete_sended.RemoveAll((m_id) => { return arr_m_del.FindIndex((m) => { return m.Id == m_id; }) >= 0; });
                            List<CASvr_Mail> arr_m_not_del = _list_mail_data.FindAll((m) => { return _list_mail_delete_sended.IndexOf(m.Id) >= 0; });
                            NotifyMailCannotDeleted(arr_m_not_del);
                            _list_mail_delete_sended.Clear();
                        }
                    }

                    // A list response scrolls back to the top; a receive response keeps the
                    // current position.
                    RefreshList(result.request_code == CANet.REQ.MAIL_LIST);
                    break;
            }
        }
        /// <summary>
        /// 수신 데이터로 메일 정보 갱신
        /// </summary>
        /// <param name="jt"></param>
        /// <param name="arr_m_recv"></param>
        void RefreshMailData(JToken jt, List<CASvr_Mail> arr_m_recv)
        {
            if (jt == null || jt.Type != JTokenType.Array) return;
            JArray jts = (JArray)jt;
            if (jts == null) return;

            for (int i = 0; i < jts.Count; i++)
            {
                JToken jt_mail = jts[i];
                if (jt_mail == null || jt_mail.Type != JTokenType.Object)
                    continue;
                int Id = 0;
                Zenbenia.Json.GJSConvert.To(ref Id, jt_mail, "Id");
                // Entries with a missing or zero Id are skipped.
                if (Id == 0) continue;
                bool bIsDeleted = Zenbenia.Json.GJSConvert.ToBoolean(jt_mail, "IsDeleted", false);
                // An IsDeleted entry is collected in arr_m_recv and never added to
                // _list_mail_data. A mail with the same Id already in _list_mail_data stays there.
                List<CASvr_Mail> list_data = bIsDeleted ? arr_m_recv : _list_mail_data;

                // Matching by Id updates a record in place, so a repeated Id never produces a
                // second entry.
                CASvr_Mail mail = list_data.Find((m) => { return m.Id == Id; });
                if (mail == null)
                {
                    mail = new CASvr_Mail();
                    list_data.Add(mail);
                }
                mail.ParseServerData(jt_mail);
            }
        }

        /// <summary>
        /// 메일 첨부 획득. 받은 첨부물 연출 수행
        /// </summary>
        /// <param name="arr_m_recv"></param>
        void NotifyMailAttachReceved(List<CASvr_Mail> arr_m_recv)
        {
            // This removes mails without attachments from the caller's list itself. With none
            // left, neither the display nor the popup runs.
            arr_m_recv.RemoveAll((m) => { return m.hasAttach == false; });
            if (arr_m_recv.Count <= 0) return;

            CASvr_Attach attTotal = CASvr_Mail.GetTotalAttach(arr_m_recv);

            CAUIUtil.CADisplayNew display = new CAUIUtil.CADisplayNew();
            // The attachment popup waits until the new agent and gladia display has ended.
            display.addEventListener("OnEnd", (evt_end) => { ShowAttach(attTotal); });
            display.Run(attTotal.GetNewAgents(), attTotal.GetNewGladias());
        }
        /// <summary>
        /// 메일 첨부 획득. 받은 첨부물 팝업 표시
        /// </summary>
        /// <param name="att"></param>
        void ShowAttach(CASvr_Attach att)
        {
            if (att == null || att.rowCountAttach <= 0)
                return;
            CAPopFactory pop = new CAPopFactory(string.Empty, CAText.Get("GET_FROM_MAIL"), 34);
            pop.AddIconsAttach(att);
            pop.EndWithAlert(null);
        }


        /// <summary>
        /// 서버 정책에 의해 삭제할 수 없었던 메일 목록. 노티
        /// </summary>
        /// <param name="arr">삭제할 수 없었던 메일 목록</param>
        void NotifyMailCannotDeleted(List<CASvr_Mail> arr)
        {
            if (arr == null || arr.Count <= 0)
                return;

            PopMailCannotDelete.New(arr);
        }


        /// <summary>
        /// 메일 목록 리스트 뷰에 첨부
        /// </summary>
        /// <param name="bRefreshPosition">리스트 스크롤 위치를 위로 초기화할지 여부</param>
        void RefreshList(bool bRefreshPosition)
        {
            float f_scroll_now = list_view.current_position;
            list_view.ClearLines(eventManager);
            if (_list_line != null)
            {
                // Removing each old line's listeners stops discarded lines from sending EVENT_CMD
                // to OnCmdMailLine.
                for (int i = _list_line.Count - 1; i >= 0; i--)
                    eventManager.RemoveEventListener(_list_line[i]);
                _list_line.Clear();
            }
            for (int i = 0, iMax = _list_mail_data.Count; i < iMax; i++)
            {
                CASvr_Mail mail = _list_mail_data[i];
                AddLine(mail);
            }
            if (bRefreshPosition)
                list_view.ResetPosition(true);
            else
                list_view.current_position = f_scroll_now;

            // The receive-all button and the empty label follow the number of lines just built.
            GUnity.SetActive(btn_recv_all, _list_line.Count > 0);
            GUnity.SetActive(lb_no_list, _list_line.Count <= 0);
        }


        /// <summary>
        /// 메일 목록 리스트 뷰에 라인 추가
        /// </summary>
        /// <param name="mail">라인에 표시할 메일</param>
        void AddLine(CASvr_Mail mail)
        {
            SelectorMailLine line_mail = New<SelectorMailLine>(SelectorMailLine.PREFAB);
            line_mail.SetMail(mail);
            _list_line.Add(line_mail);
            list_view.AddLine(MailLine.New(line_mail));
            eventManager.AddEventListener(line_mail, SelectorMailLine.EVENT_CMD, OnCmdMailLine);
        }
        /// <summary>
        /// 메일 목록 리스트 뷰 라인 클릭 이벤트
        /// </summary>
        /// <param name="evt"></param>
        private void OnCmdMailLine(GEvent evt)
        {
            SelectorMailLine line = evt.GetTarget<SelectorMailLine>();
            if (line == null || line.mail == null) return;
            // The pending list holds only this mail, so the receive response is checked against
            // this request alone.
            _list_mail_delete_sended.Clear();
            _list_mail_delete_sended.Add(line.mail.Id);
            CAPlay.net.Req_Mail_Receive(Id_Haven, line.mail.Id);
        }
        /// <summary>
        /// 모두받기 버튼 클릭 이벤트
        /// </summary>
        /// <param name="evt"></param>
        private void OnClickRecvAll(GEvent evt)
        {
            if (_list_line == null || _list_line.Count <= 0) return;
            List<long> arr_m_id = new List<long>();
            for (int i = 0, iMax = _list_line.Count; i < iMax; i++)
            {
                SelectorMailLine line = _list_line[i];
                if (line == null || line.mail == null)
                    continue;
                arr_m_id.Add(line.mail.Id);
            }
            if (arr_m_id.Count <= 0) return;

            // The pending list is replaced, not appended, and holds exactly the Ids sent.
            _list_mail_delete_sended.Clear();
            _list_mail_delete_sended.AddRange(arr_m_id);
            CAPlay.net.Req_Mail_Receive(Id_Haven, arr_m_id);
        }
        /// <summary>
        /// 닫기 버튼 클릭 이벤트
        /// </summary>
        /// <param name="evt"></param>
        public void OnClickClose(GEvent evt)
        {
            Dispose();
        }


        public override void Update()
        {
            base.Update();
            // Line heights can change from frame to frame, so the scroll limit is recomputed every
            // frame while lines exist.
            if (list_view != null && _list_line != null && _list_line.Count > 0)
                list_view.RefreshPositionMax();
        }



        /// <summary>
        /// 메일 리스트 크기 조정을 위한 컴포넌트
        /// </summary>
        public class MailLine : GScrollItemFreeSize
        {
            /// <summary>
            /// 리스트 라인
            /// </summary>
            SelectorMailLine link_link;

            public static MailLine New(SelectorMailLine line)
            {
                MailLine mail_line = line.gameObject.AddComponent<MailLine>();
                mail_line.link_link = line;
                // Every mail line is shifted by LINE_PADDING_X, 415, on the x axis.
                mail_line.paddingX = LINE_PADDING_X;
                return mail_line;
            }

            public override void Update()
            {
                base.Update();
                // The item height follows the line's background button height every frame, so the
                // scroll view uses the size the contents produce.
                size = link_link.btn_bg.button_img_height;
            }
            public override void OnViewArea()
            {
                base.OnViewArea();
                if (link_link != null)
                    link_link.OnViewArea();
            }
        }
    }
}
