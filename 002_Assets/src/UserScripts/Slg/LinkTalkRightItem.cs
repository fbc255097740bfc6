/*
 * Fills one outgoing LINK bubble with its message and time, writing empty strings in place of null
 * values.
 */
using TMPro;
using UnityEngine;

namespace UserScripts
{
    /// <summary>
    /// LINK トークの右側（主人公）の吹き出し
    /// </summary>
    public class LinkTalkRightItem : MonoBehaviour
    {
        [SerializeField] public TextMeshProUGUI messageText;
        [SerializeField] public TextMeshProUGUI timeText;

        public void SetItem(LinkCommandData data)
        {
            messageText.text = data.Message ?? "";
            timeText.text = data.Time ?? "";
        }
    }
}
