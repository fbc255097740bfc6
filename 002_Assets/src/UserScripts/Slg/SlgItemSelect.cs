/*
 * Shows an item-pick panel with one P13 button plus three of the four other item buttons, then
 * records which one the player taps. Show hides every button, draws the random set, puts the
 * chosen buttons first in their parent and can focus the first of them one frame later. A tap goes
 * through OnTapButton, which adds one to that item's Num in the Param table and then hides the
 * panel and jumps to the result scenario. The alreadySelected flag and currentVisibleButtons are
 * shared between Show and OnTapButton, and every Show resets them.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Utage;

namespace UserScripts
{
    public class SlgItemSelect : MonoBehaviour
    {
        [Header("Ref")]
        [SerializeField]
        public Slg slg;

        [SerializeField]
        public Param param;

        [Header("Scenario")]
        [SerializeField]
        private string okResultScenarioLabel = "e47*OkResult";

        [Header("Item Buttons")]
        [SerializeField]
        public Button P13;

        [SerializeField]
        public Button Item8;

        [SerializeField]
        public Button Item9_1;

        [SerializeField]
        public Button Item9_2;

        [SerializeField]
        public Button Item9_3;

        [Header("Option")]
        [SerializeField]
        private bool showOnEnable = true;

        /// <summary>
        /// When true, listeners are attached in Awake and again on every Show, each time replacing
        /// the ones this script added earlier.
        /// </summary>
        [SerializeField]
        private bool autoRegisterOnClick = true;

        [SerializeField]
        private bool disableAllButtonsAfterSelect = true;

        [SerializeField]
        private bool selectFirstButtonOnShow = true;

        /// <summary>
        /// These ids are passed to param.tbl.TryGetItemData, so they must match the item keys in
        /// the table. The Item9 ids use a hyphen where the field names use an underscore.
        /// </summary>
        private const string IdP13 = "P13";
        private const string IdItem8 = "Item8";
        private const string IdItem9_1 = "Item9-1";
        private const string IdItem9_2 = "Item9-2";
        private const string IdItem9_3 = "Item9-3";

        /// <summary>
        /// Blocks a second tap from adding to another item's Num before the panel hides; only Show
        /// clears it.
        /// </summary>
        private bool alreadySelected = false;
        private Coroutine selectFirstRoutine;

        /// <summary>
        /// The buttons shown by the last Show, in display order. Index 0 is the button that gets
        /// focus and whose parent is rebuilt.
        /// </summary>
        private readonly List<Button> currentVisibleButtons = new List<Button>();

        /// <summary>
        /// Unity runs Awake before the first OnEnable, so the table and Slg are looked up and
        /// listeners exist before that OnEnable calls Show.
        /// </summary>
        private void Awake()
        {
            ResolveParamTbl();
            ResolveSlg();

            if (autoRegisterOnClick)
            {
                RegisterButtonListeners();
            }
        }

        private void OnEnable()
        {
            if (showOnEnable)
            {
                Show();
            }
        }

        /// <summary>
        /// Deactivating the panel, which OnTapButton does, cancels a focus coroutine that has not
        /// yet run.
        /// </summary>
        private void OnDisable()
        {
            if (selectFirstRoutine != null)
            {
                StopCoroutine(selectFirstRoutine);
                selectFirstRoutine = null;
            }
        }

        // =========================
        // Public
        // =========================

        /// <summary>
        /// P13 1個 + Item8/9-1/9-2/9-3から3個を
        /// ランダム配置してItemSelectPanelを表示する
        /// </summary>
        public void Show()
        {
            // Resetting here lets a reopened panel accept a new pick, even if the last one
            // succeeded.
            alreadySelected = false;
            currentVisibleButtons.Clear();

            if (autoRegisterOnClick)
            {
                RegisterButtonListeners();
            }

            // まず全ボタンを非表示
            foreach (ItemButtonEntry entry in GetAllEntries())
            {
                // Hides all five buttons first, so a button left over from an earlier draw can't
                // stay visible.
                SetButtonVisible(entry.Button, false);
            }

            // 必ず表示する P13 を選ぶ
            List<ItemButtonEntry> selectedEntries = new List<ItemButtonEntry>();

            if (P13 != null)
            {
                selectedEntries.Add(new ItemButtonEntry(IdP13, P13));
            }
            else
            {
                Debug.LogWarning("[SlgItemSelect] P13 Button が未設定です。");
            }

            // Item8 / 9-1 / 9-2 / 9-3 から追加で3個ランダムに選ぶ
            List<ItemButtonEntry> lotteryEntries = new List<ItemButtonEntry>
            {
                new ItemButtonEntry(IdItem8, Item8),
                new ItemButtonEntry(IdItem9_1, Item9_1),
                new ItemButtonEntry(IdItem9_2, Item9_2),
                new ItemButtonEntry(IdItem9_3, Item9_3),
            };

            // Walks backwards so that RemoveAt does not shift entries the loop has yet to check.
            // Unassigned buttons are dropped with a warning.
            for (int i = lotteryEntries.Count - 1; i >= 0; i--)
            {
                if (lotteryEntries[i].Button == null)
                {
                    Debug.LogWarning($"[SlgItemSelect] {lotteryEntries[i].ItemId} Button が未設定です。");
                    lotteryEntries.RemoveAt(i);
                }
            }

            Shuffle(lotteryEntries);

            // Takes at most three. With all four buttons assigned, one stays hidden. If Item9_2 is
            // unassigned, the three that remain are all shown, and with P13 that makes four.
            int selectCount = lotteryEntries.Count >= 3 ? 3 : lotteryEntries.Count;

            for (int i = 0; i < selectCount; i++)
            {
                selectedEntries.Add(lotteryEntries[i]);
            }

            // 4個の配置をランダム化
            Shuffle(selectedEntries);

            // selectedEntries was shuffled again after the draw, so P13 can land in any slot, not
            // only the first.
            for (int i = 0; i < selectedEntries.Count; i++)
            {
                ItemButtonEntry entry = selectedEntries[i];

                SetButtonVisible(entry.Button, true);

                entry.Button.interactable = true;
                // Moves each chosen button to sibling index i in its own parent, so the shuffled
                // order becomes the on-screen order, and hidden buttons sort after them.
                entry.Button.transform.SetSiblingIndex(i);

                currentVisibleButtons.Add(entry.Button);
            }

            // Rebuilds the layout now so positions are correct in the same frame as the visibility
            // changes.
            RebuildParentLayout();

            if (selectFirstButtonOnShow)
            {
                StartSelectFirstButton();
            }
        }

        /// <summary>
        /// 各ボタンのOnClickから直接呼べる。
        /// itemId例: P13, Item8, Item9-1, Item9-2 ,Item9-3
        /// </summary>
        public void OnTapButton(string itemId)
        {
            // Ignores any tap after a successful pick, including a second listener added in the
            // Inspector that calls this method for the same click.
            if (alreadySelected)
            {
                return;
            }

            if (string.IsNullOrEmpty(itemId))
            {
                Debug.LogWarning("[SlgItemSelect] itemId が空です。");
                return;
            }

            // Also finds Param in the scene if the reference is missing. It fails when the found
            // Param has no tbl.
            if (!ResolveParamTbl())
            {
                Debug.LogWarning("[SlgItemSelect] ParamTbl が見つかりません。");
                return;
            }

            ItemData itemData;

            if (!param.tbl.TryGetItemData(itemId, out itemData))
            {
                Debug.LogWarning($"[SlgItemSelect] Item が見つかりません: {itemId}");
                return;
            }

            // Reads the current count and writes back one more, for example Num 2 becomes 3,
            // through SetItemData with the field name "Num".
            int newNum = itemData.Num + 1;

            bool setSuccess = param.tbl.SetItemData(itemId, "Num", newNum);

            // On failure alreadySelected stays false and the buttons stay interactable, so the
            // player can tap again.
            if (!setSuccess)
            {
                Debug.LogWarning($"[SlgItemSelect] Item.Num 更新失敗: {itemId}, Num={newNum}");
                return;
            }

            // Set only after the write succeeded, so a failed lookup or write never locks the
            // panel.
            alreadySelected = true;

            if (disableAllButtonsAfterSelect)
            {
                SetCurrentVisibleButtonsInteractable(false);
            }

            // Runs last: it deactivates this object, which fires OnDisable, so everything above
            // must already be done.
            HideAndPlayOkResultScenario();
        }

        // =========================
        // Scenario
        // =========================

        private void HideAndPlayOkResultScenario()
        {
            // SlgPanel ItemSelectPanel 非表示
            gameObject.SetActive(false);

            // ノベル部分のシナリオへジャンプ
            if (string.IsNullOrEmpty(okResultScenarioLabel))
            {
                Debug.LogWarning("[SlgItemSelect] okResultScenarioLabel が空です。");
                return;
            }

            if (!ResolveSlg())
            {
                Debug.LogWarning("[SlgItemSelect] Slg が見つかりません。シナリオを再生できません。");
                return;
            }

            // Deactivating the object at the top of this method does not stop it, so the jump
            // still runs. If the label or Slg is missing, the panel stays hidden and no scenario
            // starts.
            slg.JumpScenario(okResultScenarioLabel);
        }

        // =========================
        // Registration
        // =========================

        private void RegisterButtonListeners()
        {
            // Each button is bound to its own fixed id, whether or not Show has made it visible.
            RegisterButtonListener(P13, IdP13);
            RegisterButtonListener(Item8, IdItem8);
            RegisterButtonListener(Item9_1, IdItem9_1);
            RegisterButtonListener(Item9_2, IdItem9_2);
            RegisterButtonListener(Item9_3, IdItem9_3);
        }

        private void RegisterButtonListener(Button button, string itemId)
        {
            if (button == null)
            {
                return;
            }

            // UnityEvent.RemoveAllListeners clears only listeners added from script. Calling it
            // first keeps repeated Show calls from stacking duplicate OnTapButton calls.
            // Persistent Inspector entries are kept.
            button.onClick.RemoveAllListeners();

            // The lambda captures this local, so each button keeps the id it was registered with.
            string capturedItemId = itemId;

            button.onClick.AddListener(() =>
            {
                OnTapButton(capturedItemId);
            });
        }

        // =========================
        // Button Control
        // =========================

        private List<ItemButtonEntry> GetAllEntries()
        {
            // Null buttons are included on purpose; SetButtonVisible skips them.
            List<ItemButtonEntry> entries = new List<ItemButtonEntry>();

            entries.Add(new ItemButtonEntry(IdP13, P13));
            entries.Add(new ItemButtonEntry(IdItem8, Item8));
            entries.Add(new ItemButtonEntry(IdItem9_1, Item9_1));
            entries.Add(new ItemButtonEntry(IdItem9_2, Item9_2));
            entries.Add(new ItemButtonEntry(IdItem9_3, Item9_3));

            return entries;
        }

        private void SetButtonVisible(Button button, bool visible)
        {
            if (button == null)
            {
                return;
            }

            // A hidden button is also made non-interactable, and a shown one interactable, so
            // visibility and interactivity always match.
            button.gameObject.SetActive(visible);
            button.interactable = visible;
        }

        private void SetCurrentVisibleButtonsInteractable(bool interactable)
        {
            // Touches only the buttons from the last Show; hidden buttons are already
            // non-interactable.
            foreach (Button button in currentVisibleButtons)
            {
                if (button == null)
                {
                    continue;
                }

                button.interactable = interactable;
            }
        }

        // =========================
        // Utility
        // =========================

        private sealed class ItemButtonEntry
        {
            /// <summary>
            /// Pairs a table id with its button so the shuffles move both together.
            /// </summary>
            public readonly string ItemId;
            public readonly Button Button;

            public ItemButtonEntry(string itemId, Button button)
            {
                ItemId = itemId;
                Button = button;
            }
        }

        private void Shuffle<T>(List<T> list)
        {
            if (list == null)
            {
                return;
            }

            // Fisher–Yates shuffle in place. Each slot i, from the end down to 1, swaps with a
            // random slot from 0 to i. For a list of four, i=3 draws from 0–3, then i=2 from 0–2,
            // then i=1 from 0–1. Lists of zero or one item are left unchanged.
            for (int i = list.Count - 1; i > 0; i--)
            {
                // Random.Range with int arguments excludes the maximum, so i + 1 makes i itself a
                // possible pick.
                int randomIndex = Random.Range(0, i + 1);

                T temp = list[i];
                list[i] = list[randomIndex];
                list[randomIndex] = temp;
            }
        }

        private bool ResolveParamTbl()
        {
            // Searches the scene only while the reference is null; a found Param is kept for later
            // calls.
            if (param == null)
            {
                param = FindAnyObjectByType<Param>();
            }

            return param != null
                   && param.tbl != null;
        }

        private bool ResolveSlg()
        {
            // Like ResolveParamTbl, this searches only when no Slg is set and keeps what it finds.
            if (slg != null)
            {
                return true;
            }

            slg = FindAnyObjectByType<Slg>();
            return slg != null;
        }

        private void RebuildParentLayout()
        {
            if (currentVisibleButtons.Count == 0)
            {
                return;
            }

            if (currentVisibleButtons[0] == null)
            {
                return;
            }

            // Assumes all visible buttons share the first one's parent; only that parent is
            // rebuilt.
            RectTransform parentRect =
                currentVisibleButtons[0].transform.parent as RectTransform;

            if (parentRect != null)
            {
                LayoutRebuilder.ForceRebuildLayoutImmediate(parentRect);
            }
        }

        private void StartSelectFirstButton()
        {
            // A Show called while the panel is inactive skips focusing, because StartCoroutine
            // needs an active object.
            if (!isActiveAndEnabled || !gameObject.activeInHierarchy)
            {
                return;
            }

            // Stops an earlier focus request so only the latest draw gets focus.
            if (selectFirstRoutine != null)
            {
                StopCoroutine(selectFirstRoutine);
            }

            selectFirstRoutine = StartCoroutine(CoSelectFirstButton());
        }

        private System.Collections.IEnumerator CoSelectFirstButton()
        {
            // LayoutRebuild・ボタンのactive反映が終わった後
            yield return null;

            // Runs one frame after Show, once activation and layout have taken effect; the handle
            // is cleared so OnDisable does not stop a finished routine.
            selectFirstRoutine = null;

            if (EventSystem.current == null)
            {
                yield break;
            }

            if (currentVisibleButtons.Count == 0)
            {
                yield break;
            }

            // Index 0 is the first button on screen after the sibling reordering in Show.
            Button first = currentVisibleButtons[0];

            if (first == null)
            {
                yield break;
            }

            // Skips focusing if the button was hidden or disabled during the frame it waited, for
            // example by a tap.
            if (!first.gameObject.activeInHierarchy
                || !first.interactable)
            {
                yield break;
            }

            EventSystem.current.SetSelectedGameObject(first.gameObject);
        }
    }
}
