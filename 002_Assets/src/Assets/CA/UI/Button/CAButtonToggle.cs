/*
 * Toggle button with separate on and off objects; setting isOn shows one and hides the other.
 */
using UnityEngine;
using Zenbenia.Unity;

namespace CA.UI{
	public class CAButtonToggle : CAButton {
		public GameObject on;
		public GameObject off;
		private bool _isOn;
		public bool isOn{
			get{
				return _isOn;
			}set{
				_isOn = value;
				if(on != null) on.SetActive(_isOn);
				if(off != null) off.SetActive(!_isOn);
			}
		}
		public CAButtonToggle()
		{
		}
		public override void SetButtonText (string s)
		{
			// When CAButton resolves a '#' key it calls SetButtonText again, so these labels also
			// end up with the resolved text.
			if(on != null) GNGUI.SetText(on.GetComponentInChildren<UILabel>(), s);
			if(off != null) GNGUI.SetText(off.GetComponentInChildren<UILabel>(), s);
			base.SetButtonText (s);
		}
	}
}
