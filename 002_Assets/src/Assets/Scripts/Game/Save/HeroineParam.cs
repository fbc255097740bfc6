/*
 * Stores heroine-wide values as named parameters on the Utage ADV engine's Param and defines the
 * Heroine enum that ClubParam uses to parse its selected heroine. Each property reads or writes
 * its parameter at once through private helpers, which return 0 or false on reads and skip writes
 * when no engine is found.
 */
using Utage;
using UtageExtensions;
using UnityEngine;

namespace UserScripts
{
    [DisallowMultipleComponent]
    [AddComponentMenu("UtageCustom/HeroineParam")]
    public class HeroineParam : MonoBehaviour
    {
        #region --- Defines ---

        /// <summary>
        /// ClubParam.GetSelectHeroine parses stored text against these names and falls back to A.
        /// Renaming a member changes which stored strings still parse.
        /// </summary>
        public enum Heroine
        {
            A,
            B,
            C
        }

        /// <summary>
        /// One flag under a lower-case name and two limits under upper-case names.
        /// </summary>
        private static class Keys
        {
            public const string LoveMaxFlg = "heroine_love_max_flg";
            public const string LoveMax = "HEROINE_LOVE_MAX";
            public const string LovePointMax = "HEROINE_LOVEPOINT_MAX";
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

        public bool LoveMaxFlg
        {
            get { return GetBool(Keys.LoveMaxFlg); }
            set { SetBool(Keys.LoveMaxFlg, value); }
        }

        /// <summary>
        /// Stored limits only; nothing in this class clamps any love value against them.
        /// </summary>
        public int LOVE_MAX
        {
            get { return GetInt(Keys.LoveMax); }
            set { SetInt(Keys.LoveMax, value); }
        }

        public int LOVEPOINT_MAX
        {
            get { return GetInt(Keys.LovePointMax); }
            set { SetInt(Keys.LovePointMax, value); }
        }

        #region アクセサ
        private int GetInt(string key)
        {
            // Reads through the same Engine property as the setters; without an engine this
            // returns 0.
            if (Engine == null) return 0;
            return Engine.Param.GetParameterInt(key);
        }
        private void SetInt(string key, int value)
        {
            if (Engine == null) return;
            Engine.Param.SetParameterInt(key, value);
        }

        private bool GetBool(string key)
        {
            if (Engine == null) return false;
            return Engine.Param.GetParameterBoolean(key);
        }
        private void SetBool(string key, bool value)
        {
            if (Engine == null) return;
            Engine.Param.SetParameterBoolean(key, value);
        }
        #endregion
    }
}
