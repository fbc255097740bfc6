// Stand-in for Unity's UnityEngine.Transform: parent/children hierarchy with local/world position, rotation and scale.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Transform m_Parent;
        internal readonly List<Transform> m_Children = new List<Transform>();
        internal Vector3 m_LocalPosition = Vector3.zero;
        internal Quaternion m_LocalRotation = Quaternion.identity;
        internal Vector3 m_LocalScale = Vector3.one;

        internal Transform()
        {
        }

        public bool hasChanged { get; set; }

        // ---------------------------------------------------------------- hierarchy

        public Transform parent
        {
            get { return m_Parent; }
            set { SetParent(value, true); }
        }

        public Transform root
        {
            get
            {
                Transform t = this;
                while (t.m_Parent != null)
                {
                    t = t.m_Parent;
                }
                return t;
            }
        }

        public int childCount
        {
            get { return m_Children.Count; }
        }

        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == this)
            {
                Debug.LogError("Cannot parent a transform to itself");
                return;
            }
            if (p != null && p.IsChildOf(this))
            {
                Debug.LogError("Cannot parent a transform to one of its children");
                return;
            }
            if (ReferenceEquals(p, m_Parent))
            {
                return;
            }
            Vector3 wp = Vector3.zero;
            Quaternion wr = Quaternion.identity;
            Vector3 ws = Vector3.one;
            if (worldPositionStays)
            {
                wp = position;
                wr = rotation;
                ws = lossyScale;
            }
            SetParentNoEvents(p);
            if (worldPositionStays)
            {
                rotation = wr;
                Vector3 ps = m_Parent == null ? Vector3.one : m_Parent.lossyScale;
                m_LocalScale = new Vector3(SafeDiv(ws.x, ps.x), SafeDiv(ws.y, ps.y), SafeDiv(ws.z, ps.z));
                position = wp;
            }
            if (m_GameObject != null)
            {
                StubRuntime.RefreshHierarchy(m_GameObject);
            }
        }

        private static float SafeDiv(float a, float b)
        {
            return b == 0f ? a : a / b;
        }

        internal void SetParentNoEvents(Transform p)
        {
            if (m_Parent != null)
            {
                m_Parent.m_Children.Remove(this);
            }
            m_Parent = p;
            if (p != null)
            {
                p.m_Children.Add(this);
            }
            hasChanged = true;
        }

        public Transform GetChild(int index)
        {
            if (index < 0 || index >= m_Children.Count)
            {
                throw new UnityException("Transform child out of bounds");
            }
            return m_Children[index];
        }

        public void SetSiblingIndex(int index)
        {
            // A root transform keeps its place here, unlike Unity, where a root object is
            // reordered within its scene's list of root objects.
            if (m_Parent == null)
            {
                return;
            }
            List<Transform> list = m_Parent.m_Children;
            list.Remove(this);
            if (index < 0)
            {
                index = 0;
            }
            if (index > list.Count)
            {
                index = list.Count;
            }
            list.Insert(index, this);
        }

        public void SetAsFirstSibling()
        {
            SetSiblingIndex(0);
        }

        public void SetAsLastSibling()
        {
            SetSiblingIndex(int.MaxValue);
        }

        public bool IsChildOf(Transform parent)
        {
            if (ReferenceEquals(parent, null))
            {
                return false;
            }
            Transform t = this;
            while (t != null)
            {
                if (ReferenceEquals(t, parent))
                {
                    return true;
                }
                t = t.m_Parent;
            }
            return false;
        }

        public Transform Find(string n)
        {
            if (n == null)
            {
                throw new ArgumentNullException("n");
            }
            Transform current = this;
            foreach (string part in n.Split('/'))
            {
                if (part.Length == 0)
                {
                    continue;
                }
                Transform found = null;
                foreach (Transform c in current.m_Children)
                {
                    if (!c.m_Destroyed && c.m_GameObject.name == part)
                    {
                        found = c;
                        break;
                    }
                }
                if (found == null)
                {
                    return null;
                }
                current = found;
            }
            return current;
        }

        public IEnumerator GetEnumerator()
        {
            // This enumerates a copy of the child list taken at the call. Unity's enumerator reads
            // children live by index, so children added or removed during the loop show up there
            // but not here.
            return m_Children.ToArray().GetEnumerator();
        }

        // ---------------------------------------------------------------- space

        internal virtual Vector3 GetLocalPosition()
        {
            return m_LocalPosition;
        }

        internal virtual void SetLocalPosition(Vector3 value)
        {
            m_LocalPosition = value;
        }

        public Vector3 localPosition
        {
            get { return GetLocalPosition(); }
            set { SetLocalPosition(value); hasChanged = true; }
        }

        public Quaternion localRotation
        {
            get { return m_LocalRotation; }
            set { m_LocalRotation = value; hasChanged = true; }
        }

        public Vector3 localScale
        {
            get { return m_LocalScale; }
            set { m_LocalScale = value; hasChanged = true; }
        }

        public Vector3 localEulerAngles
        {
            get { return m_LocalRotation.eulerAngles; }
            set { localRotation = Quaternion.Euler(value); }
        }

        public Vector3 position
        {
            get { return m_Parent == null ? localPosition : m_Parent.TransformPoint(localPosition); }
            set { localPosition = m_Parent == null ? value : m_Parent.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return m_Parent == null ? m_LocalRotation : m_Parent.rotation * m_LocalRotation; }
            set { localRotation = m_Parent == null ? value : Quaternion.Inverse(m_Parent.rotation) * value; }
        }

        public Vector3 lossyScale
        {
            // This multiplies local scales up the parent chain and ignores rotation. Under
            // rotated, non-uniformly scaled parents it can differ from Unity, which derives this
            // value from the world matrix.
            get
            {
                Vector3 s = m_LocalScale;
                Transform p = m_Parent;
                while (p != null)
                {
                    s = Vector3.Scale(s, p.m_LocalScale);
                    p = p.m_Parent;
                }
                return s;
            }
        }

        public Vector3 TransformPoint(Vector3 position)
        {
            Vector3 v = m_LocalRotation * Vector3.Scale(m_LocalScale, position) + localPosition;
            return m_Parent == null ? v : m_Parent.TransformPoint(v);
        }

        public Vector3 InverseTransformPoint(Vector3 position)
        {
            Vector3 v = m_Parent == null ? position : m_Parent.InverseTransformPoint(position);
            v = Quaternion.Inverse(m_LocalRotation) * (v - localPosition);
            return new Vector3(SafeDiv(v.x, m_LocalScale.x), SafeDiv(v.y, m_LocalScale.y), SafeDiv(v.z, m_LocalScale.z));
        }

        internal virtual void CopyValuesFrom(Transform src)
        {
            m_LocalPosition = src.m_LocalPosition;
            m_LocalRotation = src.m_LocalRotation;
            m_LocalScale = src.m_LocalScale;
        }
    }

    public class UnityException : Exception
    {
        public UnityException()
        {
        }

        public UnityException(string message) : base(message)
        {
        }
    }

    public class MissingReferenceException : Exception
    {
        public MissingReferenceException()
        {
        }

        public MissingReferenceException(string message) : base(message)
        {
        }
    }
}
