/*
 * Represents one mail from the server and a client-side limit on how often mail is sent.
 * ParseServerData fills a mail from its JSON, including the Address block and an Attachment parsed
 * into a CASvr_Attach, and caches hasAttach from the attachment's row count. The static
 * AddMailSended and GetMailNextSendableSec share a list of send times per user to apply the limit,
 * and GetTotalAttach sums the attachments of several mails.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CA
{
    public class CASvr_Mail
    {
        static List<MailSened> __mail_sended;
        /// <summary>
        /// Returns 0 while fewer than MAX_MESSAGE_SEND_LIMIT sends by that user fall within the
        /// last MESSAGE_SEND_CHECK_MIN minutes; otherwise it returns the seconds until the oldest
        /// of them leaves the window, e.g. sends 60, 90 and 120 seconds ago give min(120, 90, 60) =
        /// 60.
        /// </summary>
        public static int GetMailNextSendableSec(long l_UserId)
        {
            if (__mail_sended == null)
                return 0;


            List<MailSened> l = __mail_sended.FindAll(ms => ms.UserId == l_UserId && ms.time_send >= CAPlay.server_time.AddMinutes(-MESSAGE_SEND_CHECK_MIN));
            if (l.Count < MAX_MESSAGE_SEND_LIMIT)
                return 0;

            return l.Min(ms => (int)(ms.time_send.AddMinutes(MESSAGE_SEND_CHECK_MIN) - CAPlay.server_time).TotalSeconds);
        }

        public static void AddMailSended(long l_UserId)
        {
            // The list is created on the first send, so before any send GetMailNextSendableSec
            // returns 0.
            if (__mail_sended == null)
                __mail_sended = new List<MailSened>();


            MailSened ms = new MailSened();
            ms.UserId = l_UserId;
            ms.time_send = CAPlay.server_time;

            __mail_sended.Add(ms);
        }

        class MailSened
        {
            public long UserId;
            public DateTime time_send;
        }

        const int MESSAGE_SEND_CHECK_MIN = 3;   // 3Min
        const int MAX_MESSAGE_SEND_LIMIT = 3;   // 3번


        public long Id;
        string _FromUserName;
        public string FromUserName
        {
            get
            {
                if (FromUserId > 0 && string.IsNullOrEmpty(_FromUserName))
                {
                    return CAUserSimple.GetName(_FromUserName);
                }
                else
                {
                    return _FromUserName;
                }
            }
        }

        public long FromUserId;
        public string ToUserName;
        public long ToUserId;
        public string Message;
        public CASvr_Attach attach = new CASvr_Attach();
        public DateTime SendDt;
        public bool hasExpireDt;
        public DateTime ExpireDt;
        public string Tid_special;

        public string remain_time
        {
            get
            {
                return CAG.FormatTime(ExpireDt - CAPlay.server_time);
            }
        }


        public void ParseServerData(Newtonsoft.Json.Linq.JToken jo)
        {
            Zenbenia.Json.GJSConvert.To(ref Id, jo, "Id");

            Newtonsoft.Json.Linq.JObject jo_address = Zenbenia.Json.GJSConvert.GetObject(jo, "Address");
            if (jo_address != null)
            {
                Zenbenia.Json.GJSConvert.To(ref FromUserId, jo_address, "FromUserId");
                Zenbenia.Json.GJSConvert.To(ref _FromUserName, jo_address, "FromUserName");
                Zenbenia.Json.GJSConvert.To(ref ToUserId, jo_address, "ToUserId");
                Zenbenia.Json.GJSConvert.To(ref ToUserName, jo_address, "ToUserName");
            }

            Zenbenia.Json.GJSConvert.To(ref Message, jo, "Message");

            Newtonsoft.Json.Linq.JObject jo_attach = Zenbenia.Json.GJSConvert.GetObject(jo, "Attachment");
            attach.Parse(jo_attach);

            SendDt = CAPlay.ParseServerTime(Zenbenia.Json.GJSConvert.To<string>(jo, "EndDt"));

            // A missing ExpireDt key leaves hasExpireDt unchanged, an explicit null clears it, and
            // any other value sets it and parses the time.
            if (Zenbenia.Json.GJSConvert.Has(jo, "ExpireDt"))
            {
                if (Zenbenia.Json.GJSConvert.HasAndNull(jo, "ExpireDt"))
                {
                    hasExpireDt = false;
                }
                else
                {
                    hasExpireDt = true;
                    ExpireDt = CAPlay.ParseServerTime(Zenbenia.Json.GJSConvert.To<string>(jo, "ExpireDt"));
                }
            }

            Zenbenia.Json.GJSConvert.To(ref Tid_special, jo, "Tid");

            // hasAttach is a snapshot taken after parsing and is not updated if attach changes
            // later.
            hasAttach = rowCountAttach > 0;
        }


        public bool hasAttach { get; private set; }



        public int rowCountAttach
        {
            get { return attach.rowCountAttach; }
        }

        /// <summary>
        /// Starts from an empty attachment and adds each mail's attachment in list order, so an
        /// empty list gives an all-zero total.
        /// </summary>
        public static CASvr_Attach GetTotalAttach(List<CASvr_Mail> arr_m_recv)
        {
            CASvr_Attach attach = new CASvr_Attach();
            for (int i = 0, i_recv = arr_m_recv.Count; i < i_recv; i++)
            {
                CASvr_Mail m = arr_m_recv[i];
                CASvr_Attach.Add(attach, m.attach);
            }

            return attach;
        }
    }
}
