// Stand-in for Utage's UguiCategoryGridPage, UguiCategoryPanel and UguiCategoryPanelTabButton: category tabs over a paged grid.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Utage
{
    public class UguiCategoryGridPage : MonoBehaviour
    {
        [SerializeField]
        public UguiToggleGroupIndexed categoryToggleGroup;

        [SerializeField]
        public UguiAlignGroup categoryAlignGroup;

        [SerializeField]
        public GameObject categoryPrefab;

        [SerializeField]
        public UguiGridPage gridPage;

        protected string[] categoryList = new string[0];

        public string CurrentCategory
        {
            get
            {
                int index = categoryToggleGroup != null ? categoryToggleGroup.CurrentIndex : 0;
                return index >= 0 && index < categoryList.Length ? categoryList[index] : "";
            }
        }

        public void OpenCurrentCategory(int itemNum, Action<GameObject, int> createItem)
        {
            if (gridPage != null)
            {
                gridPage.Init(itemNum, createItem);
            }
        }
    }

    public class UguiCategoryPanel : MonoBehaviour
    {
        [SerializeField]
        public UguiToggleGroupIndexed categoryToggleGroup;

        [SerializeField]
        public RectTransform rootItems;
    }

    public class UguiCategoryPanelTabButton : MonoBehaviour, IUguiIndex
    {
        public int Index { get; set; }

        public virtual void SetIndex(int index, int length)
        {
            Index = index;
        }
    }
}
