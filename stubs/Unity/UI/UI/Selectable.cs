// Stand-in for Unity's UnityEngine.UI.Selectable: interactable state (with CanvasGroups), selection through EventSystem, navigation (selectables at one place, for want of layout, in hierarchy order), state transitions; no rendering.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [DisallowMultipleComponent]
    public class Selectable : UIBehaviour, IMoveHandler, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
    {
        /// <summary>
        /// Unity's enum also has Animation, which drives Animator triggers; this stub offers only
        /// these three modes.
        /// </summary>
        public enum Transition
        {
            None,
            ColorTint,
            SpriteSwap
        }

        protected enum SelectionState
        {
            Normal,
            Highlighted,
            Pressed,
            Selected,
            Disabled
        }

        protected static Selectable[] s_Selectables = new Selectable[10];
        protected static int s_SelectableCount;

        private Navigation m_Navigation = Navigation.defaultNavigation;
        private Transition m_Transition = Transition.ColorTint;
        private ColorBlock m_Colors = ColorBlock.defaultColorBlock;
        private SpriteState m_SpriteState;
        private bool m_Interactable = true;
        private Graphic m_TargetGraphic;

        public Selectable()
        {
        }

        // Drops destroyed entries (a reset runtime may destroy objects without OnDisable).
        private static void Compact()
        {
            int write = 0;
            for (int read = 0; read < s_SelectableCount; read++)
            {
                Selectable s = s_Selectables[read];
                if (s != null)
                {
                    s_Selectables[write++] = s;
                }
            }
            for (int i = write; i < s_SelectableCount; i++)
            {
                s_Selectables[i] = null;
            }
            s_SelectableCount = write;
        }

        public Navigation navigation
        {
            get { return m_Navigation; }
            set { m_Navigation = value; }
        }

        public Transition transition
        {
            get { return m_Transition; }
            set { m_Transition = value; }
        }

        public ColorBlock colors
        {
            get { return m_Colors; }
            set { m_Colors = value; }
        }

        public SpriteState spriteState
        {
            get { return m_SpriteState; }
            set { m_SpriteState = value; }
        }

        public Graphic targetGraphic
        {
            get { return m_TargetGraphic; }
            set { m_TargetGraphic = value; }
        }

        public Image image
        {
            get { return m_TargetGraphic as Image; }
            set { m_TargetGraphic = value; }
        }

        public bool interactable
        {
            get { return m_Interactable; }
            set
            {
                if (m_Interactable == value)
                {
                    return;
                }
                m_Interactable = value;
                if (!m_Interactable && EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject)
                {
                    EventSystem.current.SetSelectedGameObject(null);
                }
                OnSetProperty();
            }
        }

        private bool isPointerInside { get; set; }

        private bool isPointerDown { get; set; }

        private bool hasSelection { get; set; }

        protected override void Awake()
        {
            if (m_TargetGraphic == null)
            {
                m_TargetGraphic = GetComponent<Graphic>();
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (Array.IndexOf(s_Selectables, this, 0, s_SelectableCount) >= 0)
            {
                return;
            }

            if (s_SelectableCount == s_Selectables.Length)
            {
                var temp = new Selectable[s_Selectables.Length * 2];
                Array.Copy(s_Selectables, temp, s_Selectables.Length);
                s_Selectables = temp;
            }
            if (EventSystem.current && EventSystem.current.currentSelectedGameObject == gameObject)
            {
                hasSelection = true;
            }
            s_Selectables[s_SelectableCount] = this;
            s_SelectableCount++;
            isPointerDown = false;
            DoStateTransition(currentSelectionState, true);
        }

        protected override void OnDisable()
        {
            int index = Array.IndexOf(s_Selectables, this, 0, s_SelectableCount);
            if (index >= 0)
            {
                s_SelectableCount--;
                s_Selectables[index] = s_Selectables[s_SelectableCount];
                s_Selectables[s_SelectableCount] = null;
            }
            InstantClearState();
            base.OnDisable();
        }

        /// <summary>Interactable itself and not blocked by a non-interactable CanvasGroup above it.</summary>
        public virtual bool IsInteractable()
        {
            return m_Interactable && GroupsAllowInteraction();
        }

        /// <summary>
        /// Unity keeps this result in a field that it refreshes when a canvas group changes, while
        /// this stub walks the parents on every call, so a group change takes effect at once.
        /// </summary>
        private bool GroupsAllowInteraction()
        {
            Transform t = transform;
            while (t != null)
            {
                bool shouldBreak = false;
                foreach (CanvasGroup group in t.GetComponents<CanvasGroup>())
                {
                    if (group.enabled && !group.interactable)
                    {
                        return false;
                    }
                    if (group.ignoreParentGroups)
                    {
                        shouldBreak = true;
                    }
                }
                if (shouldBreak)
                {
                    break;
                }
                t = t.parent;
            }
            return true;
        }

        private void OnSetProperty()
        {
            DoStateTransition(currentSelectionState, false);
        }

        protected SelectionState currentSelectionState
        {
            get
            {
                if (!IsInteractable())
                {
                    return SelectionState.Disabled;
                }
                // Nothing in this class sets isPointerDown or isPointerInside to true; only the
                // clears and OnPointerExit write them, and always to false. So Pressed and
                // Highlighted never result here, unlike Unity, where pointer down and pointer
                // enter set them.
                if (isPointerDown)
                {
                    return SelectionState.Pressed;
                }
                if (hasSelection)
                {
                    return SelectionState.Selected;
                }
                if (isPointerInside)
                {
                    return SelectionState.Highlighted;
                }
                return SelectionState.Normal;
            }
        }

        /// <summary>
        /// Unity also puts the tint back to white for ColorTint and resets the triggers for
        /// Animation; this stub only clears the override sprite.
        /// </summary>
        protected virtual void InstantClearState()
        {
            isPointerInside = false;
            isPointerDown = false;
            hasSelection = false;
            if (m_Transition == Transition.SpriteSwap)
            {
                DoSpriteSwap(null);
            }
        }

        /// <summary>Headless transition: the sprite swap is applied to the Image; colour and animation are not drawn.</summary>
        protected virtual void DoStateTransition(SelectionState state, bool instant)
        {
            if (!gameObject.activeInHierarchy)
            {
                return;
            }
            if (m_Transition != Transition.SpriteSwap)
            {
                return;
            }
            Sprite transitionSprite;
            switch (state)
            {
                case SelectionState.Highlighted:
                    transitionSprite = m_SpriteState.highlightedSprite;
                    break;
                case SelectionState.Pressed:
                    transitionSprite = m_SpriteState.pressedSprite;
                    break;
                case SelectionState.Selected:
                    transitionSprite = m_SpriteState.selectedSprite;
                    break;
                case SelectionState.Disabled:
                    transitionSprite = m_SpriteState.disabledSprite;
                    break;
                default:
                    transitionSprite = null;
                    break;
            }
            DoSpriteSwap(transitionSprite);
        }

        private void DoSpriteSwap(Sprite newSprite)
        {
            if (image == null)
            {
                return;
            }
            image.overrideSprite = newSprite;
        }

        public virtual Selectable FindSelectable(Vector3 dir)
        {
            dir = dir.normalized;
            // Unity measures from the point on this RectTransform's edge that faces the direction,
            // and to the centre of each candidate's rect. This stub uses transform.position for
            // both, so rect size and pivot play no part.
            Vector3 pos = transform.position;
            float maxScore = float.NegativeInfinity;
            float maxFurthestScore = float.NegativeInfinity;
            bool wantsWrapAround = navigation.wrapAround && (m_Navigation.mode == Navigation.Mode.Vertical || m_Navigation.mode == Navigation.Mode.Horizontal);
            Selectable bestPick = null;
            Selectable bestFurthestPick = null;
            Selectable columnPick = null;

            Compact();
            for (int i = 0; i < s_SelectableCount; ++i)
            {
                Selectable sel = s_Selectables[i];
                if (sel == this || sel == null)
                {
                    continue;
                }
                if (!sel.IsInteractable() || sel.navigation.mode == Navigation.Mode.None)
                {
                    continue;
                }
                Vector3 myVector = sel.transform.position - pos;
                // No layout is computed here: selectables at one place stand as a column in hierarchy order, so down
                // finds the next of them and up the one before.
                if (myVector.sqrMagnitude < 1e-6f)
                {
                    int side = System.Math.Sign(CompareOrder(sel.transform, transform));
                    if (dir.y != 0 && side == (dir.y < 0 ? 1 : -1) && (columnPick == null || CompareOrder(sel.transform, columnPick.transform) * side < 0))
                    {
                        columnPick = sel;
                    }
                    continue;
                }
                float dot = Vector3.Dot(dir, myVector);
                float score;
                if (wantsWrapAround && dot < 0)
                {
                    score = -dot * myVector.sqrMagnitude;
                    if (score > maxFurthestScore)
                    {
                        maxFurthestScore = score;
                        bestFurthestPick = sel;
                    }
                    continue;
                }
                if (dot <= 0)
                {
                    continue;
                }
                score = dot / myVector.sqrMagnitude;
                if (score > maxScore)
                {
                    maxScore = score;
                    bestPick = sel;
                }
            }
            if (columnPick != null)
            {
                return columnPick;
            }
            if (wantsWrapAround && bestPick == null)
            {
                return bestFurthestPick;
            }
            return bestPick;
        }

        // Hierarchy order: negative if a comes before b (roots in the order they were made).
        private static int CompareOrder(Transform a, Transform b)
        {
            List<Transform> pa = PathOf(a);
            List<Transform> pb = PathOf(b);
            for (int i = 0; i < pa.Count && i < pb.Count; i++)
            {
                if (pa[i] != pb[i])
                {
                    return i == 0 ? pa[0].GetInstanceID().CompareTo(pb[0].GetInstanceID())
                        : pa[i - 1].m_Children.IndexOf(pa[i]).CompareTo(pa[i - 1].m_Children.IndexOf(pb[i]));
                }
            }
            return pa.Count.CompareTo(pb.Count);
        }

        private static List<Transform> PathOf(Transform t)
        {
            List<Transform> path = new List<Transform>();
            for (; t != null; t = t.parent)
            {
                path.Insert(0, t);
            }
            return path;
        }

        public virtual Selectable FindSelectableOnLeft()
        {
            if (m_Navigation.mode == Navigation.Mode.Explicit)
            {
                return m_Navigation.selectOnLeft;
            }
            if ((m_Navigation.mode & Navigation.Mode.Horizontal) != 0)
            {
                // Unity first rotates the direction by transform.rotation, here and in the other
                // three lookups; this stub uses the world axis as is, so a rotated selectable
                // still navigates along world left.
                return FindSelectable(Vector3.left);
            }
            return null;
        }

        public virtual Selectable FindSelectableOnRight()
        {
            if (m_Navigation.mode == Navigation.Mode.Explicit)
            {
                return m_Navigation.selectOnRight;
            }
            if ((m_Navigation.mode & Navigation.Mode.Horizontal) != 0)
            {
                return FindSelectable(Vector3.right);
            }
            return null;
        }

        public virtual Selectable FindSelectableOnUp()
        {
            if (m_Navigation.mode == Navigation.Mode.Explicit)
            {
                return m_Navigation.selectOnUp;
            }
            if ((m_Navigation.mode & Navigation.Mode.Vertical) != 0)
            {
                return FindSelectable(Vector3.up);
            }
            return null;
        }

        public virtual Selectable FindSelectableOnDown()
        {
            if (m_Navigation.mode == Navigation.Mode.Explicit)
            {
                return m_Navigation.selectOnDown;
            }
            if ((m_Navigation.mode & Navigation.Mode.Vertical) != 0)
            {
                return FindSelectable(Vector3.down);
            }
            return null;
        }

        private void Navigate(AxisEventData eventData, Selectable sel)
        {
            if (sel != null && sel.IsActive())
            {
                eventData.selectedObject = sel.gameObject;
            }
        }

        public virtual void OnMove(AxisEventData eventData)
        {
            switch (eventData.moveDir)
            {
                case MoveDirection.Right:
                    Navigate(eventData, FindSelectableOnRight());
                    break;
                case MoveDirection.Up:
                    Navigate(eventData, FindSelectableOnUp());
                    break;
                case MoveDirection.Left:
                    Navigate(eventData, FindSelectableOnLeft());
                    break;
                case MoveDirection.Down:
                    Navigate(eventData, FindSelectableOnDown());
                    break;
            }
        }

        private void EvaluateAndTransitionToSelectionState()
        {
            if (!IsActive() || !IsInteractable())
            {
                return;
            }
            DoStateTransition(currentSelectionState, false);
        }

        public virtual void OnPointerExit(PointerEventData eventData)
        {
            isPointerInside = false;
            EvaluateAndTransitionToSelectionState();
        }

        public virtual void OnSelect(BaseEventData eventData)
        {
            hasSelection = true;
            EvaluateAndTransitionToSelectionState();
        }

        public virtual void OnDeselect(BaseEventData eventData)
        {
            hasSelection = false;
            EvaluateAndTransitionToSelectionState();
        }

        /// <summary>Makes this the EventSystem's selected object (OnDeselect on the old one, OnSelect on this).</summary>
        public virtual void Select()
        {
            if (EventSystem.current == null || EventSystem.current.alreadySelecting)
            {
                return;
            }
            EventSystem.current.SetSelectedGameObject(gameObject);
        }
    }
}
