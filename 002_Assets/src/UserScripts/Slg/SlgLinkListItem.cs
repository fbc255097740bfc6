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
            if (nameText == null)
            {
                nameText = GetComponentInChildren<TextMeshProUGUI>(true);
            }

            if (nameText != null)
            {
                nameText.text = displayName ?? "";
            }

            if (dateText != null)
            {
                dateText.text = latest.Date ?? "";
            }

            if (detailText != null)
            {
                detailText.text = latest.Detail ?? "";
            }

            if (iconNew != null)
            {
                iconNew.SetActive(hasNew);
            }
        }
    }
}
