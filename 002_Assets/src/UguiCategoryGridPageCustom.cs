using UnityEngine;
using UnityEngine.UI;

namespace UtageCustom
{
    /// <summary>
    /// カテゴリーパネルのページめくりを管理するコンポーネント
    /// </summary>
    [AddComponentMenu("UtageCustom/Lib/UI/UguiCategoryGridPageCustom")]
    public class UguiCategoryGridPageCustom : Utage.UguiCategoryGridPage
    {
    }
}
