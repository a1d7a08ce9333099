/*
 * Holds the daily gift state from the server: whether the current gift was received, when the next
 * one opens, and the gift sets ordered by Seq. Two static checks on a user decide whether the
 * client should ask the server for status and whether a gift can be collected.
 */
using System;
using System.Collections.Generic;

namespace CA.Service
{
    public class CASvr_DailyGift
    {
        public class Set
        {
            public int Seq;
            public CASvr_Attach attach;

            public Set(Newtonsoft.Json.Linq.JObject jt)
            {
                Zenbenia.Json.GJSConvert.To(ref Seq, jt, "Seq");
                attach = new CASvr_Attach();
                // Each set's own object carries both Seq and the attachment fields.
                attach.Parse(jt);
            }
        }


        public bool Received;
        public DateTime NextDt;
        public List<Set> list = new List<Set>();

        public CASvr_DailyGift()
        {
        }


        /// <summary>
        /// True when there is no gift data yet, the gift is unreceived, or server time has reached
        /// NextDt; a null user gives false.
        /// </summary>
        public static bool GetIsNeedDailyGiftCheck(CAUser u)
        {
            if (u == null) return false;

            if (u.daily_gift == null) return true;

            if (!u.daily_gift.Received) return true;

            if (CAPlay.server_time >= u.daily_gift.NextDt) return true;
            
            return false;
        }

        public static bool GetIsNeedDailyGiftGet(CAUser u)
        {
            if (u == null) return false;

            return (u.daily_gift != null && !u.daily_gift.Received);
        }

        public void Parse(Newtonsoft.Json.Linq.JToken jo)
        {
            Zenbenia.Json.GJSConvert.To(ref Received, jo, "Received");

            // Without NextDt in the token the previous value is kept, unlike list, which is always
            // rebuilt.
            if (Zenbenia.Json.GJSConvert.Has(jo, "NextDt"))
            {
                NextDt = CAPlay.ParseServerTime(Zenbenia.Json.GJSConvert.ToString(jo, "NextDt"));
            }

            list.Clear();
            Newtonsoft.Json.Linq.JArray jar_list = Zenbenia.Json.GJSConvert.GetArray(jo, "List");
            if (jar_list != null)
            {
                for (int i = 0, i_list = jar_list.Count; i < i_list; i++)
                {
                    Newtonsoft.Json.Linq.JObject jo_set = Zenbenia.Json.GJSConvert.GetObject(jar_list[i]);
                    if (jo_set != null)
                        list.Add(new Set(jo_set));
                }
            }

            list.Sort((s1, s2) =>
            {
                return s1.Seq.CompareTo(s2.Seq);
            });
        }
    }
}
