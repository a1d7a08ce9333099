/*
 * Builds the result of scouting another haven from a server JSON root: the haven id, the looted
 * amount in PvpReward, and lists of ships with their cannons, agents with level and equipment, and
 * buildings, each resolved against config tables. Entries whose Tid has no config are skipped.
 * Each result with a positive haven id is added to a static cache that keeps it for MIN_CACHE
 * minutes of server time, and GetFromCache prunes expired entries before looking up a haven.
 */
using System.Collections.Generic;

namespace CA.ServerData
{
    public class CASD_WarScoutResult
    {
        /// <summary>
        /// Lifetime of a cached result in minutes; a scout made at server time 10:00 is dropped by
        /// the first GetFromCache call after 10:03.
        /// </summary>
        public const int MIN_CACHE = 3;


        public class Ship
        {
            public CACFG_Ship ship;
            public CACFG_Item_Canon canon;
            public bool IsInActAway;

            public Ship(CACFG_Ship cfg, CACFG_Item_Canon cfg_canon, bool bisInActAway)
            {
                ship = cfg;
                canon = cfg_canon;
                IsInActAway = bisInActAway;
            }
        }


        public class Agent
        {
            public CACFG_Agent agent;
            public List<CAUO_Item_Equip> items;
            public bool IsInActAway;
            public int Lv;

            public Agent(CACFG_Agent cfg, List<CAUO_Item_Equip> arr_items, bool bisInActAway, int i_Lv)
            {
                agent = cfg;
                items = arr_items;
                IsInActAway = bisInActAway;
                Lv = i_Lv;
            }
        }

        public class Build
        {
            public CACFG_Building build;

            public Build(CACFG_Building cfg)
            {
                build = cfg;
            }
        }


        private long _Id_Haven;
        public System.DateTime DtScout;
        public System.DateTime DtRemove;

        public List<Ship> list_ship = new List<Ship>();
        public List<Agent> list_agent = new List<Agent>();
        public List<Build> list_build = new List<Build>();

        public CASD_HavenView view = new CASD_HavenView();

        public CASvr_Attach property;      // 약탈량

