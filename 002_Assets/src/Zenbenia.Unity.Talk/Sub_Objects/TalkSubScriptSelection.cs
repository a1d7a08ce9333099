/*
 * Reads a selection command after the base fields: a title, plus one entry for each script_select
 * child element, kept in two parallel arrays.
 */
using System.Collections.Generic;
using System.Xml;
using Zenbenia.Xml;

namespace Zenbenia.Unity.Talk
{
	public class TalkSubScriptSelection : TalkSubScript
	{
		public string title;
		public int count;
		public string[] select_texts;
		public int[] indexs;

		protected override void init(XmlNode tx)
		{
			base.init (tx);

			this.title = GXMLConvert.ToString (tx, "title");
			List<XmlNode> selects = GXMLConvert.SelectNodes (tx, "script_select");
			this.count = selects.Count;
			// select_texts and indexs are parallel arrays sized to the child count, so text i
			// pairs with index i; with no children both arrays are empty.
			this.select_texts = new string[this.count];
			this.indexs = new int[this.count];

			for (int i = 0; i < this.count; ++i) {
				XmlNode node = selects[i];
				string selection_text = GXMLConvert.GetNodeValue (node);
				int selection_idx = GXMLConvert.ToInt32 (node, "index");
				this.select_texts[i] = selection_text;
				this.indexs[i] = selection_idx;
			}
		}
	}
}
