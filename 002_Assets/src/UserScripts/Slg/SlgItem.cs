/*
 * Builds the SLG item list from the item table, filtered by the selected tab, and decides for each
 * entry whether its use button is live by checking status parameters in the Utage engine against
 * their caps. Every enable, refresh or tab change first clamps the four status values into range,
 * then destroys and re-spawns the entries and re-selects a control two frames later. Tapping a
 * usable item opens the buy/sell/use dialog. Item31 instead stops the BGM, shows the
 * SlgItemPlayMode overlay and plays its voice clip until the clip ends or is tapped away, then
 * starts a BGM track. SlgItemPlayMode takes that tap and hands the stop back to SlgItem,
 * suppressing close input for a few frames so the same tap does not also leave the item view.
 */
using CommonLib.EventSystem;
using CommonLib;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine;
using UnityEngine.Serialization;
using DG.Tweening;
using TMPro;
using UnityEngine.UI;
using UtageExtensions;
using UtageUguiExtensions;
using Utage;
using UtageCustom;

namespace UserScripts
{
    public class SlgItem : UguiView
    {
        [Header("Ref")]
        [SerializeField] protected AdvEngine engine;
        /// <summary>
        /// Resolves the engine through the Utage cache helper, filling the serialized field when it
        /// is unset.
        /// </summary>
        public AdvEngine Engine => this.GetAdvEngineCacheFindIfMissing(ref engine);
        [SerializeField] public Adv adv;
        [SerializeField] public Slg slg;
        [SerializeField] public Param param;
        [SerializeField] public CommonLib.Manager.Sound sound;
        [SerializeField] public GameObject hotkey;

        [Header("UI")]
        [SerializeField] public GameObject content;
        [SerializeField] public GameObject itemPrefub;
        [SerializeField] public DialogItem dialog;
        [SerializeField] public SlgItemPlayMode playMode;
        [SerializeField] public UguiToggleGroupIndexedCustom toggleGroupIndexed;
        [SerializeField] public InputActionManager inputActionManager;

        [Header("Item31 Audio")]
        [SerializeField] private float item31AutoReturnDelaySeconds = 0.05f;
        /// <summary>
        /// Polling interval used when the clip length is unknown; the wait coroutine never uses
        /// less than 0.02 seconds.
        /// </summary>
        [SerializeField] private float item31SeEndCheckIntervalSeconds = 0.05f;
        /// <summary>
        /// Fixed wait used to close the overlay when neither the clip length nor the playing state
        /// can be read; the default of 0 turns this fallback off.
        /// </summary>
        [SerializeField] private float item31SeFallbackAutoReturnSeconds;
        /// <summary>
        /// Serves both as the item id that triggers playback (compared case-insensitively) and as
        /// the voice clip key.
        /// </summary>
        private const string Item31Id = "Item31";

        /// <summary>
        /// Entries spawned by the last build; cleared before each rebuild.
        /// </summary>
        private readonly List<GameObject> spawnedItems = new List<GameObject>();
        private List<ItemData> itemData = new List<ItemData>();
        /// <summary>
        /// Handle of the pending reselect coroutine, kept so that a new build can cancel the
        /// previous one.
        /// </summary>
        private Coroutine reselectCoroutine;
        /// <summary>
        /// Update ignores close input up to and including this frame; -1 means no suppression.
        /// </summary>
        private int suppressCloseInputUntilFrame = -1;
        /// <summary>
        /// True from the start of Item31 playback until it is stopped or ends; while it is set,
        /// close input stops playback instead of leaving the view.
        /// </summary>
        private bool isItem31SePlaying;
        /// <summary>
        /// Frame on which playback started, used to give the player a few frames to report a
        /// playing state; -1 when idle.
        /// </summary>
        private int item31SeStartFrame = -1;
        private Coroutine item31SeWaitCoroutine;

        /// <summary>
        /// Parameter names of the four capped statuses and of the parameters holding their caps,
        /// shared by clamping and the use-lock checks.
        /// </summary>
        private static class StatusKeys
        {
            public const string Action = "status_action";
            public const string Talk = "status_talk";
            public const string Looks = "status_looks";
            public const string Sake = "status_sake";

            public const string ActionMax = "STATUS_ACTION_MAX";
            public const string TalkMax = "STATUS_TALK_MAX";
            public const string LooksMax = "STATUS_LOOKS_MAX";
            public const string SakeMax = "STATUS_SAKE_MAX";
        }

        /// <summary>
        /// During Item31 playback, a close input stops playback and restarts BGM but keeps the view
        /// open; only when nothing is playing does it go Back. Both are skipped while close input
        /// is suppressed.
        /// </summary>
        protected virtual void Update()
        {
            if (Time.frameCount <= suppressCloseInputUntilFrame)
            {
                return;
            }

            if (isItem31SePlaying)
            {
                if (InputUtil.IsInputGuiClose())
                {
                    StopItem31SePlayMode(true);
                }

                return;
            }

            if (InputUtil.IsInputGuiClose())
            {
                Back();
            }
        }

