// Stand-in for Unity's UnityEngine.MonoBehaviour: coroutines, Invoke timers; lifecycle messages are called by StubRuntime.
using System;
using System.Collections;
using System.Reflection;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        public bool useGUILayout { get; set; } = true;

        public bool runInEditMode { get; set; }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null)
            {
                throw new NullReferenceException("routine is null");
            }
            return StartCoroutineInternal(routine, null);
        }

        public Coroutine StartCoroutine(string methodName)
        {
            return StartCoroutine(methodName, null);
        }

        public Coroutine StartCoroutine(string methodName, object value)
        {
            MethodInfo m = StubRuntime.FindMessageMethod(GetType(), methodName, value);
            if (m == null || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType))
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            object[] args = m.GetParameters().Length == 0 ? null : new object[] { value };
            IEnumerator routine = (IEnumerator)m.Invoke(this, args);
            return StartCoroutineInternal(routine, methodName);
        }

        [Obsolete("StartCoroutine_Auto has been deprecated. Use StartCoroutine instead")]
        public Coroutine StartCoroutine_Auto(IEnumerator routine)
        {
            return StartCoroutine(routine);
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

        public void StopCoroutine(IEnumerator routine)
        {
            if (routine == null)
            {
                return;
            }
            CoroutineScheduler.StopWhere(c => c.m_Owner == this && c.m_Root == routine);
        }

        public void StopCoroutine(string methodName)
        {
            CoroutineScheduler.StopWhere(c => c.m_Owner == this && c.m_MethodName == methodName);
        }

        public void StopAllCoroutines()
        {
            CoroutineScheduler.StopWhere(c => c.m_Owner == this);
        }

        public void Invoke(string methodName, float time)
        {
            StubRuntime.AddInvoke(this, methodName, time, -1f);
        }

        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            StubRuntime.AddInvoke(this, methodName, time, repeatRate);
        }

        public void CancelInvoke()
        {
            StubRuntime.CancelInvoke(this, null);
        }

        public void CancelInvoke(string methodName)
        {
            StubRuntime.CancelInvoke(this, methodName);
        }

        public bool IsInvoking()
        {
            return StubRuntime.IsInvoking(this, null);
        }

        public bool IsInvoking(string methodName)
        {
            return StubRuntime.IsInvoking(this, methodName);
        }

        public static void print(object message)
        {
            Debug.Log(message);
        }
    }
}
