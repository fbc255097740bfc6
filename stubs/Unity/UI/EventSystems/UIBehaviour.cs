// Stand-in for Unity's UnityEngine.EventSystems.UIBehaviour: base of the UI components, lifecycle hooks as virtuals.
namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake()
        {
        }

        protected virtual void OnEnable()
        {
        }

        protected virtual void Start()
        {
        }

        protected virtual void OnDisable()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        /// <summary>Active in hierarchy and enabled.</summary>
        public virtual bool IsActive()
        {
            return isActiveAndEnabled;
        }
    }
}
