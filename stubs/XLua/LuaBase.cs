// Stand-in for xLua's LuaBase, DelegateBridgeBase and LuaTable: C# holders of a Lua registry reference.
using System;

namespace XLua
{
    public abstract class LuaBase
    {
        protected internal int luaReference;
        protected internal LuaEnv luaEnv;

        protected LuaBase(int reference, LuaEnv luaenv)
        {
            luaReference = reference;
            luaEnv = luaenv;
        }

        // The reference is freed by the env on its own thread at the next safe point.
        ~LuaBase()
        {
            if (luaEnv != null) luaEnv.ReleaseLater(luaReference);
        }
    }

    public class LuaTable : LuaBase
    {
        public LuaTable(int reference, LuaEnv luaenv) : base(reference, luaenv)
        {
        }
    }

    public abstract class DelegateBridgeBase : LuaBase
    {
        protected int errorFuncRef;

        protected DelegateBridgeBase(int reference, LuaEnv luaenv) : base(reference, luaenv)
        {
            errorFuncRef = luaenv.errorFuncRef;
        }
    }
}
