/*
 * Lists the schedule entries whose ShowFlg is set, ordered from April through March, and marks
 * every listed entry as read when the screen closes. Refresh first asks the table to update
 * ShowFlg from each Cond, then records the Ids it lists in shownIds. Close turns those Ids into
 * ReadFlg and then refreshes the menu's schedule icon.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Utage;

namespace UserScripts
{
    /// <summary>
    /// スケジュール画面（Schedule{}）
    /// Cond が成立した予定を表示し（ShowFlg）、閉じるときに表示した予定を既読にする（ReadFlg）
    /// メニューのバッジは ParamTbl.CheckSchedule（ShowFlg かつ未読）
    /// </summary>
    public class SlgSchedule : SlgBackView
    {
        [SerializeField] public Param param;

        [Header("UI")]
        [SerializeField] public GameObject content;
        [SerializeField] public GameObject itemPrefab;
        [SerializeField] public ScrollRect scrollRect;
        [SerializeField] public GameObject hotkey;

        // 年度の始まり（4月）から並べる
        private const int FirstMonth = 4;

        // 今回表示した予定（閉じるときに既読にする）
        private readonly List<string> shownIds = new List<string>();

        public override void Open(UguiView prevView)
        {
            base.Open(prevView);
            Refresh();

            if (slg != null && slg.manual != null)
            {
                slg.manual.Show(this, hotkey);
            }
        }

        public override void Close()
        {
            // Read flags are written before base.Close, while shownIds still holds the listed Ids.
            ApplyReadFlg();
            base.Close();
        }

        /// <summary>
        /// 一覧を作り直す
        /// </summary>
        public void Refresh()
        {
            ClearContent(content);
            // Each Refresh replaces the recorded Ids, so only the last listing is marked read on
            // close.
            shownIds.Clear();

            if (param == null || param.tbl == null)
            {
                return;
            }

            // Cond 成立分の ShowFlg を立ててから読み直す
            param.tbl.CheckScheduleShowFlg();

            List<ScheduleData> list = new List<ScheduleData>();
            foreach (ScheduleData data in param.tbl.GetScheduleData())
            {
                if (data.ShowFlg)
                {
                    list.Add(data);
                }
            }

            List<ScheduleData> sorted = new List<ScheduleData>(list);
            // List.Sort is not stable, so equal keys keep table order through the index fallback.
            sorted.Sort((a, b) =>
            {
                int c = GetSortKey(a).CompareTo(GetSortKey(b));
                return c != 0 ? c : list.IndexOf(a).CompareTo(list.IndexOf(b));
            });

            for (int i = 0; i < sorted.Count; i++)
            {
                CreateItem(sorted[i]);
                shownIds.Add(sorted[i].Id);
            }

            if (scrollRect != null)
            {
                // A normalized position of 1 is the top of the list.
                scrollRect.verticalNormalizedPosition = 1f;
            }
        }

        private static int GetSortKey(ScheduleData data)
        {
            // A zero or negative month sorts after every dated entry.
            if (data.Month <= 0)
            {
                return int.MaxValue;
            }

            int monthIndex = (data.Month - FirstMonth + 12) % 12;
            // Example: month 4, week 2 gives index 0 and key 2. Month 3, week 1 gives (3 - 4 + 12)
            // % 12 = 11 and key 111, so March comes last. A negative week counts as 0.
            return monthIndex * 10 + Mathf.Max(0, data.Week);
        }

        private void CreateItem(ScheduleData data)
        {
            if (content == null || itemPrefab == null)
            {
                return;
            }

            GameObject go = Instantiate(itemPrefab, content.transform);
            go.name = itemPrefab.name + "_" + data.Id;
            go.SetActive(true);
            go.transform.localScale = Vector3.one;

            // The prefab must carry a ScheduleItem component, and this is not checked.
            go.GetComponent<ScheduleItem>().SetItem(data);
        }

        private void ApplyReadFlg()
        {
            if (param == null || param.tbl == null)
            {
                // Without table data the Ids are dropped and nothing is marked read.
                shownIds.Clear();
                return;
            }

            for (int i = 0; i < shownIds.Count; i++)
            {
                if (!string.IsNullOrEmpty(shownIds[i]))
                {
                    param.tbl.SetScheduleReadFlg(shownIds[i], true);
                }
            }
            shownIds.Clear();

            if (slg != null && slg.menu != null)
            {
                // The menu badge is refreshed so entries just marked read stop counting.
                slg.menu.RefreshScheduleIcon();
            }
        }
    }
}
