/*
 * Reads service availability from a server root, mapping SERVICE_STOPPED to stop and SERVICE_STOP
 * to stop_reserve and taking start, end and message from whichever object is found.
 */
using System;

namespace CA.Service
{
    public class CASvr_ServiceStatus
    {
        public enum STATUS
        {
            normal,
            stop_reserve,
            stop,
        }
        public STATUS status { get; private set; }
        public DateTime StartDt { get; private set; }
        DateTime EndDt { get; set; }
        /// <summary>
        /// EndDt is converted to local time and shown as two-digit year, month, day, hour and
        /// minute.
        /// </summary>
        public string EndDtAsText { get { return EndDt.ToLocalTime().ToString("yy/MM/dd HH:mm"); } }
        public string Message;

        public CASvr_ServiceStatus()
        {
        }

        public bool Parse(Newtonsoft.Json.Linq.JObject root)
        {
            // Status is reset to normal first, so it is normal whenever the method returns false;
            // the dates and message keep their earlier values in that case.
            status = STATUS.normal;
            Newtonsoft.Json.Linq.JObject j_status_stop = Zenbenia.Json.GJSConvert.GetObject(root, "SERVICE_STOPPED");
            // SERVICE_STOPPED is checked first and wins when both objects are present.
            if (j_status_stop != null)
            {
                status = STATUS.stop;
                StartDt = CAPlay.ParseServerTime(Zenbenia.Json.GJSConvert.To<string>(j_status_stop, "StartDt"));
                EndDt = CAPlay.ParseServerTime(Zenbenia.Json.GJSConvert.To<string>(j_status_stop, "EndDt"));
                Zenbenia.Json.GJSConvert.To(ref Message, j_status_stop, "Message");
                return true;
            }


            j_status_stop = Zenbenia.Json.GJSConvert.GetObject(root, "SERVICE_STOP");
            if (j_status_stop != null)
            {
                status = STATUS.stop_reserve;
                StartDt = CAPlay.ParseServerTime(Zenbenia.Json.GJSConvert.To<string>(j_status_stop, "StartDt"));
                EndDt = CAPlay.ParseServerTime(Zenbenia.Json.GJSConvert.To<string>(j_status_stop, "EndDt"));
                Zenbenia.Json.GJSConvert.To(ref Message, j_status_stop, "Message");
                return true;
            }

            return false;
        }
    }
}
