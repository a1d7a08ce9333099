/*
 * Button that shows a count indicator, created the first time it is needed and kept afterwards.
 */
using UnityEngine;
using CaGameLib;
using Zenbenia.Unity;

namespace CA.UI {
	public class CAButtonWithCount : CAButton {
		public Vector2 pos_new_x;

		private CAIndicatorNewCount _indicator;
		public CAButtonWithCount() {
		}
		public static CAButtonWithCount NewWithCount(string button_prefab, Transform tf_mother) {
			var b = CAButton.New(button_prefab, tf_mother);
			// Returns null when the prefab's component is not of this type.
			return b is CAButtonWithCount ? (CAButtonWithCount)b : null;
		}
		public void SetCount(int i, CAIndicatorNewCount.Color c = CAIndicatorNewCount.Color.orange) {
			// The indicator is created only for a positive count and placed above the button's
			// current depth. Once it exists, it is updated for any count, including zero.
			if(i > 0 && _indicator == null) {
				int depth = NGUITools.CalculateNextDepth(gameObject);
				_indicator = CAIndicatorNewCount.New(transform, "indicator", c);
				_indicator.transform.localPosition = pos_new_x;
				_indicator.AddDepth (depth + 1);
			}
			if(_indicator != null) _indicator.SetCount(i);
		}
	}
}
