/*
 * Abstract scroll-list row that starts unselected with its command button hidden.
 */
using UnityEngine;

using Zenbenia.Unity;
using Zenbenia.Unity.IO;

namespace CA.UI
{
	public abstract class SelectorLine : GScrollItem
	{
		public abstract bool isSelected { set; }
		public CAButton commandButton;
		public virtual bool isViewCommandButton
		{
			set { GUnity.SetActive(commandButton, value); }
		}

		public override void Awake ()
		{
			base.Awake ();

			this.isSelected = false;
			this.isViewCommandButton = false;
		}

		public virtual void SetCommandButtonText(string s)
		{
			if (commandButton != null) { commandButton.SetButtonText(s); }
		}

		//---------------------------------------
		// Setup Position
		//
		protected float line_size_half = 0;
		/// <summary>
		/// Lowers y by line_size_half. For example, with a value of 40, SetPos(0, 100) gives y 60.
		/// </summary>
		public override void SetPos(float x, float y)
		{
			this.SetXY(x, y - line_size_half);
		}
	}
}
