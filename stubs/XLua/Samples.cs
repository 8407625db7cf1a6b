// Type-only stand-ins for the xLua sample types that the generated src/XLua/DelegateBridge.cs names; the game never uses them.

public class InvokeLua
{
    public interface ICalc
    {
    }
}

public class HotfixCalc
{
}

public class CSCallLua
{
    public class DClass
    {
    }
}

namespace XLuaTest
{
    public struct MyStruct
    {
    }

    public enum MyEnum
    {
    }
}
