/*
 * Debug screen that lists every talk entry of heroines A, B and C as buttons, then plays the
 * chosen one through the scenario engine using a small state machine. Selecting an entry first
 * stores the heroine parameters. It then jumps to the optional DebugStart and DebugClubTalk setup
 * labels, then to the talk's own intro scenario, then through up to three rounds of choices (A, B,
 * C). Every jump passes this object and ReturnTag, so the engine reports back through
 * OnScenarioReturn, and the step field decides what comes next. Two flags gate scenario returns
 * and repeated clicks, and all buttons live in one list so each stage destroys the previous set
 * before building its own.
 */
using System.Collections.Generic;
using CommonLib;
using CommonLib.EventSystem;
using CommonLib.Manager;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utage;
using Sound = CommonLib.Manager.Sound;

namespace UserScripts
{
    /// <summary>
    /// Implements IScenarioReturnReceiver so that slg.JumpScenario can hand control back here after
    /// each label this screen plays.
    /// </summary>
    public class ClubTalkDebug : UguiView, IScenarioReturnReceiver
    {
        [Header("Ref")]
        [SerializeField] public Slg slg;
        [SerializeField] public Param param;
        [SerializeField] public Sound sound;
        /// <summary>
        /// DisableMouseWheelBackLog is cleared while this screen is enabled and set back to true in
        /// OnDisable.
        /// </summary>
        [SerializeField] public UtageCustom.AdvUguiManagerCustom advUguiManager;

        [Header("UI")]
        [Tooltip("選択肢を表示するパネル")]
        [SerializeField] public GameObject talkPanel;

        [Tooltip("選択肢ボタンのプレハブ（ClubSelectionItem）")]
        [SerializeField] public GameObject itemPrefub;

        [Tooltip("選択肢ボタンを並べる親（Content）")]
        [SerializeField] public Transform contentRoot;

        [SerializeField] public InputActionManager inputActionManager;

        /// <summary>
        /// Tag sent with every jump from this screen. OnScenarioReturn does not inspect the tag it
        /// receives, so the step field alone selects the next action.
        /// </summary>
        private const string ReturnTag = "ClubTalkDebugReturn";
        /// <summary>
        /// Every button instantiated by CreateChoiceButton. ClearChoices destroys and empties it,
        /// so only one set of choices exists at a time.
        /// </summary>
        private readonly List<GameObject> spawned = new List<GameObject>();
        /// <summary>
        /// True between a JumpScenario issued here and its return. ContinueAfterScenario does
        /// nothing while it is false, which drops returns this screen did not request or has
        /// already handled.
        /// </summary>
        private bool waitingScenarioReturn;
        /// <summary>
        /// Blocks OnSelectTalk and OnChoiceSelected from acting on a second click before the first
        /// is handled. It is cleared again on each scenario return and in every reset path.
        /// </summary>
        private bool isProcessingChoice;

        /// <summary>
        /// Talk chosen in OnSelectTalk. Its Scenario value and its Select fields drive the intro
        /// and all three choice rounds.
        /// </summary>
        private TalkData currentTalk;
        private string currentHeroine;

        // A/B/C フローを 1 本の選択肢表示へ集約
        private enum Step { None, Start, Setup, Intro, A, B, C }
        /// <summary>
        /// Stage whose scenario is playing or whose choices are shown. None means no talk is in
        /// progress.
        /// </summary>
        private Step step = Step.None;

        // ★ A/B/C の一覧（必要ならここに追加／外部から渡しても OK）
        private static readonly string[] HeroineCodes = { "A", "B", "C" };

        /// <summary>
        /// Resets all state on every enable. The talk list is shown only when the engine parameters
        /// and the table are available; otherwise the panel stays hidden.
        /// </summary>
        private void OnEnable()
        {
            waitingScenarioReturn = false;
            isProcessingChoice = false;
            step = Step.None;

            ClearChoices();

            // 最初は非表示にしておく
            if (talkPanel != null)
                talkPanel.SetActive(false);

            // 実機テストのため ADV 側の戻り履歴遮断はしない
            if (advUguiManager != null)
                advUguiManager.DisableMouseWheelBackLog = false;

            if (IsReady())
                ShowTalkIdSelection();
        }

        private void Update()
        {
        }

        private void OnDisable()
        {
            ClearChoices();

            waitingScenarioReturn = false;
            isProcessingChoice = false;

            // この画面を閉じたら元の履歴遮断状態に戻す
            if (advUguiManager != null)
                advUguiManager.DisableMouseWheelBackLog = true;
        }

