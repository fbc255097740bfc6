// Stand-in for Utage's AdvSelectionManager / AdvSelection: the choices of the scenario, their events, and the choosing.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace Utage
{
    // One choice.
    public class AdvSelection
    {
        public string Text { get; set; } = "";

        // Label jumped to when chosen (without '*'); empty = go on with the next row.
        public string JumpLabel { get; set; } = "";

        // Expression run when chosen (Selection Arg3), may be empty.
        public string Exp { get; set; } = "";

        // Position given in the sheet (Arg4, Arg5), null when not given.
        public float? X { get; set; }
        public float? Y { get; set; }

        public override string ToString()
        {
            return Text + " -> *" + JumpLabel;
        }
    }

    [Serializable]
    public class SelectionEvent : UnityEvent<AdvSelectionManager>
    {
    }

    public class AdvSelectionManager : MonoBehaviour
    {
        // Raised before the choices are shown: listeners may reorder Selections in place.
        public SelectionEvent OnBeginShow = new SelectionEvent();
        public SelectionEvent OnSelected = new SelectionEvent();
        public SelectionEvent OnClear = new SelectionEvent();

        readonly List<AdvSelection> selections = new List<AdvSelection>();
        readonly List<AdvSelection> spriteSelections = new List<AdvSelection>();

        // The text choices on show (in display order).
        public List<AdvSelection> Selections { get { return selections; } }

        // Sprite/button choices (the sheets here give none).
        public List<AdvSelection> SpriteSelections { get { return spriteSelections; } }

        public bool IsShowing { get; private set; }

        // Choices are on show and none is chosen yet.
        public bool IsWaitInput { get { return IsShowing && Selected == null; } }

        public AdvSelection Selected { get; private set; }

        public bool IsSelected { get { return Selected != null; } }

        public bool Select(AdvSelection selection)
        {
            if (!IsWaitInput || selection == null || (!selections.Contains(selection) && !spriteSelections.Contains(selection)))
            {
                Debug.LogWarning("[Utage] Select ignored: no choice waiting or unknown choice");
                return false;
            }
            Selected = selection;
            OnSelected.Invoke(this);
            return true;
        }

        internal void ShowInternal(List<AdvSelection> list)
        {
            selections.Clear();
            spriteSelections.Clear();
            selections.AddRange(list);
            Selected = null;
            IsShowing = true;
            OnBeginShow.Invoke(this);
        }

        internal void ClearInternal()
        {
            bool had = IsShowing || selections.Count > 0;
            selections.Clear();
            spriteSelections.Clear();
            Selected = null;
            IsShowing = false;
            if (had)
            {
                OnClear.Invoke(this);
            }
        }
    }
}
