// Stand-in for UnityEngine.SceneManagement: scenes built by registered code, loaded Single or Additive, sync or async.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.Headless;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    internal sealed class SceneData
    {
        internal string name;
        internal bool loaded = true;
        internal readonly int handle;
        static int next;
        internal SceneData(string name) { this.name = name; handle = ++next; }
    }

    public struct Scene
    {
        internal readonly SceneData data;
        internal Scene(SceneData data) { this.data = data; }
        public string name { get { return data?.name; } }
        public bool isLoaded { get { return data != null && data.loaded; } }
        public int handle { get { return data?.handle ?? 0; } }
        public int buildIndex { get { return Engine.SceneIndex(name); } }
        public bool IsValid() { return data != null; }
        public GameObject[] GetRootGameObjects() { var d = data; return Engine.AllObjects().Where(g => g.transform.parent == null && g.sceneData == d).ToArray(); }
        public static bool operator ==(Scene a, Scene b) { return a.data == b.data; }
        public static bool operator !=(Scene a, Scene b) { return a.data != b.data; }
        public override bool Equals(object o) { return o is Scene s && s.data == data; }
        public override int GetHashCode() { return handle; }
    }

    public static class SceneManager
    {
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;
        public static event UnityAction<Scene, Scene> activeSceneChanged;

        public static int sceneCount { get { return Engine.scenes.Count; } }
        public static Scene GetActiveScene() { return new Scene(Engine.activeScene); }
        public static Scene GetSceneAt(int i) { return new Scene(Engine.scenes[i]); }
        public static Scene GetSceneByName(string name) { return new Scene(Engine.scenes.FirstOrDefault(s => s.name == name)); }
        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.isLoaded) return false;
            var old = Engine.activeScene;
            Engine.activeScene = scene.data;
            activeSceneChanged?.Invoke(new Scene(old), scene);
            return true;
        }

        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            if (!Engine.CheckScene(sceneName)) return;
            Engine.pendingLoads.Add(() => Load(sceneName, mode));
        }
        public static void LoadScene(int index, LoadSceneMode mode = LoadSceneMode.Single) { LoadScene(Engine.SceneName(index), mode); }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            if (!Engine.CheckScene(sceneName)) return null;
            return new AsyncOperation(() => Load(sceneName, mode));
        }
        public static AsyncOperation LoadSceneAsync(int index, LoadSceneMode mode = LoadSceneMode.Single) { return LoadSceneAsync(Engine.SceneName(index), mode); }

        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            var data = Engine.scenes.FirstOrDefault(s => s.name == sceneName);
            if (data == null) { Debug.LogError("Scene to unload is invalid"); return null; }
            return new AsyncOperation(() => Unload(data));
        }
        public static AsyncOperation UnloadSceneAsync(Scene scene) { return scene.isLoaded ? UnloadSceneAsync(scene.name) : null; }

        internal static void Load(string sceneName, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
                foreach (var s in Engine.scenes.ToList()) Unload(s);
            var data = new SceneData(sceneName);
            Engine.scenes.Add(data);
            if (mode == LoadSceneMode.Single || Engine.activeScene == null) Engine.activeScene = data;
            Engine.BuildScene(data);
            Debug.Trace("scene loaded: " + sceneName + " (" + mode + ")");
            sceneLoaded?.Invoke(new Scene(data), mode);
        }

        internal static void Unload(SceneData data)
        {
            foreach (var g in Engine.AllObjects().Where(g => g.transform.parent == null && g.sceneData == data).ToList())
                Engine.DestroyNow(g);
            data.loaded = false;
            Engine.scenes.Remove(data);
            if (Engine.activeScene == data) Engine.activeScene = Engine.scenes.LastOrDefault();
            sceneUnloaded?.Invoke(new Scene(data));
        }
    }
}
