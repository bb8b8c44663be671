// Stand-in for Unity's UnityEngine.Time: Engine.Frame advances the clocks (during FixedUpdate, time and deltaTime are the
// fixed step's); a host without the Engine may set them itself.
namespace UnityEngine {
    public static class Time {
        public static float time, deltaTime, unscaledTime, unscaledDeltaTime, realtimeSinceStartup, timeSinceLevelLoad;
        public static float fixedDeltaTime = 0.02f, timeScale = 1f;
        public static int frameCount;
    }
}
