/*
 * Shows the Z post list: rebuilds it from the Param table's Z rows and marks what was shown as
 * seen. A row appears when its Cond expression, worked out by the Adv engine, is true.
 * RebuildShowOrderByExp gives newly matching rows increasing ShowOrder numbers and resets rows
 * that no longer match, and Refresh turns every row with ShowOrder above 0 into a ZItem, newest
 * first. The ids Refresh creates are kept in shownIds until ApplyShowFlgToShownItems sets their
 * ShowFlg and updates the main screen's Z icon. Opening runs that whole sequence at once, and
 * closing or disabling runs the marking step again.
 */
using UnityEngine;
using System.Collections.Generic;
using TMPro;
using Utage;
using UtageExtensions;

namespace UserScripts
{
    public class SlgZ : UguiView
    {
        [Header("Ref")]
        [SerializeField]
        protected AdvEngine engine;

        public AdvEngine Engine => this.GetAdvEngineCacheFindIfMissing(ref engine);

        [SerializeField]
        public Adv adv;

        [SerializeField]
        public Slg slg;

        [SerializeField]
        public Param param;

        /// <summary>
        /// Passed to slg.manual.Show when the view opens.
        /// </summary>
        [SerializeField]
        public GameObject hotkey;

        [Header("UI")]
        [SerializeField]
        public GameObject content;

        /// <summary>
        /// Prefab cloned once per shown row; SetItem is called only if it carries a ZItem.
        /// </summary>
        [SerializeField]
        public GameObject itemPrefub;

        // SlgZ.Shareで「今見せたID」を覚える
        private readonly List<string> shownIds = new List<string>();

        /// <summary>
        /// Order matters: hide the main icon, rebuild the list, then mark the new ids as seen and
        /// refresh the icon. Because marking runs right here, shownIds is usually empty again by
        /// the time the view closes.
        /// </summary>
        protected virtual void OnEnable()
        {
            // Open直後に Refresh したいなら最初に非表示
            HideMainZIcon();

            Refresh();
            ApplyShowFlgToShownItems(refreshMainIcon: true); // OnDisable と同じ流れに寄せる


            // 必要ならHotkey表示
            slg.manual.Show(this, hotkey);
        }

        /// <summary>
        /// ShowFlg=false かつ条件一致の行の個数
        /// </summary>
        public int GetNewCount()
        {
            // Counts unread posts. For example, three rows with ShowFlg false of which two have a
            // true Cond give 2. With no table or no rows it returns 0.
            if (param == null || param.tbl == null)
            {
                return 0;
            }

            List<ZData> list = param.tbl.GetZData();
            if (list == null || list.Count == 0)
            {
                return 0;
            }

            int count = 0;
            foreach (ZData data in list)
            {
                // 未表示＆条件一致 を未読とする
                if (!data.ShowFlg && IsMatchExp(data))
                {
                    count++;
                }
            }

            return count;
        }

        /// <summary>
        /// Keeps ShowOrder as an arrival sequence. Rows get a number the first time their condition
        /// holds, and lose it, back to 0, when it no longer holds.
        /// </summary>
        private void RebuildShowOrderByExp()
        {
            if (param == null || param.tbl == null)
            {
                return;
            }

            List<ZData> list = param.tbl.GetZData();
            if (list == null || list.Count == 0)
            {
                return;
            }

            // 既存の最大ShowOrderを拾って、新規付与を末尾に連結できるようにする
            int maxOrder = 0;
            // Starts from the highest existing order, counting rows that may be reset below, so
            // new numbers never reuse an old one.
            foreach (ZData data in list)
            {
                if (data.ShowOrder > maxOrder)
                {
                    maxOrder = data.ShowOrder;
                }
            }

            // Example: orders 0, 3, 0, 5 where the first and third rows now match. The first row
            // becomes 6 and the third becomes 7, in list order, so the row later in the table ends
            // up on top.
            foreach (ZData data in list)
            {
                // 条件一致したら取得順を割り当て（未取得は 0）
                if (IsMatchExp(data))
                {
                    // A row that already has a number keeps it, so older posts keep their place.
                    if (data.ShowOrder <= 0)
                    {
                        maxOrder++;
                        param.tbl.SetZShowOrder(data.Id, maxOrder);
                    }
                }
                else
                {
                    // 条件外になったものは未取得扱いに戻す
                    if (data.ShowOrder != 0)
                    {
                        param.tbl.SetZShowOrder(data.Id, 0);
                    }
                }
            }
        }

