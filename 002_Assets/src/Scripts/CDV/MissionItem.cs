using CommonLib.Manager;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace UserScripts
{
    public class MissionItem : MonoBehaviour
    {
        [SerializeField]
        public Button button;

        [SerializeField]
        public GameObject buttonGet;

        [SerializeField]
        public TextMeshProUGUI missionTitle;

        [SerializeField]
        public TextMeshProUGUI missionDetail;

        [SerializeField]
        public TextMeshProUGUI missionResult;

        [SerializeField]
        public TextMeshProUGUI missionCount;

        [SerializeField]
        public Slider missionCountBar;

        [SerializeField]
        public GameObject line;

        [SerializeField]
        public GameObject lineLong;

        [SerializeField]
        public GameObject missionBerNum;

        [SerializeField]
        public GameObject missionBer;

        [SerializeField]
        public GameObject iconNew;

        /// <summary>
        /// Fills one row from the mission data; any reference left unassigned in the inspector is
        /// skipped. A maxValue of zero or below means there is no progress to show.
        /// </summary>
        public void SetItem(MissionData data, float currentValue, float maxValue)
        {
            if(missionTitle != null)
            {
                missionTitle.text = data.Title;
            }

            if(missionDetail != null)
            {
                missionDetail.text = "";
            }

            if(missionResult != null)
            {
                missionResult.text = data.Result;
            }
            if(iconNew != null)
            {
                // The new icon appears only for a mission with Status 1 that has not been marked
                // shown yet.
                iconNew.SetActive(!data.ShowFlg && data.Status == 1);
            }
            // 数値表示 現在値/最大値
            if(missionCount != null)
            {
                TextMeshProUGUI missionCountText = missionCount.GetComponent<TextMeshProUGUI>();
                if(missionCountText != null)
                {
                    if(maxValue > 0)
                    {
                        // Floats are formatted as they are, so 3 and 4 give "3/4" and 2.5 and 4
                        // give "2.5/4".
                        missionCountText.text = string.Format("{0}/{1}", currentValue, maxValue);
                    }
                    else
                    {
                        // With no maximum, the count text is cleared instead of showing a division
                        // by zero.
                        missionCountText.text = string.Empty;
                    }
                }
            }

            // ゲージ
            if(missionCountBar != null)
            {
                if(maxValue > 0)
                {
                    missionCountBar.minValue = 0;
                    missionCountBar.maxValue = 1;
                    // The gauge is fixed to 0..1 and takes the ratio, so 3 of 4 gives 0.75 and 6
                    // of 4 is clamped to 1.
                    missionCountBar.value = Mathf.Clamp01(currentValue / maxValue);
                }
                else
                {
                    missionCountBar.value = 0;
                }
            }
        }
        public void OnTapGet()
        {

        }
    }
}
