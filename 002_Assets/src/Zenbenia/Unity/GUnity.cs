/*
 * Gathers static helpers for Unity objects: per-frame touch state, quitting, loading a texture
 * from Resources, and extension methods for activation, destruction, parenting and local transform
 * values. The touch state lives in static fields and is refreshed at most once per frame, lazily,
 * whenever one of the three touch getters is read. Most extensions have a GameObject form and a
 * Component form, where one usually forwards to the other. Only some of them check for null, so
 * callers of the rest must pass live objects.
 */
using UnityEngine;

namespace Zenbenia.Unity
{
    /// <summary>
    /// GameObject / Component をよく使う形で操作するためのパッケージ
    /// GUnity.SetX(obj, x) とも obj.SetX(x) とも呼べるように拡張メソッドにしてある
    /// </summary>
    public static class GUnity
    {
        #region Touch

        // 最後にタッチ状態を調べたフレーム
        static int __frame_last_update_touch = -1;

        // 押されている
        static bool _is_touching = false;

        // このフレームで離された
        static bool _is_touch_up = false;

        // 押し始めた位置が記録済み
        static bool _has_first_touch = false;

        // 押し始めた位置 (GScreen の比率座標)
        static Vector2 _first_touch;

        /// <summary>
        /// Callers reach this only through the getters, so a frame in which none of them is read
        /// has its press or release missed.
        /// </summary>
        static void UpdateTouch()
        {
            // Any later read in the same frame returns the stored state, so every caller sees the
            // same values that frame.
            if (__frame_last_update_touch == Time.frameCount)
            { return; }

            __frame_last_update_touch = Time.frameCount;

            bool is_down = false;
            Vector2 p = Vector2.zero;

            if (GUnityPlatform.isMobile)
            {
                // Only the first touch is examined; other fingers count only toward touching.
                _is_touching = Input.touchCount > 0;
                _is_touch_up = false;

                if (Input.touchCount > 0)
                {
                    var touch = Input.GetTouch(0);
                    is_down = (touch.phase == TouchPhase.Began);
                    // Only the Ended phase counts as a release; a Canceled touch does not set it.
                    _is_touch_up = (touch.phase == TouchPhase.Ended);
                    p = touch.position;
                }
            }
            else
            {
                // Only the left mouse button is used.
                _is_touching = Input.GetMouseButton(0); //left, right, middle
                is_down = Input.GetMouseButtonDown(0);
                _is_touch_up = Input.GetMouseButtonUp(0);
                p = Input.mousePosition;
            }

            // 押し始めを見ていないまま離された時は、離した位置を押し始めとする
            if (is_down || (_is_touch_up && !_has_first_touch))
            {
                // The stored point is in GScreen ratio coordinates, not pixels.
                _first_touch = GScreen.ConvertAsRatio(p);
            }

            if (is_down)
            {
                _has_first_touch = true;
            }
            if (_is_touch_up)
            {
                // The flag is cleared on release, so the next release seen without a matching
                // press records its own position.
                _has_first_touch = false;
            }
        }

        /// <summary> 押されている </summary>
        public static bool isTouching
        {
            get
            {
                UpdateTouch();
                return _is_touching;
            }
        }

        /// <summary> このフレームで離された </summary>
        public static bool isTouchUp
        {
            get
            {
                UpdateTouch();
                return _is_touch_up;
            }
        }

        /// <summary> 押し始めた位置 (GMonoBehaviour.PositionInScreen と同じ座標) </summary>
        public static Vector2 firstTouch
        {
            get
            {
                UpdateTouch();
                return _first_touch;
            }
        }

        #endregion

        #region Application & Resources

        /// <summary> アプリを終了 </summary>
        public static void ApplicationQuit()
        {
            Application.Quit();
        }

        /// <summary> Resources から Texture を読む </summary>
        public static Texture LoadTexture(string path)
        {
            // Returns null when nothing is found at the path or the asset is not a Texture.
            return Resources.Load(path) as Texture;
        }

        #endregion

        #region Active

