// Stand-in for Unity's UnityEngine.Time: the host sets the clocks before each frame.
namespace UnityEngine {
    public static class Time {
        public static float time, deltaTime, unscaledTime, unscaledDeltaTime, realtimeSinceStartup, timeSinceLevelLoad;
        public static float fixedDeltaTime = 0.02f, timeScale = 1f;
        public static int frameCount;
    }
}
