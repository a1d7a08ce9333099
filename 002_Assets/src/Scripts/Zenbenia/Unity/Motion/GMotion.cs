/*
 * Animates a GameObject's local position, scale, Z rotation, alpha and RGB colour by working out
 * one value per frame for each property in advance and replaying those values in Update. New
 * attaches the component to the target, and init/OnInit record the target and its starting values.
 * The Set calls then fill per-property arrays that are one frame-count long, created on first use
 * from the first_* values and shaped by SetArray. Each Update advances the frame counter after any
 * delay, and Refresh writes the current entry of every allocated array to the target. When a pass
 * ends, the motion either loops or calls Dispose, which shows the final frame, fires OnDispose and
 * removes the component.
 */
using UnityEngine;




using Zenbenia.Xml;

namespace Zenbenia.Unity.Motion
{
    /// <summary>
    /// ゲームでよく使われる機能のパッケージ
    /// </summary>
    public class GMotion : MonoBehaviour
    {
        // type と、current値
        public enum TYPE
        {
            /// <summary>
            /// Selects which property SetFirst and SetMotion act on; each member maps to one
            /// first_* field and one value array.
            /// </summary>
            x,
            y,
            alpha,
            scaleX,
            scaleY,
            colorR,
            colorG,
            colorB,
            rotate
        }

        // 現在、何週目ですよ
        private long     _repeatCount = 0;

        // ループしますか？
        public bool     isLoop = false;

        // 移動にかかるフレーム数
        private int     _max_frame = 0;

        // 完了時、消えますか？
        private bool     _isDisposeAtComplete = false;

        // 間をあける時間
        private int _delay = 0;


        // 操作するゲームオブジェクト
        private GameObject _dp = null;

        // MonoBehaviour target
        private MonoBehaviour _monoBehaviour;

        // GMonoBehaviourに置換するなら非null
        private GMonoBehaviour _target_as_GMonoBehaviour;

        // UIWidgetに置換するなら非null
        private UIWidget _target_as_UIWidget;

        // フレーム計測
        private int     _count_frame = 0;

        // 移動前後の座標データ
        private float[]   _list_x = null;

        // 移動前後の座標データ
        private float[]   _list_y = null;

        // 移動前後の透明度データ
        private float[]   _list_alpha = null;

        // 移動前後の横拡大率データ
        private float[]   _list_scaleX = null;

        // 移動前後の縦拡大率データ
        private float[]   _list_scaleY = null;

        // 移動前後の光度 R
        private float[]   _list_color_R = null;

        // 移動前後の光度 G
        private float[]   _list_color_G = null;

        // 移動前後の光度 B
        private float[]   _list_color_B = null;

        // 移動前後の回転
        private float[]   _list_rotate;

        // 最初の座標
        public float first_x;

        // 最初の座標
        public float first_y;

        // 最初の拡大率
        public float first_scaleX;

        // 最初の拡大率
        public float first_scaleY;

        // 最初の回転度
        public float first_rotate;

        // 最初の透明度
        public float first_alpha;

        // 最初の光度 R
        public float first_color_R;

        // 最初の光度 G
        public float first_color_G;

        // 最初の光度 B
        public float first_color_B;

        // イベント OnDispose
        public EmptyFunction OnDispose;

        /// <summary>
        /// Private, so other classes obtain instances through the static New methods.
        /// </summary>
        private GMotion()
        {

        }

        // 作成 (MonoBehaviour)
        public static GMotion New( MonoBehaviour obj , int frameCount , bool bIsDisposeAtComplete = false )
        {
            // A null target yields an instance made with new instead of AddComponent. It is
            // attached to no GameObject and its frame count stays 0, so the chained Set calls it
            // receives build nothing that can be shown.
            if ( obj == null )
            {
                return new GMotion();
            }

            // The component lives on the target's own GameObject, so the GetComponents search in
            // RemoveAllMotion and the GetComponentsInChildren search in Refresh look at that same
            // object. Each New adds another GMotion, so several can run on one object, each with
            // its own arrays.
            GMotion motion = obj.gameObject.AddComponent<GMotion>();
            motion.init( obj , frameCount , bIsDisposeAtComplete );
            return motion;
        }

