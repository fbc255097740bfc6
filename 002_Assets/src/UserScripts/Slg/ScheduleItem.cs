using TMPro;
using UnityEngine;

namespace UserScripts
{
    /// <summary>
    /// スケジュール一覧（SlgSchedule）の1行
    /// </summary>
    public class ScheduleItem : MonoBehaviour
    {
        [SerializeField] public TextMeshProUGUI dateText;
        [SerializeField] public TextMeshProUGUI nameText;
        [SerializeField] public TextMeshProUGUI detailText;
        [SerializeField] public GameObject iconNew;

        public void SetItem(ScheduleData data)
        {
            if (nameText == null)
            {
                nameText = GetComponentInChildren<TextMeshProUGUI>(true);
            }

            if (dateText != null)
            {
                dateText.text = (data.Month > 0 && data.Week > 0)
                    ? string.Format("{0}月{1}週目", data.Month, data.Week)
                    : "";
            }

            if (nameText != null)
            {
                nameText.text = data.Name ?? "";
            }

            if (detailText != null)
            {
                detailText.text = data.Detail ?? "";
            }

            if (iconNew != null)
            {
                iconNew.SetActive(!data.ReadFlg);
            }
        }
    }
}
