/*
 * Holds a map image with its offset and a list of nodes read from server JSON; CASD_AreaInfo.Parse
 * builds one CASD_AreaNode per array element and lets each node read its own fields.
 */
using System.Collections.Generic;

using CA;
using Zenbenia.Json;
using Newtonsoft.Json.Linq;

namespace CA.ServerData
{
	/// <summary>
	/// 지역 지도 (퀘스트/사냥/파견 화면의 지도 이미지와 노드)
	/// 서버 JSON : "AreaImg":{"FileName":"..","X":0,"Y":0}, "AreaNodes":[{"No":1,"X":0,"Y":0,"Type":"..","Link":[2,3],"On":true,"Focus":false}, ..]
	/// </summary>
	public class CASD_AreaInfo
	{
		public string AreaImg_FileName;
		public float AreaImg_X;
		public float AreaImg_Y;
		public List<CASD_AreaNode> AreaNodes = new List<CASD_AreaNode>();

		public CASD_AreaInfo()
		{
		}

		/// <summary>
		/// The image block and the node array are each optional: when "AreaNodes" is missing the
		/// old nodes stay, and only a present array, even an empty one, replaces them.
		/// </summary>
		public void Parse(JToken tx)
		{
			JObject jo_img = GJSConvert.GetObject(tx, "AreaImg");
			if (jo_img != null)
			{
				GJSConvert.To(ref AreaImg_FileName, jo_img, "FileName", true);
				GJSConvert.To(ref AreaImg_X, jo_img, "X", true);
				GJSConvert.To(ref AreaImg_Y, jo_img, "Y", true);
			}

			JArray jar_nodes = GJSConvert.GetArray(tx, "AreaNodes");
			if (jar_nodes != null)
			{
				AreaNodes.Clear();
				for (int i = 0, imax = jar_nodes.Count; i < imax; i++)
				{
					CASD_AreaNode node = new CASD_AreaNode();
					node.Parse(jar_nodes[i]);
					AreaNodes.Add(node);
				}
			}
		}
	}

	/// <summary>
	/// 지역 지도의 노드 하나
	/// </summary>
	public class CASD_AreaNode
	{
		public int No;
		public float X;
		public float Y;
		public string Type;
		/// <summary>
		/// Starts as an empty array so callers can loop over Link without a null check.
		/// </summary>
		public int[] Link = new int[0];
		public bool On;
		public bool Focus;

		public void Parse(JToken tx)
		{
			GJSConvert.To(ref No, tx, "No", true);
			GJSConvert.To(ref X, tx, "X", true);
			GJSConvert.To(ref Y, tx, "Y", true);
			GJSConvert.To(ref Type, tx, "Type", true);
			JArray jar_link = GJSConvert.GetArray(tx, "Link");
			if (jar_link != null)
			{
				// A present "Link" array replaces the old one with a new array of the same length,
				// e.g. [2,3] gives Link.Length 2.
				Link = new int[jar_link.Count];
				for (int i = 0, imax = jar_link.Count; i < imax; i++)
				{
					Link[i] = GJSConvert.ToInt32(jar_link[i]);
				}
			}
			GJSConvert.To(ref On, tx, "On", true);
			GJSConvert.To(ref Focus, tx, "Focus", true);
		}
	}
}
