/*
 * Reads a custom talk command after the base fields: the cmd attribute and the element's own inner
 * text.
 */
using System.Xml;
using Zenbenia.Xml;

namespace Zenbenia.Unity.Talk
{
	// 特に意味は持たせていないが、カスタマイズ用に定義しておくことにする.
	public class TalkSubScriptCustom : TalkSubScript
	{
		public string cmd;
		public string text;

		protected override void init(XmlNode tx)
		{
			base.init (tx);
			
			GXMLConvert.To (ref this.cmd, tx, "cmd");
			this.text = GXMLConvert.GetNodeValue (tx); // ex. <custom>テキスト</custom>
		}
	}
}
