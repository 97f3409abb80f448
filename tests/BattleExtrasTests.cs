/*
 * The ghost, save-the-birds and boss modes and the extra stuff on the board, played
 * through the game's code as the player joins it: levels 4 (ghost), 5 (birds), 6 (boss) and 3
 * (bat, cloud, spider net, rocket), whose shot colours are scripted by their "pq" queues; and the
 * item levels' tutorial mask over the free item (level 2). Cases the shipped levels lack play a
 * level laid out as the game's data (7: a boss without tracks, 8: looped birds, 9: a full board),
 * and the editor's test play of level 3.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

public class BattleExtrasTests
{
    // A seed fixes the random draws that the game seeds from the clock at start.
    static Battle Enter(int levelId, int? seed = null, string level = null)
    {
        Load(levelId, seed, level);
        Play.CloseTutorials();
        Ready();
        return Battle.Instance;
    }

    // Enters the level and waits for its first round and its tutorial; a level given as JSON is
    // laid out as the game's data first, as the player does with its StreamingAssets.
    static Battle Load(int levelId, int? seed = null, string level = null)
    {
        Play.Start();
        if (level != null)
            System.IO.File.WriteAllBytes(System.IO.Path.Combine(Application.streamingAssetsPath, "Configs/Levels/Level" + levelId + ".zyc"),
                Encrypter.Encrypt(System.Text.Encoding.UTF8.GetBytes(level)));
        Play.Until(() => Play.Screen().Contains("Touch to start"));
        Singleton<Director>.Instance.InitAlertViewManager();
        if (seed != null) UnityEngine.Random.InitState(seed.Value);
        Singleton<Director>.Instance.LoadBattle(levelId);
        Play.Until(() => Battle.Instance != null && Battle.Instance.round > 0, 15);
        Ready();
        return Battle.Instance;
    }

    // Waits until the round has settled (or the game is over).
    static void Ready()
    {
        Battle battle = Battle.Instance;
        Play.Until(() => battle.gameOverResult != Battle.GameOverResultType.Processing || battle.processCount == 0
            && !battle.shooter.bubbleSlots1.isMoving && !battle.shooter.bubbleSlots2.isMoving
            && battle.shooter.GetComponentsInChildren<Bubble>().Length > 0, 20);
        Play.Wait(1);
    }

    // A pointer event on the touch area at a cell of the board.
    static void Aim(int x, int y, string phase = "down")
    {
        Vector3 screen = Camera.main.WorldToScreenPoint(Grid.GetWorldRenderPosFromLogicPos(new Vector2(x, y)));
        Play.Do($"{phase} TouchCanvas/TouchArea {screen.x} {screen.y}");
    }

    static void ShootAt(int x, int y)
    {
        Aim(x, y);
        Aim(x, y, "drag");
        Aim(x, y, "up");
        Play.Wait(2.5f);
        Ready();
    }

    static string Target()
    {
        string line = Play.Screen().Split('\n').FirstOrDefault(l => l.Contains("/TargetText: "));
        return line == null ? null : line.Substring(line.IndexOf(": ") + 2);
    }

    static Grid At(int x, int y) { return Battle.Instance.bubbleBox.GetGrid(new Vector2(x, y)); }

    static void Won()
    {
        Play.Until(() => Play.Screen().Contains("WinAlertView/NextButton"), 15);
        Assert.Empty(Play.Errors());
    }

    [Fact]
    public void AnItemLevelsTutorialEndsInAMaskOverItsFreeItemWhoseTapArmsItForTheNextShot()
    {
        Battle battle = Load(2);
        const string views = "Director/GlobalCanvas/AlertViewManager(Clone)/";
        Assert.Contains(views + "TutorialView/TutorialText: Magic item 1: tap it, then shoot it at the bubbles.", Play.Screen());
        Play.Do("click " + views + "TutorialView/CloseButton");
        Play.Wait(1);
        Assert.Contains(views + "TutorialMaskView/ContentText: Tap here to use the free magic item", Play.Screen());
        TutorialMaskView mask = Singleton<AlertViewManager>.Instance.GetCurrentAlertView() as TutorialMaskView;
        Transform button = Singleton<BattleUI>.Instance.magicItemButtonsPanelObj.transform.Find("MagicItemButton1");
        Assert.Equal((Vector2)button.position, (Vector2)mask.maskObj.transform.position);
        Play.Do("click " + views + "TutorialMaskView/Mask");
        Play.Wait(1);
        Assert.IsType<MagicItem1>(battle.shooter.magicItemSlot.bubble);
        Assert.True(Singleton<BattleUI>.Instance.magicItemCancelButtonObj.activeSelf);
        // The shot is the item's: it leaves the slot and takes no move.
        Aim(4, 2);
        Aim(4, 2, "drag");
        Aim(4, 2, "up");
        Assert.Null(battle.shooter.magicItemSlot.bubble);
        Assert.Equal(6, battle.remaindBubbles);
        Won();
    }

    [Fact]
    public void TheGhostClimbsEachRoundFadesWhenAimedAtAndWinsAtTheTop()
    {
        Battle battle = Enter(4);
        // Round 0: the ghost flies up through the open room into the pocket under the red plug;
        // the board is cut 3 rows below it and the cut row falls through the shield, the live rows
        // stay.
        Assert.Equal(new Vector2(5, 4), battle.ghost.currentGridPos);
        Assert.Equal("4", Target());
        Assert.Equal(7, battle.bubbleBox.rowCount);
        Assert.Equal(64, battle.bubbleBox.grids.Count);
        Play.Until(() => battle.score == 6 * (int)BattleMeta.dropScore);
        // A swapped yellow lands among the blues and pops nothing: its push on the last live row
        // drops nothing at the shield.
        Play.Do("click TouchCanvas/BubbleChanger");
        Ready();
        ShootAt(6, 5);
        Assert.Equal(LevelMeta.BubbleColor.Yellow, At(6, 5).bubble.color);
        Assert.Equal(65, battle.bubbleBox.grids.Count);
        Assert.Equal(6 * (int)BattleMeta.dropScore, battle.score);
        Aim(5, 4);
        Aim(5, 4, "drag");
        Play.Wait(0.5f);
        Assert.True(battle.ghost.skeletonAnimator.skeleton.A < 0.5f);
        Aim(3, 5, "drag");
        Play.Wait(0.5f);
        Assert.Equal(1f, battle.ghost.skeletonAnimator.skeleton.A);
        Aim(5, 4, "drag");
        // Red pops the red plug of column 5; the ghost climbs it row by row and wins at row 0.
        Aim(5, 4, "up");
        Play.Until(() => battle.ghost.currentGridPos.y == 2);
        Assert.Equal("2", Target());
        Won();
        Assert.Equal(0, battle.ghost.currentGridPos.y);
        Assert.Equal(0, battle.remaindTargetCount);
    }

    static int Birds() { return Battle.Instance.bubbleBox.grids.Values.Count(g => g.GetExtraStuffByType(LevelMeta.BubbleType.Bird) != null); }

    [Fact]
    public void TheLoopedRowsRepeatForTheTargetBirdsAreFreedWhenTheirBubblesGoAndSavingAllWins()
    {
        Battle battle = Enter(5);
        // Both rows loop: a loop holds two birds and the distribution adds one per two rows, so
        // the target of 6 takes two loops, 4 rows, and the distribution places the last two birds.
        Assert.Equal(4, battle.bubbleBox.rowCount);
        Assert.Equal(16, battle.bubbleBox.grids.Count);
        Assert.Equal(LevelMeta.BubbleColor.Red, At(3, 3).bubble.color);
        Assert.NotNull(At(3, 3).GetExtraStuffByType(LevelMeta.BubbleType.Bird));
        Assert.Equal(6, Birds());
        Assert.Equal("0/6", Target());
        // Red joins the reds of both loops: their birds leave and their feathers fly to the counter.
        ShootAt(2, 1);
        Assert.Null(At(3, 1));
        Assert.Null(At(3, 3));
        Assert.Equal(Birds(), battle.remaindTargetCount);
        Assert.Equal(6 - Birds() + "/6", Target());
        ShootAt(4, 1);
        // A bird placed on a yellow of the lower loop flies up to the top yellows when its own fall.
        if (battle.gameOverResult == Battle.GameOverResultType.Processing) ShootAt(7, 1);
        Won();
        Assert.Equal(0, battle.remaindTargetCount);
    }

    [Fact]
    public void FairiesHitTheBossTracksRefillAndLifeZeroWins()
    {
        Battle battle = Enter(6, 4);
        // Round 0: the boss attacks and each new track bubble is mostly the preset yellow
        // with a fairy, else a random colour with a fairy by the boss's fairy count: here a blue
        // without one ends the right track.
        Assert.All(new[] { At(3, 1), At(3, 2), At(3, 3), At(7, 1), At(7, 2) },
            grid => Assert.NotNull(grid.GetExtraStuffByType(LevelMeta.BubbleType.Sprite)));
        Assert.Equal(LevelMeta.BubbleColor.Blue, At(7, 3).bubble.color);
        Assert.Null(At(7, 3).GetExtraStuffByType(LevelMeta.BubbleType.Sprite));
        Assert.Equal(5, battle.boss.fairyCount);
        Assert.Equal(5, battle.boss.life);
        Assert.Equal(1f, Singleton<BattleUI>.Instance.bossLifeProgressBar1.fillAmount);
        // Yellow pops the left track: three fairies hit the boss, its bar drops, the track refills.
        ShootAt(3, 4);
        Assert.Equal(2, battle.boss.life);
        Assert.Equal(0.4f, Singleton<BattleUI>.Instance.bossLifeProgressBar1.fillAmount, 3);
        Assert.Equal(Battle.GameOverResultType.Processing, battle.gameOverResult);
        Play.Until(() => At(3, 3) != null && battle.round == 2);
        Ready();
        // Yellow beside the right track's two yellows: their fairies end the boss. Each queued hit
        // plays Hitted and runs its fairy's removal, then the boss dies.
        ShootAt(6, 3);
        Won();
        Play.Until(() => battle.processCount == 0);
        Assert.Empty(Play.Errors());
        Assert.True(battle.boss.life <= 0);
        Assert.True(battle.boss.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Dead"));
    }

    [Fact]
    public void ACloudClearsABatFliesItsBubbleANetHoldsAndARocketClearsItsRow()
    {
        Battle battle = Enter(3);
        // The rocket points a random way of those it turns through, and turns a step a round.
        int[] turns = { 5, 0, 1, 2 };
        int first = Array.IndexOf(turns, (At(9, 2).bubble.special as SpecialStuffRocket).direction);
        Assert.True(first >= 0);
        // Red pops the reds under the cloud: the cloud clears, its yellow stays.
        ShootAt(4, 1);
        Assert.Null(At(4, 0));
        Assert.NotNull(At(5, 1));
        Assert.Null(At(5, 1).GetExtraStuffByType(LevelMeta.BubbleType.Cloud));
        // Yellow pops the yellows the bat hangs from: the bat flies its blue to the only free
        // cell by a blue, instead of falling.
        ShootAt(2, 1);
        Assert.Null(At(3, 1));
        Assert.NotNull(At(6, 1).GetExtraStuffByType(LevelMeta.BubbleType.Bat));
        Assert.Equal(LevelMeta.BubbleColor.Blue, At(6, 1).bubble.color);
        // Blue pops the top blues and the bat's: the cloud's yellow falls, the spider net holds
        // the red under it and the yellow and rocket beside it.
        ShootAt(6, 2);
        Assert.Null(At(6, 0));
        Assert.Null(At(5, 1));
        Assert.Equal(new[] { new Vector2(7, 1), new Vector2(8, 1), new Vector2(7, 2), new Vector2(9, 2) },
            battle.bubbleBox.grids.Keys.OrderBy(p => p.y).ThenBy(p => p.x));
        // Yellow on the net's pair touches the rocket, turned three steps; what it leaves falls.
        Assert.Equal(turns[(first + 3) % 4], (At(9, 2).bubble.special as SpecialStuffRocket).direction);
        // Three shots without the level's free item bring its mask back.
        Assert.IsType<TutorialMaskView>(Singleton<AlertViewManager>.Instance.GetCurrentAlertView());
        Play.CloseTutorials();
        Ready();
        ShootAt(8, 2);
        Won();
        Assert.Empty(battle.bubbleBox.grids);
    }

    [Fact]
    public void ABossWithoutTracksEndsItsAttackAndTheRoundsGoOn()
    {
        // Its only relive path has one point, so the boss has no track to refill.
        Battle battle = Enter(7, null, @"{""lid"": 7, ""gm"": 3, ""q"": 4, ""c"": 3, ""opc"": 10, ""sl"": [100, 200, 300], ""pq"": [1, 1], ""gl"": 0, ""fd"": {""r"": 0, ""n"": 0},
 ""gmp"": {""bl"": 2, ""ml"": 2, ""mf"": 2, ""ff"": 1, ""rp"": [[[3, 0]]], ""rct"": {""rca"": [{""ri"": []}], ""rip"": []}},
 ""g"": [
  {""p"":[4,0],""b"":[{""id"":21}]}, {""p"":[5,0],""b"":[{""id"":21}]}, {""p"":[4,1],""b"":[{""id"":21}]},
  {""p"":[0,0],""b"":[{""id"":0,""p"":{""c"":1}}]}, {""p"":[1,0],""b"":[{""id"":0,""p"":{""c"":1}}]}
 ]}");
        Assert.Empty(battle.boss.tracks);
        Assert.Equal(1, battle.round);
        // Red pops the reds: the boss attacks again, and the next round starts with a bubble.
        ShootAt(1, 1);
        Assert.Null(At(0, 0));
        Play.Until(() => battle.round == 2);
        Ready();
        Assert.Equal(3, battle.remaindBubbles);
        Assert.Empty(Play.Errors());
    }

    [Fact]
    public void TailRowsWithEnoughBirdsPlaceTheLoopedRowOnceAndAddNoBirds()
    {
        // The tail rows' two birds and the distribution's two rows make up the target of 3 with
        // the looped row's own bird: the looped row is placed once and nothing is added.
        Battle battle = Enter(8, null, @"{""lid"": 8, ""gm"": 2, ""q"": 6, ""c"": 3, ""opc"": 10, ""sl"": [100, 200, 300], ""pq"": [1, 2, 3], ""gl"": 1, ""fd"": {""r"": 0, ""n"": 0},
 ""gmp"": {""ct"": 3, ""cd"": {""r"": 1, ""n"": 1}},
 ""g"": [
  {""p"":[3,0],""b"":[{""id"":0,""p"":{""c"":1}},{""id"":19}]}, {""p"":[4,0],""b"":[{""id"":0,""p"":{""c"":2}}]}, {""p"":[5,0],""b"":[{""id"":0,""p"":{""c"":3}}]},
  {""p"":[3,1],""b"":[{""id"":0,""p"":{""c"":2}},{""id"":19}]}, {""p"":[4,1],""b"":[{""id"":0,""p"":{""c"":3}}]},
  {""p"":[3,2],""b"":[{""id"":0,""p"":{""c"":3}},{""id"":19}]}, {""p"":[4,2],""b"":[{""id"":0,""p"":{""c"":1}}]}
 ]}");
        Assert.Equal(7, battle.bubbleBox.grids.Count);
        Assert.Equal(3, Birds());
        Assert.Equal("0/3", Target());
        Assert.Equal(3, battle.bubbleBox.rowCount);
    }

    [Fact]
    public void ALandingShotPushesEachBubbleByItsRingFromTheLandingCell()
    {
        // Five full rows of blue and yellow: a red lands under them and pops nothing.
        string grids = string.Join(",", Enumerable.Range(0, 5).SelectMany(y => Enumerable.Range(0, y % 2 == 0 ? 11 : 10)
            .Select(x => $@"{{""p"":[{x},{y}],""b"":[{{""id"":0,""p"":{{""c"":{2 + (x + y) % 2}}}}}]}}")));
        Battle battle = Enter(9, null, @"{""lid"": 9, ""gm"": 0, ""q"": 6, ""c"": 3, ""opc"": 10, ""sl"": [100, 200, 300], ""pq"": [1, 1], ""gl"": 0, ""fd"": {""r"": 0, ""n"": 0},
 ""g"": [" + grids + "]}");
        var before = battle.bubbleBox.grids.Keys.ToList();
        Aim(5, 4);
        Aim(5, 4, "drag");
        Aim(5, 4, "up");
        Play.Until(() => battle.bubbleBox.grids.Count == before.Count + 1);
        Play.Wait(0.5f);
        Vector2 landed = battle.bubbleBox.grids.Keys.Single(p => !before.Contains(p));
        // A cell's ring is its fewest steps from the landing cell; ring 1 is pushed at level 6,
        // and the level (sound volume level * 0.02 + 0.01) drops by one a ring.
        var ring = new System.Collections.Generic.Dictionary<Vector2, int> { { landed, 0 } };
        var next = new System.Collections.Generic.Queue<Vector2>(new[] { landed });
        while (next.Count > 0)
        {
            Vector2 p = next.Dequeue();
            for (int i = 0; i < 6; i++)
            {
                Vector2 q = Grid.GetAroundGridLogicPos(p, i);
                if (q != Grid.kUnvalidGridLogicPos && At((int)q.x, (int)q.y) != null && !ring.ContainsKey(q))
                {
                    ring[q] = ring[p] + 1;
                    next.Enqueue(q);
                }
            }
        }
        AudioClip crash = ResourceCarrier.GetAudioClipByName("泡泡相互撞击");
        foreach (Vector2 p in before.Where(p => ring[p] <= 6))
        {
            AudioSource sound = At((int)p.x, (int)p.y).bubble.GetComponents<AudioSource>().Single(a => a.clip == crash);
            Assert.True(Mathf.Abs((7 - ring[p]) * 0.02f + 0.01f - sound.volume) < 0.001f, p + " ring " + ring[p] + " volume " + sound.volume);
        }
        Assert.Empty(Play.Errors());
    }

    [Fact]
    public void TheEditorsRandomRocketTurnsWithTheTestPlaysRounds()
    {
        // The editor's map shows level 3's random rocket grey; the map stays while a test play runs.
        string levels = System.IO.Path.Combine(Play.NewDir(), "Levels");
        System.IO.Directory.CreateDirectory(levels);
        System.IO.File.Copy(System.IO.Path.Combine(AppContext.BaseDirectory, "StreamingAssets/Configs/Levels/Level3.json"), levels + "/Level3.json");
        Play.Start("LevelEditorScene");
        Play.Do("type LevelEditor/Settings/Path " + levels, "type LevelEditor/Settings/User alice", "type LevelEditor/Settings/Password secret",
            "click LevelEditor/Settings/Save", "click LevelEditor/AlertViewManager/TextAlert/CloseButton",
            "type LevelEditor/Info/LevelId 3", "click LevelEditor/Info/Go");
        SpecialStuffRocket grey = LevelEditor.Instance.mapEditor.GetComponentsInChildren<SpecialStuffRocket>(true).Single();
        Assert.Equal(6, grey.direction);
        Play.Do("click LevelEditor/Info/Play");
        Play.Until(() => Battle.Instance != null && Battle.Instance.round > 0);
        Play.Wait(1);
        Play.Do("click LevelEditor/AlertViewManager/TutorialView/CloseButton", "wait 1", "click LevelEditor/AlertViewManager/TutorialMaskView/Mask",
            "wait 1", "click BattleUI(Clone)/Canvas1/MagicItemCancelButton", "wait 1");
        // A shot ends the round; each round after the first turns every rocket a step: the grey
        // one from 6 to 0.
        foreach (string phase in new[] { "down", "drag", "up" }) Play.Do(phase + " Battle(Clone)/TouchCanvas/TouchArea 360 700");
        Play.Wait(5);
        Assert.Equal(2, Battle.Instance.round);
        Assert.Equal(0, grey.direction);
        Assert.Empty(Play.Errors());
    }
}
