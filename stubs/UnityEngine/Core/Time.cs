// Stand-in for UnityEngine.Time: a fixed 1/30 s frame, advanced by Engine.Step.
using System.Diagnostics;

namespace UnityEngine
{
    public static class Time
    {
        public const float FrameSeconds = 1f / 30f;
        static double s_Time, s_Unscaled;
        static readonly Stopwatch s_Clock = Stopwatch.StartNew();

        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }
        /// <summary>
        /// Here this is fixed at 1/30 s times timeScale, unlike Unity, where deltaTime is the
        /// measured length of the last frame.
        /// </summary>
        public static float deltaTime => FrameSeconds * timeScale;
        public static float unscaledDeltaTime => FrameSeconds;
        public static float smoothDeltaTime => deltaTime;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float fixedUnscaledDeltaTime => fixedDeltaTime;
        public static float maximumDeltaTime { get; set; } = 1f / 3f;
        public static float time => (float)s_Time;
        public static float unscaledTime => (float)s_Unscaled;
        public static float fixedTime => (float)s_Time;
        public static float timeSinceLevelLoad => (float)s_Time;
        // Wall-clock seconds since the engine started, as in Unity.
        public static float realtimeSinceStartup => (float)s_Clock.Elapsed.TotalSeconds;

        internal static void Advance()
        {
            frameCount++;
            s_Time += (double)FrameSeconds * timeScale;
            s_Unscaled += FrameSeconds;
        }

        internal static void ResetClock()
        {
            s_Time = s_Unscaled = 0;
            frameCount = 0;
            timeScale = 1f;
            fixedDeltaTime = 0.02f;
            s_Clock.Restart();
        }
    }
}
