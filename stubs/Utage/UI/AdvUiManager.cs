// Stand-in for Utage's AdvUiManager: the ADV UI root; its status (default, backlog, message window hidden) and change event.
using UnityEngine;
using UnityEngine.Events;
using UtageExtensions;

namespace Utage
{
    public class AdvUiManager : MonoBehaviour
    {
        public enum UiStatus
        {
            Default,
            Backlog,
            HideMessageWindow,
        }

        [SerializeField]
        protected AdvEngine engine;

        public AdvEngine Engine => this.GetAdvEngineCacheFindIfMissing(ref engine);

        public UnityEvent OnChangeStatus = new UnityEvent();

        UiStatus status = UiStatus.Default;

        public UiStatus Status
        {
            get { return status; }
            set { ChangeStatus(value); }
        }

        protected virtual void ChangeStatus(UiStatus newStatus)
        {
            if (status == newStatus)
            {
                return;
            }
            status = newStatus;
            OnChangeStatus.Invoke();
        }

        // Show the ADV UI (message window etc.) in its default status.
        public virtual void Open()
        {
            gameObject.SetActive(true);
            Status = UiStatus.Default;
        }

        public virtual void Close()
        {
            gameObject.SetActive(false);
        }
    }
}
