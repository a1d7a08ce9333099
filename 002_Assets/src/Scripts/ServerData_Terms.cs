/*
 * Stores the terms, privacy and cash terms strings read from the version token's Tos, Top and Toc
 * keys; InitClass must run before the properties hold values.
 */
namespace CA.Service
{
    public static class CASvr_Terms
    {
        public static string url_terms { get; private set; }
        public static string url_privacy { get; private set; }
        public static string url_terms_cash { get; private set; }
        
        public static void InitClass(Newtonsoft.Json.Linq.JToken jo_Version)
        {
            url_terms = Zenbenia.Json.GJSConvert.ToString(jo_Version, "Tos");
            url_privacy = Zenbenia.Json.GJSConvert.ToString(jo_Version, "Top");
            url_terms_cash = Zenbenia.Json.GJSConvert.ToString(jo_Version, "Toc");
        }
    }
}
