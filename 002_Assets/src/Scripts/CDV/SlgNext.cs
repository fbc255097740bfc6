using DG.Tweening;
using TMPro;
using UnityEngine;
using UserScripts;
using Utage;
using UtageExtensions;

namespace UserScripts
{
    /// <summary>
    /// Shows the month and week before and after an advance, either from values set through the
    /// properties or from param.manage.
    /// </summary>
    public class SlgNext : UguiView
    {
        [Header("Ref")]
        [SerializeField]
        protected AdvEngine engine;

        [SerializeField]
        public Adv adv;

        [SerializeField]
        public Slg slg;
        [SerializeField]
        public Param param;

        [Header("UI")]
        [SerializeField]
        public GameObject datePrev;
        [SerializeField]
        public GameObject dateNext;

        [SerializeField]
        public TextMeshProUGUI prevMonth;
        [SerializeField]
        public TextMeshProUGUI prevWeek;

        [SerializeField]
        public TextMeshProUGUI nextMonth;
        [SerializeField]
        public TextMeshProUGUI nextWeek;

        /// <summary>
        /// These defaults apply only if CurrentDateUse is set without assigning the dates.
        /// </summary>
        private bool currentDateUse = false;
        private int currentMonthPrev = 4;
        private int currentMonthNext = 4;
        private int currentWeekPrev = 1;
        private int currentWeekNext = 2;

        public AdvEngine Engine => engine.GetAdvEngineCacheFindIfMissing(ref engine);

        public bool CurrentDateUse
        {
            get { return currentDateUse; }
            set { currentDateUse = value; }
        }

        public int CurrentMonthPrev
        {
            get { return currentMonthPrev; }
            set { currentMonthPrev = value; }
        }

        public int CurrentMonthNext
        {
            get { return currentMonthNext; }
            set { currentMonthNext = value; }
        }
        public int CurrentWeekPrev
        {
            get { return currentWeekPrev; }
            set { currentWeekPrev = value; }
        }
        public int CurrentWeekNext
        {
            get { return currentWeekNext; }
            set { currentWeekNext = value; }
        }

        public void OnEnable()
        {
            // One-shot override. The values set through the properties are used for this enable,
            // then the flag is cleared on slg.next, not on this instance. It is reset here only
            // when slg.next is this view.
            if(CurrentDateUse)
            {
                prevMonth.text = CurrentMonthPrev.ToString();
                prevWeek.text = CurrentWeekPrev.ToString();
                nextMonth.text = CurrentMonthNext.ToString();
                nextWeek.text = CurrentWeekNext.ToString();
                slg.next.CurrentDateUse = false;
            }
            else
            {
                prevMonth.text = param.manage.MonthPrev.ToString();
                prevWeek.text = param.manage.WeekPrev.ToString();
                nextMonth.text = param.manage.Month.ToString();
                nextWeek.text = param.manage.Week.ToString();
            }
            // Both date groups are hidden on every enable, whichever source filled the text.
            datePrev.SetActive(false);
            dateNext.SetActive(false);
        }
    }
}
