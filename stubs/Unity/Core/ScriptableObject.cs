// Stand-in for Unity's UnityEngine.ScriptableObject: plain data objects made with CreateInstance (Awake/OnEnable called).
using System;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public ScriptableObject()
        {
        }

        public static ScriptableObject CreateInstance(Type type)
        {
            if (type == null || !typeof(ScriptableObject).IsAssignableFrom(type) || type.IsAbstract)
            {
                return null;
            }
            ScriptableObject so = (ScriptableObject)Activator.CreateInstance(type, true);
            SerializationDefaults.Fill(so);
            StubRuntime.CallMessage(so, "Awake");
            StubRuntime.CallMessage(so, "OnEnable");
            return so;
        }

        public static T CreateInstance<T>() where T : ScriptableObject
        {
            return (T)CreateInstance(typeof(T));
        }
    }
}
