/*
 * Fills one heroine row of the LINK list with a display name, the latest link's date and detail
 * text, and a new-mark icon.
 */
using TMPro;
using UnityEngine;

namespace UserScripts
{
    /// <summary>
    /// LINK 一覧（SlgLinkList）の1行：ヒロインごとのトークルーム
    /// </summary>
    public class SlgLinkListItem : MonoBehaviour
    {
        [SerializeField] public TextMeshProUGUI nameText;
        [SerializeField] public TextMeshProUGUI dateText;
        [SerializeField] public TextMeshProUGUI detailText;
        [SerializeField] public GameObject iconNew;

        public void SetItem(string displayName, LinkData latest, bool hasNew)
        {
            // Null strings show as empty text. All four references must be assigned, since none of
            // them is checked.
            nameText.text = displayName ?? "";
            dateText.text = latest.Date ?? "";
            detailText.text = latest.Detail ?? "";
            iconNew.SetActive(hasNew);
        }
    }
}