        // 作成 (GameObject)
        public static GMotion New( GameObject obj , int frameCount , bool bIsDisposeAtComplete = false )
        {
            if ( obj == null )
            {
                // Same unattached fallback as the MonoBehaviour overload.
                return new GMotion();
            }

            // On a GameObject, gameObject is the object itself. The GameObject overload of init
            // may switch to a GMonoBehaviour found on the object.
            GMotion motion = obj.gameObject.AddComponent<GMotion>();
            motion.init( obj , frameCount , bIsDisposeAtComplete );
            return motion;
        }

        // 全消し
        public static void RemoveAllMotion(MonoBehaviour obj)
        {
            // Null is ignored; otherwise every GMotion on the component's GameObject is disposed.
            if ( obj != null )
            {
                RemoveAllMotion( obj.gameObject );
            }
        }

        // 全消し
        public static void RemoveAllMotion(GameObject obj)
        {
            if ( obj == null )
            {
                return;
            }
            // Each disposal first snaps that motion to its final frame, so motions stopped this
            // way leave the object at their end values rather than where they were part-way
            // through.
            GMotion[] arr = obj.GetComponents<GMotion>();
            if ( arr != null )
            {
                for ( int i = 0, max = arr.Length; i < max; i ++ )
                {
                    if ( arr[i] != null )
                    {
                        arr[i].Dispose();
                    }
                }
            }
        }


        // 何周しました？
        public long repeatCount()
        {
            // Counts completed passes in loop mode; Update adds one each time the counter wraps,
            // and the count stays 0 when isLoop is false.
            return _repeatCount;
        }

        // 最大フレーム
        public int max_frame()
        {
            // The frame count passed to New, which is also the length of every value array.
            return _max_frame;
        }


        // 最初の拡大率
        public float first_scales
        {
            set
            {
                // A write-only shortcut that sets both first scale fields. Like SetFirst, it only
                // affects arrays that are not yet allocated.
                first_scaleX = value;
                first_scaleY = value;
            }
        }

        // 最初の光度
        public Color first_color
        {
            set
            {
                // Copies r, g and b only; the colour's alpha is ignored and first_alpha is left
                // unchanged.
                first_color_R = value.r;
                first_color_G = value.g;
                first_color_B = value.b;
            }
        }

        // 初期化
        protected void init(GameObject obj , int frameCount , bool bIsDisposeAtComplete)
        {
            if ( obj != null )
            {
                // If the object carries a GMonoBehaviour, initialise through the MonoBehaviour
                // overload so that alpha and colour are read from and written to that component.
                GMonoBehaviour gMono = obj.GetComponent<GMonoBehaviour>();
                if ( gMono != null )
                {
                    init( gMono , frameCount , bIsDisposeAtComplete );
                    return;
                }
            }

            // Plain GameObject path: _monoBehaviour stays null, which makes Refresh apply alpha
            // and colour to every UIWidget under this object instead.
            _dp = obj;
            _max_frame = frameCount;
            _isDisposeAtComplete = bIsDisposeAtComplete;
            // OnInit must come after the assignments above, since it reads _dp to capture the
            // starting values.
            OnInit();
        }

        // 初期化
        protected void init( MonoBehaviour obj , int frameCount , bool bIsDisposeAtComplete )
        {
            // obj is assumed non-null here: New(MonoBehaviour) returns early on null, and the
            // GameObject overload only passes a component it found.
            _dp = obj.gameObject;
            _monoBehaviour = obj;
            _max_frame = frameCount;
            _isDisposeAtComplete = bIsDisposeAtComplete;
            // Cache the target as GMonoBehaviour and as UIWidget so that OnInit and Refresh can
            // branch without casting each frame; GMonoBehaviour is checked first in both.
            _target_as_GMonoBehaviour = ( _monoBehaviour is GMonoBehaviour ) ? (GMonoBehaviour)_monoBehaviour : null;
            _target_as_UIWidget = ( _monoBehaviour is UIWidget ) ? (UIWidget)_monoBehaviour : null;
            OnInit();
        }

