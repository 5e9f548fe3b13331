// Stand-in for the Unity engine: how the engine finds and calls message methods (Awake, Update, ...) by name.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Messages
    {
        private const BindingFlags k_flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        private static readonly Dictionary<(Type, string, int), MethodInfo> s_cache = new Dictionary<(Type, string, int), MethodInfo>();

        // The method of that name and parameter count, at any access level; the most derived one wins.
        public static MethodInfo FindMethod(Type type, string name, int parameterCount)
        {
            (Type, string, int) key = (type, name, parameterCount);
            lock (s_cache)
            {
                if (s_cache.TryGetValue(key, out MethodInfo cached))
                {
                    return cached;
                }
            }
            MethodInfo found = null;
            for (Type t = type; t != null && t != typeof(object) && found == null; t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(k_flags))
                {
                    if (m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length == parameterCount)
                    {
                        found = m;
                        break;
                    }
                }
            }
            lock (s_cache)
            {
                s_cache[key] = found;
            }
            return found;
        }

        public static bool Has(object target, string name)
        {
            return FindMethod(target.GetType(), name, 0) != null;
        }

        // Calls a parameterless message; an exception is logged, as the engine does, and the loop goes on.
        public static object Call(object target, string name)
        {
            MethodInfo method = FindMethod(target.GetType(), name, 0);
            if (method == null)
            {
                return null;
            }
            return Invoke(method, target, null);
        }

        // Calls a message with one argument, or the parameterless form when that is what the script declares.
        public static void CallWithArgument(object target, string name, object arg)
        {
            MethodInfo method = FindMethod(target.GetType(), name, 1);
            if (method != null)
            {
                Type parameterType = method.GetParameters()[0].ParameterType;
                if (arg == null ? !parameterType.IsValueType : parameterType.IsInstanceOfType(arg))
                {
                    Invoke(method, target, new object[] { arg });
                    return;
                }
            }
            method = FindMethod(target.GetType(), name, 0);
            if (method != null)
            {
                Invoke(method, target, null);
            }
        }

        private static object Invoke(MethodInfo method, object target, object[] args)
        {
            try
            {
                return method.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
            return null;
        }
    }
}
