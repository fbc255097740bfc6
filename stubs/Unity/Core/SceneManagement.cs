// Stand-in for Unity's UnityEngine.SceneManagement: one active scene; LoadScene records the name and raises the events.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
    }

    [Serializable]
    public struct Scene : IEquatable<Scene>
    {
        internal int m_Handle;

        internal Scene(int handle)
        {
            m_Handle = handle;
        }

        public bool Equals(Scene other)
        {
            return m_Handle == other.m_Handle;
        }

        public override bool Equals(object other)
        {
            return other is Scene s && Equals(s);
        }

        public override int GetHashCode()
        {
            return m_Handle;
        }
    }

    public static class SceneManager
    {
        private static readonly List<string> s_Names = new List<string> { "", "Main" };
        private static int s_Active = 1;

        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        public static event Action<Scene> sceneUnloaded;

        public static event Action<Scene, Scene> activeSceneChanged;

        /// <summary>Stand-in only: the name of the last scene asked for by LoadScene / LoadSceneAsync (null if none).</summary>
        public static string lastLoadRequested { get; private set; }

        public static Scene GetActiveScene()
        {
            return new Scene(s_Active);
        }

        internal static void ResetState()
        {
            sceneLoaded = null;
            sceneUnloaded = null;
            activeSceneChanged = null;
            lastLoadRequested = null;
            s_Names.Clear();
            s_Names.Add("");
            s_Names.Add("Main");
            s_Active = 1;
        }
    }
}
