/*
 * The base for SLG screens closed by back input. It stamps the frame in both Open and OnEnable.
 * Update calls OnTapBack when SlgBackInput accepts a press, passing the Slg manual so that an open
 * manual keeps the press. Static helpers return to the previous view or the main view, and clear
 * the rows of a list.
 */
using UnityEngine;
using Utage;

namespace UserScripts
{
    /// <summary>
    /// 戻る入力（SlgBackInput）で閉じる SLG 画面の基底（好感度・スケジュール・ショップ・LINK 一覧）
    /// </summary>
    public abstract class SlgBackView : UguiView
    {
        [Header("Ref")]
        [SerializeField] public Slg slg;

        // 開いた（戻ってきた）フレーム（同じフレームの戻る入力は他画面のもの）
        protected int openedFrame = -1;

        public override void Open(UguiView prevView)
        {
            base.Open(prevView);
            openedFrame = Time.frameCount;
        }

        private void OnEnable()
        {
            // OnEnable also stamps the frame for screens that are activated without going through
            // Open.
            openedFrame = Time.frameCount;
        }

        protected virtual void Update()
        {
            if (SlgBackInput.IsPressed(openedFrame, slg != null ? slg.manual : null))
            {
                OnTapBack();
            }
        }

        /// <summary>
        /// 呼び出し元へ戻る（無ければ SlgMain）
        /// </summary>
        public static void OpenPrevOrMain(UguiView back, Slg slg)
        {
            // Without a previous view or a main view, nothing is opened.
            if (back != null)
            {
                back.Open();
            }
            else if (slg != null && slg.main != null)
            {
                slg.main.Open();
            }
        }

        /// <summary>
        /// 一覧の行を消す
        /// </summary>
        protected static void ClearContent(GameObject content)
        {
            if (content == null)
            {
                return;
            }

            // Destroy takes effect at the end of the frame, so the old rows still count as
            // children for the rest of this frame.
            for (int i = content.transform.childCount - 1; i >= 0; i--)
            {
                Destroy(content.transform.GetChild(i).gameObject);
            }
        }
    }
}
