// Stand-in for UnityEngine.Animation, AnimationClip and Animator: clips hold curves that playing applies to anchored positions; nothing else is animated.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class AnimationClip : Object
    {
        internal struct Binding
        {
            public string path;
            public Type type;
            public string property;
            public AnimationCurve curve;
        }

        internal readonly List<Binding> bindings = new List<Binding>();

        // The time of the last key of any curve.
        public float length
        {
            get
            {
                float end = 0f;
                foreach (Binding b in bindings)
                    if (b.curve.length > 0) end = Mathf.Max(end, b.curve.keys[b.curve.length - 1].time);
                return end;
            }
        }

        public void SetCurve(string relativePath, Type type, string propertyName, AnimationCurve curve)
        {
            bindings.RemoveAll(b => b.path == relativePath && b.type == type && b.property == propertyName);
            if (curve != null) bindings.Add(new Binding { path = relativePath, type = type, property = propertyName, curve = curve });
        }

        // Sets each bound value at time t under root; anchored positions are the only properties applied.
        internal void Sample(Transform root, float t)
        {
            foreach (Binding b in bindings)
            {
                Transform target = string.IsNullOrEmpty(b.path) ? root : root.Find(b.path);
                var rt = target as RectTransform;
                if (rt == null) continue;
                float v = b.curve.Evaluate(t);
                Vector2 p = rt.anchoredPosition;
                if (b.property == "m_AnchoredPosition.x") p.x = v;
                else if (b.property == "m_AnchoredPosition.y") p.y = v;
                else continue;
                rt.anchoredPosition = p;
            }
        }
    }

    // Plays one clip at a time; a clip of no length plays for one frame. A name without a clip plays an empty one.
    // A MonoBehaviour here (a Behaviour in Unity) so that the engine steps it each frame.
    public sealed class Animation : MonoBehaviour
    {
        readonly Dictionary<string, AnimationClip> m_Clips = new Dictionary<string, AnimationClip>();
        AnimationClip m_Playing;
        float m_Start;
        int m_StartFrame;

        public AnimationClip clip { get; set; }

        // The clip of that name (an empty one is made for a name not yet known).
        public AnimationClip GetClip(string name)
        {
            AnimationClip c;
            if (!m_Clips.TryGetValue(name, out c)) { c = new AnimationClip { name = name }; m_Clips[name] = c; }
            return c;
        }

        public bool Play() { return clip != null && Play(clip); }
        public bool Play(string animation) { return Play(GetClip(animation)); }

        bool Play(AnimationClip c)
        {
            m_Playing = c;
            m_Start = Time.time;
            m_StartFrame = Time.frameCount;
            if (transform != null) c.Sample(transform, 0f);
            return true;
        }

        public void Stop() { m_Playing = null; }
        public void Stop(string name) { if (m_Playing != null && m_Playing.name == name) m_Playing = null; }

        public bool isPlaying
        {
            get { return m_Playing != null && (Time.frameCount == m_StartFrame || Time.time - m_Start < m_Playing.length); }
        }

        void Update()
        {
            if (m_Playing == null) return;
            float t = Time.time - m_Start;
            m_Playing.Sample(transform, Mathf.Min(t, m_Playing.length));
            if (!isPlaying) m_Playing = null;
        }
    }

    public class Animator : Behaviour
    {
        // The last state asked for.
        public string currentState { get; private set; }

        public void Play(string stateName) { currentState = stateName; }
    }
}
