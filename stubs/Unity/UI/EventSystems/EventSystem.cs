// Stand-in for Unity's UnityEngine.EventSystems.EventSystem: current system, selection with select/deselect events, input module ticking; no raycasting geometry.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> m_EventSystems = new List<EventSystem>();

        private readonly List<BaseInputModule> m_SystemInputModules = new List<BaseInputModule>();
        private BaseInputModule m_CurrentInputModule;
        private GameObject m_CurrentSelected;
        private bool m_SelectionGuard;
        private BaseEventData m_DummyData;

        public GameObject m_FirstSelected;
        private bool m_sendNavigationEvents = true;

        public EventSystem()
        {
        }

        /// <summary>The first enabled EventSystem; setting it moves that system to the front.</summary>
        public static EventSystem current
        {
            get
            {
                // Pruning destroyed systems here goes beyond Unity, whose getter only returns the
                // first registered system.
                m_EventSystems.RemoveAll(x => x == null);
                return m_EventSystems.Count > 0 ? m_EventSystems[0] : null;
            }
            set
            {
                int index = m_EventSystems.IndexOf(value);
                if (index >= 0)
                {
                    m_EventSystems.RemoveAt(index);
                    m_EventSystems.Insert(0, value);
                }
            }
        }

        public bool sendNavigationEvents
        {
            get { return m_sendNavigationEvents; }
            set { m_sendNavigationEvents = value; }
        }

        public GameObject currentSelectedGameObject
        {
            get
            {
                // A destroyed selection reads as null.
                if (m_CurrentSelected == null)
                {
                    return null;
                }
                return m_CurrentSelected;
            }
        }

        public bool alreadySelecting => m_SelectionGuard;

        private BaseEventData baseEventDataCache
        {
            get
            {
                if (m_DummyData == null)
                {
                    m_DummyData = new BaseEventData(this);
                }
                return m_DummyData;
            }
        }

        public void UpdateModules()
        {
            m_SystemInputModules.Clear();
            m_SystemInputModules.AddRange(GetComponents<BaseInputModule>());
            m_SystemInputModules.RemoveAll(m => m == null || !m.IsActive());
        }

        /// <summary>Deselects the current object (OnDeselect), selects the new one (OnSelect).</summary>
        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (m_SelectionGuard)
            {
                Debug.LogError("Attempting to select " + selected + "while already selecting an object.");
                return;
            }
            m_SelectionGuard = true;
            try
            {
                if (selected == m_CurrentSelected)
                {
                    return;
                }
                if (m_CurrentSelected != null)
                {
                    ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.deselectHandler);
                }
                m_CurrentSelected = selected;
                if (m_CurrentSelected != null)
                {
                    ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.selectHandler);
                }
            }
            finally
            {
                m_SelectionGuard = false;
            }
        }

        public void SetSelectedGameObject(GameObject selected)
        {
            SetSelectedGameObject(selected, baseEventDataCache);
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (!m_EventSystems.Contains(this))
            {
                m_EventSystems.Add(this);
            }
        }

        protected override void OnDisable()
        {
            if (m_CurrentInputModule != null)
            {
                m_CurrentInputModule.DeactivateModule();
                m_CurrentInputModule = null;
            }
            m_EventSystems.Remove(this);
            base.OnDisable();
        }

        protected override void Start()
        {
            base.Start();
            if (m_CurrentSelected == null && m_FirstSelected != null)
            {
                SetSelectedGameObject(m_FirstSelected);
            }
        }

        private void TickModules()
        {
            for (int i = 0; i < m_SystemInputModules.Count; i++)
            {
                if (m_SystemInputModules[i] != null)
                {
                    m_SystemInputModules[i].UpdateModule();
                }
            }
        }

        /// <summary>Each frame: picks the first supported, active input module and lets it process input.</summary>
        protected virtual void Update()
        {
            if (current != this)
            {
                return;
            }
            // This stub rescans the input modules every frame, unlike Unity, which refreshes the
            // list when an input module is enabled or disabled and only ticks the modules here.
            UpdateModules();
            TickModules();

            bool changedModule = false;
            for (int i = 0; i < m_SystemInputModules.Count; i++)
            {
                BaseInputModule module = m_SystemInputModules[i];
                if (module.IsModuleSupported() && module.ShouldActivateModule())
                {
                    if (m_CurrentInputModule != module)
                    {
                        ChangeEventModule(module);
                        changedModule = true;
                    }
                    break;
                }
            }

            if (m_CurrentInputModule == null)
            {
                for (int i = 0; i < m_SystemInputModules.Count; i++)
                {
                    BaseInputModule module = m_SystemInputModules[i];
                    if (module.IsModuleSupported())
                    {
                        ChangeEventModule(module);
                        changedModule = true;
                        break;
                    }
                }
            }

            if (!changedModule && m_CurrentInputModule != null)
            {
                m_CurrentInputModule.Process();
            }
        }

        private void ChangeEventModule(BaseInputModule module)
        {
            if (m_CurrentInputModule == module)
            {
                return;
            }
            if (m_CurrentInputModule != null)
            {
                m_CurrentInputModule.DeactivateModule();
            }
            if (module != null)
            {
                module.ActivateModule();
            }
            m_CurrentInputModule = module;
        }

        public override string ToString()
        {
            // Only the selection is reported, whereas Unity's version also appends the current
            // input module's description, or a note that there is none.
            return "<b>Selected:</b>" + currentSelectedGameObject;
        }
    }
}
