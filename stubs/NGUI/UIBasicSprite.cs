// Stand-in for NGUI's UIBasicSprite (NGUI/Scripts/Internal/UIBasicSprite.cs):
// the common base of UISprite and UITexture.
public abstract class UIBasicSprite : UIWidget
{
}
