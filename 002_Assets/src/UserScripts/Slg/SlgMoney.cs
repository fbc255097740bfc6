using TMPro;
using UnityEngine;

namespace UserScripts
{
    /// <summary>
    /// SLG 画面の所持金表示（ClubMoney と同じ表示）
    /// </summary>
    public class SlgMoney : MonoBehaviour
    {
        [SerializeField]
        public Param param;

        [SerializeField]
        public TextMeshProUGUI money;

        private void OnEnable()
        {
            Refresh();
        }

        public void Refresh()
        {
            if (money == null || param == null || param.manage == null)
            {
                return;
            }

            money.text = param.manage.Money.ToString("N0");
        }
    }
}
