/*
 * Shows four status values, each as a "value/max" label and a 0-to-1 gauge, taken from the
 * inherited param.status; Refresh does nothing until both param and its status exist.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utage;

namespace UserScripts
{
    /// <summary>
    /// ステータス HUD（行動力・トーク・ルックス・お酒 と各最大値）
    /// </summary>
    public class SlgStatus : SlgHud
    {
        [Header("UI")]
        [SerializeField] public TextMeshProUGUI textAction;
        [SerializeField] public TextMeshProUGUI textTalk;
        [SerializeField] public TextMeshProUGUI textLooks;
        [SerializeField] public TextMeshProUGUI textSake;
        [SerializeField] public Slider gaugeAction;
        [SerializeField] public Slider gaugeTalk;
        [SerializeField] public Slider gaugeLooks;
        [SerializeField] public Slider gaugeSake;

        public override void Refresh()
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
            // Each widget is optional, so a missing label or gauge is skipped and a HUD can show
            // text only or gauge only.
            if (text != null)
            {
                text.text = string.Format("{0}/{1}", value, max);
            }

            if (gauge != null)
            {
                gauge.minValue = 0f;
                gauge.maxValue = 1f;
                // The slider range is fixed at 0..1 so it never depends on max; e.g. 30 of 120
                // gives 0.25, 150 of 120 clamps to 1, and a max of 0 or below shows an empty gauge
                // instead of dividing by zero.
                gauge.value = max > 0 ? Mathf.Clamp01((float)value / max) : 0f;
            }
        }
    }
}
