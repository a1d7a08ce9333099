/*
 * Reads the integer index attribute of a reserve-index command after the base fields.
 */
using System.Xml;

namespace Zenbenia.Unity.Talk
{
	public class TalkSubScriptReserveIDX : TalkSubScript
	{
		public int index;

		protected override void init(XmlNode tx)
		{
			base.init (tx);
			
			this.index = Zenbenia.Xml.GXMLConvert.ToInt32 (tx, "index");
		}
	}
}
