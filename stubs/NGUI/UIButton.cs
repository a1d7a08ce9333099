// Stand-in for NGUI's UIButton (NGUI/Scripts/Interaction/UIButton.cs): on a tap — the OnClick message
// that UICamera sends to the touched object — it runs its onClick delegates, if it is enabled.
using System.Collections.Generic;
using UnityEngine;

public class UIButton : UIButtonColor
{
	/// <summary>The button whose onClick delegates are running.</summary>
	static public UIButton current;

	/// <summary>Delegates run when the button is clicked.</summary>
	public List<EventDelegate> onClick = new List<EventDelegate>();

	/// <summary>
	/// Whether the button takes clicks: the component is enabled and its collider, if it has one,
	/// is enabled too.
	/// </summary>
	public virtual bool isEnabled
	{
		get
		{
			if (!enabled) return false;
			Collider col = GetComponent<Collider>();
			return col == null || col.enabled;
		}
		set
		{
			if (isEnabled == value) return;
			Collider col = GetComponent<Collider>();
			if (col != null) col.enabled = value;
			else enabled = value;
			SetState(value ? State.Normal : State.Disabled, false);
		}
	}

	protected virtual void OnClick ()
	{
		if (current == null && isEnabled)
		{
			current = this;
			try
			{
				EventDelegate.Execute(onClick);
			}
			finally
			{
				current = null;
			}
		}
	}
}
