/*
 * Decides which LINK messages have arrived, which are new, and which become read-through at the
 * end of the week, using the Link table in param.tbl and the Utage engine's parameters. Arrival is
 * tested by evaluating each row's Cond expression. The first time it holds, SetLinkDateIfEmpty
 * records a date, and a dated row stays arrived even if its Cond later turns false.
 * GetArrivedLinks is the shared entry point, so every caller of it also records new arrivals.
 */
using System.Collections.Generic;
using CommonLib.Manager;
using UnityEngine;
using Utage;

namespace UserScripts
{
    /// <summary>
    /// LINK（メッセンジャー）アプリのトップ画面
    /// Link{} の到着判定（Cond）・新着判定・週末の既読スルー化を受け持ち、一覧は SlgLinkList に表示する
    /// </summary>
    public class SlgLink : UguiView
    {
        [Header("Ref")]
        [SerializeField] public Slg slg;
        [SerializeField] public Param param;
        [SerializeField] public Sound sound;

        [Header("UI")]
        [SerializeField] public GameObject hotkey;

        private AdvEngine Engine
        {
            get { return slg != null ? slg.Engine : null; }
        }

        public override void Open(UguiView prevView)
        {
            // Arrivals are recorded before the view and its list open, so rows whose Cond just
            // became true already carry a date.
            RefreshArrivals();
            base.Open(prevView);

            if (slg != null && slg.linkList != null)
            {
                slg.linkList.Open();
            }

            if (slg != null && slg.manual != null)
            {
                slg.manual.Show(this, hotkey);
            }
        }

        public override void Close()
        {
            if (slg != null && slg.linkList != null && slg.linkList.gameObject.activeSelf)
            {
                slg.linkList.Close();
            }
            base.Close();
        }

        /// <summary>
        /// 閉じて呼び出し元（通常は SlgMain）へ戻る
        /// </summary>
        public override void Back()
        {
            // prevView is kept in a local before Close, and that value decides where
            // OpenPrevOrMain returns to.
            UguiView back = prevView;
            Close();

            SlgBackView.OpenPrevOrMain(back, slg);
        }

        // ==============
        // Link{} の状態
        // ==============

        /// <summary>
        /// 未読の新着 LINK を 1 件返す（無ければ Id が空）
        /// </summary>
        public LinkData CheckLinkNew()
        {
            // Only arrived links are scanned, in Order order, so the earliest-ordered unread one
            // is returned.
            List<LinkData> list = GetArrivedLinks();
            for (int i = 0; i < list.Count; i++)
            {
                if (IsNew(list[i]))
                {
                    return list[i];
                }
            }
            // Callers detect "none" by an empty Id on the result, which IsNew also rejects.
            return default;
        }

        /// <summary>
        /// 週の行動を使い切った時点で未読の新着を「既読スルー」（WeekendReadFlg）にする
        /// WaitWeek がある LINK は到着週（TrigWeek）から WaitWeek 週経つまで残す
        /// </summary>
        public void ConvertAllNewLinksToWeekendRead()
        {
            if (param == null || param.tbl == null || Engine == null || Engine.Param == null)
            {
                return;
            }

            // Without manage data weekCount is 0, so any link with a positive TrigWeek and
            // WaitWeek is held back.
            int weekCount = param.manage != null ? param.manage.WeekCount : 0;
            List<LinkData> list = GetArrivedLinks();
            for (int i = 0; i < list.Count; i++)
            {
                LinkData data = list[i];
                if (!IsNew(data))
                {
                    continue;
                }

                if (data.WaitWeek > 0)
                {
                    int trigWeek = param.tbl.GetLinkTrigWeek(data.Id);
                    // Example: with TrigWeek 5 and WaitWeek 2, the link stays new at WeekCount 6
                    // because 6 < 7, and is converted from WeekCount 7. A TrigWeek of 0 or less
                    // applies no wait.
                    if (trigWeek > 0 && weekCount < trigWeek + data.WaitWeek)
                    {
                        continue;
                    }
                }

                // The flag is written as an engine parameter named after the Id. A failed write is
                // only logged, and the loop carries on with the next link.
                if (!Engine.Param.TrySetParameter("Link[" + data.Id + "].WeekendReadFlg", true))
                {
                    Debug.LogWarning("[SlgLink] WeekendReadFlg の書き込みに失敗 Id=" + data.Id);
                }
            }
        }

        /// <summary>
        /// 新着（到着済み・未読・既読スルーでない）か
        /// </summary>
        public bool IsNew(LinkData data)
        {
            // An empty Id counts as not new, which also covers the default value returned by
            // CheckLinkNew.
            return !string.IsNullOrEmpty(data.Id) && !data.ReadFlg && !data.WeekendReadFlg;
        }

        /// <summary>
        /// 到着済みの LINK（Cond 成立、または日付記録済み）を Order 順で返す
        /// 初めて Cond が成立したものには日付・Order・TrigWeek を記録する
        /// </summary>
        public List<LinkData> GetArrivedLinks()
        {
            // Arrival dates are recorded first, before the table is read again below.
            RefreshArrivals();

            List<LinkData> result = new List<LinkData>();
            if (param == null || param.tbl == null)
            {
                return result;
            }

            List<LinkData> all = param.tbl.GetLinkData();
            for (int i = 0; i < all.Count; i++)
            {
                LinkData data = all[i];
                if (string.IsNullOrEmpty(data.Id))
                {
                    continue;
                }

                // A recorded Date keeps a link arrived regardless of its current Cond; only
                // undated rows have their Cond evaluated here.
                if (!string.IsNullOrEmpty(data.Date) || IsCondTrue(data))
                {
                    result.Add(data);
                }
            }

            // Order（到着週）順、同じなら表の順
            List<LinkData> sorted = new List<LinkData>(result);
            // List.Sort is not stable, so ties on Order fall back to each row's index in the
            // unsorted list to keep table order.
            sorted.Sort((a, b) =>
            {
                int c = a.Order.CompareTo(b.Order);
                return c != 0 ? c : result.IndexOf(a).CompareTo(result.IndexOf(b));
            });
            return sorted;
        }

        private void RefreshArrivals()
        {
            if (param == null || param.tbl == null)
            {
                return;
            }

            List<LinkData> all = param.tbl.GetLinkData();
            for (int i = 0; i < all.Count; i++)
            {
                LinkData data = all[i];
                // Rows without an Id, or with a date already recorded, are skipped, so only
                // undated rows are tested.
                if (string.IsNullOrEmpty(data.Id) || !string.IsNullOrEmpty(data.Date))
                {
                    continue;
                }

                if (IsCondTrue(data))
                {
                    param.tbl.SetLinkDateIfEmpty(data.Id);
                }
            }
        }

        private bool IsCondTrue(LinkData data)
        {
            // An empty Cond never counts as true, so such a link arrives only once a Date is
            // present.
            if (Engine == null || Engine.Param == null || string.IsNullOrEmpty(data.Cond))
            {
                return false;
            }

            try
            {
                // Errors from evaluating the expression are logged with the Id and treated as
                // false, so the caller's loop keeps running.
                return Engine.Param.CalcExpressionBoolean(data.Cond);
            }
            catch (System.Exception e)
            {
                Debug.LogWarning("[SlgLink] Cond error Id=" + data.Id + " : " + e.Message);
                return false;
            }
        }
    }
}
