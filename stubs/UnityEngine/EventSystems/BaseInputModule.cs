// Stand-in for Unity's input modules: BaseInputModule, PointerInputModule and StandaloneInputModule.
namespace UnityEngine.EventSystems
{
    public abstract class BaseInputModule : UIBehaviour
    {
        private EventSystem m_EventSystem;
        private AxisEventData m_AxisEventData;
        private BaseEventData m_BaseEventData;

        /// <summary>The EventSystem on this GameObject.</summary>
        protected EventSystem eventSystem
        {
            get
            {
                if (m_EventSystem == null)
                    m_EventSystem = GetComponent<EventSystem>();
                return m_EventSystem;
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            m_EventSystem = GetComponent<EventSystem>();
        }

        public abstract void Process();

        public virtual void UpdateModule() { }
        public virtual void ActivateModule() { }
        public virtual void DeactivateModule() { }
        public virtual bool IsModuleSupported() { return true; }
        public virtual bool ShouldActivateModule() { return enabled && gameObject.activeInHierarchy; }

        protected static MoveDirection DetermineMoveDirection(float x, float y, float deadZone)
        {
            if (new Vector2(x, y).sqrMagnitude < deadZone * deadZone)
                return MoveDirection.None;
            if (Mathf.Abs(x) > Mathf.Abs(y))
                return x > 0 ? MoveDirection.Right : MoveDirection.Left;
            return y > 0 ? MoveDirection.Up : MoveDirection.Down;
        }

        /// <summary>A reused move event for (x, y); its direction is None inside the dead zone.</summary>
        protected virtual AxisEventData GetAxisEventData(float x, float y, float moveDeadZone)
        {
            if (m_AxisEventData == null)
                m_AxisEventData = new AxisEventData(eventSystem);
            m_AxisEventData.Reset();
            m_AxisEventData.moveVector = new Vector2(x, y);
            m_AxisEventData.moveDir = DetermineMoveDirection(x, y, moveDeadZone);
            return m_AxisEventData;
        }

        protected virtual BaseEventData GetBaseEventData()
        {
            if (m_BaseEventData == null)
                m_BaseEventData = new BaseEventData(eventSystem);
            m_BaseEventData.Reset();
            return m_BaseEventData;
        }
    }

    public abstract class PointerInputModule : BaseInputModule
    {
        /// <summary>Clears the event system's selection.</summary>
        protected void ClearSelection()
        {
            var baseEventData = GetBaseEventData();
            eventSystem.SetSelectedGameObject(null, baseEventData);
        }
    }

    public class StandaloneInputModule : PointerInputModule
    {
        /// <summary>
        /// These axis and button names are only kept for their properties and nothing here reads
        /// input through them, unlike Unity, which samples them to send move, submit and cancel
        /// events.
        /// </summary>
        private string m_HorizontalAxis = "Horizontal";
        private string m_VerticalAxis = "Vertical";
        private string m_SubmitButton = "Submit";
        private string m_CancelButton = "Cancel";
        private bool m_ForceModuleActive;

        public string horizontalAxis { get { return m_HorizontalAxis; } set { m_HorizontalAxis = value; } }
        public string verticalAxis { get { return m_VerticalAxis; } set { m_VerticalAxis = value; } }
        public string submitButton { get { return m_SubmitButton; } set { m_SubmitButton = value; } }
        public string cancelButton { get { return m_CancelButton; } set { m_CancelButton = value; } }
        /// <summary>
        /// Nothing reads this flag. Unity's StandaloneInputModule uses it in ShouldActivateModule
        /// and IsModuleSupported, while here the module is always supported and activates whenever
        /// it is enabled on an active GameObject.
        /// </summary>
        public bool forceModuleActive { get { return m_ForceModuleActive; } set { m_ForceModuleActive = value; } }

        /// <summary>Selects the event system's current or else first selected object.</summary>
        public override void ActivateModule()
        {
            base.ActivateModule();
            var toSelect = eventSystem.currentSelectedGameObject;
            if (toSelect == null)
                toSelect = eventSystem.firstSelectedGameObject;
            eventSystem.SetSelectedGameObject(toSelect, GetBaseEventData());
        }

        public override void DeactivateModule()
        {
            base.DeactivateModule();
            ClearSelection();
        }

        // The game's module sends its own move, submit and cancel events; this one only updates the selection.
        public override void Process()
        {
            SendUpdateEventToSelectedObject();
        }

        /// <summary>Sends OnUpdateSelected to the selected object; true when the event was used.</summary>
        protected bool SendUpdateEventToSelectedObject()
        {
            if (eventSystem.currentSelectedGameObject == null)
                return false;
            var data = GetBaseEventData();
            ExecuteEvents.Execute(eventSystem.currentSelectedGameObject, data, ExecuteEvents.updateSelectedHandler);
            return data.used;
        }
    }
}
