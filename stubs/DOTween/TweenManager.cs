// Stand-in for DOTween's tween manager and its DOTweenComponent runner object (created on demand).
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening.Core
{
    public class DOTweenComponent : MonoBehaviour
    {
        private void Update()
        {
            TweenManager.Update();
        }

        private void OnDestroy()
        {
            TweenManager.OnRunnerDestroyed(this);
        }
    }

    internal static class TweenManager
    {
        private static readonly List<Tween> tweens = new List<Tween>();
        private static DOTweenComponent runner;

        internal static T Add<T>(T tween) where T : Tween
        {
            if (runner == null)
            {
                // The previous runner was destroyed (StubRuntime.Reset): its tweens belong to the old scene.
                DiscardAll();
                var go = new GameObject("[DOTween]");
                Object.DontDestroyOnLoad(go);
                runner = go.AddComponent<DOTweenComponent>();
            }
            tweens.Add(tween);
            return tween;
        }

        internal static void Update()
        {
            var snapshot = tweens.ToArray();
            foreach (var t in snapshot)
            {
                // Every tween advances in the runner's Update, using scaled or unscaled delta
                // time. Unlike DOTween, the stub has no LateUpdate, FixedUpdate or manual update
                // types.
                float dt = t.isIndependentUpdate ? Time.unscaledDeltaTime : Time.deltaTime;
                if (!t.Step(dt))
                {
                    tweens.Remove(t);
                }
            }
        }

        internal static int KillByTarget(object target, bool complete)
        {
            int count = 0;
            foreach (var t in tweens.ToArray())
            {
                if (t.active && ReferenceEquals(t.target, target))
                {
                    t.Kill(complete);
                    count++;
                }
            }
            return count;
        }

        internal static void Remove(Tween t)
        {
            tweens.Remove(t);
        }

        internal static void OnRunnerDestroyed(DOTweenComponent destroyed)
        {
            if (ReferenceEquals(runner, destroyed))
            {
                DiscardAll();
            }
        }

        private static void DiscardAll()
        {
            runner = null;
            foreach (var t in tweens)
            {
                t.active = false;
            }
            tweens.Clear();
        }
    }
}
