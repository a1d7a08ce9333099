// Stand-in for Unity's engine API: the engine's player loop, which Unity runs itself and a
// plain .NET program has to drive. UnityHost is not a Unity type: it is the host's handle on the
// stand-in (register the scenes, load the first one, step frames). One Step() is one frame:
// Start for new scripts, Update, Invoke'd methods, coroutines, LateUpdate, end-of-frame
// coroutines, pending Destroy()s, pending scene load.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;

namespace UnityEngine
{
    public static class UnityHost
    {
        private static readonly List<GameObject> _objects = new List<GameObject>();
        private static readonly List<MonoBehaviour> _behaviours = new List<MonoBehaviour>();
        private static readonly List<Coroutine> _coroutines = new List<Coroutine>();
        private static readonly List<InvokeEntry> _invokes = new List<InvokeEntry>();
        private static readonly List<Object> _pendingDestroy = new List<Object>();
        private static readonly Dictionary<string, Type[]> _scenes = new Dictionary<string, Type[]>();
        private static string _pendingScene;
        private static int _phase;
        private static string _resourcesRoot;
        private static bool _quitRequested;
        private static int _pendingRequests;

        internal static string _activeScene = string.Empty;

        private sealed class InvokeEntry
        {
            public MonoBehaviour owner;
            public string methodName;
            public double time;
            public float repeatRate;
            public int addedFrame;
            public bool done;
        }

        // ---- host API ------------------------------------------------------------------

        /// <summary>Names the root behaviour that a scene holds (created when the scene loads), and the other
        /// behaviours the scene's root object holds beside it.</summary>
        public static void RegisterScene(string sceneName, Type rootBehaviour, params Type[] others)
        {
            if (rootBehaviour == null || !typeof(MonoBehaviour).IsAssignableFrom(rootBehaviour))
            {
                throw new ArgumentException("a scene's root must be a MonoBehaviour type: " + rootBehaviour);
            }
            var types = new List<Type> { rootBehaviour };
            types.AddRange(others);
            _scenes[sceneName] = types.ToArray();
        }

        /// <summary>How the game's prefabs and scenes are made: an object holding a component of type
        /// <paramref name="component"/> (or derived) holds a <paramref name="companion"/> too. Applied to the
        /// objects built from prefab placeholders and to the blank children that wire serialized fields.</summary>
        public static void RegisterCompanion(Type component, Type companion)
        {
            _companions.Add(new KeyValuePair<Type, Type>(component, companion));
        }

        internal static void AddCompanions(GameObject go, Type added)
        {
            foreach (var rule in _companions)
            {
                if (rule.Key.IsAssignableFrom(added) && go.GetComponent(rule.Value) == null) go.AddComponent(rule.Value)._companion = true;
            }
        }

        private static readonly List<KeyValuePair<Type, Type>> _companions = new List<KeyValuePair<Type, Type>>();

        /// <summary>Loads a scene at once: its root object is created and gets Awake/OnEnable.</summary>
        public static void LoadFirstScene(string sceneName)
        {
            LoadSceneNow(sceneName);
        }

        /// <summary>Runs exactly one frame. Never blocks.</summary>
        public static void Step()
        {
            Time.Advance();

            MonoBehaviour[] scripts = _behaviours.ToArray();
            foreach (MonoBehaviour mb in scripts)
            {
                if (Runnable(mb) && !mb._started && !DestroyPending(mb))
                {
                    mb._started = true;
                    ScriptMethods.CallStart(mb);
                }
            }
            foreach (MonoBehaviour mb in scripts)
            {
                if (Runnable(mb) && mb._started) ScriptMethods.Call(mb, ScriptMethods.For(mb.GetType()).Update);
            }

            ProcessInvokes();

            _phase++;
            ProcessCoroutines(false);

            foreach (MonoBehaviour mb in scripts)
            {
                if (Runnable(mb) && mb._started) ScriptMethods.Call(mb, ScriptMethods.For(mb.GetType()).LateUpdate);
            }

            _phase++;
            ProcessCoroutines(true);

            ProcessDestroys();

            if (_pendingScene != null)
            {
                string scene = _pendingScene;
                _pendingScene = null;
                LoadSceneNow(scene);
            }

            _objects.RemoveAll(o => o._destroyed);
            _behaviours.RemoveAll(b => b._destroyed);
            _coroutines.RemoveAll(c => c._done);
            _invokes.RemoveAll(e => e.done);
        }

