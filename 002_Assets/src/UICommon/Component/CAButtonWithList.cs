/*
 * A button that opens and closes a dropdown panel of sub-buttons. Each click flips isViewList;
 * opening moves the panel under CAPlay.trans at the button's position and raises its depth, and
 * closing hides it and puts it back under this button. Start routes clicks from every non-null
 * sub-button to the abstract OnClickSub and stamps each one with its array index. Update closes an
 * open list when a touch ends outside area_touch_out, but only after a short grace period that
 * each opening restarts.
 */
using UnityEngine;
using Zenbenia.Unity;
using Zenbenia.Unity.Motion;

namespace CA.UI
{
	public abstract class CAButtonWithList : CAButton
	{
		// メニュー用のパネル
		public UIPanel panel_list;
		public const int MAX_LIST = 8;
		public CAButton [] buttons;
		// タップ外判定
		public GMonoBehaviour.GScreenArea area_touch_out;

		/// <summary>
		/// Grace period in Update calls: a value of 5 is set on open and counted down before the
		/// check, so an outside touch can close the list from the fifth Update onward.
		/// </summary>
		private int FRAME_PREVENT_TOUCH_OUT = 5;

		// タップ外判定防止フレーム
		private int _prevent_touch_out = 0;
		private bool _isViewList = true;
		public bool isViewList
		{
			set {
				_isViewList = value;
				if (value) {
					// Reparenting moves the panel out of this button's hierarchy, so its world
					// position is set afterwards to land on the button and BringForward raises its
					// drawing depth.
					GUnity.AddChildTo(panel_list.gameObject, CAPlay.trans.gameObject, true, true);
					panel_list.transform.position = transform.position;
					GNGUI.BringForward(panel_list, true);
				} else {
					GUnity.ActiveOff(panel_list);
					GUnity.AddChildTo(panel_list, this, false);
				}
				if (_isViewList)
				{
					// Every opening restarts the grace counter, so the tap that opened the list
					// cannot close it in the same frames.
					_prevent_touch_out = FRAME_PREVENT_TOUCH_OUT;
				}
			}
			get
			{
				return _isViewList;
			}
		}

		public override void Dispose(EventManager evtm = null)
		{
			base.Dispose(evtm);
			if (panel_list != null)
			{
				// While open, the panel is not a child of this button, so destroying the button
				// alone would not remove it; it is destroyed explicitly.
				GameObject.Destroy(panel_list.gameObject);
			}
		}
		// ================================================================================
		/// <summary>
		/// Awake is called when the script instance is being loaded.
		/// </summary>
		public override void Awake()
		{
			base.Awake();
			isViewList = false;
		}
		public override void Start()
		{
			base.Start();

			if (buttons != null)
			{
				for (int i = 0; i < buttons.Length; i++)
				{
					CAButton button = buttons[i];
					if (button == null)
					{
						continue;
					}
					eventManager.AddEventListener(button, EVENT_CLICK, OnClickSub);
					// The id is the array index, null gaps included, so with buttons {A, null, B}
					// B gets 2, not 1.
					button.button_id_int = i;
				}
			}
		}
		// ================================================================================
		// 表示するリストの切り替え
		public override void OnButtonClick()
		{
			base.OnButtonClick();
			isViewList = !isViewList;
		}
		protected abstract void OnClickSub(GEvent evt);
		// --------------------------------------------------------------------------------
		/// <summary>
		/// Update is called every frame, if the MonoBehaviour is enabled.
		/// </summary>
		public override void Update()
		{
			base.Update();

			if (_prevent_touch_out > 0) _prevent_touch_out--;
			// Closing needs all of: list open, grace expired, an area set, a touch released this
			// frame, and its first touch point outside the area.
			if (isViewList && _prevent_touch_out <= 0 && area_touch_out != null && GUnity.isTouchUp && !CheckVectorInArea(area_touch_out, GUnity.firstTouch))
			{
				isViewList = false;
			}
		}
		// ================================================================================
	}
}
