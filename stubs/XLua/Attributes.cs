// Stand-in for xLua's code-generation marker attributes and their flag enums.
using System;

namespace XLua
{
    /// <summary>
    /// Only two values are defined here, while xLua's HotfixFlag has further options beyond these
    /// two.
    /// </summary>
    public enum HotfixFlag
    {
        Stateless = 0,
        Stateful = 1
    }

    public enum GenFlag
    {
        No = 0,
        GCOptimize = 1
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Interface)]
    public class HotfixAttribute : Attribute
    {
        public HotfixFlag Flag { get; private set; }

        public HotfixAttribute(HotfixFlag flag = HotfixFlag.Stateless)
        {
            Flag = flag;
        }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Interface | AttributeTargets.Enum | AttributeTargets.Delegate)]
    public class ReflectionUseAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Constructor | AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Event)]
    public class DoNotGenAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Interface | AttributeTargets.Enum | AttributeTargets.Delegate)]
    public class LuaCallCSharpAttribute : Attribute
    {
        public GenFlag Flag { get; private set; }

        public LuaCallCSharpAttribute(GenFlag flag = GenFlag.No)
        {
            Flag = flag;
        }
    }
}
