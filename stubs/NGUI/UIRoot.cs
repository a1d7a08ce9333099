// Stand-in for NGUI's UIRoot (NGUI/Scripts/UI/UIRoot.cs): the root of a UI hierarchy.
// The game only holds references to it.
using UnityEngine;

public class UIRoot : MonoBehaviour
{
}
