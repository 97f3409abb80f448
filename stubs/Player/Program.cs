// Stand-in for the Unity player: lays out the data, registers the game's views, loads the first scene and runs frames on command.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Headless;
using UnityEngine.UI;

public static class Program
{
    public static int Main(string[] args)
    {
        try { Boot.Start(args); }
        catch (ArgumentException e) { Console.Error.WriteLine(e.Message); return 2; }
        Engine.RunSeconds(1f);
        string line;
        while (!Engine.quitRequested && (line = Console.ReadLine()) != null)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#")) continue;
            try { Boot.Command(line, Console.WriteLine); }
            catch (Exception e) { Console.WriteLine("! " + e.Message); }
        }
        PlayerPrefs.Save();
        return 0;
    }
}

/// <summary>The player's start and commands (DESIGN.md section 5); the tests drive the game through it too.</summary>
public static class Boot
{
    public static void Start(string[] args)
    {
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        string scene = "LoadingScene";
        // Unity chooses persistentDataPath for each app and does not let the game assign it. This
        // player uses a .bubble-player folder in the user's home instead, unless --persistent
        // names another folder.
        string persistent = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".bubble-player");
        // Debug.isDebugBuild, Screen.width, Screen.height and Application.systemLanguage are
        // read-only in Unity, where the build, the display and the device set them. Here they
        // start as a release build, 720x1280 and English, and the options below can change them.
        Debug.isDebugBuild = false;
        Screen.width = 720;
        Screen.height = 1280;
        Application.systemLanguage = SystemLanguage.English;
        AndroidJavaClass.onlineParams.Clear();
        for (int i = 0; i < args.Length; i++)
        {
            switch (args[i])
            {
                case "--persistent": persistent = Path.GetFullPath(args[++i]); break;
                case "--development": Debug.isDebugBuild = true; break;
                case "--language":
                    string lang = args[++i];
                    if (lang != "cn" && lang != "en") throw new ArgumentException("--language takes cn or en");
                    Application.systemLanguage = lang == "cn" ? SystemLanguage.ChineseSimplified : SystemLanguage.English;
                    break;
                case "--param":
                    string[] kv = args[++i].Split(new[] { '=' }, 2);
                    if (kv.Length != 2) throw new ArgumentException("--param takes KEY=VALUE");
                    AndroidJavaClass.onlineParams[kv[0]] = kv[1];
                    break;
                case "--screen":
                    var wh = args[++i].Split('x');
                    Screen.width = int.Parse(wh[0]);
                    Screen.height = int.Parse(wh[1]);
                    break;
                default:
                    if (args[i].StartsWith("--")) throw new ArgumentException("unknown option " + args[i]);
                    scene = args[i];
                    break;
            }
        }
        Engine.Reset();
        Application.persistentDataPath = persistent;
        Directory.CreateDirectory(persistent);
        Application.streamingAssetsPath = Path.Combine(persistent, "StreamingAssets");
        LayData(Path.Combine(AppContext.BaseDirectory, "StreamingAssets"), Application.streamingAssetsPath);
        Views.RegisterAll();
        Engine.LoadFirstScene(scene);
    }

    /// <summary>Writes each source .json as the encrypted .zyc the game reads, the step Unity's build did.</summary>
    public static void LayData(string source, string target)
    {
        if (Directory.Exists(target)) Directory.Delete(target, true);
        foreach (var file in Directory.GetFiles(source, "*.json", SearchOption.AllDirectories))
        {
            string rel = Path.GetRelativePath(source, file);
            string dest = Path.Combine(target, Path.ChangeExtension(rel, ".zyc"));
            Directory.CreateDirectory(Path.GetDirectoryName(dest));
            File.WriteAllBytes(dest, Encrypter.Encrypt(File.ReadAllBytes(file)));
        }
    }

    public static void Command(string line, Action<string> print)
    {
        var parts = line.Split(new[] { ' ' }, 2);
        string verb = parts[0], rest = parts.Length > 1 ? parts[1].Trim() : "";
        switch (verb)
        {
            case "wait": Engine.RunSeconds(float.Parse(rest)); return;
            case "key": Input.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), rest, true)); break;
            case "gui": Engine.guiPress = rest; break;
            case "show": Show(print); return;
            case "quit": Application.Quit(); return;
            case "click":
                if (!Pointer.Click(Target(rest))) print("! " + rest + " takes no clicks");
                break;
            case "down": case "drag": case "up":
            {
                var (path, pos) = PathAndPosition(rest);
                var go = Target(path);
                bool ok = verb == "down" ? Pointer.Down(go, pos) : verb == "drag" ? Pointer.Drag(go, pos) : Pointer.Up(go, pos);
                if (!ok) print("! " + path + " takes no pointer events");
                break;
            }
            case "type":
            {
                int split = rest.IndexOf(' ');
                string path = split < 0 ? rest : rest.Substring(0, split), text = split < 0 ? "" : rest.Substring(split + 1);
                var field = Target(path).GetComponent<InputField>() ?? throw new ArgumentException(path + " has no InputField");
                field.text = text;
                field.onEndEdit.Invoke(text);
                break;
            }
            case "pick":
            {
                var (path, index) = (rest.Substring(0, rest.LastIndexOf(' ')), int.Parse(rest.Substring(rest.LastIndexOf(' ') + 1)));
                var dropdown = Target(path).GetComponent<Dropdown>() ?? throw new ArgumentException(path + " has no Dropdown");
                dropdown.value = index;
                break;
            }
            default: throw new ArgumentException("unknown command " + verb);
        }
        Engine.Frame();
    }

    static GameObject Target(string path) { return Engine.FindByPath(path) ?? throw new ArgumentException("no object at " + path); }

    static (string, Vector2) PathAndPosition(string rest)
    {
        var p = rest.Split(' ');
        int n = p.Length;
        return (string.Join(" ", p.Take(n - 2)), new Vector2(float.Parse(p[n - 2]), float.Parse(p[n - 1])));
    }

    /// <summary>The screen: active texts, toggles, input fields, dropdowns and buttons, with their paths.</summary>
    public static void Show(Action<string> print)
    {
        print("scene " + UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        foreach (var go in Engine.AllObjects().Where(g => g.activeInHierarchy))
        {
            string path = Engine.PathOf(go);
            var text = go.GetComponent<Text>();
            if (text != null && text.enabled && !string.IsNullOrEmpty(text.text)) print("text   " + path + ": " + text.text.Replace("\n", "\\n"));
            var toggle = go.GetComponent<Toggle>();
            if (toggle != null) print("toggle " + path + ": " + (toggle.isOn ? "on" : "off"));
            var input = go.GetComponent<InputField>();
            if (input != null) print("input  " + path + ": " + input.text);
            var dropdown = go.GetComponent<Dropdown>();
            if (dropdown != null && dropdown.options.Count > 0) print("pick   " + path + ": " + dropdown.value + " " + dropdown.options[dropdown.value].text);
            var button = go.GetComponent<Button>();
            if (button != null) print("button " + path + (button.interactable && Pointer.Hittable(go) ? "" : " (takes no clicks)"));
        }
        foreach (var label in Engine.guiLabels) print("gui    " + label);
    }
}
