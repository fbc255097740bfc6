/*
 * Runs one club conversation with the selected heroine. On enable it picks a talk: a pending story
 * talk whose condition holds, or else a random unread eligible talk, with read talks flagged
 * unread again when the pool is empty. It marks the talk read and, after slg.manual.Show, plays
 * the talk's intro scenario or goes straight to step A. Each step builds up to three shuffled
 * choice buttons. A pick is scored by its slot (1 good, 2 normal, 3 bad), adds tokimeki and love
 * points, shows result and combo visuals, and jumps to Scenario plus the choice label; the
 * scenario return moves Intro→A→B→C until Finish reopens club.main.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CommonLib.EventSystem;
using CommonLib.Manager;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace UserScripts
{

/// <summary>
/// Implements IScenarioReturnReceiver so slg.JumpScenario can hand control back.
/// OnReturnFromScenario and OnScenarioReturn both lead into ContinueAfterScenario.
/// </summary>
public class ClubTalk : Utage.UguiView, IScenarioReturnReceiver
{
	[HeaderAttribute("Ref")]
	[SerializeField]
	public Slg slg;

	[SerializeField]
	public Club club;

	[SerializeField]
	public Param param;

	[SerializeField]
	public Sound sound;

	[SerializeField]
	public UtageCustom.AdvUguiManagerCustom advUguiManager;

	[SerializeField]
	public GameObject talkHotkey;

	[SerializeField]
	public GameObject talkPanelHotkey;

	[HeaderAttribute("UI")]
	[SerializeField]
	public GameObject talkPanel;

	/// <summary>
	/// Instantiated once per choice under contentRoot. It needs a Button somewhere in its children,
	/// and the choice text goes into any TMP_Text and legacy Text found there.
	/// </summary>
	[SerializeField]
	public GameObject itemPrefub;

	[SerializeField]
	public Transform contentRoot;

	[SerializeField]
	public Button buttonItem;

	[SerializeField]
	public GameObject itemPanel;

	[SerializeField]
	public GameObject result;

    /// <summary>
    /// Indexed by GetResultSpriteIndex: 0 good, 1 normal, 2 bad, and any unknown key also uses 2.
    /// </summary>
    [SerializeField]
    public List<GameObject> resultItem = new List<GameObject>();

    [SerializeField]
	public GameObject money;

	[SerializeField]
	public InputActionManager inputActionManager;

	[SerializeField]
	public Button ShiftPrev;

	[SerializeField]
	public Button ShiftNext;

	[HeaderAttribute("Combo (3択専用)")]
	[Tooltip("画面右上に出すコンボ表示の親（任意）。未設定でも動作する。")]
	[SerializeField]
	private GameObject comboCountPanel;

	[Tooltip("コンボ表示時に鳴らす専用効果音(mp3)")]
	[SerializeField]
	private AudioClip comboCountSe;

	[HeaderAttribute("Setting")]
	[SerializeField]
	private float comboDisplaySeconds = 1f;

    [Tooltip("コンボ画像。[0]=1コンボ, [1]=2コンボ, [2]=3コンボ")]
    [SerializeField]
    private List<GameObject> comboCountImages = new List<GameObject>();

    [Tooltip("コンボ画像の表示秒数")]
    [SerializeField]
    private float comboCountDisplaySeconds = 1f;

    private string tokimekiParamName = "club_tokimeki";

    /// <summary>
    /// BuildTalkCandidates and UnlockAllNormalTalks skip these ids. The id is trimmed and compared
    /// ignoring case.
    /// </summary>
    private static readonly HashSet<string> TutorialOnlyTalkIds = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "N0A1-1" };

	/// <summary>
	/// Cached by RefreshItemButtonState: true when any club talk item has Num of at least 1.
	/// OnTapItem refuses to open the item panel without it.
	/// </summary>
	private bool hasUsableItem;

    /// <summary>
    /// Set by NotifyItemUsedThisTurn and cleared each time step A, B or C begins, so at most one
    /// item can be used per step.
    /// </summary>
    private bool itemUsedThisTurn;

	private TalkData currentTalk;

	private string heroineCode;

	/// <summary>
	/// Set just before each JumpScenario. ContinueAfterScenario ignores returns while it is false,
	/// so a repeated callback advances the talk only once.
	/// </summary>
	private bool waitingScenarioReturn;

	/// <summary>
	/// Blocks a second click from starting another OnChoiceSelected before the scenario returns. It
	/// is cleared by ContinueAfterScenario, Finish and OnDisable.
	/// </summary>
	private bool isProcessingChoice;

	/// <summary>
	/// Consecutive good or normal picks in the current talk. A bad pick, OnEnable and Finish reset
	/// it; it drives the combo SE and the combo images.
	/// </summary>
	private int successChainCount;

	private Coroutine comboCoroutine;

	private Coroutine comboCountCoroutine;

	/// <summary>
	/// Read after the scenario returns, to end a three-answer talk early.
	/// </summary>
	private bool lastChoiceWasBad;

    /// <summary>
    /// Choice button instances created by CreateChoiceButton and destroyed by ClearChoices.
    /// </summary>
    private readonly List<GameObject> spawned = new List<GameObject>();

    /// <summary>
    /// Set only by OpenForcedFree and read and cleared once in Finish to decide how club.main
    /// reopens.
    /// </summary>
    private bool isFreeForcedTalk;

    /// <summary>
    /// Survives across enables so the previous talk is not picked again while other candidates
    /// exist.
    /// </summary>
    private string lastShownTalkId;

    private Step step;

    public void Update()
    {
        // Closes the item panel on the GUI close input. Hotkeys are refreshed every frame because
        // the backlog and manual can open or close outside this class.
        if (itemPanel.activeSelf && Utage.InputUtil.IsInputGuiClose())
            OnTapItemPanelClose();

        UpdateHotkeys();
    }

    private void OnEnable()
    {
        // Both panels start hidden; the talk panel appears once the first choices are built.
        SetItemVisible(false);
        SetTalkVisible(false);
        HideComboCount();

        ClubHelpButton.Apply(this, param, slg);

        Transform backLogTf = transform.Find("BackLog");
        // The optional BackLog child is hidden during the tutorial.
        if (backLogTf != null)
            backLogTf.gameObject.SetActive(!ClubHelpButton.IsTutorial(param, slg));

        hasUsableItem = false;
        itemUsedThisTurn = false;

        // The mouse-wheel backlog is allowed while this view is active and turned off again in
        // OnDisable.
        if (advUguiManager != null)
            advUguiManager.DisableMouseWheelBackLog = false;

        ResetItemEffectFlags();

        // Without the talk table or the engine params no talk can be chosen, so the view stays
        // enabled with its panels hidden.
        if (slg == null || param.tbl == null || slg.Engine == null || slg.Engine.Param == null)
            return;

        if (contentRoot == null)
            contentRoot = transform;

        if (talkPanel == null)
            talkPanel = gameObject;

        if (result != null)
            result.SetActive(false);

        // Falls back to heroine "A" when param.club or its SelectHeroine is null.
        heroineCode = (param.club?.SelectHeroine ?? "A").Trim();
        TalkData forcedStoryTalk = default(TalkData);
        string forcedStoryTalkId = GetForcedStoryTalkId(heroineCode);
        if (!string.IsNullOrEmpty(forcedStoryTalkId))
            forcedStoryTalk = param.tbl.GetTalkData(heroineCode, forcedStoryTalkId);

        // A forced story talk wins only if it exists in the table and has step A choices;
        // otherwise the random pool is used.
        if (!string.IsNullOrEmpty(forcedStoryTalk.Id) && HasAnySelectGroup(forcedStoryTalk, Step.A))
        {
            currentTalk = forcedStoryTalk;
        }
        else
        {
            List<TalkData> talks = param.tbl.GetTalkData(heroineCode);
            List<TalkData> candidates = BuildTalkCandidates(talks);

            // When every eligible talk is read, the read ones are flagged unread and the pool is
            // rebuilt once. The table is fetched again first, because the flags were changed
            // through SetTalkReadFlg.
            if (candidates.Count <= 0)
            {
                UnlockAllNormalTalks(heroineCode, talks);
                talks = param.tbl.GetTalkData(heroineCode);
                candidates = BuildTalkCandidates(talks);
            }

            // Still nothing to say, so the view returns to club.main without the drink animation.
            if (candidates.Count <= 0)
            {
                club.main.playDrinkOnNextEnable = false;

                Close();
                club.main.Open();
                return;
            }

            // Drops the previous talk from the pool. With candidates {X, Y} and lastShownTalkId X,
            // only Y is left; with only {X}, the Count > 1 test keeps X.
            if (candidates.Count > 1 && !string.IsNullOrEmpty(lastShownTalkId))
            {
                candidates.RemoveAll(t => string.Equals(t.Id, lastShownTalkId, StringComparison.OrdinalIgnoreCase));
                if (candidates.Count <= 0)
                    candidates = BuildTalkCandidates(talks);
            }

            // Random.Range with int bounds excludes the upper bound, so any index from 0 to
            // Count-1 can come out.
            currentTalk = candidates[UnityEngine.Random.Range(0, candidates.Count)];
        }
        // The talk is marked read as soon as it is chosen, before any pick, so leaving mid-talk
        // still counts it as read.
        param.tbl.SetTalkReadFlg(heroineCode, currentTalk.Id, true);
        lastShownTalkId = currentTalk.Id;

        // Starts at 0; SyncComboCountForCurrentStep sets it again for each step.
        if (param.club != null)
            param.club.TalkComb = 0;

        successChainCount = 0;
        lastChoiceWasBad = false;
        waitingScenarioReturn = false;
        isProcessingChoice = false;

        if (result != null)
        {
            result.gameObject.SetActive(false);
        }

        club.status.SetTop(0);
        club.status.gameObject.SetActive(true);

        // チュートリアル時は所持金を隠す
        if (money != null)
        {
            bool isTutorial = param != null && param.system != null && param.system.Tutorial;
            money.SetActive(!isTutorial);
        }

        // BeginIntroOrShowA is passed to slg.manual.Show as its callback, and the talk starts from
        // there.
        slg.manual.Show(this, null, BeginIntroOrShowA);
    }

    /// <summary>
    /// Clears both item effects read by IsChoiceVisibleByItemEffect. It runs on enable, disable and
    /// Finish, so an unspent effect does not carry into another talk.
    /// </summary>
    private void ResetItemEffectFlags()
    {
        if (param == null || param.club == null)
            return;

        param.club.ItemWakaru = false;
        param.club.ItemWakarukamo = false;
    }

    /// <summary>
    /// Swaps the talk panel for the item panel, but only while an item with Num of at least 1
    /// exists and none has been used in this step.
    /// </summary>
    public void OnTapItem()
    {
        if (itemUsedThisTurn)
            return;

        if (!hasUsableItem)
            return;

        SetTalkVisible(false);
        SetItemVisible(true);
    }

    public void OnTapItemPanelClose()
    {
        // 会話UIへ戻る
        SetTalkVisible(true);
        SetItemVisible(false);
    }

    /// <summary>
    /// Both combo coroutines are stopped and their handles nulled, so later StopCoroutine calls
    /// never see stale handles.
    /// </summary>
    private void OnDisable()
    {
        if (comboCoroutine != null)
        {
            StopCoroutine(comboCoroutine);
            comboCoroutine = null;
        }

        if (comboCountCoroutine != null)
        {
            StopCoroutine(comboCountCoroutine);
            comboCountCoroutine = null;
        }
        HideComboCount();

        if (result != null)
        {
            result.gameObject.SetActive(false);
        }

        ResetItemEffectFlags();

        SetItemVisible(false);
        SetTalkVisible(false);
        isProcessingChoice = false;

        if (money != null)
        {
            money.SetActive(false);
        }

        if (advUguiManager != null)
            advUguiManager.DisableMouseWheelBackLog = true;
    }

    /// <summary>
    /// Each visibility change also refreshes the hotkeys and the item button, so callers need not
    /// do so themselves.
    /// </summary>
    private void SetTalkVisible(bool visible)
    {
        talkPanel.SetActive(visible);
        UpdateHotkeys();
        RefreshItemButtonState();
    }

    private void SetItemVisible(bool visible)
    {
        itemPanel.SetActive(visible);
    }

    /// <summary>
    /// While the backlog or the manual is up, both hotkey hints are hidden. Otherwise exactly one
    /// shows: talkPanelHotkey while the talk panel is visible, talkHotkey while it is not.
    /// </summary>
    private void UpdateHotkeys()
    {
        if ((advUguiManager != null && advUguiManager.Status == Utage.AdvUiManager.UiStatus.Backlog) ||
            (slg != null && slg.manual != null && slg.manual.isActiveAndEnabled))
        {
            SetGoActive(talkHotkey, false);
            SetGoActive(talkPanelHotkey, false);
            return;
        }

        bool panelVisible = talkPanel != null && talkPanel.activeSelf;
        SetGoActive(talkHotkey, !panelVisible);
        SetGoActive(talkPanelHotkey, panelVisible);
    }

    /// <summary>
    /// Checks activeSelf first, so the per-frame call from Update does not call SetActive again on
    /// every frame.
    /// </summary>
    private static void SetGoActive(GameObject go, bool active)
    {
        if (go == null) return;
        if (go.activeSelf != active) go.SetActive(active);
    }

    /// <summary>
    /// Scans the club talk items and stops at the first with Num of at least 1; for example, with
    /// Nums 0 and 2 the result becomes true on the second item. The button is interactable only if
    /// an item exists and none was used this step.
    /// </summary>
    private void RefreshItemButtonState()
	{
		bool hasItem = false;
		var items = param.tbl.GetClubTalkItemData();
		foreach (var item in items)
		{
			if (item.Num >= 1)
			{
				hasItem = true;
				break;
			}
		}

		hasUsableItem = hasItem;

		if (buttonItem != null)
            buttonItem.interactable = hasItem && !itemUsedThisTurn;
    }

    private void BeginIntroOrShowA()
	{
		// A non-blank Scenario plays first as the intro with step Intro. ContinueAfterScenario
		// goes by step and not by the return tag.
		string scenario = currentTalk.Scenario?.Trim();
		if (!string.IsNullOrEmpty(scenario))
		{
			SetTalkVisible(false);

			step = Step.Intro;
			waitingScenarioReturn = true;

			ClearChoices();
			slg.JumpScenario(scenario, this, "ClubTalkIntroReturn");
			return;
		}

		step = Step.A;
		ResetItemUsedThisTurn();
        ShowSelectGroup(step);
    }

    public void OnReturnFromScenario()
    {
        if (slg == null)
            return;

        ContinueAfterScenario();
    }

    /// <summary>
    /// Advances the talk after each scenario. Intro goes to A. A goes to B, and B to C, only if the
    /// next group has choices; C or any other step finishes. Example: a talk with only A and B
    /// groups, normal at A shows B, and good at B finds no C group and finishes.
    /// </summary>
    private void ContinueAfterScenario()
	{
		if (!waitingScenarioReturn)
			return;

		waitingScenarioReturn = false;
		isProcessingChoice = false;

		if (step == Step.Intro)
		{
			step = Step.A;
			ResetItemUsedThisTurn();
            ShowSelectGroup(step);
			return;
		}

		if (step == Step.A)
		{
			// A three-answer talk is one with any B or C choices. In such a talk a bad pick at A
			// or B ends the talk at once.
			if (IsThreeAnswerPattern() && lastChoiceWasBad)
			{
				Finish();
				return;
			}

			if (HasAnySelectGroup(currentTalk, Step.B))
			{
				step = Step.B;
				ResetItemUsedThisTurn();
				ShowSelectGroup(step);
			}
			else
			{
				Finish();
			}

			return;
		}

		if (step == Step.B)
		{
			if (IsThreeAnswerPattern() && lastChoiceWasBad)
			{
				Finish();
				return;
			}

			if (HasAnySelectGroup(currentTalk, Step.C))
			{
				step = Step.C;
				ResetItemUsedThisTurn();
				ShowSelectGroup(step);
			}
			else
			{
				Finish();
			}

			return;
		}

		if (step == Step.C)
		{
			Finish();
			return;
		}

		Finish();
	}

	/// <summary>
	/// Tears down the choices, panels, item effects, combo displays and result, and resets TalkComb
	/// and the chain before closing.
	/// </summary>
	private void Finish()
	{
        ClearChoices();
        SetItemVisible(false);
        SetTalkVisible(false);
        ResetItemEffectFlags();
        waitingScenarioReturn = false;
        isProcessingChoice = false;

        if (comboCoroutine != null)
        {
            StopCoroutine(comboCoroutine);
            comboCoroutine = null;
        }

        if (comboCountCoroutine != null)
        {
            StopCoroutine(comboCountCoroutine);
            comboCountCoroutine = null;
        }
        HideComboCount();

        if (result != null)
        {
            result.gameObject.SetActive(false);
        }

        if (slg != null && param.club != null)
            param.club.TalkComb = 0;

        successChainCount = 0;

        // The flag is copied and cleared before Close, so the next open starts as a normal talk. A
        // free forced talk suppresses the automatic drink once; a normal talk asks club.main to
        // play the drink when it is next enabled.
        bool wasFree = isFreeForcedTalk;
        isFreeForcedTalk = false;
        Close();

        if (wasFree)
        {
            club.main.SuppressAutoDrinkOnce();
            club.main.Open();
        }
        else
        {
            club.main.playDrinkOnNextEnable = true;
            club.main.Open();
        }
    }

    /// <summary>
    /// returnTag is not read; intro and choice returns both take the same step-driven path.
    /// </summary>
    public void OnScenarioReturn(string returnTag)
{
    if (slg == null)
        return;

    ContinueAfterScenario();
}

	private void ShowSelectGroup(Step which)
	{
		SetTalkVisible(false);
		ClearChoices();
		// Runs before any button is built, so TalkComb matches this step when the pick is scored
		// later.
		SyncComboCountForCurrentStep(which);

		List<TalkChoice> choices = new List<TalkChoice>();

		// The slot number, not the button's place after shuffling, fixes the result: slot 1 good,
		// 2 normal, 3 bad.
		for (int i = 1; i <= 3; i++)
		{
			var pair = GetSelect(currentTalk, which, i);
			string text = pair.Text;
			string label = pair.Label;

			// Text falls back to the label. A slot with no label is skipped even when it has text,
			// since the label forms the scenario jump target.
			string displayText = string.IsNullOrEmpty(text) ? label : text;

			if (string.IsNullOrEmpty(displayText) || string.IsNullOrEmpty(label))
				continue;

			var choice = new TalkChoice
			{
				Text = displayText,
				Label = label,
				SelectIndex = i
			};

			if (!IsChoiceVisibleByItemEffect(choice))
				continue;

			choices.Add(choice);
		}

		// If no slot survives, the talk ends. For example, with ItemWakaru set and slot 1 empty,
		// every slot is filtered out and Finish runs.
		if (choices.Count == 0)
		{
            SetTalkVisible(true);
            SetItemVisible(false);
            Finish();
			return;
		}

		ShuffleChoices(choices);

		foreach (var choice in choices)
		{
			// Each handler captures its own choice, because a foreach variable is fresh on each
			// iteration. Extra clicks are dropped by isProcessingChoice.
			CreateChoiceButton(choice.Text, () =>
			{
                SetTalkVisible(true);
                SetItemVisible(false);

                if (isProcessingChoice)
					return;

				StartCoroutine(OnChoiceSelected(choice));
			});
		}

        SetTalkVisible(true);
        SetItemVisible(false);
        inputActionManager.ForceReselect();
        RefreshItemButtonState();
    }

    /// <summary>
    /// ItemWakaru leaves only slot 1. ItemWakarukamo leaves slots 1 and 3 and hides the normal
    /// slot. ItemWakaru wins when both are set, and everything shows without param.club.
    /// </summary>
    private bool IsChoiceVisibleByItemEffect(TalkChoice choice)
    {
        if (slg == null || param.club == null)
            return true;

        if (param.club.ItemWakaru)
        {
            return choice.SelectIndex == 1;
        }

        if (param.club.ItemWakarukamo)
        {
            return choice.SelectIndex == 1 || choice.SelectIndex == 3;
        }

        return true;
    }

    /// <summary>
    /// The order matters here. The result key comes first, and the SE reads successChainCount
    /// before it is updated. Scoring uses the TalkComb set for this step, then item effects are
    /// spent and the chain is updated. waitingScenarioReturn is set before JumpScenario so the
    /// return is accepted.
    /// </summary>
    private IEnumerator OnChoiceSelected(TalkChoice choice)
	{
		if (isProcessingChoice)
			yield break;

		isProcessingChoice = true;
		SetChoicesInteractable(false);

		// 今回の結果種別を保持
		string resultKey = GetResultKeyBySelectIndex(choice.SelectIndex);
		lastChoiceWasBad = (resultKey == "bad");

		// SE
		if (IsThreeChoiceTalkByPrefix() && IsSuccessResult(resultKey))
		{
			// 3択のGood/Normalは連鎖SE
			if (sound != null && sound.se != null)
			{
				// For example, a chain of 0 plays TalkCombo1, a chain of 2 plays TalkCombo3, and a
				// chain of 5 is clamped to TalkCombo3.
				int chain = Mathf.Clamp(successChainCount + 1, 1, 3);
				sound.se.PlayByKey($"TalkCombo{chain}");
			}
		}
		else
		{
			// 1択 or 3択Bad は通常SE
			PlayTalkChoiceSe(choice.SelectIndex);
		}

		// ときめき / Love
		ExecuteTalkResultBySelectIndex(choice.SelectIndex);

		// 効果を1回消費する
		if (slg != null && param.club != null)
		{
			param.club.ItemWakaru = false;
			param.club.ItemWakarukamo = false;
		}

		// 連鎖更新
		if (IsSuccessResult(resultKey))
			successChainCount += 1;
		else
			successChainCount = 0;

		// 選択肢を消しておく
		ClearChoices();

		// コンボ表示
		if (comboCoroutine != null)
			StopCoroutine(comboCoroutine);

		comboCoroutine = StartCoroutine(TryShowComboAsync(resultKey));

		// 連鎖表示
		if (IsThreeChoiceTalkByPrefix() && IsSuccessResult(resultKey))
		{
			if (comboCountCoroutine != null)
				StopCoroutine(comboCountCoroutine);

			// Started after the increment, so the first success shows image index 0.
			comboCountCoroutine = StartCoroutine(TryShowComboCountAsync(successChainCount));
		}

		// 選択肢→次の演出へ
		waitingScenarioReturn = true;
		Debug.Log("[ClubTalk JumpScenario] " + currentTalk.Scenario + choice.Label);
		// The jump target is Scenario with the choice label appended directly, with no separator.
		slg.JumpScenario(currentTalk.Scenario + choice.Label, this, "ClubTalkSelectReturn");
	}

	/// <summary>
	/// One SE key per slot; any other index plays nothing.
	/// </summary>
	private void PlayTalkChoiceSe(int selectIndex)
	{
		if (sound == null)
			return;

		switch (selectIndex)
		{
			case 1:
				sound.se.PlayByKey("TalkGood");
				break;
			case 2:
				sound.se.PlayByKey("TalkNormal");
				break;
			case 3:
				sound.se.PlayByKey("TalkBad");
				break;
		}
	}

	/// <summary>
	/// Shows exactly one result image for comboDisplaySeconds. OnChoiceSelected stops any running
	/// instance first, so a quick later pick replaces the display.
	/// </summary>
	private IEnumerator TryShowComboAsync(string resultKey)
    {
        if (result == null)
            yield break;

        int spriteIndex = GetResultSpriteIndex(resultKey);
        if (spriteIndex < 0 || spriteIndex >= resultItem.Count || resultItem[spriteIndex] == null)
            yield break;

        // 前回表示を消す
        for (int i = 0; i < resultItem.Count; i++)
        {
            if (resultItem[i] != null)
                resultItem[i].SetActive(false);
        }

        // 対象だけ表示
        resultItem[spriteIndex].SetActive(true);

        // 表示ON
        result.gameObject.SetActive(true);

        // 秒数だけ表示
        yield return new WaitForSeconds(comboDisplaySeconds);

        // 自然に消す
        if (result != null)
            result.gameObject.SetActive(false);

        comboCoroutine = null;
    }

    /// <summary>
    /// Unknown keys show the bad image, matching the bad fallback in GetResultKeyBySelectIndex.
    /// </summary>
    private int GetResultSpriteIndex(string resultKey)
    {
        switch (resultKey)
        {
            case "good":
                return 0;
            case "normal":
                return 1;
            case "bad":
                return 2;
            default:
                return 2;
        }
    }

    /// <summary>
    /// Looks at the text before the first '-' and checks whether its last character is '3'. For
    /// example, "N0A3-5" gives "N0A3", which is true, and "N1A1-1" gives false.
    /// </summary>
    private bool IsThreeChoiceTalkByPrefix()
    {
        string prefix = GetTalkPrefix(currentTalk.Id);
        return !string.IsNullOrEmpty(prefix) && prefix[prefix.Length - 1] == '3';
    }

    /// <summary>
    /// The index is comboCount minus one, clamped. With three images, comboCount 1 shows index 0
    /// and comboCount 4 shows index 2. The panel is optional, and the SE plays only when a clip is
    /// set.
    /// </summary>
    private IEnumerator TryShowComboCountAsync(int comboCount)
    {
        if (comboCountImages == null || comboCountImages.Count == 0)
        {
            comboCountCoroutine = null;
            yield break;
        }

        int index = Mathf.Clamp(comboCount - 1, 0, comboCountImages.Count - 1);

        for (int i = 0; i < comboCountImages.Count; i++)
        {
            if (comboCountImages[i] != null)
                comboCountImages[i].SetActive(i == index);
        }

        if (comboCountPanel != null)
            comboCountPanel.SetActive(true);

        if (comboCountSe != null && sound != null && sound.se != null)
            sound.se.PlayWithClip(comboCountSe);

        yield return new WaitForSeconds(comboCountDisplaySeconds);

        HideComboCount();
        comboCountCoroutine = null;
    }

    private void HideComboCount()
    {
        if (comboCountImages != null)
        {
            for (int i = 0; i < comboCountImages.Count; i++)
            {
                if (comboCountImages[i] != null)
                    comboCountImages[i].SetActive(false);
            }
        }

        if (comboCountPanel != null)
            comboCountPanel.SetActive(false);
    }


    /// <summary>
    /// Normal counts as a success, so the chain breaks only on bad.
    /// </summary>
    private bool IsSuccessResult(string resultKey)
    {
        return resultKey == "good" || resultKey == "normal";
    }


    /// <summary>
    /// Disables every spawned button right after a pick, as a second guard beside
    /// isProcessingChoice. Destroyed entries compare equal to null through Unity's overloaded ==.
    /// </summary>
    private void SetChoicesInteractable(bool interactable)
	{
		for (int i = 0; i < spawned.Count; i++)
		{
			if (spawned[i] == null)
				continue;

			Button btn = spawned[i].GetComponentInChildren<Button>(true);
			if (btn != null)
				btn.interactable = interactable;
		}
	}

	/// <summary>
	/// The instance is added to spawned before the Button check, so ClearChoices destroys it even
	/// when the prefab has no button.
	/// </summary>
	private void CreateChoiceButton(string text, Action onClick)
	{
		if (itemPrefub == null)
			return;

		GameObject go = Instantiate(itemPrefub, contentRoot);
		spawned.Add(go);

		Button btn = go.GetComponentInChildren<Button>(true);
		if (btn == null)
			return;

		TMP_Text tmp = go.GetComponentInChildren<TMP_Text>(true);
		if (tmp != null)
			tmp.text = text;

		Text legacy = go.GetComponentInChildren<Text>(true);
		if (legacy != null)
			legacy.text = text;

		// Runtime listeners are cleared first, so this onClick is the only one added here.
		btn.onClick.RemoveAllListeners();
        btn.onClick.AddListener(() => onClick?.Invoke());
    }

    /// <summary>
    /// Also hides both panels. Unity's Destroy completes later in the frame, but the list is
    /// emptied now, so no new buttons get mixed up with the old ones.
    /// </summary>
    private void ClearChoices()
    {
        SetItemVisible(false);
        SetTalkVisible(false);

        for (int i = 0; i < spawned.Count; i++)
        {
            if (spawned[i] != null)
                Destroy(spawned[i]);
        }
        spawned.Clear();
    }

    /// <summary>
    /// A story talk id with an optional gate; a null Condition means the talk is always eligible.
    /// </summary>
    private struct StoryTalk
    {
        public string Id;
        public Func<bool> Condition;

        public StoryTalk(string id, Func<bool> condition)
        {
            Id = id;
            Condition = condition;
        }
    }

    /// <summary>
    /// The list order is the priority: GetForcedStoryTalkId returns the first entry that qualifies.
    /// Unknown heroine codes get an empty list.
    /// </summary>
    private List<StoryTalk> GetStoryTalks(string heroineCode)
    {
        switch ((heroineCode ?? "").Trim().ToUpperInvariant())
        {
            case "A":
                return new List<StoryTalk>
                {
                    new StoryTalk("N0A3-5", null),
                    // AfterCount が1以上になったら出す
                    new StoryTalk("N1A1-1", () => GetHeroineAfterCount("A") >= 1)
                };
            case "B":
                return new List<StoryTalk>
                {
                    new StoryTalk("M0A3-1", null),
                    // M0A3-1 を読んだ後に出す
                    new StoryTalk("M0A1-2", () => IsTalkRead("B", "M0A3-1"))
                };
            case "C":
                return new List<StoryTalk>
                {
                    // C既存: 最初の任意で出す
                    new StoryTalk("Y0A1-1", null)
                };
            default:
                return new List<StoryTalk>();
        }
    }

    /// <summary>
    /// A story talk qualifies when it exists in the table, is unread, has step A choices, and its
    /// condition is null or true. For heroine "B", M0A3-1 is returned while unread; after it is
    /// read, M0A1-2 qualifies; once both are read, "" sends OnEnable to the random pool.
    /// </summary>
    private string GetForcedStoryTalkId(string heroineCode)
    {
        if (param == null || param.tbl == null)
            return "";

        foreach (StoryTalk storyTalk in GetStoryTalks(heroineCode))
        {
            if (string.IsNullOrEmpty(storyTalk.Id))
                continue;

            TalkData t = param.tbl.GetTalkData(heroineCode, storyTalk.Id);
            if (string.IsNullOrEmpty(t.Id) || t.ReadFlg || !HasAnySelectGroup(t, Step.A))
                continue;

            if (storyTalk.Condition != null && !storyTalk.Condition())
                continue;

            return storyTalk.Id;
        }

        return "";
    }

	/// <summary>
	/// True only for heroines B and C outside the tutorial, when their first story talk exists, is
	/// unread and has step A choices. Only entry 0 is checked, and its Condition is not evaluated.
	/// </summary>
	public bool ShouldAutoOpenFirstDrinkTalk()
	{
		if (param == null || param.tbl == null || param.club == null)
			return false;

		if (param.system != null && param.system.Tutorial)
			return false;

        string autoHeroine = (param.club.SelectHeroine ?? "A").Trim().ToUpperInvariant();
        if (autoHeroine != "B" && autoHeroine != "C")
            return false;

        List<StoryTalk> storyTalks = GetStoryTalks(autoHeroine);
        if (storyTalks.Count == 0)
            return false;

        string autoTalkId = storyTalks[0].Id;
        if (string.IsNullOrEmpty(autoTalkId))
            return false;

        TalkData talk = param.tbl.GetTalkData(autoHeroine, autoTalkId);
        if (string.IsNullOrEmpty(talk.Id))
            return false;

        if (talk.ReadFlg)
            return false;

        if (!HasAnySelectGroup(talk, Step.A))
            return false;

		return true;
	}

	/// <summary>
	/// The flag is set before Open, and Finish later reads it to suppress the automatic drink once.
	/// </summary>
	public void OpenForcedFree(Utage.UguiView prevView)
	{
		isFreeForcedTalk = true;
		Open(prevView);
	}


    /// <summary>
    /// Returns 0 when the table is missing.
    /// </summary>
    private int GetHeroineAfterCount(string heroineCode)
    {
        if (param == null || param.tbl == null)
            return 0;

        HeroineData hero = param.tbl.GetHeroineData(heroineCode);
        return hero.AfterCount;
    }

    /// <summary>
    /// False when the id is not in the table, which shows up as an empty Id.
    /// </summary>
    private bool IsTalkRead(string heroineCode, string talkId)
    {
        if (param == null || param.tbl == null)
            return false;

        TalkData td = param.tbl.GetTalkData(heroineCode, talkId);
        return !string.IsNullOrEmpty(td.Id) && td.ReadFlg;
    }

    private static bool IsTutorialOnlyTalk(string talkId)
    {
        if (string.IsNullOrEmpty(talkId))
            return false;

        return TutorialOnlyTalkIds.Contains(talkId.Trim());
    }

    /// <summary>
    /// Returns the trimmed text before the first '-', or the whole trimmed id when there is no '-',
    /// or "" for null or empty input.
    /// </summary>
    private static string GetTalkPrefix(string talkId)
    {
        if (string.IsNullOrEmpty(talkId))
            return "";

        string s = talkId.Trim();
        int index = s.IndexOf('-');
        if (index < 0)
            return s;

        return s.Substring(0, index);
    }

    /// <summary>
    /// Keeps talks that are unread, not tutorial-only, have a true Cond and have step A choices.
    /// Story talk ids are not excluded, so they can also come up at random.
    /// </summary>
    private List<TalkData> BuildTalkCandidates(List<TalkData> talks)
    {
        List<TalkData> result = new List<TalkData>(talks != null ? talks.Count : 0);
        if (talks == null)
            return result;

        foreach (var t in talks)
        {
            if (t.ReadFlg)
                continue;
            
            if (IsTutorialOnlyTalk(t.Id))
                continue;

            if (!IsCondTrue(t.Cond))
                continue;

            // 選択肢があるトークのみ出す
            if (!HasAnySelectGroup(t, Step.A))
                continue;

            result.Add(t);
        }

        return result;
    }

    /// <summary>
    /// Re-flags as unread only the read talks that BuildTalkCandidates would then accept. Ids in
    /// ParamTbl.PermanentTalkIds stay read, and so do empty ids.
    /// </summary>
    private void UnlockAllNormalTalks(string heroineCode, List<TalkData> talks)
    {
        if (talks == null || talks.Count == 0)
            return;

        foreach (var t in talks)
        {
            if (string.IsNullOrEmpty(t.Id))
                continue;

            if (!t.ReadFlg)
                continue;

            if (IsTutorialOnlyTalk(t.Id))
                continue;

            if (ParamTbl.PermanentTalkIds.Contains(t.Id))
                continue;

            if (!IsCondTrue(t.Cond))
                continue;

            // 選択肢を持たない会話は未読に戻さない
            if (!HasAnySelectGroup(t, Step.A))
                continue;

            param.tbl.SetTalkReadFlg(heroineCode, t.Id, false);
        }
    }
		
	/// <summary>
	/// A slot counts when either its text or its label is non-empty. ShowSelectGroup is stricter
	/// and needs a label, so a group can pass here yet yield no buttons.
	/// </summary>
	private static bool HasAnySelectGroup(TalkData t, Step which)
    {
        for (int i = 1; i <= 3; i++)
        {
            var (text, label) = GetSelect(t, which, i);
            if (!string.IsNullOrEmpty(text) || !string.IsNullOrEmpty(label))
                return true;
        }
        return false;
    }

    /// <summary>
    /// The index is clamped to 1..3, so 0 reads slot 1 and 7 reads slot 3. Steps other than A, B
    /// and C return a pair of nulls.
    /// </summary>
    private static (string Text, string Label) GetSelect(TalkData t, Step which, int index)
    {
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
        }

        return default;
    }

    /// <summary>
    /// A Fisher–Yates shuffle. Range(0, i + 1) includes i, so an element may stay put; with 3
    /// items, i=2 draws j from 0..2, then i=1 draws j from 0..1.
    /// </summary>
    private void ShuffleChoices<T>(List<T> list)
	{
		if (list == null || list.Count <= 1)
			return;

		for (int i = list.Count - 1; i > 0; i--)
		{
			int j = UnityEngine.Random.Range(0, i + 1);
			(list[i], list[j]) = (list[j], list[i]);
		}
	}

	/// <summary>
	/// A blank condition is true, and a literal TRUE or FALSE in any case is taken as is. Any other
	/// text is evaluated by slg.Engine.Param as a boolean expression.
	/// </summary>
	private bool IsCondTrue(string cond)
    {
        if (string.IsNullOrWhiteSpace(cond))
            return true;

        string s = cond.Trim();

        if (string.Equals(s, "TRUE", StringComparison.OrdinalIgnoreCase))
            return true;

        if (string.Equals(s, "FALSE", StringComparison.OrdinalIgnoreCase))
            return false;

        return slg.Engine.Param.CalcExpressionBoolean(s);
    }

    /// <summary>
    /// Scores one pick. Both gains are 0 on bad, because the multiplier is 0 and the Apply methods
    /// skip non-positive gains.
    /// </summary>
    private void ExecuteTalkResultBySelectIndex(int selectIndex)
	{
		string resultKey = GetResultKeyBySelectIndex(selectIndex);

		// ときめき加算
		int gain = CalculateTokimekiGain(resultKey);
		ApplyTokimekiGain(gain);

		int lovePointGain = CalculateLovePointGain(resultKey);
		ApplyHeroineLovePointGain(lovePointGain);

		Debug.Log($"[Tokimeki] ときめき上昇値={gain} (Step={step}, Result={resultKey}, LovePointGain={lovePointGain})");
	}

	private string GetResultKeyBySelectIndex(int selectIndex)
	{
		switch (selectIndex)
		{
			case 1:
				return "good";
			case 2:
				return "normal";
			case 3:
				return "bad";
			default:
				// ここに来るのはバグなので、安全側に倒してBadを返す
				return "bad";
		}
	}

	/// <summary>
	/// Any B or C choice data makes a talk three-answer.
	/// </summary>
	private bool IsThreeAnswerPattern()
	{
		// 3回答の会話はB/Cに選択肢がある
		return HasAnySelectGroup(currentTalk, Step.B) || HasAnySelectGroup(currentTalk, Step.C);
	}

	/// <summary>
	/// TalkComb equals the number of steps already passed: A=0, B=1, C=2. A bad pick ends a
	/// three-answer talk, so reaching B means A was good or normal. One-answer talks always use 0.
	/// </summary>
	private void SyncComboCountForCurrentStep(Step which)
	{
		if (slg == null || param.club == null)
			return;

		if (!IsThreeAnswerPattern())
		{
			param.club.TalkComb = 0;
			return;
		}

		switch (which)
		{
			case Step.A:
				param.club.TalkComb = 0;
				break;

			case Step.B:
				param.club.TalkComb = 1;
				break;

			case Step.C:
				param.club.TalkComb = 2;
				break;
		}
	}

	/// <summary>
	/// Worked example for a three-answer talk with Looks 45, Talk 60, TalkComb 1, food 0.5,
	/// ItemKousui set and HeroineYoi 0. The parts are looksBase 6, combo 1, food 0.5, talkBonus 3,
	/// kousui 1 and yoi 0, so raw is 11.5, floored to 11. Good gives 22, which stays 22; normal
	/// gives 11, rounded up to 12.
	/// </summary>
	private int CalculateTokimekiGain(string resultKey)
    {
        bool isThreeAnswer = IsThreeAnswerPattern();

        int looks = (slg != null && param.status != null) ? param.status.Looks : 0;
        int talk = (slg != null && param.status != null) ? param.status.Talk : 0;
        int comb = (slg != null && param.club != null) ? param.club.TalkComb : 0;
        bool kousui = (slg != null && param.club != null) ? param.club.ItemKousui : false;
        int yoi = (slg != null && param.club != null) ? param.club.HeroineYoi : 0;

        // 基礎ときめき = 見た目ボーナス
        int looksBase = isThreeAnswer
            ? GetLooksBase_3Answer(looks)
            : GetLooksBase_1Answer(looks);

        // コンボボーナス = 3択式のコンボ値
        int comboBonus = isThreeAnswer
            ? GetComboBonus_3Answer(comb)
            : 0; // 1択式では使わない

        // 食べ物FLAG
        float food = 0;
        if (slg != null && param.club != null)
        {
            food = isThreeAnswer
                ? param.club.FoodTalk3Tokimeki
                : param.club.FoodTalk1Tokimeki;
        }

        // おしゃべりボーナス
        int talkBonus = isThreeAnswer
            ? GetTalkBonus_3Answer(talk)
            : GetTalkBonus_1Answer(talk);

        // 香水フラグ: 1択=+2, 3択=+1
        int kousuiBonus = isThreeAnswer
            ? GetBoolBonusFromBoolean(kousui, 1)
            : GetBoolBonusFromBoolean(kousui, 2);

        // ヒロインの酔いフラグ: 1択=+2, 3択=+1
        int yoiBonus = isThreeAnswer
            ? GetBoolBonusFromInt(yoi, 1)
            : GetBoolBonusFromInt(yoi, 2);

        int multiplier = GetResultMultiplier(resultKey);

        // Bad は multiplier=0 なので、ここが 0 になる
        float raw = looksBase + comboBonus + food + talkBonus + kousuiBonus + yoiBonus;
        // Flooring drops any fractional food bonus before the multiplier applies.
        int normalScore = Mathf.FloorToInt(raw);
        int finalScore = normalScore * multiplier;

        string patternName = isThreeAnswer ? "3回答" : "1回答";

        Debug.Log($"[Tokimeki] pattern={patternName}, result={resultKey}, looksBase={looksBase}, comboBonus={comboBonus}, foodBonus={food}, talkBonus={talkBonus}, kousuiBonus={kousuiBonus}, yoiBonus={yoiBonus} => raw={normalScore} x{multiplier} = {finalScore}");

        // Rounds up to the next even number (11 becomes 12, 22 stays 22) and never goes below 0.
        return Mathf.Max(0, Mathf.CeilToInt(finalScore / 2f) * 2);
    }

    /// <summary>
    /// Worked example for a one-answer talk with Talk 35 and food 0: talkBase is 5. Good gives 10,
    /// halved to 5; normal gives 5, halved and rounded up to 3.
    /// </summary>
    private int CalculateLovePointGain(string resultKey)
	{
		bool isThreeAnswer = IsThreeAnswerPattern();

		int talk = (slg != null && param.status != null) ? param.status.Talk : 0;
		int comb = (slg != null && param.club != null) ? param.club.TalkComb : 0;

		// 基礎愛情 = おしゃべり
		int talkBase = isThreeAnswer
			? GetTalkBaseForLove_3Answer(talk)
			: GetTalkBaseForLove_1Answer(talk);

		// コンボボーナス = 3択式のコンボ値
		int comboBonus = isThreeAnswer
			? GetComboBonus_3Answer(comb)
			: 0; // 1択式では使わない

		// 食べ物FLAG
		float food = 0f;
		if (slg != null && param.club != null)
		{
			food = isThreeAnswer
				? param.club.FoodTalk3LovePoint
				: param.club.FoodTalk1LovePoint;
		}

		int multiplier = GetResultMultiplier(resultKey);

		// Bad は multiplier=0 なので、ここが 0 になる
		float raw = talkBase + comboBonus + food;
		int normalScore = Mathf.FloorToInt(raw);
		int finalScore = normalScore * multiplier;

		return Mathf.Max(0, Mathf.CeilToInt(finalScore / 2f));
	}

	/// <summary>
	/// Integer division with looks clamped to 0..100: Looks 0 gives 3, 47 gives 12, and 100 gives
	/// 23.
	/// </summary>
	private int GetLooksBase_1Answer(int looks)
    {
        looks = Mathf.Clamp(looks, 0, 100);
        return (looks / 5) + 3;
    }

    /// <summary>
    /// Looks 0 gives 2, 45 gives 6, and 100 gives 12.
    /// </summary>
    private int GetLooksBase_3Answer(int looks)
    {
        looks = Mathf.Clamp(looks, 0, 100);

        // 3回答では /10 で半分にする
        return (looks / 10) + 2;
    }

    private int GetTalkBonus_1Answer(int talk)
    {
        talk = Mathf.Clamp(talk, 0, 100);
        return talk / 10;
    }

    /// <summary>
    /// Talk 99 gives 4 and Talk 100 gives 5; at 100 the fixed 5 matches 100/20 anyway.
    /// </summary>
    private int GetTalkBonus_3Answer(int talk)
    {
        talk = Mathf.Clamp(talk, 0, 100);

        // 3回答では /20 で半分にする
        // ただし会話技術100のときは +5 に固定
        if (talk >= 100)
            return 5;

        return talk / 20;
    }

    /// <summary>
    /// Talk 0 gives 2 and Talk 100 gives 12.
    /// </summary>
    private int GetTalkBaseForLove_1Answer(int talk)
    {
        talk = Mathf.Clamp(talk, 0, 100);
        return (talk / 10) + 2;
    }

    /// <summary>
    /// Talk 0 gives 1 and Talk 100 gives 6.
    /// </summary>
    private int GetTalkBaseForLove_3Answer(int talk)
    {
        talk = Mathf.Clamp(talk, 0, 100);

        // 3回答では /20 で半分にする
        return (talk / 20) + 1;
    }

    /// <summary>
    /// Passes TalkComb through, clamped to 0..2, so step A adds 0, B adds 1 and C adds 2.
    /// </summary>
    private int GetComboBonus_3Answer(int combo)
    {
        combo = Mathf.Clamp(combo, 0, 2);

        // 3択式のコンボボーナス:
        // 1コンボ=+0, 2コンボ=+1, 3コンボ=+2
        return combo;
    }

    /// <summary>
    /// Any positive value earns the bonus; zero or a negative value earns nothing.
    /// </summary>
    private int GetBoolBonusFromInt(int value, int bonusIfTrue)
    {
        if (value <= 0)
            return 0;

        return bonusIfTrue;
    }

    private int GetBoolBonusFromBoolean(bool value, int bonusIfTrue)
    {
        if (!value)
            return 0;

        return bonusIfTrue;
    }

    /// <summary>
    /// Unknown keys score like bad and give nothing.
    /// </summary>
    private int GetResultMultiplier(string resultKey)
    {
        switch (resultKey)
        {
            case "good":
                return 2;

            case "normal":
                return 1;

            case "bad":
                return 0;

            default:
                return 0;
        }
    }

    /// <summary>
    /// Adds the gain straight to param.club.Tokimeki, then has club.main.ParamCheck run. A zero
    /// gain returns early, so ParamCheck is not called on a bad pick.
    /// </summary>
    private void ApplyTokimekiGain(int gain)
	{
		if (gain <= 0)
			return;

		if (slg == null || slg.Engine == null || slg.Engine.Param == null)
			return;

		if (string.IsNullOrWhiteSpace(tokimekiParamName))
			return;

		if (param.club == null)
			return;

		int before = param.club.Tokimeki;
		int after = before + gain;
		param.club.Tokimeki = after;
		club.main.ParamCheck();
	}

	/// <summary>
	/// The points are added through club.main.AddHeroineLovePoint; the local hero is fetched only
	/// for the before and after logs.
	/// </summary>
	private void ApplyHeroineLovePointGain(int gain)
	{
		if (gain <= 0)
			return;

		if (slg == null || param.club == null)
			return;

		HeroineData hero = param.tbl.GetHeroineData(param.club.SelectHeroine);

        Debug.Log($"[ClubTalk BEFORE Add] Heroine={param.club.SelectHeroine}, LovePoint={hero.LovePoint}, Love={hero.Love}, Gain={gain}");
        club.main.AddHeroineLovePoint(gain);

        Debug.Log($"[ClubTalk AFTER Add] Heroine={param.club.SelectHeroine}, LovePoint={hero.LovePoint}, Love={hero.Love}");
    }

    /// <summary>
    /// Rebuilds the current step's choices, so item effects set during item selection filter them
    /// now; the rebuild also reshuffles. Steps None and Intro are left alone.
    /// </summary>
    public void ReturnFromItemSelect()
    {
        SetTalkVisible(true);
        SetItemVisible(false);

        // 会話選択中に戻ったら、現在のStepを再表示
        if (step == Step.A || step == Step.B || step == Step.C)
        {
            ShowSelectGroup(step);
        }
    }

    /// <summary>
    /// Locks the item button until the next step begins.
    /// </summary>
    public void NotifyItemUsedThisTurn()
    {
        itemUsedThisTurn = true;
        RefreshItemButtonState();
    }

    private void ResetItemUsedThisTurn()
    {
        itemUsedThisTurn = false;
        RefreshItemButtonState();
    }


    /// <summary>
    /// SelectIndex is the slot, 1 to 3, that decides the result; it is independent of where the
    /// button ends up after shuffling.
    /// </summary>
    [Serializable]
    private class TalkChoice
    {
        public string Text;
        public string Label;
        public int SelectIndex;
    }

    /// <summary>
    /// None is the field's starting value. ContinueAfterScenario sends any step other than Intro, A
    /// or B to Finish.
    /// </summary>
    private enum Step
    {
        None,
        Intro,
        A,
        B,
        C,
        End
    }
}

}
