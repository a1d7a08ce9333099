/*
 * Reads a set command that names an object and gives any subset of x, y, alpha, scaleX, scaleY,
 * rotation and visible. Each value has a has_ flag that records whether its attribute appeared. A
 * consumer can therefore apply only the properties that were given and leave the others unchanged.
 */
using System;
using System.Xml;

namespace Zenbenia.Unity.Talk
{
	public class TalkSubScriptSet : TalkSubScript
	{
		public string name;
		public int x;
		public int y;
		public float alpha;
		public float scaleX;
		public float scaleY;
		public float rotation;
		public bool visible;

		/// <summary>
		/// Each flag is true only when the matching attribute exists; when it is false, the value
		/// field keeps its type default (0, 0f or false), not the fallback passed to the converter.
		/// </summary>
		public bool has_x;
		public bool has_y;
		public bool has_alpha;
		public bool has_scaleX;
		public bool has_scaleY;
		public bool has_rotation;
		public bool has_visible;

		protected override void init(XmlNode tx)
		{
			base.init (tx);

			this.name = Zenbenia.Xml.GXMLConvert.ToString (tx, "name");
			this.has_x = Zenbenia.Xml.GXMLConvert.HasAttrib (tx, "x");
			if (this.has_x) {
				this.x = Zenbenia.Xml.GXMLConvert.ToInt32 (tx, "x");
			}
			this.has_y = Zenbenia.Xml.GXMLConvert.HasAttrib (tx, "y");
			if (this.has_y) {
				this.y = Zenbenia.Xml.GXMLConvert.ToInt32 (tx, "y");
			}
			this.has_alpha = Zenbenia.Xml.GXMLConvert.HasAttrib (tx, "alpha");
			if (this.has_alpha) {
				this.alpha = Zenbenia.Xml.GXMLConvert.ToFloat (tx, "alpha", 1.0f);
			}
			this.has_scaleX = Zenbenia.Xml.GXMLConvert.HasAttrib (tx, "scaleX");
			if (this.has_scaleX) {
				this.scaleX = Zenbenia.Xml.GXMLConvert.ToFloat (tx, "scaleX", 1.0f);
			}
			this.has_scaleY = Zenbenia.Xml.GXMLConvert.HasAttrib (tx, "scaleY");
			if (this.has_scaleY) {
				this.scaleY = Zenbenia.Xml.GXMLConvert.ToFloat (tx, "scaleY", 1.0f);
			}
			this.has_rotation = Zenbenia.Xml.GXMLConvert.HasAttrib (tx, "rotation");
			if (this.has_rotation) {
				this.rotation = Zenbenia.Xml.GXMLConvert.ToFloat (tx, "rotation", 0);
			}
			this.has_visible = Zenbenia.Xml.GXMLConvert.HasAttrib (tx, "visible");
			if (this.has_visible) {
				this.visible = Zenbenia.Xml.GXMLConvert.ToBoolean (tx, "visible", true);
			}

			// The name is trimmed last, and only when a name was read, since it can be null here.
			if (this.name != null) {
				this.name = this.name.Trim();
			}
		}
	}
}
