// Stand-in for Unity's engine API: Material, Shader and ScriptableObject (plain objects that
// keep what is set on them).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
        private static readonly Dictionary<string, Shader> _shaders = new Dictionary<string, Shader>();

        private Shader()
        {
        }

        /// <summary>Every shader name is known here; the same name gives the same Shader.</summary>
        public static Shader Find(string name)
        {
            Shader s;
            if (!_shaders.TryGetValue(name ?? string.Empty, out s))
            {
                s = new Shader();
                s.name = name;
                _shaders[name ?? string.Empty] = s;
            }
            return s;
        }
    }

    public class Material : Object
    {
        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Shader shader { get; set; }

        public Texture mainTexture { get; set; }
    }

    public class ScriptableObject : Object
    {
        /// <summary>Creates the object and calls its Awake and OnEnable, as Unity does.</summary>
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            T so = (T)Activator.CreateInstance(typeof(T), true);
            ScriptMethods.CallAwakeAndEnable(so);
            return so;
        }
    }
}
