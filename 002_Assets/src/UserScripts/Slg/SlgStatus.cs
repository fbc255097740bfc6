using System.Collections.Generic;
using CommonLib.Animator;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utage;
using UtageCustom;

namespace UserScripts
{
    /// <summary>
    /// ステータス HUD（行動力・トーク・ルックス・お酒 と各最大値）
    /// 表示位置は View 名ごとに自身の SlgUiPositionTarget で切り替える
    /// </summary>
    public class SlgStatus : UguiView
    {
        [Header("Ref")]
        [SerializeField] public Slg slg;
        [SerializeField] public Param param;

        [Header("UI")]
        [SerializeField] public TextMeshProUGUI textAction;
        [SerializeField] public TextMeshProUGUI textTalk;
        [SerializeField] public TextMeshProUGUI textLooks;
        [SerializeField] public TextMeshProUGUI textSake;
        [SerializeField] public Slider gaugeAction;
        [SerializeField] public Slider gaugeTalk;
        [SerializeField] public Slider gaugeLooks;
        [SerializeField] public Slider gaugeSake;
        // Slg.SubUiSetActive が GetComponentInChildren で取得してアニメーション種別を設定する
        [SerializeField] public DoTweenAnimator animator;

        public override void Open(UguiView prevView)
        {
            Refresh();
            base.Open(prevView);
        }

        private void OnEnable()
        {
            Refresh();
        }

        public void Refresh()
        {
            if (param == null || param.status == null)
            {
                return;
            }

            StatusParam s = param.status;
            SetValue(textAction, gaugeAction, s.Action, s.ActionMax);
            SetValue(textTalk, gaugeTalk, s.Talk, s.TalkMax);
            SetValue(textLooks, gaugeLooks, s.Looks, s.LooksMax);
            SetValue(textSake, gaugeSake, s.Sake, s.SakeMax);
        }

        private void SetValue(TextMeshProUGUI text, Slider gauge, int value, int max)
        {
            if (text != null)
            {
                text.text = string.Format("{0}/{1}", value, max);
            }

            if (gauge != null)
            {
                gauge.minValue = 0f;
                gauge.maxValue = 1f;
                gauge.value = max > 0 ? Mathf.Clamp01((float)value / max) : 0f;
            }
        }

        public void ApplyPosition(string viewName)
        {
            slg.ApplyUiPositions(viewName, new List<SlgUiPositionTarget>(GetComponents<SlgUiPositionTarget>()));
        }
    }
}