        // =============================================================
        // 初期化・準備
        // =============================================================

        private bool IsReady()
        {
            // All five references must be non-null, because ShowTalkIdSelection reads param.tbl
            // without its own check.
            return slg != null &&
                   slg.Engine != null &&
                   slg.Engine.Param != null &&
                   param != null &&
                   param.tbl != null;
        }

        /// <summary>
        /// ParamTbl/TalkA,TalkB,TalkC いずれかに Talk
        /// を 1 件でも登録されているか（ソートの有無を問わず）を確認する。
        /// </summary>
        private bool HasAnyTalkData()
        {
            if (slg == null || slg.Engine == null || slg.Engine.Param == null)
                return false;

            var paramTbl = slg.Engine.Param.StructTbl;
            if (paramTbl == null)
                return false;

            return paramTbl.ContainsKey("TalkA{}") ||
                   paramTbl.ContainsKey("TalkB{}") ||
                   paramTbl.ContainsKey("TalkC{}");
        }

        /// <summary>
        /// 起動時に選択肢としてすべての TalkId を表示する。
        /// </summary>
        private void ShowTalkIdSelection()
        {
            // Starts from a blank state, so calling it during a talk discards any pending return
            // and shows the full list again.
            ClearChoices();
            step = Step.None;
            waitingScenarioReturn = false;
            isProcessingChoice = false;

            if (talkPanel != null)
                talkPanel.SetActive(true);

            // Talk 系は文字送り・オートが難しいため毎回 OFF に寄せる
            if (slg != null && slg.Engine != null && slg.Engine.Config != null)
            {
                slg.Engine.Config.IsSkip = false;
                slg.Engine.Config.IsAutoBrPage = false;
            }

            int count = 0;

            // Adds one button per talk with a non-empty Id, going through heroines in A, B, C
            // order. For example, heroine A with talks T1 and T2 gives the captions "A : T1" and
            // "A : T2".
            foreach (string heroine in HeroineCodes)
            {
                var list = param.tbl.GetTalkData(heroine);
                if (list == null)
                    continue;

                foreach (var t in list)
                {
                    if (string.IsNullOrEmpty(t.Id))
                        continue;

                    string caption = $"{heroine} : {t.Id}";
                    // Local copies captured by the lambda, so each button keeps its own heroine
                    // and id.
                    string capturedHeroine = heroine;
                    string capturedId = t.Id;

                    CreateChoiceButton(caption, () => OnSelectTalk(capturedHeroine, capturedId));
                    count++;
                }
            }

            // count stays zero when the table returns null or only empty ids for all three
            // heroines. The panel is still shown, but without buttons.
            if (count == 0)
                Debug.LogWarning("[ClubTalkDebug] Talk データが見つかりませんでした（ParamTbl の TalkA/B/C を確認してください）。");

            if (inputActionManager != null)
            {
                // Runs only after all buttons for the list have been created.
                inputActionManager.ForceReselect();
            }
        }

        // =============================================================
        // TalkId の選択
        // =============================================================