        /// <summary>
        /// Virtual so a subclass can use another rule. Without an engine or a Cond, a row never
        /// matches, so it is never listed or counted.
        /// </summary>
        protected virtual bool IsMatchExp(ZData data)
        {
            if (Engine == null)
            {
                return false;
            }

            if (string.IsNullOrEmpty(data.Cond))
            {
                return false;
            }

            try
            {
                // An expression that throws while being evaluated counts as false instead of
                // stopping the list build.
                return Engine.Param.CalcExpressionBoolean(data.Cond);
            }
            catch (System.Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// SlgZ を開いたタイミングで一覧を再構築する
        /// ShowOrder > 0 の行だけを新しい順に生成する
        /// </summary>
        public void Refresh()
        {
            // Leaves the current children in place when a reference or the table is missing.
            if (content == null || itemPrefub == null || param == null || param.tbl == null)
            {
                return;
            }

            // 既存を削除
            for (int i = content.transform.childCount - 1; i >= 0; i--)
            {
                Transform child = content.transform.GetChild(i);

                // In play mode Destroy is deferred to the end of the frame, so old children stay
                // until then. In edit mode Destroy is not allowed, so DestroyImmediate is used.
                if (Application.isPlaying)
                {
                    Destroy(child.gameObject);
                }
                else
                {
                    DestroyImmediate(child.gameObject);
                }
            }

            // 今回生成したIDを初期化（Refresh＝一覧再構築に合わせる）
            shownIds.Clear();

            // 取得順（ShowOrder）を更新してから生成する
            RebuildShowOrderByExp();

            // 生成
            List<ZData> list = param.tbl.GetZData();

            // The rows are read again after the rebuild, so the filter below sees the ShowOrder
            // values just written.
            if (list == null || list.Count == 0)
            {
                return;
            }

            // 表示対象だけ抽出（ShowOrder > 0）
            List<ZData> shownList = new List<ZData>();

            foreach (ZData data in list)
            {
                if (data.ShowOrder > 0)
                {
                    shownList.Add(data);
                }
            }

            // 表示：取得順（ShowOrder 降順＝新規が上）
            shownList.Sort((a, b) => b.ShowOrder.CompareTo(a.ShowOrder));

            // Sorted by ShowOrder, highest first; orders 7, 6, 3 appear top to bottom in that
            // order.
            foreach (ZData data in shownList)
            {
                // Each clone is parented under content, which decides its position in the list.
                ZItem item = Instantiate(itemPrefub, content.transform).
                GetComponent<ZItem>();

                if (item != null)
                {
                    item.SetItem(data);
                }

                // =========================
                // 今回「新規表示したID」を記録
                // =========================
                // 後で ShowFlg=true にする対象
                if (!string.IsNullOrEmpty(data.Id))
                {
                    shownIds.Add(data.Id);
                }
            }
        }

        /// <summary>
        /// 今回表示したIDを表示済みにする
        /// </summary>
        private void ApplyShowFlgToShownItems(bool refreshMainIcon)
        {
            // The list is emptied even when the table is missing, so stale ids can't be marked
            // later.
            if (param == null || param.tbl == null)
            {
                shownIds.Clear();
                return;
            }

            // 今回見せたものは「表示済み」にする（＝未読を終わらせる）
            foreach (string id in shownIds)
            {
                // Empty ids are skipped; Refresh never adds them.
                if (string.IsNullOrEmpty(id))
                {
                    continue;
                }

                param.tbl.SetZShowFlg(id, true);
            }

            // 次回開くまで残さないので必ず空にする
            shownIds.Clear();

            // SlgGUI の Main ボタン表示を更新
            if (refreshMainIcon)
            {
                RefreshMainZIcon();
            }
        }

        /// <summary>
        /// Clears the icon before the rebuild; RefreshMainZIcon sets it again after marking, so it
        /// is never left showing an old count.
        /// </summary>
        private void HideMainZIcon()
        {
            if (slg == null || slg.main == null)
            {
                return;
            }

            if (slg.main.IconZ != null)
            {
                slg.main.IconZ.SetActive(false);
            }

            if (slg.main.IconZText != null)
            {
                slg.main.IconZText.text = "0";
            }
        }

        private void RefreshMainZIcon()
        {
            if (slg == null || slg.main == null)
            {
                return;
            }

            slg.main.RefreshZIcon();
        }

        /// <summary>未読を終わらせる</summary>
        protected virtual void OnDisable()
        {
            // Second pass for ids that a later Refresh call added while the view was open; if none
            // were added, the list is empty and only the icon is refreshed.
            ApplyShowFlgToShownItems(refreshMainIcon: true);
        }

        protected virtual void Update()
        {
            // The close input follows the same path as OnClickClose: mark as seen, then Back.
            if (InputUtil.IsInputGuiClose())
            {
                ApplyShowFlgToShownItems(refreshMainIcon: true);
                Back();
            }
        }

        /// <summary>UIのCloseボタンから呼んでください</summary>
        public void OnClickClose()
        {
            // Marks before Back so the icon refresh sees the updated ShowFlg values.
            ApplyShowFlgToShownItems(refreshMainIcon: true);
            Back();
        }
    }
}
