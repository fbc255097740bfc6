/*
 * Acts as a gallery parent screen that keeps its category child views exclusive: opening it opens
 * the first child, and OpenView opens one child and closes the other active ones. Back and Close
 * close the active children before the base behaviour runs. It also exposes one category toggle
 * group and its root for the children to share.
 */
using UnityEngine;
using Utage;

namespace UtageCustom
{
    /// <summary>
    /// ギャラリーの親画面。カテゴリ付きギャラリー（UtageUguiCategoryGalleryBase）を子画面として持ち、
    /// 共有のカテゴリトグルグループとその親を提供する。
    /// </summary>
    [AddComponentMenu("UtageCustom/TemplateUI/UtageUguiGalleryCustom")]
    public class UtageUguiGalleryCustom : UtageUguiGallery
    {
        [Header("Category (shared)")]
        [SerializeField]
        protected UguiToggleGroupIndexed categoryToggleGroup;

        [SerializeField]
        protected RectTransform rootCategory;

        [Header("Views")]
        [SerializeField]
        protected UtageUguiCategoryGalleryBase[] views = new UtageUguiCategoryGalleryBase[0];

        /// <summary>
        /// 共有カテゴリトグルグループ
        /// </summary>
        public UguiToggleGroupIndexed CategoryToggleGroup => categoryToggleGroup;

        /// <summary>
        /// 共有カテゴリトグルの親（子の Toggle をカテゴリごとに使い回す）
        /// </summary>
        public RectTransform RootCategory => rootCategory;

        /// <summary>
        /// 開いた時に最初の子画面を開く
        /// </summary>
        public override void Open(UguiView prev)
        {
            base.Open(prev);
            // Index 0 is the first array element; with an empty array, nothing opens.
            OpenView(0);
        }

        /// <summary>
        /// 指定番号の子画面だけを開く
        /// </summary>
        public void OpenView(int index)
        {
            if (views == null) return;
            for (int i = 0; i < views.Length; i++)
            {
                var view = views[i];
                if (view == null) continue;
                // An out-of-range index such as -1 opens no view and closes every active one.
                if (i == index)
                {
                    // The chosen view is opened even if it is already active, with this gallery
                    // passed as its previous screen.
                    view.Open(this);
                }
                else if (view.gameObject.activeSelf)
                {
                    view.Close();
                }
            }
        }

        /// <summary>
        /// 戻る（子画面を閉じて、前の画面へ）
        /// </summary>
        public override void Back()
        {
            // Children are closed before the base call, so none stays active after the gallery
            // leaves.
            CloseViews();
            base.Back();
        }

        public override void Close()
        {
            CloseViews();
            base.Close();
        }

        private void CloseViews()
        {
            if (views == null) return;
            foreach (var view in views)
            {
                if (view != null && view.gameObject.activeSelf)
                {
                    view.Close();
                }
            }
        }
    }
}
