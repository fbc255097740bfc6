/*
 * Fills one schedule row with a month-and-week label, a name, a detail line, and a new badge shown
 * while the entry is unread.
 */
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
            // The label needs both values positive. Month 4 and Week 2 give "4月2週目", while zero or
            // a negative value in either leaves it blank.
            dateText.text = (data.Month > 0 && data.Week > 0)
                ? string.Format("{0}月{1}週目", data.Month, data.Week)
                : "";
            nameText.text = data.Name ?? "";
            detailText.text = data.Detail ?? "";
            iconNew.SetActive(!data.ReadFlg);
        }
    }
}