        // 初期化ジョブ
        protected void OnInit()
        {
            // Without a target, the first_* fields keep their field defaults of 0.
            if ( _dp == null )
            {
                return;
            }

            // Starting values come from the current local transform. Rotation uses only the Z
            // Euler angle, matching what Refresh writes.
            first_x = _dp.transform.localPosition.x;
            first_y = _dp.transform.localPosition.y;
            first_scaleX = _dp.transform.localScale.x;
            first_scaleY = _dp.transform.localScale.y;
            first_rotate = _dp.transform.localEulerAngles.z;

            // Alpha and colour default to 1 when there is no GMonoBehaviour or UIWidget to read,
            // which includes every plain GameObject target. If the children start at other values,
            // set them with SetFirst before the matching SetMotion.
            first_alpha = 1f;
            first_color_R = 1f;
            first_color_G = 1f;
            first_color_B = 1f;
            if ( _monoBehaviour != null )
            {
                if ( _target_as_GMonoBehaviour != null )
                {
                    first_alpha = _target_as_GMonoBehaviour.alpha;
                    first_color_R = _target_as_GMonoBehaviour.color.r;
                    first_color_G = _target_as_GMonoBehaviour.color.g;
                    first_color_B = _target_as_GMonoBehaviour.color.b;
                }
                else if ( _target_as_UIWidget != null )
                {
                    first_alpha = _target_as_UIWidget.alpha;
                    first_color_R = _target_as_UIWidget.color.r;
                    first_color_G = _target_as_UIWidget.color.g;
                    first_color_B = _target_as_UIWidget.color.b;
                }
            }
        }

        // 間隔フレームを指定
        public GMotion SetDelay( int i_frame )
        {
            // The number of frames to wait before counting starts. Update decrements it once per
            // frame and never resets it, so later loop passes run without a pause.
            _delay = i_frame;
            return this;
        }

        // ループ設定
        public GMotion SetLoop( bool b )
        {
            // isLoop is only read when the frame counter reaches the frame count.
            isLoop = b;
            return this;
        }

        // 配列取得(角度)
        public static float[] GetArray( float start , float last , float easing , int count_frame )
        {
            // Builds a new array of count_frame values ramping from start to last; with
            // count_frame 0 it returns an empty array. SetArray reads v[0] as the start and then
            // overwrites it, so the first entry is already one step in: start 0, last 10, easing
            // 0, count 5 gives 2, 4, 6, 8, 10.
            float[] v = new float[count_frame];
            if ( count_frame <= 0 )
            {
                return v;
            }

            v[0] = start;
            SetArray( v , last , easing , 0 , count_frame );
            return v;
        }

        // 配列取得(角度)
        public static void SetArray( float[] arr , float last , float easing , int startindex , int count )
        {
            // Overwrites count entries from startindex with a ramp from the value already at
            // arr[startindex] to last, then fills every later entry with last; earlier entries are
            // untouched. Because of that tail fill, calls with rising start indices chain. With 20
            // entries, a ramp to 100 over frames 0..9 leaves index 10 at 100, and a second call
            // from index 10 down to 0 then runs 90, 80 ... 0.
            int max = arr.Length;
            if ( max < 1 )
            {
                return;
            }

            // A span running past the end is cut to fit. A span that ends up empty, such as one
            // whose start index is at or past the end, changes nothing.
            if ( startindex + count > max )
            {
                count = max - startindex;
            }
            if ( count < 1 )
            {
                return;
            }

            // The ramp starts from whatever the array holds at startindex: the first_* value for a
            // fresh array, or the value an earlier call left there.
            float start = arr[startindex];
            float diff = last - start;
            // defv is the even per-frame step, and cv accumulates the running total from start.
            float defv = diff / count;
            float cv = start;

            // Easing tilts the steps around the middle of the span, dt. Each step is defv * (1 +
            // easing * (dt - i) / dt), so positive easing moves fast first and slowly at the end,
            // and negative easing does the reverse. For example, start 0, last 10, count 5, easing
            // 1 gives defv 2, dt 2, steps 4, 3, 2, 1, and values 4, 7, 9, 10, 10.
            if ( easing != 0 )
            {
                int d = count - 1;
                float dt = d * 0.50f;
                for ( int i = 0; i < count; i ++ )
                {
                    if ( i == count - 1 )
                    {
                        // The last slot is always exactly last. The eased steps before it add up
                        // to defv * (count - 1 + easing), which equals the full distance only at
                        // easing 1; for any other easing, this slot closes the gap in one jump.
                        arr[i+startindex] = last;
                    }
                    else
                    {
                        float add;
                        if ( dt == 0 )
                        {
                            add = defv;
                        }
                        else
                        {
                            add = defv + defv * easing * ( ( dt - i ) / dt );
                        }
                        cv += add;
                        arr[i+startindex] = cv;
                    }
                }
            }
            else
            {
                // Linear ramp: equal steps of defv, with the last slot set to last so that float
                // rounding cannot leave it short.
                for ( int i = 0; i < count; i ++ )
                {
                    if ( i == count - 1 )
                    {
                        arr[i+startindex] = last;
                    }
                    else
                    {
                        cv += defv;
                        arr[i+startindex] = cv;
                    }
                }
            }

            // Frames after the span hold the final value, so a motion whose span ends early stays
            // at its target until the end of the pass.
            if ( startindex + count < max )
            {
                for ( int i = startindex + count; i < max; i ++ )
                {
                    arr[i] = last;
                }
            }
        }