        public static void Run(int frames)
        {
            for (int i = 0; i < frames; i++) Step();
        }

        /// <summary>
        /// Steps frames until the condition holds (checked before each frame) or maxFrames have run.
        /// While WWW requests are in flight each frame also takes its time in real time (1/60 s), as on a
        /// device, so the game's own time-outs count as they would there.
        /// </summary>
        public static bool RunUntil(Func<bool> condition, int maxFrames)
        {
            for (int frame = 0; ; frame++)
            {
                if (condition()) return true;
                if (frame >= maxFrames) return false;
                if (Volatile.Read(ref _pendingRequests) > 0) Thread.Sleep(16);
                Step();
            }
        }

        /// <summary>The live root objects of the scene, in creation order.</summary>
        public static IEnumerable<GameObject> RootObjects
        {
            get
            {
                List<GameObject> roots = new List<GameObject>();
                foreach (GameObject go in _objects)
                {
                    if (!go._destroyed && go._inScene && (object)go._transform._parent == null) roots.Add(go);
                }
                return roots;
            }
        }

        /// <summary>
        /// The folder Resources.Load reads (Unity's Resources folder). By default the
        /// 002_Assets/Resources found above the current directory or the program's directory.
        /// </summary>
        public static string ResourcesRoot
        {
            get
            {
                if (_resourcesRoot == null) _resourcesRoot = Resources.FindDefaultRoot();
                return _resourcesRoot;
            }
            set
            {
                _resourcesRoot = value;
                Resources.ClearCache();
            }
        }

        /// <summary>Destroys every object, forgets the scenes, sets time back to 0.</summary>
        public static void Reset()
        {
            _pendingScene = null;
            foreach (GameObject root in RootObjects)
            {
                DestroyNow(root);
            }
            _objects.Clear();
            _behaviours.Clear();
            _coroutines.Clear();
            _invokes.Clear();
            _pendingDestroy.Clear();
            _scenes.Clear();
            _companions.Clear();
            _activeScene = string.Empty;
            _quitRequested = false;
            _phase = 0;
            Time.ResetClock();
            _touchFrame = -10;
            Resources.ClearCache();
            PlayerPrefs.Unload();
        }

        /// <summary>A finger touches the screen at a point (pixels, origin bottom left) and lifts: Input reports
        /// the touch as Began on the next frame and Ended on the one after.</summary>
        public static void Touch(Vector2 screenPosition)
        {
            _touchPosition = screenPosition;
            _touchFrame = Time.frameCount + 1;
        }

        internal static Vector2 TouchPosition { get { return _touchPosition; } }

        internal static TouchPhase? TouchPhaseNow()
        {
            if (Time.frameCount == _touchFrame) return TouchPhase.Began;
            if (Time.frameCount == _touchFrame + 1) return TouchPhase.Ended;
            return null;
        }

        private static Vector2 _touchPosition;
        private static int _touchFrame = -10;

        /// <summary>True once the game called Application.Quit().</summary>
        public static bool QuitRequested { get { return _quitRequested; } }

        // ---- engine side ---------------------------------------------------------------

        internal static void RequestQuit() { _quitRequested = true; }

        /// <summary>WWW requests in flight (the host waits for their answers).</summary>
        public static int PendingRequests { get { return Volatile.Read(ref _pendingRequests); } }

        internal static void RequestStarted() { Interlocked.Increment(ref _pendingRequests); }

        internal static void RequestFinished() { Interlocked.Decrement(ref _pendingRequests); }

        private static bool Runnable(MonoBehaviour mb)
        {
            return !mb._destroyed && mb._awoken && mb.enabled && mb._gameObject._liveActive;
        }

        /// <summary>Destroy()ed and waiting for the frame's end, with its object or one above it: Unity never
        /// starts a script destroyed before its first frame.</summary>
        private static bool DestroyPending(MonoBehaviour mb)
        {
            for (Transform t = mb._gameObject._transform; (object)t != null; t = t._parent)
            {
                if (_pendingDestroy.Exists(o => (object)o == t._gameObject)) return true;
            }
            return _pendingDestroy.Exists(o => (object)o == mb);
        }