        /// <summary>
        /// A call written as go.SetActive(b) binds to Unity's own instance method; this
        /// null-checking version runs only when called as GUnity.SetActive(go, b), and the call
        /// inside it is the instance method, not a recursion.
        /// </summary>
        public static void SetActive(this GameObject go, bool b)
        {
            if (go != null) go.SetActive(b);
        }

        public static void SetActive(this Component c, bool b)
        {
            if (c != null) c.gameObject.SetActive(b);
        }

        public static bool GetActive(this GameObject go)
        {
            // Reads the object's own flag, which can be true while a parent is inactive; go must
            // not be null.
            return go.activeSelf;
        }

        public static bool GetActive(this Component c)
        {
            return c.gameObject.activeSelf;
        }

        public static void ActiveOn(this GameObject go)
        {
            if (go != null) go.SetActive(true);
        }

        public static void ActiveOn(this Component c)
        {
            if (c != null) c.gameObject.SetActive(true);
        }

        public static void ActiveOff(this GameObject go)
        {
            if (go != null) go.SetActive(false);
        }

        public static void ActiveOff(this Component c)
        {
            if (c != null) c.gameObject.SetActive(false);
        }

        public static void DestroyGameObject(this GameObject go)
        {
            // Unity destroys the object at the end of the current frame, so it can still be
            // reached until then.
            GameObject.Destroy(go);
        }

        public static void DestroyGameObject(this Component c)
        {
            GameObject.Destroy(c.gameObject);
        }

        #endregion

        #region Hierarchy

        /// <summary>
        /// child を parent の子にする
        /// bResetPosition: 位置と回転を親の原点に, bResetScale: 拡大率を 1 に
        /// layer は親に合わせる
        /// </summary>
        public static GameObject AddChildTo(this GameObject child, GameObject parent, bool bResetPosition = true, bool bResetScale = true)
        {
            Transform t = child.transform;
            // Setting parent keeps the world position, so the reset below is what puts the child
            // at the parent's origin.
            t.parent = parent.transform;

            if (bResetPosition)
            {
                t.localPosition = Vector3.zero;
                // Rotation is reset together with position under the same flag.
                t.localRotation = Quaternion.identity;
            }
            if (bResetScale)
            {
                t.localScale = Vector3.one;
            }

            // Only the child object itself gets the parent's layer; its own children keep theirs.
            child.layer = parent.layer;
            return child;
        }

        public static void AddChildTo(this GameObject child, Component parent, bool bResetPosition = true, bool bResetScale = true)
        {
            AddChildTo(child, parent.gameObject, bResetPosition, bResetScale);
        }

        public static void AddChildTo(this Component child, GameObject parent, bool bResetPosition = true, bool bResetScale = true)
        {
            AddChildTo(child.gameObject, parent, bResetPosition, bResetScale);
        }

        public static void AddChildTo(this Component child, Component parent, bool bResetPosition = true, bool bResetScale = true)
        {
            AddChildTo(child.gameObject, parent.gameObject, bResetPosition, bResetScale);
        }

        #endregion

        #region Position

        public static void ChangePos(Transform t, Vector3 v)
        {
            t.localPosition = v;
        }

        public static void ChangeScale(Transform t, Vector3 v)
        {
            t.localScale = v;
        }

        public static float x(this GameObject go)
        {
            return go.transform.localPosition.x;
        }

        public static float x(this Component c)
        {
            return c.transform.localPosition.x;
        }

        public static float y(this GameObject go)
        {
            return go.transform.localPosition.y;
        }

        public static float y(this Component c)
        {
            return c.transform.localPosition.y;
        }

        public static float z(this GameObject go)
        {
            return go.transform.localPosition.z;
        }

        public static float z(this Component c)
        {
            return c.transform.localPosition.z;
        }

        public static void SetX(this GameObject go, float x)
        {
            // A Transform is a Component, so this forwards to the Component overload.
            SetX(go.transform, x);
        }

        public static void SetX(this Component c, float x)
        {
            Transform t = c.transform;
            Vector3 v = t.localPosition;
            v.x = x;
            t.localPosition = v;
        }

        public static void SetY(this GameObject go, float y)
        {
            SetY(go.transform, y);
        }

