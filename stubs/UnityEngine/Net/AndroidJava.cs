// Stand-in for UnityEngine.AndroidJavaObject/AndroidJavaClass: calls go by reflection to a registered stand-in of the Java class; other calls are logged and answer default.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        static readonly Dictionary<string, object> s_StandIns = new Dictionary<string, object>();

        // Stand-in only: target's public methods, fields and properties answer for the Java class of that name (full, or the part after the last dot).
        public static void RegisterStandIn(string javaClassName, object target)
        {
            lock (s_StandIns) s_StandIns[javaClassName] = target;
        }

        readonly string m_ClassName;
        readonly object m_Target;

        public AndroidJavaObject(string className, params object[] args)
        {
            // The constructor arguments are ignored here, unlike Unity, which passes them to the
            // Java constructor.
            m_ClassName = className;
            lock (s_StandIns)
                if (!s_StandIns.TryGetValue(className, out m_Target)) s_StandIns.TryGetValue(className.Substring(className.LastIndexOf('.') + 1), out m_Target);
        }

        // Wraps an object that a stand-in handed back.
        AndroidJavaObject(object target) { m_Target = target; m_ClassName = target.GetType().FullName; }

        public void Call(string methodName, params object[] args) => Invoke<object>(methodName, args);
        public T Call<T>(string methodName, params object[] args) => Invoke<T>(methodName, args);
        public void CallStatic(string methodName, params object[] args) => Invoke<object>(methodName, args);
        public T CallStatic<T>(string methodName, params object[] args) => Invoke<T>(methodName, args);
        public T Get<T>(string fieldName) => Read<T>(fieldName);
        public T GetStatic<T>(string fieldName) => Read<T>(fieldName);

        /// <summary>
        /// Nothing is released here, unlike Unity, where Dispose frees the Java reference.
        /// </summary>
        public void Dispose() { }

        T Invoke<T>(string name, object[] args)
        {
            args ??= Array.Empty<object>();
            if (m_Target != null)
            {
                foreach (MethodInfo m in m_Target.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static))
                {
                    if (m.Name != name || !TryConvertArgs(m.GetParameters(), args, out object[] converted)) continue;
                    return Answer<T>(m.Invoke(m.IsStatic ? null : m_Target, converted));
                }
            }
            Debug.Log($"[AndroidJava] {m_ClassName}.{name}({string.Join(", ", args.Select(a => a?.ToString() ?? "null"))}) has no stand-in");
            return default;
        }

        T Read<T>(string name)
        {
            if (m_Target != null)
            {
                Type t = m_Target.GetType();
                const BindingFlags flags = BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static;
                FieldInfo f = t.GetField(name, flags);
                if (f != null) return Answer<T>(f.GetValue(f.IsStatic ? null : m_Target));
                PropertyInfo p = t.GetProperty(name, flags);
                if (p != null) return Answer<T>(p.GetValue(p.GetMethod.IsStatic ? null : m_Target));
            }
            Debug.Log($"[AndroidJava] {m_ClassName}.{name} has no stand-in");
            return default;
        }

        // A Java object handed back becomes an AndroidJavaObject whose calls go to it.
        static T Answer<T>(object r)
        {
            if (r == null) return default;
            if (r is T t) return t;
            if (typeof(T) == typeof(AndroidJavaObject)) return (T)(object)new AndroidJavaObject(r);
            return (T)Convert.ChangeType(r, typeof(T));
        }

        static bool TryConvertArgs(ParameterInfo[] ps, object[] args, out object[] converted)
        {
            converted = null;
            if (ps.Length != args.Length) return false;
            var r = new object[args.Length];
            for (int i = 0; i < ps.Length; i++)
            {
                Type pt = ps[i].ParameterType;
                object a = args[i] is AndroidJavaObject j && !pt.IsInstanceOfType(j) ? j.m_Target : args[i];
                if (a == null) { if (pt.IsValueType) return false; continue; }
                if (pt.IsInstanceOfType(a)) { r[i] = a; continue; }
                try { r[i] = Convert.ChangeType(a, pt); }
                catch (Exception) { return false; }
            }
            converted = r;
            return true;
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}
