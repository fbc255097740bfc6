/*
 * Shows a gallery of items grouped by category, reusing toggles already placed under the shared
 * category root that the gallery object provides. Opening starts a coroutine that waits for the
 * engine's boot loading. It then asks the subclass for category names, labels and activates that
 * many existing toggles, registers them in the shared indexed toggle group and builds the selected
 * category. Building a category has the subclass refresh its data for that name, recreates one
 * prefab child per item and, two frames later, asks the input manager to reselect. isInit gates
 * the close input handled in Update. ClearForTabClose drops only the items, while Clear also
 * empties the shared toggle group and this view's category list.
 */
using CommonLib.EventSystem;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Utage;
using UtageExtensions;

namespace UtageCustom
{
    /// <summary>
    /// 複数カテゴリのギャラリーを、カテゴリ切り替えつきで表示する共通基底 View
    /// </summary>
    [AddComponentMenu("UtageCustom/TemplateUI/UtageUguiCategoryGalleryBase")]
    public abstract class UtageUguiCategoryGalleryBase : UguiView
    {
        /// <summary>
        /// Read through the Gallery property, which passes this field by reference to a caching
        /// helper.
        /// </summary>
        [SerializeField]
        protected UtageUguiGalleryCustom gallery;

        /// <summary>
        /// Read through the Engine property, which passes this field by reference to a caching
        /// helper.
        /// </summary>
        [SerializeField]
        protected AdvEngine engine;

        /// <summary>
        /// Parent of the item objects; its children are destroyed and recreated each time a
        /// category is opened.
        /// </summary>
        [Header("Item UI")]
        [SerializeField]
        protected RectTransform rootItems;

        /// <summary>
        /// Instantiated once per item under rootItems; OpenCurrentCategory logs an error and builds
        /// nothing when this or rootItems is unset.
        /// </summary>
        [SerializeField]
        protected GameObject gridItemPrefab;

        /// <summary>
        /// Optional; when unset, CoForceReselectAfterCreate looks for the component on this object,
        /// then in its children including inactive ones.
        /// </summary>
        [Header("Focus")]
        [SerializeField]
        protected InputActionManager inputActionManager;

        /// <summary>
        /// When true and the toggle group's current index is still below the new category count,
        /// that index is kept on open; otherwise the first category is used. Example: with 3
        /// categories, index 2 is kept, while index 4 falls back to 0.
        /// </summary>
        [Header("Category Settings")]
        [SerializeField]
        protected bool keepCurrentIndexOnOpen = false;

        /// <summary>
        /// 初期化完了済みか
        /// </summary>
        protected bool isInit = false;

        /// <summary>
        /// カテゴリ一覧
        /// </summary>
        protected readonly List<string> categories = new List<string>();

        /// <summary>
        /// 上部カテゴリトグル一覧
        /// </summary>
        protected readonly List<Toggle> categoryToggles = new List<Toggle>();

        /// <summary>
        /// Handle of the pending reselect coroutine, kept so that a rebuild or a clear can stop it
        /// before it runs against replaced items.
        /// </summary>
        protected Coroutine coForceReselect;

        /// <summary>
        /// Category names in toggle order; CoWaitOpen treats a null result as an empty list.
        /// </summary>
        protected abstract string[] CreateCategoryList();
        /// <summary>
        /// Always called before GetItemCount, so that the count and the per-index item creation
        /// describe this category.
        /// </summary>
        protected abstract void RefreshItemData(string category);
        protected abstract void ClearItemData();
        /// <summary>
        /// Upper bound of the item loop; items are created for indexes 0 through count-1.
        /// </summary>
        protected abstract int GetItemCount();
        /// <summary>
        /// Factory passed only by the gridPage overload of OpenCurrentCategory.
        /// </summary>
        protected abstract void CreateItemForGridPage(GameObject go, int index);
        /// <summary>
        /// Receives each freshly instantiated prefab with its item index.
        /// </summary>
        protected abstract void CreateItemForPanel(GameObject go, int index);
        public  UtageUguiGalleryCustom Gallery => this.GetComponentCacheFindIfMissing(ref gallery);
        public AdvEngine Engine => this.GetAdvEngineCacheFindIfMissing(ref engine);

