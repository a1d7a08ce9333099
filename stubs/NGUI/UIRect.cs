// Stand-in for NGUI's UIRect (NGUI/Scripts/Internal/UIRect.cs): the abstract base of widgets and panels.
// It carries the alpha and the anchor target; there is no anchoring layout here.
using UnityEngine;

public abstract class UIRect : MonoBehaviour
{
	// Target of the four anchors (NGUI's leftAnchor/rightAnchor/bottomAnchor/topAnchor.target).
	protected Transform mAnchorTarget;

	/// <summary>Local alpha of the widget or panel.</summary>
	public abstract float alpha { get; set; }

	/// <summary>Anchor all four sides to the given transform (null clears the anchors).</summary>
	public void SetAnchor (Transform t)
	{
		mAnchorTarget = t;
	}

	/// <summary>Called every frame by the player loop (and by the game to force an update).</summary>
	public void Update ()
	{
		OnUpdate();
	}

	protected virtual void OnUpdate () { }
}
