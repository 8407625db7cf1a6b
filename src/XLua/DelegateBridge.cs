/*
 * Lets C# code call Lua functions through strongly typed methods, one method per C# signature.
 * Each method runs the same sequence while holding the environment's lock. It pushes an error
 * handler onto the Lua stack, then the function this bridge references, then the arguments in
 * parameter order. It then calls the function in protected mode, turns a failed call into a C#
 * exception, and reads any results from fixed slots just above the handler. Last, it cuts the
 * stack back to its height before the call. Each method depends on `luaEnv`, `luaReference` and
 * `errorFuncRef`, which the base class holds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LuaAPI = XLua.LuaDLL.Lua;

namespace XLua
{
	public partial class DelegateBridge : DelegateBridgeBase
	{
		/// <summary>
		/// Shared static array of bridges, empty at start; no method in this class adds entries to
		/// it.
		/// </summary>
		internal static DelegateBridge[] DelegateBridgeList = new DelegateBridge[0];
		/// <summary>
		/// False until the static constructor below runs, then true for the rest of the process.
		/// </summary>
		public static bool Gen_Flag = false;

		/// <summary>
		/// Runs once, before the first use of DelegateBridge, so any code that reads Gen_Flag after
		/// the type is loaded sees true.
		/// </summary>
		static DelegateBridge()
		{
			Gen_Flag = true;
		}
		
		private Stack<int> _stack = new Stack<int>(); 
		
		private int _oldTop;
		/// <summary>
		/// Hands the Lua registry reference and the environment to the base class; each call method
		/// pushes that reference with lua_getref and locks that environment.
		/// </summary>
		public DelegateBridge(int reference, LuaEnv luaenv) : base(reference, luaenv)
		{
		}
		
		/// <summary>
		/// Calls the Lua function with an int followed by every element of a string array as
		/// separate arguments, and converts the one result to InvokeLua.ICalc.
		/// </summary>
		public InvokeLua.ICalc __Gen_Delegate_Imp0(int _p0, string[] _p1)
		{
            // Every method takes this lock before touching rawL, so calls from different threads
            // run one at a time on the shared Lua state and never interleave their pushes and
            // pops.
            lock (luaEnv.luaEnvLock)
            {
                var L = luaEnv.rawL;
                // Pushes the error handler and returns its absolute stack index. The rest of the
                // method addresses slots relative to it: errFunc - 1 is the height to restore, and
                // errFunc + 1 is where the first result lands. If the stack held 5 values, the
                // handler sits at 6, the function at 7, and after the call the first result sits
                // at 7.
                int errFunc = LuaAPI.load_error_func(L, errorFuncRef);
                ObjectTranslator translator = luaEnv.translator;
                // The function must be pushed before any argument, because lua_pcall takes the
                // function from just below the nargs values on top of the stack.
                LuaAPI.lua_getref(L, luaReference);
                LuaAPI.xlua_pushinteger(L, _p0);
                // A null array adds no arguments, so the Lua function receives only the int.
                if (_p1 != null)
                {
                    for (int __gen_i = 0; __gen_i < _p1.Length; ++__gen_i)
                    {
                        LuaAPI.lua_pushstring(L, _p1[__gen_i]);
                    }
                }

                // The argument count has to match what was pushed. With _p1 = {"a","b"} it is 1 +
                // 2 = 3; with null it is 1. The fourth argument makes the handler at errFunc run
                // when a Lua error occurs.
                int __gen_error = LuaAPI.lua_pcall(L, 1 + ((_p1 == null) ? 0 : _p1.Length), 1, errFunc);
                // A non-zero status means the call failed. The handler's index minus one is passed
                // along, which the code treats as the stack height before this call.
                if (__gen_error != 0) luaEnv.ThrowExceptionFromError(errFunc - 1);
                // The single result replaced the function slot, so it sits at errFunc + 1.
                // GetObject converts it for the ICalc type and the cast gives it the static type.
                InvokeLua.ICalc ret0 = (InvokeLua.ICalc)translator.GetObject(L, errFunc + 1, typeof(InvokeLua.ICalc));
                // Pops the handler and the result together, returning the stack to its height
                // before the call. This is why the result is copied into a C# variable first.
                LuaAPI.lua_settop(L, errFunc - 1);
                return ret0;
            }
		}
		
		/// <summary>
		/// Passes one int and reads one int result. Only primitive pushes and reads are involved,
		/// so no translator is fetched.
		/// </summary>
		public int __Gen_Delegate_Imp1(int _p0)
		{
            lock (luaEnv.luaEnvLock)
            {
                var L = luaEnv.rawL;
                int errFunc = LuaAPI.load_error_func(L, errorFuncRef);
                LuaAPI.lua_getref(L, luaReference);
                LuaAPI.xlua_pushinteger(L, _p0);

                int __gen_error = LuaAPI.lua_pcall(L, 1, 1, errFunc);
                if (__gen_error != 0) luaEnv.ThrowExceptionFromError(errFunc - 1);
                // The result is read before settop, because settop discards the slot it sits in.
                int ret0 = LuaAPI.xlua_tointeger(L, errFunc+1);
                LuaAPI.lua_settop(L, errFunc - 1);
                return ret0;
            }
		}
		
		/// <summary>
		/// Round-trips a Vector3 through the Lua function, using the translator's pushers and
		/// getters specific to that struct type instead of the general object path.
		/// </summary>
		public UnityEngine.Vector3 __Gen_Delegate_Imp2(UnityEngine.Vector3 _p0)
		{
            lock (luaEnv.luaEnvLock)
            {
                var L = luaEnv.rawL;
                int errFunc = LuaAPI.load_error_func(L, errorFuncRef);
                ObjectTranslator translator = luaEnv.translator;
                LuaAPI.lua_getref(L, luaReference);
                translator.PushUnityEngineVector3(L, _p0);

                int __gen_error = LuaAPI.lua_pcall(L, 1, 1, errFunc);
                if (__gen_error != 0) luaEnv.ThrowExceptionFromError(errFunc - 1);
                // Get fills ret0 through an out parameter from the value at the first result slot.
                UnityEngine.Vector3 ret0;translator.Get(L, errFunc + 1, out ret0);
                LuaAPI.lua_settop(L, errFunc - 1);
                return ret0;
            }
		}
		
		/// <summary>
		/// Same pattern as the Vector3 method, but for XLuaTest.MyStruct, with its own push method
		/// and an out-based Get.
		/// </summary>
		public XLuaTest.MyStruct __Gen_Delegate_Imp3(XLuaTest.MyStruct _p0)
		{
            lock (luaEnv.luaEnvLock)
            {
                var L = luaEnv.rawL;
                int errFunc = LuaAPI.load_error_func(L, errorFuncRef);
                ObjectTranslator translator = luaEnv.translator;
                LuaAPI.lua_getref(L, luaReference);
                translator.PushXLuaTestMyStruct(L, _p0);

                int __gen_error = LuaAPI.lua_pcall(L, 1, 1, errFunc);
                if (__gen_error != 0) luaEnv.ThrowExceptionFromError(errFunc - 1);
                XLuaTest.MyStruct ret0;translator.Get(L, errFunc + 1, out ret0);
                LuaAPI.lua_settop(L, errFunc - 1);
                return ret0;
            }
		}
		
		/// <summary>
		/// Sends and receives an XLuaTest.MyEnum, using the translator's enum-specific push method
		/// and Get overload.
		/// </summary>
		public XLuaTest.MyEnum __Gen_Delegate_Imp4(XLuaTest.MyEnum _p0)
		{
            lock (luaEnv.luaEnvLock)
            {
                var L = luaEnv.rawL;
                int errFunc = LuaAPI.load_error_func(L, errorFuncRef);
                ObjectTranslator translator = luaEnv.translator;
                LuaAPI.lua_getref(L, luaReference);
                translator.PushXLuaTestMyEnum(L, _p0);

                int __gen_error = LuaAPI.lua_pcall(L, 1, 1, errFunc);
                if (__gen_error != 0) luaEnv.ThrowExceptionFromError(errFunc - 1);
                XLuaTest.MyEnum ret0;translator.Get(L, errFunc + 1, out ret0);
                LuaAPI.lua_settop(L, errFunc - 1);
                return ret0;
            }
		}
		
		/// <summary>
		/// Sends and receives a decimal. PushDecimal and Get move the value through the translator
		/// rather than as a plain Lua number.
		/// </summary>
		public decimal __Gen_Delegate_Imp5(decimal _p0)
		{
            lock (luaEnv.luaEnvLock)
            {
                var L = luaEnv.rawL;
                int errFunc = LuaAPI.load_error_func(L, errorFuncRef);
                ObjectTranslator translator = luaEnv.translator;
                LuaAPI.lua_getref(L, luaReference);
                translator.PushDecimal(L, _p0);

                int __gen_error = LuaAPI.lua_pcall(L, 1, 1, errFunc);
                if (__gen_error != 0) luaEnv.ThrowExceptionFromError(errFunc - 1);
                decimal ret0;translator.Get(L, errFunc + 1, out ret0);
                LuaAPI.lua_settop(L, errFunc - 1);
                return ret0;
            }
		}
		
		/// <summary>
		/// Passes a System.Array to Lua as a single argument through translator.Push, and asks for
		/// no results.
		/// </summary>
		public void __Gen_Delegate_Imp6(System.Array _p0)
		{
            lock (luaEnv.luaEnvLock)
            {
                var L = luaEnv.rawL;
                int errFunc = LuaAPI.load_error_func(L, errorFuncRef);
                ObjectTranslator translator = luaEnv.translator;
                LuaAPI.lua_getref(L, luaReference);
                translator.Push(L, _p0);

                // The zero result count means Lua drops anything the function returns, so only the
                // handler stays above the original height, and settop removes it.
                int __gen_error = LuaAPI.lua_pcall(L, 1, 0, errFunc);
                if (__gen_error != 0) luaEnv.ThrowExceptionFromError(errFunc - 1);
                LuaAPI.lua_settop(L, errFunc - 1);
            }
		}
		
		/// <summary>
		/// Calls the Lua function with no arguments and no results. The stack holds just the
		/// handler and the function before lua_pcall.
		/// </summary>
		public void __Gen_Delegate_Imp7()
		{
            lock (luaEnv.luaEnvLock)
            {
                var L = luaEnv.rawL;
                int errFunc = LuaAPI.load_error_func(L, errorFuncRef);
                LuaAPI.lua_getref(L, luaReference);

                int __gen_error = LuaAPI.lua_pcall(L, 0, 0, errFunc);
                if (__gen_error != 0) luaEnv.ThrowExceptionFromError(errFunc - 1);
                LuaAPI.lua_settop(L, errFunc - 1);
            }
		}
		
		/// <summary>
		/// Passes one bool as a Lua boolean and discards any results.
		/// </summary>
		public void __Gen_Delegate_Imp8(bool _p0)
		{
            lock (luaEnv.luaEnvLock)
            {
                var L = luaEnv.rawL;
                int errFunc = LuaAPI.load_error_func(L, errorFuncRef);
                LuaAPI.lua_getref(L, luaReference);
                LuaAPI.lua_pushboolean(L, _p0);

                int __gen_error = LuaAPI.lua_pcall(L, 1, 0, errFunc);
                if (__gen_error != 0) luaEnv.ThrowExceptionFromError(errFunc - 1);
                LuaAPI.lua_settop(L, errFunc - 1);
            }
		}
		
		/// <summary>
		/// The int return, the out double and the ref string come from three Lua results in that
		/// order. The out parameter is never pushed, while the ref string is sent as the third
		/// argument. Lua receives (calc, int, string).
		/// </summary>
		public int __Gen_Delegate_Imp9(HotfixCalc _p0, int _p1, out double _p2, ref string _p3)
		{
            lock (luaEnv.luaEnvLock)
            {
                var L = luaEnv.rawL;
                int errFunc = LuaAPI.load_error_func(L, errorFuncRef);
                ObjectTranslator translator = luaEnv.translator;
                LuaAPI.lua_getref(L, luaReference);
                translator.Push(L, _p0);
                LuaAPI.xlua_pushinteger(L, _p1);
                LuaAPI.lua_pushstring(L, _p3);

                // Three arguments in, and exactly three results requested. Lua fills missing
                // results with nil, so a function that returns only one value still leaves slots
                // errFunc + 2 and errFunc + 3 occupied.
                int __gen_error = LuaAPI.lua_pcall(L, 3, 3, errFunc);
                if (__gen_error != 0) luaEnv.ThrowExceptionFromError(errFunc - 1);
                // Result two becomes the out double, and result three becomes the new value of the
                // ref string. These are absolute indices, so the order of these reads does not
                // matter.
                _p2 = LuaAPI.lua_tonumber(L, errFunc + 2);
                _p3 = LuaAPI.lua_tostring(L, errFunc + 3);
                // The first result is the method's own return value. It is read last here, but
                // still before settop removes it.
                int ret0 = LuaAPI.xlua_tointeger(L, errFunc+1);
                LuaAPI.lua_settop(L, errFunc - 1);
                return ret0;
            }
		}
		
		/// <summary>
		/// Passes two doubles as Lua numbers and reads one number back as a double.
		/// </summary>
		public double __Gen_Delegate_Imp10(double _p0, double _p1)
		{
            lock (luaEnv.luaEnvLock)
            {
                var L = luaEnv.rawL;
                int errFunc = LuaAPI.load_error_func(L, errorFuncRef);
                LuaAPI.lua_getref(L, luaReference);
                LuaAPI.lua_pushnumber(L, _p0);
                LuaAPI.lua_pushnumber(L, _p1);

                int __gen_error = LuaAPI.lua_pcall(L, 2, 1, errFunc);
                if (__gen_error != 0) luaEnv.ThrowExceptionFromError(errFunc - 1);
                double ret0 = LuaAPI.lua_tonumber(L, errFunc+1);
                LuaAPI.lua_settop(L, errFunc - 1);
                return ret0;
            }
		}
		
		/// <summary>
		/// Passes one string as an argument and asks for no results.
		/// </summary>
		public void __Gen_Delegate_Imp11(string _p0)
		{
            lock (luaEnv.luaEnvLock)
            {
                var L = luaEnv.rawL;
                int errFunc = LuaAPI.load_error_func(L, errorFuncRef);
                LuaAPI.lua_getref(L, luaReference);
                LuaAPI.lua_pushstring(L, _p0);

                int __gen_error = LuaAPI.lua_pcall(L, 1, 0, errFunc);
                if (__gen_error != 0) luaEnv.ThrowExceptionFromError(errFunc - 1);
                LuaAPI.lua_settop(L, errFunc - 1);
            }
		}
		
		/// <summary>
		/// Passes one double as a Lua number and discards any results.
		/// </summary>
		public void __Gen_Delegate_Imp12(double _p0)
		{
            lock (luaEnv.luaEnvLock)
            {
                var L = luaEnv.rawL;
                int errFunc = LuaAPI.load_error_func(L, errorFuncRef);
                LuaAPI.lua_getref(L, luaReference);
                LuaAPI.lua_pushnumber(L, _p0);

                int __gen_error = LuaAPI.lua_pcall(L, 1, 0, errFunc);
                if (__gen_error != 0) luaEnv.ThrowExceptionFromError(errFunc - 1);
                LuaAPI.lua_settop(L, errFunc - 1);
            }
		}
		
		/// <summary>
		/// Pushes only the int and the string, because the out parameter is not sent. Two results
		/// are requested: the first is the int return, and the second becomes the DClass out value.
		/// </summary>
		public int __Gen_Delegate_Imp13(int _p0, string _p1, out CSCallLua.DClass _p2)
		{
            lock (luaEnv.luaEnvLock)
            {
                var L = luaEnv.rawL;
                int errFunc = LuaAPI.load_error_func(L, errorFuncRef);
                ObjectTranslator translator = luaEnv.translator;
                LuaAPI.lua_getref(L, luaReference);
                LuaAPI.xlua_pushinteger(L, _p0);
                LuaAPI.lua_pushstring(L, _p1);

                int __gen_error = LuaAPI.lua_pcall(L, 2, 2, errFunc);
                if (__gen_error != 0) luaEnv.ThrowExceptionFromError(errFunc - 1);
                // The second result, at errFunc + 2, is converted to CSCallLua.DClass and assigned
                // to the out parameter.
                _p2 = (CSCallLua.DClass)translator.GetObject(L, errFunc + 2, typeof(CSCallLua.DClass));
                int ret0 = LuaAPI.xlua_tointeger(L, errFunc+1);
                LuaAPI.lua_settop(L, errFunc - 1);
                return ret0;
            }
		}
		
		/// <summary>
		/// Calls the Lua function with no arguments and expects it to return a value that can serve
		/// as a System.Action.
		/// </summary>
		public System.Action __Gen_Delegate_Imp14()
		{
            lock (luaEnv.luaEnvLock)
            {
                var L = luaEnv.rawL;
                int errFunc = LuaAPI.load_error_func(L, errorFuncRef);
                ObjectTranslator translator = luaEnv.translator;
                LuaAPI.lua_getref(L, luaReference);

                int __gen_error = LuaAPI.lua_pcall(L, 0, 1, errFunc);
                if (__gen_error != 0) luaEnv.ThrowExceptionFromError(errFunc - 1);
                // GetDelegate wraps the value in the first result slot as an Action, so C# can
                // keep calling back into Lua after this call returns.
                System.Action ret0 = translator.GetDelegate<System.Action>(L, errFunc+1);
                LuaAPI.lua_settop(L, errFunc - 1);
                return ret0;
            }
		}
		
		/// <summary>
		/// Object parameters go through PushAny and ints through xlua_pushinteger. The push order
		/// follows the parameter list exactly, because Lua sees arguments by position.
		/// </summary>
		public void __Gen_Delegate_Imp15(object _p0, object _p1, int _p2, int _p3, object _p4, object _p5)
		{
            lock (luaEnv.luaEnvLock)
            {
                var L = luaEnv.rawL;
                int errFunc = LuaAPI.load_error_func(L, errorFuncRef);
                ObjectTranslator translator = luaEnv.translator;
                LuaAPI.lua_getref(L, luaReference);
                translator.PushAny(L, _p0);
                translator.PushAny(L, _p1);
                LuaAPI.xlua_pushinteger(L, _p2);
                LuaAPI.xlua_pushinteger(L, _p3);
                translator.PushAny(L, _p4);
                translator.PushAny(L, _p5);

                // The count of six matches the six pushes above; a mismatch would make Lua treat
                // the function or an extra slot as an argument.
                int __gen_error = LuaAPI.lua_pcall(L, 6, 0, errFunc);
                if (__gen_error != 0) luaEnv.ThrowExceptionFromError(errFunc - 1);
                LuaAPI.lua_settop(L, errFunc - 1);
            }
		}
		
		/// <summary>
		/// Sends one object through PushAny and discards any results.
		/// </summary>
		public void __Gen_Delegate_Imp16(object _p0)
		{
            lock (luaEnv.luaEnvLock)
            {
                var L = luaEnv.rawL;
                int errFunc = LuaAPI.load_error_func(L, errorFuncRef);
                ObjectTranslator translator = luaEnv.translator;
                LuaAPI.lua_getref(L, luaReference);
                translator.PushAny(L, _p0);

                int __gen_error = LuaAPI.lua_pcall(L, 1, 0, errFunc);
                if (__gen_error != 0) luaEnv.ThrowExceptionFromError(errFunc - 1);
                LuaAPI.lua_settop(L, errFunc - 1);
            }
		}
		
		/// <summary>
		/// Sends two objects in parameter order and discards any results.
		/// </summary>
		public void __Gen_Delegate_Imp17(object _p0, object _p1)
		{
            lock (luaEnv.luaEnvLock)
            {
                var L = luaEnv.rawL;
                int errFunc = LuaAPI.load_error_func(L, errorFuncRef);
                ObjectTranslator translator = luaEnv.translator;
                LuaAPI.lua_getref(L, luaReference);
                translator.PushAny(L, _p0);
                translator.PushAny(L, _p1);

                int __gen_error = LuaAPI.lua_pcall(L, 2, 0, errFunc);
                if (__gen_error != 0) luaEnv.ThrowExceptionFromError(errFunc - 1);
                LuaAPI.lua_settop(L, errFunc - 1);
            }
		}
		
		/// <summary>
		/// Sends two objects and reads one boolean result.
		/// </summary>
		public bool __Gen_Delegate_Imp18(object _p0, object _p1)
		{
            lock (luaEnv.luaEnvLock)
            {
                var L = luaEnv.rawL;
                int errFunc = LuaAPI.load_error_func(L, errorFuncRef);
                ObjectTranslator translator = luaEnv.translator;
                LuaAPI.lua_getref(L, luaReference);
                translator.PushAny(L, _p0);
                translator.PushAny(L, _p1);

                int __gen_error = LuaAPI.lua_pcall(L, 2, 1, errFunc);
                if (__gen_error != 0) luaEnv.ThrowExceptionFromError(errFunc - 1);
                // lua_toboolean follows Lua truth rules: nil and false give false, and any other
                // value, including 0, gives true.
                bool ret0 = LuaAPI.lua_toboolean(L, errFunc+1);
                LuaAPI.lua_settop(L, errFunc - 1);
                return ret0;
            }
		}
		
		/// <summary>
		/// The float travels as a Lua number, and the single result is converted to IEnumerator.
		/// </summary>
		public System.Collections.IEnumerator __Gen_Delegate_Imp19(object _p0, float _p1, object _p2)
		{
            lock (luaEnv.luaEnvLock)
            {
                var L = luaEnv.rawL;
                int errFunc = LuaAPI.load_error_func(L, errorFuncRef);
                ObjectTranslator translator = luaEnv.translator;
                LuaAPI.lua_getref(L, luaReference);
                translator.PushAny(L, _p0);
                LuaAPI.lua_pushnumber(L, _p1);
                translator.PushAny(L, _p2);

                int __gen_error = LuaAPI.lua_pcall(L, 3, 1, errFunc);
                if (__gen_error != 0) luaEnv.ThrowExceptionFromError(errFunc - 1);
                // GetObject converts the first result for the IEnumerator type, and the cast gives
                // it the static type to return.
                System.Collections.IEnumerator ret0 = (System.Collections.IEnumerator)translator.GetObject(L, errFunc + 1, typeof(System.Collections.IEnumerator));
                LuaAPI.lua_settop(L, errFunc - 1);
                return ret0;
            }
		}
		
		/// <summary>
		/// Sends one object and converts the single result to IEnumerator, the same way as the
		/// three-argument form above.
		/// </summary>
		public System.Collections.IEnumerator __Gen_Delegate_Imp20(object _p0)
		{
            lock (luaEnv.luaEnvLock)
            {
                var L = luaEnv.rawL;
                int errFunc = LuaAPI.load_error_func(L, errorFuncRef);
                ObjectTranslator translator = luaEnv.translator;
                LuaAPI.lua_getref(L, luaReference);
                translator.PushAny(L, _p0);

                int __gen_error = LuaAPI.lua_pcall(L, 1, 1, errFunc);
                if (__gen_error != 0) luaEnv.ThrowExceptionFromError(errFunc - 1);
                System.Collections.IEnumerator ret0 = (System.Collections.IEnumerator)translator.GetObject(L, errFunc + 1, typeof(System.Collections.IEnumerator));
                LuaAPI.lua_settop(L, errFunc - 1);
                return ret0;
            }
		}
		
		/// <summary>
		/// Sends two objects and converts the single result to UnityEngine.Texture2D through
		/// GetObject.
		/// </summary>
		public UnityEngine.Texture2D __Gen_Delegate_Imp21(object _p0, object _p1)
		{
            lock (luaEnv.luaEnvLock)
            {
                var L = luaEnv.rawL;
                int errFunc = LuaAPI.load_error_func(L, errorFuncRef);
                ObjectTranslator translator = luaEnv.translator;
                LuaAPI.lua_getref(L, luaReference);
                translator.PushAny(L, _p0);
                translator.PushAny(L, _p1);

                int __gen_error = LuaAPI.lua_pcall(L, 2, 1, errFunc);
                if (__gen_error != 0) luaEnv.ThrowExceptionFromError(errFunc - 1);
                UnityEngine.Texture2D ret0 = (UnityEngine.Texture2D)translator.GetObject(L, errFunc + 1, typeof(UnityEngine.Texture2D));
                LuaAPI.lua_settop(L, errFunc - 1);
                return ret0;
            }
		}
		
		/// <summary>
		/// Pushes an object and then a float as a Lua number, and asks for no results.
		/// </summary>
		public void __Gen_Delegate_Imp22(object _p0, float _p1)
		{
            lock (luaEnv.luaEnvLock)
            {
                var L = luaEnv.rawL;
                int errFunc = LuaAPI.load_error_func(L, errorFuncRef);
                ObjectTranslator translator = luaEnv.translator;
                LuaAPI.lua_getref(L, luaReference);
                translator.PushAny(L, _p0);
                LuaAPI.lua_pushnumber(L, _p1);

                int __gen_error = LuaAPI.lua_pcall(L, 2, 0, errFunc);
                if (__gen_error != 0) luaEnv.ThrowExceptionFromError(errFunc - 1);
                LuaAPI.lua_settop(L, errFunc - 1);
            }
		}
		
		/// <summary>
		/// Sends three objects in parameter order and discards any results.
		/// </summary>
		public void __Gen_Delegate_Imp23(object _p0, object _p1, object _p2)
		{
            lock (luaEnv.luaEnvLock)
            {
                var L = luaEnv.rawL;
                int errFunc = LuaAPI.load_error_func(L, errorFuncRef);
                ObjectTranslator translator = luaEnv.translator;
                LuaAPI.lua_getref(L, luaReference);
                translator.PushAny(L, _p0);
                translator.PushAny(L, _p1);
                translator.PushAny(L, _p2);

                int __gen_error = LuaAPI.lua_pcall(L, 3, 0, errFunc);
                if (__gen_error != 0) luaEnv.ThrowExceptionFromError(errFunc - 1);
                LuaAPI.lua_settop(L, errFunc - 1);
            }
		}
		
		/// <summary>
		/// Sends three objects and converts the single result to UnityEngine.Texture2D.
		/// </summary>
		public UnityEngine.Texture2D __Gen_Delegate_Imp24(object _p0, object _p1, object _p2)
		{
            lock (luaEnv.luaEnvLock)
            {
                var L = luaEnv.rawL;
                int errFunc = LuaAPI.load_error_func(L, errorFuncRef);
                ObjectTranslator translator = luaEnv.translator;
                LuaAPI.lua_getref(L, luaReference);
                translator.PushAny(L, _p0);
                translator.PushAny(L, _p1);
                translator.PushAny(L, _p2);

                int __gen_error = LuaAPI.lua_pcall(L, 3, 1, errFunc);
                if (__gen_error != 0) luaEnv.ThrowExceptionFromError(errFunc - 1);
                UnityEngine.Texture2D ret0 = (UnityEngine.Texture2D)translator.GetObject(L, errFunc + 1, typeof(UnityEngine.Texture2D));
                LuaAPI.lua_settop(L, errFunc - 1);
                return ret0;
            }
		}
		
		/// <summary>
		/// Pushes an object, an int and an object in parameter order, and asks for no results.
		/// </summary>
		public void __Gen_Delegate_Imp25(object _p0, int _p1, object _p2)
		{
            lock (luaEnv.luaEnvLock)
            {
                var L = luaEnv.rawL;
                int errFunc = LuaAPI.load_error_func(L, errorFuncRef);
                ObjectTranslator translator = luaEnv.translator;
                LuaAPI.lua_getref(L, luaReference);
                translator.PushAny(L, _p0);
                LuaAPI.xlua_pushinteger(L, _p1);
                translator.PushAny(L, _p2);

                int __gen_error = LuaAPI.lua_pcall(L, 3, 0, errFunc);
                if (__gen_error != 0) luaEnv.ThrowExceptionFromError(errFunc - 1);
                LuaAPI.lua_settop(L, errFunc - 1);
            }
		}
		
		/// <summary>
		/// Pushes an object and then an int, and asks for no results.
		/// </summary>
		public void __Gen_Delegate_Imp26(object _p0, int _p1)
		{
            lock (luaEnv.luaEnvLock)
            {
                var L = luaEnv.rawL;
                int errFunc = LuaAPI.load_error_func(L, errorFuncRef);
                ObjectTranslator translator = luaEnv.translator;
                LuaAPI.lua_getref(L, luaReference);
                translator.PushAny(L, _p0);
                LuaAPI.xlua_pushinteger(L, _p1);

                int __gen_error = LuaAPI.lua_pcall(L, 2, 0, errFunc);
                if (__gen_error != 0) luaEnv.ThrowExceptionFromError(errFunc - 1);
                LuaAPI.lua_settop(L, errFunc - 1);
            }
		}
		
		/// <summary>
		/// Pushes an object and then a bool, and asks for no results.
		/// </summary>
		public void __Gen_Delegate_Imp27(object _p0, bool _p1)
		{
            lock (luaEnv.luaEnvLock)
            {
                var L = luaEnv.rawL;
                int errFunc = LuaAPI.load_error_func(L, errorFuncRef);
                ObjectTranslator translator = luaEnv.translator;
                LuaAPI.lua_getref(L, luaReference);
                translator.PushAny(L, _p0);
                LuaAPI.lua_pushboolean(L, _p1);

                int __gen_error = LuaAPI.lua_pcall(L, 2, 0, errFunc);
                if (__gen_error != 0) luaEnv.ThrowExceptionFromError(errFunc - 1);
                LuaAPI.lua_settop(L, errFunc - 1);
            }
		}
		
		/// <summary>
		/// Calls the Lua function with no arguments and converts its single result to
		/// FeaturedActControl.
		/// </summary>
		public FeaturedActControl __Gen_Delegate_Imp28()
		{
            lock (luaEnv.luaEnvLock)
            {
                var L = luaEnv.rawL;
                int errFunc = LuaAPI.load_error_func(L, errorFuncRef);
                ObjectTranslator translator = luaEnv.translator;
                LuaAPI.lua_getref(L, luaReference);

                int __gen_error = LuaAPI.lua_pcall(L, 0, 1, errFunc);
                if (__gen_error != 0) luaEnv.ThrowExceptionFromError(errFunc - 1);
                FeaturedActControl ret0 = (FeaturedActControl)translator.GetObject(L, errFunc + 1, typeof(FeaturedActControl));
                LuaAPI.lua_settop(L, errFunc - 1);
                return ret0;
            }
		}
		
		/// <summary>
		/// Sends one object and reads the single result with xlua_tointeger.
		/// </summary>
		public int __Gen_Delegate_Imp29(object _p0)
		{
            lock (luaEnv.luaEnvLock)
            {
                var L = luaEnv.rawL;
                int errFunc = LuaAPI.load_error_func(L, errorFuncRef);
                ObjectTranslator translator = luaEnv.translator;
                LuaAPI.lua_getref(L, luaReference);
                translator.PushAny(L, _p0);

                int __gen_error = LuaAPI.lua_pcall(L, 1, 1, errFunc);
                if (__gen_error != 0) luaEnv.ThrowExceptionFromError(errFunc - 1);
                int ret0 = LuaAPI.xlua_tointeger(L, errFunc+1);
                LuaAPI.lua_settop(L, errFunc - 1);
                return ret0;
            }
		}
		
		/// <summary>
		/// Sends two objects and converts the single result to IEnumerator.
		/// </summary>
		public System.Collections.IEnumerator __Gen_Delegate_Imp30(object _p0, object _p1)
		{
            lock (luaEnv.luaEnvLock)
            {
                var L = luaEnv.rawL;
                int errFunc = LuaAPI.load_error_func(L, errorFuncRef);
                ObjectTranslator translator = luaEnv.translator;
                LuaAPI.lua_getref(L, luaReference);
                translator.PushAny(L, _p0);
                translator.PushAny(L, _p1);

                int __gen_error = LuaAPI.lua_pcall(L, 2, 1, errFunc);
                if (__gen_error != 0) luaEnv.ThrowExceptionFromError(errFunc - 1);
                System.Collections.IEnumerator ret0 = (System.Collections.IEnumerator)translator.GetObject(L, errFunc + 1, typeof(System.Collections.IEnumerator));
                LuaAPI.lua_settop(L, errFunc - 1);
                return ret0;
            }
		}
		
		/// <summary>
		/// Six mixed arguments in parameter order: object, int, object, bool, int, object. Each
		/// goes through the pusher for its C# type, and no results are kept.
		/// </summary>
		public void __Gen_Delegate_Imp31(object _p0, int _p1, object _p2, bool _p3, int _p4, object _p5)
		{
            lock (luaEnv.luaEnvLock)
            {
                var L = luaEnv.rawL;
                int errFunc = LuaAPI.load_error_func(L, errorFuncRef);
                ObjectTranslator translator = luaEnv.translator;
                LuaAPI.lua_getref(L, luaReference);
                translator.PushAny(L, _p0);
                LuaAPI.xlua_pushinteger(L, _p1);
                translator.PushAny(L, _p2);
                LuaAPI.lua_pushboolean(L, _p3);
                LuaAPI.xlua_pushinteger(L, _p4);
                translator.PushAny(L, _p5);

                int __gen_error = LuaAPI.lua_pcall(L, 6, 0, errFunc);
                if (__gen_error != 0) luaEnv.ThrowExceptionFromError(errFunc - 1);
                LuaAPI.lua_settop(L, errFunc - 1);
            }
		}
		
		/// <summary>
		/// Four objects, an int and an object, pushed in parameter order, with no results kept.
		/// </summary>
		public void __Gen_Delegate_Imp32(object _p0, object _p1, object _p2, object _p3, int _p4, object _p5)
		{
            lock (luaEnv.luaEnvLock)
            {
                var L = luaEnv.rawL;
                int errFunc = LuaAPI.load_error_func(L, errorFuncRef);
                ObjectTranslator translator = luaEnv.translator;
                LuaAPI.lua_getref(L, luaReference);
                translator.PushAny(L, _p0);
                translator.PushAny(L, _p1);
                translator.PushAny(L, _p2);
                translator.PushAny(L, _p3);
                LuaAPI.xlua_pushinteger(L, _p4);
                translator.PushAny(L, _p5);

                int __gen_error = LuaAPI.lua_pcall(L, 6, 0, errFunc);
                if (__gen_error != 0) luaEnv.ThrowExceptionFromError(errFunc - 1);
                LuaAPI.lua_settop(L, errFunc - 1);
            }
		}
		
		/// <summary>
		/// One object, four ints and one object, pushed in parameter order, with no results kept.
		/// </summary>
		public void __Gen_Delegate_Imp33(object _p0, int _p1, int _p2, int _p3, int _p4, object _p5)
		{
            lock (luaEnv.luaEnvLock)
            {
                var L = luaEnv.rawL;
                int errFunc = LuaAPI.load_error_func(L, errorFuncRef);
                ObjectTranslator translator = luaEnv.translator;
                LuaAPI.lua_getref(L, luaReference);
                translator.PushAny(L, _p0);
                LuaAPI.xlua_pushinteger(L, _p1);
                LuaAPI.xlua_pushinteger(L, _p2);
                LuaAPI.xlua_pushinteger(L, _p3);
                LuaAPI.xlua_pushinteger(L, _p4);
                translator.PushAny(L, _p5);

                int __gen_error = LuaAPI.lua_pcall(L, 6, 0, errFunc);
                if (__gen_error != 0) luaEnv.ThrowExceptionFromError(errFunc - 1);
                LuaAPI.lua_settop(L, errFunc - 1);
            }
		}
		
		/// <summary>
		/// Calls the Lua function with no arguments and converts its single result to CheckInList.
		/// </summary>
		public CheckInList __Gen_Delegate_Imp34()
		{
            lock (luaEnv.luaEnvLock)
            {
                var L = luaEnv.rawL;
                int errFunc = LuaAPI.load_error_func(L, errorFuncRef);
                ObjectTranslator translator = luaEnv.translator;
                LuaAPI.lua_getref(L, luaReference);

                int __gen_error = LuaAPI.lua_pcall(L, 0, 1, errFunc);
                if (__gen_error != 0) luaEnv.ThrowExceptionFromError(errFunc - 1);
                CheckInList ret0 = (CheckInList)translator.GetObject(L, errFunc + 1, typeof(CheckInList));
                LuaAPI.lua_settop(L, errFunc - 1);
                return ret0;
            }
		}
		
		/// <summary>
		/// Pushes an object, an int, an object and a bool, with a matching count of four, and
		/// discards any results.
		/// </summary>
		public void __Gen_Delegate_Imp35(object _p0, int _p1, object _p2, bool _p3)
		{
            lock (luaEnv.luaEnvLock)
            {
                var L = luaEnv.rawL;
                int errFunc = LuaAPI.load_error_func(L, errorFuncRef);
                ObjectTranslator translator = luaEnv.translator;
                LuaAPI.lua_getref(L, luaReference);
                translator.PushAny(L, _p0);
                LuaAPI.xlua_pushinteger(L, _p1);
                translator.PushAny(L, _p2);
                LuaAPI.lua_pushboolean(L, _p3);

                int __gen_error = LuaAPI.lua_pcall(L, 4, 0, errFunc);
                if (__gen_error != 0) luaEnv.ThrowExceptionFromError(errFunc - 1);
                LuaAPI.lua_settop(L, errFunc - 1);
            }
		}
		
		/// <summary>
		/// Pushes an object and two ints, with a count of three, and discards any results.
		/// </summary>
		public void __Gen_Delegate_Imp36(object _p0, int _p1, int _p2)
		{
            lock (luaEnv.luaEnvLock)
            {
                var L = luaEnv.rawL;
                int errFunc = LuaAPI.load_error_func(L, errorFuncRef);
                ObjectTranslator translator = luaEnv.translator;
                LuaAPI.lua_getref(L, luaReference);
                translator.PushAny(L, _p0);
                LuaAPI.xlua_pushinteger(L, _p1);
                LuaAPI.xlua_pushinteger(L, _p2);

                int __gen_error = LuaAPI.lua_pcall(L, 3, 0, errFunc);
                if (__gen_error != 0) luaEnv.ThrowExceptionFromError(errFunc - 1);
                LuaAPI.lua_settop(L, errFunc - 1);
            }
		}
		
		/// <summary>
		/// Sends one object and returns the Lua truth value of the single result.
		/// </summary>
		public bool __Gen_Delegate_Imp37(object _p0)
		{
            lock (luaEnv.luaEnvLock)
            {
                var L = luaEnv.rawL;
                int errFunc = LuaAPI.load_error_func(L, errorFuncRef);
                ObjectTranslator translator = luaEnv.translator;
                LuaAPI.lua_getref(L, luaReference);
                translator.PushAny(L, _p0);

                int __gen_error = LuaAPI.lua_pcall(L, 1, 1, errFunc);
                if (__gen_error != 0) luaEnv.ThrowExceptionFromError(errFunc - 1);
                bool ret0 = LuaAPI.lua_toboolean(L, errFunc+1);
                LuaAPI.lua_settop(L, errFunc - 1);
                return ret0;
            }
		}
	}
}