        /// <summary>
        /// Fills the whole array with v; every value array is allocated with exactly _max_frame
        /// entries, so the loop covers all of them.
        /// </summary>
        private void InitArray(float[] arr , float v)
        {
            for ( int i = 0; i < _max_frame; i ++ )
            {
                arr[i] = v;
            }
        }

        // 初期値指定
        public GMotion SetFirst( TYPE t , float v , bool bChangeNow = false )
        {
            // Only changes the stored starting value. An array already allocated for that property
            // keeps its old contents, so this must come before the first SetMotion call for the
            // same property.
            switch ( t )
            {
            case TYPE.x: first_x = v; break;
            case TYPE.y: first_y = v; break;
            case TYPE.alpha: first_alpha = v; break;
            case TYPE.scaleX: first_scaleX = v; break;
            case TYPE.scaleY: first_scaleY = v; break;
            case TYPE.colorR: first_color_R = v; break;
            case TYPE.colorG: first_color_G = v; break;
            case TYPE.colorB: first_color_B = v; break;
            case TYPE.rotate: first_rotate = v; break;
            default: break;
            }
            return this;
        }

        // 動作指定
        public GMotion SetMotion( TYPE t , float last , float easing )
        {
            // The default span is the whole motion, from frame 0 through the last frame.
            return SetMotion( t , last , easing , 0 , _max_frame );
        }

        // 動作指定
        public GMotion SetMotion( TYPE t , float last , float easing , int startindex )
        {
            // Runs from startindex to the end; count is the number of frames left after
            // startindex.
            return SetMotion( t , last , easing , startindex , _max_frame - startindex );
        }

        // 動作指定
        public GMotion SetMotion( TYPE t , float last , float easing , int startindex , int count )
        {
            // Dispatches to the per-property method. Each property ramps its own array, so
            // different properties can run over different spans of the same motion.
            switch ( t )
            {
            case TYPE.x: SetMotionX( last , easing , startindex , count ); break;
            case TYPE.y: SetMotionY( last , easing , startindex , count ); break;
            case TYPE.alpha: SetMotionAlpha( last , easing , startindex , count ); break;
            case TYPE.scaleX: SetMotionScaleX( last , easing , startindex , count ); break;
            case TYPE.scaleY: SetMotionScaleY( last , easing , startindex , count ); break;
            case TYPE.colorR: SetMotionColorR( last , easing , startindex , count ); break;
            case TYPE.colorG: SetMotionColorG( last , easing , startindex , count ); break;
            case TYPE.colorB: SetMotionColorB( last , easing , startindex , count ); break;
            case TYPE.rotate: SetMotionRotation( last , easing , startindex , count ); break;
            default: break;
            }
            return this;
        }

        // 座標を、指定フレーム後に指定座標に動かす (X軸)
        public GMotion SetMotionX( float last  , float easing )
        {
            return SetMotionX( last , easing , 0 , _max_frame );
        }

        // 座標を、指定フレーム後に指定座標に動かす (X軸)
        public GMotion SetMotionX( float last  , float easing , int startindex )
        {
            return SetMotionX( last , easing , startindex , _max_frame - startindex );
        }

        // 座標を、指定フレーム後に指定座標に動かす (X軸)
        public GMotion SetMotionX( float last  , float easing , int startindex , int count )
        {
            // Transform-based properties need a target; without one, the call is ignored and no
            // array is created.
            if ( _dp == null || _dp.transform == null )
            {
                return this;
            }

            // The array is created on first use, sized to the frame count and filled with the
            // starting value, so frames outside every ramp hold first_x. Refresh only writes
            // properties that have an array and leaves the rest of the transform alone.
            if ( _list_x == null )
            {
                _list_x = new float[_max_frame];
                InitArray( _list_x , first_x );
            }

            SetArray( _list_x , last , easing , startindex , count );
            return this;
        }


