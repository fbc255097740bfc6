/*
 * Animates UI alpha, anchored position and local scale over time by running coroutines on a
 * caller-supplied MonoBehaviour. A static dictionary keyed by target instance id and property name
 * holds at most one handle per key, and starting a tween on an occupied key kills the older one
 * first. Each public starter registers a handle, stores a CompleteNow closure and starts a wrapper
 * coroutine. The wrapper waits out the delay, runs a loop driver that plays one or more eased
 * passes, then marks the handle completed, unregisters it and calls onComplete. Kill, on a handle
 * or through the static method, stops the coroutine and unregisters the handle; only
 * Handle.Kill(true) can snap the target to its final value.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace CommonLib.Animator
{
    public static class SimpleTween
    {
        /// <summary>
        /// Keys look like "42:Transform.localScale" (instance id, colon, property key). Unregister
        /// removes an entry only while it still maps to the same handle, so a superseded handle
        /// cannot evict its replacement.
        /// </summary>
        private static readonly Dictionary<string, Handle> ActiveTweens = new Dictionary<string, Handle>();

        /// <summary>
        /// Each value selects a curve in EvaluateEase. The Back variants return values outside
        /// 0..1, so the animated property overshoots its endpoints.
        /// </summary>
        public enum SimpleTweenEase
        {
            Linear,
            InQuad,
            OutQuad,
            InOutQuad,
            InCubic,
            OutCubic,
            InOutCubic,
            InSine,
            OutSine,
            InOutSine,
            InBack,
            OutBack,
            InOutBack,
        }

        /// <summary>
        /// None plays one pass. Restart repeats from→to passes. Yoyo plays from→to and then to→from
        /// for each loop, so one loop lasts twice the duration.
        /// </summary>
        public enum SimpleTweenLoopType
        {
            None,
            Restart,
            Yoyo,
        }

        /// <summary>
        /// Handed back to callers so they can test or stop a tween; only this class sets its
        /// fields.
        /// </summary>
        public sealed class Handle
        {
            internal MonoBehaviour Owner;
            internal Coroutine Coroutine;
            /// <summary>
            /// TargetId and PropertyKey are kept so Unregister can rebuild the dictionary key
            /// without holding the target object; the format must match MakeKey.
            /// </summary>
            internal int TargetId;
            internal string PropertyKey;

            /// <summary>
            /// Every coroutine stage checks IsKilled each frame, so setting it stops the tween at
            /// the next check even when StopCoroutine could not run.
            /// </summary>
            internal bool IsKilled;
            internal bool IsCompleted;
            /// <summary>
            /// Set by each public starter to write the final value and invoke onComplete; only
            /// Kill(true) calls it.
            /// </summary>
            internal Action CompleteNow;

            /// <summary>
            /// Coroutine is assigned only after StartCoroutine returns, so a handle whose coroutine
            /// was never stored reports not playing.
            /// </summary>
            public bool IsPlaying => !IsKilled && !IsCompleted && Coroutine != null;

            /// <summary>
            /// IsKilled is set before anything else, so a repeated or re-entrant call returns at
            /// once. A second Kill(true) on a killed handle therefore does nothing.
            /// </summary>
            public void Kill(bool complete = false)
            {
                if (IsKilled) return;
                IsKilled = true;

                if (Coroutine != null && Owner != null)
                {
                    // Any exception from StopCoroutine is discarded so that unregistering and
                    // completion still run.
                    try { Owner.StopCoroutine(Coroutine); }
                    catch { }
                }

                Unregister(this);
                Coroutine = null;
                Owner = null;
                // CompleteNow is skipped once the tween has finished on its own, so onComplete is
                // never invoked twice. Example: Kill(true) halfway through a fade to 0 sets alpha
                // to 0 and fires onComplete once.
                if (complete && !IsCompleted) CompleteNow?.Invoke();
                CompleteNow = null;
            }
        }

        /// <summary>
        /// A null target gives id 0. Example: instance id 42 with "CanvasGroup.alpha" gives
        /// "42:CanvasGroup.alpha".
        /// </summary>
        private static string MakeKey(UnityEngine.Object target, string propertyKey)
        {
            int targetId = target != null ? target.GetInstanceID() : 0;
            return $"{targetId}:{propertyKey}";
        }

        /// <summary>
        /// Throws on null or empty arguments, whereas the public starters check owner and target
        /// themselves and return null instead.
        /// </summary>
        private static Handle Register(MonoBehaviour owner, UnityEngine.Object target, string propertyKey)
        {
            if (owner == null) throw new ArgumentNullException(nameof(owner));
            if (target == null) throw new ArgumentNullException(nameof(target));
            if (string.IsNullOrEmpty(propertyKey)) throw new ArgumentNullException(nameof(propertyKey));

            string key = MakeKey(target, propertyKey);
            if (ActiveTweens.TryGetValue(key, out Handle existing))
            {
                existing.Kill(false);
            }

            var handle = new Handle
            {
                Owner = owner,
                TargetId = target.GetInstanceID(),
                PropertyKey = propertyKey,
                IsKilled = false,
                IsCompleted = false
            };

            ActiveTweens[key] = handle;
            return handle;
        }

        /// <summary>
        /// Checking identity keeps a stale handle from removing the entry of a newer tween on the
        /// same key.
        /// </summary>
        internal static void Unregister(Handle handle)
        {
            if (handle == null) return;

            string key = $"{handle.TargetId}:{handle.PropertyKey}";
            if (ActiveTweens.TryGetValue(key, out var existing) && existing == handle)
            {
                ActiveTweens.Remove(key);
            }
        }

        /// <summary>
        /// With a null or empty propertyKey, every tween on the target is stopped; otherwise only
        /// the tween on that one property. Tweens stopped this way never complete.
        /// </summary>
        public static void Kill(UnityEngine.Object target, string propertyKey = null)
        {
            if (target == null) return;

            if (string.IsNullOrEmpty(propertyKey))
            {
                int targetId = target.GetInstanceID();
                // Keys are collected first because Handle.Kill calls Unregister, which would
                // change the dictionary while it is being enumerated.
                var keysToRemove = new List<string>();

                foreach (var kv in ActiveTweens)
                {
                    if (kv.Value == null) continue;
                    if (kv.Value.TargetId != targetId) continue;

                    keysToRemove.Add(kv.Key);
                }

                for (int i = 0; i < keysToRemove.Count; i++)
                {
                    if (ActiveTweens.TryGetValue(keysToRemove[i], out var existing))
                    {
                        existing.Kill(false);
                    }
                    // Remove clears the key even when Kill returned early for an already-killed
                    // handle.
                    ActiveTweens.Remove(keysToRemove[i]);
                }
            }
            else
            {
                string key = MakeKey(target, propertyKey);
                if (ActiveTweens.TryGetValue(key, out var existing))
                {
                    existing.Kill(false);
                }
            }
        }

        /// <summary>
        /// Tweens CanvasGroup.alpha from its value at call time to endValue. Returns null when
        /// owner or target is null, and otherwise a handle registered under "CanvasGroup.alpha".
        /// </summary>
        public static Handle FadeCanvasGroup(
            MonoBehaviour owner,
            CanvasGroup target,
            float endValue,
            float duration,
            SimpleTweenEase ease = SimpleTweenEase.OutQuad,
            bool useUnscaledTime = true,
            float delay = 0f,
            SimpleTweenLoopType loopType = SimpleTweenLoopType.None,
            int loops = 1,
            Action onComplete = null)
        {
            if (owner == null || target == null)
            {
                return null;
            }

            var handle = Register(owner, target, "CanvasGroup.alpha");
            // A Yoyo tween ends where it began, so a snap to completion uses the starting alpha.
            // Example: alpha 1, endValue 0, Yoyo gives finalAlpha 1.
            float finalAlpha = loopType == SimpleTweenLoopType.Yoyo ? target.alpha : endValue;
            handle.CompleteNow = () => { if (target != null) target.alpha = finalAlpha; onComplete?.Invoke(); };
            // The tween runs as a coroutine of owner, so it advances only while owner can run
            // coroutines.
            handle.Coroutine = owner.StartCoroutine(CoFadeCanvasGroup(handle, target, target.alpha, endValue, duration, ease, useUnscaledTime, delay, loopType, loops, onComplete));
            return handle;
        }

        /// <summary>
        /// Tweens only the alpha channel of Graphic.color; the RGB channels are read back from the
        /// current color on every write.
        /// </summary>
        public static Handle FadeGraphic(
            MonoBehaviour owner,
            Graphic target,
            float endAlpha,
            float duration,
            SimpleTweenEase ease = SimpleTweenEase.OutQuad,
            bool useUnscaledTime = true,
            float delay = 0f,
            SimpleTweenLoopType loopType = SimpleTweenLoopType.None,
            int loops = 1,
            Action onComplete = null)
        {
            if (owner == null || target == null)
            {
                return null;
            }

            var handle = Register(owner, target, "Graphic.alpha");
            // With Yoyo, the snap target is the starting alpha, as in FadeCanvasGroup.
            float finalAlpha = loopType == SimpleTweenLoopType.Yoyo ? target.color.a : endAlpha;
            handle.CompleteNow = () => { if (target != null) { Color c = target.color; c.a = finalAlpha; target.color = c; } onComplete?.Invoke(); };
            handle.Coroutine = owner.StartCoroutine(CoFadeGraphic(handle, target, target.color.a, endAlpha, duration, ease, useUnscaledTime, delay, loopType, loops, onComplete));
            return handle;
        }

        /// <summary>
        /// A full-position tween and a Y-only tween both write anchoredPosition under different
        /// keys. Each starter kills the other key first so that two coroutines never write the same
        /// property.
        /// </summary>
        public static Handle MoveAnchor(
            MonoBehaviour owner,
            RectTransform target,
            Vector2 endValue,
            float duration,
            SimpleTweenEase ease = SimpleTweenEase.OutQuad,
            bool useUnscaledTime = true,
            float delay = 0f,
            SimpleTweenLoopType loopType = SimpleTweenLoopType.None,
            int loops = 1,
            Action onComplete = null)
        {
            if (owner == null || target == null)
            {
                return null;
            }

            Kill(target, "RectTransform.anchoredPositionY");
            var handle = Register(owner, target, "RectTransform.anchoredPosition");
            // With Yoyo, the snap target is the starting position.
            Vector2 finalPos = loopType == SimpleTweenLoopType.Yoyo ? target.anchoredPosition : endValue;
            handle.CompleteNow = () => { if (target != null) target.anchoredPosition = finalPos; onComplete?.Invoke(); };
            handle.Coroutine = owner.StartCoroutine(CoMoveAnchor(handle, target, target.anchoredPosition, endValue, duration, ease, useUnscaledTime, delay, loopType, loops, onComplete));
            return handle;
        }

        /// <summary>
        /// Builds a full Vector2 target that keeps the current x. Example: position (10, 0) with
        /// endValueY 50 tweens from (10, 0) to (10, 50). Because x is written every frame, changes
        /// to x made by other code during the tween are overwritten.
        /// </summary>
        public static Handle MoveAnchorY(
            MonoBehaviour owner,
            RectTransform target,
            float endValueY,
            float duration,
            SimpleTweenEase ease = SimpleTweenEase.OutQuad,
            bool useUnscaledTime = true,
            float delay = 0f,
            SimpleTweenLoopType loopType = SimpleTweenLoopType.None,
            int loops = 1,
            Action onComplete = null)
        {
            if (owner == null || target == null)
            {
                return null;
            }

            Vector2 endValue = target.anchoredPosition;
            endValue.y = endValueY;

            // This is the mirror of the kill in MoveAnchor.
            Kill(target, "RectTransform.anchoredPosition");
            var handle = Register(owner, target, "RectTransform.anchoredPositionY");
            Vector2 finalPos = loopType == SimpleTweenLoopType.Yoyo ? target.anchoredPosition : endValue;
            handle.CompleteNow = () => { if (target != null) target.anchoredPosition = finalPos; onComplete?.Invoke(); };
            handle.Coroutine = owner.StartCoroutine(CoMoveAnchor(handle, target, target.anchoredPosition, endValue, duration, ease, useUnscaledTime, delay, loopType, loops, onComplete));
            return handle;
        }

        /// <summary>
        /// Tweens Transform.localScale toward endValue, registered under "Transform.localScale".
        /// </summary>
        public static Handle Scale(
            MonoBehaviour owner,
            Transform target,
            Vector3 endValue,
            float duration,
            SimpleTweenEase ease = SimpleTweenEase.OutQuad,
            bool useUnscaledTime = true,
            float delay = 0f,
            SimpleTweenLoopType loopType = SimpleTweenLoopType.None,
            int loops = 1,
            Action onComplete = null)
        {
            if (owner == null || target == null)
            {
                return null;
            }

            var handle = Register(owner, target, "Transform.localScale");
            Vector3 finalScale = loopType == SimpleTweenLoopType.Yoyo ? target.localScale : endValue;
            handle.CompleteNow = () => { if (target != null) target.localScale = finalScale; onComplete?.Invoke(); };
            handle.Coroutine = owner.StartCoroutine(CoScale(handle, target, target.localScale, endValue, duration, ease, useUnscaledTime, delay, loopType, loops, onComplete));
            return handle;
        }

        /// <summary>
        /// The target is checked after the delay because it may have been destroyed in the
        /// meantime. If the tween is killed or the target is gone, the coroutine exits without
        /// marking completion or calling onComplete.
        /// </summary>
        private static IEnumerator CoFadeCanvasGroup(
            Handle handle,
            CanvasGroup target,
            float from,
            float to,
            float duration,
            SimpleTweenEase ease,
            bool useUnscaledTime,
            float delay,
            SimpleTweenLoopType loopType,
            int loops,
            Action onComplete)
        {
            yield return CoDelay(handle, delay, useUnscaledTime);
            if (handle == null || handle.IsKilled || target == null)
            {
                yield break;
            }

            yield return CoTweenFloat(handle, from, to, duration, ease, useUnscaledTime, value => target.alpha = value, loopType, loops);

            if (handle == null || handle.IsKilled)
            {
                yield break;
            }

            // IsCompleted is set before onComplete runs, so a Kill(true) called from inside
            // onComplete cannot call CompleteNow again. Unregistering first lets onComplete start
            // a new tween on the same property with an empty slot.
            handle.IsCompleted = true;
            Unregister(handle);
            onComplete?.Invoke();
        }

        private static IEnumerator CoFadeGraphic(
            Handle handle,
            Graphic target,
            float from,
            float to,
            float duration,
            SimpleTweenEase ease,
            bool useUnscaledTime,
            float delay,
            SimpleTweenLoopType loopType,
            int loops,
            Action onComplete)
        {
            yield return CoDelay(handle, delay, useUnscaledTime);
            if (handle == null || handle.IsKilled || target == null)
            {
                yield break;
            }

            Color baseColor = target.color;

            yield return CoTweenFloat(handle, from, to, duration, ease, useUnscaledTime, value =>
            {
                if (target == null) return;
                Color color = target.color;
                color.a = value;
                target.color = color;
            }, loopType, loops);

            if (handle == null || handle.IsKilled)
            {
                yield break;
            }

            if (target != null)
            {
                var color = target.color;
                color.r = baseColor.r;
                color.g = baseColor.g;
                color.b = baseColor.b;
                target.color = color;
            }

            handle.IsCompleted = true;
            Unregister(handle);
            onComplete?.Invoke();
        }

        private static IEnumerator CoMoveAnchor(
            Handle handle,
            RectTransform target,
            Vector2 from,
            Vector2 to,
            float duration,
            SimpleTweenEase ease,
            bool useUnscaledTime,
            float delay,
            SimpleTweenLoopType loopType,
            int loops,
            Action onComplete)
        {
            yield return CoDelay(handle, delay, useUnscaledTime);
            if (handle == null || handle.IsKilled || target == null)
            {
                yield break;
            }

            yield return CoTweenVector2(handle, from, to, duration, ease, useUnscaledTime, value => target.anchoredPosition = value, loopType, loops);

            if (handle == null || handle.IsKilled)
            {
                yield break;
            }

            handle.IsCompleted = true;
            Unregister(handle);
            onComplete?.Invoke();
        }

        private static IEnumerator CoScale(
            Handle handle,
            Transform target,
            Vector3 from,
            Vector3 to,
            float duration,
            SimpleTweenEase ease,
            bool useUnscaledTime,
            float delay,
            SimpleTweenLoopType loopType,
            int loops,
            Action onComplete)
        {
            yield return CoDelay(handle, delay, useUnscaledTime);
            if (handle == null || handle.IsKilled || target == null)
            {
                yield break;
            }

            yield return CoTweenVector3(handle, from, to, duration, ease, useUnscaledTime, value => target.localScale = value, loopType, loops);

            if (handle == null || handle.IsKilled)
            {
                yield break;
            }

            handle.IsCompleted = true;
            Unregister(handle);
            onComplete?.Invoke();
        }

        /// <summary>
        /// A duration of zero or less writes `to` immediately and ignores looping. Negative loops
        /// run up to int.MaxValue times, and zero is treated as one.
        /// </summary>
        private static IEnumerator CoTweenFloat(
            Handle handle,
            float from,
            float to,
            float duration,
            SimpleTweenEase ease,
            bool useUnscaledTime,
            Action<float> setter,
            SimpleTweenLoopType loopType,
            int loops)
        {
            if (setter == null)
            {
                yield break;
            }

            if (duration <= 0f)
            {
                setter(to);
                yield break;
            }

            if (loopType == SimpleTweenLoopType.None)
            {
                yield return CoPlayFloat(handle, from, to, duration, ease, useUnscaledTime, setter);
                yield break;
            }

            // Example: Yoyo with loops 3 and duration 0.5 plays six passes and takes about 3
            // seconds; Restart with loops -1 repeats until the tween is killed.
            int loopCount = loops < 0 ? int.MaxValue : Mathf.Max(1, loops);
            for (int i = 0; i < loopCount; i++)
            {
                // This check runs between passes, because a pass that exits on kill returns
                // normally to this loop.
                if (handle == null || handle.IsKilled)
                {
                    yield break;
                }

                if (loopType == SimpleTweenLoopType.Restart)
                {
                    yield return CoPlayFloat(handle, from, to, duration, ease, useUnscaledTime, setter);
                }
                else if (loopType == SimpleTweenLoopType.Yoyo)
                {
                    yield return CoPlayFloat(handle, from, to, duration, ease, useUnscaledTime, setter);
                    // This check stops a killed Yoyo before the return half starts with its
                    // setter(to) jump.
                    if (handle == null || handle.IsKilled)
                    {
                        yield break;
                    }

                    yield return CoPlayFloat(handle, to, from, duration, ease, useUnscaledTime, setter);
                }
            }
        }

        /// <summary>
        /// Same loop rules as CoTweenFloat, applied to Vector2 values.
        /// </summary>
        private static IEnumerator CoTweenVector2(
            Handle handle,
            Vector2 from,
            Vector2 to,
            float duration,
            SimpleTweenEase ease,
            bool useUnscaledTime,
            Action<Vector2> setter,
            SimpleTweenLoopType loopType,
            int loops)
        {
            if (setter == null)
            {
                yield break;
            }

            if (duration <= 0f)
            {
                setter(to);
                yield break;
            }

            if (loopType == SimpleTweenLoopType.None)
            {
                yield return CoPlayVector2(handle, from, to, duration, ease, useUnscaledTime, setter);
                yield break;
            }

            int loopCount = loops < 0 ? int.MaxValue : Mathf.Max(1, loops);
            for (int i = 0; i < loopCount; i++)
            {
                if (handle == null || handle.IsKilled)
                {
                    yield break;
                }

                if (loopType == SimpleTweenLoopType.Restart)
                {
                    yield return CoPlayVector2(handle, from, to, duration, ease, useUnscaledTime, setter);
                }
                else if (loopType == SimpleTweenLoopType.Yoyo)
                {
                    yield return CoPlayVector2(handle, from, to, duration, ease, useUnscaledTime, setter);
                    if (handle == null || handle.IsKilled)
                    {
                        yield break;
                    }

                    yield return CoPlayVector2(handle, to, from, duration, ease, useUnscaledTime, setter);
                }
            }
        }

        /// <summary>
        /// Same loop rules as CoTweenFloat, applied to Vector3 values.
        /// </summary>
        private static IEnumerator CoTweenVector3(
            Handle handle,
            Vector3 from,
            Vector3 to,
            float duration,
            SimpleTweenEase ease,
            bool useUnscaledTime,
            Action<Vector3> setter,
            SimpleTweenLoopType loopType,
            int loops)
        {
            if (setter == null)
            {
                yield break;
            }

            if (duration <= 0f)
            {
                setter(to);
                yield break;
            }

            if (loopType == SimpleTweenLoopType.None)
            {
                yield return CoPlayVector3(handle, from, to, duration, ease, useUnscaledTime, setter);
                yield break;
            }

            int loopCount = loops < 0 ? int.MaxValue : Mathf.Max(1, loops);
            for (int i = 0; i < loopCount; i++)
            {
                if (handle == null || handle.IsKilled)
                {
                    yield break;
                }

                if (loopType == SimpleTweenLoopType.Restart)
                {
                    yield return CoPlayVector3(handle, from, to, duration, ease, useUnscaledTime, setter);
                }
                else if (loopType == SimpleTweenLoopType.Yoyo)
                {
                    yield return CoPlayVector3(handle, from, to, duration, ease, useUnscaledTime, setter);
                    if (handle == null || handle.IsKilled)
                    {
                        yield break;
                    }

                    yield return CoPlayVector3(handle, to, from, duration, ease, useUnscaledTime, setter);
                }
            }
        }

        /// <summary>
        /// Writes `from` first, so each Restart pass jumps back to the start. Time is advanced
        /// before evaluation, so the first frame already shows progress. Example: duration 0.5 with
        /// frames of 0.2 s gives t of 0.4, 0.8 and 1.0, and then the final setter(to) lands exactly
        /// on `to`.
        /// </summary>
        private static IEnumerator CoPlayFloat(
            Handle handle,
            float from,
            float to,
            float duration,
            SimpleTweenEase ease,
            bool useUnscaledTime,
            Action<float> setter)
        {
            float time = 0f;
            setter(from);

            while (time < duration)
            {
                if (handle == null || handle.IsKilled)
                {
                    yield break;
                }

                // Time.unscaledDeltaTime ignores Time.timeScale, so unscaled tweens still advance
                // while the game is paused at time scale 0.
                time += useUnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;
                float t = Mathf.Clamp01(time / duration);
                float e = EvaluateEase(ease, t);
                // LerpUnclamped lets the Back eases move past both endpoints instead of being cut
                // off.
                setter(Mathf.LerpUnclamped(from, to, e));
                yield return null;
            }

            // If the pass is killed, this line is not reached and the property keeps its last
            // interpolated value.
            setter(to);
        }

        /// <summary>
        /// Same frame stepping as CoPlayFloat, applied to Vector2 values.
        /// </summary>
        private static IEnumerator CoPlayVector2(
            Handle handle,
            Vector2 from,
            Vector2 to,
            float duration,
            SimpleTweenEase ease,
            bool useUnscaledTime,
            Action<Vector2> setter)
        {
            float time = 0f;
            setter(from);

            while (time < duration)
            {
                if (handle == null || handle.IsKilled)
                {
                    yield break;
                }

                time += useUnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;
                float t = Mathf.Clamp01(time / duration);
                float e = EvaluateEase(ease, t);
                setter(Vector2.LerpUnclamped(from, to, e));
                yield return null;
            }

            setter(to);
        }

        /// <summary>
        /// Same frame stepping as CoPlayFloat, applied to Vector3 values.
        /// </summary>
        private static IEnumerator CoPlayVector3(
            Handle handle,
            Vector3 from,
            Vector3 to,
            float duration,
            SimpleTweenEase ease,
            bool useUnscaledTime,
            Action<Vector3> setter)
        {
            float time = 0f;
            setter(from);

            while (time < duration)
            {
                if (handle == null || handle.IsKilled)
                {
                    yield break;
                }

                time += useUnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;
                float t = Mathf.Clamp01(time / duration);
                float e = EvaluateEase(ease, t);
                setter(Vector3.LerpUnclamped(from, to, e));
                yield return null;
            }

            setter(to);
        }

        /// <summary>
        /// Waits whole frames until the accumulated time reaches the delay; any overshoot is not
        /// carried into the tween. Example: a 0.3 s delay with 0.1 s frames waits three frames.
        /// </summary>
        private static IEnumerator CoDelay(Handle handle, float delay, bool useUnscaledTime)
        {
            if (delay <= 0f)
            {
                yield break;
            }

            float time = 0f;
            while (time < delay)
            {
                if (handle == null || handle.IsKilled)
                {
                    yield break;
                }

                time += useUnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;
                yield return null;
            }
        }

        /// <summary>
        /// Maps progress t in 0..1 to eased progress; every curve returns 0 at t=0 and 1 at t=1.
        /// </summary>
        private static float EvaluateEase(SimpleTweenEase ease, float t)
        {
            t = Mathf.Clamp01(t);

            switch (ease)
            {
                case SimpleTweenEase.Linear:
                    return t;
                case SimpleTweenEase.InQuad:
                    return t * t;
                case SimpleTweenEase.OutQuad:
                    return 1f - (1f - t) * (1f - t);
                case SimpleTweenEase.InOutQuad:
                    // Example: t=0.75 gives 1 - (0.5)^2 * 0.5 = 0.875.
                    return t < 0.5f ? 2f * t * t : 1f - Mathf.Pow(-2f * t + 2f, 2f) * 0.5f;
                case SimpleTweenEase.InCubic:
                    return t * t * t;
                case SimpleTweenEase.OutCubic:
                    return 1f - Mathf.Pow(1f - t, 3f);
                case SimpleTweenEase.InOutCubic:
                    return t < 0.5f ? 4f * t * t * t : 1f - Mathf.Pow(-2f * t + 2f, 3f) * 0.5f;
                case SimpleTweenEase.InSine:
                    return 1f - Mathf.Cos((t * Mathf.PI) * 0.5f);
                case SimpleTweenEase.OutSine:
                    return Mathf.Sin((t * Mathf.PI) * 0.5f);
                case SimpleTweenEase.InOutSine:
                    return -(Mathf.Cos(Mathf.PI * t) - 1f) * 0.5f;
                case SimpleTweenEase.InBack:
                    {
                        // This is the standard Back overshoot constant; InBack dips just below 0
                        // before rising to 1.
                        const float s = 1.70158f;
                        return (s + 1f) * t * t * t - s * t * t;
                    }
                case SimpleTweenEase.OutBack:
                    {
                        const float s = 1.70158f;
                        float t2 = t - 1f;
                        // Example: t=0.5 gives t2=-0.5 and 1 + 2.70158*(-0.125) + 1.70158*0.25 ≈
                        // 1.088, already past the end value.
                        return 1f + (s + 1f) * t2 * t2 * t2 + s * t2 * t2;
                    }
                case SimpleTweenEase.InOutBack:
                    {
                        // This is the Back constant 1.70158 multiplied by 1.525, which gives
                        // overshoot at both ends of the in-out curve.
                        const float d = 2.5949094f;
                        return t < 0.5f
                            ? (Mathf.Pow(2f * t, 2f) * ((d + 1f) * (2f * t) - d)) * 0.5f
                            : (Mathf.Pow(2f * t - 2f, 2f) * ((d + 1f) * (t * 2f - 2f) + d) + 2f) * 0.5f;
                    }
                // An ease value outside the enum falls back to linear.
                default:
                    return t;
            }
        }
    }
}
