/*
 * A static nesting counter: Begin increments it, End decrements it without going below zero, and
 * Reset clears it. IsAnimating is true while the count is above zero.
 */
using UnityEngine;

namespace CommonLib.Animator
{
    public static class UiAnimationGuard
    {
        static int _counter = 0;
        public static bool IsAnimating => _counter > 0;

        public static void Begin() => _counter++;
        public static void End()   => _counter = Mathf.Max(0, _counter - 1);
        public static void Reset() => _counter = 0;
    }
}