        /// <summary>
        /// 共有カテゴリトグルグループ
        /// </summary>
        protected virtual UguiToggleGroupIndexed CategoryToggleGroup => Gallery != null ? Gallery.CategoryToggleGroup : null;

        /// <summary>
        /// 共有カテゴリ親
        /// </summary>
        protected virtual RectTransform RootCategory => Gallery != null ? Gallery.RootCategory : null;

        /// <summary>
        /// カテゴリ一覧取得
        /// </summary>
        public IReadOnlyList<string> Categories => categories;

        /// <summary>
        /// カテゴリ数
        /// </summary>
        public int CategoryCount => categories.Count;

        /// <summary>
        /// 初期化完了済みか
        /// </summary>
        public bool IsInit => isInit;

        /// <summary>
        /// 現在開いているカテゴリ
        /// </summary>
        public virtual string CurrentCategory
        {
            get
            {
                // Without a shared toggle group there is no selection, so the result is an empty
                // string.
                var toggleGroup = CategoryToggleGroup;
                if (toggleGroup == null) return "";
                // An index outside the category list, such as -1 before any selection, also yields
                // an empty string through GetCategory.
                return GetCategory(toggleGroup.CurrentIndex);
            }
        }

        /// <summary>
        /// 指定インデックスのカテゴリ名取得
        /// </summary>
        public virtual string GetCategory(int index)
        {
            // Out-of-range indexes return an empty string instead of throwing, so callers never
            // need a bounds check.
            if (index < 0 || index >= categories.Count)
            {
                return "";
            }

            return categories[index];
        }

        /// <summary>
        /// Initialization runs in a coroutine, so isInit stays false until the engine has booted
        /// and the categories are built.
        /// </summary>
        protected virtual void OnOpen()
        {
            StartCoroutine(CoWaitOpen());
        }

        protected virtual void OnClose()
        {
            ClearForTabClose();
        }

        /// <summary>
        /// タブ切替用のクリア
        /// 外側トグルと共有カテゴリトグルは消さず、アイテム表示と初期化状態だけ解除する
        /// </summary>
        protected virtual void ClearForTabClose()
        {
            // Clearing isInit makes Update ignore close input until the next open finishes.
            isInit = false;

            // A pending reselect is stopped so that it cannot act on items that are about to be
            // destroyed.
            if (coForceReselect != null)
            {
                StopCoroutine(coForceReselect);
                coForceReselect = null;
            }

            if (rootItems != null)
            {
                rootItems.DestroyChildren();
            }
            ClearItemData();
        }

        /// <summary>
        /// Gallery 側から共有UIを初期化するためのクリア
        /// </summary>
        public virtual void Clear()
        {
            isInit = false;

            if (coForceReselect != null)
            {
                StopCoroutine(coForceReselect);
                coForceReselect = null;
            }

            // Removing the listeners keeps OnCategoryIndexChanged from a previous initialization
            // from firing on this view again.
            UguiToggleGroupIndexed toggleGroup = CategoryToggleGroup;
            if (toggleGroup != null)
            {
                toggleGroup.ClearToggles();
                toggleGroup.OnValueChanged.RemoveAllListeners();
            }

            HideAllCategoryToggles();

            if (rootItems != null)
            {
                rootItems.DestroyChildren();
            }

            // With the list empty, CurrentCategory and GetCategory return an empty string until
            // the next InitCategoryUi.
            categoryToggles.Clear();
            categories.Clear();
            ClearItemData();
        }

        protected virtual IEnumerator CoWaitOpen()
        {
            // Kept false while waiting, so that Update ignores close input during boot loading.
            isInit = false;

            // A missing engine skips the wait entirely.
            while (Engine != null && Engine.IsWaitBootLoading)
            {
                yield return null;
            }

            string[] list = CreateCategoryList() ?? new string[] { };
            InitCategoryUi(list);

            // Set even when InitCategoryUi logged an error and returned early.
            isInit = true;
        }

