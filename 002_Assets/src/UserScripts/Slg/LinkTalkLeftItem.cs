/*
 * Fills one incoming LINK bubble with its message and time, showing null as empty, and picks the
 * sender icon from three sprites by key.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace UserScripts
{
    /// <summary>
    /// LINK トークの左側（ヒロイン）の吹き出しとアイコン
    /// </summary>
    public class LinkTalkLeftItem : MonoBehaviour
    {
        [SerializeField] public TextMeshProUGUI messageText;
        [SerializeField] public TextMeshProUGUI timeText;

        [Header("アイコン（ヒロイン A / B / C）")]
        [SerializeField] public Image iconImage;
        [SerializeField] public Sprite iconA;
        [SerializeField] public Sprite iconB;
        [SerializeField] public Sprite iconC;

        public void SetItem(LinkCommandData data, string heroineKey)
        {
            messageText.text = data.Message ?? "";
            timeText.text = data.Time ?? "";

            Sprite icon = GetIcon(heroineKey);
            // A null icon leaves the sprite already on iconImage unchanged, for example when iconB
            // is unassigned.
            if (icon != null)
            {
                iconImage.sprite = icon;
            }
        }

        private Sprite GetIcon(string heroineKey)
        {
            // The key is trimmed and upper-cased, so " b" selects iconB. Null, empty or any other
            // key falls back to iconA.
            string key = (heroineKey ?? "").Trim().ToUpperInvariant();
            switch (key)
            {
                case "B": return iconB;
                case "C": return iconC;
                default: return iconA;
            }
        }
    }
}
