// Stand-in for Unity's UnityEngine.Events (UnityEvent, UnityEvent<T0..T3>, UnityAction): listeners really add, remove and invoke.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    /// <summary>Base of all UnityEvents: holds the runtime listeners as delegates (no persistent listeners).</summary>
    [Serializable]
    public abstract class UnityEventBase
    {
        private readonly List<Delegate> m_Listeners = new List<Delegate>();

        protected UnityEventBase()
        {
        }

        protected void AddDelegate(Delegate d)
        {
            if (d != null)
            {
                m_Listeners.Add(d);
            }
        }

        protected void RemoveDelegate(Delegate d)
        {
            if (d == null)
            {
                return;
            }
            // Remove every call to the same target and method, as Unity does.
            m_Listeners.RemoveAll(x => x.Equals(d));
        }

        /// <summary>Snapshot of the listeners: changes made while invoking take effect on the next Invoke.</summary>
        protected Delegate[] GetInvokeList()
        {
            return m_Listeners.ToArray();
        }

        public void RemoveAllListeners()
        {
            m_Listeners.Clear();
        }

        public override string ToString()
        {
            return base.ToString() + " " + GetType().FullName;
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public UnityEvent()
        {
        }

        public void AddListener(UnityAction call)
        {
            AddDelegate(call);
        }

        public void RemoveListener(UnityAction call)
        {
            RemoveDelegate(call);
        }

        public void Invoke()
        {
            foreach (Delegate d in GetInvokeList())
            {
                ((UnityAction)d)();
            }
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public UnityEvent()
        {
        }

        public void AddListener(UnityAction<T0> call)
        {
            AddDelegate(call);
        }

        public void RemoveListener(UnityAction<T0> call)
        {
            RemoveDelegate(call);
        }

        public void Invoke(T0 arg0)
        {
            foreach (Delegate d in GetInvokeList())
            {
                ((UnityAction<T0>)d)(arg0);
            }
        }
    }
}
