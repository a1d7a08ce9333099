/*
 * Loads trader graphic rows from the "grp_trader" JSON node. Each row has a body image, a set of
 * face images keyed by code, and a set of speech lines tagged with a case and a face code.
 * GetSpeech picks a random line for a case, and that line's code_face can then be passed to
 * GetFace to find the matching face image. Rows are keyed by CdGrpTrader, and Get returns null
 * until InitClass has run.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Zenbenia.Json;
using Zenbenia.Util;

namespace CA.Graphic
{
	public class CACFG_Grp_Trader : IGJSTableKey<long>
	{
		public static CACFG_Table_Grp_Trader	table;
		public readonly long					CdGrpTrader;
		public readonly string					Name;
		public readonly string					FileBody;
		public readonly List<Face>				face_set	= new List<Face>();
		public readonly List<Speech>			speech_set	= new List<Speech>();

		public CACFG_Grp_Trader(JToken tx)
		{
			GJSConvert.To(ref CdGrpTrader, tx, "CdGrpTrader", true);
			GJSConvert.To(ref Name, tx, "Name", true);
			GJSConvert.To(ref FileBody, tx, "_FileBody", true);

			face_set = new List<Face>();
			// Faces and speeches come from the nested "_FaceSet{" and "_SpeechSet{" arrays; when
			// an array is missing, its list stays empty.
			JArray arr_face = GJSConvert.GetArray(tx, "_FaceSet{");
			if (null != arr_face)
				for (int i=0, n=arr_face.Count; i<n; ++i) face_set.Add(new Face(arr_face[i]));
			JArray arr_speech = GJSConvert.GetArray(tx, "_SpeechSet{");
			if (null != arr_speech)
				for (int i=0, n=arr_speech.Count; i<n; ++i) speech_set.Add(new Speech(arr_speech[i]));
		}

		public static void InitClass(JToken root)
		{
			table = new CACFG_Table_Grp_Trader();
			table.Init(root);
		}
		public static CACFG_Grp_Trader Get(long cd)
		{
			return null == table ? null : table.GetRow(cd);
		}
		public long tableKey { get { return CdGrpTrader; } }

		public enum SPEECH_CASE { hello, buy, sell, buy_failed, no_stock, sell_failed, no_want, exit };
		public Speech GetSpeech(SPEECH_CASE scase)
		{
			List<Speech> list = speech_set.FindAll(s=>s.speech_case == scase);
			// Returns null when no line has that case; otherwise each call picks one line at
			// random using a new System.Random.
			return list.Count > 0 ? list[new System.Random().Next(list.Count)] : null;
		}
		/// <summary>
		/// Returns the first face with a matching code, or null when there is none.
		/// </summary>
		public Face GetFace(string cd_face) { return face_set.Find(fs=>fs.code_face == cd_face); }
		public class Face
		{
			public string	code_face;
			public int		x;
			public int		y;
			public string	file;

			public Face(JToken tx)
			{
				GJSConvert.To(ref code_face, tx, "code_face", true);
				GJSConvert.To(ref x, tx, "x", true);
				GJSConvert.To(ref y, tx, "y", true);
				GJSConvert.To(ref file, tx, "file", true);
			}
		}
		public class Speech
		{
			public SPEECH_CASE	speech_case;
			public string		code_face;
			public string		text;

			public Speech(JToken tx)
			{
				string s = string.Empty;
				GJSConvert.To(ref s, tx, "case", true);
				// Case strings must match exactly. An unknown or missing case leaves speech_case
				// at the enum default, hello, because it is the first member.
				switch (s)
				{
				case "hello":		speech_case=SPEECH_CASE.hello;		break;
				case "buy":			speech_case=SPEECH_CASE.buy;		break;
				case "sell":		speech_case=SPEECH_CASE.sell;		break;
				case "no_stock":	speech_case=SPEECH_CASE.no_stock;	break;
				case "buy_failed":	speech_case=SPEECH_CASE.buy_failed;	break;
				case "sell_failed":	speech_case=SPEECH_CASE.sell_failed;break;
				case "no_want":		speech_case=SPEECH_CASE.no_want;	break;
				case "exit":		speech_case=SPEECH_CASE.exit;		break;
				}
				GJSConvert.To(ref code_face, tx, "code_face", true);
				GJSConvert.To(ref text, tx, "text", true);
				
			}
		}

		public class CACFG_Table_Grp_Trader : GJSTable<CACFG_Grp_Trader, long>
		{
			public CACFG_Table_Grp_Trader() {}
			public override string				DEFINE_NODE_NAME() { return "grp_trader"; }
			public override CACFG_Grp_Trader	CreateRow(JToken tx) { return new CACFG_Grp_Trader(tx); }
		}
	}
}
