// Stand-in for the Unity player loop: scenes and their builders, messages by name (Awake, OnEnable, Start, FixedUpdate,
// Update, LateUpdate, OnDisable, OnDestroy), deferred Destroy and one frame per call of Frame().
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    internal sealed class SceneData
    {
        static int nextHandle;
        public readonly int handle = ++nextHandle;
        public readonly string name;
        public readonly List<GameObject> roots = new List<GameObject>();
        public bool isLoaded = true;

        public SceneData(string name) => this.name = name;
    }

    public static class EngineLoop
    {
        public const float FrameTime = 1f / 60f;

        static readonly Dictionary<string, Action<Scene>> builders = new Dictionary<string, Action<Scene>>();
        static readonly Dictionary<(Type, string, int), MethodInfo> messages = new Dictionary<(Type, string, int), MethodInfo>();
        static readonly List<(Object obj, float time)> destroyQueue = new List<(Object, float)>();
        static readonly List<SceneData> scenes = new List<SceneData>();
        static readonly List<(string name, AsyncOperation op)> loadRequests = new List<(string, AsyncOperation)>();
        static int buildingDepth;
        static int assetDepth;
        static string dataPath;

        internal static readonly SceneData DontDestroyScene = new SceneData("DontDestroyOnLoad");
        internal static SceneData ActiveScene;
        internal static readonly CoroutineScheduler Coroutines = new CoroutineScheduler();

        /// <summary>Every error and exception the game logged, as Unity's console would show them.</summary>
        public static readonly List<string> Errors = new List<string>();

        /// <summary>Raised after each fixed step's FixedUpdate calls: the physics stand-in moves bodies and sends contacts here.</summary>
        public static event Action PhysicsStep;

        /// <summary>Set by Application.Quit.</summary>
        public static bool QuitRequested { get; internal set; }

        /// <summary>The folder behind Application.persistentDataPath and PlayerPrefs (a setting: GAME_DATA_PATH, else ./data).</summary>
        public static string DataPath
        {
            get
            {
                if (dataPath == null)
                {
                    DataPath = Environment.GetEnvironmentVariable("GAME_DATA_PATH") ?? Path.Combine(Directory.GetCurrentDirectory(), "data");
                }
                return dataPath;
            }
            set
            {
                dataPath = Path.GetFullPath(value);
                Directory.CreateDirectory(dataPath);
            }
        }

        internal static SceneData SceneForNewObject => assetDepth > 0 ? null : ActiveScene ??= NewScene("Untitled");

        internal static bool Building => buildingDepth > 0;

        /// <summary>Registers the code that builds a scene, as the scene file would hold it.</summary>
        public static void RegisterScene(string name, Action<Scene> build) => builders[name] = build;

        /// <summary>Objects created inside the scope are assets (prefabs): in no scene, they get no messages.</summary>
        public static IDisposable AssetScope()
        {
            assetDepth++;
            return new Scope(() => assetDepth--);
        }

        /// <summary>Loads the first scene at once, as the player does at start-up.</summary>
        public static void LoadFirstScene(string name) => LoadNow(name, LoadSceneMode.Single, null);

        public static void Frames(int count)
        {
            for (int i = 0; i < count && !QuitRequested; i++)
            {
                Frame();
            }
        }

        public static void Frame()
        {
            Time.BeginFrame();
            Input.BeginFrame();
            RunStarts();
            while (Time.fixedTime + Time.fixedDeltaTime <= Time.time + 1e-5f)
            {
                Time.BeginFixedStep();
                foreach (Behaviour b in LiveBehaviours())
                {
                    CallIfLive(b, "FixedUpdate");
                }
                PhysicsStep?.Invoke();
                Coroutines.Resume(CoroutinePhase.Fixed);
                Time.EndFixedStep();
                RunStarts();
            }
            foreach (Behaviour b in LiveBehaviours())
            {
                CallIfLive(b, "Update");
            }
            Coroutines.Resume(CoroutinePhase.Update);
            foreach (Behaviour b in LiveBehaviours())
            {
                CallIfLive(b, "LateUpdate");
            }
            Coroutines.Resume(CoroutinePhase.EndOfFrame);
            foreach (var item in destroyQueue.ToArray())
            {
                if (item.time <= Time.time + 1e-5f)
                {
                    destroyQueue.Remove(item);
                    DestroyNow(item.obj);
                }
            }
            while (loadRequests.Count > 0)
            {
                var request = loadRequests[0];
                loadRequests.RemoveAt(0);
                LoadNow(request.name, LoadSceneMode.Single, request.op);
            }
        }

        /// <summary>Sends OnApplicationQuit to every object, as the player does when it closes.</summary>
        public static void Quit()
        {
            foreach (Behaviour b in LiveBehaviours(true))
            {
                Call(b, "OnApplicationQuit");
            }
        }

        /// <summary>Sends a message to every component of every active object, as PUN and the engine do for global callbacks.</summary>
        public static void Broadcast(string method, params object[] args)
        {
            foreach (GameObject go in SceneObjects().Where(g => g.activeInHierarchy).ToArray())
            {
                foreach (Component c in go.components.ToArray())
                {
                    if (c is MonoBehaviour && c.IsAlive)
                    {
                        Call(c, method, args);
                    }
                }
            }
        }

        internal static void Send(GameObject go, string method, object arg)
        {
            foreach (Component c in go.components.ToArray())
            {
                if (c is MonoBehaviour && c.IsAlive)
                {
                    Call(c, method, arg == null ? Array.Empty<object>() : new[] { arg });
                }
            }
        }

        // ---- scenes ----

        static SceneData NewScene(string name)
        {
            var scene = new SceneData(name);
            scenes.Add(scene);
            return scene;
        }

        internal static IEnumerable<GameObject> SceneRoots() =>
            scenes.Append(DontDestroyScene).SelectMany(s => s.roots).ToArray();

        internal static IEnumerable<GameObject> SceneObjects() =>
            SceneRoots().SelectMany(r => GameObject.Walk(r, true)).Where(g => g.IsAlive).ToArray();

        internal static void RequestLoad(string name, AsyncOperation op) => loadRequests.Add((name, op));

        static void LoadNow(string name, LoadSceneMode mode, AsyncOperation op)
        {
            if (!builders.TryGetValue(name, out Action<Scene> build))
            {
                Debug.LogError($"Scene '{name}' couldn't be loaded because it has not been added to the build settings.");
                return;
            }
            if (mode == LoadSceneMode.Single)
            {
                foreach (SceneData old in scenes.ToArray())
                {
                    foreach (GameObject root in old.roots.ToArray())
                    {
                        DestroyNow(root);
                    }
                    old.isLoaded = false;
                    scenes.Remove(old);
                }
                destroyQueue.RemoveAll(d => !d.obj.IsAlive);
            }
            SceneData scene = NewScene(name);
            ActiveScene = scene;
            Time.OnLevelLoaded();
            buildingDepth++;
            try
            {
                build(new Scene(scene));
            }
            finally
            {
                buildingDepth--;
            }
            foreach (GameObject root in scene.roots.ToArray())
            {
                Activate(root);
            }
            op?.Complete();
            SceneManager.RaiseSceneLoaded(new Scene(scene), mode);
        }

        // ---- lifetime and messages ----

        static readonly Dictionary<Type, int> orders = new Dictionary<Type, int>();

        static int OrderOf(Type t)
        {
            if (!orders.TryGetValue(t, out int order))
            {
                orders[t] = order = t.GetCustomAttribute<DefaultExecutionOrder>(true)?.order ?? 0;
            }
            return order;
        }

        // Every behaviour ever added, in creation order, and that list sorted by execution order (rebuilt when it grows).
        static readonly List<Behaviour> behaviours = new List<Behaviour>();
        static Behaviour[] ordered = new Behaviour[0];
        static bool orderDirty;

        internal static void Register(Component c)
        {
            if (c is Behaviour b)
            {
                behaviours.Add(b);
                orderDirty = true;
            }
        }

        static IEnumerable<Behaviour> LiveBehaviours(bool includeDisabled = false)
        {
            if (orderDirty)
            {
                behaviours.RemoveAll(b => !b.IsAlive);
                ordered = behaviours.OrderBy(b => OrderOf(b.GetType())).ToArray();
                orderDirty = false;
            }
            return ordered.Where(b => b.IsAlive && (includeDisabled || b.enabled) && b.gameObject.activeInHierarchy && !b.gameObject.IsAsset).ToArray();
        }

        static void CallIfLive(Behaviour b, string method)
        {
            if (b.IsAlive && b.enabled && b.gameObject.activeInHierarchy)
            {
                Call(b, method);
            }
        }

        static void RunStarts()
        {
            // Objects made during a Start also start before any FixedUpdate or Update, as in Unity.
            Behaviour[] pending;
            while ((pending = LiveBehaviours().Where(b => !b.started && b.awoken).ToArray()).Length > 0)
            {
                foreach (Behaviour b in pending.Where(b => !b.started && b.IsAlive && b.enabled && b.gameObject.activeInHierarchy))
                {
                    b.started = true;
                    Call(b, "Start");
                }
            }
        }

        internal static void OnComponentAdded(Component c)
        {
            Register(c);
            if (!Building && !c.gameObject.IsAsset && c.gameObject.activeInHierarchy)
            {
                Wake(new[] { c });
            }
        }

        internal static void OnEnabledChanged(Behaviour b)
        {
            if (Building || !b.awoken || b.gameObject.IsAsset || !b.gameObject.activeInHierarchy)
            {
                return;
            }
            if (b.enabled && !b.enabledCalled)
            {
                b.enabledCalled = true;
                Call(b, "OnEnable");
            }
            else if (!b.enabled && b.enabledCalled)
            {
                b.enabledCalled = false;
                Call(b, "OnDisable");
            }
        }

        internal static void OnActiveChanged(GameObject go, bool wasActive)
        {
            bool now = go.activeInHierarchy;
            if (wasActive == now || go.IsAsset || Building)
            {
                return;
            }
            if (now)
            {
                Activate(go);
            }
            else
            {
                Deactivate(go);
            }
        }

        internal static void Activate(GameObject root)
        {
            if (root.IsAsset || !root.activeInHierarchy)
            {
                return;
            }
            Wake(GameObject.Walk(root, false).SelectMany(g => g.components).ToArray());
        }

        static void Wake(IEnumerable<Component> components)
        {
            foreach (Component c in components.OrderBy(c => OrderOf(c.GetType())).ToArray())
            {
                if (!c.IsAlive || !c.gameObject.activeInHierarchy)
                {
                    continue;
                }
                if (!c.awoken)
                {
                    c.awoken = true;
                    Call(c, "Awake");
                }
                if (c is Behaviour b && b.enabled && !b.enabledCalled && b.IsAlive && b.gameObject.activeInHierarchy)
                {
                    b.enabledCalled = true;
                    Call(b, "OnEnable");
                }
            }
        }

        static void Deactivate(GameObject root)
        {
            foreach (GameObject g in GameObject.Walk(root, true).ToArray())
            {
                foreach (Component c in g.components.ToArray())
                {
                    if (c is Behaviour b && b.enabledCalled)
                    {
                        b.enabledCalled = false;
                        Call(b, "OnDisable");
                    }
                    if (c is MonoBehaviour m)
                    {
                        Coroutines.StopAll(m);
                    }
                }
            }
        }

        internal static void QueueDestroy(Object obj, float delay) => destroyQueue.Add((obj, Time.time + delay));

        internal static void DestroyNow(Object obj)
        {
            if (obj == null)
            {
                return;
            }
            switch (obj)
            {
                case GameObject go:
                    if (go.activeInHierarchy && !go.IsAsset)
                    {
                        Deactivate(go);
                    }
                    GameObject[] all = GameObject.Walk(go, true).ToArray();
                    foreach (GameObject g in all)
                    {
                        foreach (Component c in g.components.ToArray())
                        {
                            if (c.awoken)
                            {
                                Call(c, "OnDestroy");
                            }
                            if (c is MonoBehaviour m)
                            {
                                Coroutines.StopAll(m);
                            }
                        }
                    }
                    if (go.transform.parent != null)
                    {
                        go.transform.parent.children.Remove(go.transform);
                    }
                    else
                    {
                        go.ownScene?.roots.Remove(go);
                    }
                    foreach (GameObject g in all)
                    {
                        g.components.ForEach(c => c.isDestroyed = true);
                        g.isDestroyed = true;
                    }
                    break;
                case Transform _:
                    Debug.LogError("Destroying the transform component is not permitted.");
                    break;
                case Component c:
                    if (c is Behaviour b && b.enabledCalled)
                    {
                        b.enabledCalled = false;
                        Call(b, "OnDisable");
                    }
                    if (c.awoken)
                    {
                        Call(c, "OnDestroy");
                    }
                    if (c is MonoBehaviour mb)
                    {
                        Coroutines.StopAll(mb);
                    }
                    c.gameObject.components.Remove(c);
                    c.isDestroyed = true;
                    break;
                default:
                    obj.isDestroyed = true;
                    break;
            }
        }

        internal static MethodInfo FindMessage(Type type, string name, int argCount)
        {
            var key = (type, name, argCount);
            if (!messages.TryGetValue(key, out MethodInfo method))
            {
                for (Type t = type; t != null && t != typeof(MonoBehaviour) && method == null; t = t.BaseType)
                {
                    method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == argCount && !m.IsGenericMethodDefinition);
                }
                messages[key] = method;
            }
            return method;
        }

        internal static void Call(Component c, string name, params object[] args)
        {
            if (!(c is MonoBehaviour))
            {
                return;
            }
            MethodInfo method = FindMessage(c.GetType(), name, args.Length) ?? (args.Length > 0 ? FindMessage(c.GetType(), name, 0) : null);
            if (method == null)
            {
                return;
            }
            object[] callArgs = method.GetParameters().Length == 0 ? null : args;
            try
            {
                object result = method.Invoke(c, callArgs);
                // Only a Start that returns an IEnumerator is run as a coroutine here; unlike
                // Unity, where collision and trigger messages may also be coroutines, the
                // enumerator any other message returns is dropped and its body never runs.
                if (result is System.Collections.IEnumerator routine && name == "Start" && c.IsAlive)
                {
                    ((MonoBehaviour)c).StartCoroutine(routine);
                }
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
            catch (ArgumentException e)
            {
                Debug.LogException(e);
            }
        }

        sealed class Scope : IDisposable
        {
            readonly Action end;

            public Scope(Action end) => this.end = end;

            public void Dispose() => end();
        }
    }
}
