// Stand-in for Utage's UtageUguiSaveLoadItem: one save slot button (number, title, date, thumbnail).
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;

namespace Utage
{
    public class UtageUguiSaveLoadItem : MonoBehaviour
    {
        [SerializeField]
        protected Text text;

        [SerializeField]
        protected TextMeshProUGUI textTmp;

        [SerializeField]
        protected Text no;

        [SerializeField]
        protected TextMeshProUGUI noTmp;

        [SerializeField]
        protected Text date;

        [SerializeField]
        protected TextMeshProUGUI dateTmp;

        [SerializeField]
        protected RawImage captureImage;

        [SerializeField]
        protected Texture autoSaveIcon;

        [SerializeField]
        protected string textEmpty = "Empty";

        [SerializeField]
        protected string formatNo = "No.{0,3}";

        [SerializeField]
        protected string formatNoAuto = "Auto";

        public UnityEvent OnRefresh = new UnityEvent();

        [SerializeField]
        protected Button button;

        protected AdvSaveData data;
        protected int index;
        protected bool isSave;

        public AdvSaveData Data => data;

        public virtual void Init(AdvSaveData data, UnityAction<UtageUguiSaveLoadItem> onClick, int index, bool isSave)
        {
            this.data = data;
            this.index = index;
            this.isSave = isSave;
            if (button == null)
            {
                button = GetComponent<Button>();
            }
            if (button != null && onClick != null)
            {
                button.onClick.AddListener(() => onClick(this));
            }
            Refresh(isSave);
        }

        // Items built from a bare template get a TextMesh Pro child "Text" and a RawImage child "Capture".
        internal void EnsureParts()
        {
            if (text == null && textTmp == null)
            {
                var textGo = new GameObject("Text");
                textGo.transform.SetParent(transform, false);
                textTmp = textGo.AddComponent<TextMeshProUGUI>();
            }
            if (captureImage == null)
            {
                var captureGo = new GameObject("Capture");
                captureGo.transform.SetParent(transform, false);
                captureImage = captureGo.AddComponent<RawImage>();
            }
        }

        public virtual void Refresh(bool isSave)
        {
            SetTextNo(string.Format(formatNo, index + 1));
            if (data != null && data.IsSaved)
            {
                if (captureImage != null)
                {
                    captureImage.texture = data.Type == AdvSaveData.SaveDataType.Auto && autoSaveIcon != null
                        ? autoSaveIcon
                        : data.Texture;
                }
                SetText(data.Title);
                SetTextDate(UtageToolKit.DateToStringJp(data.Date));
                if (button != null)
                {
                    button.interactable = true;
                }
            }
            else
            {
                SetText(textEmpty);
                SetTextDate("");
                if (button != null)
                {
                    button.interactable = isSave;
                }
            }
            if (data != null && data.Type == AdvSaveData.SaveDataType.Auto)
            {
                SetTextNo(formatNoAuto);
                if (isSave && button != null)
                {
                    button.interactable = false;
                }
            }
            OnRefresh.Invoke();
        }

        public virtual void SetText(string str)
        {
            NovelTextComponentWrapper.SetText(text, textTmp, str);
        }

        public virtual void SetTextNo(string str)
        {
            NovelTextComponentWrapper.SetText(no, noTmp, str);
        }

        public virtual void SetTextDate(string str)
        {
            NovelTextComponentWrapper.SetText(date, dateTmp, str);
        }
    }
}
