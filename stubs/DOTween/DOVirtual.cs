// Stand-in for DOTween's DOVirtual: tweens that drive no object (the delayed call the game uses).
namespace DG.Tweening
{
    public static class DOVirtual
    {
        /// <summary>Calls callback after delay seconds; by default the delay runs in unscaled time.</summary>
        public static Tween DelayedCall(float delay, TweenCallback callback, bool ignoreTimeScale = true)
        {
            Sequence s = new Sequence(null, delay, () => { }, (p, eased) => { });
            s.isIndependentUpdate = ignoreTimeScale;
            s.onComplete = callback;
            return s;
        }
    }
}
