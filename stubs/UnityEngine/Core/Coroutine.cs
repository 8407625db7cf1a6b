// Stand-in for UnityEngine's coroutine and yield-instruction classes; Engine steps them once a frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal enum WaitKind { Update, FixedUpdate, EndOfFrame }

        internal readonly MonoBehaviour m_Owner;
        internal readonly IEnumerator m_Root;
        internal readonly string m_MethodName;
        internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        internal bool m_Done;
        WaitKind m_Kind;
        int m_ResumeFrame;
        float m_ResumeTime;
        object m_WaitOn;
        PropertyInfo m_IsDone;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            m_Owner = owner;
            m_Root = routine;
            m_MethodName = methodName;
            m_Stack.Push(routine);
        }

        internal void Finish()
        {
            m_Done = true;
            m_Owner?.m_Coroutines.Remove(this);
        }

        // Records what the coroutine yielded.
        internal void SetWait(object y)
        {
            m_Kind = WaitKind.Update;
            m_ResumeFrame = Time.frameCount + 1;
            m_ResumeTime = float.MinValue;
            m_WaitOn = null;
            m_IsDone = null;
            switch (y)
            {
                case null: break;
                case WaitForSeconds w: m_ResumeTime = Time.time + w.m_Seconds; break;
                case WaitForEndOfFrame _: m_Kind = WaitKind.EndOfFrame; m_ResumeFrame = Time.frameCount; break;
                case WaitForFixedUpdate _: m_Kind = WaitKind.FixedUpdate; break;
                case Coroutine c: m_WaitOn = c; m_ResumeFrame = Time.frameCount; break;
                default:
                    // Any yielded object with a public bool isDone property is waited on until
                    // isDone is true. Unity does this for AsyncOperation and makes other unknown
                    // yields wait one frame.
                    PropertyInfo p = null;
                    for (Type t = y.GetType(); t != null && p == null; t = t.BaseType)
                        p = t.GetProperty("isDone", BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly);
                    if (p != null && p.PropertyType == typeof(bool)) { m_WaitOn = y; m_IsDone = p; }
                    break;
            }
        }

        internal bool Ready(WaitKind phase)
        {
            if (phase != m_Kind || Time.frameCount < m_ResumeFrame) return false;
            if (Time.time < m_ResumeTime) return false;
            if (m_WaitOn is Coroutine c) return c.m_Done;
            if (m_IsDone != null)
            {
                try { return (bool)m_IsDone.GetValue(m_WaitOn); }
                catch (Exception e) { Debug.LogException(e); return true; }
            }
            return true;
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class WaitForFixedUpdate : YieldInstruction { }

    // A yield instruction that waits while keepWaiting is true (checked once a frame).
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    // Waits by unscaled game time.
    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float m_Until = -1f;
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) { waitTime = time; }

        public override bool keepWaiting
        {
            get
            {
                // This waits on Time.unscaledTime. Unity's WaitForSecondsRealtime counts
                // Time.realtimeSinceStartup.
                if (m_Until < 0f) m_Until = Time.unscaledTime + waitTime;
                if (Time.unscaledTime < m_Until) return true;
                m_Until = -1f;
                return false;
            }
        }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;
        public WaitUntil(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting => !m_Predicate();
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;
        public WaitWhile(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting => m_Predicate();
    }

    // Stand-in for UnityEngine.AsyncOperation: done when the engine finishes the work (scene loads, resource loads).
    public class AsyncOperation : YieldInstruction
    {
        internal string m_SceneName;
        internal int m_StartFrame;
        internal float m_Progress;
        bool m_IsDone;
        Action<AsyncOperation> m_Completed;

        public virtual bool isDone => m_IsDone;
        public virtual float progress => m_IsDone ? 1f : m_Progress;
        public bool allowSceneActivation { get; set; } = true;
        /// <summary>
        /// Here priority is only stored and nothing reads it. Unity uses it to order pending
        /// asynchronous loads.
        /// </summary>
        public int priority { get; set; }

        public event Action<AsyncOperation> completed
        {
            add { if (m_IsDone) value?.Invoke(this); else m_Completed += value; }
            remove { m_Completed -= value; }
        }

        internal void Finish()
        {
            m_IsDone = true;
            m_Progress = 1f;
            try { m_Completed?.Invoke(this); }
            catch (Exception e) { Debug.LogException(e); }
        }
    }
}
