/*
 * Battle (issue 6): levels played through the game's code as the player joins it.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class BattleTests
{
    static Battle Enter(int levelId)
    {
        Play.Start();
        Play.Until(() => Play.Screen().Contains("Touch to start"));
        Singleton<Director>.Instance.LoadBattle(levelId);
        Play.Until(() => Battle.Instance != null && Battle.Instance.round > 0, 15);
        Play.Wait(1);
        return Battle.Instance;
    }

    [Fact]
    public void Explore()
    {
        Battle battle = Enter(3);
        System.Console.WriteLine(Play.Screen());
        System.Console.WriteLine(string.Join("\n", Play.Log));
        Play.Do("down TouchCanvas/TouchArea 300 1000", "drag TouchCanvas/TouchArea 302 1000");
        var lr = battle.shooter.GetComponent<ShooterBehaviour>().lineRenderer;
        System.Console.WriteLine("line " + lr.positionCount + " " + string.Join(",", Enumerable.Range(0, lr.positionCount).Select(i => lr.GetPosition(i))) + " first " + battle.shooter.bubbleSlots1.bubble + battle.shooter.bubbleSlots2.bubble+ " cam " + Camera.main.name + " moving " + battle.shooter.bubbleSlots1.isMoving + battle.shooter.bubbleSlots2.isMoving + " mode " + ReplayManager.Instance.mode + " itw " + battle.shooter.bubbleChanger.GetComponent<iTween>() + string.Join("\n", Play.Errors()));
        foreach (var g in battle.bubbleBox.grids.Values) System.Console.Write(g.logicPos + "@" + g.transform.position + " ");
        System.Console.WriteLine(battle.bubbleBox.leftSideCollider.transform.position + " " + battle.bubbleBox.upSideCollider.offset+ " h" + battle.bubbleBox.height);
        Play.Do("up TouchCanvas/TouchArea 302 1000");
        Play.Wait(3);
        System.Console.WriteLine(Play.Screen());
        System.Console.WriteLine(string.Join("\n", Play.Log));
    }
}
