/*
 * Bomb special that removes the bubbles around its grid and plays a pooled effect where it was
 * removed. Awake sets a static flag marking this special as present this level; nothing here
 * resets it.
 */
using System.Collections.Generic;
using UnityEngine;



public class SpecialStuffAreaBomb : SpecialStuffBomb
{
    public static bool existsThisLevel = false;

    public override void OnBubbleDroped()
    {
    }

    private void Awake()
    {
        existsThisLevel = true;
    }


    public override void OnBubbleRemoved()
    {
        GameObject obj = Battle.Instance.areaBombRemoveEffectPool.GetObj();
        obj.SetActive(true);

        // The logic position becomes a render position, then goes through the grid container's
        // transform to reach world space for the effect.
        Vector2 renderPos = Grid.GetRenderPosFromLogicPos(this.bubble.grid.logicPos);
        Vector3 worldPos = Battle.Instance.bubbleBox.gridsContaner.TransformPoint(renderPos);
        obj.transform.position = worldPos;
    }


    /// <summary>
    /// Adds each neighbouring grid holding a non-boss bubble not yet in removeInfos, with an order
    /// index one above this grid's (index 2 gives neighbours 3). Neighbours that are bombs recurse
    /// into the same map, so chains merge, and the ContainsKey check keeps a chain from adding a
    /// grid twice.
    /// </summary>
    public override void BuildBombedGrids(BubbleBox.RemoveInfo gridRemoveInfo, Dictionary<Vector2, BubbleBox.RemoveInfo> removeInfos)
    {
        if (gridRemoveInfo.grid.bubble == null)
        {
            return;
        }

        foreach (Vector2 gridLogicPos in gridRemoveInfo.grid.aroundGridLogicPoses)
        {
            if (gridLogicPos == Grid.kUnvalidGridLogicPos)
            {
                continue;
            }

            Grid grid = Battle.Instance.bubbleBox.GetGrid(gridLogicPos);
            if (grid == null)
            {
                continue;
            }

            if (removeInfos.ContainsKey(grid.logicPos))
            {
                continue;
            }

            if (grid.bubble == null)
            {
                continue;
            }

            if (grid.bubble.type == LevelMeta.BubbleType.Boss)
            {
                continue;
            }

            BubbleBox.RemoveInfo removeInfo = new BubbleBox.RemoveInfo(BubbleBox.RemoveType.Bombed, grid, gridRemoveInfo.index + 1, BubbleBox.RemoveScoreType.Normal);
            removeInfos.Add(grid.logicPos, removeInfo);

            if (grid.bubble.special as SpecialStuffBomb != null)
            {
                (grid.bubble.special as SpecialStuffBomb).BuildBombedGrids(removeInfo, removeInfos);
            }
        }
    }
}
