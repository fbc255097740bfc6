// Stand-in for Unity's UnityEngine.Object: identity, destroyed-as-null, Instantiate (deep clone), Destroy, Find*.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum FindObjectsInactive
    {
        Exclude = 0,
        Include = 1,
    }

    public enum FindObjectsSortMode
    {
        None = 0,
    }

    [Flags]
    public enum HideFlags
    {
        HideAndDontSave = 61,
    }

    public class Object
    {
        private static int s_nextInstanceId = 1;

        internal readonly int m_InstanceId;
        internal bool m_Destroyed;
        internal bool m_DestroyPending;
        private string m_Name = "";

        public Object()
        {
            m_InstanceId = s_nextInstanceId++;
        }

        public string name
        {
            get { return GetObjectName(); }
            set { SetObjectName(value); }
        }

        public HideFlags hideFlags { get; set; }

        internal virtual string GetObjectName()
        {
            return m_Name;
        }

        internal virtual void SetObjectName(string value)
        {
            m_Name = value ?? "";
        }

        public int GetInstanceID()
        {
            return m_InstanceId;
        }

        public override int GetHashCode()
        {
            return m_InstanceId;
        }

        public override bool Equals(object other)
        {
            Object o = other as Object;
            if (o == null && other != null && !(other is Object))
            {
                return false;
            }
            return CompareBaseObjects(this, o);
        }

        public override string ToString()
        {
            if (m_Destroyed)
            {
                return "null";
            }
            return name + " (" + GetType().FullName + ")";
        }

        private static bool IsNativeNull(Object o)
        {
            return ReferenceEquals(o, null) || o.m_Destroyed;
        }

        private static bool CompareBaseObjects(Object a, Object b)
        {
            bool aNull = IsNativeNull(a);
            bool bNull = IsNativeNull(b);
            if (aNull && bNull)
            {
                return true;
            }
            if (aNull || bNull)
            {
                return false;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator ==(Object x, Object y)
        {
            return CompareBaseObjects(x, y);
        }

        public static bool operator !=(Object x, Object y)
        {
            return !CompareBaseObjects(x, y);
        }

        public static implicit operator bool(Object exists)
        {
            return !IsNativeNull(exists);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return (T)ObjectCloner.Clone(original, parent, false, null, null);
        }

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            return (T)ObjectCloner.Clone(original, parent, worldPositionStays, null, null);
        }

        // ---------------------------------------------------------------- Destroy

        public static void Destroy(Object obj)
        {
            Destroy(obj, 0f);
        }

        public static void Destroy(Object obj, float t)
        {
            if (IsNativeNull(obj))
            {
                return;
            }
            StubRuntime.ScheduleDestroy(obj, t);
        }

        public static void DestroyImmediate(Object obj)
        {
            DestroyImmediate(obj, false);
        }

        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            if (IsNativeNull(obj))
            {
                return;
            }
            StubRuntime.DestroyNow(obj);
        }

        /// <summary>
        /// The body is empty, so nothing happens here. In Unity the target is moved to a scene that
        /// survives scene loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
        }

        public static T FindObjectOfType<T>(bool includeInactive) where T : Object
        {
            return (T)FindObjectOfType(typeof(T), includeInactive);
        }

        public static Object FindObjectOfType(Type type, bool includeInactive)
        {
            return StubRuntime.FindObjects(type, includeInactive).FirstOrDefault();
        }

        public static T FindFirstObjectByType<T>() where T : Object
        {
            return FindObjectOfType<T>(false);
        }

        public static T FindFirstObjectByType<T>(FindObjectsInactive findObjectsInactive) where T : Object
        {
            return FindObjectOfType<T>(findObjectsInactive == FindObjectsInactive.Include);
        }

        public static Object FindFirstObjectByType(Type type, FindObjectsInactive findObjectsInactive)
        {
            return FindObjectOfType(type, findObjectsInactive == FindObjectsInactive.Include);
        }

        public static T FindAnyObjectByType<T>() where T : Object
        {
            return FindObjectOfType<T>(false);
        }

        public static T FindAnyObjectByType<T>(FindObjectsInactive findObjectsInactive) where T : Object
        {
            return FindObjectOfType<T>(findObjectsInactive == FindObjectsInactive.Include);
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return StubRuntime.FindObjects(typeof(T), false).Cast<T>().ToArray();
        }

        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object
        {
            return StubRuntime.FindObjects(typeof(T), includeInactive).Cast<T>().ToArray();
        }

        public static Object[] FindObjectsOfType(Type type, bool includeInactive)
        {
            return StubRuntime.FindObjects(type, includeInactive).ToArray();
        }

        public static T[] FindObjectsByType<T>(FindObjectsInactive findObjectsInactive, FindObjectsSortMode sortMode) where T : Object
        {
            return FindObjectsOfType<T>(findObjectsInactive == FindObjectsInactive.Include);
        }

        public static Object[] FindObjectsByType(Type type, FindObjectsSortMode sortMode)
        {
            return FindObjectsOfType(type, false);
        }

        public static Object[] FindObjectsByType(Type type, FindObjectsInactive findObjectsInactive, FindObjectsSortMode sortMode)
        {
            return FindObjectsOfType(type, findObjectsInactive == FindObjectsInactive.Include);
        }
    }
}