        // 座標を、指定フレーム後に指定座標に動かす (Y軸)
        public GMotion SetMotionY( float last  , float easing )
        {
            return SetMotionY( last , easing , 0 , _max_frame );
        }

        // 座標を、指定フレーム後に指定座標に動かす (Y軸)
        public GMotion SetMotionY( float last  , float easing , int startindex )
        {
            return SetMotionY( last , easing , startindex , _max_frame - startindex );
        }

        // 座標を、指定フレーム後に指定座標に動かす (Y軸)
        public GMotion SetMotionY( float last  , float easing , int startindex , int count )
        {
            if ( _dp == null || _dp.transform == null )
            {
                return this;
            }

            // Created on first use in the same way as X, filled from first_y.
            if ( _list_y == null )
            {
                _list_y = new float[_max_frame];
                InitArray( _list_y , first_y );
            }

            SetArray( _list_y , last , easing , startindex , count );
            return this;
        }


        // 座標を、指定フレーム後に指定座標に動かす (X・Y軸 同時)
        public GMotion SetMotionXY( float last_x , float last_y , float easing )
        {
            return SetMotionXY( last_x , last_y , easing , 0 , _max_frame );
        }

        // 座標を、指定フレーム後に指定座標に動かす (X・Y軸 同時)
        public GMotion SetMotionXY( float last_x , float last_y , float easing , int startindex )
        {
            return SetMotionXY( last_x , last_y , easing , startindex , _max_frame - startindex );
        }

        // 座標を、指定フレーム後に指定座標に動かす (X・Y軸 同時)
        public GMotion SetMotionXY( float last_x , float last_y , float easing , int startindex , int count )
        {
            // Both axes share the easing, start index and count.
            SetMotionX( last_x , easing , startindex , count );
            return SetMotionY( last_y , easing , startindex , count );
        }

        // 拡大率を、指定フレーム後に指定座標に動かす (X軸)
        public GMotion SetMotionScaleX( float last , float easing )
        {
            return SetMotionScaleX( last , easing , 0 , _max_frame );
        }

        // 拡大率を、指定フレーム後に指定座標に動かす (X軸)
        public GMotion SetMotionScaleX( float last , float easing , int startindex )
        {
            return SetMotionScaleX( last , easing , startindex , _max_frame - startindex );
        }

        // 拡大率を、指定フレーム後に指定座標に動かす (X軸)
        public GMotion SetMotionScaleX( float last , float easing , int startindex , int count )
        {
            if ( _dp == null || _dp.transform == null )
            {
                return this;
            }

            // Created on first use, filled from first_scaleX.
            if ( _list_scaleX == null )
            {
                _list_scaleX = new float[_max_frame];
                InitArray( _list_scaleX , first_scaleX );
            }

            SetArray( _list_scaleX , last , easing , startindex , count );
            return this;
        }

        // 拡大率を、指定フレーム後に指定座標に動かす (Y軸)
        public GMotion SetMotionScaleY( float last , float easing )
        {
            return SetMotionScaleY( last , easing , 0 , _max_frame );
        }

        // 拡大率を、指定フレーム後に指定座標に動かす (Y軸)
        public GMotion SetMotionScaleY( float last , float easing , int startindex )
        {
            return SetMotionScaleY( last , easing , startindex , _max_frame - startindex );
        }

        // 拡大率を、指定フレーム後に指定座標に動かす (Y軸)
        public GMotion SetMotionScaleY( float last , float easing , int startindex , int count )
        {
            if ( _dp == null || _dp.transform == null )
            {
                return this;
            }

            if ( _list_scaleY == null )
            {
                _list_scaleY = new float[_max_frame];
                InitArray( _list_scaleY , first_scaleY );
            }

            SetArray( _list_scaleY , last , easing , startindex , count );
            return this;
        }

        // 拡大率を、指定フレーム後に指定座標に動かす (X・Y軸同時)
        public GMotion SetMotionScales( float last , float easing )
        {
            return SetMotionScales( last , easing , 0 , _max_frame );
        }