        /// <summary>
        /// Order: hook the tab listener, hide any leftover playback overlay, reset to the first
        /// tab, clamp the statuses, then rebuild, so each enable starts on tab 0 with usability
        /// judged on in-range values.
        /// </summary>
        private void OnEnable()
        {
            HookupToggleGroupEvent();

            if ((playMode != null) == true)
            {
                playMode.gameObject.SetActive(false);
            }

            if ((toggleGroupIndexed != null) == true)
            {
                toggleGroupIndexed.CurrentIndex = 0;
            }

            ClampStatusAfterResultParam();
            RebuildFromCurrentTab();

            if (slg != null && slg.manual != null)
            {
                slg.manual.Show(this, hotkey);
            }
        }

        /// <summary>
        /// Stops any Item31 playback (stopping its voice and restarting BGM) so that disabling the
        /// view never leaves the overlay up or the BGM silent, then drops the tab listener and any
        /// pending reselect.
        /// </summary>
        private void OnDisable()
        {
            StopItem31SePlayMode(true);

            UnhookToggleGroupEvent();

            if (reselectCoroutine != null)
            {
                StopCoroutine(reselectCoroutine);
                reselectCoroutine = null;
            }
        }

        /// <summary>
        /// Repeats the clamp-then-rebuild step of OnEnable for callers that changed items or
        /// statuses, without resetting the tab.
        /// </summary>
        public void Refresh()
        {
            ClampStatusAfterResultParam();
            RebuildFromCurrentTab();
        }

        private void HookupToggleGroupEvent()
        {
            if ((toggleGroupIndexed == null) == true)
            {
                return;
            }

            // Removing first keeps the listener registered only once, even when OnEnable runs
            // repeatedly.
            toggleGroupIndexed.OnValueChanged.RemoveListener(OnToggleGroupIndexChanged);
            toggleGroupIndexed.OnValueChanged.AddListener(OnToggleGroupIndexChanged);
        }

        private void UnhookToggleGroupEvent()
        {
            if ((toggleGroupIndexed == null) == true)
            {
                return;
            }

            toggleGroupIndexed.OnValueChanged.RemoveListener(OnToggleGroupIndexChanged);
        }

        /// <summary>
        /// Case-insensitive, so "item31" also matches; a null id never matches.
        /// </summary>
        private bool IsItem31Id(string itemId)
        {
            return string.Equals(itemId, Item31Id, System.StringComparison.OrdinalIgnoreCase);
        }

        private void OnToggleGroupIndexChanged(int index)
        {
            RebuildFromCurrentTab();
        }

        /// <summary>
        /// -1 means no tab filter, so every SLG item is listed when no toggle group is assigned.
        /// </summary>
        private int GetCurrentTabFilter()
        {
            if ((toggleGroupIndexed == null) == true)
            {
                return -1;
            }

            return toggleGroupIndexed.CurrentIndex;
        }

        /// <summary>
        /// The fetched list replaces itemData before the old entries are destroyed and the new ones
        /// are spawned.
        /// </summary>
        private void RebuildFromCurrentTab()
        {
            int tabFilter = GetCurrentTabFilter();

            itemData = FetchItemsFromItemTable(tabFilter);

            ClearContent();
            BuildItemsFromList(itemData);

            RequestReselectAfterBuild();
        }

        /// <summary>
        /// Restarts the reselect coroutine so that only the newest build's reselect runs. It is
        /// skipped when there is no input manager or this view is inactive, because a coroutine
        /// cannot start on an inactive object.
        /// </summary>
        private void RequestReselectAfterBuild()
        {
            if ((inputActionManager == null) == true || (isActiveAndEnabled) == false)
            {
                return;
            }

            if (reselectCoroutine != null)
            {
                StopCoroutine(reselectCoroutine);
                reselectCoroutine = null;
            }

            reselectCoroutine = StartCoroutine(CoReselectAfterBuild());
        }

        private IEnumerator CoReselectAfterBuild()
        {
            // Destroy defers removal to the end of the frame, so waiting one frame lets the old
            // entries disappear before the layout is rebuilt.
            yield return null;

            if ((content != null) == true)
            {
                RectTransform contentRect = content.transform as RectTransform;
                if ((contentRect != null) == true)
                {
                    UnityEngine.UI.LayoutRebuilder.ForceRebuildLayoutImmediate(contentRect);
                }
            }

            // A second frame passes after the forced layout rebuild before the input manager picks
            // a control to select.
            yield return null;

            if ((inputActionManager != null) == true && (inputActionManager.isActiveAndEnabled) == true)
            {
                inputActionManager.ForceReselect();
            }

            reselectCoroutine = null;
        }

