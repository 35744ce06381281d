// Stand-in for Unity's EventSystem: holds the UI selection and, each frame, updates its input modules and lets the active one process.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        static EventSystem()
        {
            Engine.WorldReset += () => current = null;
        }

        /// <summary>The event system the UI talks to: the last one enabled, unless set.</summary>
        public static EventSystem current { get; set; }

        private GameObject m_FirstSelected;

        private GameObject m_CurrentSelected;
        private BaseInputModule m_CurrentInputModule;
        private bool m_SelectionGuard;

        public GameObject firstSelectedGameObject { get { return m_FirstSelected; } set { m_FirstSelected = value; } }
        public GameObject currentSelectedGameObject { get { return m_CurrentSelected; } }

        /// <summary>True while SetSelectedGameObject is sending its deselect and select events.</summary>
        public bool alreadySelecting { get { return m_SelectionGuard; } }

        protected override void OnEnable()
        {
            base.OnEnable();
            current = this;
        }

        protected override void OnDisable()
        {
            if (m_CurrentInputModule != null)
            {
                m_CurrentInputModule.DeactivateModule();
                m_CurrentInputModule = null;
            }
            if (current == this)
                current = null;
            base.OnDisable();
        }

        public void SetSelectedGameObject(GameObject selected)
        {
            SetSelectedGameObject(selected, new BaseEventData(this));
        }

        /// <summary>Sends OnDeselect to the old selection, then selects and sends OnSelect to the new one.</summary>
        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (m_SelectionGuard)
            {
                Debug.LogError("Attempting to select " + selected + " while already selecting an object.");
                return;
            }
            m_SelectionGuard = true;
            if (selected == m_CurrentSelected)
            {
                m_SelectionGuard = false;
                return;
            }
            ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.deselectHandler);
            m_CurrentSelected = selected;
            ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.selectHandler);
            m_SelectionGuard = false;
        }

        // The enabled input modules on this GameObject.
        private List<BaseInputModule> Modules()
        {
            var modules = new List<BaseInputModule>();
            foreach (var module in GetComponents<BaseInputModule>())
            {
                if (module.IsActive())
                    modules.Add(module);
            }
            return modules;
        }

        private void ChangeEventModule(BaseInputModule module)
        {
            if (m_CurrentInputModule == module)
                return;
            if (m_CurrentInputModule != null)
                m_CurrentInputModule.DeactivateModule();
            if (module != null)
                module.ActivateModule();
            m_CurrentInputModule = module;
        }

        /// <summary>Each frame: UpdateModule on every enabled module, then Process on the active one.</summary>
        protected virtual void Update()
        {
            var modules = Modules();
            foreach (var module in modules)
                module.UpdateModule();

            BaseInputModule next = null;
            foreach (var module in modules)
            {
                if (module.IsModuleSupported() && module.ShouldActivateModule())
                {
                    next = module;
                    break;
                }
            }
            if (next == null && m_CurrentInputModule != null && modules.Contains(m_CurrentInputModule))
                next = m_CurrentInputModule;
            if (next == null)
                next = modules.Find(m => m.IsModuleSupported());
            ChangeEventModule(next);

            if (m_CurrentInputModule != null)
                m_CurrentInputModule.Process();
        }
    }
}
