using UnityEngine;
using UnityEngine.UI;

namespace UserScripts
{
    /// <summary>
    /// SLG 画面の背景ルート
    /// ロード後に UtageUguiSaveLoadCustom が子の CanvasGroup と bgImage を表示状態へ戻す
    /// </summary>
    public class SlgMainBg : MonoBehaviour
    {
        [SerializeField]
        public Image bgImage;
    }
}
