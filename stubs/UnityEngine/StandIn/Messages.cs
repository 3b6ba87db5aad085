// Stand-in for Unity's message dispatch: finds Awake, Update, OnTriggerEnter2D and the rest by
// name, private ones too, and calls them, logging what a script throws as Unity's console would.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.StandIn
{
    public static class Messages
    {
        static readonly Dictionary<(Type, string), MethodInfo> Cache = new Dictionary<(Type, string), MethodInfo>();

        public static MethodInfo Find(Type type, string name)
        {
            if (Cache.TryGetValue((type, name), out MethodInfo found)) return found;
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = type; t != null && found == null; t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(flags))
                    if (m.Name == name && m.GetParameters().Length <= 1 && !m.IsAbstract) { found = m; break; }
            }
            Cache[(type, name)] = found;
            return found;
        }

        /// <summary>Calls the message on one behaviour; returns what the method returned.</summary>
        public static object Call(Component target, string name, object arg = null)
        {
            MethodInfo m = Find(target.GetType(), name);
            if (m == null) return null;
            try
            {
                ParameterInfo[] ps = m.GetParameters();
                object[] args = ps.Length == 0 ? null : new[] { Convert(arg, ps[0].ParameterType) };
                object result = m.Invoke(target, args);
                if (result is System.Collections.IEnumerator routine && target is MonoBehaviour mb)
                    return mb.StartCoroutine(routine);
                return result;
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return null;
            }
        }

        /// <summary>
        /// Turns the argument into the parameter's type: enum names are parsed, and other values go
        /// through System.Convert. Unity's SendMessage does no such conversion and reports a call
        /// with the wrong argument type as an error.
        /// </summary>
        static object Convert(object arg, Type type)
        {
            if (arg == null || type.IsInstanceOfType(arg)) return arg;
            if (type.IsEnum && arg is string s) return Enum.Parse(type, s);
            if (type.IsEnum) return Enum.ToObject(type, arg);
            return System.Convert.ChangeType(arg, type, System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>Sends a message to every behaviour of an active object.</summary>
        public static bool Send(GameObject go, string name, object arg = null)
        {
            bool any = false;
            if (go == null || !go.activeInHierarchy) return false;
            foreach (Component c in go.ComponentList.ToArray())
            {
                if (!(c is MonoBehaviour mb) || c._destroyed) continue;
                if (Find(c.GetType(), name) == null) continue;
                any = true;
                Call(mb, name, arg);
            }
            return any;
        }
    }
}
