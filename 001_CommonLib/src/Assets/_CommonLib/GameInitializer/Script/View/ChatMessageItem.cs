/*
 * Exposes a chat bubble's TextMeshPro text component so other code can write its body text.
 */
using TMPro;
using UnityEngine;

namespace CommonLib.View
{
    /// <summary>
    /// チャット吹き出しプレハブの本文テキスト保持（ChatMessageView.ApplyText が書き込む）
    /// </summary>
    public class ChatMessageItem : MonoBehaviour
    {
        [SerializeField]
        public TextMeshProUGUI itemText;
    }
}
