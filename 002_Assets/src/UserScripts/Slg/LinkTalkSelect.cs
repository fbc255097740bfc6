using TMPro;
using UnityEngine;

namespace UserScripts
{
    /// <summary>
    /// LINK トークの選択肢ボタン（S1 / S2 / S3）
    /// SlgLinkTalk は最初の子 TMP から選択肢文を読み返すので、messageText を先頭に置く
    /// </summary>
    public class LinkTalkSelect : MonoBehaviour
    {
        [SerializeField] public TextMeshProUGUI messageText;

        public void SetItem(LinkCommandData data)
        {
            messageText.text = data.Message ?? "";
        }
    }
}
