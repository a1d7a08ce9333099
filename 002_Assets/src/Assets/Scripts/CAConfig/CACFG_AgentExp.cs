/*
 * Holds the agent level thresholds from the "agent_exp" array in two forms: a list sorted by level
 * and a map from level to exp. From these it turns an exp total into a level and into a progress
 * fraction toward the next level.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Zenbenia.Json;

namespace CA
{
	public static class CACFG_AgentExp
	{
		// table
		public static List<ExpRow>	list	= new List<ExpRow>();
		public static Dic<int, long>dic		= new Dic<int, long>();
		public class ExpRow
		{
			public readonly int Lv;
			public readonly long Exp;
			public ExpRow(int i_lv, long l_exp) { Lv=i_lv; Exp=l_exp; }
		}

		/// <summary>
		/// Scans the sorted list and keeps the last level whose threshold exp has been reached,
		/// returning 1 below the first threshold or when the list is empty; for example, Lv2=100,
		/// Lv3=300 and exp 150 give 2.
		/// </summary>
		public static int GetLv(long exp)
		{
			int lv = 1;
			for (int i=0, n=list.Count; i<n; ++i)
			{
				if (exp < list[i].Exp) break;
				lv = list[i].Lv;
			}
			return lv;
		}
		public static float GetExpRate(long exp)
		{
			int lv_now = GetLv(exp);
			int lv_next = lv_now + 1;
			long tot_exp = 0;
			if (lv_now > 1 && dic.ContainsKey(lv_now)) tot_exp = dic[lv_now];
			long to_exp = exp;
			if (dic.ContainsKey(lv_next)) to_exp = dic[lv_next];

			// With the same thresholds, exp 150 gives (150-100)/(300-100)=0.25. At the top level
			// to_exp is exp itself, so the rate is 1, or 0 when exp equals that level's threshold.
			return to_exp - tot_exp == 0 ? 0 : Math.Max(0f, Math.Min(1f, (float)((double)(exp - tot_exp) / (double)(to_exp - tot_exp))));
		}
		public static void InitClass(JToken root)
		{
			JArray arr = GJSConvert.GetArray(root, "agent_exp");
			if (null == arr) return;
			for (int i=0, n=arr.Count; i<n; ++i)
			{
				JToken tx = arr[i];
				int Lv = GJSConvert.ToInt32(tx, "Lv");
				long Exp = GJSConvert.ToInt64(tx, "Exp");

				// add to list
				if (null == list.Find(r=>r.Lv==Lv)) list.Add(new ExpRow(Lv, Exp));

				// add to DICTIONARY
				if (!dic.ContainsKey(Lv)) dic.Add(Lv, Exp);
			}

			// sort by lv
			list.Sort((s1, s2)=>{ return s1.Lv.CompareTo(s2.Lv); });
		}
	}
}
