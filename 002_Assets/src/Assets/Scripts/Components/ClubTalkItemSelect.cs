/*
 * Lists the club talk gift items for the currently selected heroine and handles giving one. On
 * enable it reloads the item data, destroys all children of the content object, and creates one
 * prefab per item whose Heroine equals SelectHeroine or "All". It then pages them by toggling
 * which instances are active. Tapping an item with a count above zero notifies the talk, lowers
 * the count, writes it back to the table, runs the item's Result script, and returns control to
 * the talk. GetAvailablePresentCount applies the same heroine filter without building any UI.
 */
using System;
using System.Collections.Generic;
using CommonLib;
using CommonLib.Manager;
using UnityEngine;
using UnityEngine.UI;
using Utage;

namespace UserScripts
{
    public class ClubTalkItemSelect : MonoBehaviour
    {
        [Header("Ref")]
        [SerializeField] public Slg slg;
        [SerializeField] public Club club;
        [SerializeField] public Param param;
        [SerializeField] public Sound sound;

        [Header("UI")]
        [SerializeField] public GameObject frame;
        [SerializeField] public GameObject content;
        [SerializeField] public GameObject itemPrefub;

        /// <summary>
        /// Items per page. OnEnable raises zero or negative values to 1, so the page arithmetic
        /// never divides by zero.
        /// </summary>
        [SerializeField] private int pageItemNum = 5;

        private List<ItemData> itemList = new List<ItemData>();
        private readonly List<GameObject> spawnedItems = new List<GameObject>();
        /// <summary>
        /// Kept across enables and clamped to the new page range in OnEnable.
        /// </summary>
        private int currentPage;
        private int totalPages;

        public bool HasAvailablePresents() => GetAvailablePresentCount() > 0;

        /// <summary>
        /// 現在のヒロインが持つ、実際に渡せる( Num>=1 )プレゼント数を返す
        /// </summary>
        public int GetAvailablePresentCount()
        {
            // Counts only items with Num of at least 1, while BuildItems also lists items with a
            // count of zero, shown as disabled.
            if (slg == null || param.tbl == null || param.club == null)
                return 0;

            List<ItemData> all = param.tbl.GetClubTalkItemData();
            if (all == null)
                return 0;

            int count = 0;
            for (int i = 0; i < all.Count; i++)
            {
                ItemData d = all[i];
                bool isValidHeroine = (d.Heroine == param.club.SelectHeroine || d.Heroine == "All");
                if (!isValidHeroine)
                    continue;

                if (d.Num >= 1)
                    count++;
            }

            return count;
        }

        private void OnEnable()
        {
            if (slg == null) return;

            // Re-read on every enable; without a table the list is empty and no item is built.
            itemList = param.tbl != null ? param.tbl.GetClubTalkItemData() : new List<ItemData>();

            if (pageItemNum <= 0)
                pageItemNum = 1;

            // All existing children are removed first, including ones not created here. Destroy is
            // used in play mode and DestroyImmediate outside it.
            ClearContent();
            BuildItems();
            
            RecalculateTotalPages();
            currentPage = Mathf.Clamp(currentPage, 0, Mathf.Max(0, totalPages - 1));

            ShowPage(currentPage);
        }

        private void ClearContent()
        {
            spawnedItems.Clear();

            if (content == null)
                return;

            for (int i = content.transform.childCount - 1; i >= 0; i--)
            {
                Transform child = content.transform.GetChild(i);
                if (Application.isPlaying)
                    UnityEngine.Object.Destroy(child.gameObject);
                else
                    UnityEngine.Object.DestroyImmediate(child.gameObject);
            }
        }

