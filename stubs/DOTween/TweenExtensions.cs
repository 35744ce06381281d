// Stand-in for DOTween's settings and control extensions on tweens (the ones the game calls).
namespace DG.Tweening
{
    public static class TweenSettingsExtensions
    {
        /// <summary>Loops the tween; -1 loops forever. Yoyo plays every other loop backwards.</summary>
        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            t.loops = loops == 0 ? 1 : loops;
            t.loopType = loopType;
            return t;
        }

        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t.easeType = ease;
            return t;
        }

        /// <summary>Waits this many seconds before the tween starts (and reads its start values).</summary>
        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            t.delay = delay;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onComplete = action;
            return t;
        }

        /// <summary>Pooling flag only; a stand-in tween is never reused.</summary>
        public static T SetRecyclable<T>(this T t) where T : Tween
        {
            t.isRecyclable = true;
            return t;
        }
    }

    public static class TweenExtensions
    {
        public static T Pause<T>(this T t) where T : Tween
        {
            if (t.active) t.isPlaying = false;
            return t;
        }

        public static bool IsPlaying(this Tween t)
        {
            return t.active && t.isPlaying;
        }
    }
}
