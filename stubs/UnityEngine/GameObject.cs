// Stand-in for Unity's engine API: UnityEngine.GameObject, a node of the scene holding a
// Transform and components (GetComponent*, AddComponent, SetActive, Find, SendMessage, tag, layer).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        private string _goName;
        private bool _activeSelf = true;
        internal readonly List<Component> _components = new List<Component>();
        internal Transform _transform;

        /// <summary>True for objects of the running scene; false for templates Resources.Load builds.</summary>
        internal bool _inScene;
        /// <summary>Whether the lifecycle treats the object as active (Awake/OnEnable done).</summary>
        internal bool _liveActive;
        internal bool _dontDestroyOnLoad;

        /// <summary>
        /// Any int is accepted here. Unity only allows layers 0 to 31 and reports an error for
        /// other values.
        /// </summary>
        public int layer { get; set; }

        public string tag { get; set; } = "Untagged";

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, true)
        {
        }

        internal GameObject(string name, bool inScene)
        {
            _goName = name ?? string.Empty;
            _transform = new Transform();
            _transform._gameObject = this;
            _components.Add(_transform);
            if (inScene)
            {
                UnityHost.RegisterObject(this);
                UnityHost.RefreshActive(this);
            }
        }

        internal override string GetName() { return _goName; }

        internal override void SetName(string value) { _goName = value ?? string.Empty; }

        public Transform transform { get { return _transform; } }

        public GameObject gameObject { get { return this; } }

        public bool activeSelf { get { return _activeSelf; } }

        public bool activeInHierarchy
        {
            get
            {
                if (!_inScene || _destroyed || !_activeSelf) return false;
                Transform p = _transform.parent;
                return (object)p == null || p.gameObject.activeInHierarchy;
            }
        }

        /// <summary>activeSelf of this object and all its parents (what GetComponentsInChildren(false) looks at).</summary>
        internal bool ActiveChain()
        {
            for (Transform t = _transform; (object)t != null; t = t.parent)
            {
                if (!t.gameObject._activeSelf) return false;
            }
            return true;
        }

        public void SetActive(bool value)
        {
            if (_activeSelf == value) return;
            _activeSelf = value;
            UnityHost.RefreshActive(this);
        }

        /// <summary>Sets activeSelf without running the lifecycle (while building a copy or a template).</summary>
        internal void SetActiveQuiet(bool value)
        {
            _activeSelf = value;
        }

        public bool CompareTag(string tag)
        {
            // This is a plain string comparison, so a tag that is not defined just gives false.
            // Unity reports an error for a tag that is not defined.
            return this.tag == tag;
        }

        // ---- components ----------------------------------------------------------------

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            if (componentType == null || !typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract)
            {
                Debug.LogError("AddComponent: cannot add '" + componentType + "' to " + name);
                return null;
            }
            if (componentType == typeof(Transform)) return _transform;
            // A companion stands for the one the prefab would hold; where the code adds that type itself, the
            // prefab held none, and the companion is the code's own (one button, not two answering a tap).
            Component held = GetComponent(componentType);
            if ((object)held != null && held._companion && held.GetType() == componentType) { held._companion = false; return held; }
            foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (Type t in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                {
                    if (t != null && (object)GetComponent(t) == null) AddComponent(t);
                }
            }
            Component c = (Component)Activator.CreateInstance(componentType, true);
            c._gameObject = this;
            _components.Add(c);
            if (_inScene) UnityHost.OnComponentAdded(c);
            return c;
        }

        public T GetComponent<T>()
        {
            Component c = GetComponent(typeof(T));
            return (object)c == null ? default(T) : (T)(object)c;
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in _components)
            {
                if (!c._destroyed && type.IsInstanceOfType(c)) return c;
            }
            return null;
        }

        public T[] GetComponents<T>()
        {
            List<T> list = new List<T>();
            foreach (Component c in _components)
            {
                if (!c._destroyed && c is T) list.Add((T)(object)c);
            }
            return list.ToArray();
        }

        public T GetComponentInChildren<T>()
        {
            return GetComponentInChildren<T>(false);
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            foreach (T c in ComponentsInChildren<T>(includeInactive))
            {
                return c;
            }
            return default(T);
        }

        public T[] GetComponentsInChildren<T>()
        {
            return GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            return new List<T>(ComponentsInChildren<T>(includeInactive)).ToArray();
        }

        private IEnumerable<T> ComponentsInChildren<T>(bool includeInactive)
        {
            if (!includeInactive && !ActiveChain()) return new T[0];
            return EnumerateInChildren<T>(_transform, includeInactive);
        }

        private static IEnumerable<T> EnumerateInChildren<T>(Transform t, bool includeInactive)
        {
            GameObject go = t.gameObject;
            if (!includeInactive && !go._activeSelf) yield break;
            foreach (Component c in go._components.ToArray())
            {
                if (!c._destroyed && c is T) yield return (T)(object)c;
            }
            foreach (Transform child in t._children.ToArray())
            {
                foreach (T c in EnumerateInChildren<T>(child, includeInactive)) yield return c;
            }
        }

        public T GetComponentInParent<T>()
        {
            if (!ActiveChain()) return default(T);
            for (Transform t = _transform; (object)t != null; t = t.parent)
            {
                T c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default(T);
        }

        // ---- messages ------------------------------------------------------------------

        public void SendMessage(string methodName)
        {
            SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
        }

        public void SendMessage(string methodName, object value)
        {
            SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
        }

        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool received = Deliver(methodName, value);
            if (!received && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError("SendMessage " + methodName + " has no receiver! (" + name + ")");
            }
        }

        public void BroadcastMessage(string methodName)
        {
            BroadcastMessage(methodName, null, SendMessageOptions.RequireReceiver);
        }

        public void BroadcastMessage(string methodName, object value)
        {
            BroadcastMessage(methodName, value, SendMessageOptions.RequireReceiver);
        }

        public void BroadcastMessage(string methodName, object value, SendMessageOptions options)
        {
            bool received = Broadcast(_transform, methodName, value);
            if (!received && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError("BroadcastMessage " + methodName + " has no receiver! (" + name + ")");
            }
        }

        private static bool Broadcast(Transform t, string methodName, object value)
        {
            if (!t.gameObject._activeSelf) return false;
            bool received = t.gameObject.Deliver(methodName, value);
            foreach (Transform child in t._children.ToArray())
            {
                received |= Broadcast(child, methodName, value);
            }
            return received;
        }

        /// <summary>Calls the method of that name (public or not) on every script of the object.</summary>
        private bool Deliver(string methodName, object value)
        {
            bool received = false;
            foreach (Component c in _components.ToArray())
            {
                if (c._destroyed || !(c is MonoBehaviour)) continue;
                if (ScriptMethods.InvokeMessage(c, methodName, value)) received = true;
            }
            return received;
        }

        // ---- find ----------------------------------------------------------------------

        /// <summary>
        /// Finds an active object by name, or by a path "a/b/c" of names down the hierarchy
        /// (a leading '/' asks for a root object).
        /// </summary>
        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            bool fromRoot = name.StartsWith("/");
            string[] parts = name.Trim('/').Split('/');
            foreach (GameObject root in UnityHost.RootObjects)
            {
                GameObject found = FindIn(root.transform, parts, fromRoot);
                if ((object)found != null) return found;
            }
            return null;
        }

        private static GameObject FindIn(Transform t, string[] parts, bool rootOnly)
        {
            if (!t.gameObject.activeInHierarchy) return null;
            if (t.name == parts[0])
            {
                Transform match = parts.Length == 1 ? t : t.Find(string.Join("/", parts, 1, parts.Length - 1));
                if ((object)match != null && match.gameObject.activeInHierarchy) return match.gameObject;
            }
            if (rootOnly) return null;
            foreach (Transform child in t._children.ToArray())
            {
                GameObject found = FindIn(child, parts, false);
                if ((object)found != null) return found;
            }
            return null;
        }
    }

    public enum SendMessageOptions
    {
        RequireReceiver = 0,
        DontRequireReceiver = 1,
    }
}
