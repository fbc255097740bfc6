using System.Collections.Generic;
using CommonLib.Animator;
using TMPro;
using UnityEngine;
using Utage;
using UtageCustom;

namespace UserScripts
{
    /// <summary>
    /// 日付 HUD（manage_month 月 / manage_week 週）
    /// 表示位置は View 名ごとに自身の SlgUiPositionTarget で切り替える
    /// </summary>
    public class SlgDate : UguiView
    {
        [Header("Ref")]
        [SerializeField] public Slg slg;
        [SerializeField] public Param param;

        [Header("UI")]
        [SerializeField] public TextMeshProUGUI textMonth;
        [SerializeField] public TextMeshProUGUI textWeek;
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
            if (param == null || param.manage == null)
            {
                return;
            }

            if (textMonth != null)
            {
                textMonth.text = param.manage.Month.ToString();
            }

            if (textWeek != null)
            {
                textWeek.text = param.manage.Week.ToString();
            }
        }

        public void ApplyPosition(string viewName)
        {
            slg.ApplyUiPositions(viewName, new List<SlgUiPositionTarget>(GetComponents<SlgUiPositionTarget>()));
        }
    }
}
