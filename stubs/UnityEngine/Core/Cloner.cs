// Stand-in only: the copying behind Object.Instantiate and the placeholder filling behind Engine.FillSerializedFields.
#pragma warning disable SYSLIB0050 // the [Serializable]/[NonSerialized] flags are what Unity reads
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Cloner
    {
        /// <summary>Copies the tree under src (no Awake yet); the map sends each original object to its copy.</summary>
        internal static Dictionary<Object, Object> CloneTree(GameObject src)
        {
            var map = new Dictionary<Object, Object>();
            var pairs = new List<KeyValuePair<Component, Component>>();
            CopyObjects(src, null, map, pairs);
            foreach (var kv in pairs) CopyFields(kv.Key, kv.Value, map);
            return map;
        }

        static void CopyObjects(GameObject src, Transform parent, Dictionary<Object, Object> map, List<KeyValuePair<Component, Component>> pairs)
        {
            GameObject dst = src.transform is RectTransform ? new GameObject(src.name, typeof(RectTransform)) : new GameObject(src.name);
            dst.m_ActiveSelf = src.m_ActiveSelf;
            dst.tag = src.tag;
            dst.layer = src.layer;
            map[src] = dst;
            map[src.transform] = dst.transform;
            pairs.Add(new KeyValuePair<Component, Component>(src.transform, dst.transform));
            if (parent != null) { dst.transform.m_Parent = parent; parent.m_Children.Add(dst.transform); }
            foreach (Component c in src.m_Components)
            {
                if (c is Transform || !Object.IsAlive(c)) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.m_GameObject = dst;
                dst.m_Components.Add(copy);
                Engine.ComponentAddedQuiet(copy);
                map[c] = copy;
                pairs.Add(new KeyValuePair<Component, Component>(c, copy));
            }
            foreach (Transform child in src.transform.m_Children)
                CopyObjects(child.m_GameObject, dst.transform, map, pairs);
        }

        // The engine's own base classes hold run-time state; only the script's part is copied.
        static bool IsBase(Type t) => t == typeof(MonoBehaviour) || t == typeof(Behaviour) || t == typeof(Component) || t == typeof(Object) || t == typeof(object);

        static void CopyFields(Component src, Component dst, Dictionary<Object, Object> map)
        {
            if (src is Transform st)
            {
                var dt = (Transform)dst;
                dt.m_LocalScale = st.m_LocalScale;
                dt.m_LocalRotation = st.m_LocalRotation;
                dt.m_LocalPosition = st.m_LocalPosition;
            }
            if (src is Behaviour sb) ((Behaviour)dst).m_Enabled = sb.m_Enabled;
            for (Type t = src.GetType(); !IsBase(t) && t != typeof(Transform); t = t.BaseType)
            {
                bool engine = t.Assembly == Serialization.EngineAssembly;
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    if (!engine && !Serialization.SerializedFields(src.GetType()).Contains(f)) continue;
                    f.SetValue(dst, CloneValue(f.GetValue(src), map, 0));
                }
            }
        }

        static object CloneValue(object v, Dictionary<Object, Object> map, int depth)
        {
            switch (v)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out Object c) ? c : o;
                case string _: return v;
                case Delegate _: return null;
            }
            Type t = v.GetType();
            // Past ten levels of nesting, the copy shares the source's own object. Unity's
            // serializer stops at a depth of ten and does not carry deeper data into the copy.
            if (t.IsValueType || depth > 10) return v;
            if (v is Array a)
            {
                Array copy = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) copy.SetValue(CloneValue(a.GetValue(i), map, depth + 1), i);
                return copy;
            }
            if (Serialization.IsListType(t))
            {
                var list = (IList)Activator.CreateInstance(t);
                bool delegates = typeof(Delegate).IsAssignableFrom(t.GetGenericArguments()[0]);
                if (!delegates) foreach (object e in (IList)v) list.Add(CloneValue(e, map, depth + 1));
                return list;
            }
            if (t.Assembly == typeof(object).Assembly || !(((t.Attributes & System.Reflection.TypeAttributes.Serializable) != 0) || t.Assembly == Serialization.EngineAssembly)) return v;
            object n = RuntimeHelpers.GetUninitializedObject(t);
            for (Type x = t; x != null && x != typeof(object); x = x.BaseType)
                foreach (FieldInfo f in x.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    f.SetValue(n, CloneValue(f.GetValue(v), map, depth + 1));
            return n;
        }

        // Serialized fields of the script and of the engine classes it derives from.
        static IEnumerable<FieldInfo> FillableFields(Type type)
        {
            for (Type t = type; !IsBase(t) && t != typeof(Transform); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if ((f.IsPublic || Serialization.HasSerializeField(f)) && !((f.Attributes & System.Reflection.FieldAttributes.NotSerialized) != 0) && !f.IsInitOnly) yield return f;
        }

        /// <summary>Gives null serialized GameObject/Transform/Component fields of c blank children named after the field.</summary>
        internal static void Fill(Component c, int depth)
        {
            if (!Object.IsAlive(c)) return;
            bool template = c.transform.root.m_GameObject.m_IsAsset;
            foreach (FieldInfo f in FillableFields(c.GetType()))
            {
                Type ft = f.FieldType;
                // Unity's loader never leaves a serialized string, array, list or [Serializable] object null.
                object empty = f.GetValue(c) == null ? Serialization.EmptyValue(ft) : null;
                if (empty != null) { f.SetValue(c, empty); continue; }
                // Unity's loader leaves an unassigned reference field null. Here it is set
                // instead: first to a matching script in the prefab or scene, else to a child
                // named after the field.
                if (!(ft == typeof(GameObject) || typeof(Component).IsAssignableFrom(ft)) || ft.IsAbstract) continue;
                if (Object.IsAlive(f.GetValue(c) as Object)) continue;
                // Inside a prefab, a reference to a script most likely points at the one the prefab itself holds.
                if (template && ft.Assembly != Serialization.EngineAssembly && typeof(MonoBehaviour).IsAssignableFrom(ft))
                {
                    Component own = c.transform.root.GetComponentsInChildren(ft, true).FirstOrDefault(x => x != c);
                    if (own != null) { f.SetValue(c, own); continue; }
                }
                // A scene object's reference to another script most likely points at the one the scene already holds.
                if (!template && ft.Assembly != Serialization.EngineAssembly && typeof(MonoBehaviour).IsAssignableFrom(ft))
                {
                    Object existing = Engine.SceneObjects().SelectMany(g => g.m_Components).FirstOrDefault(x => Object.IsAlive(x) && ft.IsInstanceOfType(x));
                    if (existing != null) { f.SetValue(c, existing); continue; }
                }
                bool rect = c.transform is RectTransform || ft == typeof(RectTransform);
                // A child of that name that the prefab already holds is the object the field points at.
                Transform named = c.transform.Find(f.Name);
                GameObject child = named != null ? named.gameObject : rect ? new GameObject(f.Name, typeof(RectTransform)) : new GameObject(f.Name);
                if (named == null) child.transform.SetParent(c.transform, false);
                if (ft == typeof(GameObject)) { f.SetValue(c, child); continue; }
                Component added = typeof(Transform).IsAssignableFrom(ft) ? child.transform : child.GetComponent(ft) ?? child.AddComponent(ft);
                f.SetValue(c, added);
                if (depth < 2 && !(added is Transform))
                    foreach (Component k in child.m_Components.ToArray()) Fill(k, depth + 1);
            }
        }
    }
}
