/*
 * Shows the current month and week from param.manage as plain numbers in two text fields whenever
 * the SlgHud base asks for a refresh.
 */
using TMPro;
using UnityEngine;
using Utage;

namespace UserScripts
{
    /// <summary>
    /// 日付 HUD（manage_month 月 / manage_week 週）
    /// </summary>
    public class SlgDate : SlgHud
    {
        [Header("UI")]
        [SerializeField] public TextMeshProUGUI textMonth;
        [SerializeField] public TextMeshProUGUI textWeek;

        public override void Refresh()
        {
            // With no param or manage data the method returns early, and both labels keep whatever
            // they showed before.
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
    }
}