        /// <summary>
        /// Returns only the rows flagged SlgItem, further limited to the given tab when it is 0 or
        /// more; a missing or empty table yields a new empty list.
        /// </summary>
        private List<ItemData> FetchItemsFromItemTable(int activeTab)
        {
            List<ItemData> itemDataList = (param != null && param.tbl != null)
                ? param.tbl.GetItemData()
                : new List<ItemData>();

            if ((itemDataList == null) == true || itemDataList.Count == 0)
            {
                return new List<ItemData>();
            }

            List<ItemData> slgItems = itemDataList.Where(d => d.SlgItem).ToList();

            if (activeTab < 0)
            {
                return slgItems;
            }

            return slgItems.Where(d => d.SlgItemTab == activeTab).ToList();
        }

        private void ClearContent()
        {
            spawnedItems.Clear();

            if ((content == null) == true)
            {
                return;
            }

            // Children are walked from the last index down so that removing one never shifts those
            // still to visit; DestroyImmediate is used outside play mode, where Destroy cannot be
            // called.
            for (int i = content.transform.childCount - 1; i >= 0; i--)
            {
                Transform child = content.transform.GetChild(i);
                if (Application.isPlaying == true)
                {
                    Destroy(child.gameObject);
                }
                else
                {
                    DestroyImmediate(child.gameObject);
                }
            }
        }

        private void BuildItemsFromList(List<ItemData> source)
        {
            if (content == null || itemPrefub == null)
            {
                return;
            }

            if (source == null)
            {
                return;
            }

            for (int i = 0; i < source.Count; i++)
            {
                ItemData data = source[i];

                bool shouldDraw = true;

                // Rows with a count of 0 or without the SlgItem flag get no entry.
                if (data.Num == 0)
                {
                    shouldDraw = false;
                }

                if ((data.SlgItem == true) == false)
                {
                    shouldDraw = false;
                }

                if (shouldDraw == false)
                {
                    continue;
                }

                bool isItem31 = IsItem31Id(data.Id);
                // Item31 is always usable; other items go through the table flags and the status
                // checks.
                bool interactable = isItem31 || EvaluateInteractableCondition(data);

                GameObject go = Instantiate(itemPrefub, content.transform);
                go.transform.localScale = Vector3.one;

                Item view = go.GetComponent<Item>();
                // Prefers a Button on the entry root, otherwise takes the first one among its
                // children, inactive ones included.
                Button button = go.TryGetComponent(out Button ownButton) ? ownButton : go.GetComponentInChildren<Button>(true);

                if (view != null)
                {
                    Sprite sprite = slg.LoadSpriteSafe(data.Id, "Item");
                    view.SetItem(data, sprite, true);
                }

                if (button != null)
                {
                    // Clears listeners added at runtime. The button stays clickable even for
                    // unusable items, which get no handler and have their use button hidden.
                    button.onClick.RemoveAllListeners();
                    button.interactable = true;

                    // tab0: Usable items / tab1: Non-usable items
                    // Item31 is playback only. Do not treat Item31 as normal use item.
                    if (data.SlgItemTab == 0 || isItem31)
                    {
                        if (interactable == true)
                        {
                            // The lambda holds this copy of the id so that each entry opens the
                            // dialog for its own item.
                            string capturedId = data.Id;

                            if (isItem31)
                            {
                                button.onClick.AddListener(() => StartItem31SePlayMode());
                            }
                            else
                            {
                                button.onClick.AddListener(() => OpenItemDialogById(capturedId, DialogItem.DialogMode.Use));
                            }

                            // The use button's visibility follows the usability result.
                            if (view != null && view.buttonUse != null)
                            {
                                view.buttonUse.gameObject.SetActive(true);
                            }
                        }
                        else
                        {
                            if (view != null && view.buttonUse != null)
                            {
                                view.buttonUse.gameObject.SetActive(false);
                            }
                        }
                    }
                    else
                    {
                        // tab1: Non-usable items
                        if (view != null && view.buttonUse != null)
                        {
                            // Entries on other tabs get no click handler, and their images are
                            // shown without gray-out.
                            view.buttonUse.gameObject.SetActive(false);
                        }

                        // tab1 does not hide item images
                        if (view != null)
                        {
                            view.SetGrayOut(false);
                        }
                    }
                }
                else
                {
                    // The entry is still kept and recorded even when no button is found.
                    Debug.LogWarning("[SlgItem] Button component not found in item prefab.");
                }

                spawnedItems.Add(go);
            }
        }

