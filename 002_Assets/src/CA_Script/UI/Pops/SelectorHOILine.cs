/*
 * One HOI entry in PopHOIChange's list. New loads the prefab and binds a CACFG_HOI, and a click on
 * the background button is re-dispatched as the line's own EVENT_CLICK. SetContents shows the
 * name, an owned checker and the thumbnail. Selection only toggles tx_on.
 */
namespace CA.UI
{
	using UnityEngine;
	using Zenbenia.Unity;
	using Zenbenia.Unity.IO;
	using CA.App;
	using CA.ServerData;
	using CaGameLib;

	public class SelectorHOILine : SelectorLine
	{
		public const string PREFAB = "Scenes/Sim/Selector/SelectorHOILine";

		public UITexture tx_on;
		public UILabel lb_name;
		public UITexture tx_chr;
		public UITexture tx_checker;
		public CAButton btn_bg;

		public CACFG_HOI hoi { get; private set; }

		public static SelectorHOILine New(CACFG_HOI hoi)
		{
			SelectorHOILine line = New<SelectorHOILine>(PREFAB);
			line.Init(hoi);
			return line;
		}

		public override bool isSelected
		{
			set
			{
				GUnity.SetActive(tx_on, value);
			}
		}

		public override void Awake()
		{
			base.Awake();

			eventManager.AddEventListener(btn_bg, EVENT_CLICK,
				evt =>
				{
					// PopHOIChange listens on the line itself, so the inner button click has to be
					// re-raised from the line.
					dispatchEvent(EVENT_CLICK);
				});
		}

		private void Init(CACFG_HOI hi)
		{
			hoi = hi;
		}

		public override void SetContents()
		{
			if (hoi == null)
				return;

			GNGUI.SetText(lb_name, hoi.Name);
			GUnity.ActiveOff(tx_chr);
			// The checker reflects ownership only as of this call; later purchases show only after
			// the lines are rebuilt.
			GUnity.SetActive(tx_checker, CAPlay.user.HasHoi(hoi.Tid));

			CAPlay.rsc.SetTextureFullPath(tx_chr, hoi.ImgPathThumb, gtx =>
			{
				// The thumbnail stays hidden unless a texture actually loaded.
				GUnity.SetActive(tx_chr, gtx.hasTexture);
			});
		}
	}
}
