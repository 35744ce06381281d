// Stand-in for DOTween's tween types: Tween (the playback state advanced by the frame loop), Tweener, Sequence.
using DG.Tweening.Core.Easing;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public abstract class Tween
    {
        internal object target;
        internal float duration;
        internal float delay;
        internal int loops = 1;
        internal LoopType loopType = LoopType.Restart;
        internal Ease easeType = Ease.OutQuad;
        internal bool autoKill = true;
        internal bool isRecyclable;
        internal bool isIndependentUpdate;
        internal TweenCallback onComplete;

        internal bool active = true;
        internal bool isPlaying = true;
        internal bool isComplete;
        private bool started;
        private float delayElapsed;
        private float position;
        private int completedLoops;

        /// <summary>Captures the start values; runs when the tween first plays after its delay.</summary>
        internal abstract void Startup();

        /// <summary>Sets the animated value: progress is whole loops done (Incremental) plus the eased 0..1 time.</summary>
        internal abstract void Apply(float progress, float easedTime);

        internal void Update(float deltaTime)
        {
            if (target is UnityEngine.Object unityTarget && unityTarget == null)
            {
                // The target was destroyed: the tween stops silently.
                active = false;
                return;
            }
            if (!active || !isPlaying) return;

            if (delayElapsed < delay)
            {
                delayElapsed += deltaTime;
                if (delayElapsed < delay) return;
                deltaTime = delayElapsed - delay;
            }
            if (!started)
            {
                started = true;
                Startup();
            }

            position += deltaTime;
            while (true)
            {
                if (position < duration)
                {
                    ApplyAt(position, completedLoops);
                    return;
                }
                completedLoops++;
                if (loops != -1 && completedLoops >= loops)
                {
                    Finish();
                    return;
                }
                ApplyAt(duration, completedLoops - 1);
                position -= duration;
                if (duration <= 0) return;
            }
        }

        private void ApplyAt(float time, int loopIndex)
        {
            float t = duration > 0 ? time / duration : 1f;
            if (t > 1f) t = 1f;
            if (loopType == LoopType.Yoyo && loopIndex % 2 == 1) t = 1f - t;
            int increments = loopType == LoopType.Incremental ? loopIndex : 0;
            float eased = EaseManager.Evaluate(easeType, t);
            Apply(increments + eased, eased);
        }

        /// <summary>Sends the tween to its end, fires OnComplete and, with autoKill, kills it.</summary>
        private void Finish()
        {
            if (!started)
            {
                started = true;
                Startup();
            }
            int lastLoop = (loops == -1 ? 1 : (loops < 1 ? 1 : loops)) - 1;
            ApplyAt(duration, lastLoop);
            completedLoops = lastLoop + 1;
            position = duration;
            isComplete = true;
            isPlaying = false;
            onComplete?.Invoke();
            if (autoKill) active = false;
        }

        internal void Kill(bool complete)
        {
            if (!active) return;
            if (complete && !isComplete && loops != -1) Finish();
            active = false;
        }
    }

    public abstract class Tweener : Tween
    {
    }

    /// <summary>
    /// Unlike DOTween's Sequence, which DOTween.Sequence() creates and which plays a timeline of
    /// appended tweens, this stub is a single timed pair of startup and apply callbacks, built by
    /// its constructor with a linear ease.
    /// </summary>
    public sealed class Sequence : Tween
    {
        private readonly System.Action startup;
        private readonly System.Action<float, float> apply;

        internal Sequence(object target, float duration, System.Action startup, System.Action<float, float> apply)
        {
            this.target = target;
            this.duration = duration;
            this.startup = startup;
            this.apply = apply;
            easeType = Ease.Linear;
            TweenManager.Add(this);
        }

        internal override void Startup() { startup(); }

        internal override void Apply(float progress, float easedTime) { apply(progress, easedTime); }
    }
}
