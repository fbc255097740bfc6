/**************************************************

UTAGE: UGUIのページめくり機能(カスタム版)

**************************************************/
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UtageExtensions;

namespace UtageCustom
{
    /// <summary>
    /// Paged item grid. Init sets the item count and creation callback, rebuilds the page carousel
    /// toggles and builds page 0. CreateItems then replaces the grid's children with one page of
    /// prefab instances. Two flags stop the carousel's change events from starting a second rebuild
    /// while one is already running.
    /// </summary>
    [AddComponentMenu("Utage/Lib/UI/UguiGridPageCustom")]
    public class UguiGridPageCustom : Utage.UguiGridPage
    {
        /// <summary>
        /// True while this class writes the carousel index itself, so the resulting OnValueChanged
        /// is ignored instead of rebuilding the page again.
        /// </summary>
        private bool suppressPageToggleCallback = false;
        /// <summary>
        /// Re-entrancy guard for CreateItems: item callbacks or OnItemsCreated handlers that change
        /// the page cannot start a nested rebuild.
        /// </summary>
        private bool isCreatingItems = false;

        public int MaxItemNum => maxItemNum;

        /// <summary>
        /// Raised with the page index after the page's items exist and the layout has been rebuilt,
        /// so handlers can select or measure the new children.
        /// </summary>
        public event Action<int> OnItemsCreated;

        public override int MaxItemPerPage
        {
            get
            {
                // A non-negative value is a stored result, and reads return it without measuring
                // the grid again.
                if (maxItemPerPage >= 0)
                {
                    return maxItemPerPage;
                }

                // With no grid nothing is stored, so the next read measures again.
                if (grid == null)
                {
                    return 0;
                }

                RectTransform rectTransform = grid.transform as RectTransform;
                Rect gridRect = (rectTransform != null) ? rectTransform.rect : new Rect();

                // Example: cell 100, spacing 10 and width 330 give 3 columns. With
                // FixedColumnCount 2, the min below reduces that to 2, and 2 rows then make 4
                // items per page.
                int maxItemX = GetCellCount(grid.cellSize.x, gridRect.size.x, grid.spacing.x);
                int maxItemY = GetCellCount(grid.cellSize.y, gridRect.size.y, grid.spacing.y);

                switch (grid.constraint)
                {
                    case GridLayoutGroup.Constraint.FixedColumnCount:
                        {
                            maxItemX = Mathf.Min(
                                Mathf.Max(1, maxItemX),
                                Mathf.Max(1, grid.constraintCount));
                            break;
                        }
                    case GridLayoutGroup.Constraint.FixedRowCount:
                        {
                            maxItemY = Mathf.Min(
                                Mathf.Max(1, maxItemY),
                                Mathf.Max(1, grid.constraintCount));
                            break;
                        }
                }

                // Never below 1, so a zero-sized rect, where both counts are 0, still gives one
                // item per page.
                maxItemPerPage = Mathf.Max(1, maxItemX * maxItemY);
                return maxItemPerPage;
            }
        }

        private void Awake()
        {
            if (pageCarouselToggles != null)
            {
                // Removing before adding keeps a single subscription even if the listener is
                // already attached.
                pageCarouselToggles.OnValueChanged.RemoveListener(OnPageToggleValueChanged);
                pageCarouselToggles.OnValueChanged.AddListener(OnPageToggleValueChanged);
            }
        }

        private void OnDestroy()
        {
            if (pageCarouselToggles != null)
            {
                pageCarouselToggles.OnValueChanged.RemoveListener(OnPageToggleValueChanged);
            }
        }

        private void OnPageToggleValueChanged(int page)
        {
            if (suppressPageToggleCallback)
            {
                return;
            }

            if (isCreatingItems)
            {
                return;
            }

            // A page chosen on the carousel by the user rebuilds that page here.
            CreateItems(page);
        }

        private void SetCurrentIndexWithoutNotifySafe(int page)
        {
            if (pageCarouselToggles == null)
            {
                return;
            }

            // The try/finally resets the flag even if the setter throws, so later carousel changes
            // are not ignored for good.
            suppressPageToggleCallback = true;

            try
            {
                if (pageCarouselToggles.CurrentIndex != page)
                {
                    pageCarouselToggles.CurrentIndex = page;
                }
            }
            finally
            {
                suppressPageToggleCallback = false;
            }
        }

