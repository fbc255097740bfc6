/*
 * Lists the skinship commands open to the selected heroine as a paged list of spawned item
 * buttons, and runs a chosen command against heroine love, the club Tokimeki value and
 * scenario-engine parameters. On enable it shows the club status, rebuilds the filtered and sorted
 * command list, and focuses the first item. Each Update handles back input and arrow-key paging at
 * the list edges, then caches the selection so the next frame can tell whether navigation moved
 * it. Clicking an item hides the list and calls Execute. Execute checks route, VIP, trial and
 * AfterCount, compares love against a border that a done previous stage can lower, and applies
 * success or failure effects. It then writes the outcome into engine parameters and can jump to a
 * result scenario whose "Main" return tag reopens the club main view.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using TMPro;
using Utage;
using CommonLib.EventSystem;

namespace UserScripts
{
    /// <summary>
    /// Implements IScenarioReturnReceiver so that slg.JumpScenario can hand control back through
    /// OnScenarioReturn with the tag passed at the jump.
    /// </summary>
    public class ClubSkinship : UguiView, IScenarioReturnReceiver
    {
        /// <summary>
        /// Snapshot of one execution, filled step by step in ExecuteInternal. When a check fails,
        /// only Error is set and Executed and Success stay false, so callers should check Executed
        /// before reading the numeric fields.
        /// </summary>
        [Serializable]
        public struct SkinshipCommandResult
        {
            public bool Executed;
            public bool Success;

            public SkinshipData Master;

            public string HeroineId;

            public bool R18;
            public bool Vip;

            public int BaseBorder;
            /// <summary>
            /// BaseBorder minus DiscountFromPrevious, floored at 0. Success is LoveBefore &gt;=
            /// this value.
            /// </summary>
            public int EffectiveBorder;
            public int DiscountFromPrevious;

            public int LoveBefore;
            public int LoveAfter;

            public int TokimekiBefore;
            public int TokimekiAfter;

            public int KusuguriCountBefore;
            public int KusuguriCountAfter;
            /// <summary>
            /// 0 for types other than Kusuguri, otherwise 1 or 2 depending on KusuguriCountAfter;
            /// see ResolveKusuguriZone.
            /// </summary>
            public int KusuguriZone;

            public string ScenarioLabel;
            public string Error;
        }

        /// <summary>
        /// ResolveScenarioLabel returns this for every command, so every jump made by Execute
        /// targets this one label.
        /// </summary>
        private const string ResultScenarioLabel = "ClubSkinshipResult";

        [Header("Ref")]
        [SerializeField] public Adv adv;
        [SerializeField] public Slg slg;
        [SerializeField] public Club club;
        [SerializeField] public Param param;
        [SerializeField] private CommonLib.Manager.Sound sound;
        [SerializeField] public GameObject hotkey;

        [Header("Optional UI")]
        [SerializeField] private Transform contentRoot;
        [SerializeField] private GameObject itemPrefab;
        [SerializeField] private GameObject shift;
        [SerializeField] private Button shiftUp;
        [SerializeField] private Button shiftDown;
        [SerializeField] private InputActionManager inputActionManager;
        [SerializeField] private Button buttonBack;
        [SerializeField] private bool autoRefreshOnOpen = true;
        /// <summary>
        /// When false, Execute still applies effects and stores parameters, but it neither hides
        /// the view nor jumps. ExecuteWithoutJump always behaves this way.
        /// </summary>
        [SerializeField] private bool autoJumpScenarioOnExecute = true;

        [Header("Paging")]
        [SerializeField] private int pageSize = 3;

        [Header("Edge Shift")]
        [SerializeField] private bool enableEdgeShiftByArrow = true;
        /// <summary>
        /// Seconds of unscaled time after an arrow-key page shift during which further edge shifts
        /// are ignored, so one press cannot turn several pages in quick succession.
        /// </summary>
        [SerializeField] private float edgeShiftInputCooldown = 0.15f;

        /// <summary>
        /// Item instances for the current page only, in display order. An index into this list is
        /// the "visible index" used by the selection and focus code.
        /// </summary>
        private readonly List<GameObject> spawned = new List<GameObject>();
        /// <summary>
        /// Full filtered and sorted command list across all pages. Only Refresh rebuilds it; paging
        /// only re-slices it.
        /// </summary>
        private readonly List<SkinshipData> currentCommands = new List<SkinshipData>();

        private int currentPageIndex = 0;

        private float nextEdgeShiftTime = 0f;

        /// <summary>
        /// Selection as seen at the end of the previous Update. HandleEdgeShiftInput runs before
        /// CacheCurrentSelection, so it compares this frame's selection against last frame's.
        /// </summary>
        private GameObject lastSelectedObject = null;
        private int lastSelectedVisibleIndex = -1;

        void Awake()
        {
            // Binding once in Awake rather than in OnEnable keeps listeners from stacking on
            // repeated opens, and the bind method also removes before adding.
            BindShiftButtons();
        }

        void OnDestroy()
        {
            UnbindShiftButtons();
        }

        void OnEnable()
        {
            // Restores the visibility that ExecuteInternal clears with SetContentVisible(false)
            // before jumping to a scenario.
            SetContentVisible(true);

            ClubHelpButton.Apply(this, param, slg);

            if (buttonBack != null)
            {
                // Hidden during the tutorial; HandleBackInput also ignores close input then, so
                // the tutorial cannot leave this view by going back.
                buttonBack.gameObject.SetActive(!IsTutorial());
            }

            if (this.club != null && this.club.status != null)
            {
                // チュートリアル中とそれ以外で表示位置を切り替える
                bool tutorial = IsTutorial();

                // Status top offset is 0 during the tutorial and 120 otherwise, and money is
                // hidden and not refreshed during the tutorial.
                this.club.status.SetTop(tutorial ? 0f : 120f);
                this.club.status.Show();

                // money表示も同時に
                if (this.club.status.money != null)
                {
                    this.club.status.money.gameObject.SetActive(!tutorial);
                    if (!tutorial)
                        this.club.status.money.Refresh();
                }
            }

            if (shift != null)
            {
                shift.SetActive(true);
            }

            // Refresh rebuilds the list and returns to page 0. Otherwise the previous page index
            // and spawned items stay as they were, and only the shift button states are
            // recomputed.
            if (autoRefreshOnOpen)
            {
                Refresh();
            }
            else
            {
                UpdateShiftButtons();
            }

            slg.manual.Show(this, hotkey);
        }

        /// <summary>
        /// Order matters here: back and edge-shift handling read the lastSelected fields before
        /// CacheCurrentSelection overwrites them for this frame.
        /// </summary>
        new void Update()
        {
            HandleBackInput();
            HandleEdgeShiftInput();
            CacheCurrentSelection();
        }

        /// <summary>
        /// Back入力でClubMainへ戻る
        /// </summary>
        private void HandleBackInput()
        {
            if (!isActiveAndEnabled)
                return;

            if (IsTutorial())
                return;

            // While the canvas group is non-interactable, back input is ignored. This includes the
            // hidden state SetContentVisible(false) sets before a scenario jump.
            var cg = CanvasGroup;
            if (cg != null && !cg.interactable)
                return;

            if (InputUtil.IsInputGuiClose())
            {
                BackToMain();
            }
        }

        public void BackToMain()
        {
            Close();

            if (this.club != null && this.club.main != null)
            {
                // Called before Open. ExecuteInternal's scenario path instead sets
                // playDrinkOnNextEnable, so the two ways back to main set opposite drink flags.
                this.club.main.SuppressAutoDrinkOnce();
                this.club.main.Open();
            }
        }

        public override void OnTapBack()
        {
            BackToMain();
        }

        private bool IsTutorial()
        {
            return param != null && param.system != null && param.system.Tutorial;
        }

        /// <summary>
        /// Records the selected object and which spawned item contains it, or -1 when it lies
        /// outside every item. Clears both when there is no event system or no selection.
        /// </summary>
        private void CacheCurrentSelection()
        {
            if (EventSystem.current == null)
            {
                lastSelectedObject = null;
                lastSelectedVisibleIndex = -1;
                return;
            }

            GameObject cur = EventSystem.current.currentSelectedGameObject;

            if (cur == null)
            {
                lastSelectedObject = null;
                lastSelectedVisibleIndex = -1;
                return;
            }

            lastSelectedObject = cur;
            lastSelectedVisibleIndex = GetSelectedVisibleIndex(cur);
        }

        /// <summary>
        /// Returns an empty list when slg or the table is missing. Otherwise it applies the same
        /// route, VIP, trial and AfterReq rules that ExecuteInternal checks again for a single ID.
        /// </summary>
        public List<SkinshipData> GetAvailableCommands()
        {
            List<SkinshipData> result = new List<SkinshipData>();

            if (slg == null || param.tbl == null)
                return result;

            bool currentR18 = GetCurrentR18();
            bool currentVip = GetCurrentVip();
            bool currentTrial = GetCurrentTrial();
            int currentAfterCount = GetCurrentHeroineAfterCount();

            foreach (SkinshipData data in param.tbl.GetSkinshipData())
            {
                // Requires an exact match, so R18 commands show only on the R18 route and non-R18
                // commands only off it.
                if (data.R18 != currentR18)
                    continue;

                if (data.Vip && !currentVip)
                    continue;

                // 体験版では Trial==true のコマンドのみ表示する
                if (currentTrial && !data.Trial)
                    continue;

                // With no selected heroine or no heroine record, AfterCount is 0, so only commands
                // with AfterReq <= 0 remain.
                if (currentAfterCount < data.AfterReq)
                    continue;

                result.Add(data);
            }

            // Sorts by Border, then by ID. For example, S2 (10), SN1 (10) and S3 (5) sort as S3,
            // S2, SN1: the lower border comes first, and on a tie the S prefix comes before SN.
            result.Sort(CompareSkinshipData);
            return result;
        }

        public void Refresh()
        {
            if (contentRoot != null)
            {
                contentRoot.gameObject.SetActive(true);
            }

            currentCommands.Clear();
            currentCommands.AddRange(GetAvailableCommands());
            currentPageIndex = 0;
            RefreshPage();
            // Focus is deferred to a coroutine because RefreshPage has only just instantiated the
            // items.
            StartCoroutine(CoFocusPageItem(0));
        }

        public void RefreshPage()
        {
            ClearSpawned();

            if (contentRoot == null || itemPrefab == null)
            {
                UpdateShiftButtons();
                return;
            }

            // A non-positive size is repaired in the field itself before the page bounds are
            // computed.
            if (pageSize == 0 || pageSize <= 0)
                pageSize = 3;

            bool tutorial = param != null && param.system != null && param.system.Tutorial;

            // Example: pageSize 3, page index 2 and 7 commands give startIndex 6 and endIndex
            // min(9, 7) = 7, so one item is shown.
            int startIndex = currentPageIndex * pageSize;
            int endIndex = Mathf.Min(startIndex + pageSize, currentCommands.Count);

            for (int i = startIndex; i < endIndex; i++)
            {
                GameObject go = GameObject.Instantiate(itemPrefab, contentRoot);
                spawned.Add(go);
                BindItem(go, currentCommands[i]);

                // チュートリアル中は先頭のコマンドだけ有効
                if (tutorial)
                {
                    var btn = go.GetComponentInChildren<Button>(true);
                    if (btn != null)
                        btn.interactable = (i == 0);
                }
            }

            UpdateShiftButtons();

            if (inputActionManager != null)
            {
                inputActionManager.ForceReselect();
            }
        }

        /// <summary>
        /// Uses the inspector flag to decide whether to jump; ExecuteWithoutJump forces no jump.
        /// </summary>
        public SkinshipCommandResult Execute(string skinshipId)
        {
            return ExecuteInternal(skinshipId, autoJumpScenarioOnExecute);
        }

        public SkinshipCommandResult ExecuteWithoutJump(string skinshipId)
        {
            return ExecuteInternal(skinshipId, false);
        }

        /// <summary>
        /// Reached when a scenario started by slg.JumpScenario returns. Only the "Main" tag, the
        /// one ExecuteInternal passes, closes this view and opens the club main view; other tags
        /// and an inactive view are ignored.
        /// </summary>
        public void OnScenarioReturn(string returnTag)
        {
            if (!isActiveAndEnabled)
                return;

            if (returnTag == "Main")
            {
                Close();
                club.main.Open();
            }
        }

        /// <summary>
        /// Resets only the Kusuguri counter. Per-command done flags, and the discounts that follow
        /// from them, stay set.
        /// </summary>
        public void ResetDailyState()
        {
            SetKusuguriCount(0);
        }

        /// <summary>
        /// Bound to shiftUp, and ShiftNext is bound to shiftDown. Both keep the page index in range
        /// through the CanShift checks, and neither moves focus; the arrow-key path schedules focus
        /// itself.
        /// </summary>
        public void ShiftPrev()
        {
            if (!CanShiftPrev())
                return;

            currentPageIndex--;
            RefreshPage();
        }

        public void ShiftNext()
        {
            if (!CanShiftNext())
                return;

            currentPageIndex++;
            RefreshPage();
        }

        // ---------------------------
        // 端ページ送り
        // Up:
        //   最上段でUpキーが押され、選択が動かなかった場合
        //   可能ならページを戻す
        //
        // Down:
        //   最下段でDownキーが押され、選択が動かなかった場合
        //   可能ならページを進める
        // ---------------------------
        private void HandleEdgeShiftInput()
        {
            // All the guards below must pass before a key is considered: feature on, cooldown
            // elapsed, items present, list visible, and the selection inside a spawned item.
            if (!enableEdgeShiftByArrow)
                return;

            if (!isActiveAndEnabled)
                return;

            if (Time.unscaledTime < nextEdgeShiftTime)
                return;

            if (spawned.Count <= 0)
                return;

            // Clicking an item deactivates contentRoot, so edge paging stops while a command is
            // executing.
            if (contentRoot == null || !contentRoot.gameObject.activeInHierarchy)
                return;

            if (EventSystem.current == null)
                return;

            GameObject cur = EventSystem.current.currentSelectedGameObject;
            if (cur == null)
                return;

            // A selection on the shift or back buttons is not inside any item and gives -1, which
            // disables edge paging.
            int visibleIndex = GetSelectedVisibleIndex(cur);
            if (visibleIndex < 0)
                return;

            bool upPressed =
                Keyboard.current != null &&
                Keyboard.current.upArrowKey.wasPressedThisFrame;

            bool downPressed =
                Keyboard.current != null &&
                Keyboard.current.downArrowKey.wasPressedThisFrame;

            // True only when navigation left the selection where it was last frame. That happens
            // when the selected item is at the edge and has no neighbour to move to.
            bool selectionUnchanged =
                cur == lastSelectedObject &&
                visibleIndex == lastSelectedVisibleIndex;

            // Up:
            // 最上段で選択が動かず、Upキーが押された場合だけ前ページへ
            if (upPressed &&
                selectionUnchanged &&
                visibleIndex == 0 &&
                CanShiftPrev())
            {
                nextEdgeShiftTime = Time.unscaledTime + edgeShiftInputCooldown;

                ShiftPrev();
                // RefreshPage has already refilled spawned for the new page, so this index is the
                // bottom item of the previous page, and the cursor keeps moving upward.
                StartCoroutine(CoFocusPageItem(GetLastVisibleIndex()));
                return;
            }

            // Down:
            // 最下段で選択が動かず、Downキーが押された場合だけ次ページへ
            if (downPressed &&
                selectionUnchanged &&
                visibleIndex == GetLastVisibleIndex() &&
                CanShiftNext())
            {
                nextEdgeShiftTime = Time.unscaledTime + edgeShiftInputCooldown;

                ShiftNext();
                StartCoroutine(CoFocusPageItem(0));
                return;
            }
        }

        /// <summary>
        /// Returns the index in spawned of the item that is, or contains, the given object.
        /// Destroyed entries compare equal to null in Unity and are skipped.
        /// </summary>
        private int GetSelectedVisibleIndex(GameObject current)
        {
            for (int i = 0; i < spawned.Count; i++)
            {
                GameObject go = spawned[i];
                if (go == null)
                    continue;

                if (current == go || current.transform.IsChildOf(go.transform))
                    return i;
            }

            return -1;
        }

        /// <summary>
        /// Returns 0 even when spawned is empty, so callers that need a real item check
        /// spawned.Count themselves.
        /// </summary>
        private int GetLastVisibleIndex()
        {
            return Mathf.Max(0, spawned.Count - 1);
        }

        /// <summary>
        /// ページ送り後、現在ページ内の visibleIndex に対応するボタンへ確実にフォーカスする。
        /// </summary>
        private IEnumerator CoFocusPageItem(int visibleIndex)
        {
            // Waits two frames before selecting. Destroy takes effect only at the end of a frame,
            // and the new instances need to be in place first.
            yield return null;
            yield return null;

            if (spawned.Count <= 0)
            {
                yield break;
            }

            // An index past the last item selects the last item instead.
            visibleIndex = Mathf.Clamp(visibleIndex, 0, spawned.Count - 1);

            Button target = GetButtonFromSpawned(spawned[visibleIndex]);

            if (target == null)
            {
                yield break;
            }

            if (!target.gameObject.activeInHierarchy)
            {
                yield break;
            }

            // During the tutorial only the first command is interactable, so a request to focus
            // any other item does nothing.
            if (!target.interactable)
            {
                yield break;
            }

            if (EventSystem.current != null)
            {
                // Clearing first makes the select call fire even when the target is already the
                // current selection, because the event system skips re-selecting the same object.
                EventSystem.current.SetSelectedGameObject(null);
                EventSystem.current.SetSelectedGameObject(target.gameObject);
            }
        }

        private Button GetButtonFromSpawned(GameObject go)
        {
            if (go == null)
            {
                return null;
            }

            return go.GetComponentInChildren<Button>(true);
        }

        /// <summary>
        /// Runs the checks in order and returns at the first failure with only Error set. It then
        /// records the before values, computes the border, applies effects, records the after
        /// values, stores parameters and optionally jumps.
        /// </summary>
        private SkinshipCommandResult ExecuteInternal(string skinshipId, bool jumpScenario)
        {
            SkinshipCommandResult result = new SkinshipCommandResult
            {
                Executed = false,
                Success = false,
                Error = "",
                ScenarioLabel = ""
            };

            if (slg == null)
            {
                result.Error = "slg is null";
                return result;
            }

            if (param.tbl == null)
            {
                result.Error = "paramTbl is null";
                return result;
            }

            if (string.IsNullOrEmpty(skinshipId))
            {
                result.Error = "skinshipId is null or empty";
                return result;
            }

            // The command must exist in the table whether or not it was in the displayed list.
            if (!param.tbl.TryGetSkinshipData(skinshipId, out SkinshipData data))
            {
                result.Error = "SkinshipData not found: " + skinshipId;
                return result;
            }

            bool currentR18 = GetCurrentR18();
            bool currentVip = GetCurrentVip();
            bool currentTrial = GetCurrentTrial();
            string heroineId = GetCurrentHeroineId();

            // The list filters are checked again here because Execute is public and accepts any
            // ID.
            if (data.R18 != currentR18)
            {
                result.Error = string.Format("Route mismatch. data.R18={0}, current={1}", data.R18, currentR18);
                return result;
            }

            if (data.Vip && !currentVip)
            {
                result.Error = "VIP only command: " + skinshipId;
                return result;
            }

            if (currentTrial && !data.Trial)
            {
                result.Error = "Full-version only command (not in trial): " + skinshipId;
                return result;
            }

            if (string.IsNullOrEmpty(heroineId))
            {
                result.Error = "SelectHeroine is empty";
                return result;
            }

            if (!param.tbl.TryGetHeroineData(heroineId, out HeroineData heroineData))
            {
                result.Error = "HeroineData not found: " + heroineId;
                return result;
            }

            // Locks the command until the heroine's AfterCount reaches AfterReq; for example,
            // AfterReq 2 with AfterCount 1 fails.
            if (heroineData.AfterCount < data.AfterReq)
            {
                result.Error = string.Format(
                    "Locked. needs AfterCount>={0}, current={1}: {2}",
                    data.AfterReq,
                    heroineData.AfterCount,
                    skinshipId);
                return result;
            }

            result.Executed = true;
            result.Master = data;
            result.HeroineId = heroineId;
            result.R18 = currentR18;
            result.Vip = currentVip;

            result.LoveBefore = heroineData.Love;
            result.TokimekiBefore = this.GetCurrentTokimeki();

            result.KusuguriCountBefore = this.GetKusuguriCount();

            // ---- 分岐ボーダー上書き ----
            // 直前の成功済みスキンシップが存在すれば
            // そのPrevレコードの NextBorder 値だけ、
            // 今回の Border から引かれる。
            result.BaseBorder = data.Border;

            // Example: executing S3 with Border 20 while S2 is done and S2's NextBorder is 5 gives
            // a discount of 5 and an effective border of 15, so love 16 succeeds.
            result.DiscountFromPrevious = GetDiscountFromPreviousSuccess(data.Id);

            // 下限0にしておくと安全
            result.EffectiveBorder = Mathf.Max(0, data.Border - result.DiscountFromPrevious);

            // Compares love as it was before execution. Success does not change love; only failure
            // lowers it through NgLove.
            result.Success = (result.LoveBefore >= result.EffectiveBorder);

            if (result.Success)
            {
                ApplySuccess(data);
            }
            else
            {
                ApplyFailure(data, heroineData);
            }

            // Reads love back from the table after the effects, so LoveAfter reflects what
            // ApplyFailure wrote. If the lookup fails, LoveAfter equals LoveBefore.
            if (param.tbl.TryGetHeroineData(heroineId, out HeroineData heroineDataAfter))
            {
                result.LoveAfter = heroineDataAfter.Love;
            }
            else
            {
                result.LoveAfter = result.LoveBefore;
            }

            result.TokimekiAfter = GetCurrentTokimeki();

            result.KusuguriCountAfter = GetKusuguriCount();
            // Uses the count after the increment. A Kusuguri command that takes the count from 3
            // to 4 is the first to reach zone 2.
            result.KusuguriZone = ResolveKusuguriZone(data.Type, result.KusuguriCountAfter);

            result.ScenarioLabel = ResolveScenarioLabel(data, result.Success, result.KusuguriZone);

            // Written before the jump, so the club_skinship_last_* parameters hold this result by
            // the time the scenario runs.
            StoreLastResult(result);

            if (jumpScenario && !string.IsNullOrEmpty(result.ScenarioLabel))
            {
                // OnEnable sets the content visible again. The GameObject stays active while it is
                // hidden.
                SetContentVisible(false);

                // Mainに戻ったときに飲み演出を再生させる
                if (this.club != null && this.club.main != null)
                {
                    this.club.main.playDrinkOnNextEnable = true;
                }

                if (this.club != null && this.club.status != null && this.club.status.tokimeki != null)
                {
                    // Called only on the jump path, so ExecuteWithoutJump and a jump-disabled
                    // Execute skip it.
                    this.club.status.tokimeki.UpdateTime(1);
                }

                // The "Main" return tag is the one OnScenarioReturn matches to reopen the club
                // main view.
                slg.JumpScenario(result.ScenarioLabel, this, "Main");
            }

            return result;
        }

        /// <summary>
        /// Hides the view with alpha, interactable and blocksRaycasts instead of deactivating it,
        /// so Update keeps running. HandleBackInput reads interactable to ignore input meanwhile.
        /// </summary>
        private void SetContentVisible(bool visible)
        {
            CanvasGroup cg = this.CanvasGroup;
            if (cg == null)
                return;

            cg.alpha = visible ? 1f : 0f;
            cg.interactable = visible;
            cg.blocksRaycasts = visible;
        }

        /// <summary>
        /// Adds half the command's Tokimeki rounded up: 5 adds 3, and -3 adds ceil(-1.5) = -1.
        /// SetCurrentTokimeki floors the total at 0. It also sets the done flag that gives the next
        /// stage its discount.
        /// </summary>
        private void ApplySuccess(SkinshipData data)
        {
            int tokimeki = GetCurrentTokimeki();

            // マスタのTokimeki値の半分（切り上げ）を加算する
            tokimeki += Mathf.CeilToInt((float)data.Tokimeki / 2f);

            SetCurrentTokimeki(tokimeki);

            SetSkinshipDone(data.Id, true);

            if (IsKusuguri(data.Type))
            {
                int kusuguri = GetKusuguriCount();
                SetKusuguriCount(kusuguri + 1);
            }

            // Refreshes the Tokimeki display after the write; ApplyFailure does the same.
            club.status.tokimeki.UpdateTokimeki();

            if (sound != null)
            {
                sound.se.PlayByKey("SkinshipOk");
            }
        }

        /// <summary>
        /// Adds NgLove to love, floored at 0, and writes the heroine back through SetHeroineData.
        /// It also adds NgTokimeki, so 3 + -5 gives 0. The done flag is not set, so a failed
        /// command gives its next stage no discount.
        /// </summary>
        private void ApplyFailure(SkinshipData data, HeroineData heroine)
        {
            heroine.Love = Mathf.Max(0, heroine.Love + data.NgLove);
            param.tbl.SetHeroineData(heroine);

            int tokimeki = GetCurrentTokimeki();
            tokimeki = Mathf.Max(0, tokimeki + data.NgTokimeki);
            SetCurrentTokimeki(tokimeki);

            // The Kusuguri counter increases on failure as well as on success.
            if (IsKusuguri(data.Type))
            {
                int kusuguri = GetKusuguriCount();
                SetKusuguriCount(kusuguri + 1);
            }

            club.status.tokimeki.UpdateTokimeki();

            if (sound != null)
            {
                sound.se.PlayByKey("SkinshipNg");
            }
        }

        /// <summary>
        /// Returns ResultScenarioLabel for every input. The outcome details are in the parameters
        /// StoreLastResult writes.
        /// </summary>
        private string ResolveScenarioLabel(SkinshipData data, bool success, int kusuguriZone)
        {
            return ResultScenarioLabel;
        }

        /// <summary>
        /// Writes every result field into club_skinship_last_* engine parameters. SetParam returns
        /// false without throwing when the engine is missing or the set fails, and those return
        /// values are not checked here.
        /// </summary>
        private void StoreLastResult(SkinshipCommandResult result)
        {
            SetParam("club_skinship_last_id", result.Master.Id);
            SetParam("club_skinship_last_type", result.Master.Type);
            SetParam("club_skinship_last_success", result.Success);

            SetParam("club_skinship_last_border", result.BaseBorder);
            SetParam("club_skinship_last_discount", result.DiscountFromPrevious);
            SetParam("club_skinship_last_effective_border", result.EffectiveBorder);

            SetParam("club_skinship_last_love_before", result.LoveBefore);
            SetParam("club_skinship_last_love_after", result.LoveAfter);

            SetParam("club_skinship_last_tokimeki_before", result.TokimekiBefore);
            SetParam("club_skinship_last_tokimeki_after", result.TokimekiAfter);

            SetParam("club_skinship_last_kusuguri_count_before", result.KusuguriCountBefore);
            SetParam("club_skinship_last_kusuguri_count_after", result.KusuguriCountAfter);
            SetParam("club_skinship_last_kusuguri_zone", result.KusuguriZone);
            SetParam("club_skinship_last_scenario", result.ScenarioLabel ?? "");
        }

        /// <summary>
        /// 直前に成功しているスキンシップが存在すれば、
        /// そのPrevレコードの NextBorder 値だけ現在Borderから引く。
        ///
        /// ただし「そのボーダーで通ったコマンド本人」が成功していることが条件。
        /// つまり Prev レコードが Done=true である必要がある。
        /// </summary>
        private int GetDiscountFromPreviousSuccess(string currentId)
        {
            if (string.IsNullOrEmpty(currentId))
                return 0;

            string prevId = GetPreviousStageId(currentId);
            if (string.IsNullOrEmpty(prevId))
                return 0;

            if (!GetSkinshipDone(prevId))
                return 0;

            if (!param.tbl.TryGetSkinshipData(prevId, out SkinshipData prevData))
                return 0;

            return Mathf.Max(0, prevData.NextBorder);
        }

        /// <summary>
        /// ID から、直前段階の ID を決める。
        /// </summary>
        private string GetPreviousStageId(string currentId)
        {
            if (string.IsNullOrEmpty(currentId))
                return "";

            if (currentId.StartsWith("SN", StringComparison.OrdinalIgnoreCase))
            {
                if (!int.TryParse(currentId.Substring(2), out int n))
                    return "";

                if (n <= 1)
                    return "";

                return $"SN{n - 1}";
            }

            if (currentId.StartsWith("S", StringComparison.OrdinalIgnoreCase))
            {
                if (!int.TryParse(currentId.Substring(1), out int n))
                    return "";

                if (n <= 1)
                    return "";

                return $"S{n - 1}";
            }

            return "";
        }

        private bool GetSkinshipDone(string skinshipId)
        {
            return GetBoolParam(GetSkinshipDoneKey(skinshipId), false);
        }

        private void SetSkinshipDone(string skinshipId, bool value)
        {
            SetParam(GetSkinshipDoneKey(skinshipId), value);
        }

        private string GetSkinshipDoneKey(string skinshipId)
        {
            // Trimming and lowercasing make "S2", "s2" and " S2 " share one done flag, which
            // matches the uppercase IDs GetPreviousStageId builds. A null ID gives the bare
            // prefix.
            string id = (skinshipId ?? "").Trim().ToLowerInvariant();
            return "club_skinship_done_" + id;
        }

        private bool GetCurrentR18()
        {
            // Returns false when slg or the system parameters are missing, so GetAvailableCommands
            // then lists only non-R18 commands.
            return slg != null && param.system != null && param.system.R18;
        }

        private bool GetCurrentVip()
        {
            // Returns false when slg or the club parameters are missing, which hides every VIP
            // command.
            return slg != null && param.club != null && param.club.Vip;
        }

        private bool GetCurrentTrial()
        {
            return slg != null && param.system != null && param.system.Trial;
        }

        private string GetCurrentHeroineId()
        {
            if (slg == null || param.club == null)
                return "";

            return param.club.SelectHeroine;
        }

        /// <summary>
        /// Returns 0 whenever the table, the selected heroine or her record is missing.
        /// </summary>
        private int GetCurrentHeroineAfterCount()
        {
            if (param == null || param.tbl == null)
                return 0;

            string heroineId = GetCurrentHeroineId();
            if (string.IsNullOrEmpty(heroineId))
                return 0;

            if (!param.tbl.TryGetHeroineData(heroineId, out HeroineData heroine))
                return 0;

            return heroine.AfterCount;
        }

        private int GetCurrentTokimeki()
        {
            if (slg == null || param.club == null)
                return 0;

            return param.club.Tokimeki;
        }

        /// <summary>
        /// Clamps negative values to 0, so neither ApplySuccess nor ApplyFailure can store a
        /// negative Tokimeki.
        /// </summary>
        private void SetCurrentTokimeki(int value)
        {
            if (slg == null || param.club == null)
                return;

            param.club.Tokimeki = Mathf.Max(0, value);
        }

        private int GetKusuguriCount()
        {
            // One engine parameter shared by all heroines and commands. It is reset only by
            // ResetDailyState and floored at 0 on every write.
            return GetIntParam("club_skinship_kusuguri_count", 0);
        }

        private void SetKusuguriCount(int value)
        {
            SetParam("club_skinship_kusuguri_count", Mathf.Max(0, value));
        }

        /// <summary>
        /// Shows data.Type rather than the ID, using a TMP label when one exists and otherwise
        /// falling back to a legacy Text.
        /// </summary>
        private void BindItem(GameObject go, SkinshipData data)
        {
            if (go == null)
                return;

            var label = go.GetComponentInChildren<TMP_Text>(true);
            if (label != null)
            {
                label.text = data.Type;
            }
            else
            {
                var ui = go.GetComponentInChildren<Text>(true);
                if (ui != null)
                {
                    ui.text = data.Type;
                }
            }

            var button = go.GetComponentInChildren<Button>(true);
            if (button != null)
            {
                // Clears any listeners already on the prefab's button before adding the execute
                // handler.
                button.onClick.RemoveAllListeners();
                // Copied into a local so the closure keeps this command's ID.
                string id = data.Id;
                button.onClick.AddListener(() =>
                {
                    // Disables the button, hides the list and the shift control, and executes. The
                    // list stays hidden until Refresh or OnEnable turns contentRoot back on.
                    button.interactable = false;
                    if (contentRoot != null)
                    {
                        contentRoot.gameObject.SetActive(false);
                    }
                    Execute(id);
                    if (shift != null)
                    {
                        shift.SetActive(false);
                    }
                });
            }
        }

        /// <summary>
        /// Destroy takes effect at the end of the frame, but the list is cleared at once, so
        /// spawned holds only the new page right after RefreshPage.
        /// </summary>
        private void ClearSpawned()
        {
            for (int i = 0; i < spawned.Count; i++)
            {
                if (spawned[i] != null)
                {
                    Destroy(spawned[i]);
                }
            }

            spawned.Clear();
        }

        private void BindShiftButtons()
        {
            if (shiftUp != null)
            {
                shiftUp.onClick.RemoveListener(ShiftPrev);
                shiftUp.onClick.AddListener(ShiftPrev);
            }

            if (shiftDown != null)
            {
                shiftDown.onClick.RemoveListener(ShiftNext);
                shiftDown.onClick.AddListener(ShiftNext);
            }

            UpdateShiftButtons();
        }

        private void UnbindShiftButtons()
        {
            if (shiftUp != null)
            {
                shiftUp.onClick.RemoveListener(ShiftPrev);
            }

            if (shiftDown != null)
            {
                shiftDown.onClick.RemoveListener(ShiftNext);
            }
        }

        /// <summary>
        /// Keeps the shift buttons in step with the page index and tutorial state. RefreshPage
        /// calls this after every page rebuild.
        /// </summary>
        private void UpdateShiftButtons()
        {
            bool tutorial = param != null && param.system != null && param.system.Tutorial;

            if (shiftUp != null)
            {
                // チュートリアル中はページ送り不可
                shiftUp.interactable = !tutorial && CanShiftPrev();
            }

            if (shiftDown != null)
            {
                // チュートリアル中はページ送り不可
                shiftDown.interactable = !tutorial && CanShiftNext();
            }
        }

        // filter内の前ページがあるか
        private bool CanShiftPrev()
        {
            return currentPageIndex > 0;
        }

        // filter内の次ページがあるか
        private bool CanShiftNext()
        {
            // Returns false for a non-positive page size or an empty list, because no second page
            // exists then.
            if (pageSize == 0 || pageSize <= 0)
                return false;

            if (currentCommands.Count <= 0)
                return false;

            int maxPage = GetMaxPageIndex();
            return currentPageIndex < maxPage;
        }

        private int GetMaxPageIndex()
        {
            if (pageSize == 0 || pageSize <= 0)
                return 0;

            if (currentCommands.Count <= 0)
                return 0;

            // Index of the last page. For example, 7 commands with pageSize 3 give (7 - 1) / 3 =
            // 2, so pages 0 to 2; 6 commands give 5 / 3 = 1.
            return Mathf.Max(0, (currentCommands.Count - 1) / pageSize);
        }

        private int CompareSkinshipData(SkinshipData a, SkinshipData b)
        {
            int c = a.Border.CompareTo(b.Border);
            if (c != 0)
                return c;

            return CompareIdNatural(a.Id, b.Id);
        }

        /// <summary>
        /// Compares IDs by prefix group, then by numeric suffix, so "S2" sorts before "S10", which
        /// a plain string compare would put after it.
        /// </summary>
        private int CompareIdNatural(string a, string b)
        {
            int aPrefixOrder = GetIdPrefixOrder(a);
            int bPrefixOrder = GetIdPrefixOrder(b);

            if (aPrefixOrder != bPrefixOrder)
                return aPrefixOrder.CompareTo(bPrefixOrder);

            int an = GetIdNumber(a);
            int bn = GetIdNumber(b);

            if (an != bn)
                return an.CompareTo(bn);

            // Final tie-break, used for example by "S01" and "S1", which both parse as 1.
            return string.Compare(a, b, StringComparison.OrdinalIgnoreCase);
        }

        private int GetIdPrefixOrder(string id)
        {
            // Empty IDs and IDs in another group sort after the S and SN groups.
            if (string.IsNullOrEmpty(id))
                return int.MaxValue;

            // Returns 0 for an S prefix not followed by N, 1 for SN, and 2 for anything else, so S
            // IDs sort before SN IDs.
            if (id.StartsWith("S", StringComparison.OrdinalIgnoreCase) &&
                !id.StartsWith("SN", StringComparison.OrdinalIgnoreCase))
                return 0;

            if (id.StartsWith("SN", StringComparison.OrdinalIgnoreCase))
                return 1;

            return 2;
        }

        private int GetIdNumber(string id)
        {
            if (string.IsNullOrEmpty(id))
                return int.MaxValue;

            if (id.StartsWith("SN", StringComparison.OrdinalIgnoreCase))
            {
                if (int.TryParse(id.Substring(2), out int n))
                    return n;
            }
            else if (id.StartsWith("S", StringComparison.OrdinalIgnoreCase))
            {
                if (int.TryParse(id.Substring(1), out int n))
                    return n;
            }

            // A suffix that does not parse sorts after every numbered ID of the same group.
            return int.MaxValue;
        }

        private bool IsKusuguri(string type)
        {
            // Compares the trimmed type against the fixed literal using an exact ordinal match; a
            // null type is treated as "".
            return string.Equals(
                (type ?? "").Trim(),
                "くすぐる",
                StringComparison.Ordinal);
        }

        private int ResolveKusuguriZone(string type, int currentCountAfterExecute)
        {
            // For any other type the zone is 0.
            if (!IsKusuguri(type))
                return 0;

            // 0 = くすぐる以外
            // 1 = 実行後の回数が4未満
            // 2 = 実行後の回数が4以上
            if (currentCountAfterExecute < 4)
                return 1;

            return 2;
        }

        private bool SetParam<T>(string key, T value)
        {
            if (string.IsNullOrEmpty(key))
                return false;

            if (slg == null || slg.Engine == null || slg.Engine.Param == null)
                return false;

            // Any exception from the engine becomes a false return, so callers never see a failed
            // write.
            try
            {
                return slg.Engine.Param.TrySetParameter(key, value);
            }
            catch
            {
                return false;
            }
        }

        private int GetIntParam(string key, int fallback)
        {
            if (string.IsNullOrEmpty(key))
                return fallback;

            if (slg == null || slg.Engine == null || slg.Engine.Param == null)
                return fallback;

            // Tries the int value first, then a float rounded to the nearest int (2.6 gives 3),
            // and returns the fallback only when both reads throw.
            try
            {
                return slg.Engine.Param.GetParameterInt(key);
            }
            catch
            {
                try
                {
                    return Mathf.RoundToInt(slg.Engine.Param.GetParameterFloat(key));
                }
                catch
                {
                    return fallback;
                }
            }
        }

        private bool GetBoolParam(string key, bool fallback)
        {
            if (string.IsNullOrEmpty(key))
                return fallback;

            if (slg == null || slg.Engine == null || slg.Engine.Param == null)
                return fallback;

            // Tries a boolean, then a non-zero int, then a float whose magnitude exceeds 0.00001,
            // and returns the fallback only when every read throws.
            try
            {
                return slg.Engine.Param.GetParameterBoolean(key);
            }
            catch
            {
                try
                {
                    return slg.Engine.Param.GetParameterInt(key) != 0;
                }
                catch
                {
                    try
                    {
                        return Mathf.Abs(slg.Engine.Param.GetParameterFloat(key)) > 0.00001f;
                    }
                    catch
                    {
                        return fallback;
                    }
                }
            }
        }
    }
}