        private void BuildItems()
        {
            if (slg == null || param.club == null)
                return;
          
            if (content == null || itemPrefub == null)
                return;

            for (int i = 0; i < itemList.Count; i++)
            {
                ItemData data = itemList[i];

                bool isValidHeroine = (data.Heroine == param.club.SelectHeroine || data.Heroine == "All");
                if (!isValidHeroine)
                    continue;
                
                GameObject item = UnityEngine.Object.Instantiate(itemPrefub, content.transform);
                // Scale is reset to one after parenting under content.
                item.transform.localScale = Vector3.one;

                var comp = item.GetComponent<ClubTalkItem>();
                if (comp != null)
                {
                    Sprite sp = slg.LoadSpriteSafe(data.Id, "Item");

                    // Items with zero or negative Num are still listed but dimmed, and their
                    // button is made non-interactable with no tap handler attached.
                    bool interactable = (data.Num > 0);

                    comp.SetItem(data, sp, interactable);
                }

                Button btn = item.GetComponent<Button>();
                // Falls back to a Button on a child when the root has none.
                if (btn == null)
                    btn = item.GetComponentInChildren<Button>(true);

                if (btn != null)
                {
                    btn.interactable = (data.Num > 0);

                    if (data.Num > 0)
                    {
                        ItemData captured = data;
                        btn.onClick.RemoveAllListeners();
                        btn.onClick.AddListener(() => OnTapItem(captured));
                    }
                }

                spawnedItems.Add(item);
            }

            // The frame is hidden when no item matches the heroine.
            frame.SetActive(spawnedItems.Count > 0);
        }

        private void RecalculateTotalPages()
        {
            int count = spawnedItems.Count;
            // Ceiling division: 11 items at 5 per page give (11 + 4) / 5 = 3 pages, and zero items
            // give zero pages.
            totalPages = (count == 0) ? 0 : (count + pageItemNum - 1) / pageItemNum;
        }

        /// <summary>
        /// Activates only the instances on the requested page and deactivates the rest. For
        /// example, page index 2 with 5 per page and 11 items shows index 10 only. A page beyond
        /// the range is clamped to the last one.
        /// </summary>
        private void ShowPage(int page)
        {
            int totalItems = spawnedItems.Count;
            if (totalItems == 0)
            {
                totalPages = 0;
                currentPage = 0;
                return;
            }

            RecalculateTotalPages();
            page = Mathf.Clamp(page, 0, Mathf.Max(0, totalPages - 1));
            currentPage = page;

            int startIndex = page * pageItemNum;
            int endIndex = Mathf.Min(startIndex + pageItemNum, totalItems);

            for (int i = 0; i < totalItems; i++)
            {
                bool show = i >= startIndex && i < endIndex;
                if (spawnedItems[i] != null)
                    spawnedItems[i].SetActive(show);
            }
        }

        /// <summary>
        /// Repeats the id and count checks because the method is public. The talk is notified
        /// before the count changes, and the Present sound and ReturnFromItemSelect come only after
        /// the table update and the Result script.
        /// </summary>
        public void OnTapItem(ItemData data)
        {
            if (slg == null) return;

            if (string.IsNullOrEmpty(data.Id))
            {
                Debug.LogWarning("[ClubTalkItemSelect] Invalid or empty Item ID");
                return;
            }

            if (data.Num <= 0)
            {
                Debug.LogWarning("[ClubTalkItemSelect] Item num is 0");
                return;
            }

            if (sound != null)
                sound.se.PlayByKey("MenuSubmit");

            // 選択したアイテムの使用をトーク側に通知する
            if (club.talk != null)
            {
                club.talk.NotifyItemUsedThisTurn();
            }

            // Num を 1 減らして Param に反映する
            data.Num--;
            // UpdateParam also runs the item's Result script, so that script executes before the
            // Present sound and the return to the talk.
            UpdateParam(data);

            // プレゼント音を再生
            if (sound != null)
                sound.se.PlayByKey("Present");

            if(club.talk != null)
            {
                club.talk.ReturnFromItemSelect();
            }
        }

        /// <summary>
        /// クラブトーク内で選択したプレゼントを Param(param.tbl) に反映する。
        /// </summary>
        public void UpdateParam(ItemData data)
        {
            if (slg == null) return;

            // Param 側にも個数を同期（後続シナリオからテーブルを参照する場合に備える）
            if (param != null && param.tbl != null)
            {
                // The table's Num for this id is set to the value carried in data, not decremented
                // a second time.
                param.tbl.SetItemData(data.Id, "Num", data.Num);
            }

            if (!string.IsNullOrEmpty(data.Result))
            {
                // Runs with the item id and the source name ClubTalkItem; an item with an empty
                // Result only updates its count.
                slg.ExecResult(data.Result, data.Id, "ClubTalkItem");
            }
        }
    }
}