        /// <summary>
        /// Checks run in this order: the id is non-empty, SlgItemUse is set, and SlgItemLockUsed is
        /// not set. Then, only for ResultType "Param" in any case, the status-cap check decides;
        /// any other result type is usable at this point.
        /// </summary>
        private bool EvaluateInteractableCondition(ItemData data)
        {
            if (string.IsNullOrEmpty(data.Id))
            {
                return false;
            }

            // Control option 1: ItemTable.SlgItemUse
            // SlgItemUse is stored as Boolean value.
            if ((data.SlgItemUse == true) == false)
            {
                return false;
            }

            // Control option 2: ItemTable.SlgItemLockUsed
            if ((data.SlgItemLockUsed == true) == true)
            {
                return false;
            }

            // Control option 3: ItemTable.ResultParam
            if (string.Equals(data.ResultType, "Param", System.StringComparison.OrdinalIgnoreCase))
            {
                if (Engine == null)
                {
                    return false;
                }

                return EvaluateResultParamMaxCondition(data.ResultParam);
            }

            return true;
        }

        // status_action / status_talk / status_looks / status_sake
        // STATUS_ACTION_MAX / STATUS_TALK_MAX / STATUS_LOOKS_MAX / STATUS_SAKE_MAX
        //
        // If it is not in action/talk/looks/sake format, fallback STATUS_<KEY>_MAX will be used.
        private bool EvaluateResultParamMaxCondition(string resultParam)
        {
            // Example: "status_talk += 5" names status_talk, so with status_talk 50 and
            // STATUS_TALK_MAX 50 the only named status is at its cap and the item is locked. If
            // the text also named status_sake at 10 of 50, the item would stay usable, because one
            // uncapped status is enough.
            if (Engine == null)
            {
                return false;
            }

            if (string.IsNullOrEmpty(resultParam))
            {
                // An empty ResultParam changes nothing, so it never locks the item.
                return true;
            }

            List<string> statusKeys = ExtractStatusParamKeys(resultParam);

            // Status names are checked before the expression test, so an expression that names a
            // status is still judged by that status's cap.
            if (statusKeys.Count > 0)
            {
                for (int i = 0; i < statusKeys.Count; i++)
                {
                    string valueKey = statusKeys[i];
                    string maxKey = GetStatusMaxKey(valueKey);

                    if ((IsParamReachedMax(valueKey, maxKey) == true) == false)
                    {
                        return true;
                    }
                }

                return false;
            }

            // Text containing an operator, "=", ";" or "," but none of the four status names stays
            // usable.
            if (IsLikelyExpression(resultParam))
            {
                // Complex expressions are not locked here.
                return true;
            }

            // A plain single name falls back to its upper-cased form plus "_MAX", e.g. "money" is
            // compared with "MONEY_MAX".
            string fallbackValueKey = resultParam.Trim();
            string fallbackMaxKey = fallbackValueKey.ToUpper() + "_MAX";

            return (IsParamReachedMax(fallbackValueKey, fallbackMaxKey) == true) == false;
        }

        /// <summary>
        /// Returns each of the four status names found anywhere in the text, ignoring case, in the
        /// fixed order action, talk, looks, sake, with each name at most once.
        /// </summary>
        private List<string> ExtractStatusParamKeys(string resultParam)
        {
            List<string> keys = new List<string>();

            AddStatusKeyIfContained(resultParam, StatusKeys.Action, keys);
            AddStatusKeyIfContained(resultParam, StatusKeys.Talk, keys);
            AddStatusKeyIfContained(resultParam, StatusKeys.Looks, keys);
            AddStatusKeyIfContained(resultParam, StatusKeys.Sake, keys);

            return keys;
        }

        private void AddStatusKeyIfContained(string text, string key, List<string> keys)
        {
            if (string.IsNullOrEmpty(text))
            {
                return;
            }

            if (string.IsNullOrEmpty(key))
            {
                return;
            }

            if (keys == null)
            {
                return;
            }

            if (text.IndexOf(key, System.StringComparison.OrdinalIgnoreCase) >= 0)
            {
                if ((keys.Contains(key) == true) == false)
                {
                    keys.Add(key);
                }
            }
        }

        /// <summary>
        /// Maps a status name to its cap parameter; any other name maps to its upper-cased form
        /// plus "_MAX".
        /// </summary>
        private string GetStatusMaxKey(string valueKey)
        {
            if (string.Equals(valueKey, StatusKeys.Action, System.StringComparison.OrdinalIgnoreCase))
            {
                return StatusKeys.ActionMax;
            }

            if (string.Equals(valueKey, StatusKeys.Talk, System.StringComparison.OrdinalIgnoreCase))
            {
                return StatusKeys.TalkMax;
            }

            if (string.Equals(valueKey, StatusKeys.Looks, System.StringComparison.OrdinalIgnoreCase))
            {
                return StatusKeys.LooksMax;
            }

            if (string.Equals(valueKey, StatusKeys.Sake, System.StringComparison.OrdinalIgnoreCase))
            {
                return StatusKeys.SakeMax;
            }

            return valueKey.ToUpper() + "_MAX";
        }