        private void OnSelectTalk(string heroineCode, string talkId)
        {
            // Ignores clicks while an earlier selection is still being handled. The flag is
            // cleared again before any jump and on the not-found path.
            if (isProcessingChoice)
                return;
            isProcessingChoice = true;

            if (sound != null && sound.se != null)
                sound.se.PlayByKey("MenuSubmit");

            var eng = slg != null ? slg.Engine : null;

            // club.talk と同じ前提：既存スクリプトの再利用に必要なパラメータを先に渡す
            try
            {
                if (eng != null)
                    eng.Param.SetParameterString("club_select_heroine", heroineCode);

                if (eng != null)
                {
                    // yoi is true when the id starts with N, M or Y (either case), then one or
                    // more digits, then B or b. For example, "N12B" matches, while "N12A" and
                    // "X12B" do not. A null id is treated as empty and gives false.
                    bool yoi = System.Text.RegularExpressions.Regex.IsMatch(talkId ?? string.Empty, @"^[NMYnmy][0-9]+[Bb]");
                    eng.Param.SetParameterBoolean("club_heroine_yoi_flg", yoi);
                }
            }
            catch (System.Exception ex)
            {
                // An exception while setting either parameter is only logged, and the talk still
                // starts.
                Debug.LogWarning($"[ClubTalkDebug] club_select_heroine の設定に失敗: {ex.Message}");
            }

            // 選択で Talk を起動したら必ず OFF に戻す
            if (eng != null && eng.Config != null)
            {
                eng.Config.IsSkip = false;
                eng.Config.IsAutoBrPage = false;
            }

            currentHeroine = heroineCode;
            // Fetches the full record for the chosen heroine and id. An empty Id in the result is
            // handled as not found just below.
            currentTalk = (param != null && param.tbl != null)
                ? param.tbl.GetTalkData(heroineCode, talkId)
                : default(TalkData);

            // Not found: the list is cleared and the panel hidden without being shown again, so
            // the screen stays empty until ShowTalkIdSelection runs again, for example on the next
            // OnEnable.
            if (string.IsNullOrEmpty(currentTalk.Id))
            {
                Debug.LogWarning($"[ClubTalkDebug] TalkData が見つかりません: {heroineCode} / {talkId}");
                isProcessingChoice = false;
                ClearChoices();

                if (talkPanel != null)
                    talkPanel.SetActive(false);

                return;
            }

            ClearChoices();

            if (talkPanel != null)
                talkPanel.SetActive(false);

            // Cleared before the jump; from this point waitingScenarioReturn keeps the flow in
            // order.
            isProcessingChoice = false;

            // DebugStart → DebugClubTalk の順で再生（ラベルがあるものだけ）
            if (eng != null && ScenarioExists(eng, "DebugStart"))
            {
                // DebugStart is tried first, and its return moves on to DebugClubTalk if that
                // label exists. Missing labels are skipped, so the possible chains are Start then
                // Setup then intro, Start then intro, Setup then intro, or straight to the intro.
                step = Step.Start;
                waitingScenarioReturn = true;
                Debug.Log($"[ClubTalkDebug] Setup JumpScenario -> DebugStart (heroine={heroineCode})");
                slg.JumpScenario("DebugStart", this, ReturnTag);
                return;
            }

            if (eng != null && ScenarioExists(eng, "DebugClubTalk"))
            {
                step = Step.Setup;
                waitingScenarioReturn = true;
                Debug.Log($"[ClubTalkDebug] Setup JumpScenario -> DebugClubTalk (heroine={heroineCode})");
                slg.JumpScenario("DebugClubTalk", this, ReturnTag);
                return;
            }

            // With neither setup label present, the talk begins at once, without waiting for any
            // return.
            Debug.LogWarning("[ClubTalkDebug] DebugStart/DebugClubTalk が見つからないため直接分岐します。");
            BeginIntroOrShowA();
        }

        /// <summary>
        /// Plays the talk's trimmed Scenario value as an intro label and waits for its return. A
        /// blank Scenario goes straight to the A choices.
        /// </summary>
        private void BeginIntroOrShowA()
        {
            string intro = currentTalk.Scenario?.Trim();
            if (!string.IsNullOrEmpty(intro))
            {
                if (talkPanel != null)
                    talkPanel.SetActive(false);

                step = Step.Intro;
                waitingScenarioReturn = true;
                ClearChoices();
                Debug.Log($"[ClubTalkDebug] Intro JumpScenario -> {intro}");
                slg.JumpScenario(intro, this, ReturnTag);
                return;
            }

            step = Step.A;
            ShowSelectGroup(Step.A);
        }

        /// <summary>
        /// Builds up to three buttons for one round from slots 1 to 3. An empty text falls back to
        /// the label as caption, and a slot is skipped whenever its label is empty, since the label
        /// is needed for the jump. For example, slot 1 with text "Yes" and label "_a", plus slot 2
        /// with text "No" and no label, gives one button, "Yes". If no slot qualifies, the talk
        /// ends through Finish.
        /// </summary>
        private void ShowSelectGroup(Step which)
        {
            ClearChoices();

            var captionsList = new List<TalkChoice>();
            for (int i = 1; i <= 3; i++)
            {
                var (text, label) = GetSelect(currentTalk, which, i);
                var caption = string.IsNullOrEmpty(text) ? label : text;
                if (string.IsNullOrEmpty(caption) || string.IsNullOrEmpty(label))
                    continue;

                captionsList.Add(new TalkChoice { Text = caption, Label = label, SelectIndex = i });
            }

            if (captionsList.Count == 0)
            {
                Finish();
                return;
            }

            if (talkPanel != null)
                talkPanel.SetActive(true);

            foreach (var choice in captionsList)
            {
                var captured = choice;
                CreateChoiceButton(captured.Text, () => OnChoiceSelected(captured));
            }

            if (inputActionManager != null)
            {
                inputActionManager.ForceReselect();
            }
        }

