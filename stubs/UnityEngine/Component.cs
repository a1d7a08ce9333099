// Stand-in for Unity's engine API: UnityEngine.Component (a part of a GameObject, with the
// GameObject's lookups) and UnityEngine.Behaviour (a component that can be enabled/disabled).
using System;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject _gameObject;
        internal bool _companion;     // added by UnityHost.AddCompanions, not by the game's code

        /// <summary>
        /// There is no check for a destroyed component: this returns the GameObject, where Unity
        /// throws MissingReferenceException.
        /// </summary>
        public GameObject gameObject { get { return _gameObject; } }

        public Transform transform { get { return (object)_gameObject == null ? null : _gameObject._transform; } }

        public string tag
        {
            get { return _gameObject.tag; }
            set { _gameObject.tag = value; }
        }

        internal override string GetName() { return (object)_gameObject == null ? base.GetName() : _gameObject.name; }

        internal override void SetName(string value)
        {
            if ((object)_gameObject == null) base.SetName(value);
            else _gameObject.name = value;
        }

        public bool CompareTag(string tag) { return _gameObject.CompareTag(tag); }

        public T GetComponent<T>() { return _gameObject.GetComponent<T>(); }

        public Component GetComponent(Type type) { return _gameObject.GetComponent(type); }

        public T[] GetComponents<T>() { return _gameObject.GetComponents<T>(); }

        public T GetComponentInChildren<T>() { return _gameObject.GetComponentInChildren<T>(); }

        public T GetComponentInChildren<T>(bool includeInactive) { return _gameObject.GetComponentInChildren<T>(includeInactive); }

        public T[] GetComponentsInChildren<T>() { return _gameObject.GetComponentsInChildren<T>(); }

        public T[] GetComponentsInChildren<T>(bool includeInactive) { return _gameObject.GetComponentsInChildren<T>(includeInactive); }

        public T GetComponentInParent<T>() { return _gameObject.GetComponentInParent<T>(); }

        public void SendMessage(string methodName) { _gameObject.SendMessage(methodName); }

        public void SendMessage(string methodName, object value) { _gameObject.SendMessage(methodName, value); }

        public void SendMessage(string methodName, object value, SendMessageOptions options) { _gameObject.SendMessage(methodName, value, options); }

        public void BroadcastMessage(string methodName) { _gameObject.BroadcastMessage(methodName); }

        public void BroadcastMessage(string methodName, object value) { _gameObject.BroadcastMessage(methodName, value); }

        public void BroadcastMessage(string methodName, object value, SendMessageOptions options) { _gameObject.BroadcastMessage(methodName, value, options); }
    }

    public class Behaviour : Component
    {
        private bool _enabled = true;

        /// <summary>Enabling/disabling calls OnEnable/OnDisable while the object is active.</summary>
        public bool enabled
        {
            get { return _enabled; }
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                UnityHost.OnEnabledChanged(this);
            }
        }

        /// <summary>Sets the flag without calling OnEnable/OnDisable (used when copying).</summary>
        internal void SetEnabledQuiet(bool value) { _enabled = value; }
    }
}
