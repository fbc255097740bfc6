// Stand-in for Utage's AdvScenarioPlayer: plays a label's rows in order (text, SendMessage, Param, Jump, Selection, EndScenario,
// BgEvent for a CG) and raises its events.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.Events;

namespace Utage
{
    [Serializable]
    public class AdvScenarioPlayerEvent : UnityEvent<AdvScenarioPlayer>
    {
    }

    public class AdvScenarioPlayer : MonoBehaviour
    {
        enum State
        {
            End,
            Playing,
            WaitText,
            WaitSelection,
        }

        // Receiver of the SendMessage command ("OnDoCommand"). When unset (or destroyed), the GameObject of the
        // first scene component with an OnDoCommand(AdvCommandSendMessage) method is used.
        public GameObject SendMessageTarget { get; set; }

        public AdvScenarioPlayerEvent OnEndScenario = new AdvScenarioPlayerEvent();
        public AdvScenarioPlayerEvent OnPauseScenario = new AdvScenarioPlayerEvent();
        public AdvScenarioPlayerEvent OnBeginScenario = new AdvScenarioPlayerEvent();

        // Max rows run in one frame before the player assumes an endless jump loop.
        public int MaxRowsPerFrame { get; set; } = 10000;

        AdvEngine engine;
        State state = State.End;
        bool isPausing;
        AdvScenarioLabelData currentLabel;
        int rowIndex;
        float autoTimer;
        bool advanceRequested;
        string currentTextKey;
        readonly List<AdvSelection> pendingSelections = new List<AdvSelection>();
        bool isUpdating;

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

        // True when no scenario plays (before the first start, after the end).
        public bool IsEndScenario { get { return state == State.End; } }

        // True after Pause() until the next start or jump.
        public bool IsPausing { get { return isPausing; } }

        // Waiting for the player to advance the text.
        public bool IsWaitInput { get { return state == State.WaitText && !isPausing; } }

        public string CurrentScenarioLabel { get { return currentLabel != null ? currentLabel.ScenarioLabel : ""; } }

        public static string NormalizeLabel(string label)
        {
            if (label == null)
            {
                return "";
            }
            label = label.Trim();
            while (label.StartsWith("*"))
            {
                label = label.Substring(1);
            }
            return label.Trim();
        }

        // Stops playing until the next JumpScenario/StartScenario. The scenario does not end.
        public void Pause()
        {
            if (state == State.End)
            {
                return;
            }
            isPausing = true;
            OnPauseScenario.Invoke(this);
        }

        // Advances the text the player waits on (message window click, Enter, Space, pad South).
        // The advance takes effect in the engine's next Update; a second call before that is ignored.
        // True if the request was taken.
        public bool Advance()
        {
            if (state != State.WaitText || isPausing || advanceRequested)
            {
                return false;
            }
            advanceRequested = true;
            return true;
        }

        // Starts playing the label (leaves any current scenario). A missing label logs an error and ends the scenario.
        internal void StartLabel(string label)
        {
            string key = NormalizeLabel(label);
            AdvScenarioLabelData data = Engine.DataManager.FindScenarioLabelData(key);
            isPausing = false;
            advanceRequested = false;
            ClearSelections();
            if (data == null)
            {
                Debug.LogError("[Utage] scenario label not found: *" + key);
                bool wasPlaying = state != State.End;
                EndInternal(true);
                if (!wasPlaying)
                {
                    OnEndScenario.Invoke(this);
                }
                return;
            }
            bool begin = state == State.End;
            currentLabel = data;
            rowIndex = 0;
            state = State.Playing;
            Engine.Page.BeginLabel(key);
            Engine.OnLabelStarted(key);
            if (begin)
            {
                OnBeginScenario.Invoke(this);
            }
        }

        // Ends the scenario now (raises OnEndScenario if one was playing).
        internal void EndScenario()
        {
            EndInternal(true);
        }

        // Stops without raising OnEndScenario (e.g. loading a save with no scenario running).
        internal void StopSilently()
        {
            EndInternal(false);
        }

