/*
 * Bomb special that fires along one of the neighbour directions in Grid.kAroundDirectons, clearing
 * the grids along that line, and turns after each round past the first. Awake sets the static
 * present-this-level flag and subscribes OnNewRound to Battle.kBattleNewRoundEvent; OnDestroy
 * unsubscribes, so a destroyed rocket no longer turns. Start aims the arrow from direction, and
 * BuildBombedGrids walks the grid along that same direction when the rocket is removed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


public class SpecialStuffRocket : SpecialStuffBomb
{

    public GameObject rocketArrowObj;
    public GameObject rocketArrowRotateObj;
    /// <summary>
    /// Index into Grid.kAroundDirectons for aim and blast; Start treats 6 apart, greying the rocket
    /// and pointing its arrow at -90 degrees.
    /// </summary>
    public int direction;

    public static bool existsThisLevel = false;

    public override void OnBubbleDroped()
    {
    }

    public override void OnBubbleRemoved()
    {
        GameObject obj = Battle.Instance.rocketRemoveEffectPool.GetObj();
        obj.SetActive(true);

        // The effect takes the arrow's current z angle minus 90 degrees.
        obj.transform.localEulerAngles = this.rocketArrowObj.transform.localEulerAngles - Vector3.forward * 90;

        Vector2 renderPos = Grid.GetRenderPosFromLogicPos(this.bubble.grid.logicPos);
        Vector3 worldPos = Battle.Instance.bubbleBox.gridsContaner.TransformPoint(renderPos);
        obj.transform.position = worldPos;
    }

    private void Awake()
    {
        existsThisLevel = true;
        Battle.kBattleNewRoundEvent += this.OnNewRound;
    }

    private void OnDestroy()
    {
        Battle.kBattleNewRoundEvent -= this.OnNewRound;
    }

    private void OnNewRound()
    {
        if (Battle.Instance.round == 1)
        {
            return;
        }
        // Steps through 0, 1, 2, 5 and back to 0: 3 is replaced by 5 and anything reaching 6 wraps
        // to 0.
        this.direction++;

        if (this.direction >= 6)
        {
            this.direction = 0;
        }
        else if (this.direction == 3)
        {
            this.direction = 5;
        }

        Vector2 targetDircetion = Grid.kAroundDirectons[this.direction];
        float angle = RotationHelper.Vector2AngleInDegree(targetDircetion);
        Vector3 toAngle = Vector3.forward * angle;

        // The static arrow hides while a separate object spins one full turn in 0.3 seconds; on
        // completion the static arrow reappears at the new angle.
        this.rocketArrowObj.SetActive(false);
        this.rocketArrowRotateObj.SetActive(true);

        iTween.RotateAdd(this.rocketArrowRotateObj, iTween.Hash(
            "islocal", true,
            "amount", Vector3.forward * -360,
            "easetype", iTween.EaseType.linear,
            "time", 0.3f,
            "oncomplete", delegate (System.Object param)
            {
                this.rocketArrowRotateObj.SetActive(false);
                this.rocketArrowObj.SetActive(true);
                this.rocketArrowObj.transform.localEulerAngles = toAngle;
            }));
    }

    private void Start()
    {
        if (this.direction == 6)
        {
            this.GetComponent<SpriteRenderer>().color = Color.gray;
            this.rocketArrowObj.transform.localEulerAngles = Vector3.forward * -90;
        }
        else
        {
            Vector2 targetDircetion = Grid.kAroundDirectons[this.direction];
            float angle = RotationHelper.Vector2AngleInDegree(targetDircetion);
            this.rocketArrowObj.transform.localEulerAngles = Vector3.forward * angle;
        }
    }

    public override void BuildBombedGrids(BubbleBox.RemoveInfo gridRemoveInfo, Dictionary<Vector2, BubbleBox.RemoveInfo> removeInfos)
    {
        if (gridRemoveInfo.grid.bubble == null)
        {
            return;
        }

        // Walks outward from the rocket's grid one neighbour at a time until there is no neighbour
        // or the row drops below minYInScreen.
        Vector2 lastGridLogicPos = gridRemoveInfo.grid.logicPos;
        int k = 0;
        while (true)
        {
            // k counts every step, skipped ones included, so step 1 gets index plus 6, step 2
            // index plus 7.
            k++;
            Vector2 gridLogicPos = Grid.GetAroundGridLogicPos(lastGridLogicPos, this.direction);
            if (gridLogicPos == Grid.kUnvalidGridLogicPos)
            {
                break;
            }
            lastGridLogicPos = gridLogicPos;

            if (lastGridLogicPos.y < Battle.Instance.bubbleBox.minYInScreen)
            {
                break;
            }

            // Grids already scheduled are skipped but the walk continues past them.
            if (removeInfos.ContainsKey(gridLogicPos))
            {
                continue;
            }

            Grid grid = Battle.Instance.bubbleBox.GetGrid(gridLogicPos);
            if (grid == null)
            {
                continue;
            }
            // Unlike the area and line bombs, grids without a bubble and boss bubbles are also
            // added here.
            BubbleBox.RemoveInfo removeInfo = new BubbleBox.RemoveInfo(BubbleBox.RemoveType.Bombed, grid, gridRemoveInfo.index + 5 + k, BubbleBox.RemoveScoreType.Normal);
            removeInfos.Add(gridLogicPos, removeInfo);

            // Only a bomb bubble on the path chains into the same map.
            if (grid.bubble != null && grid.bubble.special as SpecialStuffBomb != null)
            {
                (grid.bubble.special as SpecialStuffBomb).BuildBombedGrids(removeInfo, removeInfos);
            }
        }
    }
}