        internal static void RegisterObject(GameObject go)
        {
            go._inScene = true;
            _objects.Add(go);
        }

        internal static int RootIndex(GameObject go)
        {
            int i = 0;
            foreach (GameObject root in RootObjects)
            {
                if ((object)root == go) return i;
                i++;
            }
            return -1;
        }

        internal static IEnumerable<Object> FindLive(Type type)
        {
            foreach (GameObject go in _objects.ToArray())
            {
                if (!go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) yield return go;
                foreach (Component c in go._components.ToArray())
                {
                    if (!c._destroyed && type.IsInstanceOfType(c)) yield return c;
                }
            }
        }

        /// <summary>A component was added to a scene object: Awake/OnEnable now if the object is active.</summary>
        internal static void OnComponentAdded(Component c)
        {
            MonoBehaviour mb = c as MonoBehaviour;
            if ((object)mb == null) return;
            _behaviours.Add(mb);
            if (mb._gameObject._liveActive) ActivateScript(mb);
        }

        internal static void OnEnabledChanged(Behaviour b)
        {
            MonoBehaviour mb = b as MonoBehaviour;
            if ((object)mb == null || mb._destroyed || !mb._awoken || !mb._gameObject._liveActive) return;
            if (mb.enabled && !mb._onEnabled)
            {
                mb._onEnabled = true;
                ScriptMethods.Call(mb, ScriptMethods.For(mb.GetType()).OnEnable);
            }
            else if (!mb.enabled && mb._onEnabled)
            {
                mb._onEnabled = false;
                ScriptMethods.Call(mb, ScriptMethods.For(mb.GetType()).OnDisable);
            }
        }

        /// <summary>Brings the lifecycle in line with activeInHierarchy for the object and its children.</summary>
        internal static void RefreshActive(GameObject go)
        {
            Transform parent = go._transform._parent;
            ApplyActive(go, (object)parent == null || parent.gameObject._liveActive);
        }

        private static void ApplyActive(GameObject go, bool parentLive)
        {
            bool live = go._inScene && !go._destroyed && go.activeSelf && parentLive;
            if (live == go._liveActive) return;
            go._liveActive = live;
            foreach (Component c in go._components.ToArray())
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if ((object)mb == null || mb._destroyed) continue;
                if (live)
                {
                    if (!go._liveActive) break;
                    ActivateScript(mb);
                }
                else
                {
                    DeactivateScript(mb);
                }
            }
            foreach (Transform child in go._transform._children.ToArray())
            {
                ApplyActive(child.gameObject, go._liveActive);
            }
        }

        private static void ActivateScript(MonoBehaviour mb)
        {
            if (!mb._awoken)
            {
                mb._awoken = true;
                ScriptMethods.Call(mb, ScriptMethods.For(mb.GetType()).Awake);
            }
            if (mb._gameObject._liveActive && mb.enabled && !mb._onEnabled && !mb._destroyed)
            {
                mb._onEnabled = true;
                ScriptMethods.Call(mb, ScriptMethods.For(mb.GetType()).OnEnable);
            }
        }

        private static void DeactivateScript(MonoBehaviour mb)
        {
            if (mb._onEnabled)
            {
                mb._onEnabled = false;
                ScriptMethods.Call(mb, ScriptMethods.For(mb.GetType()).OnDisable);
            }
            StopCoroutines(mb, c => true);
        }

        // ---- destroy -------------------------------------------------------------------

        internal static void QueueDestroy(Object obj)
        {
            foreach (Object o in _pendingDestroy)
            {
                if ((object)o == obj) return;
            }
            _pendingDestroy.Add(obj);
        }

        private static void ProcessDestroys()
        {
            while (_pendingDestroy.Count > 0)
            {
                Object[] batch = _pendingDestroy.ToArray();
                _pendingDestroy.Clear();
                foreach (Object o in batch) DestroyNow(o);
            }
        }