        void EndInternal(bool raise)
        {
            bool wasPlaying = state != State.End;
            state = State.End;
            isPausing = false;
            currentLabel = null;
            rowIndex = 0;
            advanceRequested = false;
            ClearSelections();
            Engine.Page.Clear();
            if (wasPlaying && raise)
            {
                OnEndScenario.Invoke(this);
            }
        }

        void ClearSelections()
        {
            pendingSelections.Clear();
            AdvSelectionManager sm = Engine.SelectionManager;
            if (sm != null)
            {
                sm.ClearInternal();
            }
        }

        // Called by AdvEngine once a frame.
        internal void UpdateScenario()
        {
            if (isUpdating || state == State.End || isPausing)
            {
                return;
            }
            isUpdating = true;
            try
            {
                UpdateSub();
            }
            finally
            {
                isUpdating = false;
            }
        }

        void UpdateSub()
        {
            if (state == State.WaitText)
            {
                AdvConfig config = Engine.Config;
                bool go = advanceRequested;
                if (!go && config.IsSkip && Engine.Page.EnableSkip())
                {
                    go = true;
                }
                if (!go && config.IsAutoBrPage)
                {
                    autoTimer += Time.deltaTime;
                    if (autoTimer >= config.AutoPageWaitTime)
                    {
                        go = true;
                    }
                }
                if (!go)
                {
                    return;
                }
                advanceRequested = false;
                Engine.MarkRead(currentTextKey);
                Engine.Page.EndText();
                state = State.Playing;
            }
            if (state == State.WaitSelection)
            {
                AdvSelectionManager sm = Engine.SelectionManager;
                if (!sm.IsSelected)
                {
                    return;
                }
                AdvSelection selected = sm.Selected;
                sm.ClearInternal();
                state = State.Playing;
                if (!string.IsNullOrEmpty(selected.Exp))
                {
                    Engine.Param.CalcExpression(Engine.Param.CreateExpression(selected.Exp));
                }
                if (!string.IsNullOrEmpty(selected.JumpLabel))
                {
                    JumpInternal(selected.JumpLabel);
                }
            }

            int count = 0;
            while (state == State.Playing && !isPausing)
            {
                if (++count > MaxRowsPerFrame)
                {
                    Debug.LogError("[Utage] too many rows in one frame (endless jump loop?) at *" + CurrentScenarioLabel);
                    EndInternal(true);
                    return;
                }
                if (currentLabel == null || rowIndex >= currentLabel.Rows.Count)
                {
                    EndInternal(true);
                    return;
                }
                AdvScenarioRow row = currentLabel.Rows[rowIndex++];
                try
                {
                    DoRow(row);
                }
                catch (Exception e)
                {
                    Debug.LogError("[Utage] error in scenario row " + row + "\n" + e);
                }
            }
        }

        // Jumps inside the running scenario (no new autosave point: same as Utage's Jump command).
        void JumpInternal(string label)
        {
            string key = NormalizeLabel(label);
            AdvScenarioLabelData data = Engine.DataManager.FindScenarioLabelData(key);
            if (data == null)
            {
                Debug.LogError("[Utage] scenario label not found: *" + key);
                EndInternal(true);
                return;
            }
            currentLabel = data;
            rowIndex = 0;
            state = State.Playing;
            Engine.Page.BeginLabel(key);
        }

