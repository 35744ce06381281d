// Stand-in for Unity's SceneManagement: the active scene's name, LoadScene/LoadSceneAsync at the end of the frame running the builder the host registered (stand-in-only RegisterBuilder).
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    public struct Scene
    {
        readonly string _name;
        internal Scene(string name) { _name = name; }
        public string name { get { return _name; } }
    }

    public static class SceneManager
    {
        static readonly Dictionary<string, Action> Builders = new Dictionary<string, Action>();
        static Scene _active = new Scene("");
        static string _pending;
        static AsyncOperation _pendingOperation;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;

        /// <summary>Stand-in-only: the code that builds the scene of that name (its root objects) when it loads.</summary>
        public static void RegisterBuilder(string sceneName, Action build) { Builders[sceneName] = build; }

        public static Scene GetActiveScene() { return _active; }

        public static void LoadScene(string sceneName) { LoadSceneAsync(sceneName); }

        /// <summary>The load happens at the end of the frame; the operation is done then.</summary>
        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            _pending = sceneName;
            _pendingOperation = new AsyncOperation();
            return _pendingOperation;
        }

        internal static void RunPendingLoad()
        {
            if (_pending == null) return;
            string sceneName = _pending;
            var operation = _pendingOperation;
            _pending = null;
            _pendingOperation = null;

            foreach (var go in World.Objects.ToArray())
                if (!go.m_destroyed && go.transform.m_parent == null && !go.m_dontDestroyOnLoad) Object.DestroyNow(go);
            World.DestroyQueue.RemoveAll(e => e.Key.m_destroyed);

            var old = _active;
            _active = new Scene(sceneName);
            sceneUnloaded?.Invoke(old);
            if (Builders.TryGetValue(sceneName, out var build)) build();
            sceneLoaded?.Invoke(_active, LoadSceneMode.Single);
            operation.Complete();
        }

        /// <summary>Back to no scene; builders and listeners are forgotten.</summary>
        internal static void Reset()
        {
            _active = new Scene("");
            _pending = null;
            _pendingOperation = null;
            Builders.Clear();
            sceneLoaded = null;
            sceneUnloaded = null;
        }
    }
}
