/*
 * 发射器子挂件
 * */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// 魔法道具
public abstract class MagicItem : MonoBehaviour, IShootable 
{
    // 道具移除网格时的处理  start
    public abstract void OnRemove(Vector2 targetGridLogicPos, CallFunctionUtils.CallFunction callback);
    // 创建道具的情况
    public abstract void OnCreate(CallFunctionUtils.CallFunction callback);
    // 获取路径线类型
    public abstract ShooterBehaviour.LineType GetLineType();
    // 移动路径
    protected abstract IEnumerator MoveLine(Vector3[] pathPoints, CallFunctionUtils.CallFunction callback);
    // 根据给定的网格坐标查询路径
    public abstract HashSet<Vector2> GetRemovePoses(Vector3[] pathPoints, Vector2 targetGridLogicPos);
    // 道具移除计算后的处理 end
    protected abstract void AfterLaunch();
    /// <summary>
    /// Score type stamped on every RemoveInfo that Launch builds.
    /// </summary>
    protected abstract BubbleBox.RemoveScoreType GetRemoveScoreType();

    /// <summary>
    /// Moves the item under Battle and runs the subclass's MoveLine as a coroutine there. On
    /// arrival, AfterLaunch runs first, then either the no-target path or removal of every grid at
    /// the positions from GetRemovePoses.
    /// </summary>
    public void Launch(Vector3[] pathPoints, Vector2 targetGridLogicPos)
    {
        // 丢到游戏主体下
        gameObject.transform.SetParent(Singleton<Battle>.Instance.transform);
        // 没有目标网格的处理
        // 有目标网格的处理
        Singleton<Battle>.Instance.StartCoroutine(MoveLine(pathPoints, () =>
        {
            // 移动完成后
            AfterLaunch();
            // 若没有目标网格销毁道具
            if (targetGridLogicPos == Grid.kUnvalidGridLogicPos)
            {
                // With no target, the item is destroyed and the next round starts one frame later.
                Destroy(gameObject);
                CallFunctionUtils.CallNextFrame(Singleton<Battle>.Instance, () =>
                {
                    Singleton<Battle>.Instance.NextRound(true);
                });
            }
            // 道具作用
            else
            {
                // 查询路径并消除网格对象
                var removeGridPoses = GetRemovePoses(pathPoints, targetGridLogicPos);
                // 收集移除数据字典
                var gridRemoveInfos = new Dictionary<Vector2, BubbleBox.RemoveInfo>();

                // 整合移除信息
                foreach (var removeGridPos in removeGridPoses)
                {
                    var removeGrid = Singleton<Battle>.Instance.bubbleBox.GetGrid(removeGridPos);
                    // Positions with no grid are skipped; each existing grid becomes a Bombed
                    // entry keyed by its logical position.
                    if (removeGrid != null)
                    {
                        gridRemoveInfos.Add(removeGrid.logicPos, new BubbleBox.RemoveInfo(
                            BubbleBox.RemoveType.Bombed, removeGrid, 0, GetRemoveScoreType()));
                    }
                }

                // BeforeProcess runs before the subclass's OnRemove step, and AfterProcess runs
                // only when Process reports completion.
                Singleton<Battle>.Instance.BeforeProcess();

                // 道具移除步骤
                OnRemove(targetGridLogicPos, () =>
                {
                    // 消除气泡
                    var findNull = Singleton<Battle>.Instance.Process(gridRemoveInfos, () =>
                    {
                        Singleton<Battle>.Instance.AfterProcess();
                    });
                    // Process returns an action that is invoked here immediately, before the item
                    // destroys itself.
                    findNull();
                    Destroy(gameObject);
                });
            }
        }));
    }
}
