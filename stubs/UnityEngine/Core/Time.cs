// Stand-in for UnityEngine.Time: simulated time that the engine loop advances by one 1/60 s frame per call.
namespace UnityEngine
{
    public static class Time
    {
        static bool inFixedStep;
        static float frameDelta;
        static float levelLoadTime;

        public static float timeScale { get; set; } = 1f;

        public static float fixedDeltaTime { get; set; } = 0.02f;

        public static float time { get; private set; }

        public static float fixedTime { get; private set; }

        public static float realtimeSinceStartup { get; private set; }

        public static double realtimeSinceStartupAsDouble => realtimeSinceStartup;

        public static int frameCount { get; private set; }

        public static float deltaTime => inFixedStep ? fixedDeltaTime : frameDelta;

        public static float timeSinceLevelLoad => time - levelLoadTime;

        internal static void BeginFrame()
        {
            frameCount++;
            frameDelta = EngineLoop.FrameTime * timeScale;
            time += frameDelta;
            // This grows by the simulated frame time, not by the wall clock that Unity's
            // realtimeSinceStartup follows.
            realtimeSinceStartup += EngineLoop.FrameTime;
        }

        internal static void BeginFixedStep()
        {
            fixedTime += fixedDeltaTime;
            inFixedStep = true;
        }

        internal static void EndFixedStep() => inFixedStep = false;

        internal static void OnLevelLoaded() => levelLoadTime = time;
    }
}
