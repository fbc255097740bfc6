// Stand-in for Utage's UguiGridPage: items of a grid created page by page from a prefab, with a page carousel.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Utage
{
    public class UguiGridPage : MonoBehaviour
    {
        [SerializeField]
        public GridLayoutGroup grid;

        [SerializeField]
        public GameObject itemPrefab;

        [SerializeField]
        public UguiToggleGroupIndexed pageCarouselToggles;

        [SerializeField]
        public UguiAlignGroup pageCarouselAlignGroup;

        [SerializeField]
        public GameObject pageCarouselPrefab;

        // Items per page; a negative value means "as many as the grid rect holds".
        [SerializeField]
        protected int maxItemPerPage = -1;

        protected int maxItemNum;
        protected int currentPage;
        protected List<GameObject> items = new List<GameObject>();
        protected Action<GameObject, int> CallbackCreateItem;

        public int CurrentPage => currentPage;

        public virtual int MaxItemPerPage
        {
            get
            {
                if (maxItemPerPage >= 0)
                {
                    return maxItemPerPage;
                }
                if (grid == null)
                {
                    return 0;
                }
                RectTransform rect = grid.transform as RectTransform;
                Vector2 size = rect != null ? rect.rect.size : Vector2.zero;
                int x = GetCellCount(grid.cellSize.x, size.x, grid.spacing.x);
                int y = GetCellCount(grid.cellSize.y, size.y, grid.spacing.y);
                return Mathf.Max(1, x * y);
            }
        }

        public int MaxPage => Mathf.Max(0, (maxItemNum - 1) / Mathf.Max(1, MaxItemPerPage));

        public int NextPage => Mathf.Min(currentPage + 1, MaxPage);

        public int PrevPage => Mathf.Max(currentPage - 1, 0);

        public virtual int GetCellCount(float cellSize, float rectSize, float space)
        {
            if (cellSize <= 0 || rectSize <= 0)
            {
                return 0;
            }
            return Mathf.Max(0, Mathf.FloorToInt((rectSize + space) / (cellSize + space)));
        }

        public virtual void Init(int maxItemNum, Action<GameObject, int> callbackCreateItem)
        {
            this.maxItemNum = maxItemNum;
            CallbackCreateItem = callbackCreateItem;
            if (pageCarouselToggles != null)
            {
                pageCarouselToggles.ClearToggles();
                if (pageCarouselAlignGroup != null && pageCarouselPrefab != null && MaxPage > 0)
                {
                    var toggles = new List<Toggle>();
                    foreach (GameObject go in pageCarouselAlignGroup.AddChildrenFromPrefab(MaxPage + 1, pageCarouselPrefab))
                    {
                        toggles.Add(go.GetComponent<Toggle>());
                    }
                    pageCarouselToggles.AddToggles(toggles);
                }
                pageCarouselToggles.SetActiveLRButtons(MaxPage > 0);
            }
            CreateItems(0);
        }

        public virtual void CreateItems(int page)
        {
            currentPage = Mathf.Clamp(page, 0, MaxPage);
            if (pageCarouselToggles != null)
            {
                pageCarouselToggles.CurrentIndex = currentPage;
            }
            ClearItems();
            if (grid == null || itemPrefab == null)
            {
                return;
            }
            int perPage = Mathf.Max(1, MaxItemPerPage);
            int start = perPage * currentPage;
            for (int i = start; i < Mathf.Min(start + perPage, maxItemNum); i++)
            {
                GameObject go = Instantiate(itemPrefab, grid.transform, false);
                go.SetActive(true);
                items.Add(go);
                CallbackCreateItem?.Invoke(go, i);
            }
        }

        public virtual void ClearItems()
        {
            foreach (GameObject go in items)
            {
                if (go != null)
                {
                    go.transform.SetParent(null, false);
                    Destroy(go);
                }
            }
            items.Clear();
        }

        public virtual void OnClickNextPage()
        {
            CreateItems(NextPage);
        }

        public virtual void OnClickPrevPage()
        {
            CreateItems(PrevPage);
        }
    }
}
