// Stand-in for Unity's UnityEngine.GameObject: components, hierarchy-aware active state, tags, SendMessage.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public enum SendMessageOptions
    {
        RequireReceiver = 0,
        DontRequireReceiver = 1,
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal bool m_ActiveSelf = true;
        private RectTransform m_Transform;
        private string m_Tag = "Untagged";

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, true)
        {
        }

        public GameObject(string name, params Type[] components) : this(name, true)
        {
            if (components != null)
            {
                foreach (Type t in components)
                {
                    if (t != null && !typeof(Transform).IsAssignableFrom(t))
                    {
                        AddComponent(t);
                    }
                }
            }
        }

        internal GameObject(string name, bool register)
        {
            StubRuntime.EnsureInstalled();
            this.name = name;
            // Every object gets a RectTransform here, so GetComponent<RectTransform>() succeeds
            // even on objects that would have a plain Transform in Unity.
            m_Transform = new RectTransform();
            m_Transform.m_GameObject = this;
            m_Components.Add(m_Transform);
            if (register)
            {
                StubRuntime.Register(this);
            }
        }

        public Transform transform
        {
            get { return m_Transform; }
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        public bool activeSelf
        {
            get { return m_ActiveSelf; }
        }

        public bool activeInHierarchy
        {
            get
            {
                if (m_Destroyed || !m_ActiveSelf)
                {
                    return false;
                }
                Transform p = m_Transform.m_Parent;
                while (p != null)
                {
                    if (!p.m_GameObject.m_ActiveSelf)
                    {
                        return false;
                    }
                    p = p.m_Parent;
                }
                return true;
            }
        }

        public bool isStatic { get; set; }

        public string tag
        {
            get { return m_Tag; }
            // Any string is stored here, and null or "" becomes "Untagged". Unity instead throws
            // when the assigned tag is not defined in the tag manager.
            set { m_Tag = string.IsNullOrEmpty(value) ? "Untagged" : value; }
        }

        /// <summary>
        /// The stub accepts any int for the layer. Unity accepts only 0 to 31 and logs an error for
        /// other values.
        /// </summary>
        public int layer { get; set; }

        public bool CompareTag(string tag)
        {
            return m_Tag == tag;
        }

        public void SetActive(bool value)
        {
            if (m_Destroyed || m_ActiveSelf == value)
            {
                return;
            }
            m_ActiveSelf = value;
            StubRuntime.RefreshHierarchy(this);
        }

        // ---------------------------------------------------------------- components

        public Component AddComponent(Type componentType)
        {
            return StubRuntime.AddComponent(this, componentType);
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)StubRuntime.AddComponent(this, typeof(T));
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in m_Components)
            {
                if (!c.m_Destroyed && type.IsInstanceOfType(c))
                {
                    return c;
                }
            }
            return null;
        }

        public T GetComponent<T>()
        {
            Component c = GetComponent(typeof(T));
            if (c == null)
            {
                return default(T);
            }
            return (T)(object)c;
        }

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null && !(component is Object o && o == null);
        }

        public T[] GetComponents<T>()
        {
            List<T> result = new List<T>();
            GetComponents(result);
            return result.ToArray();
        }

        public void GetComponents<T>(List<T> results)
        {
            results.Clear();
            foreach (Component c in m_Components)
            {
                if (!c.m_Destroyed && c is T t)
                {
                    results.Add(t);
                }
            }
        }

        internal void CollectComponents(Type type, List<Component> result)
        {
            foreach (Component c in m_Components)
            {
                if (!c.m_Destroyed && type.IsInstanceOfType(c))
                {
                    result.Add(c);
                }
            }
        }

        public Component GetComponentInChildren(Type type, bool includeInactive)
        {
            return FindInChildren(this, type, includeInactive);
        }

        private static Component FindInChildren(GameObject go, Type type, bool includeInactive)
        {
            if (!includeInactive && !go.activeInHierarchy)
            {
                return null;
            }
            Component c = go.GetComponent(type);
            if (c != null)
            {
                return c;
            }
            foreach (Transform child in go.m_Transform.m_Children)
            {
                c = FindInChildren(child.m_GameObject, type, includeInactive);
                if (c != null)
                {
                    return c;
                }
            }
            return null;
        }

        public T GetComponentInChildren<T>()
        {
            return GetComponentInChildren<T>(false);
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            Component c = GetComponentInChildren(typeof(T), includeInactive);
            return c == null ? default(T) : (T)(object)c;
        }

        public Component[] GetComponentsInChildren(Type type, bool includeInactive)
        {
            List<Component> result = new List<Component>();
            CollectInChildren(this, type, includeInactive, result);
            return result.ToArray();
        }

        internal static void CollectInChildren(GameObject go, Type type, bool includeInactive, List<Component> result)
        {
            if (!includeInactive && !go.activeInHierarchy)
            {
                return;
            }
            go.CollectComponents(type, result);
            foreach (Transform child in go.m_Transform.m_Children.ToArray())
            {
                CollectInChildren(child.m_GameObject, type, includeInactive, result);
            }
        }

        public T[] GetComponentsInChildren<T>()
        {
            return GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> result = new List<T>();
            GetComponentsInChildren(includeInactive, result);
            return result.ToArray();
        }

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            List<Component> tmp = new List<Component>();
            CollectInChildren(this, typeof(T), includeInactive, tmp);
            foreach (Component c in tmp)
            {
                results.Add((T)(object)c);
            }
        }

        public Component GetComponentInParent(Type type, bool includeInactive)
        {
            Transform t = m_Transform;
            while (t != null)
            {
                GameObject go = t.m_GameObject;
                if (includeInactive || go.activeInHierarchy)
                {
                    Component c = go.GetComponent(type);
                    if (c != null)
                    {
                        return c;
                    }
                }
                t = t.m_Parent;
            }
            return null;
        }

        public T GetComponentInParent<T>()
        {
            return GetComponentInParent<T>(false);
        }

        public T GetComponentInParent<T>(bool includeInactive)
        {
            Component c = GetComponentInParent(typeof(T), includeInactive);
            return c == null ? default(T) : (T)(object)c;
        }

        public Component[] GetComponentsInParent(Type type, bool includeInactive)
        {
            List<Component> result = new List<Component>();
            Transform t = m_Transform;
            while (t != null)
            {
                GameObject go = t.m_GameObject;
                if (includeInactive || go.activeInHierarchy)
                {
                    go.CollectComponents(type, result);
                }
                t = t.m_Parent;
            }
            return result.ToArray();
        }

        public T[] GetComponentsInParent<T>(bool includeInactive)
        {
            Component[] cs = GetComponentsInParent(typeof(T), includeInactive);
            T[] result = new T[cs.Length];
            for (int i = 0; i < cs.Length; i++)
            {
                result[i] = (T)(object)cs[i];
            }
            return result;
        }

        public void SendMessage(string methodName, SendMessageOptions options)
        {
            SendMessage(methodName, null, options);
        }

        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool received = StubRuntime.SendMessageTo(this, methodName, value);
            if (!received && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
            }
        }
    }
}
