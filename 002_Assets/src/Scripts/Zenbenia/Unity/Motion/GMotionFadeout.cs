/*
 * Lowers this component's alpha by a fixed amount each frame, copies the value to every active
 * GMonoBehaviour under the object, and removes itself once alpha reaches 0. New attaches it with
 * the speed and a flag choosing whether the end disposes the object or only this component.
 */
using UnityEngine;


namespace Zenbenia.Unity.Motion
{
    /// <summary>
    /// 何かを指定して非表示にして削除する
    /// </summary>
    public class GMotionFadeout : GMonoBehaviour
    {
        // アルファ変化スピード
        private float _alpha_speed;

        // 削除するか
        private bool _isDisposeAtComplete;

        protected GMotionFadeout()
        {
        }

        /// <summary>
        /// コンポーネントのイニシャライズ
        /// </summary>
        /// <returns>
        /// コンポーネント
        /// </returns>
        /// <param name="obj">
        /// Object.
        /// </param>
        /// <param name="f_alpha_speed">
        /// F_alpha_speed.
        /// </param>
        /// <param name="bisDisposeAtComplete">
        /// Is dispose at complete.
        /// </param>
        public static GMotionFadeout New( GameObject obj , float f_alpha_speed, bool bisDisposeAtComplete )
        {
            // Adds the fader to obj as a new component; the alpha it lowers is its own, inherited
            // from GMonoBehaviour.
            GMotionFadeout fadeout = obj.AddComponent<GMotionFadeout>();
            fadeout.init( f_alpha_speed , bisDisposeAtComplete );
            return fadeout;
        }

        protected void init( float f_alpha_speed , bool bisDisposeAtComplete )
        {
            _alpha_speed = f_alpha_speed;
            _isDisposeAtComplete = bisDisposeAtComplete;
        }

        /// <summary>
        /// 葬礼
        /// </summary>
        public override void OnDestroy()
        {
        }

        /// <summary>
        /// 進行
        /// </summary>
        public override void Update ()
        {
            base.Update();
            // Removal happens on the update after alpha reaches 0. Starting from 1 with speed
            // 0.25, updates set 0.75, 0.5, 0.25 and 0, and the fifth update removes it. With a
            // speed of 0 or less, a positive alpha never reaches 0.
            if ( alpha <= 0 )
            {
                // With the flag set, GMonoBehaviour's Dispose is called; otherwise only this
                // component is destroyed, leaving the faded object in place.
                if ( _isDisposeAtComplete )
                {
                    // 消える
                    Dispose( null );
                }
                else
                {
                    // 消える
                    Destroy( this );
                }
                return;
            }

            alpha -= _alpha_speed;
            // The clamp keeps alpha from going below 0, so the last step lands exactly on 0 even
            // when the speed does not divide the start value evenly.
            if ( alpha < 0 )
            {
                alpha = 0;
            }

            // Searches active objects only, since no inactive flag is passed; the result also
            // includes this component, because it is itself a GMonoBehaviour.
            GMonoBehaviour[] comparr = gameObject.GetComponentsInChildren<GMonoBehaviour>();
            if ( comparr != null && comparr.Length > 0 )
            {
                for ( int i = 0, max = comparr.Length; i < max; i ++ )
                {
                    comparr[i].SetAlpha( alpha , false );
                }
            }
        }
    }
}
