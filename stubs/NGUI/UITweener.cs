// Stand-in for NGUI's UITweener (NGUI/Scripts/Tweening/UITweener.cs): the base of the Tween* scripts.
// While enabled it advances over frames by Time.deltaTime (or Time.unscaledDeltaTime with
// ignoreTimeScale), after its delay, for its duration, in the Once/Loop/PingPong style, and samples
// its value; a Once tween that reaches its end disables itself and runs its onFinished delegates.
using System.Collections.Generic;
using UnityEngine;

public abstract class UITweener : MonoBehaviour
{
	/// <summary>The tween whose onFinished delegates are running.</summary>
	static public UITweener current;

	public enum Style
	{
		Once,
		Loop,
		PingPong,
	}

	public Style style = Style.Once;

	/// <summary>Seconds to wait before the tween starts.</summary>
	public float delay = 0f;

	/// <summary>Seconds the tween lasts.</summary>
	public float duration = 1f;

	/// <summary>Use the unscaled frame time.</summary>
	public bool ignoreTimeScale = true;

	/// <summary>Delegates run when a Once tween reaches its end.</summary>
	public List<EventDelegate> onFinished = new List<EventDelegate>();

	bool mStarted = false;
	float mDelayLeft = 0f;
	float mDuration = 0f;
	float mAmountPerDelta = 1000f;
	float mFactor = 0f;

	/// <summary>Change of the factor per second (negative when playing in reverse).</summary>
	public float amountPerDelta
	{
		get
		{
			if (duration == 0f) return 1000f;

			if (mDuration != duration)
			{
				mDuration = duration;
				mAmountPerDelta = Mathf.Abs(1f / duration) * Mathf.Sign(mAmountPerDelta);
			}
			return mAmountPerDelta;
		}
	}

	protected virtual void Start () { DoUpdate(); }

	protected void Update () { DoUpdate(); }

	protected void DoUpdate ()
	{
		float delta = ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;

		if (!mStarted)
		{
			// The clock starts on this frame (as NGUI's start time); the delay is counted from here.
			delta = 0f;
			mStarted = true;
			mDelayLeft = delay;
		}

		if (mDelayLeft > 0f)
		{
			mDelayLeft -= delta;
			if (mDelayLeft > 0f) return;
			delta = -mDelayLeft;
			mDelayLeft = 0f;
		}

		// Advance the factor.
		float apd = amountPerDelta;
		mFactor += (duration == 0f) ? 1f : apd * delta;

		if (style == Style.Loop)
		{
			if (mFactor > 1f) mFactor -= Mathf.Floor(mFactor);
		}
		else if (style == Style.PingPong)
		{
			if (mFactor > 1f)
			{
				mFactor = 1f - (mFactor - Mathf.Floor(mFactor));
				mAmountPerDelta = -mAmountPerDelta;
			}
			else if (mFactor < 0f)
			{
				mFactor = -mFactor;
				mFactor -= Mathf.Floor(mFactor);
				mAmountPerDelta = -mAmountPerDelta;
			}
		}

		if ((style == Style.Once) && (duration == 0f || mFactor > 1f || mFactor < 0f))
		{
			mFactor = Mathf.Clamp01(mFactor);
			Sample(mFactor, true);
			enabled = false;

			if (current != this)
			{
				UITweener before = current;
				current = this;

				// Delegates added while these run are kept for the next time.
				List<EventDelegate> list = onFinished;
				onFinished = new List<EventDelegate>();
				try
				{
					EventDelegate.Execute(list);
				}
				finally
				{
					for (int i = 0; i < list.Count; ++i)
					{
						EventDelegate ed = list[i];
						if (ed != null && !ed.oneShot && !onFinished.Contains(ed)) onFinished.Add(ed);
					}
					current = before;
				}
			}
		}
		else Sample(mFactor, false);
	}

	/// <summary>Set the value for the given factor (linear).</summary>
	public void Sample (float factor, bool isFinished)
	{
		OnUpdate(Mathf.Clamp01(factor), isFinished);
	}

	/// <summary>Play the tween forward.</summary>
	public void PlayForward () { Play(true); }

	/// <summary>Play the tween in reverse.</summary>
	public void PlayReverse () { Play(false); }

	/// <summary>Play the tween forward or in reverse from where it is.</summary>
	public void Play (bool forward)
	{
		mAmountPerDelta = Mathf.Abs(amountPerDelta);
		if (!forward) mAmountPerDelta = -mAmountPerDelta;

		if (!enabled)
		{
			enabled = true;
			mStarted = false;
		}
		DoUpdate();
	}

	/// <summary>Go back to the start (the end when playing in reverse) and wait for the delay again.</summary>
	public void ResetToBeginning ()
	{
		mStarted = false;
		mFactor = (amountPerDelta < 0f) ? 1f : 0f;
		Sample(mFactor, false);
	}

	/// <summary>Apply the value for the factor.</summary>
	abstract protected void OnUpdate (float factor, bool isFinished);

	/// <summary>Get the tween of the type on the object (added if missing) and start it over the duration.</summary>
	static public T Begin<T> (GameObject go, float duration) where T : UITweener
	{
		T comp = go.GetComponent<T>();
		if (comp == null) comp = go.AddComponent<T>();

		comp.mStarted = false;
		comp.mFactor = 0f;
		comp.duration = duration;
		comp.mDuration = duration;
		comp.delay = 0f;
		comp.mAmountPerDelta = duration > 0f ? Mathf.Abs(1f / duration) : 1000f;
		comp.style = Style.Once;
		comp.onFinished.Clear();
		comp.enabled = true;
		return comp;
	}
}
