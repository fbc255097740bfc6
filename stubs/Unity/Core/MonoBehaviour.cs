// Stand-in for Unity's UnityEngine.MonoBehaviour: coroutines, Invoke timers; lifecycle messages are called by StubRuntime.
using System;
using System.Collections;
using System.Reflection;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null)
            {
                throw new NullReferenceException("routine is null");
            }
            return StartCoroutineInternal(routine, null);
        }

        private Coroutine StartCoroutineInternal(IEnumerator routine, string methodName)
        {
            if (m_Destroyed || m_GameObject == null || !m_GameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            Coroutine co = new Coroutine(this, routine, methodName);
            CoroutineScheduler.Start(co);
            return co;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null)
            {
                CoroutineScheduler.StopWhere(c => ReferenceEquals(c, routine));
            }
        }

        public void Invoke(string methodName, float time)
        {
            StubRuntime.AddInvoke(this, methodName, time, -1f);
        }

        public void CancelInvoke(string methodName)
        {
            StubRuntime.CancelInvoke(this, methodName);
        }
    }
}
