/*
 * Base row for the friend lists, showing a user's name, an optional thumbnail and how long ago
 * they were last seen. Set stores the user and SetContents draws it; subclasses add the buttons.
 */
using UnityEngine;
using Zenbenia;
using Zenbenia.Unity;
using CA.App;
using CA.ServerData;

namespace CA.UI
{
	public class FriendLine : SelectorLine
	{
		public UILabel lb_name;
		public UILabel lb_lastdt;
		public UITexture tx_icon;

		public CAUserSimple data;

		#region properties
		/// <summary>
		/// Selection has no visual effect on friend rows.
		/// </summary>
		public override bool isSelected { 
			set {
			}
		}
		#endregion

		public void Set(CAUserSimple us)
		{
			this.data = us;
		}

		public override void SetContents()
		{
			if (this.data == null)
				return;

			if (this.data.hasRepreAgent) {
				CAPlay.rsc.SetTextureFullPath (this.tx_icon, this.data.ImgPathThumb);
			}
			this.lb_name.SetText (data.Name);
			// Whole days are truncated, so 1.9 days shows as 1. Less than a day, or a LastDt ahead
			// of server time, gives 0 or less and shows the "today" text.
			int iDay = (int)(CAPlay.server_time - data.LastDt).TotalDays;
			string s = iDay <= 0 ? CAText.Get ("TXT_TODAY") : CAText.Get ("TXT_DAY_BEFORE", iDay);
			this.lb_lastdt.SetText (s);
		}


	}
	
}
