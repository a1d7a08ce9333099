/*
 * A popup that lists the HOI configs allowed by the user's tier, shows the selected one's
 * description and character image, and offers a Set or a Buy button for the haven passed to Init.
 * Configs flagged isRequireHOI are listed only once the user owns them. Awake hides the detail
 * widgets and wires the buttons and the user's "OnHOIChangeList" event. Init stores the haven id
 * and builds the list. Clicking a line marks it and calls SetHOI, which shows Set for default or
 * owned HOIs and Buy otherwise. Set and Buy send server requests and show a toast only when no
 * error comes back.
 */
namespace CA.UI
{
	using System.Collections.Generic;
	using CA.App;
	using CA.ServerData;
	using CaGameLib;
	using Zenbenia.Unity;
	using Zenbenia.Unity.IO;
	using Zenbenia.Unity.Motion;

	public class PopHOIChange : GMonoBehaviour
	{
		public const string PREFAB = "Scenes/Sim/Pop/PopHOIChange";

		public CAButton btn_close;
		public GScrollView list_view;
		public UILabel lb_desc;
		public CAButtonSpecial btn_buy;
		public CAButton btn_set;
		public UITexture tx_chr;
		public UITexture tx_bg;
		private List<SelectorHOILine> _lines = new List<SelectorHOILine>();
		/// <summary>
		/// Selected config, kept across list rebuilds; OnClickSet and OnClickBuy return at once
		/// while it is null.
		/// </summary>
		private CACFG_HOI _selected_hoi = null;
		/// <summary>
		/// Set only by Init; SetHOI and OnClickSet look the haven up by this id and stop when no
		/// haven is found.
		/// </summary>
		public long Id_Haven { get; private set; }

		public override void Awake()
		{
			base.Awake();

			CAPlay.rsc.SetTexture(tx_bg, "Etc/bg_hol_blured.jpg");
			GUnity.ActiveOff(btn_buy);
			GUnity.ActiveOff(btn_set);
			GUnity.ActiveOff(tx_chr);
			GNGUI.SetText(lb_desc, string.Empty);

			eventManager.AddEventListener(btn_close, EVENT_CLICK, OnClickClose);
			eventManager.AddEventListener(btn_buy, EVENT_CLICK, OnClickBuy);
			eventManager.AddEventListener(btn_set, EVENT_CLICK, OnClickSet);

			// When the user's HOI list changes, the lines are rebuilt so each owned checker
			// matches current ownership.
			eventManager.AddEventListener(CAPlay.user, "OnHOIChangeList", OnChangeHoiList);
		}
		public void Init(long l_Id_Haven)
		{
			Id_Haven = l_Id_Haven;

			RefreshList();
		}

		private void OnChangeHoiList(GEvent evt)
		{
			RefreshList();
			// Reapplies the kept selection so Set or Buy follows the new ownership: a just-bought
			// HOI now has a user record and shows Set.
			SetHOI(_selected_hoi);
		}

		private void ClearLines()
		{
			if (list_view != null) list_view.ClearLines(eventManager);
			if (_lines != null) _lines.Clear();
		}
		private void RefreshList()
		{
			if (list_view == null)
				return;

			ClearLines();

			List<CACFG_HOI> hois = CACFG_HOI.table.GetList();
			for (int i = 0, count = hois.Count; i < count; ++i)
			{
				CACFG_HOI hoi = hois[i];
				// Example: a user of tier 2 skips a config with Tier 3, and an isRequireHOI config
				// is skipped until HasHoi reports it owned.
				if (CAPlay.user.tier < hoi.Tier) continue;
				if (hoi.isRequireHOI == true
					&& CAPlay.user.HasHoi(hoi.Tid) == false) continue;

				SelectorHOILine line = SelectorHOILine.New(hoi);
				list_view.AddLine(line, false);
				eventManager.AddEventListener(line, EVENT_CLICK, OnClickLine);
				_lines.Add(line);
			}

			list_view.ResetPosition(true);
		}

