/*
 * Loads per-agent dialog lines from JSON files under the data path and picks a random line of a
 * requested kind, with placeholders filled in. GetText maps an agent to a dialog key, and
 * GetDialog returns a cached instance or creates one; the constructor reads and parses the file if
 * it exists. Get then filters lines by TYPE and Convert substitutes names. The static cache
 * persists across calls until Clear empties it.
 */
namespace CA.Texts
{
    using System.Collections.Generic;
    using Zenbenia.Json;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    public class CAD_DialogAgent
    {
        public enum TYPE
        {
            NONE,
            ORDER,
            ORDER_HURT,
            VIEW,
            VIEW_HURT,
            LEVEL_UP,
            UPGRADE,
            ADD_SLOT,
            ADD_STAT,
            GET,
        }
        public struct TextSet
        {
            public TYPE type;
            public string text;
        }
        /// <summary>
        /// Searched linearly by AgentTid. An entry is added even when its file is missing, leaving
        /// it with no texts, and it is never reloaded until Clear runs.
        /// </summary>
        private static List<CAD_DialogAgent> __cache = new List<CAD_DialogAgent>();
        public static void Clear()
        {
            if(__cache != null)
            {
                __cache.Clear();
            }
        }
        public static CAD_DialogAgent GetDialog(string AgentTid)
        {
            CAD_DialogAgent da = __cache.Find(cda => cda.AgentTid == AgentTid);
            if(da == null)
            {
                da = new CAD_DialogAgent(AgentTid);
                __cache.Add(da);
            }
            return da;
        }
        public static string GetText(TYPE t, CAUO_Agent ag)
        {
            if(ag == null)
            {
                return string.Empty;
            }
            // The dialog key is the Tid that CACFG_AgentGroup.GetFirstAgentTid returns for the
            // agent's GroupTid, not the agent's own Tid, so agents mapped to the same Tid share
            // one file.
            string AgentTid = CACFG_AgentGroup.GetFirstAgentTid(ag.config.GroupTid);
            CAD_DialogAgent da = GetDialog(AgentTid);
            if(da == null)
            {
                return string.Empty;
            }
            return da.Get(t, ag);
        }
        public readonly string AgentTid;
        public List<TextSet> texts = new List<TextSet>();
        public CAD_DialogAgent(string s_agentTid)
        {
            AgentTid = s_agentTid;
            // A missing file is not an error: texts stays an empty list and every Get returns an
            // empty string.
            if(System.IO.File.Exists(filepath))
            {
                string str = System.IO.File.ReadAllText(filepath);
                Parse(str);
            }
        }
        public string filepath
        {
            get
            {
                return string.Format("{0}/Texts/AgentDialog/{1}.json", CAPath.data_path, AgentTid);
            }
        }
        public void Parse(string s)
        {
            try
            {
                // Expects an object with a "dialogs" array of objects holding "type" and "text".
                // Any exception is caught and discarded, so a failure partway through the array
                // keeps the entries added so far.
                JObject js = (JObject)JsonConvert.DeserializeObject(s);
                texts = new List<TextSet>();
                JArray ja = js.GetArray("dialogs");
                for (int i = 0, iEnd = (ja.Count); i < iEnd; ++i)
                {
                    JObject j = ja[i].GetObject();
                    TextSet ts = new TextSet();
                    // Unrecognized type strings become NONE and are still stored.
                    ts.type = GetType(j.ToString("type"));
                    j.To(ref ts.text, "text", true);
                    texts.Add(ts);
                }
            }
            catch
            {
            }
        }
        public string Get(TYPE t, CAUO_Agent ag)
        {
            List<TextSet> cs = texts.FindAll(tt => tt.type == t);
            if(cs.Count <= 0)
            {
                return string.Empty;
            }
            else
            {
                // Next(count) yields an index from 0 to count-1, so with three matching lines
                // Next(3) gives each an equal chance.
                return Convert(cs[CAPlay.random.Next(cs.Count)].text, ag);
            }
        }
        public static string Convert(string s, CAUO_Agent ag)
        {
            // %USER% is replaced with the player's name first, then %NAME% with the agent's
            // NameAgent; every occurrence is replaced.
            return s.Replace("%USER%", CAPlay.user.Name).Replace("%NAME%", ag.NameAgent);
        }
        public static TYPE GetType(string s)
        {
            switch(s)
            {
                case "order":
                    {
                        return TYPE.ORDER;
                    }
                case "order_hurt":
                    {
                        return TYPE.ORDER_HURT;
                    }
                case "view":
                    {
                        return TYPE.VIEW;
                    }
                case "view_hurt":
                    {
                        return TYPE.VIEW_HURT;
                    }
                case "lv_up":
                    {
                        return TYPE.LEVEL_UP;
                    }
                case "upgrade":
                    {
                        return TYPE.UPGRADE;
                    }
                case "add_slot":
                    {
                        return TYPE.ADD_SLOT;
                    }
                case "add_stat":
                    {
                        return TYPE.ADD_STAT;
                    }
                case "get":
                    {
                        return TYPE.GET;
                    }
                default:
                    {
                        return TYPE.NONE;
                    }
            }
        }
    }
}
