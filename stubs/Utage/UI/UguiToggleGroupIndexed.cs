// Stand-in for Utage's UguiToggleGroupIndexed: a row of toggles (tabs/pages) with a current index and left/right shift buttons.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Utage
{
    public class UguiToggleGroupIndexed : MonoBehaviour
    {
        [System.Serializable]
        public class UguiToggleGroupIndexedEvent : UnityEvent<int>
        {
        }

        [SerializeField]
        protected List<Toggle> toggles = new List<Toggle>();

        [SerializeField]
        protected int currentIndex = -1;

        [SerializeField]
        public Button shiftLeftButton;

        [SerializeField]
        public Button shiftRightButton;

        [SerializeField]
        protected bool isLoop = false;

        public UguiToggleGroupIndexedEvent OnValueChanged = new UguiToggleGroupIndexedEvent();

        readonly Dictionary<Toggle, UnityAction<bool>> listeners = new Dictionary<Toggle, UnityAction<bool>>();
        bool initialized;

        public virtual int CurrentIndex
        {
            get { return currentIndex; }
            set
            {
                if (value < 0 || value >= toggles.Count)
                {
                    return;
                }
                for (int i = 0; i < toggles.Count; i++)
                {
                    if (toggles[i] != null)
                    {
                        toggles[i].isOn = i == value;
                    }
                }
                if (currentIndex != value)
                {
                    currentIndex = value;
                    OnValueChanged.Invoke(value);
                }
            }
        }

        void Awake()
        {
            Initialize();
        }

        void Initialize()
        {
            if (initialized)
            {
                return;
            }
            initialized = true;
            if (shiftLeftButton != null)
            {
                shiftLeftButton.onClick.AddListener(ShiftLeft);
            }
            if (shiftRightButton != null)
            {
                shiftRightButton.onClick.AddListener(ShiftRight);
            }
            List<Toggle> initial = new List<Toggle>(toggles);
            toggles.Clear();
            AddToggles(initial);
        }

        public void ClearToggles()
        {
            foreach (KeyValuePair<Toggle, UnityAction<bool>> pair in listeners)
            {
                if (pair.Key != null)
                {
                    pair.Key.onValueChanged.RemoveListener(pair.Value);
                }
            }
            listeners.Clear();
            toggles.Clear();
            currentIndex = -1;
        }

        public void AddToggles(IEnumerable<Toggle> newToggles)
        {
            Initialize();
            foreach (Toggle toggle in newToggles)
            {
                AddToggle(toggle);
            }
            for (int i = 0; i < toggles.Count; i++)
            {
                if (toggles[i] == null)
                {
                    continue;
                }
                foreach (IUguiIndex index in toggles[i].GetComponentsInChildren<IUguiIndex>(true))
                {
                    index.SetIndex(i, toggles.Count);
                }
            }
        }

        public void AddToggle(Toggle toggle)
        {
            if (toggle == null || toggles.Contains(toggle))
            {
                return;
            }
            toggles.Add(toggle);
            UnityAction<bool> listener = isOn =>
            {
                if (isOn)
                {
                    CurrentIndex = toggles.IndexOf(toggle);
                }
            };
            listeners[toggle] = listener;
            toggle.onValueChanged.AddListener(listener);
        }

        public void SetActiveLRButtons(bool isActive)
        {
            if (shiftLeftButton != null)
            {
                shiftLeftButton.gameObject.SetActive(isActive);
            }
            if (shiftRightButton != null)
            {
                shiftRightButton.gameObject.SetActive(isActive);
            }
        }

        public virtual void ShiftLeft()
        {
            if (toggles.Count == 0)
            {
                return;
            }
            int index = currentIndex - 1;
            if (index < 0)
            {
                if (!isLoop)
                {
                    return;
                }
                index = toggles.Count - 1;
            }
            CurrentIndex = index;
        }

        public virtual void ShiftRight()
        {
            if (toggles.Count == 0)
            {
                return;
            }
            int index = currentIndex + 1;
            if (index >= toggles.Count)
            {
                if (!isLoop)
                {
                    return;
                }
                index = 0;
            }
            CurrentIndex = index;
        }
    }
}
