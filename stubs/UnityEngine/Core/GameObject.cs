// Stand-in for UnityEngine.GameObject: holds components, active state, tag and layer; finds objects and sends messages.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal Transform m_Transform;
        internal bool m_ActiveSelf = true;
        internal bool m_DontDestroy;
        internal bool m_IsAsset;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, Type.EmptyTypes) { }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            bool rect = components != null && components.Any(t => typeof(RectTransform).IsAssignableFrom(t));
            m_Transform = rect ? new RectTransform() : new Transform();
            m_Transform.m_GameObject = this;
            m_Components.Add(m_Transform);
            Engine.Register(this);
            if (components != null)
                foreach (Type t in components)
                    if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }

        public Transform transform => m_Transform;
        public GameObject gameObject => this;
        public bool activeSelf => m_ActiveSelf;
        public bool activeInHierarchy => m_ActiveSelf && !m_Destroyed && (m_Transform.m_Parent == null ? !m_IsAsset : m_Transform.m_Parent.m_GameObject.activeInHierarchy);
        public bool isStatic { get; set; }
        /// <summary>
        /// This setter keeps any string, whereas Unity throws a UnityException when the tag is not
        /// defined in the tag manager.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        /// <summary>
        /// Any int is kept here, whereas Unity accepts only layers 0 to 31 and logs an error for
        /// any other value.
        /// </summary>
        public int layer { get; set; }
        public bool CompareTag(string t) => tag == t;
        /// <summary>
        /// This stub always gives the active scene, whereas Unity gives the scene the object
        /// belongs to, which can be another loaded scene or an invalid scene for a prefab asset.
        /// </summary>
        public SceneManagement.Scene scene => SceneManagement.SceneManager.GetActiveScene();

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value || m_Destroyed) return;
            bool was = activeInHierarchy;
            m_ActiveSelf = value;
            Engine.HierarchyActiveChanged(this, was);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            if (m_Destroyed) throw new MissingReferenceException($"The object '{name}' has been destroyed.");
            // Only the first type named by each RequireComponent is added here, whereas Unity also
            // adds the second and third types the attribute can name.
            foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (rc.m_Type0 != null && GetComponent(rc.m_Type0) == null && !rc.m_Type0.IsAbstract) AddComponent(rc.m_Type0);
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type.IsInstanceOfType(m_Transform)) return m_Transform;
                var rt = new RectTransform();
                rt.TakeOver(m_Transform);
                m_Components[m_Components.IndexOf(m_Transform)] = rt;
                m_Transform = rt;
                return rt;
            }
            // A type that is not a Component ends in an InvalidCastException here, whereas Unity
            // logs an error and returns null.
            var c = (Component)Activator.CreateInstance(type, true);
            c.m_GameObject = this;
            m_Components.Add(c);
            Engine.ComponentAdded(c);
            return c;
        }

        internal static bool Matches<T>(Component c) => Object.IsAlive(c) && c is T;

        public T GetComponent<T>()
        {
            foreach (Component c in m_Components) if (Matches<T>(c)) return (T)(object)c;
            return default;
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in m_Components) if (IsAlive(c) && type.IsInstanceOfType(c)) return c;
            return null;
        }

        public Component GetComponent(string type)
        {
            foreach (Component c in m_Components) if (IsAlive(c) && c.GetType().Name == type) return c;
            return null;
        }

        public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null; }
        public T[] GetComponents<T>() => m_Components.Where(Matches<T>).Cast<T>().ToArray();
        public void GetComponents<T>(List<T> results) { results.Clear(); results.AddRange(GetComponents<T>()); }
        public Component[] GetComponents(Type type) => m_Components.Where(c => IsAlive(c) && type.IsInstanceOfType(c)).ToArray();

        // Depth-first walk of this object and its children; inactive objects only when asked.
        internal IEnumerable<GameObject> Walk(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) yield break;
            yield return this;
            foreach (Transform child in m_Transform.m_Children.ToArray())
                foreach (GameObject g in child.m_GameObject.Walk(includeInactive)) yield return g;
        }

        internal IEnumerable<GameObject> Ancestry()
        {
            for (Transform t = m_Transform; t != null; t = t.m_Parent) yield return t.m_GameObject;
        }

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public Component GetComponentInChildren(Type type) => GetComponentInChildren(type, false);
        public Component GetComponentInChildren(Type type, bool includeInactive) => GetComponentsInChildren(type, includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => Walk(includeInactive).SelectMany(g => g.GetComponents<T>()).ToArray();
        public void GetComponentsInChildren<T>(List<T> results) => GetComponentsInChildren(false, results);
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) { results.Clear(); results.AddRange(GetComponentsInChildren<T>(includeInactive)); }
        public Component[] GetComponentsInChildren(Type type) => GetComponentsInChildren(type, false);
        public Component[] GetComponentsInChildren(Type type, bool includeInactive) => Walk(includeInactive).SelectMany(g => g.GetComponents(type)).ToArray();
        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);
        public T GetComponentInParent<T>(bool includeInactive) => GetComponentsInParent<T>(includeInactive).FirstOrDefault();
        public Component GetComponentInParent(Type type) => Ancestry().Where(g => g.activeInHierarchy).SelectMany(g => g.GetComponents(type)).FirstOrDefault();
        public T[] GetComponentsInParent<T>() => GetComponentsInParent<T>(false);
        public T[] GetComponentsInParent<T>(bool includeInactive) => Ancestry().Where(g => includeInactive || g.activeInHierarchy).SelectMany(g => g.GetComponents<T>()).ToArray();

        // Finds an active object by name, or by a path "a/b/c" (a leading '/' means a root object).
        public static GameObject Find(string name)
        {
            if (name == null) return null;
            string[] parts = name.Split('/');
            bool rootOnly = name.StartsWith("/");
            string first = rootOnly ? parts[1] : parts[0];
            string rest = string.Join("/", parts.Skip(rootOnly ? 2 : 1));
            foreach (GameObject go in Engine.SceneObjects())
            {
                if (go.name != first || !go.activeInHierarchy || (rootOnly && go.transform.parent != null)) continue;
                if (rest.Length == 0) return go;
                // Below an active first object a path is followed as Transform.Find does, inactive children included.
                Transform t = go.transform.Find(rest);
                if (t != null) return t.gameObject;
            }
            return null;
        }

        public static GameObject FindWithTag(string tag) => FindGameObjectsWithTag(tag).FirstOrDefault();
        public static GameObject FindGameObjectWithTag(string tag) => FindWithTag(tag);
        public static GameObject[] FindGameObjectsWithTag(string tag) => Engine.SceneObjects().Where(g => g.activeInHierarchy && g.tag == tag).ToArray();

        public void SendMessage(string methodName) => SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, object value) => SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);

        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            if (!Deliver(methodName, value) && options == SendMessageOptions.RequireReceiver)
                Debug.LogError($"SendMessage {methodName} has no receiver!");
        }

        public void BroadcastMessage(string methodName) => BroadcastMessage(methodName, null, SendMessageOptions.RequireReceiver);
        public void BroadcastMessage(string methodName, object parameter) => BroadcastMessage(methodName, parameter, SendMessageOptions.RequireReceiver);

        public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
        {
            bool any = false;
            foreach (GameObject g in Walk(false).ToList()) any |= g.Deliver(methodName, parameter);
            if (!any && options == SendMessageOptions.RequireReceiver) Debug.LogError($"BroadcastMessage {methodName} has no receiver!");
        }

        public void SendMessageUpwards(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            bool any = false;
            foreach (GameObject g in Ancestry().ToList()) any |= g.Deliver(methodName, value);
            if (!any && options == SendMessageOptions.RequireReceiver) Debug.LogError($"SendMessageUpwards {methodName} has no receiver!");
        }

        // Calls methodName (no parameter, or one parameter taking value) on every script of this object.
        bool Deliver(string methodName, object value)
        {
            bool any = false;
            foreach (Component c in m_Components.ToArray())
            {
                if (!(c is MonoBehaviour) || !IsAlive(c)) continue;
                MethodInfo m = Engine.FindMethod(c.GetType(), methodName, 1, value) ?? Engine.FindMethod(c.GetType(), methodName, 0);
                if (m == null) continue;
                any = true;
                Engine.Call(c, m, m.GetParameters().Length == 0 ? null : new[] { value });
            }
            return any;
        }
    }

    public class MissingReferenceException : Exception
    {
        public MissingReferenceException(string message) : base(message) { }
    }
}
