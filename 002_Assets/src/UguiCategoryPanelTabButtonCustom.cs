/*
 * Tab button for a category panel; its SetIndex override only assigns the given index to the base
 * Index property.
 */
using UnityEngine;
using Utage;

namespace UtageCustom
{
    /// <summary>
    /// カテゴリーパネルのタブボタン
    /// </summary>
    [AddComponentMenu("UtageCustom/Lib/UI/UguiCategoryPanelTabButtonCustom")]
    public class UguiCategoryPanelTabButtonCustom : UguiCategoryPanelTabButton
    {
        public override void SetIndex(int index, int length)
        {
            base.Index = index;
        }
    }
}
