// Stand-in for DOTween's sprite and UI shortcut modules (SpriteRenderer, Image, Text, CanvasGroup, RectTransform).
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class DOTweenModuleSprite
    {
        public static TweenerCore<Color, Color, ColorOptions> DOColor(this SpriteRenderer target, Color endValue, float duration)
        {
            return DOTweenModuleUI.Colour(target, () => target.color, c => target.color = c, endValue, duration);
        }

        public static TweenerCore<Color, Color, ColorOptions> DOFade(this SpriteRenderer target, float endValue, float duration)
        {
            return DOTweenModuleUI.Alpha(target, () => target.color, c => target.color = c, endValue, duration);
        }

        /// <summary>Adds its change to the current colour step by step, so several blendable tweens combine.</summary>
        public static Tweener DOBlendableColor(this SpriteRenderer target, Color endValue, float duration)
        {
            Color applied = new Color(0f, 0f, 0f, 0f);
            Color change = new Color(0f, 0f, 0f, 0f);
            TweenerCore<Color, Color, ColorOptions> t = new TweenerCore<Color, Color, ColorOptions>(target,
                () => new Color(0f, 0f, 0f, 0f),
                c =>
                {
                    target.color = target.color + (c - applied);
                    applied = c;
                },
                endValue, duration, (s, e, p) => change * p);
            t.onStartup = () =>
            {
                applied = new Color(0f, 0f, 0f, 0f);
                // The change is measured from the sprite's colour when onStartup runs, whereas
                // DOTween's DOBlendableColor measures it from the colour at the moment of the
                // call, so if the colour changes between the call and the start, the end colour
                // differs from DOTween's.
                change = endValue - target.color;
            };
            return t;
        }
    }

    public static class DOTweenModuleUI
    {
        public static TweenerCore<Color, Color, ColorOptions> DOColor(this Image target, Color endValue, float duration)
        {
            return Colour(target, () => target.color, c => target.color = c, endValue, duration);
        }

        public static TweenerCore<Color, Color, ColorOptions> DOFade(this Image target, float endValue, float duration)
        {
            return Alpha(target, () => target.color, c => target.color = c, endValue, duration);
        }

        public static TweenerCore<float, float, FloatOptions> DOFillAmount(this Image target, float endValue, float duration)
        {
            if (endValue > 1f) endValue = 1f;
            else if (endValue < 0f) endValue = 0f;
            return new TweenerCore<float, float, FloatOptions>(target, () => target.fillAmount, v => target.fillAmount = v, endValue, duration,
                (s, e, p) => s + (e - s) * p);
        }

        public static TweenerCore<Color, Color, ColorOptions> DOFade(this Text target, float endValue, float duration)
        {
            return Alpha(target, () => target.color, c => target.color = c, endValue, duration);
        }

        public static TweenerCore<float, float, FloatOptions> DOFade(this CanvasGroup target, float endValue, float duration)
        {
            return new TweenerCore<float, float, FloatOptions>(target, () => target.alpha, v => target.alpha = v, endValue, duration,
                (s, e, p) => s + (e - s) * p);
        }

        public static TweenerCore<Vector2, Vector2, VectorOptions> DOAnchorPosX(this RectTransform target, float endValue, float duration, bool snapping = false)
        {
            return new TweenerCore<Vector2, Vector2, VectorOptions>(target, () => target.anchoredPosition,
                v =>
                {
                    Vector2 current = target.anchoredPosition;
                    current.x = v.x;
                    target.anchoredPosition = current;
                },
                new Vector2(endValue, 0f), duration,
                (s, e, p) => new Vector2(ShortcutExtensions.Snap(s.x + (e.x - s.x) * p, snapping), s.y));
        }

        public static TweenerCore<Vector2, Vector2, VectorOptions> DOAnchorPosY(this RectTransform target, float endValue, float duration, bool snapping = false)
        {
            return new TweenerCore<Vector2, Vector2, VectorOptions>(target, () => target.anchoredPosition,
                v =>
                {
                    Vector2 current = target.anchoredPosition;
                    current.y = v.y;
                    target.anchoredPosition = current;
                },
                new Vector2(0f, endValue), duration,
                (s, e, p) => new Vector2(s.x, ShortcutExtensions.Snap(s.y + (e.y - s.y) * p, snapping)));
        }

        internal static TweenerCore<Color, Color, ColorOptions> Colour(object target, DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration)
        {
            return new TweenerCore<Color, Color, ColorOptions>(target, getter, setter, endValue, duration,
                (s, e, p) => new Color(s.r + (e.r - s.r) * p, s.g + (e.g - s.g) * p, s.b + (e.b - s.b) * p, s.a + (e.a - s.a) * p));
        }

        /// <summary>Tweens the alpha alone and writes only the alpha, keeping the current colour.</summary>
        internal static TweenerCore<Color, Color, ColorOptions> Alpha(object target, DOGetter<Color> getter, DOSetter<Color> setter, float endValue, float duration)
        {
            return new TweenerCore<Color, Color, ColorOptions>(target, getter,
                c =>
                {
                    Color current = getter();
                    current.a = c.a;
                    setter(current);
                },
                new Color(0f, 0f, 0f, endValue), duration,
                (s, e, p) => new Color(s.r, s.g, s.b, s.a + (e.a - s.a) * p));
        }
    }
}
