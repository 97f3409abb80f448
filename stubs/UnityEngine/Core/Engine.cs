// Stand-in for the Unity player loop: scene and prefab registries, lifecycle messages, coroutines, deferred destroy, frames.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine.Headless
{
    public static class Engine
    {
        public static event Action FixedStep;
        /// <summary>Receives every log line (type, text); prints to the console by default.</summary>
        public static Action<LogType, string> LogHandler = (type, text) =>
            Console.WriteLine(type == LogType.Log ? text : "[" + type + "] " + text);
        public static bool quitRequested;
        public static string guiPress;
        public static readonly List<string> guiLabels = new List<string>();

        static readonly Dictionary<string, Action> sceneBuilders = new Dictionary<string, Action>();
        static readonly Dictionary<string, Func<GameObject>> prefabBuilders = new Dictionary<string, Func<GameObject>>();
        static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
        static GameObject prefabHolder;

        internal static readonly List<GameObject> live = new List<GameObject>();
        internal static readonly List<SceneData> scenes = new List<SceneData>();
        internal static readonly SceneData ddolScene = new SceneData("DontDestroyOnLoad");
        internal static SceneData activeScene;
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<AsyncOperation> asyncOps = new List<AsyncOperation>();
        internal static readonly List<Action> pendingLoads = new List<Action>();
        static readonly List<(Object obj, float at)> destroyQueue = new List<(Object, float)>();
        static readonly List<Behaviour> pendingStart = new List<Behaviour>();
        static int building;
        static SceneData buildingScene;
        static bool buildingPrefab;
        static readonly List<Component> builtComponents = new List<Component>();

        public static void RegisterScene(string name, Action build) { sceneBuilders[name] = build; }
        public static void RegisterPrefab(string path, Func<GameObject> build) { prefabBuilders[path] = build; prefabs.Remove(path); }
        internal static bool CheckScene(string name)
        {
            if (sceneBuilders.ContainsKey(name)) return true;
            Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
            return false;
        }

        /// <summary>Loads a scene at once (the player's first scene; tests).</summary>
        public static void LoadFirstScene(string name) { if (CheckScene(name)) SceneManager.Load(name, LoadSceneMode.Single); }

        internal static Object LoadPrefab(string path)
        {
            if (prefabs.TryGetValue(path, out var p) && p) return p;
            if (!prefabBuilders.TryGetValue(path, out var build)) return null;
            // Prefabs are built as real GameObjects under an inactive holder that belongs to no
            // scene. They never get Awake and never appear in AllObjects, whereas Unity keeps
            // prefabs as assets outside every scene.
            if (!prefabHolder) { prefabHolder = new GameObject("Prefabs"); live.Remove(prefabHolder); prefabHolder.SetActive(false); prefabHolder.sceneData = null; }
            bool wasPrefab = buildingPrefab;
            buildingPrefab = true;
            BeginBuild();
            try
            {
                p = build();
                p.transform.SetParent(prefabHolder.transform, false);
            }
            finally { EndBuild(); buildingPrefab = wasPrefab; }
            return prefabs[path] = p;
        }

        internal static void BuildScene(SceneData data)
        {
            var old = buildingScene;
            buildingScene = data;
            BeginBuild();
            try { sceneBuilders[data.name](); }
            catch (Exception e) { Debug.LogException(e); }
            finally { EndBuild(); buildingScene = old; }
        }

        internal static SceneData TargetScene() { return buildingPrefab ? null : buildingScene ?? activeScene ?? NewDefaultScene(); }
        static SceneData NewDefaultScene() { activeScene = new SceneData("Untitled"); scenes.Add(activeScene); return activeScene; }

        internal static void Register(GameObject go)
        {
            go.sceneData = TargetScene();
            if (!buildingPrefab) live.Add(go);
        }

        public static IEnumerable<GameObject> AllObjects()
        {
            foreach (var g in live.ToList()) if (Object.Alive(g) && g.transform.root.gameObject.sceneData != null) yield return g;
        }

        /// <summary>The object at a hierarchy path "Root/Child/...", active or not, in any loaded scene;
        /// "Name[2]" is the third of the siblings (or roots) with that name.</summary>
        public static GameObject FindByPath(string path)
        {
            GameObject found = null;
            foreach (var part in path.Trim('/').Split('/'))
            {
                int index = 0, open = part.LastIndexOf('[');
                string name = part;
                if (open > 0 && part.EndsWith("]") && int.TryParse(part.Substring(open + 1, part.Length - open - 2), out index))
                    name = part.Substring(0, open);
                var candidates = found == null
                    ? AllObjects().Where(g => g.transform.parent == null)
                    : found.transform.children.Where(Object.Alive).Select(t => t.gameObject);
                found = candidates.Where(g => g.name == name).Skip(index).FirstOrDefault();
                if (found == null) return null;
            }
            return found;
        }

        public static string PathOf(GameObject g)
        {
            var names = new List<string>();
            for (var t = g.transform; t != null; t = t.parent)
            {
                var siblings = t.parent != null ? t.parent.children.Where(Object.Alive).Select(c => c.gameObject)
                    : AllObjects().Where(o => o.transform.parent == null);
                int index = siblings.TakeWhile(o => o != t.gameObject).Count(o => o.name == t.name);
                names.Insert(0, index > 0 ? t.name + "[" + index + "]" : t.name);
            }
            return string.Join("/", names);
        }

        internal static void BeginBuild() { building++; }
        internal static void EndBuild()
        {
            // Awake and OnEnable for components made during nested builds wait until the outermost
            // EndBuild, so every object a scene builder creates exists before any of them is
            // woken.
            if (--building > 0) return;
            var list = builtComponents.ToList();
            builtComponents.Clear();
            foreach (var c in list) if (Object.Alive(c)) Refresh(c);
        }

        /// <summary>Brings a component's Awake/OnEnable/OnDisable state in line with its object's activity.</summary>
        internal static void Refresh(Component c)
        {
            if (!(c is Behaviour b) || !Object.Alive(b)) return;
            if (building > 0) { builtComponents.Add(c); return; }
            bool active = b.gameObject.activeInHierarchy;
            if (active && !b.awoken)
            {
                b.awoken = true;
                pendingStart.Add(b);
                Messages.Send(b, "Awake");
                if (!Object.Alive(b)) return;
            }
            bool shouldEnable = b.awoken && b.enabledField && b.gameObject.activeInHierarchy;
            if (shouldEnable && !b.onEnableCalled)
            {
                b.onEnableCalled = true;
                Messages.Send(b, "OnEnable");
            }
            else if (!shouldEnable && b.onEnableCalled)
            {
                b.onEnableCalled = false;
                Messages.Send(b, "OnDisable");
                if (!b.gameObject.activeInHierarchy) StopCoroutines(b as MonoBehaviour);
            }
        }

        internal static void RefreshTree(GameObject go)
        {
            if (building > 0) { builtComponents.AddRange(go.components); foreach (Transform c in go.transform) RefreshTree(c.gameObject); return; }
            foreach (var c in go.components.ToList()) Refresh(c);
            foreach (Transform child in go.transform.children.ToList()) if (Object.Alive(child)) RefreshTree(child.gameObject);
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine(owner, routine);
            coroutines.Add(c);
            c.Step();
            return c;
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            if (owner == null) return;
            foreach (var c in coroutines) if (c.owner == owner) c.Stop();
        }

        internal static void QueueDestroy(Object obj, float delay)
        {
            if (ReferenceEquals(obj, null)) return;
            destroyQueue.Add((obj, Time.time + delay));
        }

        internal static void DestroyNow(Object obj)
        {
            if (!Object.Alive(obj)) return;
            if (obj is GameObject go)
            {
                foreach (var b in go.GetComponentsInChildren<Behaviour>(true).Where(b => b.onEnableCalled).ToList())
                {
                    b.onEnableCalled = false;
                    Messages.Send(b, "OnDisable");
                }
                DestroyTree(go);
                go.transform.parentField?.children.Remove(go.transform);
                live.Remove(go);
            }
            else if (obj is Component c)
            {
                if (c is Transform) { DestroyNow(c.gameObject); return; }
                if (c is Behaviour b && b.onEnableCalled) { b.onEnableCalled = false; Messages.Send(b, "OnDisable"); }
                if (c is Behaviour ab && ab.awoken) Messages.Send(ab, "OnDestroy");
                StopCoroutines(c as MonoBehaviour);
                c.destroyed = true;
                c.gameObject.components.Remove(c);
            }
            else obj.destroyed = true;
        }

        static void DestroyTree(GameObject go)
        {
            foreach (var c in go.components.ToList())
            {
                if (c is Behaviour b && b.awoken && !b.destroyed) Messages.Send(b, "OnDestroy");
                StopCoroutines(c as MonoBehaviour);
                c.destroyed = true;
            }
            foreach (Transform child in go.transform.children.ToList()) { DestroyTree(child.gameObject); live.Remove(child.gameObject); }
            go.destroyed = true;
        }

        static IEnumerable<Behaviour> Running()
        {
            foreach (var g in AllObjects())
                foreach (var c in g.components.ToList())
                    if (c is Behaviour b && b.onEnableCalled && b.started && !b.destroyed) yield return b;
        }

        static void SendAll(string message)
        {
            foreach (var b in Running().ToList())
                if (b.onEnableCalled && !b.destroyed && Messages.Has(b, message)) Messages.Send(b, message);
        }

        /// <summary>Runs one frame of the player loop.</summary>
        public static void Frame()
        {
            // Every frame advances time by a fixed 1/60 s times timeScale, unlike Unity, where
            // deltaTime follows elapsed real time.
            Time.Advance();
            foreach (var op in asyncOps.ToList()) if (op.TryFinish()) asyncOps.Remove(op);
            Input.BeginFrame();
            while (true)
            {
                var ready = pendingStart.Where(b => b.destroyed || b.onEnableCalled).ToList();
                if (ready.Count == 0) break;
                foreach (var b in ready)
                {
                    // One Start may deactivate another object: its Start then waits until it is enabled again.
                    if (!b.destroyed && !b.started && !b.onEnableCalled) continue;
                    pendingStart.Remove(b);
                    if (b.destroyed || b.started) continue;
                    b.started = true;
                    Messages.Send(b, "Start");
                }
            }
            // FixedUpdate is sent exactly once per frame, whereas Unity runs it zero or more times
            // per frame according to fixedDeltaTime and the real time elapsed.
            SendAll("FixedUpdate");
            FixedStep?.Invoke();
            SendAll("Update");
            foreach (var c in coroutines.ToList())
            {
                if (c.done || c.steppedFrame == Time.frameCount) continue;
                if (!Object.Alive(c.owner) || !c.owner.gameObject.activeInHierarchy) { c.Stop(); continue; }
                if (c.Ready()) c.Step();
            }
            coroutines.RemoveAll(c => c.done);
            SendAll("LateUpdate");
            guiLabels.Clear();
            // OnGUI is sent once per frame, whereas Unity calls it once for each GUI event, often
            // several times a frame.
            SendAll("OnGUI");
            guiPress = null;
            foreach (var d in destroyQueue.Where(d => d.at <= Time.time).ToList())
            {
                destroyQueue.Remove(d);
                DestroyNow(d.obj);
            }
            // Scene loads requested during a frame run only at its end, after deferred destroys,
            // so the new scene's objects start in the next frame.
            foreach (var load in pendingLoads.ToList()) { pendingLoads.Remove(load); load(); }
            Input.EndFrame();
        }

        public static void RunFrames(int count) { for (int i = 0; i < count && !quitRequested; i++) Frame(); }
        public static void RunSeconds(float seconds) { RunFrames(Mathf.CeilToInt(seconds / Time.frameDelta)); }

        /// <summary>Unloads everything (tests start from a clean engine).</summary>
        public static void Reset()
        {
            foreach (var g in live.ToList()) if (g.transform.parent == null) DestroyNow(g);
            live.Clear(); scenes.Clear(); coroutines.Clear(); asyncOps.Clear(); pendingLoads.Clear();
            destroyQueue.Clear(); pendingStart.Clear(); builtComponents.Clear();
            activeScene = null; quitRequested = false; guiPress = null;
            Input.Clear();
            PlayerPrefs.Reload();
        }
    }
}
