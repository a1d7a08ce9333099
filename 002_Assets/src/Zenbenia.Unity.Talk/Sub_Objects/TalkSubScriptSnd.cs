/*
 * Reads a sound command after the base fields: the file attribute, and a volume for which 1 is
 * passed to the converter as the fallback.
 */
using System.Xml;

namespace Zenbenia.Unity.Talk
{
	/// <summary>
	/// TalkSubScriptSnd = 　[snd]　
	/// </summary>
	public class TalkSubScriptSnd : TalkSubScript
	{
		public string file;
		public float volume;

		protected override void init(XmlNode tx)
		{
			base.init (tx);
			
			this.file = Zenbenia.Xml.GXMLConvert.ToString (tx, "file");
			this.volume = Zenbenia.Xml.GXMLConvert.ToFloat (tx, "volume", 1);
		}
	}
}
