/*
 * Turns a JSON list of tids into a deduplicated array that also holds each new tid's group tid
 * from CACFG_AgentGroup, placed right after it.
 */
using System.Collections.Generic;
using CA.Act;
using Zenbenia;
using Zenbenia.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
namespace CA.GActData
{
	public static class GADUtil
	{
		public static string[] ParseTids(JToken jt)
		{
			List<string> tids = new List<string>();
			if (jt != null)
			{
				string[] ss = GJSConvert.ToStringArray(jt);
				if (ss != null)
				{
					for (int i = 0, i_len = ss.Length; i < i_len; i++)
					{
						string s = ss[i];
						if (string.IsNullOrEmpty(s))
						{
							continue;
						}

						// A repeat is skipped before its group lookup; e.g. ["a","a",""] with "a"
						// in group "g" yields ["a","g"], and an empty result becomes null.
						if (tids.IndexOf(s) >= 0)
						{
							continue;
						}
						tids.Add(s);

						string tid_group = CACFG_AgentGroup.GetGroupTid(s);
						if (string.IsNullOrEmpty(tid_group))
						{
							continue;
						}
						if (tids.IndexOf(tid_group) >= 0)
						{
							continue;
						}
						tids.Add(tid_group);							
					}
				}
			}
			return tids.Count > 0 ? tids.ToArray() : null;
		}
	}
}
