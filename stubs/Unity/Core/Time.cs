// Stand-in for Unity's UnityEngine.Time: game time advanced by StubRuntime.Step in fixed frame steps.
using System;

namespace UnityEngine
{
    public static class Time
    {
        private static float s_TimeScale = 1f;

        public static float time { get; private set; }

        public static float deltaTime { get; private set; } = 1f / 60f;

        public static float unscaledTime { get; private set; }

        public static float unscaledDeltaTime { get; private set; } = 1f / 60f;

        public static float realtimeSinceStartup
        {
            // This returns the stepped unscaled game time, unlike Unity, where it reads the real
            // clock and keeps advancing within a frame.
            get { return unscaledTime; }
        }

        public static int frameCount { get; private set; }

        public static float timeScale
        {
            get { return s_TimeScale; }
            set
            {
                if (value < 0f)
                {
                    Debug.LogWarning("Time.timeScale is out of range. The value cannot be less than 0.");
                    value = 0f;
                }
                s_TimeScale = value;
            }
        }

        internal static void BeginFrame(float frameTime)
        {
            frameCount++;
            unscaledDeltaTime = frameTime;
            deltaTime = frameTime * s_TimeScale;
            unscaledTime += frameTime;
            time += deltaTime;
        }

        internal static void ResetTime()
        {
            time = 0f;
            deltaTime = StubRuntime.FrameTime;
            unscaledTime = 0f;
            unscaledDeltaTime = StubRuntime.FrameTime;
            frameCount = 0;
            s_TimeScale = 1f;
        }
    }
}
