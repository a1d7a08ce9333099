// Stand-in for NGUI's UIRoot (NGUI/Scripts/UI/UIRoot.cs): the root of a UI hierarchy. As NGUI's,
// it keeps its object scaled 2 / activeHeight, so that one unit under it is one pixel of a screen
// activeHeight pixels high (the camera sees 2 units). The game's scenes are made for 1024x576
// (GScreen's base): their roots are 576 high.
using UnityEngine;

public class UIRoot : MonoBehaviour
{
    public int manualHeight = 576;

    public int activeHeight { get { return manualHeight; } }

    void Start()
    {
        UpdateScale();
    }

    void Update()
    {
        UpdateScale();
    }

    public void UpdateScale()
    {
        float size = 2f / activeHeight;
        transform.localScale = new Vector3(size, size, size);
    }
}
