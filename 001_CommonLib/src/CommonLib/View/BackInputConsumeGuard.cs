using UnityEngine;
using Utage;

namespace CommonLib.View
{
    /// <summary>
    /// このフレームの「戻る」入力が、他の UI（ダイアログ・マニュアル等）で使用済みかを判定する。
    /// - モーダル（Dialog / DialogItem / DialogItemScenario / DialogMission / Manual）は開いている間
    ///   InputUtil.EnableInput を false にするので、その間は使用済みとみなす。
    /// - 戻る入力で閉じた UI は MarkConsumed() でそのフレームを記録する（閉じた同フレームに下の画面が反応しないように）。
    /// </summary>
    public static class BackInputConsumeGuard
    {
        // 戻る入力を使用したフレーム
        private static int consumedFrame = -1;

        /// <summary>
        /// このフレームの戻る入力を使用済みにする
        /// </summary>
        public static void MarkConsumed()
        {
            consumedFrame = Time.frameCount;
        }

        /// <summary>
        /// このフレームの戻る入力が使用済みか
        /// </summary>
        public static bool IsConsumed()
        {
            return consumedFrame == Time.frameCount || !InputUtil.EnableInput;
        }
    }
}
