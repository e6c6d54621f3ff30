// Part of the stand-in for the UnityEngine engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    // Calls a script's message methods by name through reflection, whatever their access. An
    // exception in a message is reported and the frame goes on, as in the engine.
    internal static class Messages
    {
        static readonly Dictionary<(Type, string), MethodInfo> s_cache = new Dictionary<(Type, string), MethodInfo>();

        internal static MethodInfo Find(Type type, string name)
        {
            if (s_cache.TryGetValue((type, name), out MethodInfo found)) return found;
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Object); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(flags))
                    if (m.Name == name && m.GetParameters().Length <= 1 && !m.ContainsGenericParameters) { found = m; break; }
                if (found != null) break;
            }
            s_cache[(type, name)] = found;
            return found;
        }

        // Calls the message on the target if it has it; a message returning IEnumerator runs as a coroutine.
        internal static bool Call(object target, string name, object arg = null, bool hasArg = false)
        {
            MethodInfo m = Find(target.GetType(), name);
            if (m == null) return false;
            object[] args = null;
            ParameterInfo[] ps = m.GetParameters();
            if (ps.Length == 1)
            {
                Type pt = ps[0].ParameterType;
                object v = hasArg ? arg : null;
                if (v == null && pt.IsValueType) v = Activator.CreateInstance(pt);
                args = new[] { v };
            }
            try
            {
                object result = m.Invoke(target, args);
                if (result is IEnumerator e && target is MonoBehaviour mb) mb.StartCoroutine(e);
            }
            catch (TargetInvocationException ex)
            {
                EngineHost.ReportException(ex.InnerException ?? ex);
            }
            catch (ArgumentException ex)
            {
                EngineHost.ReportException(ex);
            }
            return true;
        }

        // SendMessage: every script on the object that has the method gets the call.
        internal static void Send(GameObject go, string name, object arg, bool hasArg)
        {
            foreach (Component c in go.m_components.ToArray())
                if (c is MonoBehaviour && !c.m_destroyed) Call(c, name, arg, hasArg);
        }
    }
}
