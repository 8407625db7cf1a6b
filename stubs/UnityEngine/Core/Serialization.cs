// Stand-in only: Unity's rules for which fields it serializes (shared by JsonUtility, Instantiate and the scene/prefab loader).
#pragma warning disable SYSLIB0050 // the [Serializable]/[NonSerialized] flags are what Unity reads
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static class Serialization
    {
        static readonly Dictionary<Type, FieldInfo[]> s_Fields = new Dictionary<Type, FieldInfo[]>();
        internal static readonly Assembly EngineAssembly = typeof(Object).Assembly;

        internal static bool HasSerializeField(FieldInfo f) => f.IsDefined(typeof(SerializeField), true);

        /// <summary>Fields Unity serializes on type t: public or [SerializeField], not static, readonly or [NonSerialized], base classes first.</summary>
        internal static FieldInfo[] SerializedFields(Type t)
        {
            lock (s_Fields)
            {
                if (s_Fields.TryGetValue(t, out FieldInfo[] found)) return found;
                var chain = new List<Type>();
                for (Type x = t; x != null && x != typeof(object) && x.Assembly != EngineAssembly; x = x.BaseType) chain.Insert(0, x);
                found = chain.SelectMany(x => x.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    .Where(f => (f.IsPublic || HasSerializeField(f)) && !((f.Attributes & System.Reflection.FieldAttributes.NotSerialized) != 0) && !f.IsInitOnly && !f.IsLiteral && IsSerializableType(f.FieldType))
                    .ToArray();
                s_Fields[t] = found;
                return found;
            }
        }

        /// <summary>Types Unity can serialize in a field.</summary>
        internal static bool IsSerializableType(Type t) => IsSerializableType(t, true);

        static bool IsSerializableType(Type t, bool allowCollection)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal)) return true;
            if (typeof(Object).IsAssignableFrom(t)) return true;
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsAbstract || t == typeof(object) || t.IsPointer) return false;
            if (t.IsArray) return allowCollection && t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType(), false);
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return allowCollection && IsSerializableType(t.GetGenericArguments()[0], false);
            if (t.Assembly == EngineAssembly) return true;
            if (t.Assembly == typeof(object).Assembly || t.IsGenericType) return false;
            return ((t.Attributes & System.Reflection.TypeAttributes.Serializable) != 0);
        }

        /// <summary>What Unity's serializer gives a serialized field it holds no value for: "" for a string, an empty
        /// array or list, a default instance of a game [Serializable] class; null for the rest (objects, components,
        /// the engine's own classes, which start with theirs).</summary>
        internal static object EmptyValue(Type t)
        {
            if (t == typeof(string)) return string.Empty;
            if (t.IsArray) return Array.CreateInstance(t.GetElementType(), 0);
            if (IsListType(t)) return Activator.CreateInstance(t);
            if (t.IsClass && t.Assembly != EngineAssembly && !typeof(Object).IsAssignableFrom(t) && IsSerializableType(t)) return Activator.CreateInstance(t, true);
            return null;
        }

        internal static bool IsListType(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);
    }
}
