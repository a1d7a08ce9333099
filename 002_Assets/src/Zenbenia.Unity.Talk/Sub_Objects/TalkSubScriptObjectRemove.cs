/*
 * Reads an object-remove command after the base fields: the target name with surrounding
 * whitespace trimmed, and a speed.
 */
using System;
using System.Xml;
using UnityEngine;

namespace Zenbenia.Unity.Talk
{
	/// <summary>
	/// TalkSubScriptObjectRemove = 　[object_remove]　隠す
	/// </summary>
	public class TalkSubScriptObjectRemove : TalkSubScript
	{
		public string name;
		public float speed;

		protected override void init(XmlNode tx)
		{
			base.init (tx);
			
			this.name = Zenbenia.Xml.GXMLConvert.ToString (tx, "name");
			this.speed = Zenbenia.Xml.GXMLConvert.ToFloat (tx, "speed", 0);
			// default
			if (!Zenbenia.Xml.GXMLConvert.HasAttrib (tx, "speed")) {
				speed = 0.1f;
			}

			// Trim only when a name was read, since name can be null here.
			if (this.name != null) {
				this.name = this.name.Trim();
			}
		}
	}
}
