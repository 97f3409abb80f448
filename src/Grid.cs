/*
 * Each Grid is one cell of a hexagonal bubble board whose rows alternate: odd rows sit half a cell
 * further right and hold one cell fewer. SetMeta places the cell from its logical (column, row)
 * position, caches its six neighbour positions and builds one Bubble child, with any overlay
 * ExtraStuff objects parented under that bubble. Static helpers convert logical positions to local
 * and world render positions and find neighbours, and the ring-by-ring blast in Crashed uses them
 * through the shared bubbleBox. Remove and Drop each pick one branch by which overlay is present,
 * then run the overlay, bubble and grid teardown in order through callbacks. RefreshZorder keeps
 * the sorting orders of child renderers tied to the current row.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// 渲染的网格
public class Grid : MonoBehaviour
{

    /// <summary>
    /// Orders positions by straight-line distance from a fixed source position, nearest first.
    /// </summary>
    public class LogicPosDistanceComparer : IComparer<Vector2>
    {
        private Vector2 _sourcePos;
        private LogicPosDistanceComparer(Vector2 sourcePos)
        {
            _sourcePos = sourcePos;
        }
        /// <summary>
        /// Two positions at the same distance from the source compare as equal (0); for example,
        /// (1,0) and (0,1) tie for source (0,0).
        /// </summary>
        public int Compare(Vector2 x, Vector2 y)
        {
            float xDistance = Vector2.Distance(x, _sourcePos);
            float yDistance = Vector2.Distance(y, _sourcePos);
            return Comparer<float>.Default.Compare(xDistance, yDistance);
        }
    }

    // 气泡
    private Bubble _bubble;
    // 特殊气泡系列物件
    protected Dictionary<LevelMeta.BubbleType, ExtraStuff> _extraStuffs;
    // √3
    public const float kSqr3 = 1.732f;
    // 原始数据
    protected LevelMeta.Grid _meta;
    // 周围的逻辑坐标
    public Vector2[] aroundGridLogicPoses = new Vector2[6];

    // 无效逻辑坐标(常量)
    public static Vector2 kUnvalidGridLogicPos = Vector2.one * -1;
    // 六个方向的向量
    public static Vector2[] kAroundDirectons = new Vector2[]
    {
        new Vector2(-0.5f, kSqr3 / 2),
        new Vector2(0.5f, kSqr3 / 2),
        new Vector2(1, 0),
        new Vector2(0.5f, -kSqr3 / 2),
        new Vector2(-0.5f, -kSqr3 / 2),
        new Vector2(-1, 0),
    };


    /// <summary>
    /// Assigning a bubble tells it which cell it now belongs to through OnPasted, then re-applies
    /// this row's sorting order to every GridDynamicZorder below the grid, the new bubble's
    /// included; assigning null only refreshes the order.
    /// </summary>
    public Bubble bubble
    {
        get { return _bubble; }
        set
        {
            _bubble = value;

            if (_bubble != null)
                _bubble.OnPasted(this);

            RefreshZorder();
        }
    }

    /// <summary>
    /// Reads the position stored in the meta, so it is meaningful only after SetMeta, and it
    /// changes as soon as MoveToLogicPos runs, before the move tween finishes.
    /// </summary>
    public Vector2 logicPos
    {
        get { return _meta.position; }
    }

    /// <summary>
    /// World position of the transform with z dropped, unlike logicPos, which is the (column, row)
    /// index.
    /// </summary>
    public Vector2 position
    {
        get
        {
            return transform.position;
        }
    }

    public static float defaultScale
    {
        get { return ((float)BattleMeta.bubbleRadius / 0.54f); }
    }

    // 是否为特殊气泡类型
    public static bool IsSpecialBubbleType(LevelMeta.BubbleType type)
    {
        return type == LevelMeta.BubbleType.AreaBomb
            || type == LevelMeta.BubbleType.LineBomb
            || type == LevelMeta.BubbleType.Stone
            || type == LevelMeta.BubbleType.Rocket
            || type == LevelMeta.BubbleType.CloneBubble
            || type == LevelMeta.BubbleType.SpriteNest
            || type == LevelMeta.BubbleType.Boss
            ;
    }

    // 是否为特殊物件类型
    public static bool IsExtraStuffType(LevelMeta.BubbleType type)
    {
        return type == LevelMeta.BubbleType.Bat
            || type == LevelMeta.BubbleType.Bird
            || type == LevelMeta.BubbleType.Cloud
            || type == LevelMeta.BubbleType.Sprite
            || type == LevelMeta.BubbleType.SpiderNet
            || type == LevelMeta.BubbleType.Switcher
            ;
    }

    /// <summary>
    /// Neighbours are cached and the local position set before any bubble is built; the bubble is
    /// created only once, so a grid that already holds one keeps it and ignores the meta's bubble
    /// list.
    /// </summary>
    public virtual void SetMeta(LevelMeta.Grid gridMeta)
    {
        this._meta = gridMeta;

        // 缓存周围坐标
        for (int i = 0; i < 6; i++)
        {
            aroundGridLogicPoses[i] = GetAroundGridLogicPos(logicPos, i);
        }

        name = logicPos.ToString();
        // The position is local, so it is relative to whatever parent the grid was created under.
        transform.localPosition = GetRenderPosFromLogicPos(gridMeta.position);

        if (gridMeta.bubbles != null && bubble == null)
        {
            // One Bubble child serves every entry in the list: Normal and special entries set its
            // type, so a later entry overrides an earlier one, while overlay entries hang
            // ExtraStuff under it.
            var bubbleGameObject = Instantiate(DynamicResourceManager.GetPrefab("Bubble"), this.transform);
            bubble = bubbleGameObject.GetComponent<Bubble>();

            foreach (var bubbleMeta in gridMeta.bubbles)
            {
                if (bubbleMeta.type == LevelMeta.BubbleType.Normal)
                {
                    bubble.color = bubbleMeta.color;
                    if (bubble.color == LevelMeta.BubbleColor.Random)
                    {
                        // A Random colour is drawn from the replay manager's "default" stream over
                        // colorCount and then shifted by one, so a draw of 0 becomes colour value
                        // 1.
                        bubble.color = (LevelMeta.BubbleColor)(Singleton<ReplayManager>.Instance.GetRandomRange(
                            0, Singleton<Battle>.Instance.levelMeta.colorCount, "default") + 1);
                    }

                    bubble.type = bubbleMeta.type;
                    bubble.Refresh();
                    continue;
                }
                
                if (IsSpecialBubbleType(bubbleMeta.type))
                {
                    bubble.type = bubbleMeta.type;
                    bubble.Refresh();

                    if (bubbleMeta.type == LevelMeta.BubbleType.Rocket)
                    {
                        // Meta direction d is stored as (d + 5) % 6, one index back: 0 becomes 5,
                        // 1 becomes 0 and 5 becomes 4. The value 6 asks for a random draw over the
                        // range 0 to 4 passed in, shifted the same way.
                        if (bubbleMeta.rocketDirection != 6)
                        {
                            (bubble.special as SpecialStuffRocket).direction = (bubbleMeta.rocketDirection + 5) % 6;
                        }
                        else
                        {
                            (bubble.special as SpecialStuffRocket).direction = (Singleton<ReplayManager>.Instance.GetRandomRange(
                                0, 4, "default") + 5) % 6;
                        }
                    }
                    continue;
                }

                // Types in none of the three groups are ignored.
                if (IsExtraStuffType(bubbleMeta.type))
                {
                    AddExtraStuff(bubbleMeta.type);
                    continue;
                }
            }
        }

        // Runs even when no bubble was built, so existing children follow the new row.
        RefreshZorder();
    }

    // 移出额外物件
    public void RemoveExtraStuff(LevelMeta.BubbleType bubbleType, CallFunctionUtils.CallFunction callback)
    {
        // Non-overlay types, and overlays this grid does not hold, are ignored.
        if (!IsExtraStuffType(bubbleType))
            return;

        if (!_extraStuffs.ContainsKey(bubbleType))
            return;

        // The overlay is asked to remove itself with the callback, and its entry is dropped at
        // once, so GetExtraStuffByType returns null for it right away even if the callback fires
        // later.
        _extraStuffs[bubbleType].Remove(callback);

        _extraStuffs.Remove(bubbleType);
    }

    public void AddExtraStuff(LevelMeta.BubbleType bubbleType)
    {
        if (!IsExtraStuffType(bubbleType))
            return;

        // The prefab name is "ExtraStuff" plus the enum name, so Bird loads "ExtraStuffBird"; if
        // no such prefab exists, nothing is added.
        var preGameObject = DynamicResourceManager.GetPrefab("ExtraStuff" + bubbleType.ToString());
        if (preGameObject == null)
            return;

        if (_extraStuffs == null)
            _extraStuffs = new Dictionary<LevelMeta.BubbleType, ExtraStuff>();

        // The overlay is parented under the bubble, so a bubble must already exist. Dictionary.Add
        // throws if this type is already present, so each grid holds at most one overlay per type.
        var gameObj = Instantiate(preGameObject, bubble.transform);
        var extraStuff = gameObj.GetComponent<ExtraStuff>();
        extraStuff.grid = this;
        _extraStuffs.Add(bubbleType, extraStuff);
    }

    // 移除
    public void Remove(float delay, CallFunctionUtils.CallFunction callback
        , BubbleBox.RemoveScoreType removeScoreType)
    {
        // Exactly one branch runs, checked in the order Bird, Bat, SpiderNet, Cloud, boss bubble,
        // then the plain case. The if tests use Unity's object check, so a destroyed overlay still
        // in the dictionary counts as absent.
        if (GetExtraStuffByType(LevelMeta.BubbleType.Bird))
        {
            // The bird is moved from the bubble to the grid so it stays apart from the bubble's
            // removal. The grid is destroyed only when the bird's own removal completes, while the
            // caller's callback runs as soon as the bubble is done.
            GetExtraStuffByType(LevelMeta.BubbleType.Bird).transform.SetParent(transform);

            bubble.Remove(delay, () =>
            {
                RemoveExtraStuff(LevelMeta.BubbleType.Bird, () =>
                {
                    Destroy(gameObject);
                });
                if (callback != null)
                    callback();
            }, removeScoreType);
        }
        else if (GetExtraStuffByType(LevelMeta.BubbleType.Bat))
        {
            // A sprite is kept under the grid, which is destroyed only after the sprite's removal;
            // the bat is moved to the shared grids container, out of the grid's hierarchy
            // entirely.
            if (GetExtraStuffByType(LevelMeta.BubbleType.Sprite))
            {
                GetExtraStuffByType(LevelMeta.BubbleType.Sprite).transform.SetParent(transform);
            }
            GetExtraStuffByType(LevelMeta.BubbleType.Bat).transform.SetParent(Singleton<Battle>.Instance.bubbleBox.gridsContaner);

            bubble.Remove(delay, () =>
            {
                // Counts pending overlay removals: 1 for the bat plus 1 for a sprite. With both
                // present it starts at 2, and the grid is destroyed once both callbacks bring it
                // to 0.
                int doneCount = 1;
                RemoveExtraStuff(LevelMeta.BubbleType.Bat, () =>
                {
                    doneCount--;
                });
                if (GetExtraStuffByType(LevelMeta.BubbleType.Sprite))
                {
                    doneCount++;
                    RemoveExtraStuff(LevelMeta.BubbleType.Sprite, () =>
                    {
                        doneCount--;
                    });
                }
                CallFunctionUtils.CallAfter(this, () =>
                {
                    Destroy(gameObject);
                }, new WaitUntil(() =>
                {
                    return doneCount == 0;
                }));
                if (callback != null)
                    callback();
            }, removeScoreType);
        }
        else if (GetExtraStuffByType(LevelMeta.BubbleType.SpiderNet))
        {
            if (GetExtraStuffByType(LevelMeta.BubbleType.Sprite))
            {
                GetExtraStuffByType(LevelMeta.BubbleType.Sprite).transform.SetParent(transform);
            }
            // The net is removed at once, without waiting, before the bubble starts its removal.
            RemoveExtraStuff(LevelMeta.BubbleType.SpiderNet, null);

            bubble.Remove(delay, () =>
            {
                if (GetExtraStuffByType(LevelMeta.BubbleType.Sprite))
                {
                    RemoveExtraStuff(LevelMeta.BubbleType.Sprite, () =>
                    {
                        Destroy(gameObject);
                    });
                }
                else
                {
                    Destroy(gameObject);
                }
                if (callback != null)
                    callback();
            }, removeScoreType);
        }
        else if (GetExtraStuffByType(LevelMeta.BubbleType.Cloud))
        {
            // Unlike the other branches, the delay is applied here, and the bubble is removed with
            // delay 0 only after the cloud's removal completes, so the caller's callback waits for
            // both.
            CallFunctionUtils.CallDelay(this, delay, () =>
            {
                if (GetExtraStuffByType(LevelMeta.BubbleType.Sprite))
                {
                    GetExtraStuffByType(LevelMeta.BubbleType.Sprite).transform.SetParent(transform);
                }
                RemoveExtraStuff(LevelMeta.BubbleType.Cloud, () =>
                {
                    bubble.Remove(0, () =>
                    {
                        if (GetExtraStuffByType(LevelMeta.BubbleType.Sprite))
                        {
                            RemoveExtraStuff(LevelMeta.BubbleType.Sprite, () =>
                            {
                                Destroy(gameObject);
                            });
                        }
                        else
                        {
                            Destroy(gameObject);
                        }
                        if (callback != null)
                            callback();
                    }, removeScoreType);
                });
            });
        }
        else if (bubble.type == LevelMeta.BubbleType.Boss)
        {
            // A boss bubble is neither removed nor destroyed. The grid is put back into bubbleBox
            // if that position is empty there, and the callback runs on the next frame.
            if (Singleton<Battle>.Instance.bubbleBox.GetGrid(this.logicPos) == null)
            {
                Singleton<Battle>.Instance.bubbleBox.AddGrid(this);
            }
            CallFunctionUtils.CallNextFrame(Singleton<Battle>.Instance, callback);
        }
        else
        {
            // Any sprite is moved off the bubble first. The grid is then destroyed after the
            // sprite's removal if there is a sprite, otherwise straight after the bubble's.
            if (GetExtraStuffByType(LevelMeta.BubbleType.Sprite))
            {
                GetExtraStuffByType(LevelMeta.BubbleType.Sprite).transform.SetParent(transform);
            }
            bubble.Remove(delay, () =>
            {
                if (GetExtraStuffByType(LevelMeta.BubbleType.Sprite))
                {
                    RemoveExtraStuff(LevelMeta.BubbleType.Sprite, () =>
                    {
                        Destroy(gameObject);
                    });
                }
                else
                {
                    Destroy(gameObject);
                }
                if (callback != null)
                    callback();
            }, removeScoreType);
        }
    }

    // 被爆炸产生影响
    public void Crashed(Bubble.CrashFactors factors, int level = 6, HashSet<Grid> grids = null)
    {
        // Seeding the set with this grid keeps the blast from hitting its own cell; the spread
        // starts from this position and skips positions with no grid.
        if (grids == null)
        {
            grids = new HashSet<Grid>();
            grids.Add(this);
        }

        Crashed(logicPos, factors, level, grids, true);
    }

    /// <summary>
    /// Spreads a blast ring by ring up to level steps out. Each cell is hit at most once, tracked
    /// in grids, and receives the level left when it is reached along with the blast centre in
    /// world space for the hit direction. Boss and empty-bubble cells are skipped and do not pass
    /// the blast on. Missing cells pass it on only when skipEmpty is false. The outermost call
    /// runs the queued rings in order, so every cell is reached first along a shortest path.
    /// </summary>
    public static void Crashed(Vector2 pos, Bubble.CrashFactors factors, int level = 6, HashSet<Grid> grids = null
        , bool skipEmpty = true, Vector2? centerPos = null, Queue<CallFunctionUtils.CallFunction> rings = null)
    {
        if (grids == null)
            grids = new HashSet<Grid>();

        bool outermost = rings == null;
        if (outermost)
            rings = new Queue<CallFunctionUtils.CallFunction>();

        // The centre stays at the first position through every ring, so each hit reports its
        // direction from the original blast point.
        if (centerPos == null)
            centerPos = pos;

        for (int i = 0; i < 6; i++)
        {
            var aroundLogicPos = GetAroundGridLogicPos(pos, i);

            if (aroundLogicPos == kUnvalidGridLogicPos)
                continue;

            var aroundGrid = Singleton<Battle>.Instance.bubbleBox.GetGrid(aroundLogicPos);
            // With skipEmpty false, a missing cell is neither hit nor recorded, but the next ring
            // is still queued from its position, so the blast crosses gaps.
            if (aroundGrid == null && skipEmpty)
                continue;

            if (aroundGrid != null)
            {
                if (aroundGrid.bubble == null || aroundGrid.bubble.type == LevelMeta.BubbleType.Boss)
                {
                    continue;
                }

                // A cell already in grids is neither hit again nor expanded from, which also stops
                // the spread from turning back inward.
                if (grids.Contains(aroundGrid))
                    continue;
                grids.Add(aroundGrid);

                // The centre is converted the same way as in GetWorldRenderPosFromLogicPos: local
                // render position first, then the grids container's TransformPoint.
                aroundGrid.bubble.Crashed(level, Singleton<Battle>.Instance.bubbleBox.gridsContaner.TransformPoint(GetRenderPosFromLogicPos(centerPos.Value)), factors);
            }

            // Level 1 is the last ring. The next ring is queued behind every cell of this one, so
            // nearer cells are marked before farther ones.
            if (level != 1)
            {
                rings.Enqueue(() =>
                {
                    Crashed(aroundLogicPos, factors, level - 1, grids, skipEmpty, centerPos, rings);
                });
            }
        }

        // With level 2, the first pass hits the neighbours at 2 and queues one call per neighbour
        // passed on. Draining the queue hits the cells two steps out at 1, which queue nothing, so
        // the loop ends.
        while (outermost && rings.Count > 0)
            rings.Dequeue()();
    }

    /// <summary>
    /// World position of a cell through the grids container, computed even for positions with no
    /// grid.
    /// </summary>
    public static Vector2 GetWorldRenderPosFromLogicPos(Vector2 pos)
    {
        var renderPos = GetRenderPosFromLogicPos(pos);
        return Singleton<Battle>.Instance.bubbleBox.gridsContaner.TransformPoint(renderPos);
    }

    /// <summary>
    /// Cells are 2·radius wide and centred on the middle of the row, and odd rows start half a cell
    /// further right. With 10 per row (integer half 5), even column 0 lands at -10·radius and odd
    /// column 0 at -9·radius.
    /// </summary>
    public static Vector2 GetRenderPosFromLogicPos(Vector2 pos)
    {
        int bubblesCountPerRow = (int)BattleMeta.bubblesCountPerRow;
        float bubbleRadius = (float)BattleMeta.bubbleRadius;

        Vector2 targetPos = Vector2.zero;

        if (((int)pos.y) % 2 == 0)
        {
            targetPos.x = (pos.x - bubblesCountPerRow / 2) * bubbleRadius * 2;
        }
        else
        {
            targetPos.x = (pos.x - (bubblesCountPerRow / 2 - 0.5f)) * bubbleRadius * 2;
        }

        // Rows run downward √3·radius apart, with row 0 one radius below the origin; row 2, for
        // example, sits at (-2·1.732 - 1)·radius = -4.464·radius. SendGhostToTop levels shift
        // every row down a further 1.5 units.
        targetPos.y = (-kSqr3 * pos.y - 1) * bubbleRadius;

        if (Singleton<Battle>.Instance.levelMeta.levelMode == LevelMeta.LevelMode.SendGhostToTop)
        {
            targetPos.y += -0.5f - 1;
        }

        return targetPos;
    }

    /// <summary>
    /// Uses the cached neighbour array, so the result follows the position set by SetMeta or
    /// MoveToLogicPos. Only the upper index bound is checked, and an off-board or empty neighbour
    /// gives null.
    /// </summary>
    public virtual Grid GetAroundGrid(int aroundIndex)
    {
        if (aroundIndex >= aroundGridLogicPoses.Length)
        {
            return null;
        }
        var logicPos = aroundGridLogicPoses[aroundIndex];
        if (logicPos == kUnvalidGridLogicPos)
        {
            return null;
        }
        return Singleton<Battle>.Instance.bubbleBox.GetGrid(logicPos);
    }

    /// <summary>
    /// Even rows accept columns 0 to count-1 and odd rows 0 to count-2, so 0–9 and 0–8 with 10 per
    /// row. Any negative coordinate fails, which also rejects the sentinel (-1, -1).
    /// </summary>
    public static bool IsGridLogicPosAvailible(Vector2 pos)
    {
        int bubblesCountPerRow = (int)BattleMeta.bubblesCountPerRow;

        if ((int)pos.y % 2 == 0 && (int)pos.x > (bubblesCountPerRow - 1))
        {
            return false;
        }
        if ((int)pos.y % 2 == 1 && (int)pos.x > (bubblesCountPerRow - 2))
        {
            return false;
        }

        if ((int)pos.x < 0 || (int)pos.y < 0)
            return false;

        return true;
    }

    // 获取周围坐标
    public static Vector2 GetAroundGridLogicPos(Vector2 pos, int index)
    {
        Vector2 targetPos = Vector2.zero;

        // Indices 0–5 run clockwise from upper-left, like kAroundDirectons. Because odd rows are
        // shifted right, the rows above and below use columns x-1 and x from an even row but x and
        // x+1 from an odd row: index 0 of (3,2) is (2,1), while index 0 of (3,1) is (3,0).
        if ((int)pos.y % 2 == 0)
        {
            switch (index)
            {
                case 0:
                    targetPos.x = pos.x - 1;
                    targetPos.y = pos.y - 1;
                    break;
                case 1:
                    targetPos.x = pos.x;
                    targetPos.y = pos.y - 1;
                    break;
                case 2:
                    targetPos.x = pos.x + 1;
                    targetPos.y = pos.y;
                    break;
                case 3:
                    targetPos.x = pos.x;
                    targetPos.y = pos.y + 1;
                    break;
                case 4:
                    targetPos.x = pos.x - 1;
                    targetPos.y = pos.y + 1;
                    break;
                case 5:
                    targetPos.x = pos.x - 1;
                    targetPos.y = pos.y;
                    break;
                default:
                    break;
            }
        }
        else if ((int)pos.y % 2 == 1)
        {
            switch (index)
            {
                case 0:
                    targetPos.x = pos.x;
                    targetPos.y = pos.y - 1;
                    break;
                case 1:
                    targetPos.x = pos.x + 1;
                    targetPos.y = pos.y - 1;
                    break;
                case 2:
                    targetPos.x = pos.x + 1;
                    targetPos.y = pos.y;
                    break;
                case 3:
                    targetPos.x = pos.x + 1;
                    targetPos.y = pos.y + 1;
                    break;
                case 4:
                    targetPos.x = pos.x;
                    targetPos.y = pos.y + 1;
                    break;
                case 5:
                    targetPos.x = pos.x - 1;
                    targetPos.y = pos.y;
                    break;
                default:
                    break;
            }
        }
        // Neighbours off the board come back as kUnvalidGridLogicPos; an index outside 0–5 leaves
        // (0,0), which passes this check.
        if (!IsGridLogicPosAvailible(targetPos))
        {
            return kUnvalidGridLogicPos;
        }
        return targetPos;
    }

    // 掉落
    public void Drop(CallFunctionUtils.CallFunction callback)
    {
        // For a bird or bat, only the overlay's Drop runs and the callback waits for it; this
        // method neither drops the bubble nor destroys the grid. Other cases drop the bubble,
        // destroy the grid in its callback and report after a fixed 1 s (0.5 s with no overlay),
        // timed on Battle because the grid may be gone by then.
        if (GetExtraStuffByType(LevelMeta.BubbleType.Bird))
        {
            var bird = GetExtraStuffByType(LevelMeta.BubbleType.Bird) as ExtraStuffBird;
            bird.Drop(() =>
            {
                if (callback != null)
                    callback();
            });
        }
        else if (GetExtraStuffByType(LevelMeta.BubbleType.Bat))
        {
            var bat = GetExtraStuffByType(LevelMeta.BubbleType.Bat) as ExtraStuffBat;
            bat.Drop(() =>
            {
                if (callback != null)
                    callback();
            });
        }
        else if (GetExtraStuffByType(LevelMeta.BubbleType.Sprite))
        {
            var sprite = GetExtraStuffByType(LevelMeta.BubbleType.Sprite) as ExtraStuffSprite;
            // The sprite drops alongside the bubble, with no completion callback of its own.
            sprite.Drop(null);
            bubble.Drop(() =>
            {
                Destroy(gameObject);
            });

            CallFunctionUtils.CallDelay(Singleton<Battle>.Instance, 1, callback);
        }
        else if (GetExtraStuffByType(LevelMeta.BubbleType.SpiderNet))
        {
            RemoveExtraStuff(LevelMeta.BubbleType.SpiderNet, null);
            bubble.Drop(() =>
            {
                Destroy(gameObject);
            });
            CallFunctionUtils.CallDelay(Singleton<Battle>.Instance, 1, callback);
        }
        else if (GetExtraStuffByType(LevelMeta.BubbleType.Cloud))
        {
            RemoveExtraStuff(LevelMeta.BubbleType.Cloud, null);
            bubble.Drop(() =>
            {
                Destroy(gameObject);
            });
            CallFunctionUtils.CallDelay(Singleton<Battle>.Instance, 1, callback);
        }
        else
        {
            bubble.Drop(() =>
            {
                Destroy(gameObject);
            });
            CallFunctionUtils.CallDelay(Singleton<Battle>.Instance, 0.5f, callback);
        }
    }

    public bool HasExtraStuff()
    {
        return _extraStuffs != null && _extraStuffs.Count != 0;
    }

    public ExtraStuff GetExtraStuffByType(LevelMeta.BubbleType type)
    {
        // Returns null for non-overlay types, before any overlay has been added, or when the type
        // is absent.
        return IsExtraStuffType(type) && _extraStuffs != null && _extraStuffs.ContainsKey(type) ? _extraStuffs[type] : null;
    }

    // 更新各子组件的优先级
    protected void RefreshZorder()
    {
        // Covers every active GridDynamicZorder on this object and its descendants, the bubble and
        // overlays included.
        GridDynamicZorder[] zOrders = GetComponentsInChildren<GridDynamicZorder>();
        foreach (GridDynamicZorder gd in zOrders)
        {
            gd.RefreshZorder();
        }
    }

    // 移动到某个位置
    public CallFunctionUtils.CallFunctionOneArgument MoveToLogicPos(Vector2 logicPos)
    {
        // The stored position, neighbour cache, name and sorting order switch to the new cell at
        // once; only the visual move waits for the returned action.
        _meta.position = logicPos;

        // 更新优先级
        RefreshZorder();

        // 缓存周围坐标
        for (int i = 0; i < 6; i++)
        {
            aroundGridLogicPoses[i] = GetAroundGridLogicPos(logicPos, i);
        }

        name = logicPos.ToString();

        // The argument is used as the tween's duration, not as a wait before it starts, and the
        // target is the local render position of the new cell.
        return (delay) => 
        {
            iTween.MoveTo(this.gameObject, iTween.Hash(
                "islocal", true,
                "easetype", iTween.EaseType.linear,
                "position", (Vector3)GetRenderPosFromLogicPos(logicPos),
                "time", (float)delay));
        };
    }

    /// <summary>
    /// Returns a bare grid with no meta; SetMeta must be called before its position or neighbours
    /// are used.
    /// </summary>
    public static Grid Create(Transform parent)
    {
        GameObject gameObj = new GameObject("Grid");
        gameObj.transform.SetParent(parent);
        Grid grid = gameObj.AddComponent<Grid>();
        return grid;
    }
}