        private bool IsParamReachedMax(string valueKey, string maxKey)
        {
            if (Engine == null)
            {
                return false;
            }

            if (string.IsNullOrEmpty(valueKey))
            {
                return false;
            }

            if (string.IsNullOrEmpty(maxKey))
            {
                return false;
            }

            int max = Engine.Param.GetParameterInt(maxKey);

            if (max <= 0)
            {
                // Do not lock if the maximum value is not established.
                return false;
            }

            int value = Engine.Param.GetParameterInt(valueKey);

            // Reaching the cap includes equality: 50 against a cap of 50 counts as reached, 49
            // does not.
            return value >= max;
        }

        private bool IsLikelyExpression(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return false;
            }

            return text.IndexOf("+=", System.StringComparison.Ordinal) >= 0
                || text.IndexOf("-=", System.StringComparison.Ordinal) >= 0
                || text.IndexOf("*=", System.StringComparison.Ordinal) >= 0
                || text.IndexOf("/=", System.StringComparison.Ordinal) >= 0
                || text.IndexOf("=", System.StringComparison.Ordinal) >= 0
                || text.IndexOf("+", System.StringComparison.Ordinal) >= 0
                || text.IndexOf("-", System.StringComparison.Ordinal) >= 0
                || text.IndexOf("*", System.StringComparison.Ordinal) >= 0
                || text.IndexOf("/", System.StringComparison.Ordinal) >= 0
                || text.IndexOf(";", System.StringComparison.Ordinal) >= 0
                || text.IndexOf(",", System.StringComparison.Ordinal) >= 0;
        }

        /// <summary>
        /// Brings the four status values back into range before the list is judged and built.
        /// </summary>
        private void ClampStatusAfterResultParam()
        {
            if (Engine == null)
            {
                return;
            }

            ClampStatusValue(StatusKeys.Action, StatusKeys.ActionMax);
            ClampStatusValue(StatusKeys.Talk, StatusKeys.TalkMax);
            ClampStatusValue(StatusKeys.Looks, StatusKeys.LooksMax);
            ClampStatusValue(StatusKeys.Sake, StatusKeys.SakeMax);
        }

        /// <summary>
        /// Raises negative values to 0 and, when the cap is above 0, lowers values above it; e.g.
        /// -3 becomes 0, and 120 with a cap of 100 becomes 100. With no cap, only the lower bound
        /// applies. The parameter is written only when the value changed.
        /// </summary>
        private void ClampStatusValue(string valueKey, string maxKey)
        {
            if (Engine == null)
            {
                return;
            }

            int value = Engine.Param.GetParameterInt(valueKey);
            int max = Engine.Param.GetParameterInt(maxKey);

            int clamped = value;

            if (clamped < 0)
            {
                clamped = 0;
            }

            if (max > 0 && clamped > max)
            {
                clamped = max;
            }

            if (value != clamped)
            {
                Engine.Param.SetParameterInt(valueKey, clamped);
            }
        }

        /// <summary>
        /// Empty ids are rejected with a warning, and Item31 in Use mode is diverted to playback.
        /// Otherwise the open sound plays, and the dialog is asked to confirm the item with the
        /// mode's localized message, with this view passed along.
        /// </summary>
        public void OpenItemDialogById(string itemId, DialogItem.DialogMode mode)
        {
            if (string.IsNullOrEmpty(itemId))
            {
                Debug.LogWarning("[SlgItem] OpenItemDialogById failed: itemId is null or empty.");
                return;
            }

            // Item31 is not a normal Use item.
            // Playback is not based on a dialog. Start the Item31-specific playback mode.
            if (mode == DialogItem.DialogMode.Use && IsItem31Id(itemId) == true)
            {
                StartItem31SePlayMode();
                return;
            }

            if (dialog == null)
            {
                Debug.LogWarning("[SlgItem] DialogItem is null.");
                return;
            }

            if (sound != null && sound.se != null)
            {
                sound.se.PlayByKey("DialogOpen");
            }

            dialog.ConfirmByItemId(
                itemId,
                mode,
                this,
                GetDialogMessage(mode),
                null
            );
        }

