/*
 * Reads isSkipable as an integer, so any value above zero means skippable, and 0 or a negative
 * value means not skippable.
 */
using System.Xml;
using Zenbenia.Xml;

namespace Zenbenia.Unity.Talk
{
	public class TalkSubScriptSetSkipable : TalkSubScript
	{
		public bool isSkipable;

		protected override void init(XmlNode tx)
		{
			base.init (tx);

			this.isSkipable = GXMLConvert.ToInt32(tx, "isSkipable") > 0;
		}
	}
}
