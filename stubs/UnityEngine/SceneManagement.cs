// Stand-in for Unity's engine (UnityEngine.SceneManagement): there are no scene files, so loading
// a scene loads nothing and is done at once; the scene then counts as loaded. A single-mode load
// destroys, at the end of the frame, the objects not kept with DontDestroyOnLoad, as Unity does.
// The scenes a single-mode load replaces are unloaded (sceneUnloaded) at the start of the next
// frame, and a scene the host has given a builder (StandInSetScene) is then built again, as Unity
// loads a scene's objects.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public partial struct Scene
    {
        readonly string m_name;

        internal Scene(string name)
        {
            m_name = name;
        }

        public string name
        {
            get { return m_name; }
        }

        public bool isLoaded
        {
            get { return m_name != null && SceneManager.s_loaded.Contains(m_name); }
        }

        public bool IsValid()
        {
            return isLoaded;
        }
    }

    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1
    }

    public static partial class SceneManager
    {
        internal static readonly List<string> s_loaded = new List<string>();

        public static event Events.UnityAction<Scene> sceneUnloaded;
        static readonly Dictionary<string, System.Action> s_builders = new Dictionary<string, System.Action>();
        static readonly List<System.Action> s_pendingBuilds = new List<System.Action>();
        static readonly List<Scene> s_pendingUnloads = new List<Scene>();

        /// <summary>
        /// Stand-in only: what builds the scene of the given build index when it is loaded.
        /// </summary>
        public static void StandInSetScene(int sceneBuildIndex, System.Action build)
        {
            s_builders["Scene " + sceneBuildIndex] = build;
        }

        /// <summary>
        /// Builds the scenes loaded in an earlier frame; called by the frame loop.
        /// </summary>
        internal static void CompletePendingBuilds()
        {
            Scene[] unloaded = s_pendingUnloads.ToArray();
            s_pendingUnloads.Clear();
            foreach (Scene scene in unloaded)
            {
                sceneUnloaded?.Invoke(scene);
            }
            System.Action[] builds = s_pendingBuilds.ToArray();
            s_pendingBuilds.Clear();
            foreach (System.Action build in builds)
            {
                build();
            }
        }

        public static Scene GetSceneByName(string name)
        {
            return new Scene(s_loaded.Contains(name) ? name : null);
        }

        /// <summary>
        /// The scene new objects would go to; there is one list of objects, so only whether the
        /// scene is loaded matters.
        /// </summary>
        public static bool SetActiveScene(Scene scene)
        {
            return scene.isLoaded;
        }

        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            Load(sceneName, mode);
        }

        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single)
        {
            Load("Scene " + sceneBuildIndex, mode);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            Load(sceneName, mode);
            return Done();
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            s_loaded.Remove(sceneName);
            return Done();
        }

        static void Load(string name, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
            {
                foreach (GameObject go in EngineHost.LiveGameObjects())
                {
                    if (go.transform.parent == null && !go.m_dontDestroyOnLoad)
                    {
                        Object.Destroy(go);
                    }
                }
                s_pendingUnloads.AddRange(s_loaded.Select(loaded => new Scene(loaded)));
                s_loaded.Clear();
            }
            if (!s_loaded.Contains(name))
            {
                s_loaded.Add(name);
            }
            if (s_builders.TryGetValue(name, out System.Action build))
            {
                s_pendingBuilds.Add(build);
            }
        }

        static AsyncOperation Done()
        {
            var operation = new AsyncOperation();
            operation.Complete();
            return operation;
        }
    }
}
