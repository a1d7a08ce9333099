/*
 * Turns server JSON tokens into reward and record objects. CASD_RewardBase reads currency counts,
 * raw and refined resource sets and tid lists. CAServerData reads the fields shared by every
 * record, and CAServerData_ShipAct adds activity cost, duration and area data.
 * CAServerData_ShipAct.Parse picks the hunt or dispatch class from the TYPE it is given, and each
 * constructor chains to its base so the shared fields are read first.
 */
using System.Collections.Generic;
using CaGameLib;

namespace CA.ServerData
{
    using Graphic;
    using Zenbenia.Util;
    using Zenbenia.Json;

    public class CASD_RewardBase
    {
        public int Nyang;
        public int Food;
        public int FamePoint;
        public int TimePoint;
        public int Sphere;

        public CAResourceSet rsc_raw;
        public CAResourceSet rsc;

        public List<CATIDCount> TidCounts;
        public List<CATIDID> TidIds;

        public CASD_RewardBase(Newtonsoft.Json.Linq.JToken tx)
        {
            // A null token yields an empty reward: the numeric fields keep their default 0 and the
            // resource sets and lists are created empty, so callers can read them without null
            // checks.
            if (tx == null)
            {
                rsc_raw = new CAResourceSet();
                rsc = new CAResourceSet();

                TidCounts = new List<CATIDCount>();
                TidIds = new List<CATIDID>();

                return;
            }

            GJSConvert.To(ref Nyang, tx, "Nyang");
            GJSConvert.To(ref Food, tx, "Food");
            GJSConvert.To(ref FamePoint, tx, "FamePoint");
            GJSConvert.To(ref TimePoint, tx, "TimePoint");
            GJSConvert.To(ref Sphere, tx, "Sphere");


            // Raw and Refined both sit under the same Resource object, which is looked up once for
            // each of them.
            Newtonsoft.Json.Linq.JToken j_raw = GJSConvert.GetToken(GJSConvert.GetObject(tx, "Resource"), "Raw");
            rsc_raw = CAResourceSet.NewFromJson(j_raw);

            Newtonsoft.Json.Linq.JToken j_rsc = GJSConvert.GetToken(GJSConvert.GetObject(tx, "Resource"), "Refined");
            rsc = CAResourceSet.NewFromJson(j_rsc);

            TidCounts = CATIDCount.ParseJObject(GJSConvert.GetObject(tx, "TidCounts"));

            TidIds = CATIDID.ParseJObject(GJSConvert.GetObject(tx, "TidIds"));
        }
    }


    public abstract class CAServerData
    {
        public readonly int Tier;
        public readonly string Tid;
        public readonly string Name;
        public readonly string Desc;


        public CAServerData(Newtonsoft.Json.Linq.JToken tx)
        {
            GJSConvert.To(ref Tier, tx, "Tier");
            GJSConvert.To(ref Tid, tx, "Tid");
            GJSConvert.To(ref Name, tx, "Name");
            GJSConvert.To(ref Desc, tx, "Desc");
        }
    }


    public abstract class CAServerData_ShipAct : CAServerData
    {
        public enum TYPE
        {
            hunt,
            dispatch,
        }
        protected TYPE _shipact_type;

        public int UseFatigue;
        double TimeMinute;
        public int TimeSec;

        public int MinAgentsScore;

        public CASD_AreaInfo area_info = new CASD_AreaInfo();

        public CAServerData_ShipAct(Newtonsoft.Json.Linq.JToken tx)
            : base(tx)
        {
            GJSConvert.To(ref UseFatigue, tx, "UseFatigue");
            GJSConvert.To(ref TimeMinute, tx, "TimeMinute");
            // Minutes may be fractional and the product is truncated toward zero, so 1.5 gives 90
            // seconds and 0.01 gives 0.
            TimeSec = (int)(TimeMinute * 60);
            
            GJSConvert.To(ref MinAgentsScore, tx, "MinAgentsScore");

            area_info.Parse(tx);
        }
        public static CAServerData_ShipAct Parse(Newtonsoft.Json.Linq.JToken tx, TYPE t)
        {
            switch (t)
            {
                case TYPE.hunt: return new CASD_Hunt(tx);
                case TYPE.dispatch: return new CASD_Dispatch(tx);

                // Any value outside the two named members, such as an int cast to TYPE, yields
                // null rather than an exception.
                default:
                    return null;
            }
        }

        public TYPE shipact_type
        {
            get { return _shipact_type; }
        }

        public virtual int RequirePower
        {
            get { return MinAgentsScore; }
        }
    }

}
