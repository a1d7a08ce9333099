// Stand-in for NGUI's NGUITools (NGUI/Scripts/Internal/NGUITools.cs): helpers to add children and
// to work with widget and panel depths.
using UnityEngine;

static public class NGUITools
{
	/// <summary>Instantiate the prefab as a child of the parent, at the parent's origin and on its layer.</summary>
	static public GameObject AddChild (GameObject parent, GameObject prefab)
	{
		GameObject go = Object.Instantiate(prefab) as GameObject;

		if (go != null && parent != null)
		{
			Transform t = go.transform;
			t.parent = parent.transform;
			t.localPosition = Vector3.zero;
			t.localRotation = Quaternion.identity;
			t.localScale = Vector3.one;
			go.layer = parent.layer;
		}
		return go;
	}

	/// <summary>One more than the highest depth of the active widgets under the object.</summary>
	static public int CalculateNextDepth (GameObject go)
	{
		if (go == null) return 0;

		int depth = -1;
		UIWidget[] widgets = go.GetComponentsInChildren<UIWidget>();
		for (int i = 0, imax = widgets.Length; i < imax; ++i)
			depth = Mathf.Max(depth, widgets[i].depth);
		return depth + 1;
	}

	/// <summary>
	/// Add the adjustment to the depth of the panels under the object if it is a panel (returns 1),
	/// else to the depth of its widgets that belong to the panel above it (returns 2); 0 if nothing changed.
	/// </summary>
	static public int AdjustDepth (GameObject go, int adjustment)
	{
		if (go == null) return 0;

		UIPanel panel = go.GetComponent<UIPanel>();

		if (panel != null)
		{
			UIPanel[] panels = go.GetComponentsInChildren<UIPanel>(true);
			for (int i = 0; i < panels.Length; ++i)
				panels[i].depth = panels[i].depth + adjustment;
			return 1;
		}

		panel = FindInParents<UIPanel>(go);
		if (panel == null) return 0;

		UIWidget[] widgets = go.GetComponentsInChildren<UIWidget>(true);
		for (int i = 0, imax = widgets.Length; i < imax; ++i)
		{
			UIWidget w = widgets[i];
			if (FindInParents<UIPanel>(w.gameObject) != panel) continue;
			w.depth = w.depth + adjustment;
		}
		return 2;
	}

	/// <summary>The first component of the type on the object or one of its parents.</summary>
	static T FindInParents<T> (GameObject go) where T : Component
	{
		if (go == null) return null;

		Transform t = go.transform;
		while (t != null)
		{
			T comp = t.GetComponent<T>();
			if (comp != null) return comp;
			t = t.parent;
		}
		return null;
	}
}