		private void OnClickLine(GEvent evt)
		{
			SelectorHOILine line = evt.GetTarget<SelectorHOILine>();
			if (line == null || line.hoi == null)
				return;

			if (_lines != null)
			{
				for (int i = 0, count = _lines.Count; i < count; ++i)
					_lines[i].isSelected = line == _lines[i];
			}
				

			SetHOI(line.hoi);
		}
		private void SetHOI(CACFG_HOI cfg_hoi)
		{
			_selected_hoi = cfg_hoi;

			if (_selected_hoi == null)
			{
				GNGUI.SetText(lb_desc, string.Empty);
				GUnity.ActiveOff(tx_chr);
				GUnity.ActiveOff(btn_buy);
				GUnity.ActiveOff(btn_set);
				return;
			}

			GNGUI.SetText(lb_desc, cfg_hoi.Desc);
			btn_buy.icon_price.SetIconSphere();
			btn_buy.SetButtonText(cfg_hoi.Price.ToString());

			// Alpha starts at 0 so the image stays invisible until the load callback runs the
			// fade-in; if no texture loads, it stays hidden.
			GNGUI.SetAlpha(tx_chr, 0f);
			CAPlay.rsc.SetTextureBigImage(tx_chr, cfg_hoi.ImgName,
				gtx =>
				{
					if (!gtx.hasTexture) return;

					GUnity.ActiveOn(tx_chr);
					GUnity.SetY(tx_chr, -15f);
					GMotion.New(tx_chr, 30)
						.SetMotionY(0f, 0.75f, 1, 30)
						.SetMotionAlpha(1f, 0f, 1, 15)
						.SetMotionColorRGB(0.85f, 1, 1f, 0f, 1, 1)
						.SetMotionColorRGB(1f, 1f, 1f, 0f, 16, 14)
						;
				});

			btn_set.DisableButtonTween();
			btn_buy.DisableButtonTween();

			// If the haven is not found, the buttons keep whatever visibility they had before.
			CAHaven haven = CAPlay.GetHaven(Id_Haven);
			if (haven == null)
				return;

			CAUO_HOI hoi_by_user = CAPlay.user.GetHoi(cfg_hoi.Tid);
			bool isSetMode = false;
			// A default HOI always shows Set, dimmed to 0.5 when it is already this haven's HOI.
			// An owned HOI dims when it is assigned to another haven: a record with Id_Haven 7
			// viewed from haven 3 gives 0.5. Anything else shows Buy.
			if(cfg_hoi.isDefault)
			{
				isSetMode = true;
				btn_set.alpha = haven.HOI_Tid == cfg_hoi.Tid ? 0.5f : 1f;
			}
			else if (hoi_by_user != null)
			{
				isSetMode = true;
				btn_set.alpha = hoi_by_user.Id_Haven > 0 && hoi_by_user.Id_Haven != Id_Haven ? 0.5f : 1f;
			}
			else isSetMode = false;

			GUnity.SetActive(btn_set, isSetMode);
			GUnity.SetActive(btn_buy, !isSetMode);
		}

		private void OnClickSet(GEvent evt)
		{
			if (_selected_hoi == null)
				return;
			
			CAHaven haven = CAPlay.GetHaven(Id_Haven);
			if (haven == null)
				return;

			// Repeats SetHOI's dimming checks, but answers them with alerts: already set on this
			// haven, or owned but assigned to another haven.
			if(_selected_hoi.isDefault)
			{
				if (haven.HOI_Tid == _selected_hoi.Tid)
				{
					PopBasic.Alert(string.Empty, CAText.Get("MSG_HOI_SET_ALREADY"));
					return;
				}
			}
			else
			{
				CAUO_HOI hoi_by_user = CAPlay.user.GetHoi(_selected_hoi.Tid);
				if (hoi_by_user == null)
					return;

				if(hoi_by_user.Id_Haven > 0)
				{
					if (hoi_by_user.Id_Haven == Id_Haven)
					{
						PopBasic.Alert(string.Empty, CAText.Get("MSG_HOI_SET_ALREADY"));
						return;
					}

					PopBasic.Alert(string.Empty, CAText.Get("MSG_HOI_SET_ANOTHER_HAVEN"));
					return;
				}
			}

			// The default HOI sends 0 as the user HOI id; any other HOI sends the Id of the user's
			// owned record.
			CAUO_HOI newHoi = _selected_hoi.Tid == CONSTANT.DEFAULT_HOI_TID ? null : CAPlay.user.GetHoi(_selected_hoi.Tid);
			long id_userHoi = newHoi == null ? 0 : newHoi.Id;
			CAPlay.net.Req_Haven_HOI_Set(id_userHoi)
				.Add(wrlt =>
				{
					if (wrlt.CheckError())
						return;

					CAToast.New(CAText.Get("MSG_HOI_SET"), 240);
				})
				;
		}

		private void OnClickBuy(GEvent evt)
		{
			if (_selected_hoi == null)
				return;

			// An HOI the user already owns is not bought again, and a true result from
			// CAUIUtil.CheckCash also stops the purchase here.
			if (CAPlay.user.HasHoi(_selected_hoi.Tid))
				return;

			if (CAUIUtil.CheckCash(_selected_hoi.Price))
				return;

			PopBasic pop = new CAPopFactory(null, CAText.Get("MSG_CONFIRM_HOI_BUY"), 34)
				.AddIcon(CAItemType.sphere, _selected_hoi.Price)
				.EndWithConfirm()
				;
			eventManager.AddEventListener(pop, EVENT_DISPOSE, OnDisposeTarget);
			// The buy request is sent only on the confirm popup's "OnYes". It reads _selected_hoi
			// at that moment, not at the moment Buy was clicked.
			eventManager.AddEventListener(pop, "OnYes", evt_yes => {
				CAPlay.net.Req_User_HOI_buy(_selected_hoi.Tid)
					.Add(wrlt =>
					{
						if (wrlt.CheckError())
							return;

						CAToast.New(CAText.Get("MSG_HOI_PURCHASED"), 240);
					})
					;
			});
		}

		public void OnClickClose(GEvent evt)
		{
			Dispose();
		}
	}
}
