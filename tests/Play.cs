using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Headless;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Starts the game in the player's runtime, as `dotnet run --project stubs/Player` does, and drives it.</summary>
static class Play
{
    public static readonly List<string> Log = new List<string>();

    static Play()
    {
        Engine.LogHandler = (type, text) => Log.Add(type == LogType.Log ? text : "[" + type + "] " + text);
    }

    public static string NewDir()
    {
        string dir = Path.Combine(Path.GetTempPath(), "bubble-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        return dir;
    }

    /// <summary>Starts a scene with a persistent folder (a new one unless given) and runs a second of frames.</summary>
    public static string Start(string scene = "LoadingScene", string persistent = null, params string[] options)
    {
        persistent = persistent ?? NewDir();
        Log.Clear();
        FreshProcess();
        Boot.Start(options.Concat(new[] { "--persistent", persistent, scene }).ToArray());
        Engine.RunSeconds(1f);
        return persistent;
    }

    /// <summary>What a new process of the player starts without: loaded texts, the user, static event subscribers.</summary>
    static void FreshProcess()
    {
        const BindingFlags statics = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
        foreach (var field in typeof(LocalUser).Assembly.GetTypes().SelectMany(t => t.GetFields(statics)))
            if (typeof(Delegate).IsAssignableFrom(field.FieldType) && !field.IsInitOnly && !field.IsLiteral) field.SetValue(null, null);
        ((System.Collections.IDictionary)typeof(TextManager).GetField("_texts", statics).GetValue(null)).Clear();
        typeof(LocalUser).GetField("_instance", statics).SetValue(null, null);
        typeof(Settings).GetField("_values", statics).SetValue(null, null);
    }

    public static void Wait(float seconds) { Engine.RunSeconds(seconds); }

    public static void Do(params string[] commands)
    {
        foreach (var c in commands) Boot.Command(c, line => Log.Add(line));
    }

    /// <summary>What `show` prints.</summary>
    public static string Screen()
    {
        var lines = new List<string>();
        Boot.Show(lines.Add);
        return string.Join("\n", lines);
    }

    /// <summary>Runs frames until the condition holds (fails after the given seconds).</summary>
    public static void Until(Func<bool> condition, float seconds = 10f)
    {
        for (int i = 0; i < seconds * 60; i++)
        {
            if (condition()) return;
            Engine.Frame();
        }
        Assert.True(condition(), "timed out; log:\n" + string.Join("\n", Log.TakeLast(30)));
    }

    /// <summary>Closes a battle's tutorial and its item mask, if shown, as a player would: the mask's tap arms the free item, which is then put back.</summary>
    public static void CloseTutorials()
    {
        const string views = "Director/GlobalCanvas/AlertViewManager(Clone)/";
        if (Screen().Contains(views + "TutorialView/CloseButton"))
        {
            Do("click " + views + "TutorialView/CloseButton");
            Wait(1);
        }
        if (Screen().Contains(views + "TutorialMaskView/Mask"))
        {
            Do("click " + views + "TutorialMaskView/Mask");
            Wait(1);
            Do("click BattleUI/Canvas1/MagicItemCancelButton");
        }
    }

    public static string[] Errors() { return Log.Where(l => l.StartsWith("[Exception]") || l.StartsWith("[Error]")).ToArray(); }
}
