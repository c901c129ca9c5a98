// Stands in for UnityEngine.SceneManagement: there are no scene files; loading a scene keeps only DontDestroyOnLoad objects and raises the events.
using System;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        internal Scene(string name, int buildIndex, int handle) { this.name = name; this.buildIndex = buildIndex; this.handle = handle; }
        public string name { get; }
        public int buildIndex { get; }
        public int handle { get; }
        public string path { get { return name == null ? "" : "Assets/Scenes/" + name + ".unity"; } }
        public bool isLoaded { get { return IsValid() && (SceneManager.GetActiveScene() == this || this == SceneManager.DontDestroyScene); } }
        public int rootCount { get { return GetRootGameObjects().Length; } }
        public bool IsValid() { return handle != 0; }
        public GameObject[] GetRootGameObjects()
        {
            var self = this;
            return EngineLoop.AllGameObjects().Where(g => g.transform.parent == null && g.scene == self).ToArray();
        }
        public void GetRootGameObjects(System.Collections.Generic.List<GameObject> rootGameObjects)
        {
            rootGameObjects.Clear();
            rootGameObjects.AddRange(GetRootGameObjects());
        }
        public static bool operator ==(Scene a, Scene b) { return a.handle == b.handle; }
        public static bool operator !=(Scene a, Scene b) { return a.handle != b.handle; }
        public override bool Equals(object other) { return other is Scene s && s == this; }
        public override int GetHashCode() { return handle; }
    }

    // The build settings' scene paths, from EngineLoop.BuildScenes.
    public static class SceneUtility
    {
        public static string GetScenePathByBuildIndex(int buildIndex)
        {
            return buildIndex >= 0 && buildIndex < EngineLoop.BuildScenes.Count ? "Assets/Scenes/" + EngineLoop.BuildScenes[buildIndex] + ".unity" : "";
        }
    }

    public static class SceneManager
    {
        static Scene active;
        static int nextHandle = 1;
        static Scene? pending;
        static AsyncOperation pendingOperation;
        internal static readonly Scene DontDestroyScene = new Scene("DontDestroyOnLoad", -1, -1);

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;
        public static event UnityAction<Scene, Scene> activeSceneChanged;

        /// <summary>
        /// Always 1 here, since only the active scene is tracked, while Unity counts every loaded
        /// scene.
        /// </summary>
        public static int sceneCount { get { return 1; } }
        public static int sceneCountInBuildSettings { get { return EngineLoop.BuildScenes.Count; } }
        public static Scene GetActiveScene() { return active; }
        public static bool SetActiveScene(Scene scene) { if (!scene.IsValid()) return false; var old = active; active = scene; activeSceneChanged?.Invoke(old, scene); return true; }
        /// <summary>
        /// Ignores the index and always returns the active scene.
        /// </summary>
        public static Scene GetSceneAt(int index) { return active; }
        public static Scene GetSceneByName(string name) { return active.name == name ? active : default(Scene); }
        public static Scene GetSceneByPath(string scenePath) { return active.path == scenePath ? active : default(Scene); }
        public static Scene GetSceneByBuildIndex(int buildIndex) { return active.buildIndex == buildIndex ? active : default(Scene); }

        static Scene Named(string sceneName)
        {
            int index = EngineLoop.BuildScenes.IndexOf(sceneName);
            return new Scene(sceneName, index, nextHandle++);
        }
        static Scene Indexed(int index)
        {
            string n = index >= 0 && index < EngineLoop.BuildScenes.Count ? EngineLoop.BuildScenes[index] : "Scene" + index;
            return new Scene(n, index, nextHandle++);
        }

        public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }
        public static void LoadScene(string sceneName, LoadSceneMode mode) { pending = Named(sceneName); }
        public static void LoadScene(int sceneBuildIndex) { pending = Indexed(sceneBuildIndex); }
        /// <summary>
        /// The mode is ignored: an additive load still replaces the active scene at frame end,
        /// where Unity would keep the scenes already loaded.
        /// </summary>
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) { pending = Indexed(sceneBuildIndex); }
        public static AsyncOperation LoadSceneAsync(string sceneName) { return LoadSceneAsync(sceneName, LoadSceneMode.Single); }
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) { pending = Named(sceneName); return pendingOperation = new AsyncOperation(); }
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single) { pending = Indexed(sceneBuildIndex); return pendingOperation = new AsyncOperation(); }
        /// <summary>
        /// Unloads nothing and returns an operation already done, unlike Unity, which removes that
        /// scene's objects.
        /// </summary>
        public static AsyncOperation UnloadSceneAsync(string sceneName) { var op = new AsyncOperation(); op.SetDone(); return op; }
        public static AsyncOperation UnloadSceneAsync(Scene scene) { var op = new AsyncOperation(); op.SetDone(); return op; }

        // Called by the loop at the end of a frame: the requested scene replaces the active one.
        internal static void ProcessPendingLoad()
        {
            if (pending == null) return;
            if (pendingOperation != null && !pendingOperation.allowSceneActivation) { pendingOperation.progress = 0.9f; return; }
            var next = pending.Value;
            var op = pendingOperation;
            pending = null; pendingOperation = null;
            var old = active;
            EngineLoop.DestroySceneObjects();
            sceneUnloaded?.Invoke(old);
            active = next;
            Time.MarkLevelLoad();
            activeSceneChanged?.Invoke(old, next);
            // Always reports Single, even for a load that was requested as Additive.
            sceneLoaded?.Invoke(next, LoadSceneMode.Single);
            op?.SetDone();
        }

        internal static void BeginScene(string name, int index) { active = new Scene(name, index, nextHandle++); }
        internal static void RaiseLoaded(LoadSceneMode mode) { sceneLoaded?.Invoke(active, mode); }
        internal static void Reset()
        {
            sceneLoaded = null; sceneUnloaded = null; activeSceneChanged = null;
            pending = null; pendingOperation = null;
            active = new Scene("Main", 0, nextHandle++);
        }
    }
}
