/*
 * Maps system-level values in the AdvEngine parameter store to typed properties. These include
 * mode flags, clear counters, the save/load page number and two character macro values. Each
 * property forwards by a fixed key to private helpers that read or write Engine.Param. Engine is
 * resolved through GetAdvEngineCacheFindIfMissing with the serialized field passed by ref. With no
 * engine, reads give false, 0 or an empty string and writes are ignored. No range checks are
 * applied to any value.
 */
using Utage;
using UtageExtensions;
using UnityEngine;

namespace UserScripts
{
    /// <summary>
    /// System系 ADV変数を管理するクラス
    /// </summary>
    [DisallowMultipleComponent]
    [AddComponentMenu("UtageCustom/SystemParam")]
    public class SystemParam : MonoBehaviour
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
        /// Key strings passed as-is to Engine.Param on every read and write.
        /// </summary>
        static class Keys
        {
            public const string R18 = "system_r18";
            public const string Trial = "system_trial";
            public const string GameEnd = "system_gameend";
            public const string UiClub = "system_ui_club";
            public const string ScreenType = "system_screen_type";
            public const string FinishCount = "system_finish_count";
            public const string PrologueRead = "system_prologue_read";
            public const string PrologueReadSystem = "system_prologue_read_system";
            public const string PrologueCount = "system_prologue_count";
            public const string Tutorial = "system_tutorial";
            public const string SaveLoadPageNo = "system_saveload_pageno";
            public const string ClearCount = "system_clear_count";
            public const string ClearA = "system_clearA";
            public const string ClearB = "system_clearB";
            public const string ClearC = "system_clearC";
            /// <summary>
            /// The property for this key is MacroCharacterFasClub; this constant's name drops the
            /// final part of the key.
            /// </summary>
            public const string MacroCharacterFas = "macro_character_fas_club";
            public const string MacroCharacterFace = "macro_character_face";
        }
        #endregion

        #region system
        public bool R18 { get => GetBool(Keys.R18); set => SetBool(Keys.R18, value); }
        public bool Trial { get => GetBool(Keys.Trial); set => SetBool(Keys.Trial, value); }
        public bool GameEnd { get => GetBool(Keys.GameEnd); set => SetBool(Keys.GameEnd, value); }
        public bool UiClub { get => GetBool(Keys.UiClub); set => SetBool(Keys.UiClub, value); }
        /// <summary>
        /// ScreenType is an int stored as given; no set of allowed values is enforced here.
        /// </summary>
        public int ScreenType { get => GetInt(Keys.ScreenType); set => SetInt(Keys.ScreenType, value); }
        /// <summary>
        /// FinishCount is stored as a boolean through SetParameterBoolean, not as an int.
        /// </summary>
        public bool FinishCount { get => GetBool(Keys.FinishCount); set => SetBool(Keys.FinishCount, value); }
        public bool PrologueRead { get => GetBool(Keys.PrologueRead); set => SetBool(Keys.PrologueRead, value); }
        public bool PrologueReadSystem { get => GetBool(Keys.PrologueReadSystem); set => SetBool(Keys.PrologueReadSystem, value); }
        public bool Tutorial { get => GetBool(Keys.Tutorial); set => SetBool(Keys.Tutorial, value); }
        /// <summary>
        /// Page number stored as given, with no lower or upper bound.
        /// </summary>
        public int SaveLoadPageNo { get => GetInt(Keys.SaveLoadPageNo); set => SetInt(Keys.SaveLoadPageNo, value); }
        public int ClearCount { get => GetInt(Keys.ClearCount); set => SetInt(Keys.ClearCount, value); }
        /// <summary>
        /// ClearA, ClearB and ClearC are ints, not flags.
        /// </summary>
        public int ClearA { get => GetInt(Keys.ClearA); set => SetInt(Keys.ClearA, value); }
        public int ClearB { get => GetInt(Keys.ClearB); set => SetInt(Keys.ClearB, value); }
        public int ClearC { get => GetInt(Keys.ClearC); set => SetInt(Keys.ClearC, value); }
        public int MacroCharacterFasClub { get => GetInt(Keys.MacroCharacterFas); set => SetInt(Keys.MacroCharacterFas, value); }
        /// <summary>
        /// MacroCharacterFace is the only string value; writes go through SetStr.
        /// </summary>
        public string MacroCharacterFace { get => GetStr(Keys.MacroCharacterFace); set => SetStr(Keys.MacroCharacterFace, value); }
        #endregion

        #region param accessors
        int GetInt(string key) => Engine != null ? Engine.Param.GetParameterInt(key) : 0;
        void SetInt(string key, int value) { if (Engine != null) Engine.Param.SetParameterInt(key, value); }
        /// <summary>
        /// The &amp;&amp; short-circuits, so a missing engine reads as false without touching
        /// Param.
        /// </summary>
        bool GetBool(string key) => Engine != null && Engine.Param.GetParameterBoolean(key);
        void SetBool(string key, bool value) { if (Engine != null) Engine.Param.SetParameterBoolean(key, value); }
        string GetStr(string key) => Engine != null ? Engine.Param.GetParameterString(key) : string.Empty;
        /// <summary>
        /// A null written here is stored as an empty string.
        /// </summary>
        void SetStr(string key, string value) { if (Engine != null) Engine.Param.SetParameterString(key, value ?? string.Empty); }
        #endregion
    }
}
