using TMPro;
using UnityEngine;

namespace UserScripts
{
    /// <summary>
    /// クラブの項目1行。左列に項目名、右列に結果を表示する。
    /// Label / Result の TextMeshProUGUI を露出する。
    /// </summary>
    public class ClubSelectionItem : Utage.UguiView
    {
        /// <summary>左列（項目名）の TMP</summary>
        [SerializeField] public TextMeshProUGUI labelText;

        /// <summary>右列（達成 / 未達成など）の TMP</summary>
        [SerializeField] public TextMeshProUGUI resultText;

        /// <summary>
        /// 行の表示を設定する。
        /// </summary>
        /// <param name="label">左列に表示する文字列</param>
        /// <param name="result">右列に表示する文字列（resultItem が true のとき）</param>
        /// <param name="resultItem">true なら右列に結果を表示、false なら右列を非表示</param>
        public void SetItem(string label, string result, bool resultItem = false)
        {
            // When resultItem is false, result is ignored and the right column is hidden. The
            // label is set in both cases.
            if (resultItem)
            {
                resultText.text = result;
            }
            else
            {
                resultText.gameObject.SetActive(false);
            }

            labelText.text = label;
        }
    }
}
