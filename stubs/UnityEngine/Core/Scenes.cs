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
        internal readonly string name;
        internal SceneData(string name) { this.name = name; }
    }

    public struct Scene
    {
        internal readonly SceneData data;
        internal Scene(SceneData data) { this.data = data; }
        public string name { get { return data?.name; } }
    }

    public static class SceneManager
    {
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;

        public static Scene GetActiveScene() { return new Scene(Engine.activeScene); }

        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            if (!Engine.CheckScene(sceneName)) return;
            Engine.pendingLoads.Add(() => Load(sceneName, mode));
        }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            if (!Engine.CheckScene(sceneName)) return null;
            return new AsyncOperation(() => Load(sceneName, mode));
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            var data = Engine.scenes.FirstOrDefault(s => s.name == sceneName);
            if (data == null) { Debug.LogError("Scene to unload is invalid"); return null; }
            // Here, unloading the only loaded scene goes ahead. Unity refuses it, logs that
            // unloading the last loaded scene is not supported, and returns null.
            return new AsyncOperation(() => Unload(data));
        }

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
            Engine.scenes.Remove(data);
            if (Engine.activeScene == data) Engine.activeScene = Engine.scenes.LastOrDefault();
            sceneUnloaded?.Invoke(new Scene(data));
        }
    }
}
