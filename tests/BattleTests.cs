/*
 * Battle: levels played through the game's code as the player joins it: aiming and
 * shooting with the pointer on the touch area, popping, dropping, winning, losing and reviving.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Each test restarts the game through Play, drives it with pointer, click and key commands, and
/// checks results both on the game's objects and in the text dump that Play.Screen() returns.
/// </summary>
public class BattleTests
{
    // Starts the game, waits for the loading screen and enters the level through its enter dialog.
    static Battle Enter(int levelId, params string[] options)
    {
        // No set-up step; the options still go to the loading scene.
        return Enter(levelId, null, options);
    }

    /// <summary>
    /// setUp runs once the loading screen shows "Touch to start" and before the level is entered,
    /// so it can change the saved user (the item test sets level 4) ahead of the battle.
    /// </summary>
    static Battle Enter(int levelId, System.Action setUp, params string[] options)
    {
        Play.Start("LoadingScene", null, options);
        Play.Until(() => Play.Screen().Contains("Touch to start"));
        setUp?.Invoke();
        Singleton<Director>.Instance.InitAlertViewManager();
        // The enter dialog is fetched by name, given the level id, and shown; the half-second wait
        // lets it appear in the screen dump so Press can find its enter button.
        EnterLevelAlertView enter = Singleton<AlertViewManager>.Instance.GetAlertViewByName("EnterLevelAlertView") as EnterLevelAlertView;
        enter.levelId = levelId;
        Singleton<AlertViewManager>.Instance.ShowAlertView(enter);
        Play.Wait(0.5f);
        Press("EnterLevelAlertView/EnterButton");
        // round stays 0 until the battle has begun its first round; tutorials are closed before
        // Ready, which waits for a loaded first slot.
        Play.Until(() => Battle.Instance != null && Battle.Instance.round > 0, 15);
        Play.Wait(0.5f);
        Play.CloseTutorials();
        Ready();
        return Battle.Instance;
    }

    // Waits until the round has settled and the next shot sits in the first slot.
    static void Ready()
    {
        // Stops waiting as soon as the game is decided, or when no process runs and the first slot
        // holds a bubble that has stopped moving; the short pause after lets the last frame
        // settle.
        Play.Until(() => Battle.Instance.gameOverResult != Battle.GameOverResultType.Processing
            || (Battle.Instance.processCount == 0 && First() != null && !First().isMoving && First().bubble != null), 15);
        Play.Wait(0.2f);
    }

    static ShooterSlot First()
    {
        Shooter shooter = Battle.Instance.shooter;
        // Checks both bubble slots and then the assistant bomb's slot, so a bomb at index 0 counts
        // as the next shot; null when no slot has a bubble at index 0.
        return new[] { shooter.bubbleSlots1, shooter.bubbleSlots2, shooter.assistantBombSlat }.FirstOrDefault(s => s.currentIndex == 0 && s.bubble != null);
    }

    static Vector3 Screen(Vector2 cell)
    {
        // Logic cell to world render position to screen pixels, so pointer events land where the
        // game draws that cell.
        return Camera.main.WorldToScreenPoint(Grid.GetWorldRenderPosFromLogicPos(cell));
    }

    // Aims at a cell of the board (press, drag, release on the touch area) and waits for the round.
    static void ShootAt(Vector2 cell)
    {
        Aim(cell);
        // The shot must fly and land before Ready polls; without this wait Ready could match the
        // settled state from before the shot.
        Play.Wait(2.5f);
        Ready();
    }

    static void Aim(Vector2 cell)
    {
        Vector3 s = Screen(cell);
        // Release is 2 pixels right of the press, so the pointer moves between down and up while
        // staying on the cell.
        Play.Do($"down TouchCanvas/TouchArea {s.x} {s.y}", $"drag TouchCanvas/TouchArea {s.x + 2} {s.y}", $"up TouchCanvas/TouchArea {s.x + 2} {s.y}");
    }

    // An empty cell where the shot's colour meets fewer than two of its own: the lowest first.
    static Vector2 NoMatchCell()
    {
        BubbleBox box = Battle.Instance.bubbleBox;
        LevelMeta.BubbleColor color = ((Bubble)First().bubble).color;
        // Returned as it is when no cell qualifies; rows 0 to 5 and 11 columns are scanned in
        // order and every qualifying cell overwrites best, so the lowest row wins and, within it,
        // the rightmost cell, e.g. (4,1), (2,3) and (7,3) give (7,3).
        Vector2 best = Grid.kUnvalidGridLogicPos;
        for (int y = 0; y < 6; ++y)
        {
            for (int x = 0; x < 11; ++x)
            {
                Vector2 cell = new Vector2(x, y);
                // Skips cells outside the board's layout and cells already taken.
                if (!Grid.IsGridLogicPosAvailible(cell) || box.GetGrid(cell) != null) continue;
                HashSet<Vector2> group = new HashSet<Vector2>();
                // A cell in row 0 hangs from the top; any other needs at least one neighbour, or
                // the shot would not stop there.
                bool held = y == 0;
                for (int i = 0; i < 6; ++i)
                {
                    Grid near = box.GetGrid(Grid.GetAroundGridLogicPos(cell, i));
                    held |= near != null;
                    // group gathers whole same-colour clusters touching the cell, e.g. one lone
                    // red neighbour gives 1 and is kept, two touching reds give 2 and the cell is
                    // rejected.
                    if (near != null && near.bubble.color == color) Flood(box, near, group);
                }
                if (held && group.Count < 2) best = cell;
            }
        }
        return best;
    }

    static void Flood(BubbleBox box, Grid grid, HashSet<Vector2> group)
    {
        // Add fails on a visited cell, ending that branch, so each cell is entered once and cycles
        // in a cluster terminate.
        if (!group.Add(grid.logicPos)) return;
        for (int i = 0; i < 6; ++i)
        {
            Grid near = box.GetGrid(Grid.GetAroundGridLogicPos(grid.logicPos, i));
            if (near != null && near.bubble.color == grid.bubble.color) Flood(box, near, group);
        }
    }

    static void NoErrors()
    {
        // The message lists every logged error, so a failure shows them.
        Assert.True(Play.Errors().Length == 0, string.Join("\n", Play.Errors()));
    }

    static string Text(string name)
    {
        // Only lines beginning "text" whose path ends in the name count; the value is everything
        // after the first ": ", and null means the text is not shown, which tests use to check a
        // view is absent.
        string line = Play.Screen().Split('\n').FirstOrDefault(l => l.StartsWith("text") && l.Contains("/" + name + ": "));
        return line == null ? null : line.Substring(line.IndexOf(": ") + 2);
    }

    // Clicks the shown button or toggle whose path ends with the given part.
    static void Press(string pathEnd)
    {
        // Both prefixes are 7 characters long; the path is what precedes the first ':' and First
        // throws, failing the test, when no shown button or toggle matches.
        string path = Play.Screen().Split('\n').Where(l => l.StartsWith("button ") || l.StartsWith("toggle "))
            .Select(l => l.Substring(7).Split(':')[0]).First(p => p.EndsWith(pathEnd));
        Play.Do("click " + path);
    }

    static void OutOfMoves()
    {
        // At most 12 shots at cells that pop nothing, each using a move, stopping once the game is
        // decided; the result must be Lose, and the pause lets the following dialog show.
        for (int shot = 0; shot < 12 && Battle.Instance.gameOverResult == Battle.GameOverResultType.Processing; ++shot)
        {
            ShootAt(NoMatchCell());
        }
        Assert.Equal(Battle.GameOverResultType.Lose, Battle.Instance.gameOverResult);
        Play.Wait(1.5f);
    }

    [Fact]
    public void ShotsPopMatchesDropHangersAndClearingTheBoardWins()
    {
        Battle battle = Enter(1);
        Assert.Equal("9", Text("TargetText"));
        Assert.Equal("6", Text("RemaindRoundText"));
        Assert.Equal("Level 1", Text("LevelText"));
        // Recorded before the win so the life change can be checked at the end.
        int life = LocalUser.Instance.life;
        // Red into (4,1): it joins the two reds above, and the blue left hanging below them falls.
        ShootAt(new Vector2(4, 1));
        Assert.Null(battle.bubbleBox.GetGrid(new Vector2(3, 0)));
        Assert.Null(battle.bubbleBox.GetGrid(new Vector2(3, 1)));
        Assert.Equal("5", Text("RemaindRoundText"));
        Assert.Equal("6", Text("TargetText"));
        Assert.Equal(battle.score.ToString(), Text("ScoreText"));
        // The pop effects went back to their pool when their particles ended.
        Assert.Equal(battle.removeEffectPool.capacity, battle.removeEffectPool.count);
        ShootAt(new Vector2(4, 0));
        // Waits for the first star before the final shot, which is not followed by Ready since the
        // game ends.
        Play.Until(() => Play.Screen().Contains("Star1: on"));
        Aim(new Vector2(6, 0));
        Play.Until(() => battle.gameOverResult == Battle.GameOverResultType.Win);
        int left = battle.remaindBubbles;
        // More than one bubble left, so the throw scores below form a real sequence, e.g. 3 left
        // give 0, base and twice base.
        Assert.True(left > 1);
        // The thrown bubbles score where they land, on a fan above the shooter; falling ones score below it.
        float above = battle.shooter.transform.position.y + 1;
        List<int> throws = new List<int>();
        // Only score changes placed above the shooter by over one unit count as throws; falling
        // bubbles score lower and are left out.
        Battle.kBattleScoreChangeEvent += (change, position) => { if (((Vector3)position).y > above) throws.Add((int)change); };
        Play.Until(() => Text("WinAlertView/ScoreText") != null, 20);
        // Each bubble left is thrown and scores the base remain score times its own place in the throw.
        Assert.Equal(Enumerable.Range(0, left).Select(i => (int)BattleMeta.baseRemainScore * i), throws);
        Assert.Equal(battle.score.ToString(), Text("WinAlertView/ScoreText"));
        Assert.Equal(battle.GetStar(), LocalUser.Instance.levelInfos[1].star);
        Assert.Equal(battle.score, LocalUser.Instance.levelInfos[1].maxScore);
        Assert.Equal(life + (int)LobbyMeta.lifeCostPerBattle, LocalUser.Instance.life);
        Press("WinAlertView/NextButton");
        Play.Until(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "LobbyScene", 10);
        NoErrors();
    }

    [Fact]
    public void OutOfMovesOffersARevivingForGemsThenTheLoseDialogWhoseRetryReopensTheLevel()
    {
        Battle battle = Enter(1);
        // Enough gems for one revive; the balance is checked against the revive's gem cost.
        LocalUser.Instance.gem = 100;
        OutOfMoves();
        Assert.NotNull(Text("ReviveAlertView/GemCostText"));
        Press("ReviveAlertView/GemButton");
        Play.Wait(1);
        Assert.Equal(Battle.GameOverResultType.Processing, battle.gameOverResult);
        Assert.Equal((int)ProductMeta.reviveProduct.moveAdd, battle.remaindBubbles);
        Assert.Equal(100 - (int)ProductMeta.reviveProduct.gemCost, LocalUser.Instance.gem);
        Ready();
        OutOfMoves();
        // The second time moves run out no revive is offered, and the lose dialog is shown
        // instead.
        Assert.Null(Text("ReviveAlertView/GemCostText"));
        Assert.Equal("1", Text("LoseAlertView/LevelIdText"));
        Press("LoseAlertView/RetryButton");
        Play.Wait(1);
        Assert.NotNull(Text("EnterLevelAlertView/TitleText"));
        NoErrors();
    }

    [Fact]
    public void TheChangerSwapsTheQueuedBubblesAndTheBackgroundWidensOffNineBySixteen()
    {
        Battle battle = Enter(2, "--screen", "800x1280");
        Assert.Equal(1.33f, battle.sceneObjs.GetComponentInChildren<BackgroundBehaviour>().backgroundSprite.transform.localScale.x);
        Bubble first = (Bubble)First().bubble;
        Play.Do("click TouchCanvas/BubbleChanger");
        Ready();
        Assert.NotSame(first, First().bubble);
        // Swapping the queued bubbles uses no move: level 2 still has 6.
        Assert.Equal(6, battle.remaindBubbles);
        NoErrors();
    }

    [Fact]
    public void BubblesSentToTheAssistantFillItsPointsAndItsBombComesAndClearsAroundItsTarget()
    {
        Battle battle = Enter(2);
        for (int i = 0; i < 4; ++i)
        {
            Play.Do("click Assistant");
            Play.Wait(1.5f);
            Ready();
        }
        // Four bubbles of opc/4 points each fill the meter: the bomb takes the first slot and a move.
        Assert.IsType<AssistantBomb>(First().bubble);
        Assert.Equal(6 - 4 + 1, battle.remaindBubbles);
        int grids = battle.bubbleBox.grids.Count;
        ShootAt(new Vector2(6, 2));
        Play.Wait(2);
        Assert.True(battle.bubbleBox.grids.Count < grids - 4);
        NoErrors();
    }

    [Fact]
    public void AnItemButtonUsesTheItemAndWithNoneLeftOpensTheBuyViewWhereGemsBuyIt()
    {
        // Level 2 is item 1's own level: it is free there.
        Battle battle = Enter(2);
        Play.Do("click BattleUI/Canvas1/MagicItemButtons/MagicItemButton1");
        Play.Wait(1);
        Assert.IsType<MagicItem1>(battle.shooter.magicItemSlot.bubble);
        Press("Canvas1/MagicItemCancelButton");
        Assert.False(battle.shooter.magicItemSlot.gameObject.activeSelf);
        Assert.False(BattleUI.Instance.magicItemCancelButtonObj.activeSelf);
        Assert.True(BattleUI.Instance.magicItemButtonsPanelObj.activeSelf);
        Play.Do("click BattleUI/Canvas1/MagicItemButtons/MagicItemButton1");
        Play.Wait(1);
        int grids = battle.bubbleBox.grids.Count;
        ShootAt(new Vector2(4, 1));
        Assert.True(battle.bubbleBox.grids.Count <= grids - 5);

        // A second game, with the saved level set to 4 before level 1 is entered; no item 2 is
        // owned, so its button opens the buy view and loads nothing.
        battle = Enter(1, () => LocalUser.Instance.level = 4);
        int gem = LocalUser.Instance.gem;
        Play.Do("click BattleUI/Canvas1/MagicItemButtons/MagicItemButton2");
        Play.Wait(1);
        Assert.Null(battle.shooter.magicItemSlot.bubble);
        Press("BuyMagicItemView/Cards/BuyItemCard2/BuyButton");
        Play.Wait(1);
        Assert.True(LocalUser.Instance.gem < gem);
        int count = SubMagicItem.GetMagicItemCount(SubMagicItem.Type.MagicItem2);
        Assert.True(count > 0);
        Press("BuyMagicItemView/CloseButton");
        Play.Wait(1);
        Play.Do("click BattleUI/Canvas1/MagicItemButtons/MagicItemButton2");
        Play.Wait(1);
        grids = battle.bubbleBox.grids.Count;
        // The row item takes the bubble it hits, (5,1), and two cells each side of it.
        ShootAt(new Vector2(5, 1));
        Assert.Equal(count - 1, SubMagicItem.GetMagicItemCount(SubMagicItem.Type.MagicItem2));
        Assert.True(battle.bubbleBox.grids.Count <= grids - 3);
        NoErrors();
    }

    [Fact]
    public void SettingsSwitchTheMusicEscapeOpensTheExitDialogAndLeavingWritesAReplayInDevelopment()
    {
        Battle battle = Enter(1, "--development");
        string dir = Application.persistentDataPath;
        Press("Canvas1/MoreRoundButton");
        // In development the more-rounds button is shown; one press takes level 1 from 6 moves to
        // 11.
        Assert.Equal("11", Text("RemaindRoundText"));
        Press("Canvas1/SettingButton");
        Play.Wait(1);
        Press("SettingView/MusicToggle");
        Assert.Equal(0, battle.audioSource.volume);
        Press("SettingView/CloseButton");
        Play.Wait(1);
        ShootAt(new Vector2(4, 1));
        Play.Do("key Escape");
        Play.Wait(1);
        Press("ExitBattleAlertView/ConfirmButton");
        Play.Until(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "LobbyScene", 10);
        // Leaving the battle writes exactly one replay file under the persistent data folder's
        // replay directory.
        Assert.Single(Directory.GetFiles(Path.Combine(dir, "replay"), "*.json"));
        NoErrors();
    }
}
