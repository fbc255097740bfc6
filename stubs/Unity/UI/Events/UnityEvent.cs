// Stand-in for Unity's UnityEngine.Events (UnityEvent, UnityEvent<T0..T3>, UnityAction): listeners really add, remove and invoke.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);
    public delegate void UnityAction<T0, T1, T2, T3>(T0 arg0, T1 arg1, T2 arg2, T3 arg3);

    public enum UnityEventCallState
    {
        Off = 0,
        EditorAndRuntime = 1,
        RuntimeOnly = 2
    }

    public enum PersistentListenerMode
    {
        EventDefined,
        Void,
        Object,
        Int,
        Float,
        String,
        Bool
    }

    /// <summary>Base of all UnityEvents: holds the runtime listeners as delegates (no persistent listeners).</summary>
    [Serializable]
    public abstract class UnityEventBase
    {
        private readonly List<Delegate> m_Listeners = new List<Delegate>();

        protected UnityEventBase()
        {
        }

        internal int ListenerCount => m_Listeners.Count;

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

        public int GetPersistentEventCount()
        {
            return 0;
        }

        public Object GetPersistentTarget(int index)
        {
            return null;
        }

        public string GetPersistentMethodName(int index)
        {
            return string.Empty;
        }

        public void SetPersistentListenerState(int index, UnityEventCallState state)
        {
        }

        public UnityEventCallState GetPersistentListenerState(int index)
        {
            return UnityEventCallState.RuntimeOnly;
        }

        public static MethodInfo GetValidMethodInfo(object obj, string functionName, Type[] argumentTypes)
        {
            if (obj == null)
            {
                return null;
            }
            Type type = obj.GetType();
            while (type != null && type != typeof(object))
            {
                MethodInfo m = type.GetMethod(functionName, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, null, argumentTypes, null);
                if (m != null)
                {
                    return m;
                }
                type = type.BaseType;
            }
            return null;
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

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public UnityEvent()
        {
        }

        public void AddListener(UnityAction<T0, T1> call)
        {
            AddDelegate(call);
        }

        public void RemoveListener(UnityAction<T0, T1> call)
        {
            RemoveDelegate(call);
        }

        public void Invoke(T0 arg0, T1 arg1)
        {
            foreach (Delegate d in GetInvokeList())
            {
                ((UnityAction<T0, T1>)d)(arg0, arg1);
            }
        }
    }

    [Serializable]
    public class UnityEvent<T0, T1, T2> : UnityEventBase
    {
        public UnityEvent()
        {
        }

        public void AddListener(UnityAction<T0, T1, T2> call)
        {
            AddDelegate(call);
        }

        public void RemoveListener(UnityAction<T0, T1, T2> call)
        {
            RemoveDelegate(call);
        }

        public void Invoke(T0 arg0, T1 arg1, T2 arg2)
        {
            foreach (Delegate d in GetInvokeList())
            {
                ((UnityAction<T0, T1, T2>)d)(arg0, arg1, arg2);
            }
        }
    }

    [Serializable]
    public class UnityEvent<T0, T1, T2, T3> : UnityEventBase
    {
        public UnityEvent()
        {
        }

        public void AddListener(UnityAction<T0, T1, T2, T3> call)
        {
            AddDelegate(call);
        }

        public void RemoveListener(UnityAction<T0, T1, T2, T3> call)
        {
            RemoveDelegate(call);
        }

        public void Invoke(T0 arg0, T1 arg1, T2 arg2, T3 arg3)
        {
            foreach (Delegate d in GetInvokeList())
            {
                ((UnityAction<T0, T1, T2, T3>)d)(arg0, arg1, arg2, arg3);
            }
        }
    }
}