        // gridに配置可能な数を返す
        public override int GetCellCount(float cellSize, float rectSize, float space)
        {
            // This also keeps the loop below from running forever when cellSize is 0.
            if (cellSize <= 0f || rectSize <= 0f)
            {
                return 0;
            }

            int count = 0;
            float currentSize = 0f;

            while (true)
            {
                // Spacing counts only between cells. With cell 100, space 10 and rect 330, the
                // running size goes 100, 210, 320 (each fits), then 430 exceeds 330, giving 3.
                currentSize += cellSize;

                if (currentSize > rectSize)
                {
                    break;
                }

                count++;
                currentSize += space;
            }

            return count;
        }

        // ページ数を初期化
        public override void Init(int maxItemNum, Action<GameObject, int> callbackCreateItem)
        {
            // A negative count is treated as zero items.
            this.maxItemNum = Mathf.Max(0, maxItemNum);
            CallbackCreateItem = callbackCreateItem;
            currentPage = 0;

            ClearItems();

            if (pageCarouselToggles != null)
            {
                suppressPageToggleCallback = true;

                try
                {
                    pageCarouselToggles.ClearToggles();

                    if (pageCarouselAlignGroup != null)
                    {
                        pageCarouselAlignGroup.DestroyAllChildren();
                    }

                    if (MaxPage > 0)
                    {
                        if (pageCarouselAlignGroup != null && pageCarouselPrefab != null)
                        {
                            // MaxPage is used as the highest page index, since CreateItems clamps
                            // to 0..MaxPage, so MaxPage + 1 toggles are made, one per page. When
                            // MaxPage is 0 the else branch hides the left and right buttons
                            // instead.
                            List<GameObject> carouselToggles =
                                pageCarouselAlignGroup.AddChildrenFromPrefab(
                                    MaxPage + 1,
                                    pageCarouselPrefab);

                            pageCarouselToggles.AddToggles(
                                carouselToggles.Select(x => x.GetComponent<Toggle>()));
                        }

                        // This is set while suppressPageToggleCallback is true, so the carousel
                        // does not trigger a rebuild; the explicit CreateItems(0) below builds the
                        // page once.
                        pageCarouselToggles.CurrentIndex = 0;
                        pageCarouselToggles.SetActiveLRButtons(true);
                    }
                    else
                    {
                        pageCarouselToggles.SetActiveLRButtons(false);
                    }
                }
                finally
                {
                    suppressPageToggleCallback = false;
                }
            }

            CreateItems(0);
        }

        // 指定ページのアイテム生成
        public override void CreateItems(int page)
        {
            if (grid == null || itemPrefab == null)
            {
                return;
            }

            if (isCreatingItems)
            {
                return;
            }

            isCreatingItems = true;

            try
            {
                // Out-of-range requests land on the first or last page; for example, -1 becomes 0.
                page = Mathf.Clamp(page, 0, MaxPage);
                currentPage = page;

                SetCurrentIndexWithoutNotifySafe(page);
                ClearItems();

                // Items are addressed globally. With 6 per page, page 2 covers indices 12 to 17;
                // if maxItemNum is 15, the loop stops after 14, giving 3 items.
                int baseIndex = MaxItemPerPage * currentPage;

                for (int i = 0; i < MaxItemPerPage; i++)
                {
                    int itemIndex = baseIndex + i;

                    if (itemIndex >= maxItemNum)
                    {
                        break;
                    }

                    GameObject go = grid.transform.AddChildPrefab(itemPrefab);

                    if (go == null)
                    {
                        // A failed instantiation skips that slot, and the remaining items still
                        // get their global index in the callback.
                        continue;
                    }

                    items.Add(go);
                    CallbackCreateItem?.Invoke(go, itemIndex);
                }

                // Forces the layout now so the new children have their final positions before
                // OnItemsCreated handlers run.
                LayoutRebuilder.ForceRebuildLayoutImmediate(grid.transform as RectTransform);
                Canvas.ForceUpdateCanvases();

                OnItemsCreated?.Invoke(currentPage);
            }
            finally
            {
                isCreatingItems = false;
            }
        }

        // 中身をクリア
        public override void ClearItems()
        {
            if (grid != null)
            {
                // Destroys every child of the grid, not only the objects tracked in items.
                grid.transform.DestroyChildren();
            }

            items.Clear();
        }

        public override void OnClickNextPage()
        {
            int nextPage = NextPage;

            // When NextPage returns the current page, nothing is rebuilt; OnClickPrevPage follows
            // the same rule.
            if (nextPage != CurrentPage)
            {
                CreateItems(nextPage);
            }
        }

        public override void OnClickPrevPage()
        {
            int prevPage = PrevPage;

            if (prevPage != CurrentPage)
            {
                CreateItems(prevPage);
            }
        }

        public void RefreshCurrentPage()
        {
            // Rebuilds the current page in place and calls the item callback again for each item,
            // for example after the data behind the items has changed.
            CreateItems(CurrentPage);
        }
    }
}
