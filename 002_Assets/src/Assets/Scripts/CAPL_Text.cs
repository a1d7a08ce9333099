/*
 * Loads the localized UI strings once. It reads a versioned JSON file in the data folder or, when
 * that file is absent, the bundled resource, which it then tries to copy to that file. Get and Has
 * both trigger loading first; the formatting overloads fill placeholders {0} to {4} in the text
 * found. The language is read only at load time, so changing CAApp.lang afterwards does not reload
 * anything.
 */
using Zenbenia.Json;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.IO;
using UnityEngine;

namespace CA
{
	/// <summary>
	/// 문자열
	/// </summary>
    public class CAText
    {
        /// <summary>
        /// Null until InitClass runs; after that it stays filled for the rest of the session.
        /// </summary>
        private static Dic<string, string> __textsets = null;

        public static string Get(string cd)
        {
            InitClass();
            // A missing code yields an empty string, not an exception, so the formatting overloads
            // also return empty text for unknown codes.
            return __textsets.ContainsKey(cd)?__textsets[cd]:string.Empty;
        }
        public static string Get(string cd, object arg0)
        {
            string arg_0 = arg0 == null ? string.Empty : arg0.ToString();
            return Get(cd).Replace("{0}", arg_0);
        }
        public static string Get(string cd, object arg0, object arg1)
        {
            // Null arguments become empty text; for example, with the text "{0}/{1}", Get(cd,
            // null, 5) returns "/5".
            string arg_0 = arg0 == null ? string.Empty : arg0.ToString();
            string arg_1 = arg1 == null ? string.Empty : arg1.ToString();
            return Get(cd).Replace("{0}", arg_0).Replace("{1}", arg_1);
        }
        public static string Get(string cd, object arg0, object arg1, object arg2)
        {
            string arg_0 = arg0 == null ? string.Empty : arg0.ToString();
            string arg_1 = arg1 == null ? string.Empty : arg1.ToString();
            string arg_2 = arg2 == null ? string.Empty : arg2.ToString();
            return Get(cd).Replace("{0}", arg_0).Replace("{1}", arg_1).Replace("{2}", arg_2);
        }
        public static string Get(string cd, object arg0, object arg1, object arg2, object arg3)
        {
            string arg_0 = arg0 == null ? string.Empty : arg0.ToString();
            string arg_1 = arg1 == null ? string.Empty : arg1.ToString();
            string arg_2 = arg2 == null ? string.Empty : arg2.ToString();
            string arg_3 = arg3 == null ? string.Empty : arg3.ToString();
            return Get(cd).Replace("{0}", arg_0).Replace("{1}", arg_1).Replace("{2}", arg_2).Replace("{3}",arg_3);
        }
        public static string Get(string cd, object arg0, object arg1, object arg2, object arg3, object arg4)
        {
            string arg_0 = arg0 == null ? string.Empty : arg0.ToString();
            string arg_1 = arg1 == null ? string.Empty : arg1.ToString();
            string arg_2 = arg2 == null ? string.Empty : arg2.ToString();
            string arg_3 = arg3 == null ? string.Empty : arg3.ToString();
            string arg_4 = arg4 == null ? string.Empty : arg4.ToString();
            return Get(cd).Replace("{0}", arg_0).Replace("{1}", arg_1).Replace("{2}", arg_2).Replace("{3}", arg_3).Replace("{4}", arg_4);
        }
        public static bool Has(string cd)
        {
            InitClass();
            return __textsets.ContainsKey(cd);
        }

        public static void InitClass()
        {
            if (__textsets == null)
            {
                string text_file = string.Empty;
                string text_file_path = string.Empty;

                if (CAApp.lang == CAApp.Lang.EN)
                {
                    // The file name carries the client build number: VER_CLIENT 1412 gives
                    // ui_text_en_1412.json, so each build looks for its own text file and does not
                    // read files written by other builds.
                    text_file_path = CAPath.GetPathFile("/Texts/ui_text_en_" + CAApp.VER_CLIENT + ".json");
                }
                else
                {
                    text_file_path = CAPath.GetPathFile("/Texts/ui_text_kr_" + CAApp.VER_CLIENT + ".json");
                }

                if (File.Exists(text_file_path)) {
                    text_file = File.ReadAllText(text_file_path);
                } else {

                    string textPath = string.Empty;

                    if (CAApp.lang == CAApp.Lang.EN)
                    {
                        textPath = "text/ui_text_en";
                    }
                    else
                    {
                        textPath = "text/ui_text_kr";
                    }

                    // Reached only when no text file exists for this build and language; the
                    // bundled text asset is read instead.
                    TextAsset text = Resources.Load(textPath) as TextAsset;

                    text_file = text.text;

                    // Caching is best effort: any write failure is swallowed, and the bundled text
                    // is still used for this session.
                    try
                    {
                        File.WriteAllText(text_file_path, text_file);
                    }
                    catch
                    {

                    }
                }
                
                
                __textsets = GetTextSet(text_file);
            }
        }
        

        private static Dic<string, string> GetTextSet(string s_text)
        {
            var v = (JToken)JsonConvert.DeserializeObject(s_text);
            var ja_list = GJSConvert.GetArray(v, "text_set");

            Dic<string, string> dic = new Dic<string, string>();
            for (int i = ja_list.Count - 1; i >= 0; i--)
            {
                string cd = GJSConvert.ToString(ja_list[i], "cd");
                string text = GJSConvert.ToString(ja_list[i], "text");
                dic.Add(cd, text);
            }

            return dic;
        }

        /// <summary>
        /// Chooses a colour tag by comparing the rate with two thresholds; whether v2 is above v1
        /// sets the direction. When the thresholds are equal, the falling branch is taken.
        /// </summary>
        public static string GetTextColorString(float f_rate_item_limit, float v1, float v2, string s_v1 = "[ff9c00]", string s_v2 = "[ff0000]")
        {
			// Rising case: with v1 0.8 and v2 1.0, a rate of 0.9 returns s_v1, 1.0 returns s_v2
			// and 0.5 returns empty. Falling case: with v1 0.3 and v2 0.1, 0.2 returns s_v1 and
			// 0.05 returns s_v2.
			if(v2 > v1)
			{
				return f_rate_item_limit >= v2 ? s_v2 : ( f_rate_item_limit >= v1 ? s_v1 : string.Empty );
			}
			///v2 < v1
			return f_rate_item_limit <= v2 ? s_v2 : (f_rate_item_limit <= v1 ? s_v1 : string.Empty );
		}
    }
}
