/*
 * Base for the club mini game screens. It holds the shared references, the playing and tapped
 * flags, and ShowGame, which opens the view, redraws it from ClubParam, enables the buttons and
 * pauses the scenario. Subclasses supply Refresh and SetButtonsInteractable.
 */
using TMPro;
using UnityEngine;
using Utage;
using UtageExtensions;

namespace UserScripts
{
    /// <summary>
    /// クラブのミニゲーム（A / B）の基底。
    /// 状態は ClubParam にあり、ゲーム画面の操作中はシナリオを止めておく。
    /// </summary>
    public abstract class ClubMiniGame : UguiView
    {
        [Header("Ref")]
        [SerializeField] protected AdvEngine engine;
        [SerializeField] public Slg slg;
        [SerializeField] public Club club;
        [SerializeField] public Param param;

        public AdvEngine Engine => this.GetAdvEngineCacheFindIfMissing(ref engine);

        /// <summary>ゲーム中か（Open から終了まで）</summary>
        public bool IsPlaying { get; protected set; }

        // 二重タップ防止
        protected bool tapped;

        protected void ShowGame()
        {
            // tapped is cleared first, so the buttons that were just shown accept one tap again.
            tapped = false;
            base.Open();
            Refresh();
            SetButtonsInteractable(true);
            PauseScenario();
        }

        /// <summary>
        /// 表示をパラメータから更新
        /// </summary>
        public void Refresh()
        {
            if (param == null || param.club == null)
            {
                return;
            }
            // Without ClubParam nothing is redrawn, and the previous text stays on screen.
            Refresh(param.club);
        }

        protected abstract void Refresh(ClubParam p);

        protected abstract void SetButtonsInteractable(bool interactable);

        // ゲーム画面の操作中はシナリオを止めておく（シナリオの終了でメインへ戻されないように）
        private void PauseScenario()
        {
            // The null checks let the screen open even when no engine or scenario player is found.
            if (Engine != null && Engine.ScenarioPlayer != null)
            {
                Engine.ScenarioPlayer.Pause();
            }
        }

        protected static void SetText(TextMeshProUGUI text, string value)
        {
            if (text != null)
            {
                text.text = value;
            }
        }
    }
}
