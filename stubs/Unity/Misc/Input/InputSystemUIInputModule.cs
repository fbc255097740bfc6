// Stand-in for the Input System's UnityEngine.InputSystem.UI.InputSystemUIInputModule: settings kept; sends Submit/Cancel/Move from key and pad input to the selected object (pointer events come from the host).
using UnityEngine.EventSystems;

namespace UnityEngine.InputSystem.UI
{
    /// <summary>
    /// On the first Process call with an EventSystem present, it builds and enables default Submit,
    /// Cancel and Navigate actions, which stand in for any unset reference. Each call then sends a
    /// move event, then submit or else cancel, to the selected object.
    /// </summary>
    public class InputSystemUIInputModule : BaseInputModule
    {
        private InputAction m_DefaultSubmit;
        private InputAction m_DefaultCancel;
        private InputAction m_DefaultMove;

        public InputActionReference move { get; set; }

        public InputActionReference submit { get; set; }

        public InputActionReference cancel { get; set; }

        private void EnsureDefaults()
        {
            if (m_DefaultSubmit != null)
            {
                return;
            }
            m_DefaultSubmit = new InputAction("Submit", InputActionType.Button);
            m_DefaultSubmit.AddBinding("*/{Submit}");
            m_DefaultCancel = new InputAction("Cancel", InputActionType.Button);
            m_DefaultCancel.AddBinding("*/{Cancel}");
            m_DefaultMove = new InputAction("Navigate", InputActionType.PassThrough);
            m_DefaultMove.AddBinding("<Gamepad>/leftStick");
            m_DefaultMove.AddBinding("<Gamepad>/dpad");
            m_DefaultMove.AddCompositeBinding("2DVector")
                .With("Up", "<Keyboard>/upArrow").With("Down", "<Keyboard>/downArrow")
                .With("Left", "<Keyboard>/leftArrow").With("Right", "<Keyboard>/rightArrow");
            m_DefaultMove.AddCompositeBinding("2DVector")
                .With("Up", "<Keyboard>/w").With("Down", "<Keyboard>/s")
                .With("Left", "<Keyboard>/a").With("Right", "<Keyboard>/d");
            m_DefaultSubmit.Enable();
            m_DefaultCancel.Enable();
            m_DefaultMove.Enable();
        }

        private InputAction Resolve(InputActionReference reference, InputAction fallback)
        {
            InputAction action = reference != null ? reference.action : null;
            return action ?? fallback;
        }

        public override void Process()
        {
            EventSystem es = eventSystem;
            if (es == null)
            {
                return;
            }
            EnsureDefaults();
            GameObject selected = es.currentSelectedGameObject;
            if (selected == null)
            {
                return;
            }
            InputAction moveAction = Resolve(move, m_DefaultMove);
            // Moves are sent only on the frame the action is pressed, so a held direction gives
            // one event, unlike the Input System's module, which repeats after moveRepeatDelay.
            if (moveAction.WasPressedThisFrame())
            {
                Vector2 v = moveAction.ReadValue<Vector2>();
                AxisEventData axis = GetAxisEventData(v.x, v.y, 0.6f);
                if (axis.moveDir != MoveDirection.None)
                {
                    ExecuteEvents.Execute(selected, axis, ExecuteEvents.moveHandler);
                }
            }
            selected = es.currentSelectedGameObject;
            if (selected == null)
            {
                return;
            }
            if (Resolve(submit, m_DefaultSubmit).WasPressedThisFrame())
            {
                ExecuteEvents.Execute(selected, GetBaseEventData(), ExecuteEvents.submitHandler);
            }
            else if (Resolve(cancel, m_DefaultCancel).WasPressedThisFrame())
            {
                ExecuteEvents.Execute(selected, GetBaseEventData(), ExecuteEvents.cancelHandler);
            }
        }

        protected override void OnDestroy()
        {
            m_DefaultSubmit?.Disable();
            m_DefaultCancel?.Disable();
            m_DefaultMove?.Disable();
            base.OnDestroy();
        }
    }
}
