// Stand-in for Unity's engine API: UnityEngine.Time. The clock is the player loop's: one frame
// (UnityHost.Step) is 1/60 s, scaled by timeScale for time/deltaTime.
namespace UnityEngine
{
    public static class Time
    {
        internal const double FrameSeconds = 1.0 / 60.0;

        internal static double _time;
        private static double _unscaledTime;
        private static int _frameCount;

        public static float timeScale { get; set; } = 1f;

        /// <summary>
        /// In this stub deltaTime is a fixed 1/60 s times timeScale, unlike Unity, which measures
        /// the last frame.
        /// </summary>
        public static float deltaTime { get { return (float)(FrameSeconds * timeScale); } }

        public static float unscaledDeltaTime { get { return (float)FrameSeconds; } }

        public static float time { get { return (float)_time; } }

        public static float unscaledTime { get { return (float)_unscaledTime; } }

        /// <summary>
        /// This counts only stepped frames here, unlike Unity, where it is wall-clock time.
        /// </summary>
        public static float realtimeSinceStartup { get { return (float)_unscaledTime; } }

        public static int frameCount { get { return _frameCount; } }

        internal static void Advance()
        {
            _frameCount++;
            _time += FrameSeconds * timeScale;
            _unscaledTime += FrameSeconds;
        }

        internal static void ResetClock()
        {
            _frameCount = 0;
            _time = 0;
            _unscaledTime = 0;
            timeScale = 1f;
        }
    }
}
