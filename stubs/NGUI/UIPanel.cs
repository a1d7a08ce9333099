// Stand-in for NGUI's UIPanel (NGUI/Scripts/UI/UIPanel.cs): the container that draws and clips its
// widgets. It keeps its alpha, depth and clipping settings; nothing is drawn.
using UnityEngine;

public class UIPanel : UIRect
{
	// This project's NGUI had it: the act scene sets it to update every other frame.
	static public bool IS_UPDATE_PER_2_FRAME;
	[SerializeField] float mAlpha = 1f;
	[SerializeField] int mDepth = 0;
	[SerializeField] UIDrawCall.Clipping mClipping = UIDrawCall.Clipping.None;
	[SerializeField] Vector4 mClipRange = new Vector4(0f, 0f, 300f, 200f);

	public override float alpha
	{
		get { return mAlpha; }
		set { mAlpha = Mathf.Clamp01(value); }
	}

	public int depth
	{
		get { return mDepth; }
		// This only stores the depth, whereas NGUI's UIPanel also re-sorts its list of panels.
		set { mDepth = value; }
	}

	public UIDrawCall.Clipping clipping
	{
		get { return mClipping; }
		set { mClipping = value; }
	}

	/// <summary>Clipping rectangle: x, y = center, z, w = size.</summary>
	public Vector4 baseClipRegion
	{
		get { return mClipRange; }
		set { mClipRange = value; }
	}
}
