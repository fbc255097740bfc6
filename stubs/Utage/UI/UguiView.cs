// Stand-in for Utage's UguiView: open/close a UI view (activate, run its ITransitions, SendMessage OnOpen/OnClose).
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Utage
{
    public class UguiView : MonoBehaviour
    {
        public enum Status
        {
            None,
            Opening,
            Opened,
            Closing,
            Closed,
        }

        // A field (not a property): the game reads and clears it by reflection.
        protected UguiView prevView;

        protected Status status = Status.None;

        CanvasGroup canvasGroup;
        Coroutine coOpening;
        Coroutine coClosing;

        public CanvasGroup CanvasGroup
        {
            get
            {
                if (canvasGroup == null)
                {
                    canvasGroup = GetComponent<CanvasGroup>();
                    if (canvasGroup == null)
                    {
                        canvasGroup = gameObject.AddComponent<CanvasGroup>();
                    }
                }
                return canvasGroup;
            }
        }

        public virtual void Open()
        {
            Open(prevView);
        }

        public virtual void Open(UguiView prevView)
        {
            if (status == Status.Closing)
            {
                CancelClosing();
            }
            this.prevView = prevView;
            status = Status.Opening;
            gameObject.SetActive(true);
            gameObject.SendMessage("OnOpen", SendMessageOptions.DontRequireReceiver);
            if (coOpening != null)
            {
                StopCoroutine(coOpening);
            }
            if (!gameObject.activeInHierarchy)
            {
                EndOpen();
                return;
            }
            List<ITransition> transitions = Transitions();
            foreach (ITransition transition in transitions)
            {
                transition.Open();
            }
            if (AnyPlaying(transitions))
            {
                coOpening = StartCoroutine(CoOpening(transitions));
            }
            else
            {
                EndOpen();
            }
        }

        public virtual void Close()
        {
            if (!gameObject.activeSelf)
            {
                status = Status.Closed;
                return;
            }
            if (status == Status.Closing)
            {
                return;
            }
            if (coOpening != null)
            {
                StopCoroutine(coOpening);
                coOpening = null;
            }
            status = Status.Closing;
            gameObject.SendMessage("OnClose", SendMessageOptions.DontRequireReceiver);
            if (!gameObject.activeInHierarchy)
            {
                EndClose();
                return;
            }
            List<ITransition> transitions = Transitions();
            foreach (ITransition transition in transitions)
            {
                transition.Close();
            }
            if (AnyPlaying(transitions))
            {
                coClosing = StartCoroutine(CoClosing(transitions));
            }
            else
            {
                EndClose();
            }
        }

        public virtual void Back()
        {
            Close();
            if (prevView != null)
            {
                prevView.Open();
            }
        }

        public virtual void OnTapBack()
        {
            Back();
        }

        protected virtual void CancelClosing()
        {
            if (coClosing != null)
            {
                StopCoroutine(coClosing);
                coClosing = null;
            }
            foreach (ITransition transition in Transitions())
            {
                transition.CancelClosing();
            }
            status = Status.Opened;
        }

        protected virtual void EndOpen()
        {
            coOpening = null;
            status = Status.Opened;
        }

        protected virtual void EndClose()
        {
            coClosing = null;
            status = Status.Closed;
            gameObject.SetActive(false);
        }

        IEnumerator CoOpening(List<ITransition> transitions)
        {
            while (AnyPlaying(transitions))
            {
                yield return null;
            }
            EndOpen();
        }

        IEnumerator CoClosing(List<ITransition> transitions)
        {
            while (AnyPlaying(transitions))
            {
                yield return null;
            }
            EndClose();
        }

        List<ITransition> Transitions()
        {
            return new List<ITransition>(GetComponents<ITransition>());
        }

        static bool AnyPlaying(List<ITransition> transitions)
        {
            foreach (ITransition transition in transitions)
            {
                if (transition != null && transition.IsPlaying)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