        /// <summary>
        /// Close input is handled only after initialization. It goes through Gallery.Back when a
        /// gallery exists, and otherwise closes this view directly.
        /// </summary>
        protected virtual void Update()
        {
            if (!isInit)
            {
                return;
            }

            if (InputUtil.IsInputGuiClose())
            {
                if (Gallery != null)
                {
                    Gallery.Back();
                }
                else
                {
                    Close();
                }
            }
        }

        /// <summary>
        /// RootCategory 配下に置かれた既存のカテゴリトグルを順に取得する
        /// 最大カテゴリ数ぶんの Toggle を Inspector で RootCategory の子に並べておく前提
        /// </summary>
        protected virtual List<Toggle> GetExistingCategoryToggles()
        {
            // Toggles are returned in child order. Children without any Toggle are skipped, so a
            // result index can differ from its child index.
            var result = new List<Toggle>();
            var rootCategory = RootCategory;
            if (rootCategory == null)
            {
                return result;
            }

            for (int i = 0; i < rootCategory.childCount; i++)
            {
                var child = rootCategory.GetChild(i);
                if (child == null) continue;

                var toggle = child.GetComponent<Toggle>();
                if (toggle == null)
                {
                    // Inactive descendants are included, because an earlier HideAllCategoryToggles
                    // may have deactivated them.
                    toggle = child.GetComponentInChildren<Toggle>(true);
                }

                if (toggle != null)
                {
                    result.Add(toggle);
                }
            }

            return result;
        }

