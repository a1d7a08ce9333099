// Stand-in for NGUI's UIButtonColor (NGUI/Scripts/Interaction/UIButtonColor.cs): gives the widget of
// the tween target the button's color for its state. Only the normal and disabled states occur here
// (there is no hover or press).
using UnityEngine;

public class UIButtonColor : UIWidgetContainer
{
	public enum State
	{
		Normal,
		Hover,
		Pressed,
		Disabled,
	}

	GameObject mTweenTarget;
	bool mTweenTargetSet = false;

	/// <summary>Color of the disabled button.</summary>
	public Color disabledColor = Color.grey;

	[System.NonSerialized] protected State mState = State.Normal;
	[System.NonSerialized] protected Color mDefaultColor;
	[System.NonSerialized] protected bool mInitDone = false;
	[System.NonSerialized] protected UIWidget mWidget;

	/// <summary>
	/// Object whose widget takes the button's colors. In a prefab NGUI sets it to the button's own
	/// object; null means no color changes.
	/// </summary>
	public GameObject tweenTarget
	{
		get { return mTweenTarget; }
		set
		{
			mTweenTarget = value;
			mTweenTargetSet = true;
			if (mInitDone) mWidget = (value != null) ? value.GetComponent<UIWidget>() : null;
		}
	}

	/// <summary>Color of the button in its normal state.</summary>
	public Color defaultColor
	{
		get
		{
			if (!mInitDone) OnInit();
			return mDefaultColor;
		}
		set
		{
			if (!mInitDone) OnInit();
			mDefaultColor = value;
			SetState(mState, true);
		}
	}

	protected virtual void Awake ()
	{
		if (!mInitDone) OnInit();
	}

	protected virtual void OnInit ()
	{
		mInitDone = true;
		if (!mTweenTargetSet) mTweenTarget = gameObject;
		mWidget = (mTweenTarget != null) ? mTweenTarget.GetComponent<UIWidget>() : null;
		mDefaultColor = (mWidget != null) ? mWidget.color : Color.white;
	}

	/// <summary>Put the button in the given state and color its target's widget accordingly.</summary>
	public virtual void SetState (State state, bool instant)
	{
		if (!mInitDone) OnInit();
		mState = state;
		if (mWidget == null) return;
		mWidget.color = (state == State.Disabled) ? disabledColor : mDefaultColor;
	}
}
