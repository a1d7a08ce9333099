// Stand-in for NGUI's UIWidget (NGUI/Scripts/Internal/UIWidget.cs): a rectangle of the UI with a size,
// color/alpha, depth and pivot. The values are kept; nothing is drawn.
using UnityEngine;

public class UIWidget : UIRect
{
	public enum Pivot
	{
		TopLeft,
		Top,
		TopRight,
		Left,
		Center,
		Right,
		BottomLeft,
		Bottom,
		BottomRight,
	}

	[SerializeField] protected Color mColor = Color.white;
	[SerializeField] protected Pivot mPivot = Pivot.Center;
	[SerializeField] protected int mWidth = 100;
	[SerializeField] protected int mHeight = 100;
	[SerializeField] protected int mDepth = 0;

	/// <summary>Smallest width/height NGUI allows.</summary>
	public virtual int minWidth { get { return 2; } }
	public virtual int minHeight { get { return 2; } }

	public int width
	{
		get { return mWidth; }
		set
		{
			if (value < minWidth) value = minWidth;
			if (mWidth != value)
			{
				mWidth = value;
				OnDimensionsChanged();
			}
		}
	}

	public int height
	{
		get { return mHeight; }
		set
		{
			if (value < minHeight) value = minHeight;
			if (mHeight != value)
			{
				mHeight = value;
				OnDimensionsChanged();
			}
		}
	}

	public Color color
	{
		get { return mColor; }
		set { mColor = value; }
	}

	public override float alpha
	{
		get { return mColor.a; }
		set { mColor.a = value; }
	}

	public int depth
	{
		get { return mDepth; }
		// This only stores the depth, whereas NGUI's UIWidget also updates its panel's draw order.
		set { mDepth = value; }
	}

	/// <summary>
	/// Changing the pivot keeps the widget where it is on screen: the transform moves by the
	/// difference of the two pivot points, as NGUI does.
	/// </summary>
	public Pivot pivot
	{
		get { return mPivot; }
		set
		{
			if (mPivot == value) return;
			Vector2 before = GetPivotOffset(mPivot);
			mPivot = value;
			Vector2 after = GetPivotOffset(mPivot);

			Transform t = transform;
			Vector3 pos = t.localPosition;
			pos.x = Mathf.Round(pos.x + (after.x - before.x) * mWidth * t.localScale.x);
			pos.y = Mathf.Round(pos.y + (after.y - before.y) * mHeight * t.localScale.y);
			t.localPosition = pos;
		}
	}

	/// <summary>Texture used by the widget; only UITexture can set it.</summary>
	public virtual Texture mainTexture
	{
		get { return null; }
		set { throw new System.NotImplementedException(GetType() + " has no mainTexture setter"); }
	}

	/// <summary>Shader used by the widget; only UITexture can set it.</summary>
	public virtual Shader shader
	{
		get { return null; }
		set { throw new System.NotImplementedException(GetType() + " has no shader setter"); }
	}

	/// <summary>Round the position and reset the scale to ±1, as NGUI does for a generic widget.</summary>
	public virtual void MakePixelPerfect ()
	{
		Transform t = transform;
		Vector3 pos = t.localPosition;
		pos.x = Mathf.Round(pos.x);
		pos.y = Mathf.Round(pos.y);
		pos.z = Mathf.Round(pos.z);
		t.localPosition = pos;

		Vector3 ls = t.localScale;
		t.localScale = new Vector3(Mathf.Sign(ls.x), Mathf.Sign(ls.y), 1f);
	}

	protected virtual void OnDimensionsChanged () { }

	/// <summary>NGUIMath.GetPivotOffset: 0..1 position of the pivot inside the rectangle (x right, y up).</summary>
	static Vector2 GetPivotOffset (Pivot pv)
	{
		Vector2 v = Vector2.zero;

		if (pv == Pivot.Top || pv == Pivot.Center || pv == Pivot.Bottom) v.x = 0.5f;
		else if (pv == Pivot.TopRight || pv == Pivot.Right || pv == Pivot.BottomRight) v.x = 1f;
		else v.x = 0f;

		if (pv == Pivot.Left || pv == Pivot.Center || pv == Pivot.Right) v.y = 0.5f;
		else if (pv == Pivot.TopLeft || pv == Pivot.Top || pv == Pivot.TopRight) v.y = 1f;
		else v.y = 0f;

		return v;
	}
}
