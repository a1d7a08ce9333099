// Stand-in for Unity's engine API: UnityEngine.Resources, loading assets by path from the
// Resources folder (UnityHost.ResourcesRoot, by default 002_Assets/Resources).
// - PATH.prefab is a placeholder: a text file naming the component type(s) of the prefab's root,
//   one a line (full or simple type name); a line "child/path: Type, Type" makes a child at that
//   path (named objects the game finds by name) with those components. Load builds the GameObject (a template outside the
//   scene; Instantiate gives live copies). Every serialized field (public or [SerializeField]) of
//   the game's components that holds a Component or GameObject and is empty gets a blank child
//   named after the field, carrying that type, as the prefab would have wired it (down to a depth
//   of 3); empty serialized strings, arrays and lists become "" / empty, as Unity's serialization
//   leaves them. An object the placeholder names after a field (a child, or deeper: "panel/field")
//   is the one that field holds; the empty elements of a serialized array of Components or GameObjects get blank children too ("field[i]").
//   Such a named child is wired in turn; it is how a field of an abstract type gets its concrete one
//   (e.g. "go_pages[0]: PopHavenInfoPage_1"). A field of a [Serializable] class of the game's gets an
//   instance, as Unity's serialization gives it, whose fields are wired under a child named after it.
//   A line "child/path.field = VALUE" gives a serialized field of a component on that object (path
//   empty: the root) what the prefab holds there: a prefab of this folder for a GameObject or Component
//   field (e.g. "mng_env.PauseUIPrf = Prefab/PauseUI"), or, for an event list such as NGUI's
//   UIButton.onClick, "Type.Method": the method of the nearest such component at or above the object,
//   else anywhere under the root (e.g. "btn_ok.onClick = CsPauseUI.Click_Continue"), or for a string
//   field the text itself (e.g. "tabs[0].label_text = #ITEMTYPE_SELECT_ALL"); ".name = NAME"
//   names the object.
// - A scene's objects (UnityHost loads scenes) are read the same way from SCENE.scene, a placeholder
//   in the folder Scenes beside this one, if there is one.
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
            Build(root, File.ReadAllLines(file), path);
            return root;
        }

        /// <summary>The scene's objects from its placeholder (Scenes/SCENE.scene beside this folder), else only wired.</summary>
        internal static void BuildScene(GameObject root, string sceneName)
        {
            string file = UnityHost.ResourcesRoot == null ? null : Path.Combine(UnityHost.ResourcesRoot, "..", "Scenes", sceneName + ".scene");
            Build(root, file != null && File.Exists(file) ? File.ReadAllLines(file) : new string[0], sceneName);
        }

        /// <summary>The objects the placeholder being built names (a field's object may stand deeper, e.g. "panel/btn").</summary>
        private static List<GameObject> _placed = new List<GameObject>();

        private static void Build(GameObject root, string[] lines, string path)
        {
            List<GameObject> outer = _placed;
            _placed = new List<GameObject>();
            List<string> assignments = new List<string>();
            foreach (string line in lines)
            {
                // "Type" puts a component on the root; "child/path: Type, Type" on a child made at that path.
                GameObject go = root;
                string typeNames = line.Trim();
                if (typeNames.Contains("="))
                {
                    assignments.Add(typeNames);
                    continue;
                }
                int colon = typeNames.IndexOf(':');
                if (colon >= 0)
                {
                    foreach (string name in typeNames.Substring(0, colon).Trim().Split('/'))
                    {
                        Transform child = go.transform.Find(name);
                        go = child != null ? child.gameObject : NewChild(go, name);
                    }
                    _placed.Add(go);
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
            _placed = outer;
            foreach (string line in assignments) Assign(root, line, path);
        }

        /// <summary>"child/path.field = VALUE": what the prefab holds in that serialized field (see the top).</summary>
        private static void Assign(GameObject root, string line, string path)
        {
            int eq = line.IndexOf('=');
            string target = line.Substring(0, eq).Trim();
            string value = line.Substring(eq + 1).Trim();
            int dot = target.LastIndexOf('.');
            string objectPath = dot < 0 ? string.Empty : target.Substring(0, dot);
            string fieldName = target.Substring(dot + 1);
            Transform t = objectPath.Length == 0 ? root.transform : root.transform.Find(objectPath);
            if ((object)t == null)
            {
                Debug.LogWarning("Resources.Load(\"" + path + "\"): no object '" + objectPath + "'");
                return;
            }
            if (fieldName == "name")
            {
                t.gameObject.name = value;
                return;
            }
            foreach (Component c in t.gameObject._components)
            {
                FieldInfo f = null;
                for (Type ct = c.GetType(); f == null && ct != null && !Cloner.IsEngineBase(ct); ct = ct.BaseType) f = ct.GetField(fieldName, Declared);
                if (f == null) continue;
                Type ft = f.FieldType;
                Type element = ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>) ? ft.GetGenericArguments()[0] : ft;
                ConstructorInfo call = element.GetConstructor(new[] { typeof(MonoBehaviour), typeof(string) });
                object v;
                if (call != null)
                {
                    // An event entry: the method of the nearest component of that type at or above the object.
                    int d = value.LastIndexOf('.');
                    Type owner = FindType(value.Substring(0, d));
                    Component on = null;
                    for (Transform up = t; (object)up != null && (object)on == null; up = up._parent) on = owner == null ? null : up.gameObject.GetComponent(owner);
                    if ((object)on == null && owner != null) on = Array.Find(root.GetComponentsInChildren<Component>(true), x => owner.IsInstanceOfType(x));
                    if ((object)on == null)
                    {
                        Debug.LogWarning("Resources.Load(\"" + path + "\"): no " + value.Substring(0, d) + " for '" + objectPath + "'");
                        return;
                    }
                    v = call.Invoke(new object[] { on, value.Substring(d + 1) });
                }
                else if (ft == typeof(string)) v = value;   // a text typed in the editor
                else
                {
                    // A prefab of this folder, as the prefab or scene references the asset.
                    v = Load(value, ft == typeof(GameObject) ? typeof(GameObject) : ft);
                }
                if (element != ft) ((IList)(f.GetValue(c) ?? Activator.CreateInstance(ft))).Add(v);
                else f.SetValue(c, v);
                return;
            }
            Debug.LogWarning("Resources.Load(\"" + path + "\"): no field '" + fieldName + "' at '" + objectPath + "'");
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
                        if (!Cloner.IsSerializedField(f)) continue;
                        object current = f.GetValue(c);
                        if (current is Array && !f.IsDefined(typeof(HideInInspector), true)) WireElements(go, f.Name, (Array)current, depth);
                        if (current != null) continue;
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
            if (ft.IsClass && !ft.IsAbstract && ft.IsSerializable && !(ft.Namespace ?? "").StartsWith("System") && !typeof(Object).IsAssignableFrom(ft)
                && !typeof(Delegate).IsAssignableFrom(ft) && ft.GetConstructor(Declared, null, Type.EmptyTypes, null) != null)
            {
                return BlankInline(owner, f.Name, ft, depth);
            }
            return BlankObject(owner, f.Name, ft, depth);
        }

        /// <summary>A field of a [Serializable] class, which Unity never leaves empty: an instance whose own empty fields
        /// are wired as a component's are, their children under a child named after the field ("field/sub").</summary>
        private static object BlankInline(GameObject owner, string name, Type ft, int depth)
        {
            object value = Activator.CreateInstance(ft, true);
            Transform named = owner.transform.Find(name);
            GameObject holder = (object)named != null ? named.gameObject : NewChild(owner, name);
            for (Type t = ft; t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(Declared))
                {
                    if (!Cloner.IsSerializedField(f) || f.GetValue(value) != null) continue;
                    object v = BlankValue(holder, f, depth + 1);
                    if (v != null) f.SetValue(value, v);
                }
            }
            return value;
        }

        /// <summary>The empty elements of a serialized array of Components or GameObjects get blank children "name[i]".</summary>
        private static void WireElements(GameObject owner, string name, Array array, int depth)
        {
            Type et = array.GetType().GetElementType();
            if (depth >= MaxWiringDepth || !(et == typeof(GameObject) || typeof(Component).IsAssignableFrom(et))) return;
            for (int i = 0; i < array.Length; i++)
            {
                if (array.GetValue(i) == null) array.SetValue(BlankObject(owner, name + "[" + i + "]", et, depth), i);
            }
        }

        /// <summary>The child of that name (the placeholder's, or a new blank one) with a component of that type.</summary>
        private static object BlankObject(GameObject owner, string name, Type ft, int depth)
        {
            if (ft != typeof(GameObject) && !typeof(Component).IsAssignableFrom(ft)) return null;
            Transform named = owner.transform.Find(name);
            if ((object)named == null) named = _placed.Find(p => p.name == name && Under(p.transform, owner.transform))?.transform;
            if (ft.IsAbstract && ((object)named == null || (object)named.GetComponent(ft) == null)) return null;
            GameObject child = (object)named != null ? named.gameObject : NewChild(owner, name);
            if (ft == typeof(GameObject))
            {
                if ((object)named != null) Wire(child, depth + 1);
                return child;
            }
            if (ft == typeof(Transform)) return child.transform;
            Component comp = child.GetComponent(ft);
            if ((object)comp != null)
            {
                Wire(child, depth + 1);
                return comp;
            }
            comp = child.AddComponent(ft);
            UnityHost.AddCompanions(child, ft);
            Wire(child, depth + 1);
            return comp;
        }

        private static bool Under(Transform t, Transform ancestor)
        {
            for (; (object)t != null; t = t._parent) if ((object)t == ancestor) return true;
            return false;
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
