/*
 * Fills one job list entry from a JobData record (title, detail, price, action, conditions and
 * bonus text) and shows the entry's button only when the caller marks it interactable.
 */
using CommonLib;
using UnityEngine.Events;
using UnityEngine;
using UnityEngine.Serialization;
using DG.Tweening;
using TMPro;
using UnityEngine.UI;
using UtageExtensions;
using UtageUguiExtensions;
using Utage;

namespace UserScripts
{
    public class JobItem : MonoBehaviour
    {
        [SerializeField] public Image buttonJob;
        [SerializeField] public TextMeshProUGUI jobTitle;
        [SerializeField] public TextMeshProUGUI jobDetail;
        [SerializeField] public TextMeshProUGUI BasePrice;
        [SerializeField] public TextMeshProUGUI action;
        [SerializeField] public TextMeshProUGUI apply;
        [SerializeField] public TextMeshProUGUI bonus;

        // Show JobData in this entry.
        public void SetItem(JobData data, bool interactable)
        {
            jobTitle.text = data.Title;
            jobDetail.text = data.Detail;
            // The job with id "w21" shows "???" in place of a price.
            if (data.Id == "w21")
            {
                BasePrice.text = "???";
            }
            else
            {
                // N0 formats the price with group separators and no decimals in the current
                // culture, e.g. 12000 becomes "12,000" in English cultures, followed by the
                // localized money unit.
                BasePrice.text = data.BasePrice.ToString("N0") + LanguageManagerBase.Instance.LocalizeText("MoneyUnit");
            }
            action.text = data.Action.ToString();
            apply.text = data.ApplyCondDetail;
            bonus.text = data.ResultStatusBounusParamDetail;
            // Hides the whole button object, not just its interactivity, when the entry is not
            // interactable.
            buttonJob.gameObject.SetActive(interactable);
        }
    }
}
