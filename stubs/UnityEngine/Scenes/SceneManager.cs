// Stand-in for Unity's SceneManager: scenes are builders the host registers by name; a load
// destroys the current scene's objects at the end of the frame and builds the new one.
using System;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        internal int FramesLoaded;
        public bool allowSceneActivation { get; set; } = true;
        public bool isDone { get; internal set; }
        /// <summary>
        /// Progress rises 0.3 per end of frame and stops at 0.9, so an allowed activation always
        /// comes at the third end of frame whatever the scene; Unity's progress follows the real
        /// loading work.
        /// </summary>
        public float progress => isDone ? 1f : Mathf.Min(0.9f, FramesLoaded * 0.3f);
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        static readonly Dictionary<string, Action> Builders = new Dictionary<string, Action>();
        static string _active = "";
        static string _pending;
        static AsyncOperation _pendingAsync;
        static string _asyncScene;

        /// <summary>Called after each scene is built, with its name (the host prints it).</summary>
        public static event Action<string> SceneLoaded;

        static SceneManager()
        {
            Engine.EndOfFrame += EndOfFrame;
        }

        public static void Register(string name, Action builder) => Builders[name] = builder;

        public static Scene GetActiveScene() => new Scene { name = _active };

        public static void LoadScene(string name)
        {
            if (!Builders.ContainsKey(name))
            {
                Debug.LogError($"Scene '{name}' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
                return;
            }
            _pending = name;
        }

        public static AsyncOperation LoadSceneAsync(string name)
        {
            if (!Builders.ContainsKey(name))
            {
                LoadScene(name);
                return null;
            }
            _pendingAsync = new AsyncOperation();
            _asyncScene = name;
            return _pendingAsync;
        }

        /// <summary>Builds a scene at once (the host's start).</summary>
        public static void Build(string name)
        {
            Engine.UnloadScene();
            _active = name;
            Engine.BeginLoad();
            try { Builders[name](); }
            finally { Engine.EndLoad(); }
            SceneLoaded?.Invoke(name);
        }

        static void EndOfFrame()
        {
            if (_pendingAsync != null)
            {
                AsyncOperation op = _pendingAsync;
                op.FramesLoaded++;
                if (op.progress >= 0.9f && op.allowSceneActivation)
                {
                    _pendingAsync = null;
                    _pending = _asyncScene;
                    op.isDone = true;
                }
            }
            if (_pending == null) return;
            string name = _pending;
            _pending = null;
            Build(name);
        }
    }
}
