/*
 * Shows the date heading of a LINK history entry, writing an empty string when the date is null.
 */
using TMPro;
using UnityEngine;

namespace UserScripts
{
    /// <summary>
    /// LINK 履歴の日付見出し（Link{}.Date）
    /// </summary>
    public class LinkTalkDateItem : MonoBehaviour
    {
        [SerializeField] public TextMeshProUGUI dateText;

        public void SetItem(LinkData data)
        {
            dateText.text = data.Date ?? "";
        }
    }
}
