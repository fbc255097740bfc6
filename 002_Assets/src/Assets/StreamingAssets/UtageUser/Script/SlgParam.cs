/*
 * Exposes named values from the AdvEngine's parameter store as typed properties for player status,
 * status caps, job, shop and map counters. Each property forwards to one of six helpers that read
 * or write Engine.Param by a fixed key string. The values therefore live in the engine's parameter
 * store, not in this component. Engine comes from GetAdvEngineCacheFindIfMissing with the
 * serialized field passed by ref. When Engine is null, reads return 0, an empty string or false,
 * and writes are dropped.
 */
using System;
using Utage;
using UtageExtensions;
using UnityEngine;

namespace UserScripts
{
    [DisallowMultipleComponent]
    [AddComponentMenu("UtageCustom/SlgParam")]
    public class SlgParam : MonoBehaviour
    {
        [SerializeField]
        protected AdvEngine engine;

        public AdvEngine Engine
        {
            get
            {
                return this.GetAdvEngineCacheFindIfMissing(ref engine);
            }
        }

        #region parameter keys
        /// <summary>
        /// Key strings passed to Engine.Param. The status and status_max strings match those in
        /// StatusParam, so both components read and write the same stored values.
        /// </summary>
        static class Keys
        {
            public const string Action = "status_action";
            public const string Talk = "status_talk";
            public const string Looks = "status_looks";
            public const string Sake = "status_sake";
            public const string YoiFlg = "status_yoi_flg";

            public const string ActionMax = "STATUS_ACTION_MAX";
            public const string TalkMax = "STATUS_TALK_MAX";
            public const string LooksMax = "STATUS_LOOKS_MAX";
            public const string SakeMax = "STATUS_SAKE_MAX";

            public const string JobSelect = "job_select";
            public const string JobCount = "job_count";
            public const string JobShopCount = "job_shop_count";
            public const string JobInit = "job_init";
            public const string W21Result = "job_w21_result";

            public const string ShopIn = "shop_in";
            public const string ShopCount = "shop_count";
            public const string ShopSale = "shop_sale";
            public const string ShopKakejikuOk = "shop_kakejiku_ok";
            public const string ShopKakejikuNg = "shop_kakejiku_ng";
            public const string ShopBuy99 = "shop_buy_99";
            public const string ShopBuyTotal = "shop_buy_total";
            public const string ShopSellTotal = "shop_sell_total";
            public const string ShopBuyCount = "shop_buy_count";
            public const string ShopSellCount = "shop_sell_count";

            public const string MapSpot1Count = "map_spot1_count";
            public const string MapSpot2Count = "map_spot2_count";
        }
        #endregion

        #region status
        /// <summary>
        /// These setters do not clamp. Writing 150 while ActionMax is 100 stores 150, where
        /// StatusParam's Action setter would store 100.
        /// </summary>
        public int Action { get => GetInt(Keys.Action); set => SetInt(Keys.Action, value); }
        public int Talk { get => GetInt(Keys.Talk); set => SetInt(Keys.Talk, value); }
        public int Looks { get => GetInt(Keys.Looks); set => SetInt(Keys.Looks, value); }
        public int Sake { get => GetInt(Keys.Sake); set => SetInt(Keys.Sake, value); }

        /// <summary>
        /// Stored through SetParameterBoolean, so scenario checks on this key see a boolean.
        /// </summary>
        public bool YoiFlg { get => GetBool(Keys.YoiFlg); set => SetBool(Keys.YoiFlg, value); }
        #endregion

        #region status_max
        /// <summary>
        /// Caps are stored unchecked here as well; a negative cap is kept, whereas StatusParam's
        /// cap setters raise it to 0.
        /// </summary>
        public int ActionMax { get => GetInt(Keys.ActionMax); set => SetInt(Keys.ActionMax, value); }
        public int TalkMax { get => GetInt(Keys.TalkMax); set => SetInt(Keys.TalkMax, value); }
        public int LooksMax { get => GetInt(Keys.LooksMax); set => SetInt(Keys.LooksMax, value); }
        public int SakeMax { get => GetInt(Keys.SakeMax); set => SetInt(Keys.SakeMax, value); }
        #endregion

