// Stands in for UnityEngine.Time: a fixed frame step (1/60 s unless set), so that runs repeat exactly.
namespace UnityEngine
{
    public static class Time
    {
        const float FrameStep = 1f / 60f;
        static double timeRaw, unscaledRaw;
        internal static float fixedTimeRaw;
        static float levelLoadTime;

        public static float timeScale { get; set; } = 1f;
        public static float deltaTime { get { return FrameStep * timeScale; } }
        public static float unscaledDeltaTime { get { return FrameStep; } }
        public static float smoothDeltaTime { get { return deltaTime; } }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float fixedUnscaledDeltaTime { get { return fixedDeltaTime; } }
        public static float maximumDeltaTime { get; set; } = 0.3333333f;
        public static float time { get { return (float)timeRaw; } }
        public static double timeAsDouble { get { return timeRaw; } }
        public static float unscaledTime { get { return (float)unscaledRaw; } }
        public static double unscaledTimeAsDouble { get { return unscaledRaw; } }
        public static float fixedTime { get { return fixedTimeRaw; } }
        /// <summary>
        /// Unlike Unity, where this reads the wall clock and moves even within a frame, here it
        /// equals unscaled time and moves only in Advance; captureFramerate is stored but never
        /// changes the step.
        /// </summary>
        public static float realtimeSinceStartup { get { return (float)unscaledRaw; } }
        public static double realtimeSinceStartupAsDouble { get { return unscaledRaw; } }
        public static float timeSinceLevelLoad { get { return time - levelLoadTime; } }
        public static int frameCount { get; private set; }
        public static int captureFramerate { get; set; }

        internal static void Advance()
        {
            timeRaw += deltaTime;
            unscaledRaw += FrameStep;
            frameCount++;
        }
        internal static void MarkLevelLoad() { levelLoadTime = time; }
        internal static void Reset()
        {
            timeRaw = unscaledRaw = 0; fixedTimeRaw = 0f; levelLoadTime = 0f; frameCount = 0; timeScale = 1f; fixedDeltaTime = 0.02f;
        }
    }
}
