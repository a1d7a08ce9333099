// Stand-in for NGUI's NGUIText (NGUI/Scripts/Internal/NGUIText.cs): only its Alignment enum is used.
public static class NGUIText
{
	public enum Alignment
	{
		Automatic,
		Left,
		Center,
		Right,
		Justified,
	}
}
