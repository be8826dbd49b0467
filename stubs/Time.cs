// Stand-in of the Unity engine: Time, advanced by the host's frames (EngineHost.Frame).
namespace UnityEngine
{
    public static class Time
    {
        private static double frameTime;
        private static double fixedTime;
        private static float frameDelta;
        private static float unscaledDelta;
        private static float scale = 1f;
        internal static double unscaledNow;
        internal static bool inFixedStep;

        /// <summary>Scaled time now: the fixed step's time inside a fixed step, as in the engine.</summary>
        internal static double now => inFixedStep ? fixedTime : frameTime;

        public static float deltaTime => inFixedStep ? fixedDeltaTime : frameDelta;
        public static float unscaledDeltaTime => unscaledDelta;
        public static float time => (float)now;
        public static float unscaledTime => (float)unscaledNow;
        public static float fixedDeltaTime { get; set; } = 0.02f;

        public static float timeScale
        {
            get => scale;
            set => scale = value < 0f ? 0f : value;
        }

        internal static void Reset()
        {
            frameTime = fixedTime = unscaledNow = 0;
            frameDelta = unscaledDelta = 0f;
            scale = 1f;
            fixedDeltaTime = 0.02f;
            inFixedStep = false;
        }

        internal static void BeginFrame(float seconds)
        {
            unscaledDelta = seconds;
            unscaledNow += seconds;
            frameDelta = seconds * scale;
            frameTime += frameDelta;
        }

        /// <summary>Enters the next fixed step if the fixed clock is behind the frame's scaled time.</summary>
        internal static bool NextFixedStep()
        {
            if (fixedDeltaTime <= 0f || fixedTime + fixedDeltaTime > frameTime + 1e-6) return false;
            fixedTime += fixedDeltaTime;
            return true;
        }
    }
}
