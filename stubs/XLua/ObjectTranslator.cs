// Stand-in for xLua's ObjectTranslator: moves values between C# and Lua; C# objects travel as userdata handles read by reflection.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using KeraLua;
using KLua = KeraLua.Lua;

namespace XLua
{
    public class ObjectTranslator
    {
        const string MetaName = "xlua_csobj";
        /// <summary>
        /// Lookups with these flags reach non-public members of every class at once, unlike xLua,
        /// which exposes private members only after xlua.private_accessible has been called for
        /// that class.
        /// </summary>
        const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        // A class as seen from Lua (CS.Name): static members, nested types, and calling it constructs.
        sealed class ClassRef
        {
            public Type Type;
        }

        // A Lua function turned into a C# delegate.
        sealed class LuaCallback : DelegateBridgeBase
        {
            public LuaCallback(int reference, LuaEnv env) : base(reference, env)
            {
            }

            public object Call(object[] args, Type returnType)
            {
                lock (luaEnv.luaEnvLock)
                {
                    IntPtr L = luaEnv.rawL;
                    int errFunc = LuaDLL.Lua.load_error_func(L, errorFuncRef);
                    LuaDLL.Lua.lua_getref(L, luaReference);
                    foreach (object a in args) luaEnv.translator.PushAny(L, a);
                    if (LuaDLL.Lua.lua_pcall(L, args.Length, 1, errFunc) != 0) luaEnv.ThrowExceptionFromError(errFunc - 1);
                    object ret = returnType == typeof(void) ? null : luaEnv.translator.GetObject(L, errFunc + 1, returnType);
                    LuaDLL.Lua.lua_settop(L, errFunc - 1);
                    if (ret == null && returnType.IsValueType && returnType != typeof(void)) ret = Activator.CreateInstance(returnType);
                    return ret;
                }
            }
        }

        /// <summary>
        /// The global xlua table built here holds only hotfix, unlike xLua's, which also offers
        /// functions such as private_accessible and cast.
        /// </summary>
        const string Bootstrap = @"
local raw, mt, cache = ...
setmetatable(cache, {__mode = 'v'})
local function check(ok, ...)
    if not ok then error((...), 2) end
    return ...
end
local function wrap(f) return function(...) return check(f(...)) end end
mt.__index = function(o, k)
    local v, isMethod = check(raw.index(o, k))
    if isMethod then return function(...) return check(raw.invoke(o, k, ...)) end end
    return v
end
mt.__newindex = wrap(raw.newindex)
mt.__call = wrap(raw.call)
mt.__tostring = wrap(raw.tostring)
mt.__gc = raw.gc
local function space(path)
    return setmetatable({}, {__index = function(t, k)
        local name = path and (path .. '.' .. k) or k
        local v = check(raw.type(name))
        if v == nil then v = space(name) end
        rawset(t, k, v)
        return v
    end})
end
CS = space(nil)
xlua = {hotfix = wrap(raw.hotfix)}
";

        readonly LuaEnv env;
        readonly KLua state;
        readonly Dictionary<int, object> objects = new Dictionary<int, object>();
        readonly Dictionary<object, int> ids = new Dictionary<object, int>(ReferenceEqualityComparer.Instance);
        readonly Dictionary<Type, ClassRef> classRefs = new Dictionary<Type, ClassRef>();
        readonly Dictionary<string, Type> types = new Dictionary<string, Type>();
        int nextId = 1;
        int cacheRef;

        public ObjectTranslator(LuaEnv env)
        {
            this.env = env;
            state = env.state;
            if (state.LoadString(Bootstrap, "xlua_bootstrap") != LuaStatus.OK) throw new LuaException(state.ToString(-1, false));
            translators.Add(state, this);
            state.NewTable();
            foreach (KeyValuePair<string, LuaFunction> native in natives)
            {
                state.PushCFunction(native.Value);
                state.SetField(-2, native.Key);
            }
            state.NewMetaTable(MetaName);
            state.NewTable();
            state.PushCopy(-1);
            cacheRef = state.Ref(LuaRegistry.Index);
            if (state.PCall(3, 0, 0) != LuaStatus.OK) throw new LuaException(state.ToString(-1, false));
        }

