/*
 * The ghost, save-the-birds and boss modes and the extra stuff on the board (issue 7), played
 * through the game's code as the player joins it.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class BattleExtrasTests
{
    static Battle Enter(int levelId)
    {
        Play.Start();
        Play.Until(() => Play.Screen().Contains("Touch to start"));
        Singleton<Director>.Instance.InitAlertViewManager();
        Singleton<Director>.Instance.LoadBattle(levelId);
        Play.Until(() => Battle.Instance != null && Battle.Instance.round > 0, 15);
        Ready();
        return Battle.Instance;
    }

    static void Ready()
    {
        Play.Until(() => Battle.Instance.gameOverResult != Battle.GameOverResultType.Processing || Battle.Instance.processCount == 0
            && !Battle.Instance.shooter.bubbleSlots1.isMoving && !Battle.Instance.shooter.bubbleSlots2.isMoving
            && Battle.Instance.shooter.GetComponentsInChildren<Bubble>().Length > 0, 20);
        Play.Wait(0.5f);
    }

    static void ShootAt(int x, int y)
    {
        Battle.kBattleCheckRemoveStepExitEvent += () => System.Console.WriteLine("remove step exit at " + Time.time);
        Vector3 screen = Camera.main.WorldToScreenPoint(Grid.GetWorldRenderPosFromLogicPos(new Vector2(x, y)));
        Play.Do($"down TouchCanvas/TouchArea {screen.x} {screen.y}", $"drag TouchCanvas/TouchArea {screen.x + 2} {screen.y}",
            $"up TouchCanvas/TouchArea {screen.x + 2} {screen.y}");
        Play.Wait(2.5f);
        Ready();
    }

    static string Dump(Battle battle)
    {
        return string.Join(" ", battle.bubbleBox.grids.Values.OrderBy(g => g.logicPos.y).ThenBy(g => g.logicPos.x)
            .Select(g => $"{g.logicPos}:{g.bubble.color}{(g.HasExtraStuff() ? "+" : "")}{(g.bubble.special != null ? "*" : "")}"))
            + $" | target {battle.remaindTargetCount} shots {battle.remaindBubbles} next {Current(battle)?.color} result {battle.gameOverResult}";
    }

    static Bubble Current(Battle battle)
    {
        return new[] { battle.shooter.bubbleSlots1, battle.shooter.bubbleSlots2 }.First(s => s.currentIndex == 0).bubble as Bubble;
    }

    [Fact]
    public void Explore()
    {
        Play.Start();
        Play.Until(() => Play.Screen().Contains("Touch to start"));
        Singleton<Director>.Instance.InitAlertViewManager();
        Singleton<Director>.Instance.LoadBattle(4);
        Play.Until(() => Battle.Instance != null);
        Battle battle = Battle.Instance;
        battle.shield.transform.position = new Vector3(0, 0.465f);
        battle.shield.GetComponent<BoxCollider2D>().size = new Vector2(6.6f, 0.05f);
        Play.Until(() => Battle.Instance.round > 0, 15);
        Ready();
        Play.Wait(2);
        System.Func<string> st = () => $"ghost {battle.ghost.currentGridPos} rows {battle.bubbleBox.rowCount} grids {battle.bubbleBox.grids.Count} target {battle.remaindTargetCount} score {battle.score} {battle.gameOverResult}";
        System.Console.WriteLine(st());
        foreach (Grid g in Object.FindObjectsOfType<Grid>()) if (g.logicPos.y >= 5) System.Console.WriteLine(g.logicPos + " y " + g.transform.position.y + " in grids " + (battle.bubbleBox.GetGrid(g.logicPos) == g) + " layer " + (g.bubble != null ? LayerMask.LayerToName(g.bubble.gameObject.layer) : "-"));
        ShootAt(5, 4);
        Play.Wait(3);
        System.Console.WriteLine(st());
        System.Console.WriteLine(Play.Screen());
        System.Console.WriteLine(string.Join("\n", Play.Log.TakeLast(40)));
        Assert.Empty(Play.Errors());
    }
}
