// Stand-in for Unity's UnityEngine.Time: simulated clocks advanced by EngineHost.Step.
namespace UnityEngine
{
    public static class Time
    {
        /// <summary>
        /// Fixed here, whereas Unity exposes this cap as Time.maximumDeltaTime, which scripts can
        /// change.
        /// </summary>
        const double MaximumDeltaTime = 1.0 / 3.0;
        internal static double timeDouble;
        internal static double unscaledTimeDouble;
        static double fixedTimeDouble;
        static double fixedUnscaledTimeDouble;
        static float delta;
        static float unscaledDelta;
        static bool inFixed;

        public static float time => (float)(inFixed ? fixedTimeDouble : timeDouble);
        public static float deltaTime => inFixed ? fixedDeltaTime : delta;
        public static float fixedTime => (float)fixedTimeDouble;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float unscaledTime => (float)(inFixed ? fixedUnscaledTimeDouble : unscaledTimeDouble);
        public static float unscaledDeltaTime => unscaledDelta;
        public static float fixedUnscaledTime => (float)fixedUnscaledTimeDouble;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }

        internal static void BeginFrame(float dt)
        {
            frameCount++;
            unscaledDelta = dt;
            unscaledTimeDouble += dt;
            delta = (float)System.Math.Min(dt, MaximumDeltaTime) * timeScale;
            timeDouble += delta;
        }

        internal static bool NextFixedStep()
        {
            if (fixedTimeDouble + fixedDeltaTime > timeDouble || fixedDeltaTime <= 0f)
            {
                return false;
            }
            fixedTimeDouble += fixedDeltaTime;
            fixedUnscaledTimeDouble = unscaledTimeDouble - (timeDouble - fixedTimeDouble) / timeScale;
            inFixed = true;
            return true;
        }

        internal static void EndFixedStep()
        {
            inFixed = false;
        }

        internal static void Reset()
        {
            timeDouble = unscaledTimeDouble = fixedTimeDouble = fixedUnscaledTimeDouble = 0;
            delta = unscaledDelta = 0f;
            inFixed = false;
            frameCount = 0;
            fixedDeltaTime = 0.02f;
            timeScale = 1f;
        }
    }
}
