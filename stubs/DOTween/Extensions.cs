// Stand-in for DOTween's TweenSettingsExtensions, TweenExtensions, ShortcutExtensions and the DOTween class.
using DG.Tweening.Core;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t.ease = ease;
            return t;
        }

        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            t.loops = loops;
            t.loopType = loopType;
            return t;
        }

        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween
        {
            t.isIndependentUpdate = isIndependentUpdate;
            return t;
        }

        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            t.delay = delay;
            return t;
        }

        // Kill the tween when the GameObject is destroyed (LinkBehaviour.KillOnDestroy).
        public static T SetLink<T>(this T t, GameObject gameObject) where T : Tween
        {
            // The stub only stores the link. It checks the link when the tween next steps, and
            // once the GameObject is gone it kills the tween without firing OnComplete. DOTween
            // instead kills the tween as the linked GameObject is destroyed.
            t.linkedGameObject = gameObject;
            t.hasLink = true;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onComplete = action;
            return t;
        }
    }

    public static class TweenExtensions
    {
        public static bool IsActive(this Tween t)
        {
            return t != null && t.active;
        }

        public static void Kill(this Tween t, bool complete = false)
        {
            if (t == null || !t.active)
            {
                return;
            }
            if (complete)
            {
                t.DoComplete();
            }
            t.active = false;
            TweenManager.Remove(t);
        }
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
        {
            float from = 0f;
            return TweenManager.Add(new Tweener(target, duration,
                () => from = target.alpha,
                p => target.alpha = from + (endValue - from) * p));
        }

        public static Tweener DOFade(this Graphic target, float endValue, float duration)
        {
            float from = 0f;
            return TweenManager.Add(new Tweener(target, duration,
                () => from = target.color.a,
                p =>
                {
                    Color c = target.color;
                    c.a = from + (endValue - from) * p;
                    target.color = c;
                }));
        }

        public static Tweener DOScale(this Transform target, float endValue, float duration)
        {
            Vector3 from = Vector3.zero;
            Vector3 to = new Vector3(endValue, endValue, endValue);
            return TweenManager.Add(new Tweener(target, duration,
                () => from = target.localScale,
                p => target.localScale = from + (to - from) * p));
        }

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            Vector3 from = Vector3.zero;
            return TweenManager.Add(new Tweener(target, duration,
                () => from = target.localPosition,
                p =>
                {
                    Vector3 v = from + (endValue - from) * p;
                    if (snapping)
                    {
                        v = new Vector3(Mathf.Round(v.x), Mathf.Round(v.y), Mathf.Round(v.z));
                    }
                    target.localPosition = v;
                }));
        }

        // Shakes the scale around its start: vibrato oscillations, decaying to the start value at the end.
        public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
        {
            Vector3 from = Vector3.zero;
            float swings = Mathf.Max(1, vibrato);
            return TweenManager.Add(new Tweener(target, duration,
                () => from = target.localScale,
                p =>
                {
                    // DOTween's own punch tweens the value along a precomputed array of points.
                    // This stub instead applies a sine wave whose amplitude falls linearly to
                    // zero, with negative swings scaled by elasticity. It always forces
                    // Ease.Linear, so the shape of the shake is not the same as DOTween's.
                    float wave = Mathf.Sin(p * Mathf.PI * swings);
                    if (wave < 0f)
                    {
                        wave *= Mathf.Clamp01(elasticity);
                    }
                    target.localScale = from + punch * (wave * (1f - p));
                })).SetEase(Ease.Linear);
        }

        public static int DOKill(this Component target, bool complete = false)
        {
            return TweenManager.KillByTarget(target, complete);
        }
    }

    public static class DOTween
    {
        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            float from = 0f;
            return TweenManager.Add(new Tweener(null, duration,
                () => from = getter(),
                p => setter(from + (endValue - from) * p)));
        }
    }
}
