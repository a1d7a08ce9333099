/*
 * Adds a detail pane to the item selector for picking a gladia: clicking a gladia in the inherited
 * list fills in its tier, name, description, image and a text dialog. A button toggles the rest of
 * the UI and animates the image between a side position and a centred, enlarged view.
 */
using UnityEngine;
using Zenbenia;
using Zenbenia.Unity;

namespace CA.UI
{
	using CA;
	using CA.Texts;

	/// <summary>
	/// 글라디아 장착용 팝업 (상세정보 기능 추가)
	/// </summary>
	public class PopSelectorGladia : PopSelectorItem
	{
		private const string PREFAB = "Scenes/Sim/Pop/PopSelectorGladia";

		public GameObject go_ui;

		public GameObject go_detail;
		public UILabel lb_tier;
		public UILabel lb_name;
		public GScrollView view_desc;

		public UITexture tx_img;		
		public CAButton btn_view_img;	

		/// <summary>
		/// Dialog attached to the image; it is disposed and replaced on each SetGladia call and on
		/// Dispose.
		/// </summary>
		private CATextDialog _dialog;

		public static new PopSelectorGladia New(string s_title, Transform parent = null)
		{
			if (parent == null)
				parent = CAPlay.trans;

			var pop = New<PopSelectorGladia>(PREFAB, parent);
			pop.SetTitle(s_title);

			return pop;
		}

		/// <summary>
		/// Creates the popup, then sets up the inherited list for the given haven, agent and mode.
		/// </summary>
		public static PopSelectorGladia NewAgent(ViewListItem.LIST_MODE mode, string s_title, long Id_Haven, long Id_agent, Transform parent = null)
		{
			var pop = New(s_title, parent);
			pop.InitForAgent(Id_Haven, Id_agent, mode);

			return pop;
		}

		
		public override void Dispose(EventManager evtm = null)
		{
			base.Dispose(evtm);

			if (_dialog != null)
				_dialog.Dispose();
			_dialog = null;
		}

		public override void Awake()
		{
			base.Awake();

			GUnity.ActiveOff(go_detail);

			eventManager.AddEventListener(btn_view_img, EVENT_CLICK, OnClickViewImg);			
		}

		void OnClickViewImg(GEvent evt)
		{
			// When the UI is visible it is hidden and the image moves to the origin at scale
			// 1.125; otherwise the UI comes back and the image returns to (-256, 32) at scale 1.
			bool isImageOn = GUnity.GetActive(go_ui);
			if(isImageOn)
			{
				GUnity.ActiveOff(go_ui);
				Zenbenia.Unity.Motion.GMotion.New(tx_img, 20, false).SetMotionXY(0, 0, 0).SetMotionScales(1.125f, 0f);
			}
			else
			{
				GUnity.ActiveOn(go_ui);
				Zenbenia.Unity.Motion.GMotion.New(tx_img, 20, false).SetMotionXY(-256, 32, 0).SetMotionScales(1.0f, 0f);
			}
		}

		public void SetGladia(CAUO_Gladia gd)
		{
			// Null hides both the detail pane and the image and clears the texture, which is the
			// state OnInit starts from.
			GUnity.SetActive(go_detail, gd != null);
			GUnity.SetActive(tx_img, gd != null);

			if (tx_img != null)
				tx_img.mainTexture = null;

			if (gd == null)
				return;

			DisplayFileDownloadMini.SetTexture(tx_img, CAPath.GetPathGladia(gd.config.ImgName, "png"));
			Zenbenia.Unity.GNGUI.SetText(lb_tier, gd.Tier);
			Zenbenia.Unity.GNGUI.SetText(lb_name, gd.GetNameDisplay());

			CALabel.SetScrollLabel(view_desc, CAContext.GetDescEquip(gd, true), 20, 275);

			if (_dialog != null)
				_dialog.Dispose();
			_dialog = CATextDialog.NewDialog(tx_img.transform, CAD_DialogGladia.TYPE.VIEW, gd);
		}

		protected override void OnInit()
		{
			base.OnInit();

			// Starts with no gladia shown; a list click fills the pane with the clicked gladia.
			SetGladia(null);

			eventManager.AddEventListener(this.list_dp, ViewListItem.EVENT_CLICK_GLADIA, e =>
			{
				var gd = e.GetValue<CAUO_Gladia>();
				SetGladia(gd);
			});

		}
	}
}
