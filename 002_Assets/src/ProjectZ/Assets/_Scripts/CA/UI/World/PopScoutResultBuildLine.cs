/*
 * Scroll-list row for one guard building: Init only stores the entry, and SetContents later writes
 * its name and builds a config-driven item slot under go_icon at a fixed scale.
 */
using UnityEngine;
using Zenbenia;
using Zenbenia.Unity;
using UnityEngine.SceneManagement;
using Newtonsoft.Json.Linq;

using CA.ServerData;

namespace CA.UI.World
{
	class PopScoutResultBuildLine : GScrollItem
	{
		public const string PREFAB = "Scenes/World/ui/PopScoutResultBuildLine";
		
		public CASD_WarScoutResult.Build build { get; private set; }

		[SerializeField] public UILabel lb_name;

		[SerializeField] public GameObject go_icon;

		public void Init (CASD_WarScoutResult.Build bd)
		{
			this.build = bd;
		}

		/// <summary>
		/// Reads build without a null check, so Init must run before the list draws this row.
		/// </summary>
		public override void SetContents ()
		{
			lb_name.SetText(build.build.Name);
			var cmp = CAItemSlot.New(go_icon.transform);
			cmp.SetByConfig(build.build);
			var scale = 0.4552239f;
			cmp.SetScales(scale);
			cmp.OnViewArea();
		}
	}
}
