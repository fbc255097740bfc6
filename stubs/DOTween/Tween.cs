// Stand-in for DOTween's Tween/Tweener: a tween that interpolates over frame time and then fires OnComplete.
using System;
using UnityEngine;

namespace DG.Tweening
{
    public abstract class Tween
    {
        internal object target;
        internal float duration;
        internal float delay;
        /// <summary>
        /// Fixed at OutQuad here. DOTween takes the starting ease from its configurable
        /// DOTween.defaultEaseType, which is OutQuad unless changed.
        /// </summary>
        internal Ease ease = Ease.OutQuad;
        internal int loops = 1;
        internal LoopType loopType = LoopType.Restart;
        internal bool isIndependentUpdate;
        internal GameObject linkedGameObject;
        internal bool hasLink;
        internal TweenCallback onComplete;

        internal bool active = true;
        private bool started;
        private float delayElapsed;
        private float elapsed;
        private int completedLoops;

        // Captures the start values when the tween starts (first update after the delay), as DOTween does.
        protected abstract void Startup();

        // Applies the eased position (0..1 within a loop).
        protected abstract void Apply(float easedPosition);

        // Advances one frame; returns false once the tween is complete or killed.
        internal bool Step(float dt)
        {
            if (!active)
            {
                return false;
            }
            if (hasLink && linkedGameObject == null)
            {
                active = false;
                return false;
            }
            if (target is UnityEngine.Object uo && uo == null)
            {
                // Like DOTween's safe mode: a tween whose target was destroyed is killed.
                active = false;
                return false;
            }

            if (delayElapsed < delay)
            {
                delayElapsed += dt;
                if (delayElapsed < delay)
                {
                    return true;
                }
                dt = delayElapsed - delay;
            }

            if (!started)
            {
                started = true;
                Startup();
            }

            elapsed += dt;
            if (duration <= 0f)
            {
                if (loops < 0)
                {
                    ApplyLoopPosition(1f, completedLoops);
                    return true;
                }
                DoComplete();
                return false;
            }

            while (elapsed >= duration)
            {
                if (loops >= 0 && completedLoops + 1 >= Math.Max(loops, 1))
                {
                    DoComplete();
                    return false;
                }
                elapsed -= duration;
                completedLoops++;
            }
            ApplyLoopPosition(elapsed / duration, completedLoops);
            return true;
        }

        private void ApplyLoopPosition(float t, int loopIndex)
        {
            if (loopType == LoopType.Yoyo && (loopIndex % 2) == 1)
            {
                t = 1f - t;
            }
            Apply(Easing.Evaluate(ease, t));
        }

        // Jumps to the end of the last loop, stops, then fires OnComplete.
        internal void DoComplete()
        {
            if (!active)
            {
                return;
            }
            if (!started)
            {
                started = true;
                Startup();
            }
            int lastLoop = loops < 0 ? completedLoops : Math.Max(loops, 1) - 1;
            ApplyLoopPosition(1f, lastLoop);
            active = false;
            onComplete?.Invoke();
        }
    }

    public class Tweener : Tween
    {
        private readonly Action startup;
        private readonly Action<float> apply;

        internal Tweener(object target, float duration, Action startup, Action<float> apply)
        {
            this.target = target;
            this.duration = duration;
            this.startup = startup;
            this.apply = apply;
        }

        protected override void Startup()
        {
            startup?.Invoke();
        }

        protected override void Apply(float easedPosition)
        {
            apply(easedPosition);
        }
    }

    internal static class Easing
    {
        public static float Evaluate(Ease ease, float t)
        {
            t = Mathf.Clamp01(t);
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.InSine: return 1f - Mathf.Cos(t * Mathf.PI * 0.5f);
                case Ease.OutSine: return Mathf.Sin(t * Mathf.PI * 0.5f);
                case Ease.InOutSine: return -0.5f * (Mathf.Cos(Mathf.PI * t) - 1f);
                case Ease.InQuad: return t * t;
                case Ease.InOutQuad: return t < 0.5f ? 2f * t * t : 1f - 2f * (1f - t) * (1f - t);
                case Ease.InCubic: return t * t * t;
                case Ease.OutCubic: return 1f - (1f - t) * (1f - t) * (1f - t);
                case Ease.InOutCubic: return t < 0.5f ? 4f * t * t * t : 1f - 4f * (1f - t) * (1f - t) * (1f - t);
                default: return 1f - (1f - t) * (1f - t); // OutQuad (DOTween's default) and Unset
            }
        }
    }
}
