// Stand-in for Unity's engine API: the copy Object.Instantiate makes. A GameObject is copied with
// its children and components; each component gets the values of its serialized fields
// (public or [SerializeField], of a type Unity serializes); references to objects inside the copied
// hierarchy point at their copies, others stay as they are. Collections are new lists/arrays; values
// of [Serializable] classes are copied field by field, as Unity serializes them inline; other values
// are shared (shallow copy).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Cloner
    {
        private const BindingFlags Declared = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        private static readonly Dictionary<Type, FieldInfo[]> _copiedFields = new Dictionary<Type, FieldInfo[]>();

        internal static Object Clone(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
        {
            if ((object)original == null || original._destroyed)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject source = original as GameObject;
            if ((object)source == null && original is Component) source = ((Component)original).gameObject;
            if ((object)source == null)
            {
                Object asset = original.CloneAsset();
                asset.name = original.name + "(Clone)";
                return asset;
            }

            Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject copy = CopyTree(source, map);
            foreach (KeyValuePair<Object, Object> pair in map)
            {
                if (pair.Key is Component && !(pair.Key is Transform)) CopyFields((Component)pair.Key, (Component)pair.Value, map);
            }
            copy.name = source.name + "(Clone)";

            Transform t = copy.transform;
            if ((object)parent != null)
            {
                if (worldSpace)
                {
                    t.localPosition = source.transform.position;
                    t.localRotation = source.transform.rotation;
                    t.localScale = source.transform.lossyScale;
                    t.SetParentQuiet(parent, true);
                }
                else
                {
                    t.AttachRaw(parent);
                }
            }
            else
            {
                t.localPosition = source.transform.position;
                t.localRotation = source.transform.rotation;
            }
            if (position.HasValue) t.position = position.Value;
            if (rotation.HasValue) t.rotation = rotation.Value;

            Register(copy);
            UnityHost.RefreshActive(copy);
            return map[original];
        }

        private static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map)
        {
            GameObject go = new GameObject(source.name, false);
            go.SetActiveQuiet(source.activeSelf);
            go.layer = source.layer;
            go.tag = source.tag;
            Transform st = source.transform;
            go.transform.localPosition = st.localPosition;
            go.transform.localRotation = st.localRotation;
            go.transform.localScale = st.localScale;
            map[source] = go;
            map[st] = go.transform;
            foreach (Component c in source._components)
            {
                if (c is Transform || c._destroyed) continue;
                Component n = (Component)Activator.CreateInstance(c.GetType(), true);
                n._gameObject = go;
                n._companion = c._companion;
                go._components.Add(n);
                if (c is Behaviour) ((Behaviour)n).SetEnabledQuiet(((Behaviour)c).enabled);
                map[c] = n;
            }
            foreach (Transform child in st._children)
            {
                if (child.gameObject._destroyed) continue;
                GameObject childCopy = CopyTree(child.gameObject, map);
                childCopy.transform.AttachRaw(go.transform);
            }
            return go;
        }

        private static void Register(GameObject go)
        {
            UnityHost.RegisterObject(go);
            foreach (Component c in go._components.ToArray())
            {
                if (c is MonoBehaviour) UnityHost.OnComponentAdded(c);
            }
            foreach (Transform child in go._transform._children.ToArray())
            {
                Register(child.gameObject);
            }
        }

        private static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            foreach (FieldInfo f in CopiedFields(from.GetType()))
            {
                f.SetValue(to, CopyValue(f.GetValue(from), map));
            }
        }

        private static object CopyValue(object value, Dictionary<Object, Object> map)
        {
            // A null value stays null in the copy here. Unity's serializer does not keep null for
            // a field of a [Serializable] class, so Unity's copy would hold a new instance of that
            // class instead.
            if (value == null) return null;
            Object o = value as Object;
            if ((object)o != null)
            {
                Object mapped;
                return map.TryGetValue(o, out mapped) ? mapped : o;
            }
            Array array = value as Array;
            if (array != null)
            {
                Array copy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++) copy.SetValue(CopyValue(array.GetValue(i), map), i);
                return copy;
            }
            Type type = value.GetType();
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList list = (IList)Activator.CreateInstance(type);
                foreach (object item in (IList)value) list.Add(CopyValue(item, map));
                return list;
            }
            // A [Serializable] class with no parameterless constructor fails this test, so the
            // copy shares the original's instance. Unity's serializer builds a separate instance
            // for the copy either way.
            if (type.IsClass && type != typeof(string) && type.IsSerializable && !typeof(Delegate).IsAssignableFrom(type) && type.GetConstructor(Declared, null, Type.EmptyTypes, null) != null)
            {
                object copy = Activator.CreateInstance(type, true);
                foreach (FieldInfo f in CopiedFields(type)) f.SetValue(copy, CopyValue(f.GetValue(value), map));
                return copy;
            }
            return value;
        }

        /// <summary>
        /// The fields Instantiate copies: those Unity serializes (public or [SerializeField], not
        /// [NonSerialized], of a serializable type). The stand-ins' own components (in this assembly)
        /// stand for engine/library objects whose whole state Unity keeps, so their private fields count too.
        /// </summary>
        internal static FieldInfo[] CopiedFields(Type type)
        {
            FieldInfo[] fields;
            if (!_copiedFields.TryGetValue(type, out fields))
            {
                List<FieldInfo> list = new List<FieldInfo>();
                for (Type t = type; t != null && !IsEngineBase(t); t = t.BaseType)
                {
                    bool standIn = t.Assembly == typeof(Object).Assembly;
                    foreach (FieldInfo f in t.GetFields(Declared))
                    {
                        if (f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
                        if (!(standIn || IsSerializedField(f))) continue;
                        if (!IsSerializableType(f.FieldType)) continue;
                        list.Add(f);
                    }
                }
                fields = list.ToArray();
                _copiedFields[type] = fields;
            }
            return fields;
        }

        internal static bool IsEngineBase(Type t)
        {
            return t == typeof(MonoBehaviour) || t == typeof(Behaviour) || t == typeof(Component) || t == typeof(Object) || t == typeof(object);
        }

        /// <summary>Unity serializes public fields and fields marked [SerializeField].</summary>
        internal static bool IsSerializedField(FieldInfo f)
        {
            if (f.IsStatic || f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false)) return false;
            return f.IsPublic || f.IsDefined(typeof(SerializeField), true);
        }

        private static bool IsSerializableType(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal)) return true;
            if (typeof(Object).IsAssignableFrom(t)) return true;
            if (typeof(Delegate).IsAssignableFrom(t)) return false;
            if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializableType(t.GetGenericArguments()[0]);
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Nullable<>)) return false;
            if (t.Assembly == typeof(object).Assembly) return false;
            if (t.IsValueType) return true;
            return t.IsDefined(typeof(SerializableAttribute), false);
        }
    }
}
