// Stand-in for Unity's UnityEngine.Resources: no assets are shipped headless, so loads find nothing.
using System;

namespace UnityEngine
{
    public static class Resources
    {
        public static T Load<T>(string path) where T : Object
        {
            return null;
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            return new T[0];
        }
    }
}
