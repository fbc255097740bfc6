/*
 * Stores the money, calendar and time-of-day state as named parameters on the Utage ADV engine's
 * Param, with typed properties over them. Each property reads or writes its parameter at once
 * through private helpers that return 0 or false on reads and skip writes when no engine is found.
 * Season is the only derived value and is computed from Month on every read.
 */
using Utage;
using UtageExtensions;
using UnityEngine;


namespace UserScripts
{
    [DisallowMultipleComponent]
    [AddComponentMenu("UtageCustom/ManageParam")]
    public class ManageParam : MonoBehaviour
    {
        #region --- Defines ---

        private static class Keys
        {
            public const string Money = "manage_money";
            public const string Month = "manage_month";
            public const string Week = "manage_week";
            /// <summary>
            /// The previous month and week are stored apart from Month and Week; nothing here
            /// copies the current values into them.
            /// </summary>
            public const string MonthPrev = "manage_month_prev";
            public const string WeekPrev = "manage_week_prev";
            public const string WeekCount = "manage_week_count";
            public const string Timezone = "manage_timezone";
            public const string Weekend = "manage_weekend";
            /// <summary>
            /// A different parameter from ClubParam's club_vip, so setting one VIP flag leaves the
            /// other unchanged.
            /// </summary>
            public const string ClubVip = "manage_club_vip";
        }

        #endregion

        /// <summary>
        /// ADVエンジン
        /// 登録がなければFindで探す
        /// </summary>
        [SerializeField]
        protected AdvEngine engine;
        public AdvEngine Engine
        {
            get { return this.GetAdvEngineCacheFindIfMissing(ref engine); }
        }

        /// <summary>
        /// 所持金額
        /// </summary>
        public int Money
        {
            // Any int is stored, negatives included; nothing here checks the balance.
            get { return GetInt(Keys.Money); }
            set { SetInt(Keys.Money, value); }
        }

        /// <summary>
        /// 月
        /// </summary>
        public int Month
        {
            get { return GetInt(Keys.Month); }
            set { SetInt(Keys.Month, value); }
        }

        /// <summary>
        /// 季節（0:春, 1:夏, 2:秋, 3:冬）
        /// </summary>
        public int Season
        {
            get
            {
                // Month is read once and mapped in calendar blocks: 4 gives 0, 7 gives 1, 10 gives
                // 2, and 1 or 12 give 3.
                var m = Month;
                if (m >= 3 && m <= 5) return 0;
                if (m >= 6 && m <= 8) return 1;
                if (m >= 9 && m <= 11) return 2;
                if (m == 12 || m == 1 || m == 2) return 3;
                // Any month outside 1 to 12, including the 0 read when no engine is found, also
                // returns 0, the same as spring.
                return 0;
            }
        }

        /// <summary>
        /// 週
        /// </summary>
        public int Week
        {
            get { return GetInt(Keys.Week); }
            set { SetInt(Keys.Week, value); }
        }

        /// <summary>
        /// クリア前の月
        /// </summary>
        public int MonthPrev
        {
            get { return GetInt(Keys.MonthPrev); }
            set { SetInt(Keys.MonthPrev, value); }
        }

        /// <summary>
        /// クリア前の週
        /// </summary>
        public int WeekPrev
        {
            get { return GetInt(Keys.WeekPrev); }
            set { SetInt(Keys.WeekPrev, value); }
        }

        /// <summary>
        /// 経過週カウント
        /// </summary>
        public int WeekCount
        {
            // A separate counter; changing Week does not change it.
            get { return GetInt(Keys.WeekCount); }
            set { SetInt(Keys.WeekCount, value); }
        }

        /// <summary>
        /// 時間帯
        /// </summary>
        public int Timezone
        {
            get { return GetInt(Keys.Timezone); }
            set { SetInt(Keys.Timezone, value); }
        }

        /// <summary>
        /// 週末フラグ
        /// </summary>
        public bool Weekend
        {
            get { return GetBool(Keys.Weekend); }
            set { SetBool(Keys.Weekend, value); }
        }

        /// <summary>
        /// クラブVIPフラグ
        /// </summary>
        public bool ClubVip
        {
            get { return GetBool(Keys.ClubVip); }
            set { SetBool(Keys.ClubVip, value); }
        }

        #region アクセサ
        private int GetInt(string key)
        {
            // Without an engine this returns 0, so Month reads as 0 and Season as 0.
            if (this.Engine == null) return 0;
            return this.Engine.Param.GetParameterInt(key);
        }
        private void SetInt(string key, int value)
        {
            if (this.Engine == null) return;
            this.Engine.Param.SetParameterInt(key, value);
        }

        private bool GetBool(string key)
        {
            if (this.Engine == null) return false;
            return this.Engine.Param.GetParameterBoolean(key);
        }
        private void SetBool(string key, bool value)
        {
            if (this.Engine == null) return;
            this.Engine.Param.SetParameterBoolean(key, value);
        }
        #endregion
    }
}