        /// <summary>
        /// Sequence: end any earlier run without restarting BGM, stop BGM, show the overlay, mark
        /// playback with its start frame, then play the voice. If the voice cannot play, the run is
        /// torn down again with BGM restarted and no voice stop, since the playing flag is already
        /// set.
        /// </summary>
        private void StartItem31SePlayMode()
        {
            if ((playMode == null) == true)
            {
                Debug.LogWarning("[SlgItem] SlgItemPlayMode is null.");
                return;
            }

            StopItem31SePlayMode(false);

            // BGM stop bgm01-04
            StopBgmForItem31();

            playMode.gameObject.SetActive(true);

            isItem31SePlaying = true;
            item31SeStartFrame = Time.frameCount;

            if (PlayItem31VoiceOnly() == false)
            {
                StopItem31SePlayMode(true, false);
                return;
            }

            StartItem31SeWaitCoroutine();
        }

        /// <summary>
        /// Fails only when the sound manager or its voice player is missing; the clip is played by
        /// the Item31 key.
        /// </summary>
        private bool PlayItem31VoiceOnly()
        {
            if ((sound == null) == true || (sound.voice == null) == true)
            {
                Debug.LogWarning("[SlgItem] Sound Voice is null.");
                return false;
            }

            string clipKey = Item31Id;
            if (string.IsNullOrEmpty(clipKey))
            {
                Debug.LogWarning("[SlgItem] item31SeKey is null or empty.");
                return false;
            }

            sound.voice.PlayByKey(clipKey);
            return true;
        }

        /// <summary>
        /// Stopping from outside always stops the voice as well.
        /// </summary>
        private void StopItem31SePlayMode(bool resumeBgm)
        {
            StopItem31SePlayMode(resumeBgm, true);
        }

        public void StopItem31SeFromInspector()
        {
            StopItem31SePlayMode(true);
        }

        /// <summary>
        /// Update ignores close input through frame now plus frameCount, with at least one frame,
        /// and a deadline that is already later is kept. E.g. at frame 500 with 2, the deadline
        /// becomes 502, so frames 500 to 502 are skipped.
        /// </summary>
        public void SuppressCloseInputForFrames(int frameCount)
        {
            suppressCloseInputUntilFrame = Mathf.Max(
                suppressCloseInputUntilFrame,
                Time.frameCount + Mathf.Max(1, frameCount)
            );
        }

        public void OnTapStop()
        {
            StopItem31SeFromInspector();
        }

        /// <summary>
        /// Both the voice stop and the BGM restart require an active run, so repeated calls, such
        /// as OnDisable after playback ended, only hide the overlay and clear state.
        /// </summary>
        private void StopItem31SePlayMode(bool resumeBgm, bool stopSe)
        {
            bool wasPlaying = isItem31SePlaying;

            // Cancels the wait coroutine first so that it cannot finish the run a second time.
            StopItem31SeWaitCoroutine();

            // The voice is stopped only when it was playing and stopping is requested.
            if ((wasPlaying == true) && (stopSe == true))
            {
                StopItem31SeOnly();
            }

            isItem31SePlaying = false;
            item31SeStartFrame = -1;

            if ((playMode != null) == true)
            {
                playMode.gameObject.SetActive(false);
            }

            if ((wasPlaying == true) && (resumeBgm == true))
            {
                ResumeBgmForItem31();
            }
        }

        /// <summary>
        /// Runs from inside the wait coroutine, so it only drops the handle instead of stopping the
        /// coroutine, and it skips the voice stop because the clip has ended; BGM restarts if a run
        /// was active.
        /// </summary>
        private void CompleteItem31SePlayModeByNaturalEnd()
        {
            bool wasPlaying = isItem31SePlaying;

            isItem31SePlaying = false;
            item31SeStartFrame = -1;
            item31SeWaitCoroutine = null;

            if ((playMode != null) == true)
            {
                playMode.gameObject.SetActive(false);
            }

            if (wasPlaying == true)
            {
                ResumeBgmForItem31();
            }
        }

        private void StopItem31SeOnly()
        {
            if ((sound == null) == true || (sound.voice == null) == true)
            {
                return;
            }

            sound.voice.Stop();
        }

        /// <summary>
        /// Cancels any earlier wait so that only one coroutine watches the current run.
        /// </summary>
        private void StartItem31SeWaitCoroutine()
        {
            StopItem31SeWaitCoroutine();
            item31SeWaitCoroutine = StartCoroutine(CoWaitItem31SeFinished());
        }

        private void StopItem31SeWaitCoroutine()
        {
            if (item31SeWaitCoroutine == null)
            {
                return;
            }

            StopCoroutine(item31SeWaitCoroutine);
            item31SeWaitCoroutine = null;
        }

