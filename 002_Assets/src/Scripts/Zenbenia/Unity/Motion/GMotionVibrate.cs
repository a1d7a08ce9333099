/*
 * Shakes a GameObject's local x and y at random around the spot it had when the component was
 * attached, for a fixed number of frames, then sets it to a final position and removes itself. New
 * attaches the component and captures the start position. SetLast can then change where the shake
 * ends. Update jitters the object each frame and calls Dispose once the frame count runs out, and
 * Dispose fires OnDispose before it destroys the component.
 */
using UnityEngine;

namespace Zenbenia.Unity.Motion
{
    /// <summary>
    /// 指定した GameObject を、指定フレームの間ぶるぶる揺らす
    /// </summary>
    public class GMotionVibrate : MonoBehaviour
    {
        // 揺らすゲームオブジェクト
        private GameObject _dp;

        // 揺れが段々小さくなるか
        private bool _isAttenuate;

        // 揺らすフレーム数
        private int _max_frame;

        // フレーム計測
        private int _count_frame = 0;

        // 揺れ幅
        private float _power;

        // 揺れの中心
        private float _first_x;
        private float _first_y;

        // 完了時に置く座標
        private float _last_x;
        private float _last_y;

        // イベント OnDispose
        public EmptyFunction OnDispose;

        /// <summary>
        /// 作成
        /// </summary>
        /// <param name="obj">揺らすもの</param>
        /// <param name="bIsAttenuate">揺れが段々小さくなるか</param>
        /// <param name="i_frame">揺らすフレーム数</param>
        /// <param name="i_power">揺れ幅</param>
        public static GMotionVibrate New(GameObject obj, bool bIsAttenuate = true, int i_frame = 30, int i_power = 10)
        {
            GMotionVibrate motion = obj.AddComponent<GMotionVibrate>();
            motion.init(obj, bIsAttenuate, i_frame, i_power);
            return motion;
        }

        private void init(GameObject obj, bool bIsAttenuate, int i_frame, int i_power)
        {
            _dp = obj;
            _isAttenuate = bIsAttenuate;
            _max_frame = i_frame;
            _power = i_power;

            // The center is captured only once, so every Update overwrites any x or y move that
            // other code makes during the shake.
            _first_x = _dp.transform.localPosition.x;
            _first_y = _dp.transform.localPosition.y;
            _last_x = _first_x;
            _last_y = _first_y;
        }

        /// <summary>
        /// 完了時は揺れ始めの座標に戻す
        /// </summary>
        public GMotionVibrate SetLast()
        {
            return SetLast(_first_x, _first_y);
        }

        /// <summary>
        /// 完了時に置く座標
        /// </summary>
        public GMotionVibrate SetLast(float x, float y)
        {
            _last_x = x;
            _last_y = y;
            return this;
        }

        void Update()
        {
            // If the target was destroyed, the component removes itself without firing OnDispose.
            if (_dp == null)
            {
                Destroy(this);
                return;
            }

            _count_frame++;
            if (_count_frame >= _max_frame)
            {
                Dispose();
                return;
            }

            // With attenuation the amplitude shrinks linearly. For _power 10 and _max_frame 30,
            // frame 15 gives 10*15/30 = 5, and frame 29, the last frame that shakes, gives about
            // 0.33.
            float power = _isAttenuate ? _power * (_max_frame - _count_frame) / _max_frame : _power;
            Vector3 v = _dp.transform.localPosition;
            v.x = _first_x + Random.Range(-power, power);
            v.y = _first_y + Random.Range(-power, power);
            GUnity.ChangePos(_dp.transform, v);
        }

        // 破棄
        public void Dispose()
        {
            if (_dp != null)
            {
                Vector3 v = _dp.transform.localPosition;
                v.x = _last_x;
                v.y = _last_y;
                GUnity.ChangePos(_dp.transform, v);
            }
            // Clearing _dp makes a second Dispose call skip the repositioning.
            _dp = null;

            if (OnDispose != null)
            {
                OnDispose();
            }

            Destroy(this);
        }
    }
}
