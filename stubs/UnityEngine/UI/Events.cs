// Stand-in for UnityEngine.Events: UnityAction delegates and UnityEvent listener lists.
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);

    // A listener that a prefab or scene holds: an object and a method name. Unlike run-time listeners it is
    // kept when the object is copied, and RemoveAllListeners leaves it, as in Unity.
    [System.Serializable]
    internal sealed class PersistentCall
    {
        public Object target;
        public string method;
        public string argument;   // the inspector's one fixed argument, or null
        public GameObject objectArgument;   // the object it names, when it names one (its component of the parameter's type is passed)
    }

    // Holds listeners and calls them in the order they were added, the persistent ones first.
    public abstract class UnityEventBase
    {
        protected readonly List<System.Delegate> listeners = new List<System.Delegate>();
        internal List<PersistentCall> persistent = new List<PersistentCall>();

        internal void AddPersistentListener(Object target, string method, string argument = null, GameObject objectArgument = null) =>
            persistent.Add(new PersistentCall { target = target, method = method, argument = argument, objectArgument = objectArgument });

        protected void InvokePersistent(params object[] args)
        {
            foreach (PersistentCall call in persistent.ToArray())
            {
                if (call.target == null) continue;
                System.Reflection.MethodInfo m = null;
                for (System.Type t = call.target.GetType(); m == null && t != null; t = t.BaseType)
                    m = System.Array.Find(t.GetMethods(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly),
                        x => x.Name == call.method && (call.argument != null ? x.GetParameters().Length == 1 : x.GetParameters().Length == 0 || x.GetParameters().Length == args.Length));
                if (m == null) { Debug.LogError("UnityEvent: no method " + call.method + " on " + call.target.GetType().Name); continue; }
                // A fixed argument is passed in place of the event's own values, as Unity does.
                System.Type p = call.argument != null ? m.GetParameters()[0].ParameterType : null;
                object[] values = call.objectArgument != null ? new object[] { p == typeof(GameObject) ? call.objectArgument : call.objectArgument.GetComponent(p) }
                    : call.argument != null ? new[] { System.Convert.ChangeType(call.argument, p, System.Globalization.CultureInfo.InvariantCulture) } : args;
                m.Invoke(call.target, m.GetParameters().Length == 0 ? null : values);
            }
        }

        public void RemoveAllListeners() { listeners.Clear(); }

        protected void Add(System.Delegate d) { if (d != null) listeners.Add(d); }
        protected void Remove(System.Delegate d) { listeners.Remove(d); }
        // A copy, so a listener may add or remove listeners while the event runs.
        protected System.Delegate[] Snapshot() { return listeners.ToArray(); }
    }

    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { Add(call); }
        public void RemoveListener(UnityAction call) { Remove(call); }
        public void Invoke() { InvokePersistent(); foreach (UnityAction a in Snapshot()) a(); }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) { Add(call); }
        public void RemoveListener(UnityAction<T0> call) { Remove(call); }
        public void Invoke(T0 arg0) { InvokePersistent(arg0); foreach (UnityAction<T0> a in Snapshot()) a(arg0); }
    }

    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) { Add(call); }
        public void RemoveListener(UnityAction<T0, T1> call) { Remove(call); }
        public void Invoke(T0 arg0, T1 arg1) { InvokePersistent(arg0, arg1); foreach (UnityAction<T0, T1> a in Snapshot()) a(arg0, arg1); }
    }
}
