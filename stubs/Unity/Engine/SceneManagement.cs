// Stand-in for the Unity engine (UnityEngine.SceneManagement): loading a scene unloads what is not DontDestroyOnLoad
// and tells sceneLoaded listeners. A scene's content is the host's to build (Host-side SceneBuilders).
using System;
using System.Collections.Generic;
using UnityStandIn;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        internal Scene(string name, int buildIndex) { this.name = name; this.buildIndex = buildIndex; }
        public string name { get; }
        public int buildIndex { get; }
        /// <summary>
        /// isLoaded is always true in this stub, and sceneCount is fixed at 1. In Unity both follow
        /// the scenes actually loaded, so an additive load raises sceneCount.
        /// </summary>
        public bool isLoaded => true;
        public bool IsValid() => name != null;
        public GameObject[] GetRootGameObjects() => new List<GameObject>(World.Objects()).FindAll(g => g.transform.parent == null && !g.dontDestroyOnLoad).ToArray();
        public static bool operator ==(Scene a, Scene b) => a.name == b.name;
        public static bool operator !=(Scene a, Scene b) => a.name != b.name;
        public override bool Equals(object o) => o is Scene s && s == this;
        public override int GetHashCode() => name?.GetHashCode() ?? 0;
    }

    public static class SceneManager
    {
        /// <summary>The host's build list: scene names in build order (index 0 first).</summary>
        public static readonly List<string> BuildList = new List<string> { "Start", "Main" };
        /// <summary>The host builds a scene's content when it loads (by name); none means an empty scene.</summary>
        public static readonly Dictionary<string, Action> SceneBuilders = new Dictionary<string, Action>();
        static Scene active = new Scene("Start", 0);

        public static event UnityEngine.Events.UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityEngine.Events.UnityAction<Scene> sceneUnloaded;
        public static int sceneCount => 1;
        public static int sceneCountInBuildSettings => BuildList.Count;

        public static Scene GetActiveScene() => active;
        public static void LoadScene(int sceneBuildIndex) => LoadScene(BuildList[sceneBuildIndex]);
        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            Scene old = active;
            if (mode == LoadSceneMode.Single)
            {
                World.UnloadScene();
                sceneUnloaded?.Invoke(old);
                Time.timeSinceLevelLoad = 0f;
            }
            int index = BuildList.IndexOf(sceneName);
            active = new Scene(sceneName, index);
            Host.RecordLog(LogType.Log, $"[Scene] Loaded {sceneName}");
            if (SceneBuilders.TryGetValue(sceneName, out Action build)) build();
            sceneLoaded?.Invoke(active, mode);
        }
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            // The load finishes before this returns, and the returned operation is already done,
            // whereas Unity loads asynchronously over later frames.
            LoadScene(sceneName, mode);
            return new AsyncOperation();
        }
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) => LoadSceneAsync(BuildList[sceneBuildIndex]);

        internal static void ResetState() { active = new Scene("Start", 0); sceneLoaded = null; sceneUnloaded = null; SceneBuilders.Clear(); }
    }
}