        // 拡大率を、指定フレーム後に指定座標に動かす (X・Y軸同時)
        public GMotion SetMotionScales( float last , float easing , int startindex )
        {
            return SetMotionScales( last , easing , startindex , _max_frame - startindex );
        }

        // 拡大率を、指定フレーム後に指定座標に動かす (X・Y軸同時)
        public GMotion SetMotionScales( float last , float easing , int startindex , int count )
        {

            // A single target value drives X and Y scale together.
            SetMotionScaleX( last , easing , startindex , count );
            return SetMotionScaleY( last , easing , startindex , count );
        }

        // 回転を、指定フレーム後に指定座標に動かす (Z軸)
        public GMotion SetMotionRotation( float last , float easing )
        {
            return SetMotionRotation( last , easing , 0 , _max_frame );
        }

        // 回転を、指定フレーム後に指定座標に動かす (Z軸)
        public GMotion SetMotionRotation( float last , float easing , int startindex )
        {
            return SetMotionRotation( last , easing , startindex , _max_frame - startindex );
        }

        // 回転を、指定フレーム後に指定座標に動かす (Z軸)
        public GMotion SetMotionRotation( float last , float easing , int startindex , int count )
        {
            if ( _dp == null || _dp.transform == null )
            {
                return this;
            }

            // Rotation is stored as a Z angle in degrees and is not wrapped, so 0 to 360 turns a
            // full circle while 350 to 10 runs backwards through 180. The start comes from
            // localEulerAngles.z, so an object at -30 degrees starts from 330.
            if ( _list_rotate == null )
            {
                _list_rotate = new float[_max_frame];
                InitArray( _list_rotate , first_rotate );
            }

            SetArray( _list_rotate , last , easing , startindex , count );
            return this;
        }


        // 透過率を、指定フレーム後に指定座標に動かす (X軸)
        public GMotion SetMotionAlpha( float last  , float easing = 0 )
        {
            return SetMotionAlpha( last , easing , 0 , _max_frame );
        }

        // 透過率を、指定フレーム後に指定座標に動かす (X軸)
        public GMotion SetMotionAlpha( float last  , float easing , int startindex )
        {
            return SetMotionAlpha( last , easing , startindex , _max_frame - startindex );
        }

        // 透過率を、指定フレーム後に指定座標に動かす (X軸)
        public GMotion SetMotionAlpha( float last  , float easing , int startindex , int count )
        {
            // Unlike the transform properties, there is no target check here. The array is created
            // even without a target, although Refresh still returns early in that case.
            if ( _list_alpha == null )
            {
                _list_alpha = new float[_max_frame];
                InitArray( _list_alpha , first_alpha );
            }

            SetArray( _list_alpha , last , easing , startindex , count );
            return this;
        }


        // 光度R
        public GMotion SetMotionColorR( float last  , float easing )
        {
            return SetMotionColorR( last , easing , 0 , _max_frame );
        }

        // 光度R
        public GMotion SetMotionColorR( float last  , float easing , int startindex )
        {
            return SetMotionColorR( last , easing , startindex , _max_frame - startindex );
        }

        // 光度R
        public GMotion SetMotionColorR( float last  , float easing , int startindex , int count )
        {
            // Each colour channel has its own array; in Refresh, channels that were never set keep
            // their current value.
            if ( _list_color_R == null )
            {
                _list_color_R = new float[_max_frame];
                InitArray( _list_color_R , first_color_R );
            }

            SetArray( _list_color_R , last , easing , startindex , count );
            return this;
        }


        // 光度G
        public GMotion SetMotionColorG( float last  , float easing )
        {
            return SetMotionColorG( last , easing , 0 , _max_frame );
        }

        // 光度G
        public GMotion SetMotionColorG( float last  , float easing , int startindex )
        {
            return SetMotionColorG( last , easing , startindex , _max_frame - startindex );
        }

        // 光度G
        public GMotion SetMotionColorG( float last  , float easing , int startindex , int count )
        {
            if ( _list_color_G == null )
            {
                _list_color_G = new float[_max_frame];
                InitArray( _list_color_G , first_color_G );
            }

            SetArray( _list_color_G , last , easing , startindex , count );
            return this;
        }


        // 光度B
        public GMotion SetMotionColorB( float last  , float easing )
        {
            return SetMotionColorB( last , easing , 0 , _max_frame );
        }

