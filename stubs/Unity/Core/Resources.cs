// Stand-in for Unity's UnityEngine.Resources: no assets are shipped headless, so loads find nothing.
using System;

namespace UnityEngine
{
    public static class Resources
    {
        public static Object Load(string path)
        {
            return null;
        }

        public static Object Load(string path, Type systemTypeInstance)
        {
            return null;
        }

        public static T Load<T>(string path) where T : Object
        {
            return null;
        }

        public static ResourceRequest LoadAsync(string path)
        {
            return new ResourceRequest();
        }

        public static ResourceRequest LoadAsync(string path, Type type)
        {
            return new ResourceRequest();
        }

        public static ResourceRequest LoadAsync<T>(string path) where T : Object
        {
            return new ResourceRequest();
        }

        public static Object[] LoadAll(string path)
        {
            return new Object[0];
        }

        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            return new Object[0];
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            return new T[0];
        }

        public static Object[] FindObjectsOfTypeAll(Type type)
        {
            return StubRuntime.FindObjects(type, true) is System.Collections.Generic.IEnumerable<Object> e ? System.Linq.Enumerable.ToArray(e) : new Object[0];
        }

        public static T[] FindObjectsOfTypeAll<T>() where T : Object
        {
            return System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Cast<T>(StubRuntime.FindObjects(typeof(T), true)));
        }

        public static void UnloadAsset(Object assetToUnload)
        {
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            return new AsyncOperation();
        }
    }
}
