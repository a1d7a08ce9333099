/*
 * Uses the same loading, caching and random-pick scheme as the agent dialogs, but for gladia.
 * Files live under Texts/GladiaDialog and are keyed directly by the gladia's Tid, and only the
 * VIEW and GET kinds are recognized. GetText goes through GetDialog, which caches one instance per
 * Tid, then Get picks a line and Convert fills the placeholders.
 */
namespace CA.Texts
{
    using System.Collections.Generic;
    using Zenbenia.Json;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    public class CAD_DialogGladia
    {
        public enum TYPE
        {
            NONE,
            VIEW,
            GET,
        }
        public struct TextSet
        {
            public TYPE type;
            public string text;
        }
        /// <summary>
        /// One entry per Tid, kept even when no file exists, until Clear runs.
        /// </summary>
        private static List<CAD_DialogGladia> __cache = new List<CAD_DialogGladia>();
        public static void Clear()
        {
            if(__cache != null)
            {
                __cache.Clear();
            }
        }
        public static CAD_DialogGladia GetDialog(string s_tid)
        {
            CAD_DialogGladia da = __cache.Find(cda => cda.tid == s_tid);
            if(da == null)
            {
                da = new CAD_DialogGladia(s_tid);
                __cache.Add(da);
            }
            return da;
        }
        public static string GetText(TYPE t, CAUO_Gladia gd)
        {
            if(gd == null)
            {
                return string.Empty;
            }
            // Unlike the agent dialogs, the key is the gladia's own Tid.
            CAD_DialogGladia da = GetDialog(gd.Tid);
            if(da == null)
            {
                return string.Empty;
            }
            return da.Get(t, gd);
        }
        public readonly string tid;
        public List<TextSet> texts = new List<TextSet>();
        /// <summary>
        /// The parameter is stored as tid; filepath uses it, so it must be set before the file
        /// check.
        /// </summary>
        public CAD_DialogGladia(string s_agentTid)
        {
            tid = s_agentTid;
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
                return string.Format("{0}/Texts/GladiaDialog/{1}.json", CAPath.data_path, tid);
            }
        }
        public void Parse(string s)
        {
            try
            {
                // Any exception here is swallowed, keeping whatever entries were added before it.
                JObject js = (JObject)JsonConvert.DeserializeObject(s);
                texts = new List<TextSet>();
                JArray ja = js.GetArray("dialogs");
                for (int i = 0, iEnd = (ja.Count); i < iEnd; ++i)
                {
                    JObject j = ja[i].GetObject();
                    TextSet ts = new TextSet();
                    // Entries of any kind but view or get are stored as NONE, so requests for VIEW
                    // or GET never return them.
                    ts.type = GetType(j.ToString("type"));
                    j.To(ref ts.text, "text", true);
                    texts.Add(ts);
                }
            }
            catch
            {
            }
        }
        public string Get(TYPE t, CAUO_Gladia gd)
        {
            List<TextSet> cs = texts.FindAll(tt => tt.type == t);
            if(cs.Count <= 0)
            {
                return string.Empty;
            }
            else
            {
                // A type with no lines gives an empty string; otherwise each matching line is
                // equally likely.
                return Convert(cs[CAPlay.random.Next(cs.Count)].text, gd);
            }
        }
        public static string Convert(string s, CAUO_Gladia gd)
        {
            // %USER% becomes the player's name and %NAME% the gladia's Name, in that order.
            return s.Replace("%USER%", CAPlay.user.Name).Replace("%NAME%", gd.Name);
        }
        public static TYPE GetType(string s)
        {
            switch(s)
            {
                case "view":
                    {
                        return TYPE.VIEW;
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
