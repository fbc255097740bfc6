/*
 * Decides whether a back press belongs to the current SLG screen. The press is rejected up to the
 * opening frame, while a dialog is open, once it is already consumed, or while the given manual is
 * active. An accepted press is marked consumed.
 */
using CommonLib.View;
using UnityEngine;
using Utage;

namespace UserScripts
{
    /// <summary>
    /// SLG 画面の「戻る」入力の受付判定
    /// 同じフレームの戻る入力で他の画面（マニュアル・ダイアログ・手前の画面）が閉じた直後は受け付けない
    /// 受け付けたときはそのフレームの戻る入力を使用済みにする
    /// </summary>
    public static class SlgBackInput
    {
        /// <param name="openedFrame">画面を開いた（戻ってきた）フレーム</param>
        /// <param name="manual">開いていれば戻る入力はマニュアル側のもの</param>
        public static bool IsPressed(int openedFrame, Manual manual)
        {
            // The opening frame itself is rejected, so a screen opened by a back press in frame N
            // can first close itself in frame N+1.
            if (Time.frameCount <= openedFrame)
            {
                return false;
            }

            if (Dialog.IsAnyDialogOpen || BackInputConsumeGuard.IsConsumed())
            {
                return false;
            }

            if (manual != null && manual.gameObject.activeInHierarchy)
            {
                return false;
            }

            // Only after every guard passes is the actual close input checked.
            if (!InputUtil.IsInputGuiClose())
            {
                return false;
            }

            // この入力で画面を閉じるので、下の画面が同じフレームに反応しないようにする
            BackInputConsumeGuard.MarkConsumed();
            return true;
        }
    }
}
