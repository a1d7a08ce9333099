/*
 * Holds passive definitions loaded from JSON arrays in a static list and finds them by tid.
 * InitClass either builds the list fresh or, with bReset false, appends a further array to it;
 * DisposeClass clears it, and GAOPassive.Create looks definitions up through Get.
 */
using System.Collections.Generic;
using CA.Act;
using Zenbenia.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
namespace CA.GActData
{
	public class GADPassive : GADFactor
	{
		static List<GADPassive> __data;
		public readonly string tid;
		public readonly bool is_unique;
		public readonly string[] sub_tids;

		public GADPassive(JToken jt)
			: base(jt)
		{
			GJSConvert.To(ref this.tid, jt, "tid");
			GJSConvert.To(ref this.is_unique, jt, "is_unique");
			GJSConvert.ToArray(ref this.sub_tids, jt, "sub_tids");
		}//ctor end

		public static bool HAS_INITED
		{
			get
			{
				return GADPassive.__data != null;
			}
		}

		public static void InitClass(JToken jt, bool bReset)
		{
			// With bReset false the entries are appended, which needs a list from an earlier reset
			// call.
			if (bReset)
			{
				GADPassive.__data = new List<GADPassive>();
			}
			if (jt == null || jt.Type != JTokenType.Array)
			{
				return;
			}
			var jar = (JArray)jt;
			for (int i = 0, i_len = jar.Count; i < i_len; i++)
			{
				__data.Add(new GADPassive(jar[i]));
			}
		}

		public static void DisposeClass()
		{
			if (GADPassive.__data != null)
			{
				GADPassive.__data.Clear();
			}
			GADPassive.__data = null;
		}

		public static GADPassive Get(string tid)
		{
			if (GADPassive.__data == null)
			{
				return null;
			}
			// Returns the first match, so when appended arrays repeat a tid the earlier entry
			// wins.
			return GADPassive.__data.Find(delegate (GADPassive bf) { return bf.tid == tid; });
		}

		public static List<string> GetListAll()
		{
			List<string> list = new List<string>();
			// Iterates the list without a null check, so it must follow InitClass.
			foreach (var ps in GADPassive.__data)
			{
				list.Add(ps.tid);
			}
			return list;
		}
	}
}
