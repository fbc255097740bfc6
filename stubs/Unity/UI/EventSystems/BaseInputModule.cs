// Stand-in for Unity's UnityEngine.EventSystems input modules (BaseInputModule, PointerInputModule, StandaloneInputModule) and BaseRaycaster: headless, no device polling here.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    [RequireComponent(typeof(EventSystem))]
    public abstract class BaseInputModule : UIBehaviour
    {
        private AxisEventData m_AxisEventData;
        private EventSystem m_EventSystem;
        private BaseEventData m_BaseEventData;

        protected EventSystem eventSystem
        {
            get
            {
                if (m_EventSystem == null)
                {
                    m_EventSystem = GetComponent<EventSystem>();
                }
                return m_EventSystem;
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            m_EventSystem = GetComponent<EventSystem>();
            if (eventSystem != null)
            {
                eventSystem.UpdateModules();
            }
        }

        protected override void OnDisable()
        {
            if (eventSystem != null)
            {
                eventSystem.UpdateModules();
            }
            base.OnDisable();
        }

        public abstract void Process();

        protected static MoveDirection DetermineMoveDirection(float x, float y, float deadZone)
        {
            if (x * x + y * y < deadZone * deadZone)
            {
                return MoveDirection.None;
            }
            if (System.Math.Abs(x) > System.Math.Abs(y))
            {
                return x > 0 ? MoveDirection.Right : MoveDirection.Left;
            }
            return y > 0 ? MoveDirection.Up : MoveDirection.Down;
        }

        protected virtual AxisEventData GetAxisEventData(float x, float y, float moveDeadZone)
        {
            if (m_AxisEventData == null)
            {
                m_AxisEventData = new AxisEventData(eventSystem);
            }
            m_AxisEventData.Reset();
            m_AxisEventData.moveVector = new Vector2(x, y);
            m_AxisEventData.moveDir = DetermineMoveDirection(x, y, moveDeadZone);
            return m_AxisEventData;
        }

        protected virtual BaseEventData GetBaseEventData()
        {
            if (m_BaseEventData == null)
            {
                m_BaseEventData = new BaseEventData(eventSystem);
            }
            m_BaseEventData.Reset();
            return m_BaseEventData;
        }

        public virtual bool ShouldActivateModule()
        {
            return enabled && gameObject.activeInHierarchy;
        }

        public virtual void DeactivateModule()
        {
        }

        public virtual void ActivateModule()
        {
        }

        public virtual void UpdateModule()
        {
        }

        public virtual bool IsModuleSupported()
        {
            return true;
        }
    }

    /// <summary>
    /// Unlike Unity's BaseRaycaster, this one has no Raycast method and does not register itself on
    /// enable.
    /// </summary>
    public abstract class BaseRaycaster : UIBehaviour
    {
        public abstract Camera eventCamera { get; }

        /// <summary>
        /// Unity's version also appends the sort and render order priorities.
        /// </summary>
        public override string ToString()
        {
            return "Name: " + gameObject + "\neventCamera: " + eventCamera;
        }
    }
}