        #region job
        /// <summary>
        /// JobSelect is the only string value in this class; the rest are ints or booleans.
        /// </summary>
        public string JobSelect { get => GetStr(Keys.JobSelect); set => SetStr(Keys.JobSelect, value); }
        public int JobCount { get => GetInt(Keys.JobCount); set => SetInt(Keys.JobCount, value); }
        public int JobShopCount { get => GetInt(Keys.JobShopCount); set => SetInt(Keys.JobShopCount, value); }
        public bool JobInit { get => GetBool(Keys.JobInit); set => SetBool(Keys.JobInit, value); }
        /// <summary>
        /// Stored as an int, with no range applied.
        /// </summary>
        public int W21Result { get => GetInt(Keys.W21Result); set => SetInt(Keys.W21Result, value); }
        #endregion

        #region shop
        /// <summary>
        /// Shop flags are booleans, while the shop counters below are ints.
        /// </summary>
        public bool ShopIn { get => GetBool(Keys.ShopIn); set => SetBool(Keys.ShopIn, value); }
        public bool ShopSale { get => GetBool(Keys.ShopSale); set => SetBool(Keys.ShopSale, value); }
        public bool ShopKakejikuOk { get => GetBool(Keys.ShopKakejikuOk); set => SetBool(Keys.ShopKakejikuOk, value); }
        public bool ShopKakejikuNg { get => GetBool(Keys.ShopKakejikuNg); set => SetBool(Keys.ShopKakejikuNg, value); }
        public bool ShopBuy99 { get => GetBool(Keys.ShopBuy99); set => SetBool(Keys.ShopBuy99, value); }

        /// <summary>
        /// Counters are plain ints with no floor, so decrementing past 0 stores a negative value.
        /// </summary>
        public int ShopCount { get => GetInt(Keys.ShopCount); set => SetInt(Keys.ShopCount, value); }
        public int ShopBuyTotal { get => GetInt(Keys.ShopBuyTotal); set => SetInt(Keys.ShopBuyTotal, value); }
        public int ShopSellTotal { get => GetInt(Keys.ShopSellTotal); set => SetInt(Keys.ShopSellTotal, value); }
        public int ShopBuyCount { get => GetInt(Keys.ShopBuyCount); set => SetInt(Keys.ShopBuyCount, value); }
        public int ShopSellCount { get => GetInt(Keys.ShopSellCount); set => SetInt(Keys.ShopSellCount, value); }
        #endregion

        #region map
        /// <summary>
        /// Map spot counters, stored as plain ints.
        /// </summary>
        public int MapSpot1Count { get => GetInt(Keys.MapSpot1Count); set => SetInt(Keys.MapSpot1Count, value); }
        public int MapSpot2Count { get => GetInt(Keys.MapSpot2Count); set => SetInt(Keys.MapSpot2Count, value); }
        #endregion

        #region param accessors
        /// <summary>
        /// Every helper checks Engine on each call, so every property access goes through the
        /// Engine getter first.
        /// </summary>
        string GetStr(string key) => Engine != null ? Engine.Param.GetParameterString(key) : "";
        /// <summary>
        /// A null string is passed to SetParameterString unchanged, whereas SystemParam substitutes
        /// an empty string.
        /// </summary>
        void SetStr(string key, string value) { if (Engine != null) Engine.Param.SetParameterString(key, value); }

        int GetInt(string key) => Engine != null ? Engine.Param.GetParameterInt(key) : 0;
        void SetInt(string key, int value) { if (Engine != null) Engine.Param.SetParameterInt(key, value); }

        /// <summary>
        /// The &amp;&amp; short-circuits, so a missing engine reads as false without touching
        /// Param.
        /// </summary>
        bool GetBool(string key) => Engine != null && Engine.Param.GetParameterBoolean(key);
        void SetBool(string key, bool value) { if (Engine != null) Engine.Param.SetParameterBoolean(key, value); }
        #endregion
    }
}
