/*
 * Runs the card screen of a club mini game whose state lives only in ClubParam's GameA fields,
 * which it shares with the scenario. Open and OnReturnFromScenario both show the screen through
 * ShowGame, which pauses the scenario. Tapping a card records the card and the turn count, closes
 * the screen and jumps to the card scenario label. When the scenario reports that the game has
 * ended, every GameA field is reset and the club main screen is opened.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utage;

namespace UserScripts
{
    /// <summary>
    /// クラブのミニゲームA（カードとヒントの駆け引き）。
    /// 状態はすべて ClubParam の GameA_* パラメータにあり、シナリオと共有する。
    /// - SendMessage「ClubGameStart」(club_game_type=1) で Open() → 新しいゲーム
    /// - カードを選ぶと GameA_ClubPlayerCard と出した回数を記録し、カード用シナリオへジャンプ
    ///   （ヒロインのカード・ヒント・ラウンド進行はシナリオ側がパラメータで行う）
    /// - シナリオの SendMessage「ClubGameAOnReturnFromScenario」で画面に戻る
    /// - 「ClubGameAOnReturnFromScenarioGameEnd」で終了してクラブのメインへ戻る
    /// </summary>
    public class ClubGameA : ClubMiniGame
    {
        [Header("Scenario")]
        [Tooltip("カードを出した時にジャンプするラベル")]
        [SerializeField] private string cardScenarioLabel = "ClubGame*GameACard";

        [Header("UI")]
        [SerializeField] public TextMeshProUGUI textRound;          // ラウンド
        [SerializeField] public TextMeshProUGUI textTurnCount;      // カードを出した回数
        [SerializeField] public TextMeshProUGUI textPlayerCard;     // 自分が出したカード
        [SerializeField] public TextMeshProUGUI textHeroineHint;    // ヒロインのヒント番号
        [SerializeField] public GameObject heroineFace;             // ヒロインの表情表示（FaceShow）
        [SerializeField] public List<Button> cardButtons = new List<Button>(); // カード（番号 = 並び順 + 1）

        /// <summary>
        /// 新しいゲームを始める（SendMessage ClubGameStart）
        /// </summary>
        public override void Open()
        {
            IsPlaying = true;
            // Round is set to 1 only when it is 0 or below. A round the scenario has already set
            // is kept, and a fresh game after ResetState starts at round 1.
            if (param != null && param.club != null && param.club.GameA_ClubRound <= 0)
            {
                param.club.GameA_ClubRound = 1;
            }
            ShowGame();
        }

        /// <summary>
        /// シナリオから戻った（SendMessage ClubGameAOnReturnFromScenario）
        /// </summary>
        public void OnReturnFromScenario()
        {
            // A return that comes while not playing is logged but still treated as playing, so the
            // screen comes back instead of being lost.
            if (!IsPlaying)
            {
                Debug.LogWarning("[ClubGameA] ゲーム中ではありませんが、シナリオから戻りました。");
                IsPlaying = true;
            }
            ShowGame();
        }

        /// <summary>
        /// シナリオから戻ってゲーム終了（SendMessage ClubGameAOnReturnFromScenarioGameEnd）
        /// </summary>
        public void ClubGameAOnReturnFromScenarioGameEnd()
        {
            IsPlaying = false;
            ResetState();
            // Close runs before the club main screen opens, and the main screen opens only when
            // both club and its main are set.
            Close();
            if (club != null && club.main != null)
            {
                club.main.Open();
            }
        }

        /// <summary>
        /// カードを出す（ボタン）
        /// </summary>
        public void OnTapCard(int cardNo)
        {
            // The tapped flag, cleared by ShowGame, blocks a second tap until the screen is shown
            // again, and the card buttons are also made non-interactable.
            if (!IsPlaying || tapped || param == null || param.club == null || slg == null)
            {
                return;
            }
            tapped = true;
            SetButtonsInteractable(false);

            param.club.GameA_ClubPlayerCard = cardNo;
            // The turn count rises by one on each tap; for example, the third card played leaves
            // it at 3.
            param.club.GameA_CardPlayerTurnCount = param.club.GameA_CardPlayerTurnCount + 1;

            Close();
            if (ScenarioReturnRouter.Instance != null)
            {
                ScenarioReturnRouter.Instance.ClearPending();
            }
            slg.JumpScenario(cardScenarioLabel, null, "");
        }

        protected override void Refresh(ClubParam p)
        {
            SetText(textRound, p.GameA_ClubRound.ToString());
            SetText(textTurnCount, p.GameA_CardPlayerTurnCount.ToString());
            // Values of 0 or below are shown as "-", which is how the values cleared by ResetState
            // appear.
            SetText(textPlayerCard, p.GameA_ClubPlayerCard > 0 ? p.GameA_ClubPlayerCard.ToString() : "-");
            SetText(textHeroineHint, p.GameA_ClubHintHeroineNo > 0 ? p.GameA_ClubHintHeroineNo.ToString() : "-");
            if (heroineFace != null)
            {
                heroineFace.SetActive(p.GameA_ClubHintHeroineFaceShow);
            }
        }

        protected override void SetButtonsInteractable(bool interactable)
        {
            // Only the card buttons change here; ShowGame enables them again each time the screen
            // is shown.
            foreach (var button in cardButtons)
            {
                if (button != null)
                {
                    button.interactable = interactable;
                }
            }
        }

        /// <summary>
        /// GameA_* をすべて初期値に戻す
        /// </summary>
        private void ResetState()
        {
            if (param == null || param.club == null)
            {
                return;
            }
            ClubParam p = param.club;
            p.GameA_CardPlayerTurnCount = 0;
            p.GameA_CardPlayer = 0;
            p.GameA_CardHeroine = 0;
            p.GameA_ClubHintNo = 0;
            p.GameA_ClubHintDir = 0;
            p.GameA_ClubHintTruth = false;
            // Round goes to 0, not 1; Open raises it to 1 when the next game starts.
            p.GameA_ClubRound = 0;
            p.GameA_ClubPlayerCard = 0;
            p.GameA_ClubHeroineCard = 0;
            p.GameA_ClubHintHeroineNo = 0;
            p.GameA_ClubHintHeroineTruth = false;
            p.GameA_ClubHintHeroineStyle = 0;
            p.GameA_ClubHintHeroineLieLevel = 0;
            p.GameA_ClubHintHeroineFaceShow = false;
            p.GameA_ClubHintHeroineFaceId = 0;
            p.GameA_HintCaller = 0;
        }
    }
}
