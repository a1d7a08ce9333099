// Stand-in for NGUI's UIWidgetContainer (NGUI/Scripts/Internal/UIWidgetContainer.cs):
// the base class of NGUI's button scripts.
using UnityEngine;

public abstract class UIWidgetContainer : MonoBehaviour
{
}
