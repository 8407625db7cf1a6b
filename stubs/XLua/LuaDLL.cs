// Stand-in for xLua's native Lua API (XLua.LuaDLL): the calls the generated bridges make, carried out by KeraLua's Lua 5.4.
using System;
using System.Runtime.InteropServices;
using KeraLua;
using KLua = KeraLua.Lua;

namespace XLua.LuaDLL
{
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int lua_CSFunction(IntPtr L);

    public static class Lua
    {
        static KLua S(IntPtr L)
        {
            KLua s = KLua.FromIntPtr(L);
            if (s == null) throw new ObjectDisposedException("LuaEnv", "the Lua state is closed");
            return s;
        }

        // Pushes the error handler kept in the registry and returns its absolute stack index.
        public static int load_error_func(IntPtr L, int reference)
        {
            KLua s = S(L);
            s.RawGetInteger(LuaRegistry.Index, reference);
            return s.GetTop();
        }

        public static void lua_getref(IntPtr L, int reference)
        {
            S(L).RawGetInteger(LuaRegistry.Index, reference);
        }

        public static int lua_pcall(IntPtr L, int nArgs, int nResults, int errfunc)
        {
            return (int)S(L).PCall(nArgs, nResults, errfunc);
        }

        public static void lua_settop(IntPtr L, int newTop)
        {
            S(L).SetTop(newTop);
        }

        public static void lua_pushboolean(IntPtr L, bool value)
        {
            S(L).PushBoolean(value);
        }

        public static void lua_pushnumber(IntPtr L, double number)
        {
            S(L).PushNumber(number);
        }

        public static void lua_pushstring(IntPtr L, string str)
        {
            if (str == null) S(L).PushNil();
            else S(L).PushString(str);
        }

        public static void xlua_pushinteger(IntPtr L, int value)
        {
            S(L).PushInteger(value);
        }

        public static bool lua_toboolean(IntPtr L, int index)
        {
            return S(L).ToBoolean(index);
        }

        public static double lua_tonumber(IntPtr L, int index)
        {
            return S(L).ToNumber(index);
        }

        // Strings and numbers read as text; anything else reads as null.
        public static string lua_tostring(IntPtr L, int index)
        {
            return S(L).ToString(index, false);
        }

        // A float such as 2.7 is cut toward zero rather than read as 0.
        public static int xlua_tointeger(IntPtr L, int index)
        {
            KLua s = S(L);
            return s.IsInteger(index) ? (int)s.ToInteger(index) : (int)s.ToNumber(index);
        }
    }
}
