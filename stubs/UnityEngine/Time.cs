// Stand-in for Unity's engine (UnityEngine.Time): the clocks, advanced by EngineHost.RunFrame.
// All of them are simulated, so a frame lasts what the host says it lasts.
namespace UnityEngine
{
    public static partial class Time
    {
        static float s_deltaTime;
        static float s_time;
        internal static bool s_inFixedStep;

        public static float timeScale { get; set; } = 1f;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float maximumDeltaTime { get; set; } = 1f / 3f;

        public static float deltaTime
        {
            get { return s_inFixedStep ? fixedDeltaTime : s_deltaTime; }
        }

        public static float time
        {
            get { return s_inFixedStep ? fixedTime : s_time; }
        }

        public static float fixedTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float realtimeSinceStartup { get; private set; }
        /// <summary>
        /// In this stub it is the same clock as time outside a fixed step and restarts only when
        /// that clock does, whereas Unity restarts it at each scene load.
        /// </summary>
        public static float timeSinceLevelLoad { get { return s_time; } }
        public static int frameCount { get; private set; }

        internal static void Advance(float unscaledDelta)
        {
            unscaledDeltaTime = unscaledDelta;
            unscaledTime += unscaledDelta;
            realtimeSinceStartup += unscaledDelta;
            s_deltaTime = System.Math.Min(unscaledDelta, maximumDeltaTime) * timeScale;
            s_time += s_deltaTime;
            frameCount++;
        }

        internal static bool NextFixedStep()
        {
            if (fixedDeltaTime <= 0f || fixedTime + fixedDeltaTime > s_time)
            {
                return false;
            }
            fixedTime += fixedDeltaTime;
            return true;
        }

        internal static void Reset()
        {
            s_deltaTime = s_time = 0f;
            fixedTime = unscaledDeltaTime = unscaledTime = realtimeSinceStartup = 0f;
            frameCount = 0;
            timeScale = 1f;
        }
    }
}
