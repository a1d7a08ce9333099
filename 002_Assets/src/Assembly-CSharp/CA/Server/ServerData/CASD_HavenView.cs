/*
 * Rebuilds a view of another haven from a JSON object: haven Tid, size and a list of placed
 * buildings with hit points.
 */
using System.Collections.Generic;

using CA;
using Zenbenia.Json;
using Newtonsoft.Json.Linq;

namespace CA.ServerData
{
	/// <summary>
	/// 다른 사람 해븐의 모습 (정찰 결과 등) : 해븐 종류, 크기, 건물 배치.
	/// </summary>
	public class CASD_HavenView
	{
		public class Build
		{
			public CACFG_Building config;
			public int x;
			public int y;
			public int Hp;
			public int MaxHp;
		}

		public string HavenTid = CACFG_Haven.TID_DEFAULT;
		public int Size;
		public List<Build> builds = new List<Build>();

		public CASD_HavenView()
		{
		}

		public void Parse(JObject jo)
		{
			GJSConvert.To(ref HavenTid, jo, "HavenTid", false);
			GJSConvert.To(ref Size, jo, "Size", false);

			builds.Clear();
			JArray jar_builds = GJSConvert.GetArray(jo, "Buildings");
			if (jar_builds == null)
				return;
			for (int i = 0, imax = jar_builds.Count; i < imax; i++)
			{
				JToken tx = jar_builds[i];
				// Buildings whose Tid has no CACFG_Building config are dropped, so builds can be
				// shorter than the server array.
				CACFG_Building cfg = CACFG_Building.Get(GJSConvert.ToString(tx, "Tid"));
				if (cfg == null)
					continue;
				Build b = new Build();
				b.config = cfg;
				GJSConvert.To(ref b.x, tx, "PositionX", false);
				GJSConvert.To(ref b.y, tx, "PositionY", false);
				b.Hp = cfg.Hp;
				GJSConvert.To(ref b.Hp, tx, "Hp", false);
				// Hp starts at the config value and is then read from the server; MaxHp is the
				// larger of the two, e.g. config 100 and server 120 give 120, server 40 gives 100.
				b.MaxHp = System.Math.Max(b.Hp, cfg.Hp);
				builds.Add(b);
			}
		}
	}
}
