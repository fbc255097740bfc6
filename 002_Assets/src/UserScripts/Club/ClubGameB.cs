/*
 * Runs the gauge battle screen of a club mini game whose state lives in ClubParam's GameB fields,
 * which it shares with the scenario. Open starts a game: it sets the phase, clears the per-turn
 * values and keeps any gauge above 0 that the scenario has already set. Choosing an option writes
 * its id, closes the screen and jumps to the select scenario label. Each return from the scenario
 * either shows the screen again or, once IsGameOver holds, ends the game and opens the club main
 * screen. Gauge maxima are kept locally so the sliders scale to the highest value seen.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utage;

namespace UserScripts
{
    /// <summary>
    /// クラブのミニゲームB（ゲージバトル）。
    /// 状態はすべて ClubParam の GameB_* パラメータにあり、シナリオと共有する。
    /// - SendMessage「ClubGameStart」(club_game_type=2) で Open() → 新しいゲーム
    ///   （ゲージはシナリオが先に設定していればその値、無ければ初期値）
    /// - 選択肢を選ぶと GameB_SelectText を記録し、選択用シナリオへジャンプ
    ///   （ダメージ・消費・ゲージ・好感の計算はシナリオ側がパラメータで行う）
    /// - シナリオの SendMessage「ClubGameBOnReturnFromScenario」で画面に戻る。
    ///   GameB_Phase が "End"、GameB_Result が設定済み、またはどちらかのゲージが 0 ならゲーム終了 → クラブのメインへ
    /// </summary>
    public class ClubGameB : ClubMiniGame
    {
        /// <summary>
        /// Phase values written to GameB_Phase; IsGameOver treats End as finished.
        /// </summary>
        public const string PhaseSelect = "Select";
        public const string PhaseEnd = "End";

        [Header("Scenario")]
        [Tooltip("選択肢を選んだ時にジャンプするラベル")]
        [SerializeField] private string selectScenarioLabel = "ClubGame*GameBSelect";

        [Header("Gauge")]
        [SerializeField] private int initialPlayerGauge = 100;
        [SerializeField] private int initialHeroineGauge = 100;

        [Header("Select")]
        [Tooltip("選択肢のID（GameB_SelectText に入る）。ラベルは言語テーブル ClubGameBSelect<ID>")]
        [SerializeField] private string[] selects = { "1", "2", "3" };

        [Header("UI")]
        [SerializeField] public Slider playerGauge;
        [SerializeField] public Slider heroineGauge;
        [SerializeField] public TextMeshProUGUI textPlayerGauge;
        [SerializeField] public TextMeshProUGUI textHeroineGauge;
        [SerializeField] public TextMeshProUGUI textLastDamage;
        [SerializeField] public TextMeshProUGUI textLastConsume;
        [SerializeField] public TextMeshProUGUI textAffection;
        [SerializeField] public List<Button> selectButtons = new List<Button>();
        [SerializeField] public List<TextMeshProUGUI> selectLabels = new List<TextMeshProUGUI>();

        // ゲージの最大（ゲーム開始時の値）
        private int playerGaugeMax;
        private int heroineGaugeMax;

        /// <summary>
        /// 新しいゲームを始める（SendMessage ClubGameStart）
        /// </summary>
        public override void Open()
        {
            IsPlaying = true;
            if (param != null && param.club != null)
            {
                ClubParam p = param.club;
                p.GameB_Phase = PhaseSelect;
                p.GameB_Result = "";
                p.GameB_SelectText = "";
                p.GameB_LastDamage = 0;
                p.GameB_LastConsume = 0;
                // A gauge of 0 or below is replaced by the initial value; for example, a scenario
                // that set 150 beforehand keeps 150, and 150 becomes the max.
                if (p.GameB_PlayerGauge <= 0) p.GameB_PlayerGauge = initialPlayerGauge;
                if (p.GameB_HeroineGauge <= 0) p.GameB_HeroineGauge = initialHeroineGauge;
                playerGaugeMax = p.GameB_PlayerGauge;
                heroineGaugeMax = p.GameB_HeroineGauge;
            }
            ShowGame();
        }

        /// <summary>
        /// シナリオから戻った（SendMessage ClubGameBOnReturnFromScenario）
        /// </summary>
        public void OnReturnFromScenario()
        {
            if (!IsPlaying)
            {
                Debug.LogWarning("[ClubGameB] ゲーム中ではありませんが、シナリオから戻りました。");
                IsPlaying = true;
            }

            // The end check comes before ShowGame, so a finished game does not show the selection
            // screen or pause the scenario again.
            if (IsGameOver())
            {
                EndGame();
                return;
            }
            ShowGame();
        }

        /// <summary>
        /// ゲーム終了か（Phase=End / Result 設定済み / ゲージ 0）
        /// </summary>
        public bool IsGameOver()
        {
            if (param == null || param.club == null)
            {
                // Missing parameters count as game over, so a return with no ClubParam ends the
                // game instead of showing an empty screen.
                return true;
            }
            ClubParam p = param.club;
            return p.GameB_Phase == PhaseEnd
                   || !string.IsNullOrEmpty(p.GameB_Result)
                   || p.GameB_PlayerGauge <= 0
                   || p.GameB_HeroineGauge <= 0;
        }

        /// <summary>
        /// 選択肢を選ぶ（ボタン）。index は selects の番号（0 始まり）
        /// </summary>
        public void OnTapSelect(int index)
        {
            if (!IsPlaying || tapped || param == null || param.club == null || slg == null)
            {
                return;
            }
            // Out-of-range indices are rejected before tapped is set, so a bad index does not lock
            // the buttons.
            if (selects == null || index < 0 || index >= selects.Length)
            {
                return;
            }
            tapped = true;
            SetButtonsInteractable(false);

            ClubParam p = param.club;
            p.GameB_SelectText = selects[index];
            // Damage and consume are zeroed so that, if the scenario sets neither, the previous
            // turn's values are not shown.
            p.GameB_LastDamage = 0;
            p.GameB_LastConsume = 0;

            Close();
            if (ScenarioReturnRouter.Instance != null)
            {
                ScenarioReturnRouter.Instance.ClearPending();
            }
            slg.JumpScenario(selectScenarioLabel, null, "");
        }

        private void EndGame()
        {
            IsPlaying = false;
            if (param != null && param.club != null)
            {
                // 結果（GameB_Result）と好感（GameB_Affection）はシナリオで使えるよう残す
                ClubParam p = param.club;
                p.GameB_Phase = PhaseEnd;
                p.GameB_SelectText = "";
                // Gauges are zeroed so the next Open falls back to the initial gauges, and the
                // phase stays End until Open sets Select.
                p.GameB_PlayerGauge = 0;
                p.GameB_HeroineGauge = 0;
                p.GameB_LastDamage = 0;
                p.GameB_LastConsume = 0;
            }
            Close();
            if (club != null && club.main != null)
            {
                club.main.Open();
            }
        }

        protected override void Refresh(ClubParam p)
        {
            SetGauge(playerGauge, p.GameB_PlayerGauge, ref playerGaugeMax);
            SetGauge(heroineGauge, p.GameB_HeroineGauge, ref heroineGaugeMax);
            SetText(textPlayerGauge, p.GameB_PlayerGauge.ToString());
            SetText(textHeroineGauge, p.GameB_HeroineGauge.ToString());
            SetText(textLastDamage, p.GameB_LastDamage.ToString());
            SetText(textLastConsume, p.GameB_LastConsume.ToString());
            SetText(textAffection, p.GameB_Affection.ToString());

            for (int i = 0; i < selectLabels.Count; i++)
            {
                if (selectLabels[i] == null) continue;
                bool used = selects != null && i < selects.Length;
                // Labels come from the language key ClubGameBSelect followed by the id; for
                // example, id "2" looks up ClubGameBSelect2. Without a language manager, the raw
                // id is shown.
                selectLabels[i].text = used ? LocalizeSelect(selects[i]) : "";
            }
        }

        private static string LocalizeSelect(string id)
        {
            var language = LanguageManagerBase.Instance;
            return language != null ? language.LocalizeText("ClubGameBSelect" + id) : id;
        }

        private static void SetGauge(Slider slider, int value, ref int max)
        {
            // The max only grows: a value above it becomes the new max first. A max of 0 gives the
            // slider a range of 0 to 1, and the value is clamped into the range.
            if (value > max) max = value;
            if (slider == null) return;
            slider.minValue = 0f;
            slider.maxValue = max > 0 ? max : 1f;
            slider.value = Mathf.Clamp(value, 0, max);
        }

        protected override void SetButtonsInteractable(bool interactable)
        {
            for (int i = 0; i < selectButtons.Count; i++)
            {
                var button = selectButtons[i];
                if (button == null) continue;
                bool used = selects != null && i < selects.Length;
                // Buttons with no matching select are hidden as well as disabled; for example,
                // four buttons with three selects hides the fourth.
                button.gameObject.SetActive(used);
                button.interactable = interactable && used;
            }
        }
    }
}
