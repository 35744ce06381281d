// Stand-in for DOTween's TweenerCore, getter/setter delegates and plugin option types: a tweener of one value.
using System;
using DG.Tweening.Plugins.Options;

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();

    public delegate void DOSetter<in T>(T pNewValue);

    /// <summary>
    /// Unlike DOTween, where a plugin chosen by the value types works out each frame's value, this
    /// stub calls the evaluate function it is given with the start value, the end value and the
    /// progress.
    /// </summary>
    public class TweenerCore<T1, T2, TPlugOptions> : Tweener where TPlugOptions : struct, IPlugOptions
    {
        public T1 startValue;
        public T2 endValue;
        public DOGetter<T1> getter;
        public DOSetter<T1> setter;

        private readonly Func<T1, T2, float, T1> evaluate;
        internal Action onStartup;

        internal TweenerCore(object target, DOGetter<T1> getter, DOSetter<T1> setter, T2 endValue, float duration, Func<T1, T2, float, T1> evaluate)
        {
            this.target = target;
            this.getter = getter;
            this.setter = setter;
            this.endValue = endValue;
            this.duration = duration;
            this.evaluate = evaluate;
            TweenManager.Add(this);
        }

        internal override void Startup()
        {
            startValue = getter();
            onStartup?.Invoke();
        }

        internal override void Apply(float progress, float easedTime)
        {
            setter(evaluate(startValue, endValue, progress));
        }
    }
}

namespace DG.Tweening.Plugins.Options
{
    public interface IPlugOptions { }

    public struct FloatOptions : IPlugOptions { }

    public struct VectorOptions : IPlugOptions { }

    public struct ColorOptions : IPlugOptions { }

    public struct QuaternionOptions : IPlugOptions { }
}
