/*
 * Two Lua bridge methods that call the Lua function held by luaReference while holding luaEnvLock.
 * Each pushes the error handler and the function, then the arguments, and calls lua_pcall. On
 * error it throws; otherwise it reads any result and resets the stack to just below the handler.
 */
using System;
using LuaAPI = XLua.LuaDLL.Lua;

namespace XLua
{
	/// <summary>
	/// The two bridge methods the hot-fix call sites use that DelegateBridge.cs lacks, in the same shape.
	/// </summary>
	public partial class DelegateBridge
	{
		public ResourceURL __Gen_Delegate_Imp139()
		{
            lock (luaEnv.luaEnvLock)
            {
                var L = luaEnv.rawL;
                int errFunc = LuaAPI.load_error_func(L, errorFuncRef);
                ObjectTranslator translator = luaEnv.translator;
                LuaAPI.lua_getref(L, luaReference);

                // The function takes no arguments and returns one result, which takes the
                // function's slot at errFunc + 1.
                int __gen_error = LuaAPI.lua_pcall(L, 0, 1, errFunc);
                if (__gen_error != 0) luaEnv.ThrowExceptionFromError(errFunc - 1);
                ResourceURL ret0 = (ResourceURL)translator.GetObject(L, errFunc + 1, typeof(ResourceURL));
                // Setting the top to errFunc - 1 pops the handler and the result, leaving the
                // stack as it was on entry.
                LuaAPI.lua_settop(L, errFunc - 1);
                return ret0;
            }
		}

		public void __Gen_Delegate_Imp294(object _p0, float _p1, bool _p2)
		{
            lock (luaEnv.luaEnvLock)
            {
                var L = luaEnv.rawL;
                int errFunc = LuaAPI.load_error_func(L, errorFuncRef);
                ObjectTranslator translator = luaEnv.translator;
                LuaAPI.lua_getref(L, luaReference);
                // Arguments are pushed in order after the function: the object, then the number
                // and then the bool.
                translator.PushAny(L, _p0);
                LuaAPI.lua_pushnumber(L, _p1);
                LuaAPI.lua_pushboolean(L, _p2);

                // The call passes three arguments and expects no result.
                int __gen_error = LuaAPI.lua_pcall(L, 3, 0, errFunc);
                if (__gen_error != 0) luaEnv.ThrowExceptionFromError(errFunc - 1);
                LuaAPI.lua_settop(L, errFunc - 1);
            }
		}
	}
}
