/*
 * Keeps the bubble board as a dictionary of grids keyed by logical position (x is the column, y is
 * the row, row 0 at the top), and runs its layout, queries and removals. InitGrids must run first
 * because it creates the dictionary; it builds the board from the level meta, repeats looped rows,
 * scatters sprites and birds, and places the side colliders. Removal is split in two: RemoveGrids
 * changes the dictionary at once, then returns a delegate that plays the animations later and
 * calls the caller's callback once a shared counter falls back to zero. Afterwards
 * RefreshGridsInfo rescans the board for row count and colors, and RefreshColliders resizes the
 * walls and moves the container.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class BubbleBox : MonoBehaviour
{
    /// <summary>
    /// One band of rows for random placement: number is how many picks the band allows, and grids
    /// is the pool that picks are taken out of, so no grid is picked twice.
    /// </summary>
    private class DistributionSectionInfo
    {
        public int index;
        public int number;
        public List<Grid> grids = new List<Grid>();
    }

    public class GridComparer : IComparer<Grid>
    {
        public static GridComparer defaultComparer = new GridComparer();

        /// <summary>
        /// Sorts by row first and then by column within a row, so row 0 comes first, read from left
        /// to right.
        /// </summary>
        public int Compare(Grid grid1, Grid grid2)
        {
            if (grid1.logicPos.y == grid2.logicPos.y)
            {
                return Comparer<float>.Default.Compare(grid1.logicPos.x, grid2.logicPos.x);
            }
            return Comparer<float>.Default.Compare(grid1.logicPos.y, grid2.logicPos.y);
        }
    }

    public class RemoveIndexComparer : IComparer<RemoveInfo>
    {
        public static RemoveIndexComparer defaultComparer = new RemoveIndexComparer();

        /// <summary>
        /// Sorts by index, the wave distance from the seed bubble, so earlier waves come first.
        /// </summary>
        public int Compare(RemoveInfo info1, RemoveInfo info2)
        {

            return Comparer<int>.Default.Compare(info1.index, info2.index);
        }
    }

    /// <summary>
    /// Parent of every grid created here; positions are turned into its local space, and
    /// RefreshColliders moves it up and down.
    /// </summary>
    public Transform gridsContaner;

    public const float kBottomAreaHeight = 6;
    public const float topUiHeight = 0.6f;

    /// <summary>
    /// Null until InitGrids runs; each key must equal its grid's logicPos, and Add throws on a
    /// position that is already used.
    /// </summary>
    Dictionary<Vector2, Grid> _grids;

    public Dictionary<Vector2, Grid> grids
    {
        get
        {
            return _grids;
        }
    }

    public int minYInScreen
    {
        get
        {
            // rowCount 15 gives 4; any rowCount up to 11 gives 0.
            return Mathf.Max(rowCount - 11, 0);
        }
    }

    /// <summary>
    /// One past the largest row index: the looped layout sets it in InitGrids, a rescan sets it in
    /// RefreshGridsInfo, and in ghost mode RefreshColliders may trim it.
    /// </summary>
    public int rowCount { get; private set; }

    public float height
    {
        get
        {
            float bubbleRadius = (float)BattleMeta.bubbleRadius;
            // Row centres are bubbleRadius times Grid.kSqr3 apart, and a bubble radius is added
            // above and below. With one row the result is 2r; with three rows and r = 0.5 it is
            // 2·0.5·kSqr3 + 1.
            float result = (rowCount - 1) * bubbleRadius * Grid.kSqr3 + bubbleRadius * 2;
            // Ghost mode adds 1.5 to match bubbleTopLine, which InitGrids moves down by 1.5 in
            // that mode. The result is never smaller than the screen height.
            if (Singleton<Battle>.Instance.levelMeta.levelMode == LevelMeta.LevelMode.SendGhostToTop)
            {
                return Mathf.Max(result + kBottomAreaHeight + 1.5f, Singleton<Battle>.Instance.kScreenHeight);
            }
            return Mathf.Max(result + kBottomAreaHeight, Singleton<Battle>.Instance.kScreenHeight);
        }
    }


    void Awake()
    {
        // Made here so that RefreshGridsInfo can clear it on any later call.
        existsColors = new HashSet<LevelMeta.BubbleColor>();
    }

    /// <summary>
    /// Coroutine for clearing the board at a win. On an empty board it waits one frame and ends.
    /// Otherwise each non-boss grid gets a delay that grows by 0.02 s per removal started (the
    /// tenth starts at 0.18 s). The coroutine waits for every completion callback and then clears
    /// the dictionary, boss entries included.
    /// </summary>
    public IEnumerator CleanRemaindGrids()
    {
        if (_grids.Count == 0)
        {
            yield return null;
            yield break;
        }
        int finishedCount = 0;
        int startedCount = 0;
        foreach (var grid in _grids.Values)
        {
            if (grid.bubble.type == LevelMeta.BubbleType.Boss)
            {
                continue;
            }
            grid.Remove(startedCount * 0.02f, () =>
            {
                finishedCount++;
            }, RemoveScoreType.WinClean);
            startedCount++;
        }
        // If every grid is a boss, both counts stay 0, so the wait ends at once.
        yield return new WaitUntil(() =>
        {
            return finishedCount == startedCount;
        });	
        _grids.Clear();
    }

    /// <summary>
    /// Static counter shared by all instances; each container tween gets a fresh conflict_id value
    /// from it.
    /// </summary>
    static int conflictId = 0;
    /// <summary>
    /// Counts bands of distribution.row rows upward from the bottom row (rowCount - 1). Only Normal
    /// grids without extra stuff are candidates. Up to distribution.number grids per band are drawn
    /// through ReplayManager's "default" random range. Callers make sure row is not zero, since it
    /// is used as a divisor.
    /// </summary>
    HashSet<Grid> GetRandomGridsByDistribution(LevelMeta.Distribution distribution)
    {
        HashSet<Grid> result = new HashSet<Grid>();
        // Sorted by band index, so bands are drawn from in a fixed order, bottom band first.
        var distributionSectionDict = new SortedDictionary<int, DistributionSectionInfo>(Comparer<int>.Default);
        foreach (var kv in _grids)
        {
            var grid = kv.Value;
            if (grid.bubble.type != LevelMeta.BubbleType.Normal)
            {
                continue;
            }
            if (grid.HasExtraStuff())
            {
                continue;
            }
            // With rowCount 20 and row 5, rows 19 to 15 fall in band 0; row 12 gives (19 - 12) / 5
            // = 1.
            int index = (rowCount - 1 - (int)grid.logicPos.y) / distribution.row;
            DistributionSectionInfo info = null;
            if (!distributionSectionDict.ContainsKey(index))
            {
                info = new DistributionSectionInfo();
                info.index = index;
                info.number = distribution.number;

                distributionSectionDict.Add(index, info);
            }
            else
            {
                info = distributionSectionDict[index];
            }
            info.grids.Add(grid);
        }
        foreach (var kv in distributionSectionDict)
        {
            for (int i = 0; i < kv.Value.number; i++)
            {
                // A band with fewer candidates than number simply runs out; taking each pick out
                // of the pool keeps the picks distinct.
                if (kv.Value.grids.Count == 0)
                {
                    break;
                }
                int retIndex = Singleton<ReplayManager>.Instance.GetRandomRange(0, kv.Value.grids.Count, "default");
                result.Add(kv.Value.grids[retIndex]);
                kv.Value.grids.RemoveAt(retIndex);
            }
        }
        return result;
    }

    /// <summary>
    /// In ghost mode, first trims rowCount around the ghost's row and takes out grids past the new
    /// limit. Then sizes the walls to height and works out where the container should be. Without
    /// animate, it moves the container at once and returns null. With animate, it returns a
    /// delegate that starts a one-second linear move and runs callback at the end; if the container
    /// is already there and force is false, it returns callback itself, which may be null.
    /// </summary>
    public CallFunctionUtils.CallFunction RefreshColliders(bool animate = false, CallFunctionUtils.CallFunction callback = null, bool force = false)
    {
        if (Singleton<Battle>.Instance.levelMeta.levelMode == LevelMeta.LevelMode.SendGhostToTop)
        {
            float ghostY = Singleton<Battle>.Instance.ghost.currentGridPos.y;
            // A ghost row of -1 counts as rowCount. Then a board of 8 or more rows keeps its size,
            // and a smaller board grows to 6.
            if (ghostY == -1)
            {
                ghostY = rowCount;
            }
            // A ghost on row 10 caps rowCount at 18. A ghost on row 5 gives max(min(8, rowCount),
            // 6). Any ghost row below 3 always gives 6.
            if (ghostY >= 8)
            {
                rowCount = Mathf.Min((int)ghostY + 8, rowCount);
            } else
            {
                rowCount = Mathf.Max(Mathf.Min((int)ghostY + 3, rowCount), 6);
            }
            
            // Works on a copy because the loop removes entries from the dictionary.
            var gridList = new List<Grid>(_grids.Values);
            foreach (var grid in gridList)
            {
                // A grid past the limit leaves the dictionary, and then support is worked out
                // again. Newly loose grids inside the limit are taken off too and linked to this
                // grid through the shield. Loose grids past the limit are skipped, because their
                // own turn in the loop handles them.
                if (grid.logicPos.y >= rowCount)
                {
                    _grids.Remove(grid.logicPos);

                    var dropGrids = new HashSet<Grid>();
                    BuildDropGrids(dropGrids);
                    foreach (var newDropGrid in dropGrids)
                    {
                        if (newDropGrid.logicPos.y >= rowCount)
                        {
                            continue;
                        }
                        _grids.Remove(newDropGrid.logicPos);
                        Singleton<Battle>.Instance.shield.AddWillRelatedDropGrid(grid, newDropGrid);
                    }
                }
            }
        }
        float height = this.height;

        // An offset of height/2 with size height makes each wall reach height upward from its
        // transform at y = -5. The walls sit at plus and minus bubblesCountPerRow × bubbleRadius.
        leftSideCollider.offset = new Vector2(leftSideCollider.offset.x, height / 2);
        leftSideCollider.size = new Vector2(leftSideCollider.size.x, height);
        leftSideCollider.transform.position = new Vector2((float)(-BattleMeta.bubblesCountPerRow * BattleMeta.bubbleRadius), -5f);

        rightSideCollider.offset = new Vector2(rightSideCollider.offset.x, height / 2);
        rightSideCollider.size = new Vector2(rightSideCollider.size.x, height);
        rightSideCollider.transform.position = new Vector2((float)(BattleMeta.bubblesCountPerRow * BattleMeta.bubbleRadius), -5f);

        // Puts the lower edge of the top collider at height - topUiHeight above its transform; its
        // size is left as it is.
        upSideCollider.offset = new Vector2(upSideCollider.offset.x, height + upSideCollider.size.y / 2 - topUiHeight);
		
        // For height 20 and a screen height of 16, the container's local y is 20 - 8 - 0.6 = 11.4.
        Vector3 newPos = Vector3.up * (height - Singleton<Battle>.Instance.kScreenHeight / 2 - topUiHeight);
        if (animate)
        {
            // Unity's Vector3 == allows a small tolerance, so a nearly equal position counts as
            // already in place.
            if (gridsContaner.localPosition == newPos && !force)
            {
                return callback;
            }
            // Nothing moves until the caller calls this delegate, so the move can be chained with
            // other steps.
            return () =>
            {
                iTween.MoveTo(gridsContaner.gameObject,
                    iTween.Hash("position", newPos,
                    "islocal", true,
                    "time", 1,
                    "oncomplete", new iTween.iTweenCallbackType((System.Object param) => {
                        if (callback != null)
                        {
                            callback();
                        }
                    }),
                    "easetype", iTween.EaseType.linear,
                    "conflict_id", conflictId++));
            };
        }
        else
        {
            gridsContaner.localPosition = newPos;
            return null;
        }
    }

    /// <summary>
    /// Reads Battle's levelMeta, so that must be set first. It counts rows and birds, decides how
    /// often the looped rows repeat, creates every grid, adds sprites and then any missing birds,
    /// adjusts for ghost mode and places the walls without animation.
    /// </summary>
    public void InitGrids()
    {
        LevelMeta levelMeta = Singleton<Battle>.Instance.levelMeta;
        _grids = new Dictionary<Vector2, Grid>();

        int tailEndBirdCount = 0;
        int levelBirdCount = 0;
        int maxRowCount = 0;
        foreach (LevelMeta.Grid metaGrid in levelMeta.grids)
        {
            // maxRowCount ends one past the highest row in the meta.
            maxRowCount = Mathf.Max(maxRowCount, (int)metaGrid.position.y + 1);
            foreach (LevelMeta.Grid.Bubble metaBubble in metaGrid.bubbles)
            {
                if (metaBubble.type == LevelMeta.BubbleType.Bird)
                {
                    // Rows above gridLoop make up the looped block; birds in it are counted once
                    // per repeat, and all others count as tail birds.
                    if (metaGrid.position.y < levelMeta.gridLoop)
                    {
                        levelBirdCount++;
                    } else
                    {
                        tailEndBirdCount++;
                    }
                }
            }
        }
        // Number of rows that are not repeated; they sit below the looped block.
        int rowBeforeGridLoop = maxRowCount - levelMeta.gridLoop;

        // The looped rows are placed at least once, even when no repeat is needed.
        int loopCount = 1;
        if (levelMeta.gridLoop != 0 && levelMeta.levelModeProperty != null && levelMeta.levelModeProperty.birdDistribution.row != 0)
        {
            // needToAdd is the birds still missing after the tail birds and the birds the
            // distribution is expected to place on those rows. perLoopAdd is what each repeat
            // brings. Example: target 30, tail 2, 10 rows, 2 birds per 5 rows gives 30 - 2 - 4 =
            // 24. With 3 looped birds and gridLoop 5, each repeat brings 3 + 2 = 5, so loopCount =
            // ceil(4.8) = 5.
            float needToAdd = levelMeta.levelModeProperty.countOfTarget - tailEndBirdCount - (float)(rowBeforeGridLoop * levelMeta.levelModeProperty.birdDistribution.number) / levelMeta.levelModeProperty.birdDistribution.row;
            float perLoopAdd = levelBirdCount + (float)(levelMeta.gridLoop * levelMeta.levelModeProperty.birdDistribution.number) / levelMeta.levelModeProperty.birdDistribution.row;
            loopCount = Mathf.Max(1, Mathf.CeilToInt(needToAdd / perLoopAdd));
        }

        // In the example above this gives 10 + 5·5 = 35 rows.
        rowCount = rowBeforeGridLoop + loopCount * levelMeta.gridLoop;

        foreach (LevelMeta.Grid sourceMetaGrid in levelMeta.grids)
        {
            LevelMeta.Grid metaGrid = sourceMetaGrid;
            Grid grid = Grid.Create(gridsContaner); 
            // A looped row stays where it is and gets copies at y + gridLoop·i; tail rows move
            // down below the last copy. With gridLoop 5 and loopCount 3, looped row 2 fills rows
            // 2, 7 and 12, and tail row 6 moves to row 16.
            if (levelMeta.gridLoop != 0 && loopCount > 1)
            {
                if (metaGrid.position.y < levelMeta.gridLoop)
                {
                    for (int i = 1; i < loopCount; i++)
                    {
                        Grid belowGrid = Grid.Create(gridsContaner);

                        LevelMeta.Grid tempMetaGrid = new LevelMeta.Grid();
                        // A new list that holds the same bubble entries as the source row.
                        tempMetaGrid.bubbles = new List<LevelMeta.Grid.Bubble>(metaGrid.bubbles);
                        tempMetaGrid.position = new Vector2(metaGrid.position.x, metaGrid.position.y + levelMeta.gridLoop * i);
                        belowGrid.SetMeta(tempMetaGrid);
                        // Copies go through AddGrid, which also updates nearby spider nets. Other
                        // grids are added straight into the dictionary below.
                        AddGrid(belowGrid);
                    }
                } else
                {
                    metaGrid = new LevelMeta.Grid();
                    metaGrid.bubbles = new List<LevelMeta.Grid.Bubble>(sourceMetaGrid.bubbles);
                    metaGrid.position = new Vector2(sourceMetaGrid.position.x, sourceMetaGrid.position.y + levelMeta.gridLoop * (loopCount - 1));
                }
            } else
            {
                metaGrid = new LevelMeta.Grid()
                {
                    bubbles = new List<LevelMeta.Grid.Bubble>(sourceMetaGrid.bubbles),
                    position = new Vector2(sourceMetaGrid.position.x, sourceMetaGrid.position.y)
                };
            }
            grid.SetMeta(metaGrid);
            // Throws if two meta grids end up on the same position.
            _grids.Add(grid.logicPos, grid);
        }

        // Sprites go first. The bird pass then leaves out every grid for which HasExtraStuff
        // reports true.
        if (levelMeta.spriteDistribution != null && levelMeta.spriteDistribution.row != 0 && levelMeta.spriteDistribution.number != 0)
        {
            HashSet<Grid> grids = GetRandomGridsByDistribution(levelMeta.spriteDistribution);
            foreach (var grid in grids)
            {
                grid.AddExtraStuff(LevelMeta.BubbleType.Sprite);
            }
        }

        
        // Extra birds are added only up to countOfTarget. With a target of 30, a total of 26 and 8
        // picks, only 4 picks get a bird.
        int newTotalBirdCount = levelBirdCount * loopCount + tailEndBirdCount;
        if (levelMeta.levelModeProperty != null && newTotalBirdCount < levelMeta.levelModeProperty.countOfTarget && levelMeta.levelModeProperty.birdDistribution.row != 0 && levelMeta.levelModeProperty.birdDistribution.number != 0)
        {
            HashSet<Grid> grids = GetRandomGridsByDistribution(levelMeta.levelModeProperty.birdDistribution);
            foreach (var grid in grids)
            {
                grid.AddExtraStuff(LevelMeta.BubbleType.Bird);
                newTotalBirdCount++;
                if (newTotalBirdCount >= levelMeta.levelModeProperty.countOfTarget)
                {
                    break;
                }
            }
        }
        if (levelMeta.levelMode == LevelMeta.LevelMode.SendGhostToTop)
        {
            bubbleTopLine.transform.position -= Vector3.up * 1.5f;
        }
        // Not animated, so the container is placed at once and the null result is ignored.
        RefreshColliders();
    }

    public Grid GetGrid(Vector2 pos)
    {
        if (!_grids.ContainsKey(pos))
        {
            return null;
        }
        return _grids[pos];
    }

    /// <summary>
    /// Only neighbour slots 2 to 5 are tried when a shot attaches; slots 0 and 1 are never tried.
    /// </summary>
    static int[] nearestDirectionIndexs = { 2, 3, 4, 5 };

    /// <summary>
    /// Returns the empty neighbour of grid, among those four slots, that is closest to the world
    /// point pos, measured in the container's space. It has no distance limit and returns
    /// kUnvalidGridLogicPos when all four are taken or invalid.
    /// </summary>
    public Vector2 GetNearestEmptyGridFromGridLogicPos(Grid grid, Vector2 pos)
    {
        float minDistance = float.PositiveInfinity; 
        Vector2 targetLogicPos = Grid.kUnvalidGridLogicPos;
        Vector2 targetPos = gridsContaner.InverseTransformPoint(pos);

        foreach (int index in nearestDirectionIndexs)
        {
            Vector2 aroundGridLogicPos = grid.aroundGridLogicPoses[index];
            if (aroundGridLogicPos == Grid.kUnvalidGridLogicPos)
            {
                continue;
            }
            if (GetGrid(aroundGridLogicPos) != null)
            {
                continue;
            }
            Vector2 gridPos = Grid.GetRenderPosFromLogicPos(aroundGridLogicPos);
            float dis = Vector2.Distance(gridPos, targetPos);
            if (dis < minDistance)
            {
                minDistance = dis;
                targetLogicPos = aroundGridLogicPos;
            }
        }
        return targetLogicPos;
    }



    /// <summary>
    /// Searches the four slots of every grid on the board, so the cost grows with board size. A hit
    /// must lie within one bubble diameter (2 × radius) of pos; otherwise kUnvalidGridLogicPos is
    /// returned.
    /// </summary>
    public Vector2 GetNearestEmptyGridLogicPos(Vector2 pos)
    {
        float minDistance = float.PositiveInfinity; 
        Vector2 targetLogicPos = Grid.kUnvalidGridLogicPos;
        Vector2 targetPos = gridsContaner.InverseTransformPoint(pos);
        foreach (var kv in _grids)
        {
            Grid grid = kv.Value;

            foreach (int index in nearestDirectionIndexs)
            {
                Vector2 logicPos = grid.aroundGridLogicPoses[index];
                if (logicPos == Grid.kUnvalidGridLogicPos)
                {
                    continue;
                }
                if (GetGrid(logicPos) != null)
                {
                    continue;
                }
                Vector2 gridPos = Grid.GetRenderPosFromLogicPos(logicPos);
                float dis = Vector2.Distance(gridPos, targetPos);
                if (dis < minDistance && dis <= BattleMeta.bubbleRadius * 2)
                {
                    minDistance = dis;
                    targetLogicPos = logicPos;
                }
            }
        }
        return targetLogicPos;
    }

    /// <summary>
    /// Checks only the cells of row 0, within one diameter, and does not check whether the cell is
    /// already taken.
    /// </summary>
    public Vector2 GetTopLineEmptyGridLogicPos(Vector2 pos)
    {
        float minDistance = float.PositiveInfinity;
        Vector2 targetLogicPos = Grid.kUnvalidGridLogicPos;
        Vector2 targetPos = gridsContaner.InverseTransformPoint(pos);
        for (int logicX = 0; logicX < BattleMeta.bubblesCountPerRow; logicX++)
        {
            Vector2 logicPos = new Vector2(logicX, 0);
            Vector2 gridPos = Grid.GetRenderPosFromLogicPos(logicPos);
            float dis = Vector2.Distance(gridPos, targetPos);
            if (dis < minDistance && dis <= BattleMeta.bubbleRadius * 2)
            {
                minDistance = dis;
                targetLogicPos = logicPos;
            }
        }
        return targetLogicPos;
    }
    // 存在的颜色
    public HashSet<LevelMeta.BubbleColor> existsColors { get; private set; }
    /// <summary>
    /// Sets rowCount to one past the lowest row whose grid has a bubble, or 0 if there are none.
    /// Collects every color except Random, then returns the delegate from the animated
    /// RefreshColliders. The caller must call that delegate, or it receives the callback back when
    /// nothing needs to move.
    /// </summary>
    public CallFunctionUtils.CallFunction RefreshGridsInfo(CallFunctionUtils.CallFunction callback, bool force = false)
    {
        existsColors.Clear();

        rowCount = 0;
        foreach (var kv in _grids)
        {
            var grid = kv.Value;
            if (grid.bubble == null)
            {
                continue;
            }
            rowCount = Mathf.Max(rowCount, (int)grid.logicPos.y + 1);
            // 判断颜色。
            if (grid.bubble.color == LevelMeta.BubbleColor.Random)
            {
                continue;
            }

            if (existsColors.Contains(grid.bubble.color))
            {
                continue;
            }
            existsColors.Add(grid.bubble.color);
        }
        return RefreshColliders(true, callback, force);
    }

    /// <summary>
    /// Turns a landed bubble into a grid at gridLogicPos with an otherwise empty meta. It is added
    /// through AddGrid, so this throws if the cell is taken, and then Crashed is called on it with
    /// the default factors and 6.
    /// </summary>
    public Grid PasteBubble(Bubble bubble, Vector2 gridLogicPos)
    {
        var newGrid = Grid.Create(gridsContaner);
        var gridMeta = new LevelMeta.Grid();
        gridMeta.position = gridLogicPos;
        newGrid.SetMeta(gridMeta);
        newGrid.bubble = bubble;

        AddGrid(newGrid);

        newGrid.Crashed(Bubble.CrashFactors.defaultFactors, 6, null);
        return newGrid;
    }

    /// <summary>
    /// Registers the grid and then tells neighbouring spider nets about it.
    /// </summary>
    public void AddGrid(Grid grid)
    {
        _grids.Add(grid.logicPos, grid);

        AddAroundSpiderNet(grid);

    }

    /// <summary>
    /// Slot i of the new grid points at a neighbour that sees the new grid in the opposite slot, (i
    /// + 3) % 6; for example, slot 1 maps to slot 4.
    /// </summary>
    void AddAroundSpiderNet(Grid grid)
    {
        for (int i = 0; i < 6; i++)
        {
            Vector2 aroundGridLogicPos = grid.aroundGridLogicPoses[i];
            if (aroundGridLogicPos == Grid.kUnvalidGridLogicPos)
            {
                continue;
            }
            Grid aroundgrid = GetGrid(aroundGridLogicPos);
            if (aroundgrid == null)
            {
                continue;
            }
            if (aroundgrid.bubble == null)
            {
                continue;
            }
            var spiderNetStuff = aroundgrid.GetExtraStuffByType(LevelMeta.BubbleType.SpiderNet) as ExtraStuffSpiderNet;
            if (spiderNetStuff == null)
            {
                continue;
            }
            spiderNetStuff.AddAroundNet((i + 3) % 6);
        }
    }

    /// <summary>
    /// Mirror of AddAroundSpiderNet for a grid that is leaving. Neighbours that are also in
    /// removeInfos are skipped; removeInfos may be null.
    /// </summary>
    void RemoveAroundSpiderNet(Dictionary<Vector2, RemoveInfo> removeInfos, Grid grid)
    {
        for (int i = 0; i < 6; i++)
        {
            Vector2 aroundGridLogicPos = grid.aroundGridLogicPoses[i];
            if (aroundGridLogicPos == Grid.kUnvalidGridLogicPos)
            {
                continue;
            }
            Grid aroundgrid = GetGrid(aroundGridLogicPos);
            if (aroundgrid == null)
            {
                continue;
            }
            if (removeInfos != null && removeInfos.ContainsKey(aroundgrid.logicPos))
            {
                continue;
            }
            if (aroundgrid.bubble == null)
            {
                continue;
            }
            var spiderNetStuff = aroundgrid.GetExtraStuffByType(LevelMeta.BubbleType.SpiderNet) as ExtraStuffSpiderNet;
            if (spiderNetStuff == null)
            {
                continue;
            }
            spiderNetStuff.RemoveAroundNet((i + 3) % 6);
        }
    }

    /// <summary>
    /// Clears Cloud extra stuff on neighbours that stay on the board. Unlike the spider-net
    /// version, removeInfos must not be null here.
    /// </summary>
    void RemoveAroundCloud(Dictionary<Vector2, RemoveInfo> removeInfos, Grid grid)
    {
        for (int i = 0; i < 6; i++)
        {
            Vector2 aroundGridLogicPos = grid.aroundGridLogicPoses[i];
            if (aroundGridLogicPos == Grid.kUnvalidGridLogicPos)
            {
                continue;
            }
            Grid aroundgrid = GetGrid(aroundGridLogicPos);
            if (aroundgrid == null)
            {
                continue;
            }
            if (removeInfos.ContainsKey(aroundgrid.logicPos))
            {
                continue;
            }
            if (aroundgrid.bubble == null)
            {
                continue;
            }
            if (aroundgrid.GetExtraStuffByType(LevelMeta.BubbleType.Cloud) == null)
            {
                continue;
            }
            aroundgrid.RemoveExtraStuff(LevelMeta.BubbleType.Cloud, null);
        }
    }

    /// <summary>
    /// Runs at once: removes grids from the dictionary, gathers drops and chooses clone grids.
    /// Returns a delegate that plays the removals, drops and clones and calls callback once
    /// everything has finished. Empty input returns a delegate that calls callback on the next
    /// frame.
    /// </summary>
    CallFunctionUtils.CallFunction RemoveGrids(Dictionary<Vector2, RemoveInfo> removeInfos, CallFunctionUtils.CallFunction callback)
    {
        CallFunctionUtils.CallFunction func = null;
        if (removeInfos.Count <= 0)
        {
            return () =>
            {
                CallFunctionUtils.CallNextFrame(this, callback);
            };
        }
        // Shared by every play closure: raised by one per entry plus its drops and clones, and
        // lowered as each one finishes. callback runs when it reaches zero.
        int callbackCount = 0;
        int cloneGridCount = 0;
        RemoveInfo[] values = new RemoveInfo[removeInfos.Count];
        removeInfos.Values.CopyTo(values, 0);
        // Sorted by wave so that drop and clone sets are built in wave order.
        Array.Sort(values, RemoveIndexComparer.defaultComparer);

        HashSet<Grid> totalDropGrids = new HashSet<Grid>();
        HashSet<Grid> totalCloneGrids = new HashSet<Grid>();
        CallFunctionUtils.CallFunction buildDropFunc = null;
        CallFunctionUtils.CallFunction buildCloneFunc = null;
        foreach (var removeInfo in values)
        {
            RemoveAroundSpiderNet(removeInfos, removeInfo.grid);
            HashSet<Grid> dropGrids = new HashSet<Grid>();
            buildDropFunc += () =>
            {
                // Taking the grid off first means it no longer holds up its neighbours. Grids that
                // were dropped earlier are already gone, so each entry collects only the grids
                // that have just come loose.
                _grids.Remove(removeInfo.grid.logicPos);
                BuildDropGrids(dropGrids);
                // Loose grids that are also being removed stay with their own entry. All others
                // leave the board and are added to the drop total.
                dropGrids.RemoveWhere(grid =>
                {
                    bool isRemoved = removeInfos.ContainsKey(grid.logicPos);
                    if (isRemoved == false)
                    {
                        _grids.Remove(grid.logicPos);
                        totalDropGrids.Add(grid);
                    }
                    return isRemoved;
                });
            };
            HashSet<Grid> cloneGrids = new HashSet<Grid>();
            buildCloneFunc += () =>
            {
                if (removeInfo.type == RemoveType.SameColor)
                {
                    SpecialStuffClone.BuildCloneGrids(removeInfo.grid, cloneGrids);
                    cloneGrids.RemoveWhere(grid =>
                    {
                        // Every drop set has been built by the time this runs. A clone grid is
                        // therefore triggered once at most, and never if it is being removed or
                        // dropped.
                        bool isExcluded = removeInfos.ContainsKey(grid.logicPos) || totalDropGrids.Contains(grid) || totalCloneGrids.Contains(grid);
                        if (isExcluded == false)
                        {
                            totalCloneGrids.Add(grid);
                        }
                        return isExcluded;
                    });
                }
            };
            func += delegate
            {
                RemoveAroundCloud(removeInfos, removeInfo.grid);
                float delayTime = 0;
                // Wave index 3 waits 0.15 s for a same-color removal and 0.3 s for any other type.
                if (removeInfo.type == RemoveType.SameColor)
                {
                    delayTime = removeInfo.index * 0.05f;
                }
                else
                {
                    delayTime = removeInfo.index * 0.1f;
                }
                callbackCount++;
                callbackCount += dropGrids.Count;
                callbackCount += cloneGrids.Count;
                removeInfo.grid.Remove(delayTime, () =>
                {
                    callbackCount--;
                    if (callback != null && callbackCount == 0)
                    {
                        callback();
                    }

                    // Drops and clones start only after this entry's own removal has finished.
                    foreach (var dropGrid in dropGrids)
                    {
                        dropGrid.Drop(() =>
                        {
                            callbackCount--;
                            if (callback != null && callbackCount == 0)
                            {
                                callback();
                            }
                        });
                    }

                    foreach (var cloneGrid in cloneGrids)
                    {
                        (cloneGrid.bubble.special as SpecialStuffClone).Clone(removeInfo.grid.bubble.color, () =>
                        {
                            callbackCount--;
                            if (callback != null && callbackCount == 0)
                            {
                                callback();
                            }

                            // cloneGridCount starts at the total number of clone grids. When the
                            // last clone finishes, all clone grids become a new same-color batch;
                            // Battle.Process runs it 0.5 s later, followed by AfterProcess.
                            if (totalCloneGrids.Contains(cloneGrid))
                            {
                                cloneGridCount--;
                            }
                            if (cloneGridCount == 0)
                            {
                                var totalRemoveInfos = new Dictionary<Vector2, RemoveInfo>();
                                foreach (var totalCloneGrid in totalCloneGrids)
                                {
                                    RemoveInfo info = new RemoveInfo(RemoveType.SameColor, totalCloneGrid, 0, RemoveScoreType.Normal);
                                    totalRemoveInfos.Add(totalCloneGrid.logicPos, info);
                                }
                                var processCall = Singleton<Battle>.Instance.Process(totalRemoveInfos, () =>
                                {
                                    Singleton<Battle>.Instance.AfterProcess();
                                });
                                CallFunctionUtils.CallDelay(this, 0.5f, processCall);
                            }

                        });

                    }

                }, removeInfo.scoreType);
            };
        }
        if (buildDropFunc != null)
        {
            buildDropFunc();
        }
        if (buildCloneFunc != null)
        {
            buildCloneFunc();
        }
        // Set after building; the play closures capture the variable and read this final value.
        cloneGridCount = totalCloneGrids.Count;
        if (cloneGridCount > 0)
        {
            // Runs only when at least one clone grid exists, before any clone can trigger the
            // delayed batch above.
            Singleton<Battle>.Instance.BeforeProcess();
        }
        return func;
    }

    /// <summary>
    /// Checks a single seed at wave index 0. If the grid is not on the board or has no bubble, it
    /// returns a delegate that calls callback on the next frame.
    /// </summary>
    public CallFunctionUtils.CallFunction CheckRemoveGrids(Grid grid, RemoveType checkType, RemoveScoreType scoreType, CallFunctionUtils.CallFunction callback)
    {
        if (!grids.ContainsKey(grid.logicPos) || grid.bubble == null)
        {
            return () =>
            {
                 CallFunctionUtils.CallNextFrame(this, callback);
            };
        }
        var removeInfos = new Dictionary<Vector2, RemoveInfo>();
        RemoveInfo info = new RemoveInfo(checkType, grid, 0, scoreType);
        BuildRemoveGrids(info, removeInfos);
        return RemoveGrids(removeInfos, callback);
    }

    /// <summary>
    /// Merges several seeds into one set. Seeds no longer on the board are skipped, and a position
    /// that is already present keeps its first entry.
    /// </summary>
    public CallFunctionUtils.CallFunction CheckRemoveGrids(Dictionary<Vector2, RemoveInfo> gridRemoveInfos, CallFunctionUtils.CallFunction  callback)
    {
        var removeInfos = new Dictionary<Vector2, RemoveInfo>();
        foreach (var info in gridRemoveInfos.Values)
        {
            if (!grids.ContainsKey(info.grid.logicPos) || info.grid.bubble == null)
            {
                continue;
            }
            BuildRemoveGrids(info, removeInfos);
        }
        return RemoveGrids(removeInfos, callback);
    }

    /// <summary>
    /// NewPasted is a bubble that just landed and is handled as a SameColor seed with extra side
    /// effects. Bombed removes only the grid itself. None builds nothing except bomb handling.
    /// </summary>
    public enum RemoveType
    {
        None = 0,
        NewPasted = 1,
        Bombed = 2,
        SameColor = 3,
    }
    public enum RemoveScoreType
    {
        Normal,
        AssistantBomb,
        MagicItem,
        WinClean
    }
    /// <summary>
    /// index is the wave distance from the seed; it sets the delay and the sort order.
    /// </summary>
    public class RemoveInfo
    {
        public RemoveType type;
        public RemoveScoreType scoreType;
        public Grid grid;
        public int index;

        public RemoveInfo(RemoveType pType, Grid pGrid, int pIndex, RemoveScoreType pScoreType)
        {
            type = pType;
            grid = pGrid;
            index = pIndex;
            scoreType = pScoreType;
        }
    }

    /// <summary>
    /// A color match counts only if the cluster, seed included, has three or more grids: a seed
    /// with two matching neighbours removes all three, and a seed with one removes none. A seed
    /// that holds a bomb is always added, along with what the bomb reaches. A landed seed also
    /// clears clouds around it and sets off adjacent bombs.
    /// </summary>
    public void BuildRemoveGrids(RemoveInfo gridRemoveInfo, Dictionary<Vector2, RemoveInfo> removeInfos)
    {
        if (gridRemoveInfo.type == RemoveType.NewPasted)
        {
            // A landed seed is stored as SameColor, which sets its shorter delay and lets it
            // trigger clones.
            RemoveInfo newInfo = new RemoveInfo(RemoveType.SameColor, gridRemoveInfo.grid, gridRemoveInfo.index, gridRemoveInfo.scoreType);
            Dictionary<Vector2, RemoveInfo> tmpRemoveInfos = new Dictionary<Vector2, RemoveInfo>();
            tmpRemoveInfos.Add(gridRemoveInfo.grid.logicPos, newInfo);
            BuildSameColorGrids(newInfo, tmpRemoveInfos);
            if (tmpRemoveInfos.Count >= 3)
            {
                foreach (var info in tmpRemoveInfos.Values)
                {
                    if (removeInfos.ContainsKey(info.grid.logicPos))
                    {
                        continue;
                    }
                    removeInfos.Add(info.grid.logicPos, info);
                }
            }

        }
        else if (gridRemoveInfo.type == RemoveType.SameColor)
        {
            

            Dictionary<Vector2, RemoveInfo> tmpRemoveInfos = new Dictionary<Vector2, RemoveInfo>();
            tmpRemoveInfos.Add(gridRemoveInfo.grid.logicPos, gridRemoveInfo);
            BuildSameColorGrids(gridRemoveInfo, tmpRemoveInfos);

            if (tmpRemoveInfos.Count >= 3)
            {
                foreach (var info in tmpRemoveInfos.Values)
                {
                    if (removeInfos.ContainsKey(info.grid.logicPos))
                    {
                        continue;
                    }
                    removeInfos.Add(info.grid.logicPos, info);
                }
            }

        }
        else if (gridRemoveInfo.type == RemoveType.Bombed)
        {
            if (!removeInfos.ContainsKey(gridRemoveInfo.grid.logicPos))
            {
                removeInfos.Add(gridRemoveInfo.grid.logicPos, gridRemoveInfo);
            }
        }

        if (gridRemoveInfo.grid.bubble.special != null)
        {
            if (gridRemoveInfo.grid.bubble.special as SpecialStuffBomb != null)
            {
                if (!removeInfos.ContainsKey(gridRemoveInfo.grid.logicPos))
                {
                    removeInfos.Add(gridRemoveInfo.grid.logicPos, gridRemoveInfo);
                }
                (gridRemoveInfo.grid.bubble.special as SpecialStuffBomb).BuildBombedGrids(gridRemoveInfo, removeInfos);
            }
        }

        if (gridRemoveInfo.type == RemoveType.NewPasted)
        {
            // Clouds are cleared here, while the set is being built, not when the play delegate
            // runs. Neighbours already in the set are left alone.
            RemoveAroundCloud(removeInfos, gridRemoveInfo.grid);
            foreach (var aroundLogicPos in gridRemoveInfo.grid.aroundGridLogicPoses)
            {
                if (aroundLogicPos == Grid.kUnvalidGridLogicPos)
                {
                    continue;
                }
                Grid grid = GetGrid(aroundLogicPos);
                if (grid == null)
                {
                    continue;
                }
                if (grid.bubble == null)
                {
                    continue;
                }
                if (grid.bubble.special != null)
                {
                    if (grid.bubble.special as SpecialStuffBomb != null)
                    {
                        RemoveInfo removeInfo = new RemoveInfo(RemoveType.Bombed, grid, 0, RemoveScoreType.Normal);
                        if (!removeInfos.ContainsKey(grid.logicPos))
                        {
                            removeInfos.Add(grid.logicPos, removeInfo);
                        }
                        (grid.bubble.special as SpecialStuffBomb).BuildBombedGrids(removeInfo, removeInfos);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Anchors that hold the board up: every grid in row 0, every grid with a spider net, and the
    /// grid at the second node of each boss track. A HashSet keeps an anchor that fits more than
    /// one rule from being added twice.
    /// </summary>
    HashSet<Grid> GetHeadGrids()
    {
        HashSet<Grid> set = new HashSet<Grid>();
        foreach (var gridKV in _grids)
        {
            if (gridKV.Key.y == 0)
            {
                set.Add(gridKV.Value);
            }
            if (gridKV.Value.GetExtraStuffByType(LevelMeta.BubbleType.SpiderNet))
            {
                set.Add(gridKV.Value);
            }
        }
        if (Singleton<Battle>.Instance.boss != null)
        {
            foreach (var track in Singleton<Battle>.Instance.boss.tracks)
            {
                if (track.trackPoses.First.Next == null)
                {
                    continue;
                }
                Vector2 headGridPos = track.trackPoses.First.Next.Value;
                Grid headGrid = GetGrid(headGridPos);
                if (headGrid != null)
                {
                    set.Add(headGrid);
                }
            }
        }
        return set;
    }

    /// <summary>
    /// Depth-first walk over occupied neighbours that have a bubble. The depth of the recursion can
    /// grow as large as the connected area.
    /// </summary>
    void BuildUnDropGrids(Grid grid, HashSet<Grid> unDropGrids, HashSet<Grid> removeGrids = null)
    {
        foreach (var aroundgridLogicPos in grid.aroundGridLogicPoses)
        {
            if (aroundgridLogicPos == Grid.kUnvalidGridLogicPos)
            {
                continue;
            }
            Grid aroundgrid = GetGrid(aroundgridLogicPos);
            if (aroundgrid == null)
            {
                continue;
            }
            if (unDropGrids.Contains(aroundgrid))
            {
                continue;
            }
            if (removeGrids != null && removeGrids.Contains(aroundgrid))
            {
                continue;
            }
            if (aroundgrid.bubble == null)
            {
                continue;
            }
            unDropGrids.Add(aroundgrid);
            BuildUnDropGrids(aroundgrid, unDropGrids);
        }
    }

    /// <summary>
    /// Adds to dropGrids every grid that is not connected to an anchor, leaving out boss grids.
    /// Results are added to what the caller's set already holds. If every grid is connected,
    /// nothing is added.
    /// </summary>
    public void BuildDropGrids(HashSet<Grid> dropGrids)
    {
        HashSet<Grid> headGrids = GetHeadGrids();
        HashSet<Grid> unDropGrids = new HashSet<Grid>();
        foreach (var grid in headGrids)
        {
            if (!unDropGrids.Contains(grid))
            {
                unDropGrids.Add(grid);
            }
            BuildUnDropGrids(grid, unDropGrids);
        }
        if (unDropGrids.Count == _grids.Count)
        {
            return;
        }
        foreach (var gridKv in _grids)
        {
            Grid grid = gridKv.Value;
            if (unDropGrids.Contains(grid))
            {
                continue;
            }
            if (grid.bubble.type == LevelMeta.BubbleType.Boss)
            {
                continue;
            }
            dropGrids.Add(grid);
        }
    }


    /// <summary>
    /// The seed must be a Normal, non-Random bubble without a special; each neighbour must match
    /// its color, be Normal and have no special. Each grid found gets the seed's index + 1, so the
    /// seed is 0, its neighbours 1, and theirs 2.
    /// </summary>
    public void BuildSameColorGrids(RemoveInfo gridRemoveInfo, Dictionary<Vector2, RemoveInfo> removeInfos)
    {
        if (gridRemoveInfo.grid.bubble == null)
        {
            return;
        }
        if (gridRemoveInfo.grid.bubble.color == LevelMeta.BubbleColor.Random)
        {
            return;
        }
        if (gridRemoveInfo.grid.bubble.type != LevelMeta.BubbleType.Normal)
        {
            return;
        }
        if (gridRemoveInfo.grid.bubble.special != null)
        {
            return;
        }

        // All matching direct neighbours are claimed first and searched afterwards. A grid
        // therefore takes the index of the first path that reaches it, which is not always the
        // shortest one.
        CallFunctionUtils.CallFunction func = null;
        foreach (var aroundLogicPos in gridRemoveInfo.grid.aroundGridLogicPoses)
        {
            if (aroundLogicPos == Grid.kUnvalidGridLogicPos)
            {
                continue;
            }
            Grid grid = GetGrid(aroundLogicPos);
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
            if (grid.bubble.color != gridRemoveInfo.grid.bubble.color)
            {
                continue;
            }
            if (grid.bubble.grid.bubble.type != LevelMeta.BubbleType.Normal)
            {
                continue;
            }
            if (grid.bubble.grid.bubble.special != null)
            {
                continue;
            }
            RemoveInfo info = new RemoveInfo(RemoveType.SameColor, grid, gridRemoveInfo.index + 1, RemoveScoreType.Normal);
            removeInfos.Add(info.grid.logicPos, info);
            func += () =>
            {
                BuildSameColorGrids(info, removeInfos);
            };
        }
        if (func != null)
        {
            func();
        }
    }


    /// <summary>
    /// Moved down by 1.5 in ghost mode, to match the extra 1.5 in height.
    /// </summary>
    public Transform bubbleTopLine;
    /// <summary>
    /// Its offset and size follow height in RefreshColliders, and it sits at the left edge of the
    /// row.
    /// </summary>
    public BoxCollider2D leftSideCollider;
    public BoxCollider2D rightSideCollider;
    public BoxCollider2D upSideCollider;
}
