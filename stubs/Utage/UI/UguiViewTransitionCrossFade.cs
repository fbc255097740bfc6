// Stand-in for Utage's UguiViewTransitionCrossFade: an ITransition that fades the view's CanvasGroup over `time` seconds.
using System.Collections;
using UnityEngine;

namespace Utage
{
    public class UguiViewTransitionCrossFade : MonoBehaviour, ITransition
    {
        [SerializeField]
        public float time = 0.2f;

        bool isPlaying;
        Coroutine running;

        public bool IsPlaying => isPlaying;

        CanvasGroup Group
        {
            get
            {
                UguiView view = GetComponent<UguiView>();
                if (view != null)
                {
                    return view.CanvasGroup;
                }
                CanvasGroup group = GetComponent<CanvasGroup>();
                return group != null ? group : gameObject.AddComponent<CanvasGroup>();
            }
        }

        public void Open()
        {
            Play(0, 1);
        }

        public void Close()
        {
            Play(1, 0);
        }

        public void CancelClosing()
        {
            Stop();
            Group.alpha = 1;
        }

        void Play(float from, float to)
        {
            Stop();
            if (time <= 0 || !gameObject.activeInHierarchy)
            {
                Group.alpha = to;
                return;
            }
            isPlaying = true;
            running = StartCoroutine(CoFade(from, to));
        }

        void Stop()
        {
            if (running != null)
            {
                StopCoroutine(running);
                running = null;
            }
            isPlaying = false;
        }

        IEnumerator CoFade(float from, float to)
        {
            CanvasGroup group = Group;
            float elapsed = 0;
            while (elapsed < time)
            {
                group.alpha = Mathf.Lerp(from, to, elapsed / time);
                elapsed += Time.deltaTime;
                yield return null;
            }
            group.alpha = to;
            isPlaying = false;
            running = null;
        }
    }
}
