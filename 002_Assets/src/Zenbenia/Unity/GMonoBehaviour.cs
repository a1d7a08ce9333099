/*
 * Unity component base that adds pointer hit areas, shared drag tracking, position and scale
 * helpers, prefab instantiation and an event dispatcher. Each frame Update tests the touch area
 * for a press or release inside it. It also tests the drag area against one pointer delta,
 * computed once per frame and shared through static fields by all instances. Hits become
 * OnGTouchDown, OnGTouchUp and OnGDrag calls, which dispatch events through an inner
 * EventDispatcher with this component as currentTarget. Dispose announces OnDispose, detaches
 * listeners in both directions and destroys the GameObject; Unity's OnDestroy routes to it as
 * well.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Zenbenia.Unity
{
    public class GMonoBehaviour : MonoBehaviour, IEventDispatcher
    {
        /// <summary>
        /// Static pointer state shared by all instances. The two frame numbers make UpdateDragPoint
        /// and UpdateDrag run at most once per frame, however many components call them.
        /// </summary>
        static int __frame_last_drag = 0;
        static int __frame_last_update_drag_point = 0;
        static Vector2 __last_mouse_pos;
        static Vector2 __mouse_moved;
        static bool _is_draging = false;
        /// <summary>
        /// Components whose drags are resolved together by UpdateDrag, so that one pointer movement
        /// drives at most one of them.
        /// </summary>
        static List<GMonoBehaviour> __list_drags = new List<GMonoBehaviour>();

        public const string EVENT_DISPOSE = "OnDispose";

        public const string EVENT_CLOSE = "OnClose";

        public const string EVENT_CLICK = "OnClick";

        /// <summary>
        /// Prunes null and disposed entries first, then adds gm only if it is not already present,
        /// so the queue holds no duplicates.
        /// </summary>
        public static void AddToDragQueue(GMonoBehaviour gm)
        {
            __list_drags.RemoveAll((mb) =>
            {
                return mb == null || mb.isDisposed;
            });

            if (__list_drags.IndexOf(gm) >= 0)
            {
                return;
            }
            
            __list_drags.Add(gm);

        }

        public static void RemoveFromDragQueue(GMonoBehaviour gm)
        {
            __list_drags.Remove(gm);
            __list_drags.RemoveAll((mb) =>
            {
                return mb == null || mb.isDisposed;
            });
        }
        public static bool GetIsInDragQueue(GMonoBehaviour gm)
        {
            return __list_drags.IndexOf(gm) >= 0;
        }
        
        /// <summary>
        /// Leaves _is_draging true only when a single pointer is held and has moved since the last
        /// frame. On the frame the press starts it just records the position, and later frames
        /// store the movement. For example, a last position of (100,200) and a current one of
        /// (110,195) give a raw delta of (10,-5), which GScreen.ConvertAsRatio turns into
        /// __mouse_moved.
        /// </summary>
        static void UpdateDragPoint()
        {

            if (__frame_last_update_drag_point == Time.frameCount)
            { return; }



            __frame_last_update_drag_point = Time.frameCount;
            // Reset before the early returns, so a released pointer or a second finger ends the
            // drag on this frame.
            _is_draging = false;


            Vector2 v;
            bool is_one = false;
            if (GUnityPlatform.isMobile)
            {
                if (Input.touchCount != 1)
                {
                    return;
                }

                var touch = Input.GetTouch(0);

                if (touch.phase == TouchPhase.Ended)
                {
                    return;
                }

                v = touch.position;
                is_one = (touch.phase == TouchPhase.Began);

            }
            else
            {
                if (!Input.GetMouseButton(0)) //left, right, middle
                {
                    return;
                }


                v = Input.mousePosition;
                is_one = Input.GetMouseButtonDown(0);

            }


            if (is_one)
            {
                __last_mouse_pos = v;
                return;
            }



            if (__last_mouse_pos == v)
            {
                return;
            }

            __mouse_moved = GScreen.ConvertAsRatio(v - __last_mouse_pos);
            __last_mouse_pos = v;

            _is_draging = true;
        }


        /// <summary>
        /// Walks the queue from the end and stops at the first component whose drag area contains
        /// the pointer. Later-added members therefore take priority, and the others get no OnGDrag
        /// that frame.
        /// </summary>
        static void UpdateDrag()
        {
            if (__frame_last_drag == Time.frameCount)
            { return; }

            __frame_last_drag = Time.frameCount;

            for (int i = __list_drags.Count - 1; i >= 0; i--)
            {
                // Guards against the list shrinking while OnGDrag callbacks run.
                if (i >= __list_drags.Count)
                {
                    continue;
                }

                var mb = __list_drags[i];

                if (mb == null)
                {
                    __list_drags.RemoveAt(i);
                    continue;
                }

                var is_draged = mb.CheckGDrag(mb.areaGDrag);

                if (is_draged)
                {
                    break;
                }
            }
        }



        public GScreenArea areaGTouch { get; set; }
        public GScreenArea areaGDrag { get; set; }

        /// <summary>
        /// Multiplier applied to both drag speeds every frame; the dragSpeedReduceRate setter
        /// clamps it to 0..1.
        /// </summary>
        float _dragSpeedReduceRate = 0.8f;
        protected float alp = 1;
        protected Color _color = new Color(1, 1, 1, 1);

        protected Camera _cameraG;
        /// <summary>
        /// Found lazily as the first Camera under this object's root, inactive ones included. It
        /// stays cached until SetCameraG replaces it or Dispose clears it.
        /// </summary>
        protected Camera cameraG
        {
            get
            {
                if (_cameraG == null)
                {
                    _cameraG = GetFirstCamera(transform);
                }
                return _cameraG;
            }
        }

        public static Camera GetFirstCamera(Transform t)
        {
            return (t.transform != null && t.transform.root != null) ? t.transform.root.GetComponentInChildren<Camera>(true) : null;
        }

        /// <summary>
        /// Clamps only the right and bottom edges, in PositionInScreen units. For example, with a
        /// screen width of 1000, a margin of 10 and a w of 100, an x of 950 gives 950+110 &gt;=
        /// 1000, so x becomes 890. Does nothing when the component has no camera.
        /// </summary>
        public static void CorrectPosIntoScreen(GMonoBehaviour mb, int w, int h)
        {
            if (mb.cameraG == null)
            {
                return;
            }

            Vector3 v = mb.PositionInScreen;

            if (v.x + (w + GScreen.margin_width_half_with_ratio) >= GScreen.width)
            {
                v.x = GScreen.width - (w + GScreen.margin_width_half_with_ratio);
            }

            if (v.y - (h + GScreen.margin_height_half_with_ratio) <= 0)
            {
                v.y = h + GScreen.margin_height_half_with_ratio;
            }

            mb.PositionInScreen = v;
        }

        public virtual void Awake()
        {

        }

        public virtual void Start()
        {

        }


        const float MIN_DRAG_SPEED = 3f;
        float _dragSpeedX = 0;
        float _dragSpeedY = 0;


        /// <summary>
        /// Drag speeds decay even on frames with no drag. With the default rate of 0.8, a speed of
        /// 10 becomes 8, 6.4, 5.12, 4.1, 3.28 and then 2.62, which is below MIN_DRAG_SPEED and
        /// snaps to 0.
        /// </summary>
        public virtual void Update()
        {
            if (areaGTouch != null)
            {
                CheckGTouch(areaGTouch);
            }

            if (areaGDrag != null)
            {
                // Queued components share one UpdateDrag per frame; components outside the queue
                // test their own area directly.
                if (GetIsInDragQueue(this))
                {
                    UpdateDrag();
                }
                else
                {
                    CheckGDrag(areaGDrag);
                }

                _dragSpeedX *= dragSpeedReduceRate;
                _dragSpeedY *= dragSpeedReduceRate;

                if (Math.Abs(_dragSpeedX) < MIN_DRAG_SPEED)
                {
                    _dragSpeedX = 0;
                }
                if (Math.Abs(_dragSpeedY) < MIN_DRAG_SPEED)
                {
                    _dragSpeedY = 0;
                }
            }
        }

        public virtual void OnClick()
        {
        }

        public virtual void OnDrag(Vector2 delta)
        {
        }

        /// <summary>
        /// Runs Dispose when Unity destroys the object before it was disposed, so OnDispose
        /// listeners and registrations are still released.
        /// </summary>
        public virtual void OnDestroy()
        {
            isDestroyed = true;
            if (!isDisposed)
            {
                Dispose();
            }
        }


        public void SetCameraG(Camera cm)
        {
            _cameraG = cm;
        }

        /// <summary>
        /// Converts the transform position into the screen coordinates of cm and back into world
        /// space.
        /// </summary>
        public Vector3 PositionAtCamera(Camera cm)
        {
            return cm.ScreenToWorldPoint(cm.WorldToScreenPoint(transform.position));
        }

        /// <summary>
        /// Screen position in the scaled units used by hit areas: the screen point converted with
        /// GScreen.ConvertAsRatio and multiplied by the camera's orthographicSize. The setter
        /// applies the inverse steps. With no camera it reads as the zero vector and ignores
        /// writes.
        /// </summary>
        public Vector3 PositionInScreen
        {
            get
            {
                if (cameraG == null)
                {
                    return new Vector3();
                }
                return GScreen.ConvertAsRatio(cameraG.WorldToScreenPoint(transform.position)) * cameraG.orthographicSize;
            }
            set
            {
                if (cameraG == null)
                {
                    return;
                }
                transform.position = cameraG.ScreenToWorldPoint(GScreen.DeconvertAsRatio(value / cameraG.orthographicSize));
            }
        }

        public static Vector3 GetPositionInScreen(Transform t)
        {
            Camera cm = GetFirstCamera(t);

            if (cm == null)
            {
                return new Vector3();
            }
            return GScreen.ConvertAsRatio(cm.WorldToScreenPoint(t.position)) * cm.orthographicSize;
        }

        protected bool CheckVectorInArea(GScreenArea area, Vector2 v)
        {
            return CheckVectorInArea(area, v, PositionInScreen);
        }

        /// <summary>
        /// The area is anchored at its top-left corner, offsetX across and offsetY up from the
        /// object's position. It extends width to the right and height downward, with offsets
        /// scaled by this object's lossy scale relative to the camera's. For example, with a ratio
        /// of 1, a position of (0,0) and GScreenArea(100,50), x must lie in -50..50 and y in
        /// -25..25.
        /// </summary>
        protected bool CheckVectorInArea(GScreenArea area, Vector2 v, Vector2 mypos_in_screen)
        {
            if (transform == null)
            {
                return false;
            }

            float x_ratio = (transform.lossyScale.x / cameraG.transform.lossyScale.x);
            float y_ratio = (transform.lossyScale.y / cameraG.transform.lossyScale.y);


            return
                v.x >= (mypos_in_screen.x + (area.offsetX * x_ratio)) && v.x <= ((mypos_in_screen.x + ((area.offsetX + area.width) * x_ratio)))
            && v.y <= (mypos_in_screen.y + (area.offsetY * y_ratio)) && v.y >= (mypos_in_screen.y + ((area.offsetY - area.height) * y_ratio))
            ;
        }

        /// <summary>
        /// Fires only on the frame a single touch or the left mouse button goes down or up; held,
        /// moved or multi-touch input returns early. The point is converted into PositionInScreen
        /// units, and the handlers receive it relative to the object's position.
        /// </summary>
        private void CheckGTouch(GScreenArea area)
        {
            if (area == null || cameraG == null)
            {
                return;
            }


            bool is_down = false;

            Vector2 p;

            if (GUnityPlatform.isMobile)
            {
                if (Input.touchCount != 1)
                {
                    return;
                }

                var touch = Input.GetTouch(0);

                if (touch.phase == TouchPhase.Began)
                {
                    is_down = true;
                }
                else if (touch.phase != TouchPhase.Ended)
                {
                    return;
                }
                p = touch.position;
            }
            else
            {

                if (Input.GetMouseButtonDown(0)) //left, right, middle
                {
                    is_down = true;
                }
                else if (!Input.GetMouseButtonUp(0)) //left, right, middle
                {
                    return;
                }

                p = Input.mousePosition;
            }



            // Same conversion as PositionInScreen, so the point and my_pos are comparable in
            // CheckVectorInArea.
            p = GScreen.ConvertAsRatio(p) * cameraG.orthographicSize;


            Vector2 my_pos = GScreen.ConvertAsRatio(cameraG.WorldToScreenPoint(transform.position)) * cameraG.orthographicSize;



            if (CheckVectorInArea(area, p, my_pos))
            {
                if (is_down)
                {
                    OnGTouchDown(p - my_pos);
                }
                else
                {
                    OnGTouchUp(p - my_pos);
                }
            }
        }


        public virtual void OnGTouchDown(Vector2 pos)
        {

            this.dispatchEvent(GScreenArea.EVENT_G_TOUCH_DOWN, pos);
        }

        public virtual void OnGTouchUp(Vector2 pos)
        {

            this.dispatchEvent(GScreenArea.EVENT_G_TOUCH_UP, pos);
        }

        /// <summary>
        /// Returns true only when a drag is in progress this frame and the current pointer
        /// position, converted with GScreen.ConvertAsRatio, lies in the area; by then OnGDrag has
        /// already run. Objects inactive in the hierarchy never match.
        /// </summary>
        private bool CheckGDrag(GScreenArea area)
        {
            if (area == null || cameraG == null)
            {
                return false;
            }

            if (this.gameObject != null && !this.gameObject.activeInHierarchy)
            {
                return false;
            }

            UpdateDragPoint();

            if (!_is_draging) return false;
            
            Vector2 md = GScreen.ConvertAsRatio(__last_mouse_pos);

            if (CheckVectorInArea(area, md))
            {
                this.OnGDrag(__mouse_moved);

                return true;
            }
            return false;
        }

        protected float dragSpeedX
        {
            get
            {
                return _dragSpeedX;
            }
        }
        protected float dragSpeedY
        {
            get
            {
                return _dragSpeedY;
            }
        }
        /// <summary>
        /// For example, setting 1.5 stores 1 and setting -0.2 stores 0.
        /// </summary>
        protected float dragSpeedReduceRate
        {
            get { return _dragSpeedReduceRate; }
            set
            {
                _dragSpeedReduceRate = Math.Min(1, Math.Max(value, 0));
            }
        }
        /// <summary>
        /// Adds the delta to the drag speeds that Update decays, then dispatches EVENT_G_DRAG with
        /// the delta as payload.
        /// </summary>
        public virtual void OnGDrag(Vector2 delta)
        {
            _dragSpeedX += delta.x;
            _dragSpeedY += delta.y;

            this.dispatchEvent(GScreenArea.EVENT_G_DRAG, delta);
        }

        public bool isTouching
        {
            get
            {
                return GUnity.isTouching;
            }
        }

        public float alpha
        {
            get
            {
                return alp;
            }

            set
            {
                this.SetAlpha(value, true);
            }
        }

        /// <summary>
        /// Applies the value to every UIWidget below this object, inactive ones included.
        /// </summary>
        public virtual void SetAlpha(float value, bool bWithUIWidget)
        {
            this.alp = value;
            UIWidget[] widgets = GetComponentsInChildren<UIWidget>(true);
            if (widgets != null)
            {
                for (int i = 0; i < widgets.Length; i++)
                {
                    widgets[i].alpha = this.alp;
                }
            }
        }

        public Color color
        {
            get
            {
                return _color;
            }

            set
            {
                this.SetColor(value, true);
            }
        }

        /// <summary>
        /// Widgets are recolored only when bWithUIWidget is true; the color property setter passes
        /// true.
        /// </summary>
        public virtual void SetColor(Color value, bool bWithUIWidget)
        {
            this._color = value;
            if (bWithUIWidget)
            {
                UIWidget[] widgets = GetComponentsInChildren<UIWidget>(true);
                if (widgets != null)
                {
                    for (int i = 0; i < widgets.Length; i++)
                    {
                        widgets[i].color = this._color;
                    }
                }
            }
        }

        /// <summary>
        /// The getters read the local position and return 0 when there is no transform; the setters
        /// go through GUnity.
        /// </summary>
        public float x
        {
            get
            {
                return transform == null ? 0 : transform.localPosition.x;
            }
            set
            {
                GUnity.SetX(this, value);
            }
        }

        public float y
        {
            get
            {
                return transform == null ? 0 : transform.localPosition.y;
            }
            set
            {
                GUnity.SetY(this, value);
            }
        }

        public float z
        {
            get
            {
                return transform == null ? 0 : transform.localPosition.z;
            }
            set
            {
                GUnity.SetZ(this, value);
            }
        }

        public Vector3 xyz
        {
            get
            {
                return transform == null ? Vector3.zero : transform.localPosition;
            }

            set
            {
                GUnity.SetXYZ(this, value);
            }
        }

        public float xScale
        {
            get
            {
                return transform == null ? 0 : transform.localScale.x;
            }
            set
            {
                GUnity.SetScaleX(this, value);
            }
        }

        public float yScale
        {
            get
            {
                return transform == null ? 0 : transform.localScale.y;
            }
            set
            {
                GUnity.SetScaleY(this, value);
            }
        }
        public void SetX(float x)
        {
            GUnity.SetX(this, x);
        }

        public void SetY(float y)
        {
            GUnity.SetY(this, y);
        }
        public void SetZ(float z)
        {
            GUnity.SetZ(this, z);
        }

        public void SetXY(float x, float y)
        {
            GUnity.SetXY(this, x, y);
        }

        public void SetXYZ(float x, float y, float z)
        {
            GUnity.SetXYZ(this, x, y, z);
        }

        public void SetScales(float s)
        {
            this.SetScale(s, s);
        }

        public void SetScale(float xs, float ys)
        {
            GUnity.SetScale(this, xs, ys);
        }

        public void SetRotation(float r)
        {
            GUnity.SetRotation(this, r);
        }

        public void BringForward()
        {
            GNGUI.BringForward(this, true);
        }


        public T AddComponent<T>() where T : Component
        {
            return gameObject.AddComponent<T>();
        }

        static long _next_number_of_create = 0;
        /// <summary>
        /// Appends a static counter, so names are unique for the run: "Enemy" gives "Enemy1", and
        /// the next call with any prefix gets 2.
        /// </summary>
        public static string GetNextName(string path_prefab)
        {
            return path_prefab + (++_next_number_of_create);
        }

        /// <summary>
        /// Without a name, the type's short name plus a counter is used, so
        /// Zenbenia.Unity.GMonoBehaviour might give "GMonoBehaviour3". Local position and scale are
        /// reset only when a parent is given.
        /// </summary>
        public static T NewGameObject<T>(Transform parent_transform, string name_of_object = null)
            where T : Component
        {
            if (name_of_object == null)
            {
                string[] path_split = typeof(T).ToString().Split('.');
                name_of_object = GetNextName(path_split[path_split.Length - 1]);
            }


            var go = new GameObject(name_of_object);

            if (parent_transform != null)
            {
                GUnity.AddChildTo(go, parent_transform.gameObject, true, true);
                InitObjectView(go);
            }
            return go.AddComponent<T>();
        }



        public static T New<T>(string path_prefab, Transform parent_transform = null, string name_of_object = null)
        {
            return LoadResource<T>(path_prefab, parent_transform, name_of_object);

        }

        public static T LoadResource<T>(string path_prefab, Transform parent_transform, string name_of_object = null)
        {
            return GMonoBehaviour.LoadResource(path_prefab, parent_transform, name_of_object).GetComponent<T>();
        }

        /// <summary>
        /// The default name is the last path segment plus a counter, so "UI/Panel" might become
        /// "Panel7". Returns null when the path does not load a GameObject; a loaded instance is
        /// activated.
        /// </summary>
        public static GameObject LoadResource(string path_prefab, Transform parent_transform, string name_of_object = null)
        {
            if (name_of_object == null)
            {
                string[] path_split = path_prefab.Split('/');
                name_of_object = GetNextName(path_split[path_split.Length - 1]);
            }

            System.Object obj = Resources.Load(path_prefab);

            if (obj is GameObject)
            {
                GameObject go = Instantiate<GameObject>((GameObject)obj, parent_transform, name_of_object);
                if (go != null)
                {
                    go.SetActive(true);
                }

                return go;
            }


            return null;
        }

        public static T Instantiate<T>(GameObject obj, Transform parent_transform, string name_of_object = null)
        {
            // The next depth is read from the parent before the copy is added, so it reflects only
            // the existing children. It is then passed to NGUITools.AdjustDepth for the new
            // object.
            int depth = parent_transform != null ? NGUITools.CalculateNextDepth(parent_transform.gameObject) : 0;
            var itm = parent_transform != null ? GameObject.Instantiate<GameObject>(obj, parent_transform) : GameObject.Instantiate<GameObject>(obj);


            if (itm is GameObject)
            {
                var go = itm;
                if (parent_transform != null)
                {
                    NGUITools.AdjustDepth(go, depth);
                }

                InitGameObject(go, name_of_object);

                // A GameObject request returns the instance itself; any other T is looked up with
                // GetComponent and may be null.
                return typeof(T) == typeof(GameObject) ? (T)Convert.ChangeType(go, typeof(GameObject)) : go.GetComponent<T>();
            }


            return default(T);
        }

        private static void InitGameObject(GameObject go, string name_of_object)
        {
            go.name = name_of_object == null ? GetNextName("obj") : name_of_object;

            InitObjectView(go);
        }

        public static void InitObjectView(GameObject go)
        {
            go.transform.localScale = Vector3.one;
            go.transform.localPosition = Vector3.zero;
        }

        public static void ChangePos(Transform t, Vector3 v)
        {
            GUnity.ChangePos(t, v);
        }

        public static void ChangeScale(Transform t, Vector3 v)
        {
            GUnity.ChangeScale(t, v);
        }

        public void Log(string s)
        {
        }

        #region Event & Dispatcher

        EventManager _eventManager;
        /// <summary>
        /// Created on first use and never recreated after disposal, so it returns null once this
        /// object is disposed.
        /// </summary>
        public EventManager eventManager
        {
            get
            {
                if (_eventManager == null && !isDisposed)
                {
                    _eventManager = new EventManager();
                }
                return _eventManager;
            }
        }

        /// <summary>
        /// Disposes items from the end, then clears the list. Passing evtManager lets each disposed
        /// item remove its subscriptions from that manager.
        /// </summary>
        public static void ClearListDispatcher<T>(List<T> arr, EventManager evtManager = null) where T : IEventDispatcher
        {
            if (arr == null)
            {
                return;
            }

            for (int i = arr.Count - 1; i >= 0; i--)
            {
                T t = arr[i];
                if (t != null)
                {
                    t.Dispose(evtManager);
                }
            }
            arr.Clear();
        }

        public void ClearListDispatcher<T>(List<T> arr) where T : IEventDispatcher
        {
            ClearListDispatcher<T>(arr, eventManager);
        }

        /// <summary>
        /// Inner dispatcher holding this component's listeners. It is null after Dispose, which
        /// turns every add, remove and dispatch into a no-op.
        /// </summary>
        EventDispatcher _dispatcher = new EventDispatcher();

        public bool isDisposed
        {
            get;
            protected set;
        }

        public bool isDestroyed
        {
            get;
            protected set;
        }

        public void addEventListener(string type, GEvent.EventFunction func)
        {
            if (_dispatcher != null)
            {
                _dispatcher.addEventListener(type, func);
            }

        }
        public void removeEventListener(string type)
        {
            removeEventListener(type, null);
        }


        public void removeEventListener(string type, GEvent.EventFunction func)
        {
            if (_dispatcher != null)
            {
                _dispatcher.removeEventListener(type, func);
            }
        }

        public bool hasListener()
        {
            return _dispatcher != null ? _dispatcher.hasListener() : false;
        }

        public void dispatchEvent(string sType)
        {
            if (_dispatcher == null)
            {
                return;
            }

            // Makes listeners see this component as currentTarget, so GetTarget<T> can cast it to
            // the subclass.
            _dispatcher.invoker = this;
            _dispatcher.dispatchEvent(sType);
        }

        public void dispatchEvent<T>(string sType, T v)
        {
            if (_dispatcher == null)
            {
                return;
            }

            _dispatcher.invoker = this;
            _dispatcher.dispatchEvent(sType, v);
        }

        public void dispatchEvent(GEvent evt)
        {
            if (_dispatcher == null)
            {
                return;
            }

            _dispatcher.invoker = this;
            _dispatcher.dispatchEvent(evt);
        }


        /// <summary>
        /// Order matters. OnDispose goes out while listeners are still registered, and the areas
        /// are cleared so Update stops hit tests. Next, evtm drops entries whose target is this,
        /// and the dispatcher is emptied without a second event. The component's own manager then
        /// detaches everything this object subscribed to elsewhere. Finally the GameObject is
        /// destroyed; the this != null check uses Unity's overloaded comparison, which is false for
        /// an already destroyed component.
        /// </summary>
        public virtual void Dispose(EventManager evtm=null)
        {
            if (isDisposed) { return; }

            dispatchEvent(EVENT_DISPOSE);


            areaGDrag = null;
            areaGTouch = null;
            _cameraG = null;

            if (evtm != null)
            {
                evtm.RemoveEventListener(this);
            }

            if (_dispatcher != null)
            {
                _dispatcher.DisposeNoEvent();
            }
            _dispatcher = null;



            if (_eventManager != null) { _eventManager.Dispose(); }
            _eventManager = null;

            isDisposed = true;

            if (this != null && this.gameObject != null)
            {
                DestroyObject(this.gameObject);
            }
        }

        /// <summary>
        /// When registered for OnDispose on another dispatcher, currentTarget is the disposed
        /// object, and every subscription this component's manager holds on it is dropped.
        /// </summary>
        public void OnDisposeTarget(GEvent e)
        {
            if (eventManager != null)
            {
                eventManager.RemoveEventListener(e.currentTarget);
            }
        }

        #endregion

        /// <summary>
        /// Hit rectangle in PositionInScreen units, placed by its left and top offsets from the
        /// owner's position.
        /// </summary>
        public class GScreenArea
        {
            public const string EVENT_G_DRAG = "OnGDrag";
            public const string EVENT_G_TOUCH_UP = "OnGTouchUp";
            public const string EVENT_G_TOUCH_DOWN = "OnGTouchDown";

            public float width;
            public float height;
            public float offsetX;
            public float offsetY;

            public GScreenArea()
            {
            }

            public GScreenArea(float f_width, float f_height, float f_offsetX, float f_offsetY)
            {
                width = f_width;
                height = f_height;
                offsetX = f_offsetX;
                offsetY = f_offsetY;
            }

            /// <summary>
            /// Centers the rectangle on the owner: a width of 100 and a height of 50 give an
            /// offsetX of -50 and an offsetY of 25.
            /// </summary>
            public GScreenArea(float f_width, float f_height)
            {
                width = f_width;
                height = f_height;

                offsetX = f_width / -2f; //left start
                offsetY = f_height / 2f; //top start

            }

            public void DrawGizmos(Transform trans)
            {
            }
        }
    }
}
