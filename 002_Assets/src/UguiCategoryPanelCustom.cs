using UnityEngine;
using UnityEngine.UI;

namespace UtageCustom
{
    /// <summary>
    /// カテゴリーパネル
    /// </summary>
    [AddComponentMenu("UtageCustom/Lib/UI/UguiCategoryPanelCustom")]
    public class UguiCategoryPanelCustom : Utage.UguiCategoryPanel
    {
    }
}
