// Stand-in for Unity's UnityEngine.SceneManagement (SceneManager, Scene, LoadSceneMode): scenes are builders the host registers; see README.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    /// <summary>
    /// Unity also has an Additive mode, but this stub defines only Single.
    /// </summary>
    public enum LoadSceneMode { Single = 0 }

    public struct Scene : IEquatable<Scene>
    {
        internal string m_name;
        internal int m_handle;

        public string name => m_name;
        public bool IsValid() => m_name != null;

        public bool Equals(Scene other) => m_handle == other.m_handle;
        public override bool Equals(object other) => other is Scene s && Equals(s);
        public override int GetHashCode() => m_handle;
        public override string ToString() => m_name ?? "(no scene)";
    }

    public static class SceneManager
    {
        static readonly List<(string name, Action build)> s_scenes = new List<(string, Action)>();
        static Scene s_active;
        static int s_nextHandle;
        static string s_pending;
        static LoadSceneMode s_pendingMode;

        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static event Action<Scene> sceneUnloaded;

        // Host API: the builder creates the scene's GameObjects. Its build index is the registration order.
        public static void RegisterScene(string name, Action build)
        {
            int i = s_scenes.FindIndex(s => s.name == name);
            if (i >= 0) s_scenes[i] = (name, build);
            else s_scenes.Add((name, build));
        }
        public static Scene GetActiveScene() => s_active;

        // As in Unity, the load happens at the end of the current frame; called outside a frame it loads at once.
        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            if (s_scenes.FindIndex(s => s.name == sceneName) < 0)
            {
                Debug.LogError("LoadScene: no scene " + sceneName + " registered");
                return;
            }
            s_pending = sceneName;
            s_pendingMode = mode;
            if (!Engine.InFrame) ProcessPendingLoad();
        }

        internal static void ProcessPendingLoad()
        {
            if (s_pending == null) return;
            string name = s_pending;
            LoadSceneMode mode = s_pendingMode;
            s_pending = null;
            int index = s_scenes.FindIndex(s => s.name == name);
            Scene old = s_active;
            if (mode == LoadSceneMode.Single)
            {
                foreach (GameObject go in GameObject.s_all.ToArray())
                    if (!go.m_destroyed && go.m_transform.m_parent is null && !go.m_dontDestroyOnLoad)
                        Object.DestroyImmediate(go);
                GameObject.s_all.RemoveAll(g => g.m_destroyed);
                if (old.IsValid()) Raise(() => sceneUnloaded?.Invoke(old));
            }
            var scene = new Scene { m_name = name, m_handle = ++s_nextHandle };
            if (mode == LoadSceneMode.Single || !s_active.IsValid())
            {
                s_active = scene;
                Time.s_levelLoadTime = Time.s_time;
            }
            Engine.Build(s_scenes[index].build);
            Raise(() => sceneLoaded?.Invoke(scene, mode));
        }

        static void Raise(Action a)
        {
            try { a(); } catch (Exception e) { Debug.LogException(e); }
        }

        internal static void ResetState()
        {
            s_active = default;
            s_pending = null;
            sceneLoaded = null;
            sceneUnloaded = null;
        }
    }
}