        void DoRow(AdvScenarioRow row)
        {
            if (row.IsText)
            {
                ShowText(row);
                return;
            }
            string cmd = row.Command;
            if (string.IsNullOrEmpty(cmd))
            {
                return;
            }
            if (row.IsCommand("SendMessage"))
            {
                DoSendMessage(row);
            }
            else if (row.IsCommand("Param"))
            {
                string exp = !string.IsNullOrEmpty(row.Arg1) ? row.Arg1 : row.Text;
                if (!string.IsNullOrEmpty(exp))
                {
                    Engine.Param.CalcExpression(Engine.Param.CreateExpression(exp));
                }
            }
            else if (row.IsCommand("Jump"))
            {
                if (string.IsNullOrEmpty(row.Arg2) || Engine.Param.CalcExpressionBoolean(row.Arg2))
                {
                    JumpInternal(row.Arg1);
                }
            }
            else if (row.IsCommand("Selection"))
            {
                AddSelection(row);
                AdvScenarioRow next = rowIndex < currentLabel.Rows.Count ? currentLabel.Rows[rowIndex] : null;
                if (next == null || !next.IsCommand("Selection"))
                {
                    ShowSelections();
                }
            }
            else if (row.IsCommand("EndScenario"))
            {
                EndInternal(true);
            }
            else if (row.IsCommand("Text"))
            {
                ShowText(row);
            }
            else if (row.IsCommand("BgEvent"))
            {
                // Nothing is drawn; the CG counts as seen.
                Engine.OnCgShown(row.Arg1);
            }
            else
            {
                // Utage's own player runs many more commands, such as Bg, Character and Wait; this
                // stub runs only the commands handled above and skips every other one with just
                // this warning.
                Debug.LogWarning("[Utage] unknown scenario command skipped: " + row);
            }
        }

        void ShowText(AdvScenarioRow row)
        {
            currentTextKey = row.SheetName + ":" + row.RowIndex;
            Engine.Page.SetText(row.Arg1, row.Text, Engine.IsRead(currentTextKey));
            Engine.BacklogManager.AddPage(row.Text, row.Arg1, CurrentScenarioLabel);
            state = State.WaitText;
            autoTimer = 0;
            advanceRequested = false;
        }

        void AddSelection(AdvScenarioRow row)
        {
            string cond = row.Arg2;
            if (!string.IsNullOrEmpty(cond) && !Engine.Param.CalcExpressionBoolean(cond))
            {
                return;
            }
            AdvSelection s = new AdvSelection
            {
                Text = row.Text,
                JumpLabel = NormalizeLabel(row.Arg1),
                Exp = row.Arg3,
                X = ParseFloat(row.Arg4),
                Y = ParseFloat(row.Arg5),
            };
            pendingSelections.Add(s);
        }

        static float? ParseFloat(string s)
        {
            float f;
            if (!string.IsNullOrEmpty(s) && float.TryParse(s, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out f))
            {
                return f;
            }
            return null;
        }

        void ShowSelections()
        {
            if (pendingSelections.Count == 0)
            {
                return;
            }
            List<AdvSelection> list = new List<AdvSelection>(pendingSelections);
            pendingSelections.Clear();
            if (Engine.Config.IsStopSkipInSelection)
            {
                Engine.Config.IsSkip = false;
            }
            state = State.WaitSelection;
            Engine.SelectionManager.ShowInternal(list);
        }

        void DoSendMessage(AdvScenarioRow row)
        {
            AdvCommandSendMessage command = new AdvCommandSendMessage(row);
            GameObject target = SendMessageTarget;
            if (target == null)
            {
                target = FindDefaultReceiver();
            }
            if (target == null)
            {
                Debug.LogError("[Utage] SendMessage has no receiver: " + command.Name);
                return;
            }
            target.SendMessage("OnDoCommand", command, SendMessageOptions.RequireReceiver);
        }

        // The GameObject of the first scene component that has OnDoCommand(AdvCommandSendMessage).
        GameObject FindDefaultReceiver()
        {
            MonoBehaviour[] all = FindObjectsByType<MonoBehaviour>(FindObjectsInactive.Include, FindObjectsSortMode.None);
            foreach (MonoBehaviour mb in all)
            {
                if (mb == null)
                {
                    continue;
                }
                for (Type t = mb.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    MethodInfo m = t.GetMethod("OnDoCommand", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                        null, new[] { typeof(AdvCommandSendMessage) }, null);
                    if (m != null)
                    {
                        SendMessageTarget = mb.gameObject;
                        return SendMessageTarget;
                    }
                }
            }
            return null;
        }
    }
}
