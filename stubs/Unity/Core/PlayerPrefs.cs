// Stand-in for Unity's UnityEngine.PlayerPrefs: an in-memory store, cleared by StubRuntime.Reset.
using System.Collections.Generic;

namespace UnityEngine
{
    public class PlayerPrefs
    {
        private static readonly Dictionary<string, object> s_Values = new Dictionary<string, object>();

        internal static void ClearAll()
        {
            s_Values.Clear();
        }
    }
}
