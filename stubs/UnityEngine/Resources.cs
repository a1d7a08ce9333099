// Stand-in for Unity's engine API: UnityEngine.Resources, loading assets by path from the
// Resources folder (UnityHost.ResourcesRoot, by default 002_Assets/Resources).
// - PATH.prefab is a placeholder: a text file naming the component type(s) of the prefab's root,
//   one a line (full or simple type name); a line "child/path: Type, Type" makes a child at that
//   path (named objects the game finds by name) with those components. Load builds the GameObject (a template outside the
//   scene; Instantiate gives live copies). Every serialized field (public or [SerializeField]) of
//   the game's components that holds a Component or GameObject and is empty gets a blank child
//   named after the field, carrying that type, as the prefab would have wired it (down to a depth
//   of 3); empty serialized strings, arrays and lists become "" / empty, as Unity's serialization
//   leaves them.
// - PATH.txt / .json / .bytes / .xml load as TextAsset.
// - Art (Texture, Texture2D, Sprite, AudioClip, Material) asked for by type is a blank placeholder.
// - Anything else missing: null, as in Unity.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
    public static class Resources
    {
        private const int MaxWiringDepth = 3;
        private const BindingFlags Declared = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        private static readonly string[] TextExtensions = { ".txt", ".json", ".bytes", ".xml" };

        private static readonly Dictionary<string, Object> _loaded = new Dictionary<string, Object>();
        private static readonly Dictionary<string, Type> _types = new Dictionary<string, Type>();

        public static Object Load(string path)
        {
            return Load(path, typeof(Object));
        }

        public static T Load<T>(string path) where T : Object
        {
            return Load(path, typeof(T)) as T;
        }

        public static Object Load(string path, Type systemTypeInstance)
        {
            if (string.IsNullOrEmpty(path)) return null;
            path = path.Replace('\\', '/').Trim('/');
            Type type = systemTypeInstance ?? typeof(Object);

            if (type == typeof(Object) || type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
            {
                GameObject prefab = (GameObject)Cached("prefab:" + path, () => LoadPrefab(path));
                if ((object)prefab != null)
                {
                    if (typeof(Component).IsAssignableFrom(type)) return prefab.GetComponent(type);
                    return prefab;
                }
            }
            if (type == typeof(Object) || type == typeof(TextAsset))
            {
                Object text = Cached("text:" + path, () => LoadText(path));
                if ((object)text != null) return text;
            }
            if (type == typeof(Texture) || type == typeof(Texture2D) || type == typeof(Sprite) || type == typeof(AudioClip) || type == typeof(Material))
            {
                return Cached(type.Name + ":" + path, () => Placeholder(type, path));
            }
            Debug.LogWarning("Resources.Load(\"" + path + "\"): nothing there");
            return null;
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            return new AsyncOperation();
        }

        // ---- plumbing ------------------------------------------------------------------

        internal static void ClearCache()
        {
            _loaded.Clear();
        }

        internal static string FindDefaultRoot()
        {
            foreach (string start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
            {
                for (DirectoryInfo dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
                {
                    string candidate = Path.Combine(dir.FullName, "002_Assets", "Resources");
                    if (Directory.Exists(candidate)) return candidate;
                }
            }
            return null;
        }

        private static Object Cached(string key, Func<Object> load)
        {
            Object o;
            if (_loaded.TryGetValue(key, out o) && (object)o != null && !o._destroyed) return o;
            o = load();
            if ((object)o != null) _loaded[key] = o;
            return o;
        }

        /// <summary>The file PATH+extension under the root; names compared without case, as Unity does.</summary>
        private static string FindFile(string path, string extension)
        {
            string root = UnityHost.ResourcesRoot;
            if (root == null) return null;
            string exact = Path.Combine(root, path + extension);
            if (File.Exists(exact)) return exact;
            string dir = root;
            string[] parts = (path + extension).Split('/');
            for (int i = 0; i < parts.Length; i++)
            {
                if (!Directory.Exists(dir)) return null;
                string match = null;
                IEnumerable<string> entries = i == parts.Length - 1 ? Directory.EnumerateFiles(dir) : Directory.EnumerateDirectories(dir);
                foreach (string entry in entries)
                {
                    if (string.Equals(Path.GetFileName(entry), parts[i], StringComparison.OrdinalIgnoreCase))
                    {
                        match = entry;
                        break;
                    }
                }
                if (match == null) return null;
                dir = match;
            }
            return dir;
        }

        private static Object LoadText(string path)
        {
            foreach (string ext in TextExtensions)
            {
                string file = FindFile(path, ext);
                if (file != null)
                {
                    TextAsset asset = new TextAsset(File.ReadAllBytes(file));
                    asset.name = Path.GetFileName(path);
                    return asset;
                }
            }
            return null;
        }

        private static Object Placeholder(Type type, string path)
        {
            string name = Path.GetFileName(path);
            Object o;
            if (type == typeof(Sprite)) o = new Sprite(new Texture2D(64, 64) { name = name });
            else if (type == typeof(AudioClip)) o = new AudioClip();
            else if (type == typeof(Material)) o = new Material((Shader)null);
            else o = new Texture2D(64, 64);
            o.name = name;
            return o;
        }

        // ---- prefab placeholders -------------------------------------------------------

        private static Object LoadPrefab(string path)
        {
            string file = FindFile(path, ".prefab");
            if (file == null) return null;
            GameObject root = new GameObject(Path.GetFileName(path), false);
            foreach (string line in File.ReadAllLines(file))
            {
                // "Type" puts a component on the root; "child/path: Type, Type" on a child made at that path.
                GameObject go = root;
                string typeNames = line.Trim();
                int colon = typeNames.IndexOf(':');
                if (colon >= 0)
                {
                    foreach (string name in typeNames.Substring(0, colon).Trim().Split('/'))
                    {
                        Transform child = go.transform.Find(name);
                        go = child != null ? child.gameObject : NewChild(go, name);
                    }
                    typeNames = typeNames.Substring(colon + 1);
                }
                foreach (string part in typeNames.Split(','))
                {
                    string typeName = part.Trim();
                    if (typeName.Length == 0) continue;
                    Type t = FindType(typeName);
                    if (t == null || !typeof(Component).IsAssignableFrom(t))
                    {
                        Debug.LogWarning("Resources.Load(\"" + path + "\"): no component type '" + typeName + "'");
                        continue;
                    }
                    go.AddComponent(t);
                    UnityHost.AddCompanions(go, t);
                }
            }
            Wire(root, 0);
            return root;
        }

        /// <summary>Gives the empty serialized fields of the object's components what a prefab would hold.</summary>
        internal static void Wire(GameObject go, int depth)
        {
            foreach (Component c in go._components.ToArray())
            {
                if (c is Transform) continue;
                for (Type t = c.GetType(); t != null && !Cloner.IsEngineBase(t); t = t.BaseType)
                {
                    if (t.Assembly == typeof(Object).Assembly) continue;
                    foreach (FieldInfo f in t.GetFields(Declared))
                    {
                        if (!Cloner.IsSerializedField(f) || f.GetValue(c) != null) continue;
                        object value = BlankValue(go, f, depth);
                        if (value != null) f.SetValue(c, value);
                    }
                }
            }
        }

        private static object BlankValue(GameObject owner, FieldInfo f, int depth)
        {
            Type ft = f.FieldType;
            if (ft == typeof(string)) return string.Empty;
            if (ft.IsArray && ft.GetArrayRank() == 1) return Array.CreateInstance(ft.GetElementType(), 0);
            if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(ft);
            if (depth >= MaxWiringDepth) return null;
            if (ft == typeof(GameObject)) return NewChild(owner, f.Name);
            if (!typeof(Component).IsAssignableFrom(ft) || ft.IsAbstract) return null;
            GameObject child = NewChild(owner, f.Name);
            if (ft == typeof(Transform)) return child.transform;
            Component comp = child.AddComponent(ft);
            UnityHost.AddCompanions(child, ft);
            Wire(child, depth + 1);
            return comp;
        }

        private static GameObject NewChild(GameObject parent, string name)
        {
            GameObject child = new GameObject(name, false);
            child.transform.AttachRaw(parent.transform);
            return child;
        }

        /// <summary>A type by full name, or by simple name in any loaded assembly (components first).</summary>
        private static Type FindType(string name)
        {
            Type found;
            if (_types.TryGetValue(name, out found)) return found;
            foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type t = asm.GetType(name, false);
                if (t != null)
                {
                    found = t;
                    break;
                }
            }
            if (found == null)
            {
                foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
                {
                    foreach (Type t in TypesOf(asm))
                    {
                        if (t.Name != name) continue;
                        if (found == null || (!typeof(Component).IsAssignableFrom(found) && typeof(Component).IsAssignableFrom(t))) found = t;
                    }
                }
            }
            if (found != null) _types[name] = found;
            return found;
        }

        private static Type[] TypesOf(Assembly asm)
        {
            try
            {
                return asm.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return Array.FindAll(e.Types, t => t != null);
            }
        }
    }

    /// <summary>A text or binary file of the Resources folder.</summary>
    public class TextAsset : Object
    {
        private readonly byte[] _bytes;

        public TextAsset(string text)
        {
            _bytes = System.Text.Encoding.UTF8.GetBytes(text ?? string.Empty);
        }

        internal TextAsset(byte[] bytes)
        {
            _bytes = bytes;
        }

        /// <summary>The file as UTF-8 text (a byte order mark is dropped).</summary>
        public string text
        {
            get
            {
                int skip = _bytes.Length >= 3 && _bytes[0] == 0xEF && _bytes[1] == 0xBB && _bytes[2] == 0xBF ? 3 : 0;
                return System.Text.Encoding.UTF8.GetString(_bytes, skip, _bytes.Length - skip);
            }
        }

        public byte[] bytes { get { return _bytes; } }
    }
}
