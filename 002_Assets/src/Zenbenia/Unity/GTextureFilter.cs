/*
 * Applies a one-time colour filter to the UITexture on the same object when it wakes, replacing
 * mainTexture with the result of the matching GTextureFilter function. The component then destroys
 * itself. The filter type and the ColorEdit contrast, saturation and brightness are read only
 * once, so they must be set beforehand, for example in the inspector.
 */
using UnityEngine;

namespace Zenbenia.Unity
{
    [RequireComponent(typeof(UITexture))]
    public class GUITextureFilter : GMonoBehaviour
    {
        public enum FilterType
        {
            Sepia  = 0
            ,GrayScale
            ,ColorEdit
        }

        public FilterType   filter = FilterType.GrayScale;
        public float        colorEdit_Contrast      = 1f;
        public float        colorEdit_Saturation    = 1f;
        public float        colorEdit_Brightness    = 1f;


        public override void OnDestroy()
        {

        }
        public override void Awake()
        {
            base.Awake();
            UITexture _this = GetComponent<UITexture>();
            if (_this != null)
            {
                // Each cast requires mainTexture to be a Texture2D.
                switch (filter)
                {
                    case FilterType.Sepia:
                        _this.mainTexture = GTextureFilter.Sepia((Texture2D)_this.mainTexture);
                        break;
                    case FilterType.GrayScale:
                        _this.mainTexture = GTextureFilter.Grayscale((Texture2D)_this.mainTexture);
                        break;
                    case FilterType.ColorEdit:
                        _this.mainTexture = GTextureFilter.ContrasteSaturationBrightness((Texture2D)_this.mainTexture, colorEdit_Contrast, colorEdit_Saturation, colorEdit_Brightness);
                        break;

                }
            }
            
            // Removing the component right after filtering means later changes to its fields have
            // no effect.
            Destroy(this);

            return;
        }

    }
}