        // 光度B
        public GMotion SetMotionColorB( float last  , float easing , int startindex )
        {
            return SetMotionColorB( last , easing , startindex , _max_frame - startindex );
        }

        // 光度B
        public GMotion SetMotionColorB( float last  , float easing , int startindex , int count )
        {
            if ( _list_color_B == null )
            {
                _list_color_B = new float[_max_frame];
                InitArray( _list_color_B , first_color_B );
            }

            SetArray( _list_color_B , last , easing , startindex , count );
            return this;
        }


        // 光度RGB
        public GMotion SetMotionColorRGB( float last_r , float last_g , float last_b , float easing )
        {
            return SetMotionColorRGB( last_r , last_g , last_b , easing , 0 , _max_frame );
        }

        // 光度RGB
        public GMotion SetMotionColorRGB( float last_r , float last_g , float last_b , float easing , int startindex )
        {
            return SetMotionColorRGB( last_r , last_g , last_b , easing , startindex , _max_frame - startindex );
        }

        // 光度RGB
        public GMotion SetMotionColorRGB( float last_r , float last_g , float last_b , float easing , int startindex , int count )
        {
            // Three separate channel arrays, sharing the same easing and span.
            SetMotionColorR( last_r , easing , startindex , count );
            SetMotionColorG( last_g , easing , startindex , count );
            SetMotionColorB( last_b , easing , startindex , count );
            return this;
        }


        /// <summary>
        /// idx をコマとして座標を表示更新
        /// </summary>
        /// <param name="idx"></param>
        private void Refresh( int idx )
        {
            // Without a target, nothing is written.
            if ( _dp == null || _dp.transform == null )
            {
                return;
            }

            // The index is clamped into 0 .. frame count - 1, so out-of-range indices show the
            // first or last frame.
            if ( idx < 0 )
            {
                idx = 0;
            }
            if ( idx >= _max_frame )
            {
                idx = _max_frame - 1;
            }

            // Any exception stops the rest of this frame's writes and is swallowed, so the motion
            // keeps counting and tries again on the next frame.
            try
            {
                // 座標
                if ( _list_x != null || _list_y != null )
                {
                    // Z is kept from the current position, and only the axes that have arrays are
                    // replaced before the result goes to GUnity.ChangePos.
                    Vector3 v = new Vector3( _dp.transform.localPosition.x , _dp.transform.localPosition.y , _dp.transform.localPosition.z );
                    if ( _list_x != null )
                    {
                        v.x = _list_x[idx];
                    }
                    if ( _list_y != null )
                    {
                        v.y = _list_y[idx];
                    }
                    GUnity.ChangePos( _dp.transform , v );
                }

                // 拡大率
                if ( _list_scaleX != null || _list_scaleY != null )
                {
                    // Scale Z is set to 1 whenever either scale array exists.
                    Vector3 v = new Vector3( _dp.transform.localScale.x , _dp.transform.localScale.y , 1 );
                    if ( _list_scaleX != null )
                    {
                        v.x = _list_scaleX[idx];
                    }
                    if ( _list_scaleY != null )
                    {
                        v.y = _list_scaleY[idx];
                    }
                    GUnity.ChangeScale( _dp.transform , v );
                }

                // 回転
                if ( _list_rotate != null )
                {
                    // Writes the whole local rotation, so any X or Y rotation on the object is
                    // reset to 0 while this motion runs.
                    _dp.transform.localRotation = Quaternion.Euler( 0f , 0f , _list_rotate[idx] );
                }

                // 透過度
                if ( _list_alpha != null )
                {
                    // With a component target, alpha goes to the GMonoBehaviour if the target is
                    // one, otherwise to the UIWidget; a target of neither type gets no alpha.
                    if ( _monoBehaviour != null )
                    {
                        if ( _target_as_GMonoBehaviour != null )
                        {
                            _target_as_GMonoBehaviour.alpha = _list_alpha[idx];
                        }
                        else if ( _target_as_UIWidget != null )
                        {
                            _target_as_UIWidget.alpha = _list_alpha[idx];
                        }
                    }
                    else
                    {
                        // Plain GameObject target: every UIWidget under this object, including
                        // inactive ones, receives the same alpha. The list is fetched again each
                        // frame, so widgets added during the motion are picked up.
                        UIWidget[] tarr = GetComponentsInChildren<UIWidget>(true);
                        if ( tarr != null )
                        {
                            foreach ( UIWidget g in tarr )
                            {
                                g.alpha = _list_alpha[idx];
                            }
                        }
                    }
                }

                // 光度
                if ( _list_color_R != null || _list_color_G != null || _list_color_B != null )
                {
                    Color cv;
                    cv = new Color();

                    if ( _monoBehaviour != null )
                    {
                        if ( _target_as_GMonoBehaviour != null )
                        {
                            // Start from the current colour so that its alpha, and any channel
                            // without an array, are kept.
                            cv = _target_as_GMonoBehaviour.color;
                        }
                        else if ( _target_as_UIWidget != null )
                        {
                            cv = _target_as_UIWidget.color;
                        }

                        if ( _list_color_R != null )
                        {
                            cv.r = _list_color_R[idx];
                        }
                        if ( _list_color_G != null )
                        {
                            cv.g = _list_color_G[idx];
                        }
                        if ( _list_color_B != null )
                        {
                            cv.b = _list_color_B[idx];
                        }

                        // Writes back to the same component it read from; a target of neither type
                        // gets no colour.
                        if ( _target_as_GMonoBehaviour != null )
                        {
                            _target_as_GMonoBehaviour.color = cv;
                        }
                        else if ( _target_as_UIWidget != null )
                        {
                            _target_as_UIWidget.color = cv;
                        }
                    }
                    else
                    {
                        UIWidget[] wlist = GetComponentsInChildren<UIWidget>(true);
                        if ( wlist != null )
                        {
                            foreach ( UIWidget g in wlist )
                            {
                                // Each widget keeps its own alpha and unanimated channels; only
                                // the animated channels are overwritten, with values shared by all
                                // widgets.
                                cv = g.color;
                                if ( _list_color_R != null )
                                {
                                    cv.r = _list_color_R[idx];
                                }
                                if ( _list_color_G != null )
                                {
                                    cv.g = _list_color_G[idx];
                                }
                                if ( _list_color_B != null )
                                {
                                    cv.b = _list_color_B[idx];
                                }
                                g.color = cv;
                            }
                        }
                    }
                }
            }
            catch
            {
                // nop
            }
        }

