// Stand-in for Unity's Time: frame time advanced by Engine.Step (scaled and unscaled), fixed steps, frame count.
namespace UnityEngine
{
    public static class Time
    {
        static float _deltaTime, _unscaledDeltaTime, _time, _unscaledTime, _fixedTime;
        static bool _inFixedStep;

        public static float timeScale { get; set; } = 1f;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static int frameCount { get; private set; }
        internal static int fixedStepCount { get; private set; }

        /// <summary>Scaled frame time; inside FixedUpdate, the fixed step.</summary>
        public static float deltaTime { get { return _inFixedStep ? fixedDeltaTime : _deltaTime; } }
        public static float unscaledDeltaTime { get { return _unscaledDeltaTime; } }
        public static float time { get { return _inFixedStep ? _fixedTime : _time; } }
        /// <summary>The unscaled time stepped since the world started (frames are stepped, not clocked).</summary>
        public static float realtimeSinceStartup { get { return _unscaledTime; } }

        internal static void BeginFrame(float dt)
        {
            frameCount++;
            _unscaledDeltaTime = dt;
            _deltaTime = dt * timeScale;
            _time += _deltaTime;
            _unscaledTime += dt;
        }

        internal static void BeginFixedStep()
        {
            fixedStepCount++;
            _fixedTime += fixedDeltaTime;
            _inFixedStep = true;
        }

        internal static void EndFixedStep() { _inFixedStep = false; }

        internal static void Reset()
        {
            _deltaTime = _unscaledDeltaTime = _time = _unscaledTime = _fixedTime = 0f;
            _inFixedStep = false;
            timeScale = 1f;
            fixedDeltaTime = 0.02f;
            frameCount = 0;
            fixedStepCount = 0;
        }
    }
}
