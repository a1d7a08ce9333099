/*
 * Models the attachment of a mail or reward: currency amounts, refined and raw resource sets, and
 * lists of tid counts and tid ids. Parse fills it from an Attachment JSON object, rowCountAttach
 * counts how many display rows it needs, Add merges one attachment into another for totals, and
 * the GetNew methods resolve TidIds into played objects of one kind.
 */
using System.Collections.Generic;
using CaGameLib;

namespace CA
{
    public class CASvr_Attach
    {
        public long Nyang;
        public long Food;
        public long Sphere;

        public long FamePoint;
        public long TimePoint;
        public int RaidTicket;

        public CAResourceSet rsc = new CAResourceSet();
        public CAResourceSet rsc_raw = new CAResourceSet();

        public List<CATIDCount> TidCounts = new List<CATIDCount>();
        public List<CATIDID> TidIds = new List<CATIDID>();


        public CASvr_Attach()
        {
        }

        public CASvr_Attach(Newtonsoft.Json.Linq.JObject jo)
        {
            Parse(jo);
        }

        /// <summary>
        /// Each positive scalar counts as one row, then each resource set adds its own rowCount and
        /// each list adds one row per entry; for example Nyang 100, Sphere 0 and two TidCounts
        /// entries with empty resources give 3.
        /// </summary>
        public int rowCountAttach
        {
            get
            {
                int iRow = 0;

                if (Nyang > 0) iRow++;
                if (Sphere > 0) iRow++;
                if (FamePoint > 0) iRow++;
                if (TimePoint > 0) iRow++;
                if (RaidTicket > 0) iRow++;
                if (Food > 0) iRow++;
                iRow += rsc.rowCount;
                iRow += rsc_raw.rowCount;
                iRow += TidCounts.Count;
                iRow += TidIds.Count;

                return iRow;
            }
        }


        public void Parse(Newtonsoft.Json.Linq.JObject jo_Attachment)
        {
            // A null object leaves every field as it was, including the empty defaults from the
            // field initializers.
            if (jo_Attachment == null) return;
            
            Zenbenia.Json.GJSConvert.To(ref Nyang, jo_Attachment, "Nyang");
            Zenbenia.Json.GJSConvert.To(ref Food, jo_Attachment, "Food");
            Zenbenia.Json.GJSConvert.To(ref Sphere, jo_Attachment, "Sphere");

            Zenbenia.Json.GJSConvert.To(ref FamePoint, jo_Attachment, "FamePoint");
            Zenbenia.Json.GJSConvert.To(ref TimePoint, jo_Attachment, "TimePoint");

            Zenbenia.Json.GJSConvert.To(ref RaidTicket, jo_Attachment, "RaidTicket");

            Newtonsoft.Json.Linq.JObject jo_resource = Zenbenia.Json.GJSConvert.GetObject(jo_Attachment, "Resource");
            // The resource sets are parsed in place, while TidCounts and TidIds are replaced by
            // new lists built from their own objects.
            rsc.ParseJson(Zenbenia.Json.GJSConvert.GetToken(jo_resource, "Refined"));
            rsc_raw.ParseJson(Zenbenia.Json.GJSConvert.GetToken(jo_resource, "Raw"));

            TidCounts = CATIDCount.ParseJObject(Zenbenia.Json.GJSConvert.GetObject(jo_Attachment, "TidCounts"));

            TidIds = CATIDID.ParseJObject(Zenbenia.Json.GJSConvert.GetObject(jo_Attachment, "TidIds"));
        }



        /// <summary>
        /// Scalars are summed and resource sets added into target; the lists are merged with
        /// CombineList only when the source list is non-null, so otherwise target keeps its own
        /// list.
        /// </summary>
        public static void Add(CASvr_Attach target, CASvr_Attach src)
        {
            target.Nyang += src.Nyang;
            target.Sphere += src.Sphere;
            target.Food += src.Food;
            target.FamePoint += src.FamePoint;
            target.TimePoint += src.TimePoint;
            target.RaidTicket += src.RaidTicket;

            target.rsc.Add(src.rsc);
            target.rsc_raw.Add(src.rsc_raw);


            if (src.TidCounts != null)
            {
                target.TidCounts = CATIDCount.CombineList(target.TidCounts, src.TidCounts);
            }

            if (src.TidIds != null)
            {
                target.TidIds = CATIDID.CombineList(target.TidIds, src.TidIds);
            }
        }

        public List<CAUO_Agent> GetNewAgents()
        {
            List<CAUO_Agent> ret = new List<CAUO_Agent>();
            // Both GetNew methods resolve the same TidIds and keep only objects of the requested
            // class, returning an empty list when the lookup gives null.
            List<CAUO> uos = CAPlay.GetObject(this.TidIds);
            if (uos != null)
            {
                foreach (CAUO uo in uos)
                {
                    if (uo is CAUO_Agent)
                        ret.Add(uo as CAUO_Agent);
                }
            }
            return ret;
        }
        public List<CAUO_Gladia> GetNewGladias()
        {
            List<CAUO_Gladia> ret = new List<CAUO_Gladia>();
            List<CAUO> uos = CAPlay.GetObject(this.TidIds);
            if (uos != null)
            {
                foreach (CAUO uo in uos)
                {
                    if (uo is CAUO_Gladia)
                        ret.Add(uo as CAUO_Gladia);
                }
            }
            return ret;
        }
    }
}
