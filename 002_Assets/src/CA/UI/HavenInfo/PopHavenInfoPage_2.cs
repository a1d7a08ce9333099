/*
 * Shows one haven's resource figures on an info page: for each of four slots it fills the raw
 * amount, the per-turn refine amount and the current amount. It then passes the raw and current
 * sums, with their limits, to SetTextHavenStatus. It redraws only when the haven it receives, or
 * looks up by Id_Haven, matches this page's haven.
 */
using UnityEngine;
using CaGameLib;
using CA;
using CA.LIB;
using CA.UI;
using CA.ServerData;
using CA.App;
using CA.Map;
using Zenbenia;
using Zenbenia.Unity;
using Zenbenia.Unity.Motion;
using Newtonsoft.Json.Linq;

using static Zenbenia.Unity.GMonoBehaviour;

namespace CA.UI.HavenInfo {
	public class PopHavenInfoPage_2 : PopHavenInfoPage {
		public UILabel lb_rsc_raw_per ;
		public UILabel lb_rsc_raw_total ;
		public UILabel lb_rsc_raw_max ;
		public UILabel lb_rsc_per ;
		public UILabel lb_rsc_total ;
		public UILabel lb_rsc_max ;

		public UILabel[] labels_rsc_raw = new UILabel[4] ;
		public UILabel[] labels_rsc_refine_per_turn = new UILabel[4] ;
		public UILabel[] labels_rsc = new UILabel[4] ;
		public PopHavenInfoPage_2() {
		}

		public override void OnChangeHaven(GEvent ev = null) {
			CAHaven haven = ev != null ? ev.GetValue<CAHaven>() : CAPlay.GetHaven(Id_Haven) ;
			if ( haven == null || haven.Id != Id_Haven ) {
				return ;
			}

			// The fixed bound of 4 matches the four-element label arrays, and every entry is used
			// without a null check, so all three arrays need all four labels assigned.
			for ( int i = 0 ; i < 4 ; i++ ) {
				this.labels_rsc_raw[i].SetText(haven.rsc_Raw.GetAt(i)) ;
				this.labels_rsc_refine_per_turn[i].SetText(haven.rsc_refine_per_turn.GetAt(i)) ;
				this.labels_rsc[i].SetText(haven.rsc.GetAt(i)) ;
			}
			SetTextHavenStatus(this.lb_rsc_raw_total, this.lb_rsc_raw_max, this.lb_rsc_raw_per, haven.rsc_Raw.sum, haven.limit_rscRaw, 0.8, Color.white) ;
			SetTextHavenStatus(this.lb_rsc_total, this.lb_rsc_max, this.lb_rsc_per, haven.rsc.sum, haven.limit_rsc, 0.8, Color.white) ;

			ProcAppearAnimate(true) ;
		}
	}
}
