// Stand-in for Unity's UnityEngine.Time: game time, which the player loop advances a fixed step each frame.
using System.Diagnostics;

namespace UnityEngine
{
    public static class Time
    {
        static readonly Stopwatch clock = Stopwatch.StartNew();
        static float scale = 1f;

        public static float time { get; private set; }

        public static float deltaTime { get; private set; } = 1f / 60f;

        /// <summary>
        /// Equals deltaTime in this stub; Unity smooths it over recent frames.
        /// </summary>
        public static float smoothDeltaTime => deltaTime;

        public static float unscaledTime { get; private set; }

        public static float unscaledDeltaTime { get; private set; } = 1f / 60f;

        public static float timeSinceLevelLoad => time;

        public static int frameCount { get; private set; }

        public static float fixedDeltaTime { get; set; } = 0.02f;

        // Wall-clock seconds since the program started.
        public static float realtimeSinceStartup => (float)clock.Elapsed.TotalSeconds;

        public static float timeScale
        {
            get { return scale; }
            set { scale = value < 0f ? 0f : value; }
        }

        internal static float fixedTimeAccumulated;

        internal static void Advance(float step)
        {
            frameCount++;
            unscaledDeltaTime = step;
            unscaledTime += step;
            deltaTime = step * scale;
            time += deltaTime;
        }

        internal static void Restart()
        {
            time = 0f;
            unscaledTime = 0f;
            frameCount = 0;
            fixedTimeAccumulated = 0f;
            scale = 1f;
            deltaTime = unscaledDeltaTime = PlayerLoopDriver.frameStep;
        }
    }
}