        /// <summary>Destroys at once: OnDisable, then OnDestroy (for scripts that were awake), then detached.</summary>
        internal static void DestroyNow(Object obj)
        {
            if ((object)obj == null || obj._destroyed) return;
            GameObject go = obj as GameObject;
            if ((object)go != null)
            {
                List<GameObject> tree = new List<GameObject>();
                CollectTree(go, tree);
                foreach (GameObject g in tree)
                {
                    if (!g._liveActive) continue;
                    g._liveActive = false;
                    foreach (Component c in g._components.ToArray())
                    {
                        if (c is MonoBehaviour && !c._destroyed) DeactivateScript((MonoBehaviour)c);
                    }
                }
                foreach (GameObject g in tree)
                {
                    foreach (Component c in g._components.ToArray())
                    {
                        MonoBehaviour mb = c as MonoBehaviour;
                        if ((object)mb != null && mb._awoken && !mb._destroyed)
                        {
                            ScriptMethods.Call(mb, ScriptMethods.For(mb.GetType()).OnDestroy);
                        }
                    }
                }
                go._transform.AttachRaw(null);
                foreach (GameObject g in tree)
                {
                    foreach (Component c in g._components)
                    {
                        c._destroyed = true;
                        if (c is MonoBehaviour) ForgetScript((MonoBehaviour)c);
                    }
                    g._destroyed = true;
                }
                return;
            }

            Component comp = obj as Component;
            if ((object)comp != null)
            {
                if (comp is Transform)
                {
                    Debug.LogError("Destroying the transform component is not permitted; destroy the GameObject instead.");
                    return;
                }
                MonoBehaviour mb = comp as MonoBehaviour;
                if ((object)mb != null)
                {
                    DeactivateScript(mb);
                    if (mb._awoken) ScriptMethods.Call(mb, ScriptMethods.For(mb.GetType()).OnDestroy);
                    ForgetScript(mb);
                }
                if ((object)comp._gameObject != null) comp._gameObject._components.RemoveAll(c => (object)c == comp);
                comp._destroyed = true;
                return;
            }

            obj._destroyed = true;
        }

        private static void CollectTree(GameObject go, List<GameObject> tree)
        {
            tree.Add(go);
            foreach (Transform child in go._transform._children.ToArray())
            {
                CollectTree(child.gameObject, tree);
            }
        }

        private static void ForgetScript(MonoBehaviour mb)
        {
            StopCoroutines(mb, c => true);
            CancelInvokes(mb, null);
        }

        // ---- scenes --------------------------------------------------------------------

