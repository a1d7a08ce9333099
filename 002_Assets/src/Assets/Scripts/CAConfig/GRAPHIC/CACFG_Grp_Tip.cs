/*
 * Keeps the loading tips from the "grp_loading_tip" node in a list and returns a random tip whose
 * quest and research conditions the current user meets.
 */
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json.Linq;
using Zenbenia.Json;

namespace CA.Graphic
{
	public class CACFG_Grp_Tip
	{
		// table for CLIENT
		static List<CACFG_Grp_Tip> __list = new List<CACFG_Grp_Tip>();

		public readonly string Text;
		public readonly string TidQuest;
		public readonly string TidResearch;
		public readonly bool hasQuest;
		public readonly bool hasResearch;

		public CACFG_Grp_Tip(JToken tx)
		{
			GJSConvert.To(ref Text, tx, "Text", true);
			GJSConvert.To(ref TidQuest, tx, "TidQuest", true);
			GJSConvert.To(ref TidResearch, tx, "TidResearch", true);
			hasQuest	= !string.IsNullOrEmpty(TidQuest);
			hasResearch	= !string.IsNullOrEmpty(TidResearch);
		}
		public static void InitClass(JToken root)
		{
			// add to LIST
			JArray arr = GJSConvert.GetArray(root, "grp_loading_tip");
			// Appends without clearing, so each call adds the tips again.
			if (null != arr)
				for (int i=0, n=arr.Count; i<n; ++i) __list.Add(new CACFG_Grp_Tip(arr[i]));
		}

		// 현재 항목에 맞는 팁을 반환
		public static string GetTip()
		{
			List<CACFG_Grp_Tip> sel_list = __list.FindAll(t=>{
				if (t.hasQuest)
				{	// quest filter
					// A quest tip needs a user who has cleared that quest at least once. With no
					// user, every conditional tip is excluded and only unconditional ones remain.
					if (null == CAPlay.user || 0 >= CAPlay.GetQuestClearCount(t.TidQuest)) return false;
				}
				if (t.hasResearch)
				{	// research filter
					if (null == CAPlay.user || false == CAPlay.user.HasResearch(t.TidResearch)) return false;
				}
				return true;
			});
			// Returns an empty string when no tip qualifies.
			return 0 >= sel_list.Count ? string.Empty : sel_list[CAPlay.random.Next(sel_list.Count)].Text;
		}
	}
}
