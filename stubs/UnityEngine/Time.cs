// Stand-in for Unity's UnityEngine.Time (plain: simulated time, 1/60 s per frame, advanced by Engine.Step; see README).
namespace UnityEngine
{
    public static class Time
    {
        public const float FrameLength = 1f / 60f;

        internal static double s_time, s_unscaledTime, s_fixedTime, s_levelLoadTime;
        internal static float s_deltaTime = FrameLength;
        internal static bool s_inFixedStep;

        // Inside FixedUpdate (a fixed step), deltaTime is fixedDeltaTime and time is fixedTime, as in Unity.
        public static float deltaTime => s_inFixedStep ? fixedDeltaTime : s_deltaTime;
        public static float unscaledDeltaTime { get; private set; } = FrameLength;
        /// <summary>
        /// Defaults to 1/60 s here, unlike Unity's default fixed timestep of 0.02 s.
        /// </summary>
        public static float fixedDeltaTime { get; set; } = FrameLength;
        public static float time => (float)(s_inFixedStep ? s_fixedTime : s_time);
        public static float unscaledTime => (float)s_unscaledTime;
        public static float fixedTime => (float)s_fixedTime;
        public static float timeSinceLevelLoad => (float)(s_time - s_levelLoadTime);
        public static int frameCount { get; private set; }

        /// <summary>
        /// Every frame lasts exactly FrameLength here, whereas Unity measures the real time elapsed
        /// between frames.
        /// </summary>
        internal static void BeginFrame()
        {
            frameCount++;
            unscaledDeltaTime = FrameLength;
            s_deltaTime = FrameLength;
            s_time += s_deltaTime;
            s_unscaledTime += FrameLength;
        }

        internal static void Reset()
        {
            s_time = s_unscaledTime = s_fixedTime = s_levelLoadTime = 0;
            s_deltaTime = FrameLength;
            s_inFixedStep = false;
            unscaledDeltaTime = FrameLength;
            fixedDeltaTime = FrameLength;
            frameCount = 0;
        }
    }
}