        public CASD_WarScoutResult(Newtonsoft.Json.Linq.JObject root)
        {
            Zenbenia.Json.GJSConvert.To(ref _Id_Haven, root, "ToHolId", false);
            // Both timestamps come from server time at construction, so DtRemove is always
            // MIN_CACHE minutes after DtScout.
            DtScout = CAPlay.server_time;
            DtRemove = CAPlay.server_time.AddMinutes(MIN_CACHE);
            
            Newtonsoft.Json.Linq.JObject jo_pvp_rwd = Zenbenia.Json.GJSConvert.GetObject(root, "PvpReward");
            // When GetObject gives null, CASvr_Attach.Parse returns at once, so property is still
            // an empty attachment rather than null.
            property = new CASvr_Attach(jo_pvp_rwd);


            Newtonsoft.Json.Linq.JArray jar_ships = Zenbenia.Json.GJSConvert.GetArray(root, "Ships");
            if (jar_ships != null)
            {
                for (int i = 0, i_ship = jar_ships.Count; i < i_ship; i++)
                {
                    Newtonsoft.Json.Linq.JToken j_ship = jar_ships[i];
                    string s_Tid = Zenbenia.Json.GJSConvert.ToString(j_ship, "Tid");
                    
                    CACFG_Ship ship = CACFG_Ship.Get(s_Tid);
                    // A ship whose Tid has no config is dropped, but a missing cannon config still
                    // keeps the ship, with canon set to whatever Get returns.
                    if (ship == null) continue;

                    string s_Canon = Zenbenia.Json.GJSConvert.ToString(j_ship, "CanonTid");
                    bool bisInActAway = Zenbenia.Json.GJSConvert.ToBoolean(j_ship, "IsInActAway", false);
                    
                    CACFG_Item_Canon cfg_canon = CACFG_Item_Canon.Get(s_Canon);
                    list_ship.Add(new Ship(ship, cfg_canon, bisInActAway));
                    
                }
            }


            Newtonsoft.Json.Linq.JArray jar_agents = Zenbenia.Json.GJSConvert.GetArray(root, "Agents");
            if (jar_agents != null)
            {
                for (int i = 0, i_agent = jar_agents.Count; i < i_agent; i++)
                {
                    Newtonsoft.Json.Linq.JToken j_agent = jar_agents[i];
                    string s_Tid = Zenbenia.Json.GJSConvert.ToString(j_agent, "Tid");
                    CACFG_Agent cfg_agent = CACFG_Agent.Get(s_Tid);
                    if (cfg_agent == null) continue;
                    
                    bool bisInActAway = Zenbenia.Json.GJSConvert.ToBoolean(j_agent, "IsInActAway", false);

                    int i_Lv = Zenbenia.Json.GJSConvert.To<int>(j_agent, "Level");

                    // 장비
                    List<CAUO_Item_Equip> arr_item = new List<CAUO_Item_Equip>();
                    Newtonsoft.Json.Linq.JArray jar_items = Zenbenia.Json.GJSConvert.GetArray(j_agent, "Items");
                    if (jar_items != null)
                    {
                        for (int j = 0, i_item = jar_items.Count; j < i_item; j++)
                        {
                            Newtonsoft.Json.Linq.JToken j_item = jar_items[j];
                            string Tid = Zenbenia.Json.GJSConvert.To<string>(j_item, "Tid");
                            // Items are created from their Tid and only equipment is kept; the
                            // haven id is set to 0 and the item is added before SetFromServerJS
                            // fills it, and since the list holds the same object the later fill
                            // shows through the list.
                            CAUO_Item item = CAUO_Item.NewWith(Tid);
                            if (item == null) continue;
                            if (!(item is CAUO_Item_Equip)) continue;

                            item.Id_Haven = 0;
                            arr_item.Add((CAUO_Item_Equip)item);
                            item.SetFromServerJS(j_item, null);
                        }
                    }

                    list_agent.Add(new Agent(cfg_agent, arr_item, bisInActAway, i_Lv));
                }
            }

            Newtonsoft.Json.Linq.JArray jar_builds = Zenbenia.Json.GJSConvert.GetArray(root, "Buildings");
            if (jar_builds != null)
            {
                for (int i = 0, i_build = jar_builds.Count; i < i_build; i++)
                {
                    Newtonsoft.Json.Linq.JToken j_build = jar_builds[i];
                    string s_Tid = Zenbenia.Json.GJSConvert.ToString(j_build, "Tid");
                    CACFG_Building build = CACFG_Building.Get(s_Tid);
                    if (build == null) continue;
                    list_build.Add(new Build(build));
                }
            }

            // HavenView is searched anywhere in the tree rather than only at the root, and view
            // stays a fresh default when none is found.
            Newtonsoft.Json.Linq.JObject jo_havenview = Zenbenia.Json.GJSConvert.FirstObjectInTree(root, "HavenView");
            if (jo_havenview != null)
            {
                view.Parse(jo_havenview);
            }

            // Results without a positive haven id are not cached; a second scout of the same haven
            // adds another entry rather than replacing the first.
            if (Id_Haven > 0)
                __cache.Add(this);
        }

        public static List<CASD_WarScoutResult> __cache = new List<CASD_WarScoutResult>();

        public static CASD_WarScoutResult GetFromCache(long l_id_haven)
        {
            // Pruning happens only here, on each lookup: entries whose DtRemove is before server
            // time are removed, then Find returns the earliest-added match or null.
            __cache.RemoveAll(wsr => wsr.DtRemove < CAPlay.server_time);

            return __cache.Find(wsr => wsr.Id_Haven == l_id_haven);
        }

        public long Id_Haven { get { return _Id_Haven; } }
    }
}
