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
        static readonly Dictionary<(Type, string, int), MethodInfo> s_cache = new Dictionary<(Type, string, int), MethodInfo>();

        // The instance method of the name taking the number of parameters (0 or 1), in the class or its bases.
        static MethodInfo Find(Type type, string name, int parameters)
        {
            if (s_cache.TryGetValue((type, name, parameters), out MethodInfo found)) return found;
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = type; t != null && found == null && t != typeof(MonoBehaviour) && t != typeof(Object); t = t.BaseType)
                foreach (MethodInfo m in t.GetMethods(flags))
                    if (m.Name == name && m.GetParameters().Length == parameters && !m.ContainsGenericParameters) { found = m; break; }
            s_cache[(type, name, parameters)] = found;
            return found;
        }

        // Calls the message on the target if it has it: with the argument when given and a method takes
        // one, else without. A message returning IEnumerator runs as a coroutine.
        internal static bool Call(object target, string name, object arg = null, bool hasArg = false)
        {
            MethodInfo m = hasArg ? Find(target.GetType(), name, 1) ?? Find(target.GetType(), name, 0) : Find(target.GetType(), name, 0);
            if (m == null) return false;
            object[] args = null;
            if (m.GetParameters().Length == 1)
            {
                Type pt = m.GetParameters()[0].ParameterType;
                args = new[] { arg == null && pt.IsValueType ? Activator.CreateInstance(pt) : arg };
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
