/*
 * Row for one raid entry. Set stores the raid data, and SetContents writes the "Tier.N - Name"
 * title, the orbit icon and the finder's name. Update rewrites the remaining time every frame
 * while the row is in view.
 */
using System.Text;
using UnityEngine;
using Zenbenia;
using Zenbenia.Unity;
using Zenbenia.Unity.IO;
using CA.App;
using CA.ServerData;

namespace CA.UI
{
	public class FriendLineRaid : SelectorLine
	{
		public const string PREFAB = "Scenes/Sim/Pop/sub/FriendLineRaid";

		public CAButton btn;
		public UILabel lb_name_raid;
		public UILabel lb_name_finder;
		public UILabel lb_remain_time;
		public UITexture tx_icon;

		public CA.ServerData.CASD_Raid data;

		#region properties
		public override bool isSelected { 
			set {
			}
		}
		#endregion

		public override void Awake()
		{
			base.Awake ();

			// The button's tween is turned off, and a click is re-dispatched as EVENT_CLICK from
			// the row itself.
			this.btn.DisableButtonTween ();

			this.eventManager.AddEventListener (btn, EVENT_CLICK, delegate(Zenbenia.Unity.GEvent evt) {
				dispatchEvent(EVENT_CLICK);
			});
		}

		public override void SetContents()
		{
			if (this.data == null)
				return;

			// For example, Tier 3 and Name "Gale" give "Tier.3 - Gale".
			this.lb_name_raid.SetText(new StringBuilder().Append("Tier.").Append(data.Tier).Append(" - ").Append(data.Name).ToString());

			CAPlay.rsc.SetTextureFullPath (this.tx_icon, data.PathImgOrbit);

			// A raid with no finder shows a blank finder label.
			if (this.data.finder == null)
				this.lb_name_finder.SetText (string.Empty);
			else
				this.lb_name_finder.SetText (this.data.finder.Name);
		}

		public override void Update ()
		{
			base.Update ();

			// The countdown is recomputed from server time each frame, so it keeps ticking without
			// another SetContents call.
			if (this._hasView && this.data != null) {
				int iRemain = CAPlay.GetRemainSecServerTime (this.data.ExpireDt);
				this.lb_remain_time.SetText (CAG.FormatTimeSimple (iRemain));
			}
				
		}

		public void Set(CA.ServerData.CASD_Raid rd)
		{
			this.data = rd;
		}


	}
	
}
