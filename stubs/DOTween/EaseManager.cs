// Stand-in for DOTween's ease evaluation: the standard easing curves over a 0..1 time.
using System;

namespace DG.Tweening.Core.Easing
{
    internal static class EaseManager
    {
        /// <summary>
        /// The Back curves always use this overshoot, which is DOTween's default. DOTween lets each
        /// tween set its own overshoot, and its own amplitude and period for the Elastic curves,
        /// but Evaluate here takes no argument for either.
        /// </summary>
        private const double BackS = 1.70158;

        public static float Evaluate(Ease ease, float t)
        {
            double x = t;
            double r;
            switch (ease)
            {
                case Ease.Linear: r = x; break;
                case Ease.InSine: r = 1 - Math.Cos(x * Math.PI / 2); break;
                case Ease.OutSine: r = Math.Sin(x * Math.PI / 2); break;
                case Ease.InOutSine: r = -(Math.Cos(Math.PI * x) - 1) / 2; break;
                case Ease.InQuad: r = In(x, 2); break;
                case Ease.OutQuad: r = Out(x, 2); break;
                case Ease.InOutQuad: r = InOut(x, 2); break;
                case Ease.InCubic: r = In(x, 3); break;
                case Ease.OutCubic: r = Out(x, 3); break;
                case Ease.InOutCubic: r = InOut(x, 3); break;
                case Ease.InQuart: r = In(x, 4); break;
                case Ease.OutQuart: r = Out(x, 4); break;
                case Ease.InOutQuart: r = InOut(x, 4); break;
                case Ease.InQuint: r = In(x, 5); break;
                case Ease.OutQuint: r = Out(x, 5); break;
                case Ease.InOutQuint: r = InOut(x, 5); break;
                case Ease.InExpo: r = x <= 0 ? 0 : Math.Pow(2, 10 * x - 10); break;
                case Ease.OutExpo: r = x >= 1 ? 1 : 1 - Math.Pow(2, -10 * x); break;
                case Ease.InOutExpo:
                    r = x <= 0 ? 0 : x >= 1 ? 1 : x < 0.5 ? Math.Pow(2, 20 * x - 10) / 2 : (2 - Math.Pow(2, -20 * x + 10)) / 2;
                    break;
                case Ease.InCirc: r = 1 - Math.Sqrt(1 - x * x); break;
                case Ease.OutCirc: r = Math.Sqrt(1 - (x - 1) * (x - 1)); break;
                case Ease.InOutCirc:
                    r = x < 0.5 ? (1 - Math.Sqrt(1 - 4 * x * x)) / 2 : (Math.Sqrt(1 - Math.Pow(-2 * x + 2, 2)) + 1) / 2;
                    break;
                case Ease.InElastic:
                    r = x <= 0 ? 0 : x >= 1 ? 1 : -Math.Pow(2, 10 * x - 10) * Math.Sin((10 * x - 10.75) * (2 * Math.PI / 3));
                    break;
                case Ease.OutElastic:
                    r = x <= 0 ? 0 : x >= 1 ? 1 : Math.Pow(2, -10 * x) * Math.Sin((10 * x - 0.75) * (2 * Math.PI / 3)) + 1;
                    break;
                case Ease.InOutElastic:
                    r = x <= 0 ? 0 : x >= 1 ? 1 : x < 0.5
                        ? -(Math.Pow(2, 20 * x - 10) * Math.Sin((20 * x - 11.125) * (2 * Math.PI / 4.5))) / 2
                        : Math.Pow(2, -20 * x + 10) * Math.Sin((20 * x - 11.125) * (2 * Math.PI / 4.5)) / 2 + 1;
                    break;
                case Ease.InBack: r = (BackS + 1) * x * x * x - BackS * x * x; break;
                case Ease.OutBack: r = 1 + (BackS + 1) * Math.Pow(x - 1, 3) + BackS * Math.Pow(x - 1, 2); break;
                case Ease.InOutBack:
                    {
                        double s = BackS * 1.525;
                        r = x < 0.5
                            ? Math.Pow(2 * x, 2) * ((s + 1) * 2 * x - s) / 2
                            : (Math.Pow(2 * x - 2, 2) * ((s + 1) * (x * 2 - 2) + s) + 2) / 2;
                        break;
                    }
                case Ease.InBounce: r = 1 - OutBounce(1 - x); break;
                case Ease.OutBounce: r = OutBounce(x); break;
                case Ease.InOutBounce: r = x < 0.5 ? (1 - OutBounce(1 - 2 * x)) / 2 : (1 + OutBounce(2 * x - 1)) / 2; break;
                default: r = Out(x, 2); break; // Unset: the default ease, OutQuad
            }
            return (float)r;
        }

        private static double In(double x, int p) { return Math.Pow(x, p); }

        private static double Out(double x, int p) { return 1 - Math.Pow(1 - x, p); }

        private static double InOut(double x, int p)
        {
            return x < 0.5 ? Math.Pow(2, p - 1) * Math.Pow(x, p) : 1 - Math.Pow(-2 * x + 2, p) / 2;
        }

        private static double OutBounce(double x)
        {
            const double n = 7.5625, d = 2.75;
            if (x < 1 / d) return n * x * x;
            if (x < 2 / d) { x -= 1.5 / d; return n * x * x + 0.75; }
            if (x < 2.5 / d) { x -= 2.25 / d; return n * x * x + 0.9375; }
            x -= 2.625 / d;
            return n * x * x + 0.984375;
        }
    }
}
