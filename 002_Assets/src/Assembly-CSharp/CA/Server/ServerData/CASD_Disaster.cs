using System.Collections.Generic;

using CA;
using Zenbenia.Json;
using Newtonsoft.Json.Linq;

namespace CA.ServerData
{
	/// <summary>
	/// 턴 사이에 해븐에 일어난 재해. Effect 는 스파인 효과 경로, Scale 은 효과 크기,
	/// "Results":[{"X":0,"Y":0}, ..] 는 재해가 떨어진 필드 좌표.
	/// </summary>
	public class CASD_Disaster
	{
		public class DisasterResult
		{
			public int X;
			public int Y;

			public DisasterResult(JToken tx)
			{
				GJSConvert.To(ref X, tx, "X", false);
				GJSConvert.To(ref Y, tx, "Y", false);
			}
		}

		public string Tid;
		public string Effect;
		public float Scale = 1f;
		public List<DisasterResult> results = new List<DisasterResult>();

		public CASD_Disaster(JToken tx)
		{
			GJSConvert.To(ref Tid, tx, "Tid", false);
			GJSConvert.To(ref Effect, tx, "Effect", false);
			GJSConvert.To(ref Scale, tx, "Scale", false);
			JArray jar_result = GJSConvert.GetArray(tx, "Results");
			if (jar_result != null)
			{
				for (int i = 0, imax = jar_result.Count; i < imax; i++)
				{
					results.Add(new DisasterResult(jar_result[i]));
				}
			}
		}

		public DisasterResult result_first
		{
			get { return results.Count > 0 ? results[0] : null; }
		}
	}
}
