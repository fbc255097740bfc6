// Stand-in for Utage's AdvPage: the text page on show (speaker, text, label), skip rule and the advance entry point.
using UnityEngine;

namespace Utage
{
    public class AdvPage : MonoBehaviour
    {
        AdvEngine engine;

        public AdvEngine Engine
        {
            get
            {
                if (engine == null)
                {
                    engine = GetComponent<AdvEngine>();
                }
                if (engine == null)
                {
                    engine = FindFirstObjectByType<AdvEngine>(FindObjectsInactive.Include);
                }
                return engine;
            }
            internal set { engine = value; }
        }

        // The label being played ("" when no scenario plays).
        public string ScenarioLabel { get; private set; } = "";

        // Speaker name of the text (Arg1 of the text row), "" for narration.
        public string NameText { get; private set; } = "";

        // The text on show, tags included ("" when none).
        public string Text { get; private set; } = "";

        // The text without tags.
        public string TextNoneMeta { get { return new TextData(Text).NoneMetaString; } }

        // A text is on show (set when a text row is reached, cleared when it is advanced or the scenario ends).
        public bool IsShowingText { get; private set; }

        // The page on show has been read before.
        public bool IsReadPage { get; private set; }

        // Counts the texts shown so far (UI can poll it to notice a new text).
        public int TextCount { get; private set; }

        // Skip allowed: always when no text is on show; otherwise when the text was read or unread skip is on.
        public bool EnableSkip()
        {
            if (!IsShowingText)
            {
                return true;
            }
            return IsReadPage || Engine.Config.IsSkipUnread;
        }

        // Advances the text (message window click, Enter/Space/pad South). True if it advanced.
        public bool Next()
        {
            return Engine.ScenarioPlayer.Advance();
        }

        // Utage name of the same action.
        public void InputSendMessage()
        {
            Next();
        }

        internal void BeginLabel(string label)
        {
            ScenarioLabel = label ?? "";
        }

        internal void SetText(string name, string text, bool isRead)
        {
            NameText = name ?? "";
            Text = text ?? "";
            IsReadPage = isRead;
            IsShowingText = true;
            TextCount++;
        }

        internal void EndText()
        {
            IsShowingText = false;
        }

        internal void Clear()
        {
            ScenarioLabel = "";
            NameText = "";
            Text = "";
            IsShowingText = false;
            IsReadPage = false;
        }
    }
}
