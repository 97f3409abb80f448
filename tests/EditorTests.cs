/*
 * Level editor: settings, load, edit, save, test play and svn, through LevelEditorScene as
 * the player joins it. The editor works on a copy of the game's data.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using LitJson;
using UnityEngine;
using UnityEngine.Headless;
using Xunit;

/// <summary>
/// Each test builds its own level folder with Data and starts the editor through Editor, so saves
/// are written to that folder and not to the game's own data. The helpers below wrap the harness
/// commands that the tests repeat.
/// </summary>
public class EditorTests
{
    /// <summary>
    /// These are path prefixes for the info panel, the map panel and the first cloned cell of a
    /// bubble stack. Commands append a control name to them.
    /// </summary>
    const string Info = "LevelEditor/Info/", Map = "LevelEditor/Map/", Cell = "Bubbles/Content/Cell(Clone)/";
    // The open message covers the editor until it is closed.
    const string Close = "click LevelEditor/AlertViewManager/TextAlert/CloseButton";

    /// <summary>A copy of the game's data folder (what the player lays out at start).</summary>
    static string Data()
    {
        // Only the .json files are copied, each to the same relative path under a new folder named
        // StreamingAssets. This keeps the layout the game expects, such as Configs/Levels.
        string source = Path.Combine(AppContext.BaseDirectory, "StreamingAssets"), data = Path.Combine(Play.NewDir(), "StreamingAssets");
        foreach (string file in Directory.GetFiles(source, "*.json", SearchOption.AllDirectories))
        {
            string copy = Path.Combine(data, Path.GetRelativePath(source, file));
            // File.Copy does not create folders, so each missing subfolder is made first.
            Directory.CreateDirectory(Path.GetDirectoryName(copy));
            File.Copy(file, copy);
        }
        return data;
    }

    /// <summary>Starts the editor and saves the settings: the level folder and an svn login.</summary>
    static string Editor(string folder, string persistent = null)
    {
        // The save folder that Play.Start used is returned, so a test can restart the editor on
        // the same saved settings.
        persistent = Play.Start("LevelEditorScene", persistent);
        // Ends with Close, so the caller's next command finds the editor uncovered.
        Play.Do("type LevelEditor/Settings/Path " + folder, "type LevelEditor/Settings/User alice",
            "type LevelEditor/Settings/Password secret", "click LevelEditor/Settings/Save", Close);
        return persistent;
    }

    /// <summary>The editor's last log entry (every alert is logged), without its time.</summary>
    static string Said()
    {
        // Entries are split only where a newline is followed by a bracket and a digit, so a
        // multi-line entry such as svn output stays whole. For "[1] a\n[2] b\nc\n" the trim drops
        // the final newline, the split gives "[1] a" and "[2] b\nc", and the result is "b\nc".
        string last = Regex.Split(LevelEditor.Instance.outputText.text.TrimEnd('\n'), @"\n(?=\[\d)").Last();
        return last.Substring(last.IndexOf("] ") + 2);
    }

    /// <summary>
    /// Types a level id into the info panel and presses Go. Said then holds the message about the
    /// loaded level.
    /// </summary>
    static void Go(int id) { Play.Do("type " + Info + "LevelId " + id, "click " + Info + "Go"); }

    /// <summary>
    /// Grid cells are named after their coordinates with one decimal, so Slot(3, 0) clicks the cell
    /// named "(3.0, 0.0)".
    /// </summary>
    static void Slot(int x, int y) { Play.Do("click " + Map + "MapView/Content/Grids/(" + x + ".0, " + y + ".0)"); }

    /// <summary>
    /// Reads the level file straight from disk, so the asserts check what was written and not what
    /// the editor holds.
    /// </summary>
    static JsonData Saved(string folder, int id) { return JsonMapper.ToObject(File.ReadAllText(folder + "/Level" + id + ".json")); }

    static string Run(string file, string arguments)
    {
        // Both streams are redirected so that their text can be collected.
        Process p = Process.Start(new ProcessStartInfo(file, arguments) { RedirectStandardOutput = true, RedirectStandardError = true });
        // The two outputs are joined into one string, which becomes the assert message when the
        // exit code is not zero.
        string output = p.StandardOutput.ReadToEnd() + p.StandardError.ReadToEnd();
        p.WaitForExit();
        Assert.True(p.ExitCode == 0, output);
        return output;
    }

    [Fact]
    public void SettingsSaveKeepsTheFolderAndLoginAndSaysSo()
    {
        string levels = Data() + "/Configs/Levels";
        string dir = Editor(levels + "/");
        // The settings save reports through the editor's log, which Said reads.
        Assert.Equal("保存成功！", Said());
        // Starting again on the same save folder shows only what the settings save stored.
        Play.Start("LevelEditorScene", dir);
        // The folder was typed with a trailing slash, but the shown path has none. The appended
        // newline lets each check match a whole line, so nothing may follow the value.
        string screen = Play.Screen() + "\n";
        Assert.Contains("input  LevelEditor/Settings/Path: " + levels + "\n", screen);
        Assert.Contains("input  LevelEditor/Settings/User: alice\n", screen);
        // The password is kept for the session only, never written in plain text: typed again after a restart.
        Assert.Contains("input  LevelEditor/Settings/Password: \n", screen);
        Assert.DoesNotContain("secret", File.ReadAllText(dir + "/PlayerPrefs.json"));
        // A folder that does not exist is refused with an error. The stored path stays the one
        // saved before.
        Play.Do("type LevelEditor/Settings/Password secret", "type LevelEditor/Settings/Path " + levels + "/none", "click LevelEditor/Settings/Save");
        Assert.Equal("错误 : 路径不存在", Said());
        Assert.Equal(levels, PlayerPrefs.GetString("level_config_file_path"));
    }

    [Fact]
    public void EditsOfANormalLevelSaveAndLoadBack()
    {
        string levels = Data() + "/Configs/Levels";
        Editor(levels);
        Go(1);
        Assert.Equal("已加载关卡1", Said());
        // NewEmpty adds an empty grid cell at the X and Y typed in, here (0, 3), which Slot then
        // selects.
        Play.Do("type " + Map + "X 0", "type " + Map + "Y 3", "click " + Map + "NewEmpty");
        Slot(0, 3);
        // The bubble picked with type 11 and direction 2 is saved as id 25 with d 2. After a
        // reload it is a rocket whose direction reads 1, so the picked, saved and loaded numbers
        // differ.
        Play.Do("click " + Map + "Normal/Bubbles/Add", "pick " + Map + "Normal/" + Cell + "Type 11", "pick " + Map + "Normal/" + Cell + "Direction 2", "click " + Map + "AddBubble");
        Slot(4, 0);
        // Removing the only bubble at (4, 0) leaves that grid out of the saved file altogether.
        Play.Do("click " + Map + "RemoveBubble");
        Slot(3, 0);
        // Type 0 with color 4 is saved as id 0 with c 4 and loads back as green.
        Play.Do("pick " + Map + "Normal/" + Cell + "Type 0", "pick " + Map + "Normal/" + Cell + "Color 4", "click " + Map + "AddBubble");
        // Pressing PopQueue5 adds 5 to the pop queue, which is saved as [1,2,3,5]. The grid loop
        // of 1 is checked again after the reload.
        Play.Do("click " + Info + "PopQueue5", "type " + Info + "GridLoop 1", "click " + Info + "Save");
        Assert.Equal("保存成功!", Said());
        Assert.Empty(Play.Errors());
        Play.Do(Close);

        JsonData file = Saved(levels, 1);
        // For an object, LitJson's JsonData is an IDictionary, so the key can be tested without
        // reading it.
        Assert.False(((System.Collections.IDictionary)file).Contains("gmp"));
        Assert.Equal("[1,2,3,5]", file["pq"].ToJson());
        string grids = file["g"].ToJson();
        Assert.Contains("{\"p\":[0,3],\"b\":[{\"id\":25,\"p\":{\"d\":2}}]}", grids);
        Assert.Contains("{\"p\":[3,0],\"b\":[{\"id\":0,\"p\":{\"c\":4}}]}", grids);
        Assert.DoesNotContain("\"p\":[4,0]", grids);

        // Loading another level and then level 1 again makes the editor read the file back. The
        // asserts therefore check the round trip and not the state left in the editor.
        Go(2);
        Go(1);
        LevelMapEditor map = LevelEditor.Instance.mapEditor;
        Assert.Equal(1, (map.GetGridSlot(new Vector2(0, 3)).bubble.special as SpecialStuffRocket).direction);
        Assert.Equal(LevelMeta.BubbleColor.Green, map.GetGridSlot(new Vector2(3, 0)).bubble.color);
        Assert.Null(map.GetGridSlot(new Vector2(4, 0)).bubble);
        Assert.Contains("input  LevelEditor/Info/GridLoop: 1\n", Play.Screen() + "\n");
        Assert.Empty(Play.Errors());
    }

    [Fact]
    public void EditsOfABossLevelSaveAndLoadBack()
    {
        string levels = Data() + "/Configs/Levels";
        Editor(levels);
        Go(6);
        Play.Do("click " + Map + "Boss/TrackHead");
        Slot(9, 0);
        Play.Do("click " + Map + "AddBubble", "click " + Map + "Boss/Tracks/TrackCell(Clone)/Select", "click " + Map + "Boss/TrackNode");
        Slot(3, 4);
        // BossBubble followed by AddBubble puts a boss-type bubble at (2, 1). It is checked as the
        // first bubble of that grid.
        Play.Do("click " + Map + "AddBubble", "click " + Map + "Boss/BossBubble");
        Slot(2, 1);
        Play.Do("click " + Map + "AddBubble");
        string rate = Info + "Boss/RateBubbles/Content/Cell(Clone)/";
        // Adds rate id 2 at 0.3 with one bubble of color 3. In the file, the first arrangement
        // lists ids 1 and 2, id 2 has 0.3, and id 2's bubble is yellow.
        Play.Do("type " + Info + "Boss/RateId 2", "type " + Info + "Boss/Rate 0.3", "click " + Info + "Boss/RateBubbles/Add",
            "pick " + rate + "Color 3", "click " + Info + "Boss/AddRate", "click " + Info + "Save");
        Assert.Equal("保存成功!", Said());
        Assert.Empty(Play.Errors());
        Play.Do(Close);

        LevelMeta meta = new LevelMeta(levels + "/Level6.json");
        LevelMeta.LevelModeProperty boss = meta.levelModeProperty;
        // The tracks are compared as whole sequences of positions. One must run exactly from (3,
        // 0) to (3, 4), five points, and another must be the single point (9, 0).
        Assert.Contains(boss.bossReliveBubblePoses, track => track.SequenceEqual(Enumerable.Range(0, 5).Select(y => new Vector2(3, y))));
        Assert.Contains(boss.bossReliveBubblePoses, track => track.SequenceEqual(new[] { new Vector2(9, 0) }));
        Assert.Contains(meta.grids, g => g.position == new Vector2(2, 1) && g.bubbles[0].type == LevelMeta.BubbleType.Boss);
        Assert.Equal(new[] { 1, 2 }, boss.bossReliveBubbleCreateToken.bossReliveBubbleCreateArangements[0].rateOfRandomIds.Select(r => r.randomId));
        Assert.Equal(0.3f, boss.bossReliveBubbleCreateToken.bossReliveBubbleCreateArangements[0].rateOfRandomIds[1].randomPercentage);
        Assert.Equal(LevelMeta.BubbleColor.Yellow, boss.bossReliveBubbleCreateToken.bossReliveBubbleRandomIdAndProperties[2].bubbles[0].color);

        Go(6);
        // Reloaded, level 6 has three boss tracks.
        Assert.Equal(3, LevelEditor.Instance.mapEditor.GetBossTrackPoses().Count);
        // Removing the first rate row and the first track leaves two tracks and a single random-id
        // entry, with key 2, in the file.
        Play.Do("click " + Info + "Boss/Rates/RateCell(Clone)/Remove", "click " + Map + "Boss/Tracks/TrackCell(Clone)/Remove", "click " + Info + "Save");
        meta = new LevelMeta(levels + "/Level6.json");
        Assert.Equal(2, meta.levelModeProperty.bossReliveBubblePoses.Count);
        Assert.Equal(2, meta.levelModeProperty.bossReliveBubbleCreateToken.bossReliveBubbleRandomIdAndProperties.Single().Key);

        // A rate row added while the stack above was empty has no valid bubbles: the save is refused, not written without them.
        Play.Do(Close, "click " + Info + "Boss/RateBubbles/Content/Cell(Clone)/Remove", "type " + Info + "Boss/RateId 3", "type " + Info + "Boss/Rate 0.5",
            "click " + Info + "Boss/AddRate", Close, "click " + Info + "Save");
        Assert.Equal("错误 : 一个球必须有且只有一个底层泡泡", Said());
        Assert.DoesNotContain(3, new LevelMeta(levels + "/Level6.json").levelModeProperty.bossReliveBubbleCreateToken.bossReliveBubbleCreateArangements[0].rateOfRandomIds.Select(r => r.randomId));
        Play.Do(Close);
        // After the refused save, level 6 still loads without errors.
        Go(6);
        Assert.Equal("已加载关卡6", Said());
        Assert.Empty(Play.Errors());
    }

    [Fact]
    public void PlayRunsATestBattleOfTheEditedLevelAndStopEndsIt()
    {
        Editor(Data() + "/Configs/Levels");
        Go(5);
        // Rounds 9 sets the number of bubbles that the test battle starts with.
        Play.Do("type " + Info + "Rounds 9", "click " + Info + "Play");
        // Waits until the battle exists and has begun its first round.
        Play.Until(() => Battle.Instance != null && Battle.Instance.round > 0);
        // The battle plays the editor's own LevelMeta object and not a reloaded copy, so unsaved
        // edits such as the rounds count take effect.
        Assert.Same(LevelEditor.Instance.levelMeta, Battle.Instance.levelMeta);
        Assert.Equal(LevelMeta.LevelMode.SaveBird, Battle.Instance.levelMeta.levelMode);
        Assert.Equal(9, Battle.Instance.remaindBubbles);
        // While the battle runs, the map editor is hidden and the Play button shows its stop text.
        Assert.False(LevelEditor.Instance.mapEditor.gameObject.activeSelf);
        Assert.Contains("text   LevelEditor/Info/Play/Text: 停止试玩", Play.Screen());

        // The same button stops the battle. Both Battle and BattleUI singletons are cleared and
        // the map editor shows again.
        Play.Do("click " + Info + "Play");
        Assert.Null(Battle.Instance);
        Assert.Null(BattleUI.Instance);
        Assert.True(LevelEditor.Instance.mapEditor.gameObject.activeSelf);
        Assert.Contains("text   LevelEditor/Info/Play/Text: 开始试玩", Play.Screen());
        Assert.Empty(Play.Errors());
    }

    [Fact]
    public void LevelsSavedIntoTheGameDataPlayOnTheNextStartInEachMode()
    {
        string data = Data();
        Editor(data + "/Configs/Levels");
        // The order matters: the last loop takes each id's index as its LevelMode. Level 1 is mode
        // 0, level 4 mode 1, level 5 mode 2 and level 6, the boss level, mode 3.
        int[] levels = { 1, 4, 5, 6 };
        foreach (int id in levels)
        {
            Go(id);
            // Not for the boss: BubbleBox reads the bird distribution of a looping level with a gmp.
            Play.Do("type " + Info + "GridLoop " + (id == 6 ? 0 : 1), "click " + Info + "Save");
            Assert.Equal("保存成功!", Said());
            Play.Do(Close);
        }

        // Play.Start without a scene starts the game anew, and Boot.LayData puts the edited copy
        // in place as its StreamingAssets. The test then waits for the cover's start text before
        // loading any battle.
        Play.Start();
        Boot.LayData(data, Application.streamingAssetsPath);
        Play.Until(() => Play.Screen().Contains("Touch to start"));
        Director.Instance.InitAlertViewManager();
        foreach (int id in levels)
        {
            // Battles are loaded by id through Director, without going through the lobby map.
            Director.Instance.LoadBattle(id);
            // Each level is given the longer limit of 15 to load and reach its first round.
            Play.Until(() => Battle.Instance != null && Battle.Instance.levelId == id && Battle.Instance.round > 0, 15);
            Assert.Equal(id == 6 ? 0 : 1, Battle.Instance.levelMeta.gridLoop);
            Assert.Equal((LevelMeta.LevelMode)Array.IndexOf(levels, id), Battle.Instance.levelMeta.levelMode);
        }
        Assert.Empty(Play.Errors());
    }

    [Fact]
    public void UpdateAllOfManyNewLevelsEndsAndShowsTheirList()
    {
        // svn lists every new file, more than a pipe holds, so its output must be read while it runs.
        string root = Play.NewDir(), wc = root + "/wc";
        // A local repository is created and checked out. The 3000 files are imported straight into
        // the repository, so the working copy lacks them until UpdateAll fetches them.
        Run("svnadmin", "create " + root + "/repo");
        Run("svn", "checkout file://" + root + "/repo " + wc);
        Directory.CreateDirectory(root + "/new");
        for (int i = 1; i <= 3000; i++) File.WriteAllText(root + "/new/Level" + i + ".json", "{}");
        Run("svn", "import -q " + root + "/new file://" + root + "/repo -m levels");
        Editor(wc);
        // The click runs on a task with a 60 second limit, so an update that never ends fails the
        // test and does not block the run.
        Assert.True(System.Threading.Tasks.Task.Run(() => Play.Do("click LevelEditor/Settings/UpdateAll")).Wait(60000), "UpdateAll hangs");
        Assert.StartsWith("更新成功！ : Updating", Said());
        // Said returns the whole multi-line svn output after the message, so the name of the last
        // new file is found in it.
        Assert.Contains("Level3000.json", Said());
        Assert.True(File.Exists(wc + "/Level3000.json"));
    }

    [Fact]
    public void UpdateAndCommitRunSvnAndShowItsOutputOrTheError()
    {
        string root = Play.NewDir(), wc = root + "/wc";
        Run("svnadmin", "create " + root + "/repo");
        Run("svn", "checkout file://" + root + "/repo " + wc);
        // Level1 is copied in and scheduled for adding, so the first commit has a file to send.
        File.Copy(Data() + "/Configs/Levels/Level1.json", wc + "/Level1.json");
        Run("svn", "add " + wc + "/Level1.json");
        Editor(wc);
        Play.Do("click LevelEditor/Settings/CommitAll");
        Assert.StartsWith("提交成功！ : Adding", Said());
        // Commit and update save the settings first: two messages to close.
        Play.Do(Close, Close, "click LevelEditor/Settings/UpdateAll");
        Assert.StartsWith("更新成功！ : Updating", Said());

        Play.Do(Close, Close);
        Go(1);
        // Toggling pop queue 4, saving and committing makes revision 2. Its log names the user
        // typed into the settings.
        Play.Do("click " + Info + "PopQueue4", "click " + Info + "Save", Close, "click " + Info + "Commit");
        Assert.Contains("Committed revision 2.", Said());
        Assert.Contains("r2 | alice", Run("svn", "log " + wc + " -r 2 -q"));

        // root holds the repository and the working copy but is not a working copy itself. svn
        // therefore fails, and the editor shows its error text after the error prefix.
        Play.Do(Close, "type LevelEditor/Settings/Path " + root, "click LevelEditor/Settings/UpdateAll");
        Assert.StartsWith("错误 : svn: E155007", Said());
    }
}
