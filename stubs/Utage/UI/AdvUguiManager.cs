// Stand-in for Utage's AdvUguiManager: a minimal uGUI for the ADV engine — message window, backlog and selection buttons.
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace Utage
{
    // Children it builds (found by name if already there):
    //   "MessageWindow" (click = advance) with TMP "Name" and "Text": the current page's speaker and text, while the scenario plays;
    //   "Backlog" (shown while Status == Backlog; click or back closes it) with one TMP "BacklogItem<n>" per entry,
    //   or one copy of the scene's row prefab (an inactive "Backlog/BacklogItem") with the entry in its TMP;
    //   "Selections" with one Button "Selection<n>" (TMP "Text" = choice) per choice while a choice is waited for.
    // Enter/Space (and the wheel down, if Config.IsMouseWheelSendMessage) advance like a click on the message window,
    // but not a text shown in that frame (Utage types a new text out over frames: the key that pressed a UI button and
    // began the text does not also pass it).
    // The wheel up opens the backlog unless DisableMouseWheelBackLog. A click on the manager itself also advances,
    // or shows the message window again when it is hidden.
    public class AdvUguiManager : AdvUiManager, IPointerClickHandler
    {
        bool disableMouseWheelBackLog;

        // True: the mouse wheel must not open the backlog.
        public virtual bool DisableMouseWheelBackLog
        {
            get { return disableMouseWheelBackLog; }
            set { disableMouseWheelBackLog = value; }
        }

        GameObject messageWindow;
        TextMeshProUGUI nameText;
        TextMeshProUGUI messageText;
        GameObject backlog;
        GameObject backlogRow;
        GameObject selectionsRoot;
        readonly List<GameObject> selectionButtons = new List<GameObject>();
        AdvSelectionManager subscribedSelectionManager;
        bool selectionsDirty;
        int backlogShownCount = -1;
        int seenTextCount;
        int textShownFrame = -1;

        protected virtual void Awake()
        {
            EnsureUi();
            SubscribeSelection();
        }

        protected virtual void OnDestroy()
        {
            if (subscribedSelectionManager != null)
            {
                subscribedSelectionManager.OnBeginShow.RemoveListener(OnBeginShowSelection);
                subscribedSelectionManager = null;
            }
        }

        protected override void ChangeStatus(UiStatus newStatus)
        {
            base.ChangeStatus(newStatus);
            backlogShownCount = -1;
            RefreshUi();
        }

        protected virtual void Update()
        {
            EnsureUi();
            SubscribeSelection();
            if (Engine != null && Engine.Page != null && Engine.Page.TextCount != seenTextCount)
            {
                seenTextCount = Engine.Page.TextCount;
                textShownFrame = Time.frameCount;
            }
            HandleInput();
            RefreshUi();
        }

        void HandleInput()
        {
            switch (Status)
            {
                case UiStatus.Backlog:
                    if (InputUtil.IsInputGuiClose() || WheelDelta() < 0)
                    {
                        Status = UiStatus.Default;
                    }
                    break;
                case UiStatus.HideMessageWindow:
                    if (IsKeyAdvance() || InputUtil.IsInputGuiClose())
                    {
                        Status = UiStatus.Default;
                    }
                    break;
                default:
                    float wheel = WheelDelta();
                    if (wheel > 0 && !DisableMouseWheelBackLog && InputUtil.EnableInput)
                    {
                        Status = UiStatus.Backlog;
                    }
                    else if ((IsKeyAdvance() && textShownFrame != Time.frameCount) || (wheel < 0 && Engine != null && Engine.Config.IsMouseWheelSendMessage))
                    {
                        OnInputSendMessage();
                    }
                    break;
            }
        }

        // Mouse wheel this frame: up (> 0) opens the backlog, down (< 0) advances or closes the backlog.
        static float WheelDelta()
        {
            Mouse mouse = Mouse.current;
            return mouse != null ? mouse.scroll.ReadValue().y : 0;
        }

        static bool IsKeyAdvance()
        {
            Keyboard keyboard = Keyboard.current;
            if (keyboard == null)
            {
                return false;
            }
            return keyboard.enterKey.wasPressedThisFrame || keyboard.spaceKey.wasPressedThisFrame;
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (Status == UiStatus.HideMessageWindow)
            {
                Status = UiStatus.Default;
                return;
            }
            if (Status == UiStatus.Default)
            {
                OnInputSendMessage();
            }
        }

        // The player asks for the next text (click on the message window, Enter, Space).
        public virtual void OnInputSendMessage()
        {
            if (!InputUtil.EnableInput || Status != UiStatus.Default)
            {
                return;
            }
            AdvEngine advEngine = Engine;
            if (advEngine == null || advEngine.Page == null)
            {
                return;
            }
            if (advEngine.SelectionManager != null && advEngine.SelectionManager.IsWaitInput)
            {
                return;
            }
            advEngine.Page.InputSendMessage();
        }

        // Choose the index-th shown choice (0-based).
        public virtual void Select(int index)
        {
            AdvSelectionManager manager = Engine != null ? Engine.SelectionManager : null;
            if (manager == null || index < 0 || index >= manager.Selections.Count)
            {
                return;
            }
            AdvSelection selection = manager.Selections[index];
            ClearSelectionButtons();
            manager.Select(selection);
        }

        void SubscribeSelection()
        {
            AdvEngine advEngine = Engine;
            AdvSelectionManager manager = advEngine != null ? advEngine.SelectionManager : null;
            if (manager == null || manager == subscribedSelectionManager)
            {
                return;
            }
            if (subscribedSelectionManager != null)
            {
                subscribedSelectionManager.OnBeginShow.RemoveListener(OnBeginShowSelection);
            }
            subscribedSelectionManager = manager;
            manager.OnBeginShow.AddListener(OnBeginShowSelection);
        }

        // Build the buttons on the next Update, after every listener (e.g. a shuffle) has reordered the list.
        void OnBeginShowSelection(AdvSelectionManager manager)
        {
            selectionsDirty = true;
        }

        void RefreshUi()
        {
            if (messageWindow == null)
            {
                return;
            }
            AdvEngine advEngine = Engine;
            AdvPage page = advEngine != null ? advEngine.Page : null;
            string text = page != null ? page.Text : "";
            // The window closes when the scenario ends or pauses (the game's screens take over, e.g. after ReturnScript).
            bool playing = advEngine != null && !advEngine.ScenarioPlayer.IsEndScenario && !advEngine.ScenarioPlayer.IsPausing;
            bool showWindow = Status == UiStatus.Default && playing && !string.IsNullOrEmpty(text);
            if (messageWindow.activeSelf != showWindow)
            {
                messageWindow.SetActive(showWindow);
            }
            nameText.text = page != null ? page.NameText ?? "" : "";
            messageText.text = text ?? "";

            bool showBacklog = Status == UiStatus.Backlog;
            if (backlog.activeSelf != showBacklog)
            {
                backlog.SetActive(showBacklog);
            }
            if (showBacklog)
            {
                RefreshBacklog();
            }

            RefreshSelections();
        }

        void RefreshBacklog()
        {
            AdvBacklogManager manager = Engine != null ? Engine.BacklogManager : null;
            int count = manager != null ? manager.Backlogs.Count : 0;
            if (count == backlogShownCount)
            {
                return;
            }
            backlogShownCount = count;
            DestroyChildren(backlog.transform);
            for (int i = 0; i < count; i++)
            {
                AdvBacklog entry = manager.Backlogs[i];
                string name = entry.MainCharacterNameText;
                string line = string.IsNullOrEmpty(name) ? entry.Text : name + ": " + entry.Text;
                if (backlogRow == null)
                {
                    CreateText("BacklogItem" + (i + 1), backlog.transform, line);
                    continue;
                }
                GameObject go = Instantiate(backlogRow, backlog.transform);
                go.name = "BacklogItem" + (i + 1);
                go.GetComponentInChildren<TextMeshProUGUI>(true).text = line;
                go.SetActive(true);
            }
        }

        void RefreshSelections()
        {
            AdvSelectionManager manager = Engine != null ? Engine.SelectionManager : null;
            bool waiting = manager != null && manager.IsWaitInput && manager.Selections.Count > 0;
            if (!waiting)
            {
                selectionsDirty = false;
                if (selectionButtons.Count > 0)
                {
                    ClearSelectionButtons();
                }
                return;
            }
            if (!selectionsDirty && selectionButtons.Count == manager.Selections.Count)
            {
                return;
            }
            selectionsDirty = false;
            ClearSelectionButtons();
            for (int i = 0; i < manager.Selections.Count; i++)
            {
                int index = i;
                GameObject go = new GameObject("Selection" + (i + 1));
                go.transform.SetParent(selectionsRoot.transform, false);
                Button button = go.AddComponent<Button>();
                CreateText("Text", go.transform, manager.Selections[i].Text);
                button.onClick.AddListener(() => Select(index));
                selectionButtons.Add(go);
            }
        }

        void ClearSelectionButtons()
        {
            foreach (GameObject go in selectionButtons)
            {
                if (go != null)
                {
                    go.transform.SetParent(null, false);
                    Destroy(go);
                }
            }
            selectionButtons.Clear();
        }

        void EnsureUi()
        {
            if (messageWindow != null)
            {
                return;
            }
            messageWindow = FindOrCreateChild(transform, "MessageWindow");
            if (messageWindow.GetComponent<AdvUguiMessageWindow>() == null)
            {
                messageWindow.AddComponent<AdvUguiMessageWindow>();
            }
            messageWindow.GetComponent<AdvUguiMessageWindow>().manager = this;
            nameText = FindOrCreateText(messageWindow.transform, "Name");
            messageText = FindOrCreateText(messageWindow.transform, "Text");
            messageWindow.SetActive(false);

            backlog = FindOrCreateChild(transform, "Backlog");
            if (backlog.GetComponent<AdvUguiBacklog>() == null)
            {
                backlog.AddComponent<AdvUguiBacklog>();
            }
            backlog.GetComponent<AdvUguiBacklog>().manager = this;
            backlog.SetActive(false);
            Transform row = backlog.transform.Find("BacklogItem");
            if (row != null)
            {
                backlogRow = row.gameObject;
                row.SetParent(transform, false);
            }

            selectionsRoot = FindOrCreateChild(transform, "Selections");
        }

        static GameObject FindOrCreateChild(Transform parent, string name)
        {
            Transform child = parent.Find(name);
            if (child != null)
            {
                return child.gameObject;
            }
            GameObject go = new GameObject(name);
            go.transform.SetParent(parent, false);
            return go;
        }

        static TextMeshProUGUI FindOrCreateText(Transform parent, string name)
        {
            GameObject go = FindOrCreateChild(parent, name);
            TextMeshProUGUI text = go.GetComponent<TextMeshProUGUI>();
            return text != null ? text : go.AddComponent<TextMeshProUGUI>();
        }

        static TextMeshProUGUI CreateText(string name, Transform parent, string str)
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(parent, false);
            TextMeshProUGUI text = go.AddComponent<TextMeshProUGUI>();
            text.text = str ?? "";
            return text;
        }

        static void DestroyChildren(Transform parent)
        {
            var children = new List<GameObject>();
            for (int i = 0; i < parent.childCount; i++)
            {
                children.Add(parent.GetChild(i).gameObject);
            }
            foreach (GameObject child in children)
            {
                child.transform.SetParent(null, false);
                Destroy(child);
            }
        }

        internal void OnClickBacklog()
        {
            if (Status == UiStatus.Backlog)
            {
                Status = UiStatus.Default;
            }
        }
    }

    // Stand-in for Utage's AdvUguiMessageWindow: the message window; a click on it advances the text.
    public class AdvUguiMessageWindow : MonoBehaviour, IPointerClickHandler
    {
        internal AdvUguiManager manager;

        public void OnPointerClick(PointerEventData eventData)
        {
            AdvUguiManager target = manager != null ? manager : GetComponentInParent<AdvUguiManager>();
            if (target != null)
            {
                target.OnInputSendMessage();
            }
        }
    }

    // Stand-in for Utage's AdvUguiBacklogManager: the backlog panel; a click on it closes it.
    public class AdvUguiBacklog : MonoBehaviour, IPointerClickHandler
    {
        internal AdvUguiManager manager;

        public void OnPointerClick(PointerEventData eventData)
        {
            AdvUguiManager target = manager != null ? manager : GetComponentInParent<AdvUguiManager>();
            if (target != null)
            {
                target.OnClickBacklog();
            }
        }
    }
}
