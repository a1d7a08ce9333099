/*
 * Builds a text table of a haven's buildings and holdings at runtime instead of using fixed
 * labels. On each haven change it first destroys the GameObjects made by the previous build. It
 * then assembles two InfoTextSet groups, each a title plus lines, and hands them to
 * InfoTextSet.WriteToScreen. The objects that call returns are kept for the next teardown. Redraws
 * are skipped unless the haven matches Id_Haven.
 */
using System.Collections.Generic;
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
	public class PopHavenInfoPage_3 : PopHavenInfoPage {
		/// <summary>
		/// Objects created by the last WriteToScreen call; null before the first build and between
		/// teardown and rebuild.
		/// </summary>
		List<GameObject> _list_created ;
		public PopHavenInfoPage_3() {
		}

		public override void OnChangeHaven(GEvent ev = null) {
			CAHaven haven = ev != null ? ev.GetValue<CAHaven>() : CAPlay.GetHaven(Id_Haven) ;
			if ( haven == null || haven.Id != Id_Haven ) {
				return ;
			}
			// Tearing down first keeps repeated haven updates from stacking a second table on top
			// of the old one.
			if ( this._list_created != null ) {
				for ( int i = this._list_created.Count - 1 ; i >= 0 ; i-- ) {
					GameObject.Destroy(this._list_created[i]) ;
				}
				this._list_created.Clear() ;
				this._list_created = null ;
			}
			var list_set = new List<InfoTextSet>() ;
			var set_1 = new InfoTextSet() ;
			list_set.Add(set_1) ;
			set_1.title = GetDefaultTitle(CAText.Get("TEXT_ASSET_BUILD")) ;
			// Each value cell reads as used over total; the bracketed hex markup recolors the text
			// from the slash onward, so in "3 / 10" the slash and total render in a different
			// color from the count.
			set_1.AddLine(GetDefaultName(CAText.Get("MENU_GAUGE_FLOOR")), string.Format("{0}[777777] / {1}", haven.FloorBuildUse, haven.FloorTotal), "Image/Scene_Sim/Build/place_icon") ;
			// Builder through shipyard rows show GetBuildCountFree first and GetBuildCount second;
			// the shipyard row is fed by BUILD_TGROUP.DOCKYARD.
			set_1.AddLine(GetDefaultName(CAText.Get("TEXT_ASSET_BUILD_BUILDER")), string.Format("{0}[777777] / {1}", haven.GetBuildCountFree(BUILD_TGROUP.BUILDER, true), haven.GetBuildCount(BUILD_TGROUP.BUILDER, true))) ;
			set_1.AddLine(GetDefaultName(CAText.Get("TEXT_ASSET_BUILD_HOSPITAL")), string.Format("{0}[777777] / {1}", haven.GetBuildCountFree(BUILD_TGROUP.HOSPITAL, true), haven.GetBuildCount(BUILD_TGROUP.HOSPITAL, true))) ;
			set_1.AddLine(GetDefaultName(CAText.Get("TEXT_ASSET_BUILD_WORKSHOP")), string.Format("{0}[777777] / {1}", haven.GetBuildCountFree(BUILD_TGROUP.WORKSHOP, true), haven.GetBuildCount(BUILD_TGROUP.WORKSHOP, true))) ;
			set_1.AddLine(GetDefaultName(CAText.Get("TEXT_ASSET_BUILD_FORGE")), string.Format("{0}[777777] / {1}", haven.GetBuildCountFree(BUILD_TGROUP.FORGE, true), haven.GetBuildCount(BUILD_TGROUP.FORGE, true))) ;
			set_1.AddLine(GetDefaultName(CAText.Get("TEXT_ASSET_BUILD_SHIPYARD")), string.Format("{0}[777777] / {1}", haven.GetBuildCountFree(BUILD_TGROUP.DOCKYARD, true), haven.GetBuildCount(BUILD_TGROUP.DOCKYARD, true))) ;

			set_1.AddLine(GetDefaultName(CAText.Get("TEXT_ASSET_HAVEN_LV_FINANCE")), haven.GetLvFinance().ToString()) ;

			var set_2 = new InfoTextSet() ;
			list_set.Add(set_2) ;
			set_2.title = GetDefaultTitle(CAText.Get("TEXT_ASSET_OBJECT")) ;
			set_2.AddLine(GetDefaultName(CAText.Get("TEXT_ASSET_SHIP")), string.Format("{0}[777777] / {1}", haven.GetShipsTotalSize(), haven.limit_ship), "Image/Scene_Sim/Menu/icon_ship") ;
			set_2.AddLine(GetDefaultName(CAText.Get("TEXT_ASSET_AGENT")), string.Format("{0}[777777] / {1}", haven.agents.Count, haven.limit_agent), "Image/Scene_Sim/Menu/icon_agent") ;
			set_2.AddLine(GetDefaultName(CAText.Get("TEXT_ASSET_ITEM")), string.Format("{0}[777777] / {1}", haven.items.Count, haven.limit_item), "Image/Scene_Sim/Menu/icon_item") ;
			// The cocoon and gladia rows pass null for the icon path, while the finance row above
			// passes no icon argument at all.
			set_2.AddLine(GetDefaultName(CAText.Get("TEXT_ASSET_COCOON")), string.Format("{0}[777777] / {1}", haven.cocoons.Count, haven.limit_cocoon), null) ;
			set_2.AddLine(GetDefaultName(CAText.Get("TEXT_ASSET_GLADIA")), string.Format("{0}[777777] / {1}", haven.gladias.Count, haven.limit_gladia), null) ;

			// The offsets 0 and 180 go straight to WriteToScreen; the returned list must be kept
			// so the next call can destroy it.
			this._list_created = InfoTextSet.WriteToScreen(this.transform, list_set, 0, 180) ;


			ProcAppearAnimate(false) ;
		}

		/// <summary>
		/// Both helpers prefix the same color markup, so titles and row names render alike.
		/// </summary>
		string GetDefaultTitle(string s) {
			return string.Format("[658388]{0}", s) ;
		}

		string GetDefaultName(string s) {
			return string.Format("[658388]{0}", s) ;
		}
	}
}
