// Stand-in for Unity (UnityEngine): the frame clock, on a deterministic step.
namespace UnityEngine
{
    /// <summary>
    /// Scaled and unscaled frame time; Engine advances it by 1/60 s a frame.
    /// </summary>
    public static class Time
    {
        private static float scale = 1f;
        private static float step;
        internal static bool inFixedStep;

        public static float timeScale { get => scale; set => scale = Mathf.Max(0f, value); }
        public static float deltaTime => inFixedStep ? fixedDeltaTime : step * scale;
        public static float unscaledDeltaTime => step;
        public static float fixedDeltaTime { get; set; } = 1f / 60f;
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float realtimeSinceStartup => unscaledTime;
        public static float timeSinceLevelLoad => time - levelLoadTime;
        internal static float levelLoadTime;

        internal static void Advance(float dt)
        {
            step = dt;
            time += dt * scale;
            unscaledTime += dt;
        }

        internal static void ResetClock()
        {
            scale = 1f;
            step = 0f;
            time = 0f;
            unscaledTime = 0f;
            levelLoadTime = 0f;
            fixedDeltaTime = 1f / 60f;
        }
    }
}
