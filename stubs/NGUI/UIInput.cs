// Stand-in for NGUI's UIInput (NGUI/Scripts/UI/UIInput.cs): a text input field. It keeps the typed
// value (the host sets it when the user types).
using UnityEngine;

public class UIInput : MonoBehaviour
{
	[SerializeField] protected string mValue = "";

	public string value
	{
		get { return mValue; }
		// This only stores the text, whereas NGUI's UIInput also updates its label and raises
		// onChange.
		set { mValue = value ?? ""; }
	}
}