        /// <summary>
        /// Jumps to the talk's Scenario value followed directly by the choice label; for example,
        /// Scenario "T1" with label "_A1" gives "T1_A1". step is left unchanged, so the return
        /// moves on to the next round.
        /// </summary>
        private void OnChoiceSelected(TalkChoice choice)
        {
            if (isProcessingChoice)
                return;
            isProcessingChoice = true;

            if (sound != null && sound.se != null)
                sound.se.PlayByKey("MenuSubmit");

            ClearChoices();

            if (talkPanel != null)
                talkPanel.SetActive(false);

            waitingScenarioReturn = true;
            string targetLabel = currentTalk.Scenario + choice.Label;

            Debug.Log($"[ClubTalkDebug] Select JumpScenario -> {targetLabel}");
            slg.JumpScenario(targetLabel, this, ReturnTag);
        }

        /// <summary>
        /// Every return, whatever its tag, goes through the same state check.
        /// </summary>
        public void OnScenarioReturn(string returnTag)
        {
            ContinueAfterScenario();
        }

        private void ContinueAfterScenario()
        {
            // A return that arrives while no jump is pending is ignored.
            if (!waitingScenarioReturn)
                return;

            // Both flags are cleared first; branches that jump again set waitingScenarioReturn
            // back to true.
            waitingScenarioReturn = false;
            isProcessingChoice = false;

            // DebugStart → DebugClubTalk のセットアップ後に分岐を開始
            if (step == Step.Start)
            {
                // After DebugStart, DebugClubTalk runs if it exists; otherwise the intro or the A
                // round begins directly.
                var eng = slg != null ? slg.Engine : null;
                if (eng != null && ScenarioExists(eng, "DebugClubTalk"))
                {
                    step = Step.Setup;
                    waitingScenarioReturn = true;
                    slg.JumpScenario("DebugClubTalk", this, ReturnTag);
                    return;
                }

                step = Step.None;
                BeginIntroOrShowA();
                return;
            }

            if (step == Step.Setup)
            {
                // The setup label has finished, so the talk's own flow starts.
                step = Step.None;
                BeginIntroOrShowA();
                return;
            }

            if (step == Step.Intro)
            {
                // The intro has finished, so the first choice round is shown.
                step = Step.A;
                ShowSelectGroup(Step.A);
                return;
            }

            // A/B/C で明示的に分岐ステップを進める
            if (step == Step.A)
            {
                // After an A choice's scenario returns, the B round is offered if any B slot has
                // text or a label; otherwise the talk ends. A round made only of
                // text-without-label slots passes this check, gets no buttons in ShowSelectGroup,
                // and also ends in Finish.
                if (HasAnySelectGroup(currentTalk, Step.B))
                {
                    step = Step.B;
                    ShowSelectGroup(Step.B);
                }
                else
                {
                    Finish();
                }
                return;
            }

            // After a B choice, the C round follows by the same rule. After a C choice's return,
            // control falls through to the Finish call below.
            if (step == Step.B)
            {
                if (HasAnySelectGroup(currentTalk, Step.C))
                {
                    step = Step.C;
                    ShowSelectGroup(Step.C);
                }
                else
                {
                    Finish();
                }
                return;
            }

            // fallback（通常ここには来ない）
            Finish();
        }

        /// <summary>
        /// Resets all state and, when the label exists, jumps to DebugEnd with no receiver and an
        /// empty tag. The talk list is not shown again here.
        /// </summary>
        private void Finish()
        {
            ClearChoices();

            if (talkPanel != null)
                talkPanel.SetActive(false);

            waitingScenarioReturn = false;
            isProcessingChoice = false;
            step = Step.None;

            Debug.Log("[ClubTalkDebug] シナリオデバッグ終了。選択肢を破棄します。");

            // 終了シナリオへ
            var eng = slg != null ? slg.Engine : null;
            if (slg != null && eng != null && ScenarioExists(eng, "DebugEnd"))
            {
                slg.JumpScenario("DebugEnd", null, "");
            }
        }

        // =============================================================
        // ヘルパー（取得・判定・UI）
        // =============================================================