        public static void SetY(this Component c, float y)
        {
            Transform t = c.transform;
            Vector3 v = t.localPosition;
            v.y = y;
            t.localPosition = v;
        }

        public static void SetZ(this GameObject go, float z)
        {
            SetZ(go.transform, z);
        }

        public static void SetZ(this Component c, float z)
        {
            Transform t = c.transform;
            Vector3 v = t.localPosition;
            v.z = z;
            t.localPosition = v;
        }

        public static void SetXY(this GameObject go, float x, float y)
        {
            SetXY(go.transform, x, y);
        }

        public static void SetXY(this Component c, float x, float y)
        {
            // The Component form returns quietly on null; the GameObject form reads go.transform
            // first, so go must not be null.
            if (c == null) return;
            Transform t = c.transform;
            // The z value is kept, so sprite ordering by depth is not changed.
            t.localPosition = new Vector3(x, y, t.localPosition.z);
        }

        public static void SetXYZ(this GameObject go, float x, float y, float z)
        {
            go.transform.localPosition = new Vector3(x, y, z);
        }

        public static void SetXYZ(this Component c, float x, float y, float z)
        {
            c.transform.localPosition = new Vector3(x, y, z);
        }

        public static void SetXYZ(this GameObject go, Vector3 v)
        {
            go.transform.localPosition = v;
        }

        public static void SetXYZ(this Component c, Vector3 v)
        {
            c.transform.localPosition = v;
        }

        #endregion

        #region Scale & Rotation

        public static float scaleX(this GameObject go)
        {
            return go.transform.localScale.x;
        }

        public static float scaleX(this Component c)
        {
            return c.transform.localScale.x;
        }

        public static float scaleY(this GameObject go)
        {
            return go.transform.localScale.y;
        }

        public static float scaleY(this Component c)
        {
            return c.transform.localScale.y;
        }

        public static void SetScaleX(this GameObject go, float sx)
        {
            SetScaleX(go.transform, sx);
        }

        public static void SetScaleX(this Component c, float sx)
        {
            Transform t = c.transform;
            Vector3 v = t.localScale;
            v.x = sx;
            t.localScale = v;
        }

        public static void SetScaleY(this GameObject go, float sy)
        {
            SetScaleY(go.transform, sy);
        }

        public static void SetScaleY(this Component c, float sy)
        {
            Transform t = c.transform;
            Vector3 v = t.localScale;
            v.y = sy;
            t.localScale = v;
        }

        public static void SetScale(this GameObject go, float sx, float sy)
        {
            SetScale(go.transform, sx, sy);
        }

        public static void SetScale(this Component c, float sx, float sy)
        {
            Transform t = c.transform;
            // The z scale is kept and only x and y change.
            t.localScale = new Vector3(sx, sy, t.localScale.z);
        }

        /// <summary> 縦横同じ拡大率 </summary>
        public static void SetScales(this GameObject go, float s)
        {
            SetScale(go.transform, s, s);
        }

        /// <summary> 縦横同じ拡大率 </summary>
        public static void SetScales(this Component c, float s)
        {
            // Only the Component form checks for null.
            if (c != null) SetScale(c.transform, s, s);
        }

        /// <summary> Z 軸の回転 (度) </summary>
        public static void SetRotation(this GameObject go, float r)
        {
            // The whole local rotation is replaced, so any x or y rotation is lost.
            go.transform.localRotation = Quaternion.Euler(0f, 0f, r);
        }

        /// <summary> Z 軸の回転 (度) </summary>
        public static void SetRotation(this Component c, float r)
        {
            c.transform.localRotation = Quaternion.Euler(0f, 0f, r);
        }

        /// <summary> from の位置・回転・拡大率を写す </summary>
        public static void CopyTramsform(this Transform t, Transform from, bool bPosition, bool bRotation, bool bScale)
        {
            if (bPosition)
            {
                // Position and rotation are copied in world space while scale is copied as a local
                // value, so the result matches in size only when both parents have the same scale.
                t.position = from.position;
            }
            if (bRotation)
            {
                t.rotation = from.rotation;
            }
            if (bScale)
            {
                t.localScale = from.localScale;
            }
        }

        #endregion
    }
}
