// Stand-in for NGUI's UISpriteAnimation (NGUI/Scripts/UI/UISpriteAnimation.cs): steps the UISprite on
// its object through the sprites whose names start with the prefix, at mFPS frames a second.
// There is no atlas here, so the list of sprite names stays empty unless a subclass fills it.
using System.Collections.Generic;
using UnityEngine;

public class UISpriteAnimation : MonoBehaviour
{
	[SerializeField] protected int mFPS = 30;
	[SerializeField] protected string mPrefix = "";
	[SerializeField] protected bool mLoop = true;
	[SerializeField] protected bool mSnap = true;

	protected UISprite mSprite;
	protected float mDelta = 0f;
	protected bool mActive = true;
	protected List<string> mSpriteNames = new List<string>();

	/// <summary>Index of the current frame.</summary>
	[System.NonSerialized] public int frameIndex = 0;

	public bool loop
	{
		get { return mLoop; }
		set { mLoop = value; }
	}

	protected virtual void Start () { RebuildSpriteList(); }

	protected virtual void Update ()
	{
		if (mActive && mSpriteNames.Count > 1 && mFPS > 0)
		{
			mDelta += Mathf.Min(1f, Time.deltaTime);
			float rate = 1f / mFPS;

			while (rate < mDelta)
			{
				mDelta = (rate > 0f) ? mDelta - rate : 0f;

				if (++frameIndex >= mSpriteNames.Count)
				{
					frameIndex = 0;
					mActive = mLoop;
				}

				if (mActive)
				{
					mSprite.spriteName = mSpriteNames[frameIndex];
					if (mSnap) mSprite.MakePixelPerfect();
				}
			}
		}
	}

	/// <summary>Find the sprite and collect the frame names (none: there is no atlas).</summary>
	public void RebuildSpriteList ()
	{
		if (mSprite == null) mSprite = GetComponent<UISprite>();
		mSpriteNames.Clear();
	}

	public void Play () { mActive = true; }

	public void Pause () { mActive = false; }

	public void ResetToBeginning ()
	{
		mActive = true;
		frameIndex = 0;

		if (mSprite != null && mSpriteNames.Count > 0)
		{
			mSprite.spriteName = mSpriteNames[frameIndex];
			if (mSnap) mSprite.MakePixelPerfect();
		}
	}
}
