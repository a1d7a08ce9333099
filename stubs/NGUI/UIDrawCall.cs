// Stand-in for NGUI's UIDrawCall (NGUI/Scripts/Internal/UIDrawCall.cs): only its Clipping enum is used.
// There is no drawing here.
using UnityEngine;

public class UIDrawCall : MonoBehaviour
{
	public enum Clipping : int
	{
		None = 0,
		TextureMask = 1,
		SoftClip = 3,
		ConstrainButDontClip = 4,
	}
}
