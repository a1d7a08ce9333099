// Stand-in for Unity's engine API: UnityEngine.Transform, the position/rotation/scale of a
// GameObject and its place in the hierarchy (parent, children, Find, siblings). World values are
// computed through the parents as Unity does.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Transform _parent;
        internal readonly List<Transform> _children = new List<Transform>();
        private Vector3 _localPosition = Vector3.zero;
        private Quaternion _localRotation = Quaternion.identity;
        private Vector3 _localScale = Vector3.one;

        internal Transform()
        {
        }

        public Vector3 localPosition
        {
            get { return _localPosition; }
            set { _localPosition = value; }
        }

        public Quaternion localRotation
        {
            get { return _localRotation; }
            set { _localRotation = value; }
        }

        public Vector3 localScale
        {
            get { return _localScale; }
            set { _localScale = value; }
        }

        public Vector3 localEulerAngles
        {
            get { return _localRotation.eulerAngles; }
            set { _localRotation = Quaternion.Euler(value); }
        }

        public Vector3 position
        {
            get { return (object)_parent == null ? _localPosition : _parent.TransformPoint(_localPosition); }
            set { _localPosition = (object)_parent == null ? value : _parent.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return (object)_parent == null ? _localRotation : _parent.rotation * _localRotation; }
            set { _localRotation = (object)_parent == null ? value : Quaternion.Inverse(_parent.rotation) * value; }
        }

        public Vector3 eulerAngles
        {
            get { return rotation.eulerAngles; }
            set { rotation = Quaternion.Euler(value); }
        }

        /// <summary>The world scale (as Unity, exact only without rotated non-uniform parents).</summary>
        public Vector3 lossyScale
        {
            get { return (object)_parent == null ? _localScale : Vector3.Scale(_parent.lossyScale, _localScale); }
        }

        /// <summary>Local point of this transform to world space.</summary>
        public Vector3 TransformPoint(Vector3 position)
        {
            Vector3 p = _localPosition + _localRotation * Vector3.Scale(_localScale, position);
            return (object)_parent == null ? p : _parent.TransformPoint(p);
        }

        /// <summary>World point to the local space of this transform.</summary>
        public Vector3 InverseTransformPoint(Vector3 position)
        {
            Vector3 p = (object)_parent == null ? position : _parent.InverseTransformPoint(position);
            p = Quaternion.Inverse(_localRotation) * (p - _localPosition);
            return new Vector3(Divide(p.x, _localScale.x), Divide(p.y, _localScale.y), Divide(p.z, _localScale.z));
        }

        private static float Divide(float v, float scale)
        {
            return scale == 0f ? 0f : v / scale;
        }

        // ---- hierarchy -----------------------------------------------------------------

        /// <summary>Setting the parent keeps the world position, rotation and scale (as Unity).</summary>
        public Transform parent
        {
            get { return _parent; }
            set { SetParent(value, true); }
        }

        public Transform root
        {
            get
            {
                Transform t = this;
                while ((object)t._parent != null) t = t._parent;
                return t;
            }
        }

        public int childCount { get { return _children.Count; } }

        public void SetParent(Transform parent)
        {
            SetParent(parent, true);
        }

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (SetParentQuiet(parent, worldPositionStays)) UnityHost.RefreshActive(gameObject);
        }

        /// <summary>Changes the parent without running the lifecycle; false if nothing changed.</summary>
        internal bool SetParentQuiet(Transform parent, bool worldPositionStays)
        {
            if ((object)parent == (object)_parent) return false;
            for (Transform t = parent; (object)t != null; t = t._parent)
            {
                if ((object)t == this)
                {
                    Debug.LogError("SetParent: a transform cannot be the child of its own child (" + name + ")");
                    return false;
                }
            }
            Vector3 worldPos = position;
            Quaternion worldRot = rotation;
            Vector3 worldScale = lossyScale;
            AttachRaw(parent);
            if (worldPositionStays)
            {
                position = worldPos;
                rotation = worldRot;
                Vector3 ps = (object)_parent == null ? Vector3.one : _parent.lossyScale;
                _localScale = new Vector3(Divide(worldScale.x, ps.x), Divide(worldScale.y, ps.y), Divide(worldScale.z, ps.z));
            }
            return true;
        }

        /// <summary>Moves this transform under parent (last child), local values untouched, no notifications.</summary>
        internal void AttachRaw(Transform parent)
        {
            if ((object)_parent != null) _parent._children.RemoveAll(t => (object)t == this);
            _parent = parent;
            if ((object)parent != null) parent._children.Add(this);
        }

        public Transform GetChild(int index)
        {
            if (index < 0 || index >= _children.Count) throw new UnityException("Transform child out of bounds");
            return _children[index];
        }

        /// <summary>Finds a child by name, or by a path "a/b" of names down the hierarchy (inactive ones too).</summary>
        public Transform Find(string n)
        {
            if (n == null) return null;
            Transform t = this;
            foreach (string part in n.Split('/'))
            {
                if (part.Length == 0) continue;
                Transform next = null;
                foreach (Transform child in t._children)
                {
                    if (child.name == part)
                    {
                        next = child;
                        break;
                    }
                }
                if ((object)next == null) return null;
                t = next;
            }
            return t;
        }

        public void DetachChildren()
        {
            foreach (Transform child in _children.ToArray())
            {
                child.SetParent(null, true);
            }
        }

        public int GetSiblingIndex()
        {
            if ((object)_parent != null) return _parent._children.IndexOf(this);
            return UnityHost.RootIndex(gameObject);
        }

        public void SetAsFirstSibling()
        {
            // On a root transform this stub changes nothing, unlike Unity, which moves the object
            // to the first place among the scene's root objects.
            if ((object)_parent == null) return;
            _parent._children.RemoveAll(t => (object)t == this);
            _parent._children.Insert(0, this);
        }

        public void SetAsLastSibling()
        {
            // On a root transform this stub changes nothing, unlike Unity, which moves the object
            // to the last place among the scene's root objects.
            if ((object)_parent == null) return;
            _parent._children.RemoveAll(t => (object)t == this);
            _parent._children.Add(this);
        }

        public IEnumerator GetEnumerator()
        {
            return _children.ToArray().GetEnumerator();
        }
    }

    public class UnityException : Exception
    {
        public UnityException(string message) : base(message)
        {
        }
    }
}
