// Stand-in for DOTween's shortcut extensions on Transform, Camera and Component (the ones the game calls).
using System;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        public static TweenerCore<Vector3, Vector3, VectorOptions> DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            return Vector(target, () => target.position, v => target.position = v, endValue, duration, snapping);
        }

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOMoveX(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return Axis(target, () => target.position, v => target.position = v, 0, endValue, duration, snapping);
        }

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOMoveY(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return Axis(target, () => target.position, v => target.position = v, 1, endValue, duration, snapping);
        }

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            return Vector(target, () => target.localPosition, v => target.localPosition = v, endValue, duration, snapping);
        }

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMoveX(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return Axis(target, () => target.localPosition, v => target.localPosition = v, 0, endValue, duration, snapping);
        }

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return Axis(target, () => target.localPosition, v => target.localPosition = v, 1, endValue, duration, snapping);
        }

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return Vector(target, () => target.localScale, v => target.localScale = v, endValue, duration, false);
        }

        /// <summary>Rotates to endValue (Euler angles): Fast by the shortest way, FastBeyond360 through every degree,
        /// the AxisAdd modes by adding endValue to the start rotation on local or world axes.</summary>
        public static TweenerCore<Quaternion, Vector3, QuaternionOptions> DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            return new TweenerCore<Quaternion, Vector3, QuaternionOptions>(target, () => target.rotation, q => target.rotation = q, endValue, duration,
                (start, end, p) =>
                {
                    Vector3 from = start.eulerAngles;
                    switch (mode)
                    {
                        case RotateMode.FastBeyond360:
                            return Quaternion.Euler(from + (end - from) * p);
                        case RotateMode.LocalAxisAdd:
                            return start * Quaternion.Euler(end * p);
                        case RotateMode.WorldAxisAdd:
                            return Quaternion.Euler(end * p) * start;
                        default:
                            Vector3 change = new Vector3(Shortest(end.x - from.x), Shortest(end.y - from.y), Shortest(end.z - from.z));
                            return Quaternion.Euler(from + change * p);
                    }
                });
        }

        public static Sequence DOJump(this Transform target, Vector3 endValue, float jumpPower, int numJumps, float duration, bool snapping = false)
        {
            Vector3 start = Vector3.zero;
            return new Sequence(target, duration, () => start = target.position,
                (p, eased) => target.position = Jump(start, endValue, jumpPower, numJumps, p, snapping));
        }

        public static Sequence DOLocalJump(this Transform target, Vector3 endValue, float jumpPower, int numJumps, float duration, bool snapping = false)
        {
            Vector3 start = Vector3.zero;
            return new Sequence(target, duration, () => start = target.localPosition,
                (p, eased) => target.localPosition = Jump(start, endValue, jumpPower, numJumps, p, snapping));
        }

        public static TweenerCore<float, float, FloatOptions> DOOrthoSize(this Camera target, float endValue, float duration)
        {
            return new TweenerCore<float, float, FloatOptions>(target, () => target.orthographicSize, v => target.orthographicSize = v, endValue, duration,
                (s, e, p) => s + (e - s) * p);
        }

        public static int DOKill(this Component target, bool complete = false)
        {
            return DOTween.Kill(target, complete);
        }

        internal static TweenerCore<Vector3, Vector3, VectorOptions> Vector(object target, DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration, bool snapping)
        {
            return new TweenerCore<Vector3, Vector3, VectorOptions>(target, getter, setter, endValue, duration,
                (s, e, p) => new Vector3(Snap(s.x + (e.x - s.x) * p, snapping), Snap(s.y + (e.y - s.y) * p, snapping), Snap(s.z + (e.z - s.z) * p, snapping)));
        }

        /// <summary>Tweens one axis (0 = x, 1 = y) and writes only that axis, so tweens on other axes run alongside.</summary>
        internal static TweenerCore<Vector3, Vector3, VectorOptions> Axis(object target, DOGetter<Vector3> getter, DOSetter<Vector3> setter, int axis, float endValue, float duration, bool snapping)
        {
            Vector3 end = axis == 0 ? new Vector3(endValue, 0f, 0f) : new Vector3(0f, endValue, 0f);
            return new TweenerCore<Vector3, Vector3, VectorOptions>(target, getter,
                v =>
                {
                    Vector3 current = getter();
                    if (axis == 0) current.x = v.x; else current.y = v.y;
                    setter(current);
                },
                end, duration,
                (s, e, p) => axis == 0
                    ? new Vector3(Snap(s.x + (e.x - s.x) * p, snapping), s.y, s.z)
                    : new Vector3(s.x, Snap(s.y + (e.y - s.y) * p, snapping), s.z));
        }

        internal static float Snap(float value, bool snapping)
        {
            return snapping ? (float)Math.Round(value) : value;
        }

        private static float Shortest(float degrees)
        {
            degrees %= 360f;
            if (degrees > 180f) degrees -= 360f;
            if (degrees < -180f) degrees += 360f;
            return degrees;
        }

        /// <summary>Moves in a line from start to end while hopping numJumps parabolas of height jumpPower.</summary>
        private static Vector3 Jump(Vector3 start, Vector3 end, float jumpPower, int numJumps, float p, bool snapping)
        {
            if (numJumps < 1) numJumps = 1;
            float s = p * numJumps;
            s -= (float)Math.Floor(s);
            Vector3 v = start + (end - start) * p;
            v.y += jumpPower * 4f * s * (1f - s);
            return new Vector3(Snap(v.x, snapping), Snap(v.y, snapping), Snap(v.z, snapping));
        }
    }
}
