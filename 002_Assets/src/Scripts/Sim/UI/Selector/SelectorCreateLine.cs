/*
 * A selectable list row for one creatable recipe. SetCreate stores the recipe config and its
 * status, and the status sets the row's tint and whether the row is shown. SetContents then fills
 * the tier, name, thumbnail, upgrade mark and level label from that config, so SetCreate must come
 * first. A click on the background dispatches "OnCreateSelect" and a click on the command button
 * dispatches "OnCreateStart", each carrying the current config.
 */
using UnityEngine;
using Zenbenia;
using Zenbenia.Unity;
using Zenbenia.Unity.IO;
using CA.App;
using CA.ServerData;

namespace CA.UI
{
	public class SelectorCreateLine : SelectorLine
	{
		public const string PREFAB = "Scenes/Sim/Selector/SelectorCreateLine";

		/// <summary>
		/// Highlight texture that only the isSelected setter toggles.
		/// </summary>
		public UITexture tx_on ;

		public UILabel lb_tier;
		public UILabel lb_name;

		public UILabel lb_equip_lv;

		public UITexture tx_thumb;
		public CAButton btn_bg;

		public UITexture tx_upgrade;
		public UITexture tx_new;

		public CACFG_Create config { get; private set; }
		public CAHaven.ExcuteStatus status { get; private set; }

		#region properties
		/// <summary>
		/// Write-only; selection only shows or hides tx_on and keeps no flag of its own.
		/// </summary>
		public override bool isSelected
		{
			set { 
				tx_on.SetActive(value); 
			}
		}
		public override bool isViewCommandButton
		{
			set
			{
				commandButton.SetActive(value);
			}
		}
		/// <summary>
		/// The "new" state is stored only as tx_new's active flag, which Awake turns off; callers
		/// set it afterwards.
		/// </summary>
		public bool isNew 
		{
			get
			{ 
				return tx_new.GetActive();
			}
			set
			{
				tx_new.SetActive (value);
			}
		}
		#endregion

		public void SetCreate(CACFG_Create cfg, CAHaven.ExcuteStatus status)
		{
			this.config = cfg;
			SetStatus (status);
		}
		/// <summary>
		/// S1 hides the row. S2 to S4 tint the row and the name red. S5 keeps the row white but the
		/// name red. S6 makes both white. Any other value stores the status but leaves colours and
		/// visibility unchanged.
		/// </summary>
		void SetStatus(CAHaven.ExcuteStatus es)
		{			
			this.status = es;
			switch (es) {
			case CAHaven.ExcuteStatus.S1_NO_VIEW:
				this.ActiveOff ();
				break;
			case CAHaven.ExcuteStatus.S2_LIMIT_MAX_COUNT:
			case CAHaven.ExcuteStatus.S3_VIEW_BUT_CANNOT_DO:
			case CAHaven.ExcuteStatus.S4_DO_BUT_NO_HAVE_PRICE:
				this.color = new Color32 (255, 80, 80, 255);
				this.lb_name.SetColor (new Color32 (223, 108, 108, 255));	
				this.ActiveOn ();
				break;
			case CAHaven.ExcuteStatus.S5_EXCUTE_BUT_NO_WORKER:
				this.color = new Color32 (255, 255, 255, 255);
				this.lb_name.SetColor (new Color32 (223, 108, 108, 255));	
				this.ActiveOn ();
				break;
			case CAHaven.ExcuteStatus.S6_EXCUTEABLE:				
				this.color = new Color32 (255, 255, 255, 255);
				this.lb_name.SetColor (new Color32 (255, 255, 255, 255));	
				this.ActiveOn ();
				break;
			}
		}
		public override void Awake()
		{
			base.Awake ();

			// config is read when the click happens, so a later SetCreate changes the payload
			// without re-registering.
			this.eventManager.AddEventListener (btn_bg, EVENT_CLICK, delegate(GEvent evt) {
				this.dispatchEvent<CACFG_Create>("OnCreateSelect", config);
			});

			this.eventManager.AddEventListener (this.commandButton, EVENT_CLICK, delegate(GEvent evt) {
				this.dispatchEvent<CACFG_Create>("OnCreateStart", config);
			});

			this.tx_new.ActiveOff ();
		}
		public override void SetContents()
		{
			// Nothing is drawn until SetCreate has supplied a config.
			if (this.config == null)
				return;

			this.lb_tier.SetText (this.config.Tier);
			this.lb_name.SetText(this.config.Name);
			this.tx_upgrade.SetActive (this.config.isUpgrade);

			// The thumbnail loads asynchronously; if the load yields no texture, the callback puts
			// a blank icon in its place.
			CAPlay.rsc.SetTextureFullPath (this.tx_thumb, this.config.ImgPathThumb, (GLoaderTexture gtx) =>
			{
				if (!gtx.hasTexture)
					this.tx_thumb.SetTexture (GUnity.LoadTexture ("UICommon/Blank/Blank_icon"));
			});

			// The level label shows only for forge recipes with CreateLv above zero; for example,
			// CreateLv 3 shows "3" and CreateLv 0 hides the label.
			if (this.config is CACFG_Create_Forge) {
				int lv = ((CACFG_Create_Forge)this.config).CreateLv;

				if (lv > 0) {

					this.lb_equip_lv.ActiveOn ();
					this.lb_equip_lv.SetText (lv);

				} else
					this.lb_equip_lv.ActiveOff ();

			} else {
				this.lb_equip_lv.ActiveOff ();

			}

		}
	}
}
