/*
 * Groups gallery entries from a JSON array by AgentTid and collects each agent's mail tids; a null
 * array gives an empty list.
 */
using System.Collections.Generic;

namespace CA.Service
{
    public class CASvr_Gallery
    {
        public string AgentTid;
        public List<string> MailTid = new List<string>();

        public readonly CACFG_Agent agent;

        public CASvr_Gallery(string agentTid)
        {
            AgentTid = agentTid;
            agent = CACFG_Agent.Get(agentTid);
        }
        
        public static List<CASvr_Gallery> Parse(Newtonsoft.Json.Linq.JArray jar)
        {
            List<CASvr_Gallery> l = new List<CASvr_Gallery>();
            if (jar == null) return l;

            for (int i = 0, i_list = jar.Count; i < i_list; i++)
            {
                Newtonsoft.Json.Linq.JObject jo_item = Zenbenia.Json.GJSConvert.GetObject(jar[i]);
                if (jo_item == null) continue;
                
                string AgentTid = Zenbenia.Json.GJSConvert.ToString(jo_item, "AgentTid");
                CASvr_Gallery g = l.Find(g2 => g2.AgentTid == AgentTid);

                if (g == null)
                {
                    g = new CASvr_Gallery(AgentTid);
                    // An agent tid with no config is not added, so every later entry with the same
                    // tid is looked up and skipped again.
                    if (g.agent == null) continue;
                    l.Add(g);
                }

                string sTid = Zenbenia.Json.GJSConvert.ToString(jo_item, "MailTid");
                // The group is kept even when this entry has no mail tid, so an agent can appear
                // with an empty MailTid list.
                if (string.IsNullOrEmpty(sTid)) continue;
                
                g.MailTid.Add(sTid);
            }

            return l;
        }
    }
}
