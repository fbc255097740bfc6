// Stand-in for Unity's UnityEngine.EventSystems input modules (BaseInputModule, PointerInputModule, StandaloneInputModule) and BaseRaycaster: headless, no device polling here.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    [RequireComponent(typeof(EventSystem))]
    public abstract class BaseInputModule : UIBehaviour
    {
        protected List<RaycastResult> m_RaycastResultCache = new List<RaycastResult>();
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

        protected static RaycastResult FindFirstRaycast(List<RaycastResult> candidates)
        {
            for (int i = 0; i < candidates.Count; ++i)
            {
                if (candidates[i].gameObject == null)
                {
                    continue;
                }
                return candidates[i];
            }
            return new RaycastResult();
        }

        protected static MoveDirection DetermineMoveDirection(float x, float y)
        {
            return DetermineMoveDirection(x, y, 0.6f);
        }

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

        public virtual bool IsPointerOverGameObject(int pointerId)
        {
            return false;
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

        public virtual int ConvertUIToolkitPointerId(PointerEventData sourcePointerData)
        {
            return sourcePointerData.pointerId;
        }
    }

    public abstract class PointerInputModule : BaseInputModule
    {
        public const int kMouseLeftId = -1;
        public const int kMouseRightId = -2;
        public const int kMouseMiddleId = -3;
        public const int kFakeTouchesId = -4;

        protected Dictionary<int, PointerEventData> m_PointerData = new Dictionary<int, PointerEventData>();

        protected bool GetPointerData(int id, out PointerEventData data, bool create)
        {
            if (!m_PointerData.TryGetValue(id, out data) && create)
            {
                data = new PointerEventData(eventSystem) { pointerId = id };
                m_PointerData.Add(id, data);
                return true;
            }
            return false;
        }

        protected void RemovePointerData(PointerEventData data)
        {
            m_PointerData.Remove(data.pointerId);
        }

        protected PointerEventData GetLastPointerEventData(int id)
        {
            PointerEventData data;
            GetPointerData(id, out data, false);
            return data;
        }

        public override bool IsPointerOverGameObject(int pointerId)
        {
            PointerEventData last = GetLastPointerEventData(pointerId);
            return last != null && last.pointerEnter != null;
        }

        protected void DeselectIfSelectionChanged(GameObject currentOverGo, BaseEventData pointerEvent)
        {
            GameObject selectHandlerGO = ExecuteEvents.GetEventHandler<ISelectHandler>(currentOverGo);
            if (selectHandlerGO != eventSystem.currentSelectedGameObject)
            {
                eventSystem.SetSelectedGameObject(null, pointerEvent);
            }
        }
    }

    /// <summary>Legacy-input module: headless, it sends nothing by itself.</summary>
    public class StandaloneInputModule : PointerInputModule
    {
        public string horizontalAxis { get; set; } = "Horizontal";

        public string verticalAxis { get; set; } = "Vertical";

        public string submitButton { get; set; } = "Submit";

        public string cancelButton { get; set; } = "Cancel";

        public float inputActionsPerSecond { get; set; } = 10;

        public float repeatDelay { get; set; } = 0.5f;

        public bool forceModuleActive { get; set; }

        public override void Process()
        {
        }
    }

    public abstract class BaseRaycaster : UIBehaviour
    {
        public abstract Camera eventCamera { get; }

        public virtual int sortOrderPriority => int.MinValue;

        public virtual int renderOrderPriority => int.MinValue;

        public BaseRaycaster rootRaycaster => this;

        public abstract void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList);

        public override string ToString()
        {
            return "Name: " + gameObject + "\neventCamera: " + eventCamera;
        }
    }
}
