/*
 * Reads the file attribute of a movie talk command after the base fields.
 */
using System.Xml;

namespace Zenbenia.Unity.Talk
{
	public class TalkSubScriptMovie : TalkSubScript
	{
		public string file;

		protected override void init(XmlNode tx)
		{
			base.init (tx);
			
			this.file = Zenbenia.Xml.GXMLConvert.ToString (tx, "file");
		}
	}
}
