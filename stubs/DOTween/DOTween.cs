// Stand-in for DOTween's static entry and its tween manager: tweens advance on Engine.Updated, die on Engine.WorldReset.
using System.Collections.Generic;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening
{
    public static class DOTween
    {
        public static TweenerCore<float, float, FloatOptions> To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            return new TweenerCore<float, float, FloatOptions>(null, getter, setter, endValue, duration, (s, e, p) => s + (e - s) * p);
        }

        /// <summary>Kills the tweens of this target; with complete, they jump to their end first.</summary>
        public static int Kill(object targetOrId, bool complete = false)
        {
            int count = 0;
            foreach (Tween t in TweenManager.Of(targetOrId))
            {
                t.Kill(complete);
                count++;
            }
            return count;
        }

        public static int Pause(object targetOrId)
        {
            int count = 0;
            foreach (Tween t in TweenManager.Of(targetOrId))
            {
                if (t.isPlaying) { t.isPlaying = false; count++; }
            }
            return count;
        }

        public static int Play(object targetOrId)
        {
            int count = 0;
            foreach (Tween t in TweenManager.Of(targetOrId))
            {
                if (!t.isPlaying && !t.isComplete) { t.isPlaying = true; count++; }
            }
            return count;
        }
    }

    internal static class TweenManager
    {
        private static readonly List<Tween> tweens = new List<Tween>();

        static TweenManager()
        {
            Engine.Updated += Update;
            Engine.WorldReset += KillAll;
        }

        internal static void Add(Tween t)
        {
            tweens.Add(t);
        }

        internal static List<Tween> Of(object target)
        {
            List<Tween> found = new List<Tween>();
            foreach (Tween t in tweens)
            {
                // Tweens are matched only by target here, whereas DOTween's Kill, Pause and Play
                // also match tweens whose id equals the argument.
                if (t.active && t.target != null && t.target.Equals(target)) found.Add(t);
            }
            return found;
        }

        private static void KillAll()
        {
            foreach (Tween t in tweens) t.active = false;
            tweens.Clear();
        }

        private static void Update()
        {
            float deltaTime = Time.deltaTime;
            float unscaledDeltaTime = Time.unscaledDeltaTime;
            foreach (Tween t in tweens.ToArray())
            {
                t.Update(t.isIndependentUpdate ? unscaledDeltaTime : deltaTime);
            }
            tweens.RemoveAll(t => !t.active);
        }
    }
}
