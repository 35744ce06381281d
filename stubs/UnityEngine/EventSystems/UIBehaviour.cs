// Stand-in for Unity's UIBehaviour: the MonoBehaviour base of the UI and event-system components, with the virtual messages they override.
namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void Start() { }
        protected virtual void OnDisable() { }
        protected virtual void OnDestroy() { }

        /// <summary>True while the component is enabled on an active GameObject.</summary>
        public virtual bool IsActive() { return isActiveAndEnabled; }
    }
}
