// Stand-in for Unity's player loop: the live objects, awakening and enabling, the frame with its
// fixed steps, end-of-frame destruction and scene switching. The host and tests drive it by Step.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.StandIn
{
    public static class Engine
    {
        static readonly List<GameObject> Objects = new List<GameObject>();
        static readonly List<GameObject> Loaded = new List<GameObject>();
        static readonly List<Object> PendingDestroy = new List<Object>();
        static int _loading;
        static float _fixedAccumulator;
        static bool _frameBegun;

        /// <summary>Runs at the end of each frame, after pending destroys (scene switching, input).</summary>
        public static event Action EndOfFrame;

        public static bool QuitRequested { get; internal set; }

        public static IEnumerable<GameObject> AllObjects() => Objects.Where(o => !o._destroyed).ToArray();

        internal static void Register(GameObject go)
        {
            Objects.Add(go);
            if (_loading > 0) Loaded.Add(go);
        }

        /// <summary>Forgets every object and resets time, input and the loop (a fresh player).</summary>
        public static void Reset()
        {
            foreach (GameObject go in Objects)
            {
                go._destroyed = true;
                foreach (Component c in go.ComponentList) c._destroyed = true;
            }
            Objects.Clear();
            PendingDestroy.Clear();
            Loaded.Clear();
            _loading = 0;
            _fixedAccumulator = 0f;
            _frameBegun = false;
            QuitRequested = false;
            Time.Reset();
            InputFeed.Clear();
            Physics2D.Reset();
        }

        #region Awake and enable

        /// <summary>While loading, Awake and OnEnable wait until the builder has set every field.</summary>
        public static void BeginLoad() => _loading++;

        public static void EndLoad()
        {
            if (--_loading > 0) return;
            GameObject[] loaded = Loaded.ToArray();
            Loaded.Clear();
            // Only what this load made wakes; objects already in the world had their Awake/OnEnable.
            foreach (GameObject go in loaded)
                if (!go._destroyed && go.activeInHierarchy) Wake(go, true);
        }

        static void Wake(GameObject go, bool enable)
        {
            foreach (Component c in go.ComponentList.ToArray())
            {
                if (enable && c is AudioSource source && source.enabled && source.playOnAwake && source.clip != null) source.Play();
                if (!(c is MonoBehaviour mb) || c._destroyed) continue;
                if (!mb._awoken)
                {
                    mb._awoken = true;
                    Messages.Call(mb, "Awake");
                }
                if (enable && mb.enabled && !c._destroyed && go.activeInHierarchy) Messages.Call(mb, "OnEnable");
            }
        }

        internal static void ComponentAdded(Component c)
        {
            if (_loading > 0 || !c.gameObject.activeInHierarchy || !(c is MonoBehaviour mb)) return;
            mb._awoken = true;
            Messages.Call(mb, "Awake");
            if (mb.enabled && !mb._destroyed && mb.gameObject.activeInHierarchy) Messages.Call(mb, "OnEnable");
        }

        internal static void HierarchyActivationChanged(GameObject root, bool active)
        {
            if (_loading > 0) return;
            foreach (GameObject go in Hierarchy(root).ToArray())
            {
                if (go != root && !go.activeSelf) continue;
                if (active) Wake(go, true);
                else
                {
                    foreach (Component c in go.ComponentList.ToArray())
                    {
                        if (!(c is MonoBehaviour mb) || c._destroyed) continue;
                        mb.StopAllCoroutines();
                        if (mb.enabled && mb._awoken) Messages.Call(mb, "OnDisable");
                    }
                }
            }
        }

        /// <summary>The object and every descendant whose own parents are active, parents first.</summary>
        static IEnumerable<GameObject> Hierarchy(GameObject root)
        {
            yield return root;
            foreach (Transform child in root.transform.Children.ToArray())
            {
                if (!child.gameObject.activeSelf) continue;
                foreach (GameObject go in Hierarchy(child.gameObject)) yield return go;
            }
        }

        internal static void BehaviourEnabledChanged(Behaviour b)
        {
            if (_loading > 0 || !(b is MonoBehaviour mb) || !b.gameObject.activeInHierarchy) return;
            if (b.enabled)
            {
                if (!mb._awoken) { mb._awoken = true; Messages.Call(mb, "Awake"); }
                Messages.Call(mb, "OnEnable");
            }
            else Messages.Call(mb, "OnDisable");
        }

        #endregion

        #region Destroy

        internal static void QueueDestroy(Object obj)
        {
            if (obj == null || PendingDestroy.Contains(obj)) return;
            PendingDestroy.Add(obj);
        }

        /// <summary>Carries out the Destroy calls made so far, as the end of a frame does.</summary>
        public static void DestroyPending()
        {
            foreach (Object obj in PendingDestroy.ToArray()) DestroyNow(obj);
            PendingDestroy.Clear();
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj == null) return;
            if (obj is GameObject go) DestroyGameObject(go);
            else if (obj is Component c) DestroyComponent(c, true);
            else obj._destroyed = true;
        }

        static void DestroyGameObject(GameObject go)
        {
            if (go._destroyed) return;
            bool wasActive = go.activeInHierarchy;
            foreach (Transform child in go.transform.Children.ToArray()) DestroyGameObject(child.gameObject);
            foreach (Component c in go.ComponentList.ToArray())
            {
                if (c is MonoBehaviour mb && mb._awoken)
                {
                    mb.StopAllCoroutines();
                    if (wasActive && mb.enabled) Messages.Call(mb, "OnDisable");
                    Messages.Call(mb, "OnDestroy");
                }
            }
            foreach (Component c in go.ComponentList.ToArray()) DestroyComponent(c, false);
            go._destroyed = true;
            Objects.Remove(go);
        }

        static void DestroyComponent(Component c, bool messages)
        {
            if (c._destroyed) return;
            // Destroying a Transform takes its whole GameObject here; Unity refuses to destroy a
            // Transform and logs an error instead.
            if (c is Transform && messages) { DestroyGameObject(c.gameObject); return; }
            if (messages && c is MonoBehaviour mb && mb._awoken)
            {
                mb.StopAllCoroutines();
                if (c.gameObject.activeInHierarchy && mb.enabled) Messages.Call(mb, "OnDisable");
                Messages.Call(mb, "OnDestroy");
            }
            c.OnDetached();
            c._destroyed = true;
            if (messages) c.gameObject.RemoveComponent(c);
        }

        /// <summary>Destroys every object of the current scene, as a scene switch does.</summary>
        public static void UnloadScene()
        {
            foreach (GameObject go in Objects.Where(o => o.transform.parent == null).ToArray()) DestroyGameObject(go);
            _fixedAccumulator = 0f;
        }

        #endregion

        public static GameObject Find(string path)
        {
            string[] parts = path.TrimStart('/').Split(new[] { '/' }, 2);
            foreach (GameObject go in Objects.ToArray())
            {
                // Inactive objects match here too; Unity's GameObject.Find returns only active
                // ones.
                if (go._destroyed || go.name != parts[0]) continue;
                if (parts.Length == 1)
                {
                    if (go.transform.parent == null || !path.Contains("/")) return go;
                    continue;
                }
                if (go.transform.parent != null) continue;
                Transform t = go.transform.Find(parts[1]);
                if (t != null) return t.gameObject;
            }
            return null;
        }

        static IEnumerable<MonoBehaviour> Behaviours()
        {
            var list = new List<MonoBehaviour>();
            foreach (GameObject go in Objects.ToArray())
            {
                if (go._destroyed || !go.activeInHierarchy) continue;
                foreach (Component c in go.ComponentList)
                    if (c is MonoBehaviour mb && !c._destroyed) list.Add(mb);
            }
            return list;
        }

        static void Broadcast(string message, IEnumerable<MonoBehaviour> behaviours)
        {
            foreach (MonoBehaviour mb in behaviours)
                if (!mb._destroyed && mb.enabled && mb._started && mb.gameObject.activeInHierarchy)
                    Messages.Call(mb, message);
        }

        /// <summary>
        /// Opens the next frame: the clock moves on and every active, enabled behaviour that has not had
        /// its Start gets it, before the frame's input, UI events and Update. Step carries on a frame opened here.
        /// </summary>
        public static void BeginFrame()
        {
            if (_frameBegun) return;
            _frameBegun = true;
            Time.BeginFrame();
            foreach (MonoBehaviour mb in Behaviours())
            {
                if (mb._started || mb._destroyed || !mb.enabled || !mb.gameObject.activeInHierarchy) continue;
                mb._started = true;
                Messages.Call(mb, "Start");
            }
        }

        /// <summary>One frame of 1/60 s unscaled.</summary>
        public static void Step()
        {
            BeginFrame();
            _frameBegun = false;

            _fixedAccumulator += Time.deltaTime;
            float frameDelta = Time.deltaTime;
            // Nothing caps the fixed steps run in one frame; Unity limits that catch-up with
            // Time.maximumDeltaTime.
            while (_fixedAccumulator >= Time.fixedDeltaTime - 1e-6f && Time.timeScale > 0f)
            {
                _fixedAccumulator -= Time.fixedDeltaTime;
                Time.deltaTime = Time.fixedDeltaTime;
                Broadcast("FixedUpdate", Behaviours());
                Physics2D.Step();
                Time.deltaTime = frameDelta;
            }
            Time.deltaTime = frameDelta;

            Broadcast("Update", Behaviours());
            Coroutines.Tick(Behaviours());
            Broadcast("LateUpdate", Behaviours());

            DestroyPending();
            EndOfFrame?.Invoke();
            InputFeed.EndFrame();
        }
    }
}
