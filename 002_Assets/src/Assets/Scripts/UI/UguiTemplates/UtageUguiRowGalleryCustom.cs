/*
 * Builds category names, and the rows of one category, from the rows a subclass supplies, and
 * serves them to the category gallery base as items. Grid page items are built by the same
 * CreateItemForPanel that panels use.
 */
using System.Collections.Generic;
using UnityEngine;
using Utage;

namespace UtageCustom
{
    /// <summary>
    /// 台本の行（CG・シーン）をカテゴリ別に並べるギャラリーの共通部分。
    /// 行の一覧とカテゴリを派生側が渡し、現在カテゴリの行を items に持つ。
    /// </summary>
    public abstract class UtageUguiRowGalleryCustom<T> : UtageUguiCategoryGalleryBase
    {
        /// <summary>
        /// 現在カテゴリの行
        /// </summary>
        protected readonly List<T> items = new List<T>();

        /// <summary>
        /// 台本の全行
        /// </summary>
        protected abstract IEnumerable<T> Rows { get; }

        /// <summary>
        /// 行のカテゴリ
        /// </summary>
        protected abstract string CategoryOf(T row);

        protected override string[] CreateCategoryList()
        {
            // Categories keep the order in which they first appear, with duplicates dropped; for
            // example, rows in categories A, B, A give [A, B].
            var list = new List<string>();
            foreach (var data in Rows)
            {
                if (!list.Contains(CategoryOf(data)))
                {
                    list.Add(CategoryOf(data));
                }
            }
            return list.ToArray();
        }

        protected override void RefreshItemData(string category)
        {
            // Rows is enumerated again on every refresh, so changes to the setting data show up
            // the next time the items are refreshed.
            items.Clear();
            foreach (var data in Rows)
            {
                if (CategoryOf(data) == category)
                {
                    items.Add(data);
                }
            }
        }

        protected override void ClearItemData()
        {
            items.Clear();
        }

        protected override int GetItemCount()
        {
            return items.Count;
        }

        protected override void CreateItemForGridPage(GameObject go, int index)
        {
            CreateItemForPanel(go, index);
        }
    }
}
