// Stand-in for NGUI's UISprite (NGUI/Scripts/UI/UISprite.cs): a widget showing one sprite of an atlas.
// It keeps the sprite's name; there is no atlas or art here.
using UnityEngine;

public class UISprite : UIBasicSprite
{
	[SerializeField] string mSpriteName;

	public string spriteName
	{
		get { return mSpriteName; }
		set { mSpriteName = string.IsNullOrEmpty(value) ? "" : value; }
	}
}
