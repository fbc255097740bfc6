// Stand-in for Unity's UnityEngine.SceneManagement: one active scene; LoadScene records the name and raises the events.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1,
    }

    public enum UnloadSceneOptions
    {
        None = 0,
        UnloadAllEmbeddedSceneObjects = 1,
    }

    public struct LoadSceneParameters
    {
        public LoadSceneMode loadSceneMode;

        public LoadSceneParameters(LoadSceneMode mode)
        {
            loadSceneMode = mode;
        }
    }

    [Serializable]
    public struct Scene : IEquatable<Scene>
    {
        internal int m_Handle;

        internal Scene(int handle)
        {
            m_Handle = handle;
        }

        public int handle
        {
            get { return m_Handle; }
        }

        public bool IsValid()
        {
            return m_Handle != 0;
        }

        public string name
        {
            get { return SceneManager.NameOf(m_Handle); }
            set { }
        }

        public string path
        {
            get { return "Assets/Scenes/" + name + ".unity"; }
        }

        public int buildIndex
        {
            get { return SceneManager.BuildIndexOf(m_Handle); }
        }

        public bool isLoaded
        {
            get { return m_Handle != 0; }
        }

        public bool isDirty
        {
            get { return false; }
        }

        public int rootCount
        {
            get { return GetRootGameObjects().Length; }
        }

        public bool isSubScene { get; set; }

        public GameObject[] GetRootGameObjects()
        {
            int h = m_Handle;
            return StubRuntime.RootGameObjects().Where(g => g.scene.m_Handle == h).ToArray();
        }

        public void GetRootGameObjects(List<GameObject> rootGameObjects)
        {
            rootGameObjects.Clear();
            rootGameObjects.AddRange(GetRootGameObjects());
        }

        public static bool operator ==(Scene lhs, Scene rhs)
        {
            return lhs.m_Handle == rhs.m_Handle;
        }

        public static bool operator !=(Scene lhs, Scene rhs)
        {
            return lhs.m_Handle != rhs.m_Handle;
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

        public static int sceneCount
        {
            get { return 1; }
        }

        public static int sceneCountInBuildSettings
        {
            get { return s_Names.Count - 1; }
        }

        internal static string NameOf(int handle)
        {
            return handle > 0 && handle < s_Names.Count ? s_Names[handle] : "";
        }

        internal static int BuildIndexOf(int handle)
        {
            return handle > 0 ? handle - 1 : -1;
        }

        public static Scene GetActiveScene()
        {
            return new Scene(s_Active);
        }

        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.IsValid())
            {
                return false;
            }
            Scene old = GetActiveScene();
            s_Active = scene.m_Handle;
            activeSceneChanged?.Invoke(old, scene);
            return true;
        }

        public static Scene GetSceneAt(int index)
        {
            return GetActiveScene();
        }

        public static Scene GetSceneByName(string name)
        {
            int i = s_Names.IndexOf(name);
            return new Scene(i > 0 ? i : 0);
        }

        public static Scene GetSceneByBuildIndex(int buildIndex)
        {
            return new Scene(buildIndex + 1 < s_Names.Count ? buildIndex + 1 : 0);
        }

        private static int HandleFor(string name)
        {
            int i = s_Names.IndexOf(name);
            if (i <= 0)
            {
                s_Names.Add(name);
                i = s_Names.Count - 1;
            }
            return i;
        }

        // Headless there is no scene file to load: the name is recorded, the scene becomes active and the events fire.
        public static void LoadScene(string sceneName)
        {
            LoadScene(sceneName, LoadSceneMode.Single);
        }

        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            lastLoadRequested = sceneName;
            Scene old = GetActiveScene();
            Scene scene = new Scene(HandleFor(sceneName));
            if (mode == LoadSceneMode.Single)
            {
                s_Active = scene.m_Handle;
                activeSceneChanged?.Invoke(old, scene);
            }
            sceneLoaded?.Invoke(scene, mode);
        }

        public static Scene LoadScene(string sceneName, LoadSceneParameters parameters)
        {
            LoadScene(sceneName, parameters.loadSceneMode);
            return GetSceneByName(sceneName);
        }

        public static void LoadScene(int sceneBuildIndex)
        {
            LoadScene(NameOf(sceneBuildIndex + 1) == "" ? "Scene" + sceneBuildIndex : NameOf(sceneBuildIndex + 1));
        }

        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode)
        {
            LoadScene(NameOf(sceneBuildIndex + 1) == "" ? "Scene" + sceneBuildIndex : NameOf(sceneBuildIndex + 1), mode);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            LoadScene(sceneName);
            return new AsyncOperation();
        }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            LoadScene(sceneName, mode);
            return new AsyncOperation();
        }

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex)
        {
            LoadScene(sceneBuildIndex);
            return new AsyncOperation();
        }

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode)
        {
            LoadScene(sceneBuildIndex, mode);
            return new AsyncOperation();
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            sceneUnloaded?.Invoke(GetSceneByName(sceneName));
            return new AsyncOperation();
        }

        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            sceneUnloaded?.Invoke(scene);
            return new AsyncOperation();
        }

        public static void MoveGameObjectToScene(GameObject go, Scene scene)
        {
            if (go != null)
            {
                go.scene = scene;
            }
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