        internal static void QueueSceneLoad(string sceneName)
        {
            if (!_scenes.ContainsKey(sceneName))
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings (UnityHost.RegisterScene).");
                return;
            }
            _pendingScene = sceneName;
        }

        private static void LoadSceneNow(string sceneName)
        {
            Type[] types;
            if (!_scenes.TryGetValue(sceneName, out types))
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded: not registered with UnityHost.RegisterScene.");
                return;
            }
            foreach (GameObject go in RootObjects)
            {
                if (!go._dontDestroyOnLoad) DestroyNow(go);
            }
            _pendingDestroy.RemoveAll(o => o._destroyed);
            _activeScene = sceneName;
            // The scene as its file holds it: the root behaviour with its serialized fields wired (and the objects of the
            // scene's placeholder, Scenes/SCENE.scene, if there is one: see Resources), then brought in.
            GameObject scene = new GameObject(types[0].Name, false);
            foreach (Type t in types) scene.AddComponent(t);
            Resources.BuildScene(scene, sceneName);
            GameObject live = Object.Instantiate(scene);
            live.name = scene.name;
            // NGUI's UI roots (UIRoot) stand in the scene as root objects of their own, beside the root
            // behaviour's, each with the camera that draws it under it (NGUI's "UI Root" -> "Camera").
            foreach (UIRoot ui in live.GetComponentsInChildren<UIRoot>(true))
            {
                ui.transform.SetParent(null, false);
                if (ui.GetComponentInChildren<Camera>(true) != null) continue;
                GameObject camera = new GameObject("Camera");
                camera.AddComponent<Camera>();
                camera.transform.SetParent(ui.transform, false);
            }
        }

        // ---- coroutines ----------------------------------------------------------------

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine c = new Coroutine(owner, routine);
            _coroutines.Add(c);
            Advance(c);
            return c;
        }

        private static void Advance(Coroutine c)
        {
            c._lastFrame = Time.frameCount;
            c._lastPhase = _phase;
            bool more;
            try
            {
                more = c._routine.MoveNext();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                more = false;
            }
            if (!more || c._done)
            {
                c._done = true;
                return;
            }
            object current = c._routine.Current;
            c._waitFor = null;
            if (current == null)
            {
                c._wait = Coroutine.Wait.NextFrame;
            }
            else if (current is WaitForSeconds)
            {
                c._wait = Coroutine.Wait.Seconds;
                c._resumeTime = Time._time + ((WaitForSeconds)current).m_Seconds;
            }
            else if (current is WaitForEndOfFrame)
            {
                c._wait = Coroutine.Wait.EndOfFrame;
            }
            else if (current is Coroutine)
            {
                c._wait = Coroutine.Wait.Routine;
                c._waitFor = (Coroutine)current;
            }
            else if (current is IEnumerator)
            {
                // a nested routine (or a CustomYieldInstruction such as WWW): run it, wait for its end
                c._wait = Coroutine.Wait.Routine;
                c._waitFor = StartCoroutine(c._owner, (IEnumerator)current);
            }
            else
            {
                c._wait = Coroutine.Wait.NextFrame;
            }
        }

        private static void ProcessCoroutines(bool endOfFrame)
        {
            Coroutine[] list = _coroutines.ToArray();
            // newest first, so that a nested routine ending this frame lets its caller go on this frame too
            for (int i = list.Length - 1; i >= 0; i--)
            {
                Coroutine c = list[i];
                if (c._done) continue;
                if (c._owner._destroyed)
                {
                    c._done = true;
                    continue;
                }
                if (c._lastPhase == _phase) continue;
                bool ready;
                switch (c._wait)
                {
                    case Coroutine.Wait.EndOfFrame:
                        ready = endOfFrame;
                        break;
                    case Coroutine.Wait.Seconds:
                        ready = !endOfFrame && c._lastFrame < Time.frameCount && Time._time >= c._resumeTime - 1e-6;
                        break;
                    case Coroutine.Wait.Routine:
                        ready = !endOfFrame && (c._waitFor == null || c._waitFor._done);
                        break;
                    default:
                        ready = !endOfFrame && c._lastFrame < Time.frameCount;
                        break;
                }
                if (ready) Advance(c);
            }
        }

        internal static void StopCoroutines(MonoBehaviour owner, Predicate<Coroutine> which)
        {
            foreach (Coroutine c in _coroutines)
            {
                if ((object)c._owner == owner && !c._done && which(c)) c._done = true;
            }
        }

        // ---- Invoke --------------------------------------------------------------------

        internal static void AddInvoke(MonoBehaviour owner, string methodName, float time, float repeatRate)
        {
            InvokeEntry e = new InvokeEntry();
            e.owner = owner;
            e.methodName = methodName;
            e.time = Time._time + Math.Max(0f, time);
            e.repeatRate = repeatRate;
            e.addedFrame = Time.frameCount;
            _invokes.Add(e);
        }

        internal static void CancelInvokes(MonoBehaviour owner, string methodName)
        {
            foreach (InvokeEntry e in _invokes)
            {
                if ((object)e.owner == owner && (methodName == null || e.methodName == methodName)) e.done = true;
            }
        }

        internal static bool IsInvoking(MonoBehaviour owner, string methodName)
        {
            foreach (InvokeEntry e in _invokes)
            {
                if (!e.done && (object)e.owner == owner && (methodName == null || e.methodName == methodName)) return true;
            }
            return false;
        }

        private static void ProcessInvokes()
        {
            foreach (InvokeEntry e in _invokes.ToArray())
            {
                if (e.done) continue;
                if (e.owner._destroyed)
                {
                    e.done = true;
                    continue;
                }
                if (e.addedFrame >= Time.frameCount || Time._time < e.time - 1e-6) continue;
                if (e.repeatRate > 0f) e.time += e.repeatRate;
                else e.done = true;
                ScriptMethods.InvokeByName(e.owner, e.methodName);
            }
        }
    }
}
