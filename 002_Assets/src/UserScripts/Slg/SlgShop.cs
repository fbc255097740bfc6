/*
 * Runs the shop entrance, which sends the player to buy or sell and, on exit, returns to the map
 * or to the previous view. When entered from the map, it first looks up the day's shop event by
 * the map_shop_id string. If an event exists, it applies the event's results and jumps to its
 * scenario instead of opening. The fromMap and mapEventPlayed flags carry that visit's state until
 * Back reads and clears them.
 */
using System.Collections.Generic;
using CommonLib.EventSystem;
using CommonLib.Manager;
using UnityEngine;
using Utage;

namespace UserScripts
{
    /// <summary>
    /// ショップの入口（購入 / 売却を選ぶ）
    /// マップから来たとき、その日のショップイベント（map_shop_id）があれば先に再生し、
    /// 戻り（SlgMap の "OpenShop"）でこの画面を開く。出るときは "ShopMapEvent" で SlgMap ラベルを経てマップへ戻る
    /// </summary>
    public class SlgShop : SlgBackView
    {
        [SerializeField] public Param param;
        [SerializeField] public Sound sound;

        [Header("UI")]
        [SerializeField] public SlgMoney money;
        [SerializeField] public GameObject IconSale;
        [SerializeField] public InputDeviceHotkey inputDeviceHotkey;

        private const string MapViewName = "SlgMap";
        private const string ParamMapShopId = "map_shop_id";
        private const string ReturnTagOpenShop = "OpenShop";
        private const string ReturnTagShopMapEvent = "ShopMapEvent";
        private const string HeroineIdA = "A";
        private const string HeroineIdB = "B";
        private const string HeroineIdC = "C";

        // マップから来たか（閉じたらマップへ戻す）
        private bool fromMap;
        // 今回の来店でショップイベントを再生したか
        private bool mapEventPlayed;

        /// <summary>
        /// マップのショップボタンから
        /// </summary>
        public void OpenFromMap(UguiView prevView)
        {
            fromMap = true;
            // Flags are reset on each visit, so an earlier event does not affect this one.
            mapEventPlayed = false;

            SubEventData shopEvent = FindShopEvent();
            // This path returns without opening the view.
            if (!string.IsNullOrEmpty(shopEvent.Id) && slg != null && slg.map != null)
            {
                PlayShopEvent(shopEvent);
                return;
            }

            Open(prevView);
        }

        public override void Open(UguiView prevView)
        {
            // When opened without a previous view during a map visit, the map is used as the
            // previous view.
            if (prevView == null && fromMap && slg != null)
            {
                prevView = slg.map;
            }

            if (money != null)
            {
                money.Refresh();
            }

            if (IconSale != null)
            {
                // The sale icon follows param.slg.ShopSale and stays off when that data is
                // missing.
                IconSale.SetActive(param != null && param.slg != null && param.slg.ShopSale);
            }

            base.Open(prevView);

            if (slg != null && slg.manual != null)
            {
                slg.manual.Show(this, inputDeviceHotkey != null ? inputDeviceHotkey.gameObject : null);
            }
        }

        // ==============
        // ボタン
        // ==============

        public void OnTapBuy()
        {
            if (slg == null || slg.shopBuySell == null)
            {
                return;
            }

            Close();
            slg.shopBuySell.BuyOpen(this);
        }

        public void OnTapSell()
        {
            if (slg == null || slg.shopBuySell == null)
            {
                return;
            }

            Close();
            slg.shopBuySell.SellOpen(this);
        }

        /// <summary>
        /// 店を出る
        /// </summary>
        public override void Back()
        {
            UguiView back = prevView;
            // A previous view whose GameObject name is "SlgMap" also counts as coming from the
            // map.
            bool returnToMap = fromMap || (back != null && back.name == MapViewName);
            bool playMapLabel = mapEventPlayed;

            // The flags are copied to locals and cleared before Close, so the next visit starts
            // clean whichever branch runs.
            fromMap = false;
            mapEventPlayed = false;
            Close();

            if (returnToMap && slg != null && slg.map != null)
            {
                if (playMapLabel)
                {
                    // ショップイベント後は SlgMap ラベルを再生してからマップへ
                    slg.map.OnScenarioReturn(ReturnTagShopMapEvent);
                }
                else
                {
                    slg.map.Open();
                }
                return;
            }

            // Any other caller is handled by the inherited OpenPrevOrMain.
            OpenPrevOrMain(back, slg);
        }

        // ==============
        // ショップイベント（Map{} の Map = shop）
        // ==============

        private SubEventData FindShopEvent()
        {
            // Returns default, with an empty Id, when there is no id, no table, or no matching row
            // among the SlgMap sub-events.
            string id = slg != null && slg.map != null ? slg.map.GetAdvString(ParamMapShopId) : "";
            if (string.IsNullOrEmpty(id) || param == null || param.tbl == null)
            {
                return default;
            }

            foreach (SubEventData e in param.tbl.GetSubEventData(MapViewName))
            {
                if (e.Id == id)
                {
                    return e;
                }
            }
            return default;
        }

        private void PlayShopEvent(SubEventData target)
        {
            // OpenFromMap calls this only after FindShopEvent found a row, which needs param.tbl,
            // and after checking slg.map, so those references are not rechecked here.
            mapEventPlayed = true;

            // Example: an event with Count 2 is stored with 3.
            param.tbl.SetSubEventCount(target.Id, target.Count + 1);
            slg.map.MarkUsedToday(target.Id);
            // 同じ日に同じショップイベントを再抽選させない
            slg.map.SetAdvString(ParamMapShopId, "");

            // Results apply before the jump: expression results for parameters and items first,
            // then love deltas for heroines A, B and C parsed by SlgMap.ParseLovePointDelta.
            slg.ExecuteResultExpression(target.ResultParam);
            slg.ExecuteResultExpression(target.ResultItem);
            slg.AddHeroineLovePoint(HeroineIdA, SlgMap.ParseLovePointDelta(target.ResultParamA));
            slg.AddHeroineLovePoint(HeroineIdB, SlgMap.ParseLovePointDelta(target.ResultParamB));
            slg.AddHeroineLovePoint(HeroineIdC, SlgMap.ParseLovePointDelta(target.ResultParamC));

            if (sound != null && sound.bgm != null)
            {
                sound.bgm.Stop();
            }

            // 戻りで SlgMap が slg.shop.Open() を呼ぶ
            slg.JumpScenario(target.Id, slg.map, ReturnTagOpenShop);
        }
    }
}
