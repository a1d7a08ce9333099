/*
 * An overlay attached to a button that removes itself when that button is clicked. New places it
 * as a child of the button, above the button's widget depths, at offset (x, y). The listener set
 * in SetButton disposes it on the first click.
 */
using UnityEngine;

using Zenbenia.Unity;

namespace CA.UI
{
	/// <summary>
	/// ボタンを押すためのウィンドウ
	/// </summary>
	public class CAHelpClick : GMonoBehaviour
	{
		/// <summary>
		/// prefab のパス
		/// </summary>
		public const string PREFAB = "UICommon/Component/CAHelpClick";

		public static void New(CAButton btn, float x = 0f, float y = 0f)
		{
			if (btn == null) return;
			// The depth is computed before the overlay exists, so its own widgets do not inflate
			// the value.
			int i_depth = NGUITools.CalculateNextDepth(btn.gameObject);
			CAHelpClick self = GMonoBehaviour.New<CAHelpClick>(PREFAB, btn.transform);
			GNGUI.AddDepth(self, i_depth + 1);
			self.SetButton(btn);
			GUnity.SetXY(self, x, y);
		}

		private void SetButton(CAButton btn)
		{
			eventManager.AddEventListener(btn, EVENT_CLICK, evt => {
				Dispose();
			});
		}

	}
}
