/*
 * Keeps one process-wide deadline on unscaled time that suppresses hover handling until it passes.
 * IsSuppressed compares the current unscaled time with the deadline, SuppressForSeconds only ever
 * extends it, and Clear ends suppression at once.
 */
using UnityEngine;

namespace CommonLib.Manager
{
    public static class UiHoverBlocker
    {
        public static bool IsSuppressed => Time.unscaledTime < suppressUntilUnscaledTime;

        private static float suppressUntilUnscaledTime = -1f;

        /// <summary>
        /// 指定秒数だけホバーを抑止する。すでにより長い抑止中なら短縮しない。
        /// （seconds &lt;= 0 のときは何もしない）
        /// </summary>
        public static void SuppressForSeconds(float seconds)
        {
            if (seconds <= 0f)
            {
                return;
            }

            float until = Time.unscaledTime + seconds;
            // Example: with 2 seconds of suppression left, a 1-second request is ignored and a
            // 5-second request extends the deadline.
            if (until > suppressUntilUnscaledTime)
            {
                suppressUntilUnscaledTime = until;
            }
        }

        /// <summary>
        /// 抑止を解除したいときに呼ぶ。
        /// </summary>
        public static void Clear()
        {
            suppressUntilUnscaledTime = -1f;
        }
    }
}
