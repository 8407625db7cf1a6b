// Stand-in for DOTween (DG.Tweening): linear tweens advanced once a frame by the engine, with OnComplete/OnKill and Kill.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);
    public delegate void TweenCallback();

    public static class DOTween
    {
        static readonly List<Tweener> s_Active = new List<Tweener>();
        static GameObject s_Root; // as DOTween does, a "[DOTween]" object kept across scenes; Engine.Reset destroys it

        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
            => Add(new Tweener(null, duration, () => { float a = getter(); return t => setter(a + (endValue - a) * t); }));

        // Whole numbers are rounded at each step, as DOTween does for int tweens.
        public static Tweener To(DOGetter<int> getter, DOSetter<int> setter, int endValue, float duration)
            => Add(new Tweener(null, duration, () => { int a = getter(); return t => setter((int)Math.Round(a + (endValue - a) * (double)t)); }));

        public static Tweener To(DOGetter<Vector2> getter, DOSetter<Vector2> setter, Vector2 endValue, float duration)
            => Add(new Tweener(null, duration, () => { Vector2 a = getter(); return t => setter(a + (endValue - a) * t); }));

        // Tweens only the alpha of a colour.
        public static Tweener ToAlpha(DOGetter<Color> getter, DOSetter<Color> setter, float endValue, float duration)
            => Add(new Tweener(null, duration, () => { float a = getter().a; return t => { Color c = getter(); c.a = a + (endValue - a) * t; setter(c); }; }));

        internal static Tweener Add(Tweener tween)
        {
            if (s_Root == null)
            {
                s_Root = new GameObject("[DOTween]");
                UnityEngine.Object.DontDestroyOnLoad(s_Root);
                s_Active.Clear();
                Engine.AddTicker(Tick);
            }
            s_Active.Add(tween);
            return tween;
        }

        static void Tick()
        {
            float dt = Time.deltaTime;
            foreach (Tweener tween in s_Active.ToArray()) tween.Advance(dt);
            s_Active.RemoveAll(t => !t.IsActive());
        }
    }

    public class Tweener
    {
        readonly UnityEngine.Object m_Target;        // killed when it is destroyed, as DOTween's safe mode does
        readonly float m_Duration;
        readonly Func<Action<float>> m_Start;        // reads the start value and gives the per-step setter
        Action<float> m_Apply;
        float m_Elapsed;
        bool m_Active = true;
        TweenCallback m_OnComplete, m_OnKill;

        internal Tweener(UnityEngine.Object target, float duration, Func<Action<float>> start)
        {
            m_Target = target; m_Duration = Math.Max(0f, duration); m_Start = start;
        }

        public Tweener OnComplete(TweenCallback action) { m_OnComplete = action; return this; }
        public Tweener OnKill(TweenCallback action) { m_OnKill = action; return this; }

        public bool IsActive() => m_Active;

        // complete: jump to the end value and run OnComplete first.
        public void Kill(bool complete = false)
        {
            if (!m_Active) return;
            if (complete && Step(m_Duration - m_Elapsed)) return;
            m_Active = false;
            m_OnKill?.Invoke();
        }

        internal void Advance(float dt)
        {
            if (m_Active) Step(dt);
        }

        // Moves on by dt; at the end runs OnComplete and then OnKill. True when the tween ended.
        bool Step(float dt)
        {
            if ((object)m_Target != null && m_Target == null) { Kill(); return true; }
            try
            {
                m_Apply ??= m_Start();
                m_Elapsed = Math.Min(m_Duration, m_Elapsed + Math.Max(0f, dt));
                m_Apply(m_Duration <= 0f ? 1f : m_Elapsed / m_Duration);
            }
            catch (Exception e)
            {
                Debug.LogWarning("DOTween: a tween's target failed and the tween was killed: " + e.Message);
                Kill();
                return true;
            }
            if (m_Elapsed < m_Duration) return false;
            m_Active = false;
            m_OnComplete?.Invoke();
            m_OnKill?.Invoke();
            return true;
        }
    }

    // Transform shortcuts that tween from the current value to the given one.
    public static class ShortcutExtensions
    {
        public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration)
            => DOTween.Add(new Tweener(target, duration, () =>
            {
                float a = target.localPosition.x;
                return t => { Vector3 p = target.localPosition; p.x = a + (endValue - a) * t; target.localPosition = p; };
            }));

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
            => DOTween.Add(new Tweener(target, duration, () =>
            {
                Vector3 a = target.localScale;
                return t => target.localScale = a + (endValue - a) * t;
            }));

        public static Tweener DOScale(this Transform target, float endValue, float duration) => target.DOScale(new Vector3(endValue, endValue, endValue), duration);

        public static Tweener DOScaleX(this Transform target, float endValue, float duration)
            => DOTween.Add(new Tweener(target, duration, () =>
            {
                float a = target.localScale.x;
                return t => { Vector3 s = target.localScale; s.x = a + (endValue - a) * t; target.localScale = s; };
            }));

        // Each Euler angle turns the short way round, as RotateMode.Fast does.
        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration)
            => DOTween.Add(new Tweener(target, duration, () =>
            {
                Vector3 a = target.localEulerAngles;
                Vector3 d = new Vector3(Delta(a.x, endValue.x), Delta(a.y, endValue.y), Delta(a.z, endValue.z));
                return t => target.localEulerAngles = a + d * t;
            }));

        static float Delta(float from, float to)
        {
            float d = (to - from) % 360f;
            if (d > 180f) d -= 360f;
            if (d < -180f) d += 360f;
            return d;
        }
    }
}
