// Stand-in for UnityEngine's player services: Application, Time, Debug, Screen, Input, PlayerPrefs, Resources, WWW, GUI, attributes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using UnityEngine.Headless;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16 }
    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
    public enum SystemLanguage { Chinese = 6, English = 10, French = 14, German = 15, Japanese = 22, Korean = 23, ChineseSimplified = 40, ChineseTraditional = 41, Unknown = 42 }
    public enum LogType { Error, Assert, Warning, Log, Exception }
    public enum KeyCode { None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32, Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9, A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z, Delete = 127, UpArrow = 273, DownArrow, RightArrow, LeftArrow, RightShift = 303, LeftShift, RightControl, LeftControl, Mouse0 = 323, Mouse1, Mouse2 }

    public static class Application
    {
        /// <summary>
        /// Always false, as in a built player, even when running from a development setup.
        /// </summary>
        public static bool isEditor { get { return false; } }
        public static RuntimePlatform platform = RuntimePlatform.Android;
        public static string version { get { return "1.0"; } }
        public static string identifier = "com.bubble.game";
        public static string persistentDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".bubble");
        public static string streamingAssetsPath = Path.Combine(Path.GetTempPath(), "bubble-streaming");
        public static string dataPath = AppContext.BaseDirectory;
        public static SystemLanguage systemLanguage = SystemLanguage.English;
        public static NetworkReachability internetReachability { get { return NetworkReachability.NotReachable; } }
        public static int targetFrameRate = -1;
        /// <summary>
        /// Unlike Unity, which exits the player, this only raises a flag that makes
        /// Engine.RunFrames stop and writes PlayerPrefs to disk.
        /// </summary>
        public static void Quit() { Debug.Trace("Application.Quit"); Engine.quitRequested = true; PlayerPrefs.Save(); }
        [Obsolete] public static void LoadLevel(string name) { SceneManager.LoadScene(name); }
    }

    public static class Time
    {
        internal const float frameDelta = 1f / 60f;
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        /// <summary>
        /// Changing this does not change how often FixedUpdate runs, because Engine.Frame sends
        /// FixedUpdate exactly once per frame.
        /// </summary>
        public static float fixedDeltaTime = frameDelta;
        public static float timeScale = 1f;
        public static int frameCount { get; private set; }
        internal static void Advance()
        {
            frameCount++;
            deltaTime = frameDelta * timeScale;
            time += deltaTime;
        }
    }

    public static class Debug
    {
        public static bool isDebugBuild;
        public static void Log(object message) { Engine.LogHandler(LogType.Log, Convert.ToString(message)); }
        public static void LogWarning(object message) { Engine.LogHandler(LogType.Warning, Convert.ToString(message)); }
        public static void LogError(object message) { Engine.LogHandler(LogType.Error, Convert.ToString(message)); }
        public static void LogException(Exception e) { Engine.LogHandler(LogType.Exception, e.ToString()); }
        internal static void Trace(string text) { Engine.LogHandler(LogType.Log, "[engine] " + text); }
    }

    public static class Screen
    {
        public static int width = 720;
        public static int height = 1280;
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> queued = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), held = new HashSet<KeyCode>();
        static readonly HashSet<int> buttonsHeld = new HashSet<int>();
        public static Vector3 mousePosition;
        public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }
        /// <summary>
        /// A key from PressKey counts as held only in the frame in which it is down, because
        /// EndFrame removes the down keys from held; in Unity, GetKey stays true until the key is
        /// released.
        /// </summary>
        public static bool GetKey(KeyCode key) { return held.Contains(key); }
        public static bool GetMouseButton(int button) { return buttonsHeld.Contains(button); }

        /// <summary>Player side: a key pressed for the next frame (down and held in it).</summary>
        public static void PressKey(KeyCode key) { queued.Add(key); }
        /// <summary>Player side: the pointer's button held or released at a screen position.</summary>
        public static void SetPointer(Vector2 position, bool pressed)
        {
            mousePosition = position;
            // Only button 0 is ever set, so GetMouseButton(1) and GetMouseButton(2) always give
            // false.
            if (pressed) buttonsHeld.Add(0); else buttonsHeld.Remove(0);
        }
        internal static void BeginFrame() { down.UnionWith(queued); held.UnionWith(queued); queued.Clear(); }
        internal static void EndFrame() { held.ExceptWith(down); down.Clear(); }
        internal static void Clear() { queued.Clear(); down.Clear(); held.Clear(); buttonsHeld.Clear(); }
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, string> values;
        /// <summary>
        /// Prefs live in a JSON file under persistentDataPath and are read once, on first use,
        /// instead of in the platform's own preference storage.
        /// </summary>
        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }
        static Dictionary<string, string> Values
        {
            get
            {
                if (values != null) return values;
                values = File.Exists(FilePath)
                    ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath))
                    : new Dictionary<string, string>();
                return values;
            }
        }
        public static void SetString(string key, string value) { Values[key] = value; }
        public static string GetString(string key, string defaultValue = "") { return Values.TryGetValue(key, out var v) ? v : defaultValue; }
        public static void DeleteAll() { Values.Clear(); }
        public static void Save()
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(FilePath, JsonSerializer.Serialize(Values));
        }
        internal static void Reload() { values = null; }
    }

    public static class Resources
    {
        public static Object Load(string path) { return Engine.LoadPrefab(path); }
    }

    public class TextAsset : Object
    {
        readonly string content;
        public TextAsset() : this("") { }
        public TextAsset(string text) { content = text; }
        public string text { get { return content; } }
    }

    /// <summary>Reads file:// URLs at once; any other URL fails, as there is no network.</summary>
    public class WWW : CustomYieldInstruction, IDisposable
    {
        public string url { get; private set; }
        public byte[] bytes { get; private set; }
        public string error { get; private set; }
        public bool isDone { get { return true; } }
        public Dictionary<string, string> responseHeaders { get; private set; }
        public override bool keepWaiting { get { return false; } }

        public WWW(string url)
        {
            this.url = url;
            responseHeaders = new Dictionary<string, string>();
            bytes = new byte[0];
            if (!url.StartsWith("file://")) { error = "Cannot resolve destination host"; return; }
            string path = Uri.UnescapeDataString(url.Substring("file://".Length));
            try { bytes = File.ReadAllBytes(path); }
            catch (Exception e) { error = e is FileNotFoundException || e is DirectoryNotFoundException ? "Couldn't open file " + path : e.Message; }
        }
        public void Dispose() { }
    }

    public static class GUI
    {
        /// <summary>True in the frame in which the player's "gui LABEL" command presses this button.</summary>
        public static bool Button(Rect position, string text)
        {
            Engine.guiLabels.Add(text);
            // Clearing guiPress means only the first button with that label drawn in a frame
            // returns true.
            if (Engine.guiPress != text) return false;
            Engine.guiPress = null;
            return true;
        }
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)] public sealed class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
    }
}
