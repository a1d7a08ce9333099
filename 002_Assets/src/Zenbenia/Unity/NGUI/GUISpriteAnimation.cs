/*
 * Extends NGUI's UISpriteAnimation with public fields that are copied into the base's fps, prefix,
 * loop and snap settings in Awake. It also adds a way to jump to a chosen frame and show it at
 * once.
 */
using UnityEngine;
namespace Zenbenia.Unity.NGUI
{
    public class GUISpriteAnimation : UISpriteAnimation
    {
        public int          FrameRate;
        public string       NamePrefix;
        public bool         Loop;
        public bool         PixelSnap;

        private void Awake()
        {
            mFPS = FrameRate;
            mPrefix = NamePrefix;
            mLoop = Loop;
            mSnap = PixelSnap;
        }

        public void SetFrameIndex(int i)
        {
            frameIndex = i;
            UpdateSprite();
        }

        public void UpdateSprite()
        {
            if (mSprite == null) return;

            if (mSpriteNames == null) return;

            // An index past the end wraps to the first frame: for example, 5 with 4 names shows
            // frame 0.
            if (frameIndex >= mSpriteNames.Count)
            {
                frameIndex = 0;
            }
               
            { // Set the sprite name.
                 mSprite.spriteName = mSpriteNames[frameIndex];
                if (mSnap) mSprite.MakePixelPerfect();
            }
        }
    }

}