        /// <summary>
        /// Waits two frames. With a known clip length, it then waits that length plus the delay,
        /// e.g. 3.2 s + 0.05 s = 3.25 s, in real time so that time scale does not stretch it, and
        /// ends the run if nothing has stopped it meanwhile.
        /// </summary>
        private IEnumerator CoWaitItem31SeFinished()
        {
            yield return null;
            yield return null;

            float clipLength = GetItem31SeClipLength();

            if (clipLength > 0f)
            {
                float waitSeconds = Mathf.Max(0f, clipLength + item31AutoReturnDelaySeconds);
                yield return new WaitForSecondsRealtime(waitSeconds);

                if (isItem31SePlaying == true)
                {
                    CompleteItem31SePlayModeByNaturalEnd();
                }

                yield break;
            }

            // Without a clip length, it polls the playing state. A null answer means the state
            // cannot be read and ends polling; a false answer ends the run once playing has been
            // seen or once more than three frames have passed since the start.
            bool hasDetectedPlaying = false;
            bool canDetectPlayingState = false;
            float interval = Mathf.Max(0.02f, item31SeEndCheckIntervalSeconds);

            while (isItem31SePlaying == true)
            {
                bool? isPlaying = TryGetItem31SeIsPlaying();

                if (isPlaying == null)
                {
                    break;
                }

                canDetectPlayingState = true;

                if (isPlaying.Value == true)
                {
                    hasDetectedPlaying = true;
                }
                else if (hasDetectedPlaying == true || Time.frameCount > item31SeStartFrame + 3)
                {
                    CompleteItem31SePlayModeByNaturalEnd();
                    yield break;
                }

                yield return new WaitForSecondsRealtime(interval);
            }

            // After polling, a positive fallback time closes the run after that many seconds.
            if ((isItem31SePlaying == true) && (item31SeFallbackAutoReturnSeconds > 0f))
            {
                yield return new WaitForSecondsRealtime(item31SeFallbackAutoReturnSeconds);

                if (isItem31SePlaying == true)
                {
                    CompleteItem31SePlayModeByNaturalEnd();
                }

                yield break;
            }

            // With no fallback time and no readable state, the run stays open until close input
            // stops it, and a warning asks for the fallback time.
            if ((isItem31SePlaying == true) && (canDetectPlayingState == false))
            {
                Debug.LogWarning(
                    "[SlgItem] Item31 SE finish could not be detected. Set item31SeFallbackAutoReturnSeconds in Inspector."
                );
            }

            // Clears the handle so that a later stop does not act on this finished coroutine.
            item31SeWaitCoroutine = null;
        }

        /// <summary>
        /// Returns 0 when the voice player is missing; the caller treats 0 or less as an unknown
        /// length.
        /// </summary>
        private float GetItem31SeClipLength()
        {
            if ((sound == null) == true || (sound.voice == null) == true)
            {
                return 0f;
            }

            string clipKey = Item31Id;
            if (string.IsNullOrEmpty(clipKey))
            {
                return 0f;
            }

            return sound.voice.GetClipLengthByKey(clipKey);
        }

        private bool? TryGetItem31SeIsPlaying()
        {
            return null;
        }

        private void StopBgmForItem31()
        {
            if ((sound == null) == true || (sound.bgm == null) == true)
            {
                return;
            }

            sound.bgm.Stop();
        }

        /// <summary>
        /// Starts a track by key rather than resuming the one stopped when playback began; the
        /// choice depends only on param.manage.Weekend, and a missing param picks "Bgm04".
        /// </summary>
        private void ResumeBgmForItem31()
        {
            if ((sound == null) == true || (sound.bgm == null) == true)
            {
                return;
            }

            if ((param != null) == true && param.manage.Weekend == true)
            {
                // Weekend
                sound.bgm.Play("Bgm01");
                return;
            }

            // Weekday
            sound.bgm.Play("Bgm04");
        }

        /// <summary>
        /// Tap handlers for UI events: the string forms choose the dialog mode, and the ItemData
        /// forms ignore rows with an empty id before delegating.
        /// </summary>
        public void OnTapItem(string itemId)
        {
            OpenItemDialogById(itemId, DialogItem.DialogMode.Use);
        }

        public void OnTapBuyItem(string itemId)
        {
            OpenItemDialogById(itemId, DialogItem.DialogMode.Buy);
        }

        public void OnTapSellItem(string itemId)
        {
            OpenItemDialogById(itemId, DialogItem.DialogMode.Sell);
        }

        public void OnTapItem(ItemData data)
        {
            if (string.IsNullOrEmpty(data.Id))
            {
                return;
            }

            OnTapItem(data.Id);
        }

        public void OnTapBuyItem(ItemData data)
        {
            if (string.IsNullOrEmpty(data.Id))
            {
                return;
            }

            OnTapBuyItem(data.Id);
        }

        public void OnTapSellItem(ItemData data)
        {
            if (string.IsNullOrEmpty(data.Id))
            {
                return;
            }

            OnTapSellItem(data.Id);
        }

        /// <summary>
        /// This parameterless overload only logs; it opens nothing.
        /// </summary>
        public void OnTapItem()
        {
            Debug.Log("[SlgItem] OnTapItem() called, but no data was provided.");
        }