        // The C# functions Lua calls. They are static, so they outlive any state that is closed by
        // its finalizer; each finds its translator from the state. Each returns true and its
        // results, or false and the error text (a Lua error must not unwind through C# frames).
        static readonly ConditionalWeakTable<KLua, ObjectTranslator> translators = new ConditionalWeakTable<KLua, ObjectTranslator>();
        static readonly KeyValuePair<string, LuaFunction>[] natives =
        {
            Native("index", (t, s) => t.Index(s)),
            Native("newindex", (t, s) => t.NewIndex(s)),
            Native("invoke", (t, s) => t.Invoke(s)),
            Native("call", (t, s) => t.Call(s)),
            Native("tostring", (t, s) => { s.PushString(t.Target(s, 1).ToString()); return 1; }),
            Native("gc", (t, s) => t.Collect(s)),
            Native("type", (t, s) => { t.PushAny(s.Handle, t.FindClass(s.ToString(1, false))); return 1; }),
            Native("hotfix", (t, s) => t.Hotfix(s)),
        };

        static KeyValuePair<string, LuaFunction> Native(string name, Func<ObjectTranslator, KLua, int> body)
        {
            LuaFunction fn = L =>
            {
                KLua s = null;
                try
                {
                    s = KLua.FromIntPtr(L);
                    ObjectTranslator t;
                    if (!translators.TryGetValue(s.MainThread ?? s, out t)) return 0;
                    int n = body(t, s);
                    s.PushBoolean(true);
                    s.Insert(-(n + 1));
                    return n + 1;
                }
                catch (Exception e)
                {
                    if (s == null) return 0;
                    if (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
                    s.PushBoolean(false);
                    s.PushString(e is LuaException ? e.Message : e.GetType().Name + ": " + e.Message);
                    return 2;
                }
            };
            return new KeyValuePair<string, LuaFunction>(name, fn);
        }

        public void PushAny(IntPtr L, object o)
        {
            KLua s = KLua.FromIntPtr(L);
            if (o == null) s.PushNil();
            else if (o is bool) s.PushBoolean((bool)o);
            else if (o is string) s.PushString((string)o);
            else if (o is Enum) s.PushInteger(Convert.ToInt64(o, CultureInfo.InvariantCulture));
            else if (o is float || o is double) s.PushNumber(Convert.ToDouble(o, CultureInfo.InvariantCulture));
            else if (o is int || o is long || o is short || o is sbyte || o is byte || o is ushort || o is uint || o is char) s.PushInteger(Convert.ToInt64(o, CultureInfo.InvariantCulture));
            else if (o is LuaBase) s.RawGetInteger(LuaRegistry.Index, ((LuaBase)o).luaReference);
            else if (o is Type) PushObject(s, ClassOf((Type)o));
            else PushObject(s, o);
        }

        public void Push(IntPtr L, object o)
        {
            PushAny(L, o);
        }

        // Decimals go as boxed userdata so no digits are lost on the way back.
        public void PushDecimal(IntPtr L, decimal value)
        {
            PushObject(KLua.FromIntPtr(L), value);
        }

        public void PushUnityEngineVector3(IntPtr L, UnityEngine.Vector3 value)
        {
            PushObject(KLua.FromIntPtr(L), value);
        }

        public void PushXLuaTestMyStruct(IntPtr L, XLuaTest.MyStruct value)
        {
            PushObject(KLua.FromIntPtr(L), value);
        }

        public void PushXLuaTestMyEnum(IntPtr L, XLuaTest.MyEnum value)
        {
            PushAny(L, value);
        }

        public void Get<T>(IntPtr L, int index, out T value)
        {
            object o = GetObject(L, index, typeof(T));
            value = o == null ? default(T) : (T)o;
        }

        public T GetDelegate<T>(IntPtr L, int index) where T : class
        {
            return GetObject(L, index, typeof(T)) as T;
        }

        // Reads the value at index as type; null when it is nil or cannot become that type.
        public object GetObject(IntPtr L, int index, Type type)
        {
            object value;
            return TryGet(KLua.FromIntPtr(L), index, type, out value) ? value : null;
        }

        bool TryGet(KLua s, int index, Type type, out object value)
        {
            value = null;
            Type under = Nullable.GetUnderlyingType(type);
            if (under != null) type = under;
            switch (s.Type(index))
            {
                case LuaType.None:
                case LuaType.Nil:
                    return !type.IsValueType || under != null;
                case LuaType.Boolean:
                    value = s.ToBoolean(index);
                    break;
                case LuaType.Number:
                    value = s.IsInteger(index) ? (object)s.ToInteger(index) : s.ToNumber(index);
                    break;
                case LuaType.String:
                    value = s.ToString(index, false);
                    break;
                case LuaType.UserData:
                    value = Target(s, index);
                    if (value is ClassRef && !type.IsInstanceOfType(value)) value = ((ClassRef)value).Type;
                    break;
                case LuaType.Function:
                    if (!typeof(Delegate).IsAssignableFrom(type) || type == typeof(Delegate) || type == typeof(MulticastDelegate)) return false;
                    value = MakeDelegate(type, RefAt(s, index));
                    return true;
                case LuaType.Table:
                    // A table becomes either a struct filled by field name or a LuaTable handle;
                    // it is never turned into an array, a list or a dictionary, as xLua can do for
                    // such parameter types.
                    if (type.IsValueType && !type.IsPrimitive && !type.IsEnum) return TryStruct(s, index, type, out value);
                    value = new LuaTable(RefAt(s, index), env);
                    break;
                default:
                    return false;
            }
            if (value == null || type.IsInstanceOfType(value)) return value != null || !type.IsValueType;
            try
            {
                if (type.IsEnum) value = value is string ? Enum.Parse(type, (string)value) : Enum.ToObject(type, Convert.ToInt64(value, CultureInfo.InvariantCulture));
                else if (value is IConvertible && (type.IsPrimitive || type == typeof(decimal) || type == typeof(string))) value = Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
                else value = null;
            }
            catch (Exception)
            {
                value = null;
            }
            return value != null;
        }

        // A table such as {x = 1, y = 2, z = 3} fills a struct's fields by name.
        bool TryStruct(KLua s, int index, Type type, out object value)
        {
            value = Activator.CreateInstance(type);
            index = s.AbsIndex(index);
            foreach (FieldInfo f in type.GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                s.GetField(index, f.Name);
                object v;
                if (TryGet(s, -1, f.FieldType, out v) && v != null) f.SetValue(value, v);
                s.Pop(1);
            }
            return true;
        }

        int RefAt(KLua s, int index)
        {
            s.PushCopy(index);
            return s.Ref(LuaRegistry.Index);
        }

        Delegate MakeDelegate(Type delegateType, int reference)
        {
            MethodInfo invoke = delegateType.GetMethod("Invoke");
            ParameterExpression[] ps = invoke.GetParameters().Select(p => Expression.Parameter(p.ParameterType, p.Name)).ToArray();
            Expression args = Expression.NewArrayInit(typeof(object), ps.Select(p => (Expression)Expression.Convert(p, typeof(object))));
            Expression body = Expression.Call(Expression.Constant(new LuaCallback(reference, env)), typeof(LuaCallback).GetMethod("Call"), args, Expression.Constant(invoke.ReturnType, typeof(Type)));
            body = invoke.ReturnType == typeof(void) ? Expression.Block(typeof(void), body) : Expression.Convert(body, invoke.ReturnType);
            return Expression.Lambda(delegateType, body, ps).Compile();
        }

        void PushObject(KLua s, object o)
        {
            int id;
            s.RawGetInteger(LuaRegistry.Index, cacheRef);
            if (ids.TryGetValue(o, out id))
            {
                if (s.RawGetInteger(-1, id) == LuaType.UserData)
                {
                    s.Remove(-2);
                    return;
                }
                s.Pop(1);
            }
            // A fresh id, so a late __gc of a dropped handle cannot free this one.
            id = nextId++;
            ids[o] = id;
            objects[id] = o;
            Marshal.WriteInt32(s.NewUserData(4), id);
            s.SetMetaTable(MetaName);
            s.PushCopy(-1);
            s.RawSetInteger(-3, id);
            s.Remove(-2);
        }

        int IdAt(KLua s, int index)
        {
            IntPtr p = s.TestUserData(index, MetaName);
            return p == IntPtr.Zero ? 0 : Marshal.ReadInt32(p);
        }

        object Target(KLua s, int index)
        {
            object o;
            if (objects.TryGetValue(IdAt(s, index), out o)) return o;
            throw new InvalidOperationException("not a C# object: " + s.TypeName(index));
        }

        int Collect(KLua s)
        {
            int id = IdAt(s, 1);
            object o;
            if (objects.TryGetValue(id, out o))
            {
                objects.Remove(id);
                int current;
                if (ids.TryGetValue(o, out current) && current == id) ids.Remove(o);
            }
            return 0;
        }

        ClassRef ClassOf(Type t)
        {
            ClassRef c;
            if (!classRefs.TryGetValue(t, out c)) classRefs[t] = c = new ClassRef { Type = t };
            return c;
        }

        Type FindType(string name)
        {
            Type t;
            if (types.TryGetValue(name, out t)) return t;
            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
            {
                t = a.GetType(name);
                if (t != null) break;
            }
            if (t != null) types[name] = t;
            return t;
        }

        ClassRef FindClass(string name)
        {
            Type t = FindType(name);
            return t == null ? null : ClassOf(t);
        }

        // Finds a field, property or method by name on t or its bases, private ones included.
        static MemberInfo FindMember(Type t, string name, bool isStatic)
        {
            BindingFlags flags = Any | (isStatic ? BindingFlags.Static : BindingFlags.Instance);
            for (; t != null; t = t.BaseType)
            {
                MemberInfo[] found = t.GetMember(name, MemberTypes.Field | MemberTypes.Property | MemberTypes.Method | MemberTypes.NestedType, flags);
                foreach (MemberInfo m in found)
                {
                    if (m is PropertyInfo && ((PropertyInfo)m).GetIndexParameters().Length > 0) continue;
                    return m;
                }
            }
            return null;
        }

        int Index(KLua s)
        {
            object o = Target(s, 1);
            ClassRef c = o as ClassRef;
            if (c == null && s.IsInteger(2) && o is IList)
            {
                PushAny(s.Handle, ((IList)o)[(int)s.ToInteger(2)]);
                return 1;
            }
            string key = s.ToString(2, false);
            MemberInfo m = FindMember(c != null ? c.Type : o.GetType(), key, c != null);
            object target = c != null ? null : o;
            if (m is FieldInfo) PushAny(s.Handle, ((FieldInfo)m).GetValue(target));
            else if (m is PropertyInfo) PushAny(s.Handle, ((PropertyInfo)m).GetValue(target));
            else if (m is Type) PushAny(s.Handle, m);
            else if (m is MethodInfo)
            {
                s.PushNil();
                s.PushBoolean(true);
                return 2;
            }
            else s.PushNil();
            return 1;
        }

        int NewIndex(KLua s)
        {
            object o = Target(s, 1);
            ClassRef c = o as ClassRef;
            string key = s.ToString(2, false);
            MemberInfo m = FindMember(c != null ? c.Type : o.GetType(), key, c != null);
            object target = c != null ? null : o;
            if (m is FieldInfo) ((FieldInfo)m).SetValue(target, Arg(s, 3, ((FieldInfo)m).FieldType));
            else if (m is PropertyInfo) ((PropertyInfo)m).SetValue(target, Arg(s, 3, ((PropertyInfo)m).PropertyType));
            else throw new MissingMemberException(o.ToString(), key);
            return 0;
        }

        object Arg(KLua s, int index, Type type)
        {
            object v;
            if (!TryGet(s, index, type, out v)) throw new InvalidCastException(s.TypeName(index) + " to " + type.Name);
            return v;
        }

        // Converts the Lua values from index 'first' on to the parameters of m; null when they do not fit.
        object[] Args(KLua s, int first, ParameterInfo[] ps)
        {
            int count = s.GetTop() - first + 1;
            // More Lua values than parameters rejects the overload, and a params array parameter
            // is never filled from the trailing values, so methods with params arrays only fit
            // when no values are given for them. In xLua, such trailing values are packed into the
            // array.
            if (count > ps.Length) return null;
            object[] args = new object[ps.Length];
            for (int i = 0; i < ps.Length; i++)
            {
                if (i >= count)
                {
                    if (!ps[i].HasDefaultValue) return null;
                    args[i] = ps[i].DefaultValue;
                }
                else if (!TryGet(s, first + i, ps[i].ParameterType.IsByRef ? ps[i].ParameterType.GetElementType() : ps[i].ParameterType, out args[i])) return null;
            }
            return args;
        }

        // obj:Method(...) passes obj again as the first argument; Class.Method(...) does not.
        int Invoke(KLua s)
        {
            object o = Target(s, 1);
            ClassRef c = o as ClassRef;
            string name = s.ToString(2, false);
            Type t = c != null ? c.Type : o.GetType();
            BindingFlags flags = Any | (c != null ? BindingFlags.Static : BindingFlags.Instance);
            for (; t != null; t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(flags))
                {
                    if (m.Name != name || m.IsGenericMethodDefinition) continue;
                    object[] args = Args(s, c != null ? 3 : 4, m.GetParameters());
                    if (args == null) continue;
                    object ret = m.Invoke(c != null ? null : o, args);
                    if (m.ReturnType == typeof(void)) return 0;
                    PushAny(s.Handle, ret);
                    return 1;
                }
            }
            throw new MissingMethodException(c != null ? c.Type.Name : o.GetType().Name, name);
        }