        private static bool HasAnySelectGroup(TalkData t, Step which)
        {
            // True when any of the three slots has either text or a label. Step values other than
            // A, B and C always give false, because GetSelect returns nulls for them.
            for (int i = 1; i <= 3; i++)
            {
                var (text, label) = GetSelect(t, which, i);
                if (!string.IsNullOrEmpty(text) || !string.IsNullOrEmpty(label))
                    return true;
            }
            return false;
        }

        private static (string Text, string Label) GetSelect(TalkData t, Step which, int index)
        {
            // Indexes outside 1 to 3 are clamped, so 0 reads slot 1 and 5 reads slot 3.
            index = Mathf.Clamp(index, 1, 3);

            switch (which)
            {
                case Step.A:
                    if (index == 1) return (t.SelectA1Text, t.SelectA1Label);
                    if (index == 2) return (t.SelectA2Text, t.SelectA2Label);
                    return (t.SelectA3Text, t.SelectA3Label);
                case Step.B:
                    if (index == 1) return (t.SelectB1Text, t.SelectB1Label);
                    if (index == 2) return (t.SelectB2Text, t.SelectB2Label);
                    return (t.SelectB3Text, t.SelectB3Label);
                case Step.C:
                    if (index == 1) return (t.SelectC1Text, t.SelectC1Label);
                    if (index == 2) return (t.SelectC2Text, t.SelectC2Label);
                    return (t.SelectC3Text, t.SelectC3Label);
                default:
                    return (null, null);
            }
        }

        private static bool ScenarioExists(AdvEngine eng, string label)
        {
            if (eng == null || eng.DataManager == null || string.IsNullOrEmpty(label))
                return false;

            var map = eng.DataManager.ScenarioDataTbl;
            // A label counts as present if it is a key of ScenarioDataTbl or FindScenarioLabelData
            // returns data for it. A null table gives false without trying the second lookup.
            return map != null && (map.ContainsKey(label) || eng.DataManager.FindScenarioLabelData(label) != null);
        }

        /// <summary>
        /// Does nothing without a prefab or a parent. The caption goes to a TMP text and to a
        /// legacy Text if the prefab has them. Listeners already on the button are removed before
        /// the callback is attached.
        /// </summary>
        private void CreateChoiceButton(string text, System.Action onClick)
        {
            if (itemPrefub == null || contentRoot == null)
                return;

            var go = Instantiate(itemPrefub, contentRoot);
            // Recorded at once, so ClearChoices destroys it even if the prefab has no Button.
            spawned.Add(go);

            var label = go.GetComponentInChildren<TMP_Text>(true);
            if (label != null)
                label.text = text;

            var orgText = go.GetComponentInChildren<Text>(true);
            if (orgText != null)
                orgText.text = text;

            var button = go.GetComponentInChildren<Button>(true);
            if (button != null)
            {
                button.onClick.RemoveAllListeners();
                button.onClick.AddListener(() => onClick?.Invoke());
            }
        }

        private void ClearChoices()
        {
            for (int i = 0; i < spawned.Count; i++)
            {
                // Entries already destroyed elsewhere compare equal to null in Unity and are
                // skipped.
                if (spawned[i] != null)
                    Destroy(spawned[i]);
            }
            // Destroy takes effect at the end of the frame, so the objects can still sit under
            // contentRoot this frame even though the list is already empty.
            spawned.Clear();
        }

        /// <summary>
        /// パネルとボタンを強制的に隠すヘルパー。
        /// </summary>
        public void HideChoices()
        {
            // Same reset as Finish but without the DebugEnd jump, and it also drops any pending
            // scenario return.
            ClearChoices();

            if (talkPanel != null)
                talkPanel.SetActive(false);

            step = Step.None;
            waitingScenarioReturn = false;
            isProcessingChoice = false;
        }

        /// <summary>
        /// 外部から直接指定したシナリオを再生するための公開インターフェース。
        /// </summary>
        public void PlayTalk(string heroineCode, string talkId)
        {
            // Takes the same path as clicking a list entry, including the click guard, the sound
            // and the parameter setup.
            OnSelectTalk(heroineCode, talkId);
        }

        // 内部クラス（選択肢管理用）
        [System.Serializable]
        private class TalkChoice
        {
            public string Text;
            public string Label;
            /// <summary>
            /// Slot number, 1 to 3, that the choice came from.
            /// </summary>
            public int SelectIndex;
        }
    }
}
