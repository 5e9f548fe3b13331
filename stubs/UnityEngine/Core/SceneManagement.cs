// Stand-in for the Unity engine: scenes by build index (SceneManager, Scene, LoadSceneMode); scenes hold nothing when loaded.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1
    }

    public struct Scene : IEquatable<Scene>
    {
        private readonly int m_Handle;

        internal Scene(int handle)
        {
            m_Handle = handle;
        }

        public int handle
        {
            get { return m_Handle; }
        }

        public int buildIndex
        {
            get
            {
                SceneManager.SceneData data = SceneManager.GetData(m_Handle);
                return data != null ? data.buildIndex : -1;
            }
        }

        public string name
        {
            get
            {
                SceneManager.SceneData data = SceneManager.GetData(m_Handle);
                return data != null ? data.name : null;
            }
        }

        public bool isLoaded
        {
            get
            {
                SceneManager.SceneData data = SceneManager.GetData(m_Handle);
                return data != null && data.isLoaded;
            }
        }

        /// <summary>
        /// A scene that is not loaded gives an empty array in this stub, unlike Unity, which throws
        /// an ArgumentException.
        /// </summary>
        public GameObject[] GetRootGameObjects()
        {
            List<GameObject> roots = new List<GameObject>();
            foreach (GameObject go in GameObject.AllGameObjects())
            {
                if (go.transform.parent == null && go.m_sceneHandle == m_Handle)
                {
                    roots.Add(go);
                }
            }
            return roots.ToArray();
        }

        public bool Equals(Scene other)
        {
            return m_Handle == other.m_Handle;
        }

        public override bool Equals(object other)
        {
            return other is Scene && Equals((Scene)other);
        }

        public override int GetHashCode()
        {
            return m_Handle;
        }

        public static bool operator ==(Scene lhs, Scene rhs)
        {
            return lhs.m_Handle == rhs.m_Handle;
        }

        public static bool operator !=(Scene lhs, Scene rhs)
        {
            return lhs.m_Handle != rhs.m_Handle;
        }
    }

    // The build list is SceneManager.SetBuildScenes(names) (default: 16 scenes "Scene0".."Scene15"); at start
    // (and after PlayerLoop.Reset) build scene 0 is loaded and active. LoadScene and LoadSceneAsync finish at the
    // start of the next frame: Single ends every object not kept by DontDestroyOnLoad, then raises sceneLoaded.
    public class SceneManager
    {
        internal sealed class SceneData
        {
            public int handle;
            public int buildIndex;
            public string name;
            public bool isLoaded;
        }

        private sealed class PendingLoad
        {
            public int buildIndex;
            public LoadSceneMode mode;
            public AsyncOperation operation;
        }

        internal const int DontDestroyOnLoadHandle = -1;
        internal const int PrefabHandle = -2;

        private static readonly List<string> s_buildScenes = new List<string>();
        private static readonly List<SceneData> s_loaded = new List<SceneData>();
        private static readonly List<PendingLoad> s_pending = new List<PendingLoad>();
        private static SceneData s_dontDestroyOnLoad;
        private static int s_activeHandle;
        private static int s_nextHandle = 1;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static event UnityAction<Scene> sceneUnloaded;

        public static event UnityAction<Scene, Scene> activeSceneChanged;

        static SceneManager()
        {
            for (int i = 0; i < 16; i++)
            {
                s_buildScenes.Add("Scene" + i);
            }
            ResetScenes();
        }

        // Sets the scenes of the build, by build index (PlayerLoop.Reset keeps this list).
        public static void SetBuildScenes(params string[] names)
        {
            s_buildScenes.Clear();
            s_buildScenes.AddRange(names);
            if (s_buildScenes.Count == 0)
            {
                s_buildScenes.Add("Scene0");
            }
        }

        public static int sceneCount
        {
            get { return s_loaded.Count; }
        }

        public static Scene GetActiveScene()
        {
            return new Scene(s_activeHandle);
        }

        public static bool SetActiveScene(Scene scene)
        {
            SceneData data = GetData(scene.handle);
            if (data == null || !data.isLoaded || data == s_dontDestroyOnLoad)
            {
                return false;
            }
            Scene previous = GetActiveScene();
            s_activeHandle = data.handle;
            if (activeSceneChanged != null && previous != scene)
            {
                activeSceneChanged(previous, scene);
            }
            return true;
        }

        public static Scene GetSceneByBuildIndex(int buildIndex)
        {
            foreach (SceneData data in s_loaded)
            {
                if (data.buildIndex == buildIndex)
                {
                    return new Scene(data.handle);
                }
            }
            return new Scene(0);
        }

        public static void LoadScene(int sceneBuildIndex)
        {
            LoadScene(sceneBuildIndex, LoadSceneMode.Single);
        }

        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode)
        {
            Request(sceneBuildIndex, mode);
        }

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode)
        {
            return Request(sceneBuildIndex, mode);
        }

        // Unloads an additive scene: its objects are destroyed at once.
        public static AsyncOperation UnloadSceneAsync(int sceneBuildIndex)
        {
            return UnloadSceneAsync(GetSceneByBuildIndex(sceneBuildIndex));
        }

        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            SceneData data = GetData(scene.handle);
            if (data == null || data == s_dontDestroyOnLoad || s_loaded.Count <= 1)
            {
                return null;
            }
            foreach (GameObject root in scene.GetRootGameObjects())
            {
                root.DestroyNow();
            }
            data.isLoaded = false;
            s_loaded.Remove(data);
            if (s_activeHandle == data.handle)
            {
                s_activeHandle = s_loaded[0].handle;
            }
            if (sceneUnloaded != null)
            {
                sceneUnloaded(scene);
            }
            return AsyncOperation.Done();
        }

        private static AsyncOperation Request(int buildIndex, LoadSceneMode mode)
        {
            if (buildIndex < 0 || buildIndex >= s_buildScenes.Count)
            {
                Debug.LogError("Scene with build index " + buildIndex + " couldn't be loaded because it has not been added to the build settings.");
                return null;
            }
            AsyncOperation operation = new AsyncOperation();
            s_pending.Add(new PendingLoad { buildIndex = buildIndex, mode = mode, operation = operation });
            return operation;
        }

        // Called by PlayerLoop.Step at the start of a frame: finishes the loads asked for in earlier frames.
        internal static void ProcessPendingLoads()
        {
            if (s_pending.Count == 0)
            {
                return;
            }
            PendingLoad[] loads = s_pending.ToArray();
            s_pending.Clear();
            foreach (PendingLoad load in loads)
            {
                if (!load.operation.allowSceneActivation)
                {
                    load.operation.SetProgress(0.9f);
                    s_pending.Add(load);
                    continue;
                }
                if (load.mode == LoadSceneMode.Single)
                {
                    foreach (SceneData old in s_loaded.ToArray())
                    {
                        foreach (GameObject root in new Scene(old.handle).GetRootGameObjects())
                        {
                            root.DestroyNow();
                        }
                        old.isLoaded = false;
                        s_loaded.Remove(old);
                        if (sceneUnloaded != null)
                        {
                            sceneUnloaded(new Scene(old.handle));
                        }
                    }
                }
                SceneData data = AddLoaded(load.buildIndex);
                if (load.mode == LoadSceneMode.Single)
                {
                    Scene previous = GetActiveScene();
                    s_activeHandle = data.handle;
                    Time.MarkLevelLoaded();
                    if (activeSceneChanged != null)
                    {
                        activeSceneChanged(previous, new Scene(data.handle));
                    }
                }
                load.operation.Complete();
                if (sceneLoaded != null)
                {
                    sceneLoaded(new Scene(data.handle), load.mode);
                }
            }
        }

        private static SceneData AddLoaded(int buildIndex)
        {
            SceneData data = new SceneData { handle = s_nextHandle++, buildIndex = buildIndex, name = s_buildScenes[buildIndex], isLoaded = true };
            s_loaded.Add(data);
            return data;
        }

        internal static SceneData GetData(int handle)
        {
            if (handle == DontDestroyOnLoadHandle)
            {
                return s_dontDestroyOnLoad;
            }
            foreach (SceneData data in s_loaded)
            {
                if (data.handle == handle)
                {
                    return data;
                }
            }
            return null;
        }

        // Back to a fresh start: build scene 0 loaded and active, no event handlers (PlayerLoop.Reset).
        internal static void ResetScenes()
        {
            sceneLoaded = null;
            sceneUnloaded = null;
            activeSceneChanged = null;
            s_loaded.Clear();
            s_pending.Clear();
            s_dontDestroyOnLoad = new SceneData { handle = DontDestroyOnLoadHandle, buildIndex = -1, name = "DontDestroyOnLoad", isLoaded = true };
            SceneData first = AddLoaded(0);
            s_activeHandle = first.handle;
        }
    }
}