        /// <summary>
        /// RootCategory 配下の Toggle を一旦すべて非表示にする
        /// </summary>
        protected virtual void HideAllCategoryToggles()
        {
            // Deactivates every direct child, which hides a toggle nested under a container
            // together with its container.
            var rootCategory = RootCategory;
            if (rootCategory == null)
            {
                return;
            }

            for (int i = 0; i < rootCategory.childCount; i++)
            {
                var child = rootCategory.GetChild(i);
                if (child == null) continue;

                child.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Toggle 内のテキスト表示を設定する
        /// Text / TextMeshProUGUI のどちらにも対応
        /// </summary>
        protected virtual void SetToggleLabel(Toggle toggle, string label)
        {
            if (toggle == null)
            {
                return;
            }

            // The label is written to the first legacy Text and the first TextMeshProUGUI found,
            // including inactive ones; either may be absent.
            var legacyText = toggle.GetComponentInChildren<Text>(true);
            if (legacyText != null)
            {
                legacyText.text = label;
            }

            var tmpText = toggle.GetComponentInChildren<TMPro.TextMeshProUGUI>(true);
            if (tmpText != null)
            {
                tmpText.text = label;
            }
        }

        /// <summary>
        /// Gallery 側の固定カテゴリトグルを初期化する
        /// </summary>
        protected virtual void InitCategoryUi(string[] categoryList)
        {
            // The category list is stored before the reference check, so Categories reflects the
            // new list even when the shared UI is missing.
            categories.Clear();
            categories.AddRange(categoryList);

            var toggleGroup = CategoryToggleGroup;
            var rootCategory = RootCategory;

            // On failure the toggles and listeners are left untouched, and CoWaitOpen still marks
            // the view as initialized.
            if (toggleGroup == null || rootCategory == null)
            {
                Debug.LogError("Shared Category UI references are not set on Gallery.", this);
                return;
            }

            // The toggle group, its listeners and the local toggle list are reset together, so
            // that toggles from the previous open never mix with the new ones.
            toggleGroup.ClearToggles();
            toggleGroup.OnValueChanged.RemoveAllListeners();
            categoryToggles.Clear();

            var existingToggles = GetExistingCategoryToggles();

            // With no categories, every toggle is hidden and the items are cleared, and no
            // listener is attached.
            if (categoryList.Length == 0)
            {
                HideAllCategoryToggles();

                if (rootItems != null)
                {
                    rootItems.DestroyChildren();
                }

                ClearItemData();
                return;
            }

            // Too few toggles is an error: the group stays empty and no category is opened.
            if (existingToggles.Count < categoryList.Length)
            {
                Debug.LogError(
                    $"Not enough category toggles under RootCategory. required={categoryList.Length}, found={existingToggles.Count}",
                    this);
                return;
            }

            // Example: with 5 existing toggles and 3 categories, toggles 0 to 2 are shown and
            // labelled in order, and toggles 3 and 4 are hidden.
            for (int i = 0; i < existingToggles.Count; i++)
            {
                var toggle = existingToggles[i];
                if (toggle == null) continue;

                bool isUsed = i < categoryList.Length;
                toggle.gameObject.SetActive(isUsed);

                if (isUsed)
                {
                    SetToggleLabel(toggle, categoryList[i]);
                    categoryToggles.Add(toggle);
                }
            }

            toggleGroup.AddToggles(categoryToggles);

            // Defaults to the first category unless keepCurrentIndexOnOpen allows the previous
            // index to be kept.
            int initialIndex = 0;
            if (keepCurrentIndexOnOpen && toggleGroup.CurrentIndex >= 0 && toggleGroup.CurrentIndex < categoryList.Length)
            {
                initialIndex = toggleGroup.CurrentIndex;
            }

            // The listener is attached before the index is assigned, so that later toggle changes
            // rebuild the items.
            toggleGroup.OnValueChanged.AddListener(OnCategoryIndexChanged);
            toggleGroup.CurrentIndex = initialIndex;
            // Builds the items for initialIndex directly after the assignment.
            OpenCurrentCategory();
        }

        protected virtual void OnCategoryIndexChanged(int index)
        {
            OpenCurrentCategory();
        }

        /// <summary>
        /// Variant for a grid page: the category comes from the page, and CreateItemForGridPage is
        /// passed as the item factory. This class itself never calls it.
        /// </summary>
        protected virtual void OpenCurrentCategory(UguiCategoryGridPage gridPage)
        {
            RefreshItemData(gridPage.CurrentCategory);

            gridPage.OpenCurrentCategory(
                GetItemCount(),
                CreateItemForGridPage);
        }

        /// <summary>
        /// 現在カテゴリを開く
        /// </summary>
        protected virtual void OpenCurrentCategory()
        {
            if (rootItems == null || gridItemPrefab == null)
            {
                Debug.LogError("Item UI references are not set.", this);
                return;
            }

            // The category is resolved from the toggle group's current index at call time.
            string category = CurrentCategory;
            RefreshItemData(category);

            // The previous category's items are removed before the new ones are added under the
            // same parent.
            rootItems.DestroyChildren();

            int count = GetItemCount();
            for (int i = 0; i < count; i++)
            {
                GameObject go = rootItems.AddChildPrefab(gridItemPrefab);
                CreateItemForPanel(go, i);
            }

            // Only one reselect is kept pending; a rapid category switch restarts the wait.
            if (coForceReselect != null)
            {
                StopCoroutine(coForceReselect);
            }

            coForceReselect = StartCoroutine(CoForceReselectAfterCreate());
        }

        /// <summary>
        /// Waits one frame, forces a canvas update and a layout rebuild of rootItems, and waits
        /// another frame before asking the input manager to reselect. This lets focus land on items
        /// that have been laid out.
        /// </summary>
        protected virtual IEnumerator CoForceReselectAfterCreate()
        {
            // 新しくカテゴリー配下を生成したあと、前回選択を削除しておく
            yield return null;

            Canvas.ForceUpdateCanvases();

            if (rootItems != null)
            {
                LayoutRebuilder.ForceRebuildLayoutImmediate(rootItems);
            }

            yield return null;

// Falls back from the serialized reference to this object, then to its children including inactive
// ones.
var inputManager = inputActionManager;

if (inputManager == null)
{
    inputManager = GetComponent<InputActionManager>();
}

if (inputManager == null)
{
    inputManager = GetComponentInChildren<InputActionManager>(true);
}

// Reselecting is skipped when no manager is found or when it is inactive or disabled.
if (inputManager != null && inputManager.isActiveAndEnabled)
{
    inputManager.ForceReselect();
}

            // Clearing the handle marks that no reselect is pending.
            coForceReselect = null;
        }
    }
}
