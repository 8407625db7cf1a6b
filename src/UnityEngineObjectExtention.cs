using UnityEngine;
using XLua;


[LuaCallCSharp(GenFlag.No)]
[ReflectionUse]
public static class UnityEngineObjectExtention
{
    /// <summary>
    /// Compares using Unity's overloaded equality, so destroyed objects also count as null.
    /// </summary>
    public static bool IsNull(this UnityEngine.Object o)
    {
        return o == null;
    }
}
