/*
 * Filters the message-advance input of the ADV UI. It drops the input for a short time after
 * SuppressMessageInputAfterUiClose is called and while the assigned MenuGroup reports a sub view
 * open; otherwise it passes the input to the base handler. The suppression window is held both as
 * a last frame and as a real-time deadline.
 */
using UnityEngine;
using Utage;

namespace UtageCustom
{
    /// <summary>
    /// ゲーム用の ADV UI マネージャー。
    /// 設定・セーブロード等の画面を「戻る」で閉じた直後に、同じ入力で本文送りが走らないよう抑止する。
    /// （DisableMouseWheelBackLog / Status は基底のもの）
    /// </summary>
    [AddComponentMenu("UtageCustom/AdvUguiManagerCustom")]
    public class AdvUguiManagerCustom : AdvUguiManager
    {
        [Header("Suppress Input After UI Close")]
        [SerializeField] private int suppressFrames = 2;
        /// <summary>
        /// Measured in unscaled time, so the window still runs out when timeScale is 0.
        /// </summary>
        [SerializeField] private float suppressSeconds = 0.15f;

        //サブ画面（セーブ・ロード・コンフィグ・マニュアル）表示中は本文送りしない（Menu.IsMenuBlockingInput と同じ）
        [SerializeField] private UserScripts.MenuGroup menuGroup;

        //本文送りを抑止する最終フレーム
        private int suppressInputUntilFrame = -1;
        //本文送りを抑止する時刻（実時間）
        private float suppressInputUntilTime = -1f;

        /// <summary>
        /// 画面を閉じた直後に本文送りを一時的に抑止する（Menu.SuppressInputAfterUiClose と同じ）
        /// </summary>
        public void SuppressMessageInputAfterUiClose()
        {
            //同じ入力フレームで転送が走る可能性を潰したいので、2フレーム先まで抑止する
            suppressInputUntilFrame = Time.frameCount + suppressFrames;
            //実時間でも一定時間は転送させない
            suppressInputUntilTime = Time.unscaledTime + suppressSeconds;
        }

        /// <summary>
        /// 本文送り抑止中か
        /// </summary>
        public bool IsSuppressingMessageInput
        {
            get
            {
                // Either limit alone keeps suppressing, so input resumes only after both have
                // passed; e.g. 2 frames and 0.15 s at 60 fps suppress for about nine frames. The
                // starting values of -1 make both tests false before the first call.
                return Time.frameCount <= suppressInputUntilFrame
                       || Time.unscaledTime <= suppressInputUntilTime;
            }
        }

        /// <summary>
        /// 本文送り入力（クリック・Enter・Space）。画面を閉じた直後とサブ画面表示中は無視する。
        /// </summary>
        public override void OnInputSendMessage()
        {
            if (IsSuppressingMessageInput || (menuGroup != null && menuGroup.IsSubViewOpen()))
            {
                return;
            }
            base.OnInputSendMessage();
        }
    }
}
