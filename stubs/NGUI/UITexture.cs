// Stand-in for NGUI's UITexture (NGUI/Scripts/UI/UITexture.cs): a widget showing a texture.
// It keeps its texture and shader; nothing is drawn.
using UnityEngine;

public class UITexture : UIBasicSprite
{
	[SerializeField] Texture mTexture;
	[SerializeField] Shader mShader;

	public override Texture mainTexture
	{
		get { return mTexture; }
		set { mTexture = value; }
	}

	public override Shader shader
	{
		get { return mShader; }
		set { mShader = value; }
	}
}
