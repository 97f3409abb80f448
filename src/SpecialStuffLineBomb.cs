/*
 * Bomb special that clears every other bubble in its own row and plays a pooled effect at its
 * position when removed. Awake sets a static flag marking line bombs present this level.
 */
using System.Collections.Generic;
using UnityEngine;


public class SpecialStuffLineBomb : SpecialStuffBomb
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
        GameObject obj = Battle.Instance.lineBombRemoveEffectPool.GetObj();
        obj.SetActive(true);

        Vector2 renderPos = Grid.GetRenderPosFromLogicPos(this.bubble.grid.logicPos);
        Vector3 worldPos = Battle.Instance.bubbleBox.gridsContaner.TransformPoint(renderPos);
        obj.transform.position = worldPos;
    }


    public override void BuildBombedGrids(BubbleBox.RemoveInfo gridRemoveInfo, Dictionary<Vector2, BubbleBox.RemoveInfo> removeInfos)
    {
        if (gridRemoveInfo.grid.bubble == null)
        {
            return;
        }

        // Scans columns 0 to BattleMeta.bubblesCountPerRow minus one, skipping the bomb's own
        // column.
        for (int i = 0; i < (int)BattleMeta.bubblesCountPerRow; i++)
        {
            if (i == gridRemoveInfo.grid.logicPos.x)
            {
                continue;
            }

            Vector2 gridLogicPos = new Vector2(i, gridRemoveInfo.grid.logicPos.y);
            Grid grid = Battle.Instance.bubbleBox.GetGrid(gridLogicPos);
            if (grid == null)
            {
                continue;
            }

            if (removeInfos.ContainsKey(grid.logicPos))
            {
                continue;
            }

            // Empty grids and boss bubbles in the row are left out of the map.
            if (grid.bubble == null)
            {
                continue;
            }

            if (grid.bubble.type == LevelMeta.BubbleType.Boss)
            {
                continue;
            }

            // The order index grows with column distance: a bomb at x 3 with index 2 gives x 1 and
            // x 5 index 4, so removal spreads outward from the bomb.
            BubbleBox.RemoveInfo removeInfo = new BubbleBox.RemoveInfo(
                BubbleBox.RemoveType.Bombed,
                grid,
                Mathf.Abs(i - (int)gridRemoveInfo.grid.logicPos.x) + gridRemoveInfo.index,
                BubbleBox.RemoveScoreType.Normal);
            removeInfos.Add(grid.logicPos, removeInfo);

            // A bomb in the row recurses into the same map; the ContainsKey check above keeps
            // grids from being added twice.
            if (grid.bubble.special as SpecialStuffBomb != null)
            {
                (grid.bubble.special as SpecialStuffBomb).BuildBombedGrids(removeInfo, removeInfos);
            }
        }
    }
}
