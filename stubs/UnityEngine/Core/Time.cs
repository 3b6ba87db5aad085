// Stand-in for Unity's Time: frames of 1/60 s unscaled, scaled by timeScale; fixed steps of 0.02 s.
namespace UnityEngine
{
    public static class Time
    {
        public const float FrameLength = 1f / 60f;

        public static float deltaTime { get; internal set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1f;
        public static float time { get; private set; }
        public static int frameCount { get; private set; }

        internal static void BeginFrame()
        {
            frameCount++;
            // Every frame lasts exactly FrameLength times timeScale, whereas Unity measures the
            // real time that passed.
            deltaTime = FrameLength * timeScale;
            time += deltaTime;
        }

        internal static void Reset()
        {
            deltaTime = 0f;
            timeScale = 1f;
            time = 0f;
            frameCount = 0;
        }
    }
}
