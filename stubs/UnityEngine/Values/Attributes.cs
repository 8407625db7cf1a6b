// Stand-in for Unity's inspector/serialization attributes (SerializeField, HideInInspector, RequireComponent).
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.All)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class HideInInspector : Attribute { }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0;
        /// <summary>
        /// Only the one-type constructor here; Unity's also takes two or three types.
        /// </summary>
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
    }
}
