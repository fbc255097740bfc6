/*
 * Builds one row per heroine from SlgLink's arrived links, and routes a tap either to the next
 * unread talk or to the history of dated links. Each Refresh or tap regroups the current arrived
 * list by the trimmed Heroine field, so rows and tap targets reflect the table at that moment.
 * Both calls also record any new arrivals through GetArrivedLinks.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Utage;

namespace UserScripts
{
    /// <summary>
    /// LINK のトークルーム一覧（ヒロインごと）
    /// 新着があればトーク（SlgLinkTalk）、無ければ履歴（SlgLinkListTalk）を開く
    /// </summary>
    public class SlgLinkList : SlgBackView
    {
        [SerializeField] public Param param;

        [Header("UI")]
        [SerializeField] public GameObject content;
        [SerializeField] public GameObject itemPrefab;

        /// <summary>
        /// Keys listed here come first, in this order. Any other heroine keys follow in dictionary
        /// enumeration order.
        /// </summary>
        private static readonly string[] HeroineOrder = { "A", "B", "C" };

        public override void Open(UguiView prevView)
        {
            base.Open(prevView);
            Refresh();
        }

        public override void OnTapBack()
        {
            // Back goes through SlgLink.Back, which closes this list as part of closing the top
            // screen and then returns to SlgLink's caller.
            if (slg != null && slg.link != null)
            {
                slg.link.Back();
                return;
            }
            Close();
        }

        /// <summary>
        /// 一覧を作り直す
        /// </summary>
        public void Refresh()
        {
            openedFrame = Time.frameCount;
            // Clearing happens before the reference checks below, so it runs even when those
            // checks cause an early return.
            ClearContent(content);

            if (slg == null || slg.link == null || content == null || itemPrefab == null)
            {
                return;
            }

            Dictionary<string, List<LinkData>> byHeroine = GroupByHeroine(slg.link.GetArrivedLinks());
            foreach (string heroine in GetHeroineKeys(byHeroine))
            {
                List<LinkData> links = byHeroine[heroine];
                if (links.Count == 0)
                {
                    continue;
                }

                bool hasNew = false;
                for (int i = 0; i < links.Count; i++)
                {
                    if (slg.link.IsNew(links[i]))
                    {
                        hasNew = true;
                        break;
                    }
                }

                // Arrived links come sorted by Order, and grouping keeps that order. The last link
                // of a group is therefore its most recent one, and it supplies the row's name,
                // date and detail.
                CreateItem(heroine, links[links.Count - 1], hasNew);
            }
        }

        private void CreateItem(string heroine, LinkData latest, bool hasNew)
        {
            GameObject go = Instantiate(itemPrefab, content.transform);
            go.name = itemPrefab.name + "_" + heroine;
            go.SetActive(true);
            go.transform.localScale = Vector3.one;

            go.GetComponent<SlgLinkListItem>().SetItem(GetDisplayName(heroine, latest), latest, hasNew);

            Button button = go.GetComponent<Button>();

            string captured = heroine;
            // RemoveAllListeners drops runtime listeners the prefab copy may carry before the tap
            // handler for this heroine is added.
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(() => OnTapItem(captured));
        }

        /// <summary>
        /// トークルームをタップ
        /// </summary>
        public void OnTapItem(string heroine)
        {
            if (slg == null || slg.link == null)
            {
                return;
            }

            List<LinkData> links;
            // The tap regroups current data instead of trusting the row, so links that arrived or
            // were read since the last Refresh are taken into account. An unknown heroine does
            // nothing.
            if (!GroupByHeroine(slg.link.GetArrivedLinks()).TryGetValue(heroine ?? "", out links))
            {
                return;
            }

            // 新着があればトークを進める
            for (int i = 0; i < links.Count; i++)
            {
                // The first new link in Order order is opened. If linkTalk is unassigned, the loop
                // falls through to the history branch instead.
                if (slg.link.IsNew(links[i]) && slg.linkTalk != null)
                {
                    slg.linkTalk.OpenFromLinkList(links[i]);
                    return;
                }
            }

            // 無ければ履歴（起承転結）を表示
            List<LinkData> history = new List<LinkData>();
            for (int i = 0; i < links.Count; i++)
            {
                // Only links with a recorded Date go into the history, kept in Order order.
                if (!string.IsNullOrEmpty(links[i].Date))
                {
                    history.Add(links[i]);
                }
            }

            if (history.Count > 0 && slg.linkListTalk != null)
            {
                slg.linkListTalk.Open(history);
            }
        }

        private Dictionary<string, List<LinkData>> GroupByHeroine(List<LinkData> links)
        {
            Dictionary<string, List<LinkData>> result = new Dictionary<string, List<LinkData>>();
            for (int i = 0; i < links.Count; i++)
            {
                // Null becomes an empty key and surrounding spaces are trimmed, so " A" and "A"
                // share one row.
                string heroine = (links[i].Heroine ?? "").Trim();
                List<LinkData> list;
                if (!result.TryGetValue(heroine, out list))
                {
                    list = new List<LinkData>();
                    result.Add(heroine, list);
                }
                list.Add(links[i]);
            }
            return result;
        }

        private List<string> GetHeroineKeys(Dictionary<string, List<LinkData>> byHeroine)
        {
            List<string> keys = new List<string>();
            for (int i = 0; i < HeroineOrder.Length; i++)
            {
                if (byHeroine.ContainsKey(HeroineOrder[i]))
                {
                    keys.Add(HeroineOrder[i]);
                }
            }
            foreach (string key in byHeroine.Keys)
            {
                if (!keys.Contains(key))
                {
                    keys.Add(key);
                }
            }
            return keys;
        }

        private string GetDisplayName(string heroine, LinkData latest)
        {
            // Name priority is the latest link's ScreenName, then the heroine table's DisplayName,
            // then the raw key.
            if (!string.IsNullOrEmpty(latest.ScreenName))
            {
                return latest.ScreenName;
            }

            HeroineData data;
            if (param != null && param.tbl != null && param.tbl.TryGetHeroineData(heroine, out data))
            {
                return data.DisplayName;
            }
            return heroine;
        }
    }
}
