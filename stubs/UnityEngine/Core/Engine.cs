// Stand-in only (no Unity counterpart): the frame loop that drives scripts, coroutines, Invoke timers, destroys and scene loads.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        static readonly List<GameObject> s_Objects = new List<GameObject>();
        static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        static readonly List<InvokeTimer> s_Invokes = new List<InvokeTimer>();
        static readonly List<Object> s_DestroyQueue = new List<Object>();
        static readonly List<KeyValuePair<Object, float>> s_DelayedDestroy = new List<KeyValuePair<Object, float>>();
        static readonly List<Action> s_Tickers = new List<Action>();
        static readonly Dictionary<string, Action> s_Scenes = new Dictionary<string, Action>();
        static readonly List<string> s_SceneOrder = new List<string>();
        static readonly List<AsyncOperation> s_SceneOps = new List<AsyncOperation>();
        static string s_PendingScene;
        static int s_DeferDepth;
        static bool s_InStep;

        // As in Unity, an exception that escapes a worker thread of the scripts is logged and the program goes on.
        static Engine() => System.Runtime.ExceptionServices.ExceptionHandling.SetUnhandledExceptionHandler(e => { Debug.LogException(e); return true; });

        internal static string ActiveSceneName = "";
        internal static int ActiveSceneIndex = -1;

        sealed class InvokeTimer
        {
            public MonoBehaviour Owner;
            public string Method;
            public float Due;
            public float Repeat;
        }

        // ---------- driving ----------

        static readonly System.Diagnostics.Stopwatch s_FrameClock = System.Diagnostics.Stopwatch.StartNew();

        /// <summary>Runs one frame: time, Start, FixedUpdate, Update, Invoke timers, coroutines, tickers, LateUpdate, end of frame, destroys.</summary>
        public static void Step()
        {
            if (s_InStep) throw new InvalidOperationException("Engine.Step is already running");
            s_InStep = true;
            try
            {
                // While a transfer is on the wire a frame lasts its 1/30 s of wall time, as on a device: the game's own
                // network timeouts count game time.
                int left = Transfer.OnTheWire ? (int)(Time.FrameSeconds * 1000 - s_FrameClock.ElapsedMilliseconds) : 0;
                if (left > 0) System.Threading.Thread.Sleep(left);
                s_FrameClock.Restart();
                Time.Advance();
                RunStarts();
                // FixedUpdate and WaitForFixedUpdate run exactly once per Step here. Unity runs
                // them zero or more times per frame, depending on the fixed timestep and the time
                // that has passed.
                ForEachBehaviour("FixedUpdate");
                RunCoroutines(Coroutine.WaitKind.FixedUpdate);
                ForEachBehaviour("Update");
                RunInvokes();
                RunCoroutines(Coroutine.WaitKind.Update);
                foreach (Action tick in s_Tickers.ToArray()) Guard(tick);
                ForEachBehaviour("LateUpdate");
                RunCoroutines(Coroutine.WaitKind.EndOfFrame);
                RunDelayedDestroys();
                FlushDestroyQueue();
                RunSceneLoads();
                s_Behaviours.RemoveAll(b => b.m_Destroyed);
                s_Objects.RemoveAll(g => g.m_Destroyed);
                s_Coroutines.RemoveAll(c => c.m_Done);
            }
            finally { s_InStep = false; }
        }

        public static void Run(int frames)
        {
            for (int i = 0; i < frames; i++) Step();
        }

        /// <summary>Steps until cond() is true (checked before each frame); false when maxFrames ran out.</summary>
        public static bool RunUntil(Func<bool> cond, int maxFrames)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (cond()) return true;
                Step();
            }
            return cond();
        }

        public static void RegisterScene(string name, Action build)
        {
            if (!s_SceneOrder.Contains(name)) s_SceneOrder.Add(name);
            s_Scenes[name] = build;
        }

        /// <summary>Called once per Step after Updates and coroutines (the DOTween stand-in uses it).</summary>
        public static void AddTicker(Action tick) => s_Tickers.Add(tick);

        /// <summary>Destroys every object and clears scenes, tickers, timers and time (for tests).</summary>
        public static void Reset()
        {
            foreach (GameObject go in s_Objects.ToArray())
                if (!go.m_Destroyed && go.transform.m_Parent == null) DestroyNow(go);
            s_Objects.Clear(); s_Behaviours.Clear(); s_Coroutines.Clear(); s_Invokes.Clear();
            s_DestroyQueue.Clear(); s_DelayedDestroy.Clear(); s_Tickers.Clear(); s_Scenes.Clear();
            s_SceneOrder.Clear(); s_SceneOps.Clear(); s_PendingScene = null; s_DeferDepth = 0;
            ActiveSceneName = ""; ActiveSceneIndex = -1;
            Time.ResetClock();
            Resources.ClearCache();
            PlayerPrefs.Reload();
        }

        /// <summary>Runs build with Awake/OnEnable held back until it returns, as Unity does while it loads a scene.</summary>
        public static void Build(Action build)
        {
            s_DeferDepth++;
            try { Guard(build); }
            finally { s_DeferDepth--; }
            if (s_DeferDepth == 0)
                foreach (GameObject go in s_Objects.ToArray())
                    if (!go.m_Destroyed && go.transform.m_Parent == null) Activated(go);
        }

        /// <summary>Gives null serialized GameObject/Transform/Component fields of c blank child placeholders, as Unity's loader would.</summary>
        public static void FillSerializedFields(Component c) => Cloner.Fill(c, 0);

        // ---------- registry ----------

        internal static void Register(GameObject go) => s_Objects.Add(go);

        internal static IEnumerable<GameObject> SceneObjects()
        {
            foreach (GameObject go in s_Objects.ToArray())
                if (!go.m_Destroyed && !go.transform.root.m_GameObject.m_IsAsset) yield return go;
        }

        internal static int RootIndex(Transform t)
        {
            int i = 0;
            foreach (GameObject go in SceneObjects())
            {
                if (go.transform.m_Parent != null) continue;
                if (go.transform == t) return i;
                i++;
            }
            return 0;
        }

        // ---------- lifecycle ----------

        internal static void ComponentAdded(Component c)
        {
            if (!(c is MonoBehaviour mb)) return;
            s_Behaviours.Add(mb);
            if (s_DeferDepth == 0 && c.m_GameObject.activeInHierarchy) Awaken(mb);
        }

        internal static void ComponentAddedQuiet(Component c)
        {
            if (c is MonoBehaviour mb) s_Behaviours.Add(mb);
        }

        // Awake/OnEnable for every script under go that is now active and has not had them.
        internal static void Activated(GameObject go)
        {
            if (s_DeferDepth > 0 || !go.activeInHierarchy) return;
            foreach (GameObject g in go.Walk(false).ToList())
                foreach (Component c in g.m_Components.ToArray())
                {
                    if (!(c is MonoBehaviour mb) || mb.m_Destroyed || !g.activeInHierarchy) continue;
                    if (!mb.m_Awoken) Awaken(mb);
                    else if (mb.m_Enabled) DoEnable(mb);
                }
        }

        internal static void HierarchyActiveChanged(GameObject go, bool wasActive)
        {
            bool now = go.activeInHierarchy;
            if (now == wasActive) return;
            if (now) { Activated(go); return; }
            foreach (GameObject g in go.Walk(true).ToList())
                foreach (Component c in g.m_Components.ToArray())
                    if (c is MonoBehaviour mb && !mb.m_Destroyed)
                    {
                        DoDisable(mb);
                        StopCoroutine(mb, x => true);
                    }
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (!(b is MonoBehaviour mb) || mb.m_Destroyed || mb.m_GameObject == null || !mb.m_GameObject.activeInHierarchy) return;
            if (!mb.m_Enabled) DoDisable(mb);
            else if (s_DeferDepth > 0) return;
            else if (!mb.m_Awoken) Awaken(mb);
            else DoEnable(mb);
        }

        static void Awaken(MonoBehaviour mb)
        {
            mb.m_Awoken = true;
            Message(mb, "Awake");
            if (mb.m_Enabled && !mb.m_Destroyed && mb.m_GameObject.activeInHierarchy) DoEnable(mb);
        }

        static void DoEnable(MonoBehaviour mb)
        {
            if (mb.m_OnEnableCalled) return;
            mb.m_OnEnableCalled = true;
            if (!mb.m_Started) mb.m_StartQueued = true;
            Message(mb, "OnEnable");
        }

        static void DoDisable(MonoBehaviour mb)
        {
            if (!mb.m_OnEnableCalled) return;
            mb.m_OnEnableCalled = false;
            Message(mb, "OnDisable");
        }

        static void RunStart(MonoBehaviour mb)
        {
            mb.m_Started = true;
            object r = Message(mb, "Start");
            if (r is IEnumerator e && mb.isActiveAndEnabled) StartCoroutine(mb, e, "Start");
        }

        static void RunStarts()
        {
            foreach (MonoBehaviour mb in s_Behaviours.ToArray())
                if (mb.m_StartQueued && !mb.m_Started && mb.isActiveAndEnabled) RunStart(mb);
        }

        static void ForEachBehaviour(string method)
        {
            foreach (MonoBehaviour mb in s_Behaviours.ToArray())
            {
                if (!mb.isActiveAndEnabled || !mb.m_OnEnableCalled) continue;
                if (!mb.m_Started) { RunStart(mb); if (!mb.isActiveAndEnabled) continue; }
                MethodInfo m = FindMethod(mb.GetType(), method, 0);
                if (m != null) Call(mb, m, null);
            }
        }

        // ---------- destroy ----------

        internal static void QueueDestroy(Object obj)
        {
            if (obj.m_DestroyQueued) return;
            obj.m_DestroyQueued = true;
            s_DestroyQueue.Add(obj);
        }

        internal static void DestroyLater(Object obj, float t) => s_DelayedDestroy.Add(new KeyValuePair<Object, float>(obj, Time.time + t));

        static void RunDelayedDestroys()
        {
            foreach (var kv in s_DelayedDestroy.ToArray())
                if (Time.time >= kv.Value) { s_DelayedDestroy.Remove(kv); if (Object.IsAlive(kv.Key)) QueueDestroy(kv.Key); }
        }

        static void FlushDestroyQueue()
        {
            while (s_DestroyQueue.Count > 0)
            {
                Object o = s_DestroyQueue[0];
                s_DestroyQueue.RemoveAt(0);
                if (Object.IsAlive(o)) DestroyNow(o);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj is Transform) { Debug.LogError("Destroying the transform component is not allowed."); return; }
            if (obj is GameObject go)
            {
                List<GameObject> all = go.Walk(true).ToList();
                foreach (GameObject g in all)
                    foreach (Component c in g.m_Components.ToArray())
                        if (c is MonoBehaviour mb && !mb.m_Destroyed) DoDisable(mb);
                foreach (GameObject g in all)
                    foreach (Component c in g.m_Components.ToArray())
                        if (!c.m_Destroyed) DestroyComponent(c);
                go.transform.m_Parent?.m_Children.Remove(go.transform);
                go.transform.m_Parent = null;
                foreach (GameObject g in all) g.m_Destroyed = true;
                return;
            }
            if (obj is Component comp)
            {
                DestroyComponent(comp);
                comp.m_GameObject?.m_Components.Remove(comp);
                return;
            }
            obj.m_Destroyed = true;
        }

        static void DestroyComponent(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                DoDisable(mb);
                StopCoroutine(mb, x => true);
                CancelInvoke(mb, null);
                bool awoken = mb.m_Awoken;
                mb.m_Awoken = false;
                if (awoken) Message(mb, "OnDestroy");
            }
            c.m_Destroyed = true;
        }

        // ---------- scenes ----------

        internal static int SceneCount => s_SceneOrder.Count;
        internal static int SceneIndex(string name) => s_SceneOrder.IndexOf(name);
        internal static string SceneName(int index) => index >= 0 && index < s_SceneOrder.Count ? s_SceneOrder[index] : null;

        internal static void LoadScene(string name)
        {
            // Outside a Step the scene is built at once. Inside one, the load waits until the end
            // of that Step. Unity always loads a scene requested with LoadScene in the next frame.
            if (s_InStep) s_PendingScene = name;
            else DoLoadScene(name);
        }

        internal static void LoadSceneAsync(string name, AsyncOperation op)
        {
            op.m_SceneName = name;
            op.m_StartFrame = Time.frameCount;
            s_SceneOps.Add(op);
        }

        static void RunSceneLoads()
        {
            if (s_PendingScene != null) { string n = s_PendingScene; s_PendingScene = null; DoLoadScene(n); }
            foreach (AsyncOperation op in s_SceneOps.ToArray())
            {
                if (op.m_StartFrame >= Time.frameCount) continue;
                if (!op.allowSceneActivation) { op.m_Progress = 0.9f; continue; }
                s_SceneOps.Remove(op);
                DoLoadScene(op.m_SceneName);
                op.Finish();
            }
        }

        static void DoLoadScene(string name)
        {
            if (!s_Scenes.TryGetValue(name, out Action build))
            {
                Debug.LogError($"Scene '{name}' couldn't be loaded because it has not been added to the build settings");
                return;
            }
            foreach (GameObject go in SceneObjects().ToList())
                if (!go.m_Destroyed && go.transform.m_Parent == null && !go.m_DontDestroy) DestroyNow(go);
            ActiveSceneName = name;
            ActiveSceneIndex = SceneIndex(name);
            Debug.Log($"[Engine] scene {name} loaded");
            Build(build);
        }

        // ---------- coroutines ----------

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            var co = new Coroutine(owner, routine, methodName);
            owner.m_Coroutines.Add(co);
            s_Coroutines.Add(co);
            Advance(co);
            return co;
        }

        internal static void StopCoroutine(MonoBehaviour owner, Func<Coroutine, bool> which)
        {
            foreach (Coroutine co in owner.m_Coroutines.ToArray())
                if (which(co)) { co.m_Done = true; owner.m_Coroutines.Remove(co); }
        }

        static void RunCoroutines(Coroutine.WaitKind phase)
        {
            foreach (Coroutine co in s_Coroutines.ToArray())
            {
                if (co.m_Done) continue;
                if (co.m_Owner == null || co.m_Owner.m_Destroyed) { co.m_Done = true; continue; }
                if (co.Ready(phase)) Advance(co);
            }
        }

        // Moves the coroutine on until it yields something to wait for, or ends.
        static void Advance(Coroutine co)
        {
            while (!co.m_Done)
            {
                IEnumerator top = co.m_Stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e)
                {
                    Debug.LogException(e, co.m_Owner);
                    co.Finish();
                    return;
                }
                if (co.m_Done) return;
                if (!moved)
                {
                    co.m_Stack.Pop();
                    if (co.m_Stack.Count == 0) { co.Finish(); return; }
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator nested && !(y is Coroutine)) { co.m_Stack.Push(nested); continue; }
                co.SetWait(y);
                return;
            }
        }

        // ---------- Invoke ----------

        internal static void AddInvoke(MonoBehaviour owner, string method, float time, float repeat)
        {
            if (FindMethod(owner.GetType(), method, 0) == null)
            {
                Debug.LogError($"Trying to Invoke method: {owner.GetType().Name}.{method} couldn't be called.");
                return;
            }
            s_Invokes.Add(new InvokeTimer { Owner = owner, Method = method, Due = Time.time + Math.Max(0f, time), Repeat = repeat });
        }

        internal static void CancelInvoke(MonoBehaviour owner, string method) =>
            s_Invokes.RemoveAll(t => t.Owner == (object)owner && (method == null || t.Method == method));

        internal static bool IsInvoking(MonoBehaviour owner, string method) =>
            s_Invokes.Any(t => t.Owner == (object)owner && (method == null || t.Method == method));

        static void RunInvokes()
        {
            foreach (InvokeTimer t in s_Invokes.ToArray())
            {
                if (!s_Invokes.Contains(t) || Time.time < t.Due) continue;
                if (t.Owner.m_Destroyed) { s_Invokes.Remove(t); continue; }
                if (t.Repeat > 0f) t.Due += t.Repeat; else s_Invokes.Remove(t);
                Call(t.Owner, FindMethod(t.Owner.GetType(), t.Method, 0), null);
            }
        }

        // ---------- reflection ----------

        static readonly Dictionary<(Type, string, int), MethodInfo> s_Methods = new Dictionary<(Type, string, int), MethodInfo>();

        /// <summary>Finds an instance method by name with paramCount parameters, private ones and base classes included.</summary>
        internal static MethodInfo FindMethod(Type type, string name, int paramCount, object arg = null)
        {
            MethodInfo found;
            var key = (type, name, paramCount);
            if (!s_Methods.TryGetValue(key, out found))
            {
                for (Type t = type; t != null && found == null; t = t.BaseType)
                    found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == paramCount && !m.IsGenericMethodDefinition);
                s_Methods[key] = found;
            }
            if (found != null && paramCount == 1 && arg != null && !found.GetParameters()[0].ParameterType.IsInstanceOfType(arg)) return null;
            return found;
        }

        static object Message(MonoBehaviour mb, string name)
        {
            MethodInfo m = FindMethod(mb.GetType(), name, 0);
            return m == null ? null : Call(mb, m, null);
        }

        /// <summary>Invokes m, logging (not throwing) what it throws, as Unity does for script callbacks.</summary>
        internal static object Call(object target, MethodInfo m, object[] args)
        {
            try { return m.Invoke(target, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e, target as Object); }
            catch (Exception e) { Debug.LogException(e, target as Object); }
            return null;
        }

        static void Guard(Action a)
        {
            try { a(); }
            catch (Exception e) { Debug.LogException(e); }
        }
    }
}
