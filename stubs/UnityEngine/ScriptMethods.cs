// Stand-in for Unity's engine API: how the engine finds and calls a script's message methods
// (Awake, Start, Update, ..., SendMessage targets, Invoke targets) by name, public or private,
// declared on the script's class or a base class. Lookups are cached per type.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Finds a script's message methods by name through reflection and calls them; an exception
    /// thrown inside a method is logged and the call returns null. Named walks from the script's
    /// class up to, but not including, MonoBehaviour, ScriptableObject or object, and collects the
    /// non-generic instance methods of that name, most derived first. It caches each list by type
    /// and name. NoArgs takes the first parameterless method, and For caches the seven lifecycle
    /// methods per type. InvokeMessage prefers the one-argument overload unless the value is null
    /// and a parameterless overload exists.
    /// </summary>
    internal static class ScriptMethods
    {
        internal sealed class Lifecycle
        {
            public MethodInfo Awake, OnEnable, Start, Update, LateUpdate, OnDisable, OnDestroy;
        }

        private const BindingFlags Declared = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        private static readonly Dictionary<Type, Lifecycle> _lifecycles = new Dictionary<Type, Lifecycle>();
        private static readonly Dictionary<(Type, string), MethodInfo[]> _named = new Dictionary<(Type, string), MethodInfo[]>();

        internal static Lifecycle For(Type type)
        {
            Lifecycle l;
            if (!_lifecycles.TryGetValue(type, out l))
            {
                l = new Lifecycle();
                l.Awake = NoArgs(type, "Awake");
                l.OnEnable = NoArgs(type, "OnEnable");
                l.Start = NoArgs(type, "Start");
                l.Update = NoArgs(type, "Update");
                l.LateUpdate = NoArgs(type, "LateUpdate");
                l.OnDisable = NoArgs(type, "OnDisable");
                l.OnDestroy = NoArgs(type, "OnDestroy");
                _lifecycles[type] = l;
            }
            return l;
        }

        /// <summary>Every instance method of that name, the most derived declaration first.</summary>
        private static MethodInfo[] Named(Type type, string name)
        {
            MethodInfo[] found;
            if (!_named.TryGetValue((type, name), out found))
            {
                List<MethodInfo> list = new List<MethodInfo>();
                for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(object); t = t.BaseType)
                {
                    foreach (MethodInfo m in t.GetMethods(Declared))
                    {
                        if (m.Name == name && !m.IsGenericMethodDefinition) list.Add(m);
                    }
                }
                found = list.ToArray();
                _named[(type, name)] = found;
            }
            return found;
        }

        private static MethodInfo NoArgs(Type type, string name)
        {
            foreach (MethodInfo m in Named(type, name))
            {
                if (m.GetParameters().Length == 0) return m;
            }
            return null;
        }

        /// <summary>Calls a message method; an exception is logged and the loop goes on, as in Unity.</summary>
        internal static object Call(object target, MethodInfo method, params object[] args)
        {
            if (method == null) return null;
            try
            {
                return method.Invoke(target, args.Length == 0 ? null : args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return null;
            }
        }

        /// <summary>Start may be a coroutine (returns IEnumerator): then it runs as one.</summary>
        internal static void CallStart(MonoBehaviour mb)
        {
            IEnumerator routine = Call(mb, For(mb.GetType()).Start) as IEnumerator;
            if (routine != null && !mb._destroyed) mb.StartCoroutine(routine);
        }

        /// <summary>SendMessage: the method taking the value, or taking nothing. Returns whether one was called.</summary>
        internal static bool InvokeMessage(Component target, string methodName, object value)
        {
            MethodInfo noArgs = null;
            MethodInfo oneArg = null;
            foreach (MethodInfo m in Named(target.GetType(), methodName))
            {
                ParameterInfo[] ps = m.GetParameters();
                if (ps.Length == 0 && noArgs == null) noArgs = m;
                else if (ps.Length == 1 && oneArg == null && Accepts(ps[0].ParameterType, value)) oneArg = m;
            }
            if (oneArg != null && (value != null || noArgs == null))
            {
                object arg = value;
                if (arg == null && oneArg.GetParameters()[0].ParameterType.IsValueType)
                {
                    arg = Activator.CreateInstance(oneArg.GetParameters()[0].ParameterType);
                }
                Call(target, oneArg, arg);
                return true;
            }
            if (noArgs != null)
            {
                Call(target, noArgs);
                return true;
            }
            return false;
        }

        private static bool Accepts(Type parameterType, object value)
        {
            return value == null || parameterType.IsInstanceOfType(value);
        }

        internal static void InvokeByName(MonoBehaviour target, string methodName)
        {
            MethodInfo m = NoArgs(target.GetType(), methodName);
            if (m == null)
            {
                Debug.LogError("Trying to Invoke method: " + target.GetType().Name + "." + methodName + " couldn't be called.");
                return;
            }
            Call(target, m);
        }

        internal static IEnumerator CallForRoutine(MonoBehaviour target, string methodName)
        {
            MethodInfo m = NoArgs(target.GetType(), methodName);
            if (m == null || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType)) return null;
            return Call(target, m) as IEnumerator;
        }

        /// <summary>ScriptableObject.CreateInstance calls Awake and OnEnable too.</summary>
        internal static void CallAwakeAndEnable(ScriptableObject so)
        {
            Call(so, NoArgs(so.GetType(), "Awake"));
            Call(so, NoArgs(so.GetType(), "OnEnable"));
        }
    }
}
