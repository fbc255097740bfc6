/*
 * Lists the orderable club foods as a paged grid of buttons and applies the effect of the one the
 * player orders. OnEnable rebuilds the grid from the food table, keeping entries whose Cond passes
 * and enabling only those the money covers, or in the tutorial only R1. It then shows page 0 and
 * focuses its first selectable item. Paging goes through the shift buttons or, in Update, a left
 * or right press while focus sits on an edge column. An order charges the price, sets heroine
 * flags, runs the food's Result, closes the view and jumps to the ClubFood scenario. When that
 * scenario returns with tag Main, the main club view reopens.
 */
using CommonLib.EventSystem;
using CommonLib.Manager;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace UserScripts
{
    /// <summary>
    /// Passed as the receiver to slg.JumpScenario, so the scenario's return tag arrives in
    /// OnScenarioReturn.
    /// </summary>
    public class ClubFood : Utage.UguiView, IScenarioReturnReceiver
    {
        [Header("Ref")]
        [SerializeField] public Slg slg;
        [SerializeField] public Club club;
        [SerializeField] public Param param;
        [SerializeField] public Sound sound;

        [Header("UI")]
        [SerializeField] public GameObject content;
        [SerializeField] public GameObject itemPrefub;
        [SerializeField] public GameObject money;
        [SerializeField] public GameObject hotkey;
        [SerializeField] public Button buttonBack;
        [SerializeField] public Button shiftLeft;
        [SerializeField] public Button shiftRight;
        [SerializeField] public InputActionManager inputActionManager;

        [Header("UI - Page")]
        [SerializeField] private int pageItemNum = 6;

        /// <summary>
        /// Must match the grid's real column count, because edge detection takes pageIndex %
        /// gridColumnCount.
        /// </summary>
        [SerializeField] private int gridColumnCount = 3;

        /// <summary>
        /// lastSelectedItem and selectedChangedFrame let HandleItemEdgeShiftInput ignore an arrow
        /// press on the frame focus moved.
        /// </summary>
        private GameObject lastSelectedItem;
        private int currentPage;
        private int totalPages;
        /// <summary>
        /// Blocks a second order from repeated taps until the next OnEnable resets it.
        /// </summary>
        private bool isOrdering;
        private int selectedChangedFrame = -1;

        private List<FoodData> foodList = new List<FoodData>();
        /// <summary>
        /// Only items that passed Cond, in table order; paging and selection index into this list,
        /// not into foodList.
        /// </summary>
        private readonly List<GameObject> spawnedItems = new List<GameObject>();

        public override void Open()
        {
            Open(prevView);
        }

        /// <summary>
        /// Nothing runs while the manual is shown; edge paging works in the tutorial, but the close
        /// input does not.
        /// </summary>
        protected virtual void Update()
        {
            if (slg != null && slg.manual != null && slg.manual.isActiveAndEnabled)
            {
                return;
            }

            HandleItemEdgeShiftInput();

            if (param != null && param.system != null && param.system.Tutorial)
            {
                return;
            }

            if (Utage.InputUtil.IsInputGuiClose())
            {
                Back();
            }
        }

        /// <summary>
        /// Pages only when focus has stayed on the same object for at least one earlier frame. A
        /// press that moves focus into column 0 through normal navigation is recorded here, and the
        /// same press does not also flip the page.
        /// </summary>
        private void HandleItemEdgeShiftInput()
        {
            if (UnityEngine.EventSystems.EventSystem.current == null)
            {
                return;
            }

            if (totalPages <= 1)
            {
                return;
            }

            var selected = UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject;
            if (selected == null)
            {
                return;
            }

            if (lastSelectedItem != selected)
            {
                lastSelectedItem = selected;
                selectedChangedFrame = Time.frameCount;
                return;
            }

            if (selectedChangedFrame == Time.frameCount)
            {
                return;
            }

            // Returns -1 when focus is on something other than an item, such as a shift or back
            // button, so arrows there do not page.
            int selectedIndex = GetSelectedSpawnedItemIndex(selected);
            if (selectedIndex < 0)
            {
                return;
            }

            // Example: pageItemNum 6, gridColumnCount 3, currentPage 1 and selected index 9 give
            // pageIndex 3 and column 0, a left edge; pressing left shows page 0 and focuses its
            // first selectable item.
            int pageStart = currentPage * pageItemNum;
            int pageIndex = selectedIndex - pageStart;

            // Skips items that belong to another page.
            if (pageIndex < 0 || pageIndex >= pageItemNum)
            {
                return;
            }

            int column = pageIndex % gridColumnCount;

            bool isLeftEdge = column == 0;
            bool isRightEdge = column == gridColumnCount - 1;

            if (IsLeftPressedThisFrame())
            {
                // On the first page a left press returns at once, so the right check below is
                // skipped for that frame.
                if (currentPage <= 0)
                {
                    return;
                }

                if (isLeftEdge)
                {
                    OnTapShiftLeft();
                    // After the flip, focus goes to the first selectable item of the new page, not
                    // to the facing column.
                    SelectFirstItemCurrentPage();
                }
            }

            if (IsRightPressedThisFrame())
            {
                if (currentPage >= totalPages - 1)
                {
                    return;
                }

                if (isRightEdge)
                {
                    OnTapShiftRight();
                    SelectFirstItemCurrentPage();
                }
            }
        }

        /// <summary>
        /// Matches the item that is the selection or an ancestor of it, so a button nested inside
        /// an item prefab maps to that item's index.
        /// </summary>
        private int GetSelectedSpawnedItemIndex(GameObject selected)
        {
            if (selected == null)
            {
                return -1;
            }

            for (int i = 0; i < spawnedItems.Count; i++)
            {
                var item = spawnedItems[i];
                if (item == null)
                {
                    continue;
                }

                if (selected == item)
                {
                    return i;
                }

                if (selected.transform.IsChildOf(item.transform))
                {
                    return i;
                }
            }

            return -1;
        }

        private void SelectFirstItemCurrentPage()
        {
            if (UnityEngine.EventSystems.EventSystem.current == null)
            {
                return;
            }

            int start = currentPage * pageItemNum;
            // Clamps to the last, shorter page: with 8 items, page 1 runs from start 6 to end 8.
            int end = Mathf.Min(start + pageItemNum, spawnedItems.Count);

            for (int i = start; i < end; i++)
            {
                if (TrySelectItem(i))
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Skips null, inactive (other page), buttonless and locked items. On success it updates
        /// lastSelectedItem and the frame, so this code-driven focus change is not taken as a
        /// player move.
        /// </summary>
        private bool TrySelectItem(int index)
        {
            if (index < 0 || index >= spawnedItems.Count)
            {
                return false;
            }

            var item = spawnedItems[index];

            if (item == null)
            {
                return false;
            }

            if (!item.activeInHierarchy)
            {
                return false;
            }

            // Same lookup as BuildItems: the root Button first, then any child Button, including
            // inactive ones.
            var button = item.GetComponent<Button>();
            if (button == null)
            {
                button = item.GetComponentInChildren<Button>(true);
            }

            if (button == null)
            {
                return false;
            }

            if (!button.interactable)
            {
                return false;
            }

            UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(button.gameObject);
            lastSelectedItem = button.gameObject;
            selectedChangedFrame = Time.frameCount;

            return true;
        }

        /// <summary>
        /// wasPressedThisFrame is true only on the frame the key or d-pad goes down, so holding a
        /// direction pages once.
        /// </summary>
        private bool IsLeftPressedThisFrame()
        {
            bool keyboard = UnityEngine.InputSystem.Keyboard.current != null
                && UnityEngine.InputSystem.Keyboard.current.leftArrowKey.wasPressedThisFrame;

            bool gamepad = UnityEngine.InputSystem.Gamepad.current != null
                && UnityEngine.InputSystem.Gamepad.current.dpad.left.wasPressedThisFrame;

            return keyboard || gamepad;
        }

        private bool IsRightPressedThisFrame()
        {
            bool keyboard = UnityEngine.InputSystem.Keyboard.current != null
                && UnityEngine.InputSystem.Keyboard.current.rightArrowKey.wasPressedThisFrame;

            bool gamepad = UnityEngine.InputSystem.Gamepad.current != null
                && UnityEngine.InputSystem.Gamepad.current.dpad.right.wasPressedThisFrame;

            return keyboard || gamepad;
        }

        private void OnEnable()
        {
            // Reset on every opening, so each visit allows one order.
            isOrdering = false;

            if (slg == null)
            {
                return;
            }

            if (money != null)
            {
                money.SetActive(false);
            }

            hotkey.SetActive(param.system.Tutorial ? false : true);

            ClubHelpButton.Apply(this, param, slg);

            if (buttonBack != null)
            {
                buttonBack.gameObject.SetActive(!param.system.Tutorial);
            }

            if (club != null && club.status != null)
            {
                if (param == null || param.system == null || !param.system.Tutorial)
                {
                    // Outside the tutorial the status panel is moved to top 120; in the tutorial
                    // its position is left as it is.
                    club.status.SetTop(120f);
                }
                club.status.Show();

                if (club.status.money != null)
                {
                    bool tutorial = param != null && param.system != null && param.system.Tutorial;
                    club.status.money.gameObject.SetActive(!tutorial);

                    if (!tutorial)
                    {
                        club.status.money.Refresh();
                    }
                }
            }

            // Fetched fresh on every opening; an empty list when there is no table.
            foodList = param.tbl != null ? param.tbl.GetFoodData() : new List<FoodData>();

            if (pageItemNum <= 0)
            {
                pageItemNum = 1;
            }

            // The order matters: items are built before pages are counted, and pages are counted
            // before page 0 is shown and focused.
            ClearContent();
            BuildItems();
            RecalculateTotalPages();

            currentPage = 0;
            ShowPage(currentPage);
            SelectFirstItemCurrentPage();

            if (sound != null)
            {
                sound.se.PlayByKey("MenuOpen");
            }

            slg.manual.Show(this, hotkey.gameObject);
        }

        public void OnTapShiftLeft()
        {
            // totalPages is 0 when no item passed Cond.
            if (totalPages <= 0)
            {
                return;
            }

            if (currentPage <= 0)
            {
                return;
            }

            if (sound != null)
            {
                sound.se.PlayByKey("MenuShift");
            }

            currentPage--;
            ShowPage(currentPage);
        }

        public void OnTapShiftRight()
        {
            if (totalPages <= 0)
            {
                return;
            }

            if (currentPage >= totalPages - 1)
            {
                return;
            }

            if (sound != null)
            {
                sound.se.PlayByKey("MenuShift");
            }

            currentPage++;
            ShowPage(currentPage);
        }

        private void ClearContent()
        {
            // spawnedItems is cleared first because Destroy is deferred in play mode, so the old
            // children could otherwise still be indexed.
            spawnedItems.Clear();

            if (content == null)
            {
                return;
            }

            for (int i = content.transform.childCount - 1; i >= 0; i--)
            {
                Transform child = content.transform.GetChild(i);

                if (Application.isPlaying)
                {
                    // DestroyImmediate is used only outside play mode, where deferred Destroy is
                    // not available.
                    UnityEngine.Object.Destroy(child.gameObject);
                }
                else
                {
                    UnityEngine.Object.DestroyImmediate(child.gameObject);
                }
            }
        }

        /// <summary>
        /// For each row that passes slg.EvalCond(data, "Cond", true), an item is created. It is
        /// unlocked when money covers the price; for example, Money 500 and Price 800 leave it
        /// locked. In the tutorial this is overridden so only R1 is unlocked, regardless of money.
        /// </summary>
        private void BuildItems()
        {
            if (slg == null || param.club == null)
            {
                return;
            }

            if (content == null || itemPrefub == null)
            {
                return;
            }

            if (foodList == null)
            {
                return;
            }

            for (int i = 0; i < foodList.Count; i++)
            {
                FoodData data = foodList[i];

                if (!slg.EvalCond(data, "Cond", true))
                {
                    continue;
                }

                GameObject itemObject = UnityEngine.Object.Instantiate(itemPrefub, content.transform);
                itemObject.transform.localScale = Vector3.one;

                ClubFoodItem item = itemObject.GetComponent<ClubFoodItem>();

                bool unlocked = param.manage.Money >= data.Price;

                if (param.system.Tutorial)
                {
                    unlocked = (data.Id == "R1");
                }

                var button = itemObject.GetComponent<Button>();
                if (button == null)
                {
                    button = itemObject.GetComponentInChildren<Button>(true);
                }
                if (button != null)
                {
                    button.interactable = unlocked;
                }

                if (item != null)
                {
                    Sprite sprite = slg.LoadSpriteSafe(data.Id, "Food");
                    item.SetItem(data, sprite, unlocked);
                }

                if (button != null)
                {
                    FoodData captured = data;
                    // Clears listeners already on the prefab's button and binds this item's own
                    // FoodData.
                    button.onClick.RemoveAllListeners();
                    button.onClick.AddListener(() => OnTapItem(captured));
                }
                else
                {
                    Debug.LogWarning("[ClubFood] Button component not found in item prefab.");
                }

                // Added even without a button, so list positions stay aligned with grid positions.
                spawnedItems.Add(itemObject);
            }
        }

        private void RecalculateTotalPages()
        {
            int spawnedCount = spawnedItems.Count;
            // Ceiling division: 7 items at 6 per page give (7 + 5) / 6 = 2 pages.
            totalPages = (spawnedCount == 0)
                ? 0
                : (spawnedCount + pageItemNum - 1) / pageItemNum;
        }

        private void ShowPage(int page)
        {
            int spawnedCount = spawnedItems.Count;

            if (spawnedCount == 0)
            {
                totalPages = 0;
                currentPage = 0;
                UpdateShiftButtonState();
                return;
            }

            RecalculateTotalPages();

            // Clamped to the valid range; Max(0, …) keeps the upper bound non-negative.
            page = Mathf.Clamp(page, 0, Mathf.Max(0, totalPages - 1));
            currentPage = page;

            int start = page * pageItemNum;
            int end = Mathf.Min(start + pageItemNum, spawnedCount);

            for (int i = 0; i < spawnedCount; i++)
            {
                // Only items in [start, end) stay active, which is also what TrySelectItem relies
                // on to skip other pages.
                bool visible = (i >= start) && (i < end);
                if (spawnedItems[i] != null)
                {
                    spawnedItems[i].SetActive(visible);
                }
            }

            UpdateShiftButtonState();
            // Called after items are shown or hidden, since the previously focused item may now be
            // inactive.
            inputActionManager.ForceReselect();
        }

        /// <summary>
        /// Each shift button is enabled only when a page exists in its direction; the tutorial
        /// turns both off.
        /// </summary>
        private void UpdateShiftButtonState()
        {
            bool hasPages = totalPages > 0;

            if (shiftLeft != null)
            {
                shiftLeft.interactable = hasPages && currentPage > 0;
            }

            if (shiftRight != null)
            {
                shiftRight.interactable = hasPages && currentPage < totalPages - 1;
            }

            if (param.system.Tutorial)
            {
                shiftLeft.interactable = false;
                shiftRight.interactable = false;
            }
        }

        /// <summary>
        /// Accepts one order per opening. An empty Id only logs a warning and leaves the view open
        /// without charging.
        /// </summary>
        public void OnTapItem(FoodData data)
        {
            if (slg == null)
            {
                return;
            }

            if (isOrdering)
            {
                return;
            }

            if (!string.IsNullOrEmpty(data.Id))
            {
                isOrdering = true;
                param.club.FoodCount++;
                param.club.SelectFood = data.Id;

                // Passes the price to club.main.UpdateMoney, then redraws the money display.
                club.main.UpdateMoney(data.Price);
                if (club != null && club.status != null && club.status.money != null)
                {
                    club.status.money.Refresh();
                }

                param.club.Food = true;

                HeroineData heroine = param.tbl.GetHeroineData(param.club.SelectHeroine);
                // Foods R10, R11 and R12 set FoodSp only for heroines A, B and C respectively; the
                // data is then written back through SetHeroineData.
                if (data.Id == "R10" && param.club.SelectHeroine == "A")
                {
                    heroine.FoodSp = true;
                }

                if (data.Id == "R11" && param.club.SelectHeroine == "B")
                {
                    heroine.FoodSp = true;
                }

                if (data.Id == "R12" && param.club.SelectHeroine == "C")
                {
                    heroine.FoodSp = true;
                }

                param.tbl.SetHeroineData(heroine);

                UpdateParam(data);
            }
            else
            {
                Debug.LogWarning("[ClubFood] Invalid or empty Food ID");
                return;
            }

            if (sound != null)
            {
                sound.se.PlayByKey("FoodOrder");
            }

            Close();

            // When the selected heroine's ResultScenario flag for this food is false, the jump
            // waits for the status panel's hide animation. Otherwise the panel is pinned at top 0,
            // kept visible, and the jump happens at once; both paths return with tag Main.
            if (ShouldWaitForStatusAnimation(data) && club != null && club.status != null)
            {
                if (slg != null)
                {
                    slg.RefreshHeroineData();
                }

                club.status.HideAfterAnimation(() =>
                {
                    if (slg != null)
                    {
                        slg.JumpScenario("ClubFood", this, "Main");
                    }
                });
            }
            else
            {
                if (slg != null)
                {
                    slg.RefreshHeroineData();
                }

                if (club != null && club.status != null)
                {
                    club.status.SetTop(0f);
                    club.status.EnsureVisibleDuringScenario();
                }

                slg.JumpScenario("ClubFood", this, "Main");
            }
        }

        /// <summary>
        /// An unknown or missing heroine returns false, so there is no waiting.
        /// </summary>
        private bool ShouldWaitForStatusAnimation(FoodData data)
        {
            string heroine = param != null && param.club != null ? param.club.SelectHeroine : null;

            if (heroine == "A")
            {
                return !data.ResultScenarioA;
            }

            if (heroine == "B")
            {
                return !data.ResultScenarioB;
            }

            if (heroine == "C")
            {
                return !data.ResultScenarioC;
            }

            return false;
        }

        public void UpdateParam(FoodData data)
        {
            if (slg == null || param.tbl == null)
            {
                return;
            }

            string id = param.club.SelectHeroine;
            HeroineData heroine = param.tbl.GetHeroineData(id);
            param.tbl.SetHeroineData(heroine);

            // TIME_MAX and Time are captured before the effect so the tokimeki display can compare
            // them with the new values.
            int beforeTimeMax = param.club.TIME_MAX;
            int beforeTimeCurrent = param.club.Time;

            // RandomFood replaces this food's own effect with that of a randomly picked food.
            if (data.Result == "RandomFood")
            {
                ApplyRandomFoodEffect();
                RefreshTokimekiTimeUI(beforeTimeMax, beforeTimeCurrent);
                return;
            }

            if (!string.IsNullOrEmpty(data.Result))
            {
                slg.ExecResult(data.Result, data.Id, "ClubFood");
            }

            RefreshTokimekiTimeUI(beforeTimeMax, beforeTimeCurrent);
        }

        private void RefreshTokimekiTimeUI(int beforeMax, int beforeTime)
        {
            if (slg != null && club.status.tokimeki != null)
            {
                club.status.tokimeki.RefreshTimeUIAfterMaxChanged(beforeMax, beforeTime);
            }
        }

        private void ApplyRandomFoodEffect()
        {
            if (slg == null)
            {
                return;
            }

            // foodList is the whole table rather than only the shown items, so a food hidden by
            // Cond can still be picked; R11, R12, R13 and R15 are excluded.
            List<FoodData> normalFoods = new List<FoodData>();

            foreach (var food in foodList)
            {
                if (food.Id == "R11") continue;
                if (food.Id == "R12") continue;
                if (food.Id == "R13") continue;
                if (food.Id == "R15") continue;
                normalFoods.Add(food);
            }

            if (normalFoods.Count == 0)
            {
                return;
            }

            // The int overload of Random.Range excludes its upper bound, so any index from 0 to
            // Count - 1 can be drawn with equal chance.
            FoodData randomFood = normalFoods[UnityEngine.Random.Range(0, normalFoods.Count)];

            if (!string.IsNullOrEmpty(randomFood.Result))
            {
                slg.ExecResult(randomFood.Result, randomFood.Id, "ClubFoodRandom");
            }
        }

        /// <summary>
        /// Parameterless overload that only logs; item buttons are bound to the FoodData overload.
        /// </summary>
        public void OnTapItem()
        {
            Debug.Log("[ClubFood] OnTapItem() called, but no data was provided.");
        }

        /// <summary>
        /// The status panel is hidden during base.Back and shown again at top 0 afterwards.
        /// </summary>
        public override void Back()
        {
            if (club != null && club.status != null)
            {
                club.status.Hide();
            }

            base.Back();

            if (club != null && club.status != null)
            {
                club.status.SetTop(0f);
                club.status.Show();
            }
        }

        public void OnScenarioReturn(string returnTag)
        {
            if (slg == null)
            {
                return;
            }

            // Only the Main tag reopens the main club view; any other tag is ignored.
            if (returnTag == "Main")
            {
                club.main.OpenFromFoodOrPresent();
            }
        }
    }
}