        /// <summary>
        /// Use and any unlisted mode share the use text.
        /// </summary>
        private string GetDialogMessage(DialogItem.DialogMode mode)
        {
            switch (mode)
            {
                case DialogItem.DialogMode.Buy:
                    return LanguageManagerBase.Instance.LocalizeText("UtageDialogItemBuy");
                case DialogItem.DialogMode.Sell:
                    return LanguageManagerBase.Instance.LocalizeText("UtageDialogItemSell");
                case DialogItem.DialogMode.Use:
                default:
                    return LanguageManagerBase.Instance.LocalizeText("UtageDialogItemUse");
            }
        }
    }

    // Item31 playback UI.
    // Use it by pasting it to the GameObject that has Canvas or Panel as its child of SlgItem.
    // Tap anywhere to stop Item31 SE/Voice.
    [DisallowMultipleComponent]
    public class SlgItemPlayMode : UguiView
    {
        [Header("Ref")]
        [SerializeField] public CommonLib.Manager.Sound sound;
        /// <summary>
        /// Hotkey UI hidden while this overlay is enabled and shown again when it is disabled.
        /// </summary>
        [SerializeField] public GameObject slgItemHotkey;

        /// <summary>
        /// Filled automatically in Reset and Awake when left empty, and looked up again at stop
        /// time if still missing.
        /// </summary>
        [Tooltip("Item31のVoice再生を管理しているSlgItem。未指定なら親階層またはシーン内から自動取得します。")]
        [SerializeField] private SlgItem slgItem;

        /// <summary>
        /// Latch set by the first stop request so that further taps do nothing; cleared each time
        /// the overlay is enabled.
        /// </summary>
        private bool isStopping;

        private void Reset()
        {
            AutoFindSlgItem();
        }

        private void Awake()
        {
            AutoFindSlgItem();
        }

        private void OnEnable()
        {
            isStopping = false;

            if ((slgItemHotkey != null) == true)
            {
                slgItemHotkey.SetActive(false);
            }
        }

        private void OnDisable()
        {
            if ((slgItemHotkey != null) == true)
            {
                // Restore the hotkey UI hidden while this UI is shown.
                slgItemHotkey.SetActive(true);
            }
        }

        protected virtual void Update()
        {
            if (isStopping == true)
            {
                return;
            }

            if (IsCloseInput() == true)
            {
                Close();
            }
        }

        /// <summary>
        /// Overrides the base Close so that closing means stopping playback; SlgItem then hides
        /// this object.
        /// </summary>
        public override void Close()
        {
            StopItem31VoiceSafe();
        }

        public void OnTapStop()
        {
            Close();
        }

        private void StopItem31VoiceSafe()
        {
            if (isStopping == true)
            {
                return;
            }

            isStopping = true;

            if ((slgItem == null) == true)
            {
                AutoFindSlgItem();
            }

            // Suppression is requested before the stop because the stop clears SlgItem's playing
            // flag, after which SlgItem's Update could read the same tap as a request to leave the
            // view.
            if ((slgItem != null) == true)
            {
                // Do not let the tap that stopped Item31 pass to the outside.
                slgItem.SuppressCloseInputForFrames(2);

                // Item31 close process is confirmed in SlgItem side.
                slgItem.StopItem31SeFromInspector();
                return;
            }

            // If SlgItem is not found, the only fallback is to stop the voice.
            if ((sound != null) == true && (sound.voice != null) == true)
            {
                sound.voice.Stop();
            }

            // This path hides the overlay itself and does not touch BGM.
            gameObject.SetActive(false);
            Debug.LogWarning("[SlgItemPlayMode] SlgItem is not assigned. Set SlgItem in Inspector.");
        }

        /// <summary>
        /// Counts a left mouse press, a first touch beginning this frame, or the shared GUI close
        /// input.
        /// </summary>
        private bool IsCloseInput()
        {
            if (Input.GetMouseButtonDown(0) == true)
            {
                return true;
            }

            if (Input.touchCount > 0)
            {
                Touch touch = Input.GetTouch(0);

                if (touch.phase == TouchPhase.Began)
                {
                    return true;
                }
            }

            if (InputUtil.IsInputGuiClose() == true)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// An assigned reference is kept. Otherwise it searches the parents first, inactive ones
        /// included, then any loaded object, including inactive ones.
        /// </summary>
        private void AutoFindSlgItem()
        {
            if ((slgItem != null) == true)
            {
                return;
            }

            slgItem = GetComponentInParent<SlgItem>(true);

            if ((slgItem != null) == true)
            {
                return;
            }

            slgItem = FindFirstObjectByType<SlgItem>(FindObjectsInactive.Include);
        }
    }
}
