// Stand-in for xLua's LuaEnv and LuaException: one Lua 5.4 state (KeraLua) with the C# bridge and xlua.hotfix loaded.
using System;
using System.Collections.Concurrent;
using System.Text;
using KeraLua;
using KLua = KeraLua.Lua;

namespace XLua
{
    public class LuaException : Exception
    {
        public LuaException(string message) : base(message)
        {
        }
    }

    public class LuaEnv : IDisposable
    {
        public readonly object luaEnvLock = new object();
        public IntPtr rawL;
        public ObjectTranslator translator;
        public int errorFuncRef;

        internal KLua state;
        readonly ConcurrentQueue<int> releaseQueue = new ConcurrentQueue<int>();

        public LuaEnv()
        {
            state = new KLua(true);
            state.Encoding = Encoding.UTF8;
            rawL = state.Handle;
            // The error handler adds a stack trace to the message.
            state.LoadString("return function(msg) return debug.traceback(tostring(msg), 2) end", "errorfunc");
            state.PCall(0, 1, 0);
            errorFuncRef = state.Ref(LuaRegistry.Index);
            translator = new ObjectTranslator(this);
        }

        // Runs chunk (optionally with env as its globals) and returns what it returns.
        public object[] DoString(string chunk, string chunkName = "chunk", LuaTable env = null)
        {
            lock (luaEnvLock)
            {
                ReleasePending();
                int oldTop = state.GetTop();
                int errFunc = LuaDLL.Lua.load_error_func(rawL, errorFuncRef);
                if (state.LoadString(chunk, chunkName) != LuaStatus.OK) ThrowExceptionFromError(oldTop);
                if (env != null)
                {
                    state.RawGetInteger(LuaRegistry.Index, env.luaReference);
                    if (state.SetUpValue(-2, 1) == null) state.Pop(1);
                }
                if (state.PCall(0, -1, errFunc) != LuaStatus.OK) ThrowExceptionFromError(oldTop);
                int top = state.GetTop();
                object[] results = new object[top - errFunc];
                for (int i = 0; i < results.Length; i++)
                {
                    results[i] = translator.GetObject(rawL, errFunc + 1 + i, typeof(object));
                }
                state.SetTop(oldTop);
                return results;
            }
        }

        // Takes the error value on top of the stack, restores the stack to oldTop and throws.
        public void ThrowExceptionFromError(int oldTop)
        {
            string message = state.ToString(-1, false);
            if (message == null)
            {
                object err = translator.GetObject(rawL, -1, typeof(object));
                message = err == null ? "unknown lua error" : err.ToString();
            }
            state.SetTop(oldTop);
            throw new LuaException(message);
        }

        internal void ReleaseLater(int reference)
        {
            releaseQueue.Enqueue(reference);
        }

        // Frees the references of C# holders the garbage collector has dropped; call under the lock.
        internal void ReleasePending()
        {
            int reference;
            while (rawL != IntPtr.Zero && releaseQueue.TryDequeue(out reference))
            {
                state.Unref(LuaRegistry.Index, reference);
            }
        }

        public void Dispose()
        {
            lock (luaEnvLock)
            {
                if (rawL == IntPtr.Zero) return;
                state.Close();
                rawL = IntPtr.Zero;
            }
        }
    }
}
