// Stand-in for Utage's AdvBacklogManager / AdvBacklog: the log of the texts shown (the backlog view is the UI side's).
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace Utage
{
    public class AdvBacklog
    {
        public string Text { get; private set; }
        public string MainCharacterNameText { get; private set; }
        public string ScenarioLabel { get; private set; }

        public AdvBacklog(string text, string name, string label)
        {
            Text = text ?? "";
            MainCharacterNameText = name ?? "";
            ScenarioLabel = label ?? "";
        }

        public override string ToString()
        {
            return string.IsNullOrEmpty(MainCharacterNameText) ? Text : MainCharacterNameText + ": " + Text;
        }
    }

    public class AdvBacklogManager : MonoBehaviour
    {
        [SerializeField]
        int maxLog = 100;

        public UnityEvent OnAddData = new UnityEvent();

        readonly List<AdvBacklog> backlogs = new List<AdvBacklog>();

        // Oldest first.
        public List<AdvBacklog> Backlogs { get { return backlogs; } }

        public void AddPage(string text, string name, string label)
        {
            backlogs.Add(new AdvBacklog(text, name, label));
            while (backlogs.Count > maxLog)
            {
                backlogs.RemoveAt(0);
            }
            OnAddData.Invoke();
        }

        public void Clear()
        {
            backlogs.Clear();
        }
    }
}
