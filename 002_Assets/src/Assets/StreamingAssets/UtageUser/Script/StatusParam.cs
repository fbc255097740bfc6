/*
 * Reads and writes the four status values and their caps in the AdvEngine parameter store. Every
 * write made through this component keeps status within 0..cap. Setters and the Add methods route
 * through ClampByMax, which reads the current cap each time, and cap setters floor at 0. ClampAll
 * re-applies the rule to stored values, for use after caps are lowered or after values were
 * written elsewhere under the same keys.
 */
using System;
using Utage;
using UtageExtensions;
using UnityEngine;

namespace UserScripts
{
    [DisallowMultipleComponent]
    [AddComponentMenu("UtageCustom/StatusParam")]
    public class StatusParam : MonoBehaviour
    {
        [SerializeField] protected AdvEngine engine;
        public AdvEngine Engine => this.GetAdvEngineCacheFindIfMissing(ref engine);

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
        }

        /// <summary>
        /// With ActionMax 100, setting 130 stores 100 and setting -5 stores 0.
        /// </summary>
        public int Action { get => GetInt(Keys.Action); set => SetInt(Keys.Action, ClampByMax(value, ActionMax)); }
        public int Talk { get => GetInt(Keys.Talk); set => SetInt(Keys.Talk, ClampByMax(value, TalkMax)); }
        public int Looks { get => GetInt(Keys.Looks); set => SetInt(Keys.Looks, ClampByMax(value, LooksMax)); }
        public int Sake { get => GetInt(Keys.Sake); set => SetInt(Keys.Sake, ClampByMax(value, SakeMax)); }

        public bool YoiFlg
        {
            get => GetBool(Keys.YoiFlg);
            set => SetBool(Keys.YoiFlg, value);
        }

        /// <summary>
        /// Negative caps are raised to 0, which ClampByMax treats as no upper limit.
        /// </summary>
        public int ActionMax
        {
            get => GetInt(Keys.ActionMax);
            set => SetInt(Keys.ActionMax, Mathf.Max(0, value));
        }
        public int TalkMax
        {
            get => GetInt(Keys.TalkMax);
            set => SetInt(Keys.TalkMax, Mathf.Max(0, value));
        }
        public int LooksMax
        {
            get => GetInt(Keys.LooksMax);
            set => SetInt(Keys.LooksMax, Mathf.Max(0, value));
        }
        public int SakeMax
        {
            get => GetInt(Keys.SakeMax);
            set => SetInt(Keys.SakeMax, Mathf.Max(0, value));
        }

        /// <summary>
        /// Each Add reads the stored value and writes through the clamping setter. Action 95 plus
        /// AddAction(10) with cap 100 stores 100.
        /// </summary>
        public void AddAction(int value) => Action += value;
        public void AddTalk(int value) => Talk += value;
        public void AddLooks(int value) => Looks += value;
        public void AddSake(int value) => Sake += value;

        public void ClampAll()
        {
            // Reads raw values through GetInt, so each is re-clamped against its current cap even
            // if it was stored out of range.
            SetInt(Keys.Action, ClampByMax(GetInt(Keys.Action), ActionMax));
            SetInt(Keys.Talk, ClampByMax(GetInt(Keys.Talk), TalkMax));
            SetInt(Keys.Looks, ClampByMax(GetInt(Keys.Looks), LooksMax));
            SetInt(Keys.Sake, ClampByMax(GetInt(Keys.Sake), SakeMax));
        }

        private int ClampByMax(int value, int max)
        {
            value = Mathf.Max(0, value);
            // Example: with cap 0, 500 stays 500 and -3 becomes 0.
            if (max <= 0) return value; // Max未設定の場合は0以下のみ補正
            return Mathf.Min(value, max);
        }

        /// <summary>
        /// With no engine the cap reads as 0, so nothing is capped, but SetInt drops the write
        /// anyway.
        /// </summary>
        private int GetInt(string key) => Engine != null ? Engine.Param.GetParameterInt(key) : 0;
        private void SetInt(string key, int value) { if (Engine != null) Engine.Param.SetParameterInt(key, value); }

        private bool GetBool(string key) => Engine != null && Engine.Param.GetParameterBoolean(key);
        private void SetBool(string key, bool value) { if (Engine != null) Engine.Param.SetParameterBoolean(key, value); }
    }
}