        void Update()
        {
            // Delay frames are spent before the counter moves. While waiting, nothing is
            // refreshed, so the target shows its current state, not frame 0.
            if ( _delay > 0 )
            {
                _delay --;
                return;
            }

            // The counter is advanced before use, and the index shown is counter - 1. With 3
            // frames, the first update shows index 0, the second shows index 1, and the third
            // reaches the count and ends the pass instead of refreshing.
            _count_frame ++;
            if ( _count_frame >= _max_frame )
            {
                // Loop mode restarts at 0 and counts the pass; the following update shows index 0
                // again.
                if ( isLoop )
                {
                    _count_frame = 0;
                    _repeatCount ++;
                }
                else
                {
                    // もし、消すなら
                    if ( _isDisposeAtComplete )
                    {
                        // Disposing the target: a GMonoBehaviour is told to dispose itself, and
                        // anything else has its whole GameObject destroyed.
                        if ( _target_as_GMonoBehaviour != null )
                        {
                            _target_as_GMonoBehaviour.Dispose( null );
                        }
                        else
                        {
                            Destroy( _dp.gameObject );
                        }
                    }

                    // 自分を消す
                    Dispose();
                }
            }
            else
            {
                // 表示をリロード
                int n_pos = _count_frame - 1;
                if ( n_pos >= _max_frame - 1 )
                {
                    n_pos = _max_frame - 1;
                }
                Refresh( n_pos );
            }
        }

        // 破棄
        public void Dispose()
        {
            // The final frame is applied before the arrays are dropped, so every disposal,
            // including through RemoveAllMotion, leaves the target at its end values.
            Refresh( _max_frame - 1 );
            _list_x = null;
            _list_y = null;
            _list_alpha = null;
            _list_scaleX = null;
            _list_scaleY = null;
            _list_color_R = null;
            _list_color_G = null;
            _list_color_B = null;
            _list_rotate = null;
            // Clearing _dp turns any later Refresh into a no-op.
            _dp = null;

            // OnDispose runs after the final frame is shown and before the component is destroyed.
            if ( OnDispose != null )
            {
                OnDispose();
            }

            // Removes only this component; the target object stays unless Update already disposed
            // or destroyed it.
            Destroy( this );
        }
    }
}
