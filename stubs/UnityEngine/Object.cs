// Stand-in for Unity's engine API: UnityEngine.Object, the base of every engine object
// (name, Destroy/DestroyImmediate, Instantiate, FindObjectOfType(s), DontDestroyOnLoad,
// and the "destroyed object == null" comparison semantics).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        private string _name = string.Empty;

        /// <summary>Set when the object is really destroyed (at the end of the frame of Destroy).</summary>
        internal bool _destroyed;

        public string name
        {
            get { return GetName(); }
            set { SetName(value); }
        }

        internal virtual string GetName() { return _name; }

        internal virtual void SetName(string value) { _name = value ?? string.Empty; }

        /// <summary>A copy of a non-scene object (an asset such as a Material or Texture2D).</summary>
        internal Object CloneAsset()
        {
            return (Object)MemberwiseClone();
        }

        public override string ToString()
        {
            return _destroyed ? "null" : name + " (" + GetType().FullName + ")";
        }

        public override bool Equals(object other)
        {
            Object o = other as Object;
            if (o == null && other != null) return false;
            return this == o;
        }

        /// <summary>
        /// The hash is the reference hash here, whereas Unity returns the object's instance ID.
        /// </summary>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        private static bool IsAlive(Object o)
        {
            return (object)o != null && !o._destroyed;
        }

        public static implicit operator bool(Object exists)
        {
            return IsAlive(exists);
        }

        /// <summary>
        /// Two different destroyed objects compare equal in this stub, unlike Unity, which compares
        /// instance IDs when both references are set, so a destroyed object equals only null or
        /// itself there.
        /// </summary>
        public static bool operator ==(Object x, Object y)
        {
            bool xAlive = IsAlive(x);
            bool yAlive = IsAlive(y);
            if (!xAlive && !yAlive) return true;
            if (!xAlive || !yAlive) return false;
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y)
        {
            return !(x == y);
        }

        // ---- Destroy -------------------------------------------------------------------

        /// <summary>Destroys the object at the end of the current frame (OnDisable/OnDestroy then).</summary>
        public static void Destroy(Object obj)
        {
            if (!IsAlive(obj)) return;
            UnityHost.QueueDestroy(obj);
        }

        /// <summary>Old name of Destroy, still callable in the Unity versions the game used.</summary>
        public static void DestroyObject(Object obj)
        {
            Destroy(obj);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (!IsAlive(obj)) return;
            UnityHost.DestroyNow(obj);
        }

        /// <summary>Keeps the object's root alive across SceneManager.LoadScene.</summary>
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject;
            if ((object)go == null && target is Component) go = ((Component)target).gameObject;
            if ((object)go == null) return;
            go.transform.root.gameObject._dontDestroyOnLoad = true;
        }

        // ---- Instantiate ---------------------------------------------------------------

        public static Object Instantiate(Object original)
        {
            return Cloner.Clone(original, null, false, null, null);
        }

        public static Object Instantiate(Object original, Transform parent)
        {
            return Cloner.Clone(original, parent, false, null, null);
        }

        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace)
        {
            return Cloner.Clone(original, parent, instantiateInWorldSpace, null, null);
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            return Cloner.Clone(original, null, false, position, rotation);
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Cloner.Clone(original, null, false, null, null);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return (T)Cloner.Clone(original, parent, false, null, null);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return (T)Cloner.Clone(original, null, false, position, rotation);
        }

        // ---- Find ----------------------------------------------------------------------

        public static T FindObjectOfType<T>() where T : Object
        {
            return (T)FindObjectOfType(typeof(T));
        }

        public static Object FindObjectOfType(Type type)
        {
            foreach (Object o in UnityHost.FindLive(type))
            {
                return o;
            }
            return null;
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            List<T> found = new List<T>();
            foreach (Object o in UnityHost.FindLive(typeof(T))) found.Add((T)o);
            return found.ToArray();
        }

        public static Object[] FindObjectsOfType(Type type)
        {
            return new List<Object>(UnityHost.FindLive(type)).ToArray();
        }
    }
}
