// Stand-in for Utage's extension classes (UtageExtensions.AdvEngineExtensions and the component helpers; UtageUguiExtensions namespace).
using UnityEngine;
using Utage;

namespace UtageExtensions
{
    public static class AdvEngineExtensions
    {
        // The cached engine, else the first AdvEngine of the scene.
        public static AdvEngine GetAdvEngineCacheFindIfMissing(this Component target, ref AdvEngine engine)
        {
            if (engine == null)
            {
                engine = Object.FindFirstObjectByType<AdvEngine>(FindObjectsInactive.Include);
            }
            return engine;
        }

        // The cached component, else the one on the same GameObject.
        public static T GetComponentCache<T>(this Component target, ref T component) where T : class
        {
            if (IsNull(component))
            {
                component = target.GetComponent<T>();
            }
            return component;
        }

        // The cached component, else the one on the same GameObject, else the first of the scene.
        public static T GetComponentCacheFindIfMissing<T>(this Component target, ref T component) where T : class
        {
            if (IsNull(component))
            {
                component = target.GetComponent<T>();
            }
            if (IsNull(component) && typeof(Object).IsAssignableFrom(typeof(T)))
            {
                component = Object.FindFirstObjectByType(typeof(T), FindObjectsInactive.Include) as T;
            }
            return component;
        }

        // Instantiates the prefab as a child.
        public static GameObject AddChildPrefab(this Transform parent, GameObject prefab)
        {
            GameObject go = Object.Instantiate(prefab, parent, false);
            go.transform.SetParent(parent, false);
            return go;
        }

        public static void DestroyChildren(this Transform parent)
        {
            for (int i = parent.childCount - 1; i >= 0; i--)
            {
                Transform child = parent.GetChild(i);
                child.SetParent(null, false);
                Object.Destroy(child.gameObject);
            }
        }

        static bool IsNull<T>(T value) where T : class
        {
            if (value == null)
            {
                return true;
            }
            Object o = value as Object;
            return !ReferenceEquals(o, null) && o == null;
        }
    }
}

namespace UtageUguiExtensions
{
    // The namespace is imported by game files; nothing in it is used.
    internal static class UtageUguiExtensionsMarker
    {
    }
}
