/*
 * Loads an XML file from disk and returns its root element. It returns null both when the path
 * does not exist and when reading or parsing throws, so callers must check for null.
 */
using System.IO;
using System.Xml;

namespace Zenbenia.Unity.Xml
{
    /// <summary>
    /// XML ファイルの読み込み
    /// </summary>
    public static class GUnityXML
    {
        /// <summary>
        /// ファイルを読んでルート要素を返す。
        /// ファイルが無い、または XML として読めなければ null。
        /// </summary>
        public static XmlNode Load(string s_path)
        {
            try
            {
                if (!File.Exists(s_path))
                {
                    return null;
                }

                XmlDocument doc = new XmlDocument();
                doc.LoadXml(File.ReadAllText(s_path));
                return doc.DocumentElement;
            }
            catch
            {
                return null;
            }
        }
    }
}
