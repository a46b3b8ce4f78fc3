// Stand-in for Unity's UnityEngine.Time (not the engine): a fixed step of 1/60 s a frame, so runs repeat exactly.
namespace UnityEngine
{
    public static class Time
    {
        const double FrameStep = 1.0 / 60.0;
        // Kept in double so that waits of whole seconds end on the expected frame.
        internal static double exactTime, exactUnscaledTime;

        public static float time => (float)exactTime;
        public static float deltaTime { get; private set; } = (float)FrameStep;
        public static float unscaledTime => (float)exactUnscaledTime;
        public static float unscaledDeltaTime => (float)FrameStep;
        public static float realtimeSinceStartup => (float)exactUnscaledTime;
        public static int frameCount { get; private set; }
        public static float timeScale { get; set; } = 1f;

        internal static bool Reached(double moment) => exactTime + 1e-9 >= moment;

        internal static void Step()
        {
            frameCount++;
            deltaTime = (float)(FrameStep * timeScale);
            exactTime += FrameStep * timeScale;
            exactUnscaledTime += FrameStep;
        }

        internal static void Reset()
        {
            exactTime = exactUnscaledTime = 0.0;
            frameCount = 0;
            timeScale = 1f;
            deltaTime = (float)FrameStep;
        }
    }
}