        // Calling a class constructs it; calling a delegate invokes it.
        int Call(KLua s)
        {
            object o = Target(s, 1);
            ClassRef c = o as ClassRef;
            if (c != null)
            {
                if (c.Type.IsValueType && s.GetTop() == 1)
                {
                    PushAny(s.Handle, Activator.CreateInstance(c.Type));
                    return 1;
                }
                foreach (ConstructorInfo k in c.Type.GetConstructors())
                {
                    object[] args = Args(s, 2, k.GetParameters());
                    if (args == null) continue;
                    PushAny(s.Handle, k.Invoke(args));
                    return 1;
                }
                throw new MissingMethodException(c.Type.Name, ".ctor");
            }
            Delegate d = o as Delegate;
            if (d == null) throw new InvalidOperationException(o.GetType().Name + " is not callable");
            MethodInfo invoke = d.GetType().GetMethod("Invoke");
            object[] dargs = Args(s, 2, invoke.GetParameters());
            if (dargs == null) throw new ArgumentException("arguments do not fit " + d.GetType().Name);
            object result = d.DynamicInvoke(dargs);
            if (invoke.ReturnType == typeof(void)) return 0;
            PushAny(s.Handle, result);
            return 1;
        }

        // xlua.hotfix(class, method, fn) or xlua.hotfix(class, {method = fn, ...}); a nil fn removes the patch.
        int Hotfix(KLua s)
        {
            object cls = s.IsString(1) ? FindType(s.ToString(1, false)) : (object)(Target(s, 1) as ClassRef)?.Type;
            Type t = cls as Type;
            if (t == null) throw new ArgumentException("hotfix: no class " + s.ToString(1, false));
            env.ReleasePending();
            if (s.IsTable(2))
            {
                s.PushNil();
                while (s.Next(2))
                {
                    SetHotfix(s, t, s.ToString(-2, false), -1);
                    s.Pop(1);
                }
            }
            else SetHotfix(s, t, s.ToString(2, false), 3);
            return 0;
        }

        void SetHotfix(KLua s, Type t, string method, int fnIndex)
        {
            if (method == null) throw new ArgumentException("hotfix: method name expected");
            if (!s.IsNoneOrNil(fnIndex) && !s.IsFunction(fnIndex)) throw new ArgumentException("hotfix: function or nil expected for " + method);
            Regex pattern = new Regex("^(_c)?__Hotfix\\d+_" + Regex.Escape(method.TrimStart('.')) + "$");
            bool found = false;
            foreach (FieldInfo f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
            {
                if (!pattern.IsMatch(f.Name)) continue;
                found = true;
                f.SetValue(null, s.IsFunction(fnIndex) ? Activator.CreateInstance(f.FieldType, RefAt(s, fnIndex), env) : null);
            }
            if (!found) throw new MissingFieldException(t.Name, "__Hotfix0_" + method);
        }
    }
}
