/*
 * Fairy that, when removed during play, flies into a chosen bubble and blows it up along with its
 * same-colour group. When dropped it just disappears. Remove builds the removal set and gets
 * Battle's processing call first. The behaviour then plays its remove and hit animations and only
 * afterwards runs that call, after the boss reacts in Boss levels. Awake sets the static
 * existsThisLevel flag.
 */
using System;
using UnityEngine;

public class ExtraStuffSprite : ExtraStuff
{
	protected override void Awake()
	{
		base.Awake();
		ExtraStuffSprite.existsThisLevel = true;
	}

	public override void Drop(CallFunctionUtils.CallFunction callback)
	{
		if (Singleton<Battle>.Instance.levelMeta.levelMode == LevelMeta.LevelMode.Boss)
		{
			Singleton<Battle>.Instance.boss.fairyCount--;
		}
		UnityEngine.Object.Destroy(base.gameObject);
		if (callback != null)
		{
			callback();
		}
	}

	public override void Remove(CallFunctionUtils.CallFunction callback)
	{
		// Once the game is decided no hit happens. The callback is scheduled on Battle for the
		// next frame, because this object is being destroyed.
		if (Singleton<Battle>.Instance.gameOverResult != Battle.GameOverResultType.Processing)
		{
			UnityEngine.Object.Destroy(base.gameObject);
			CallFunctionUtils.CallNextFrame(Singleton<Battle>.Instance, callback);
			return;
		}
		// The boss's fairy count drops before a target is searched for, even if none is found.
		if (Singleton<Battle>.Instance.levelMeta.levelMode == LevelMeta.LevelMode.Boss)
		{
			Singleton<Battle>.Instance.boss.fairyCount--;
		}
		Grid grid = this.FindHitGrid();
		if (grid == null)
		{
			UnityEngine.Object.Destroy(base.gameObject);
			CallFunctionUtils.CallNextFrame(Singleton<Battle>.Instance, callback);
			return;
		}
		BubbleBox.RemoveInfo hitRemoveInfo = new BubbleBox.RemoveInfo(BubbleBox.RemoveType.Bombed, grid, 0, BubbleBox.RemoveScoreType.Normal);
		System.Collections.Generic.Dictionary<Vector2, BubbleBox.RemoveInfo> removeInfos = new System.Collections.Generic.Dictionary<Vector2, BubbleBox.RemoveInfo>();
		removeInfos.Add(grid.logicPos, hitRemoveInfo);
		// The dictionary is seeded with the hit grid, keyed by its logic position, and
		// BuildSameColorGrids fills in the rest. The loop below then marks every entry Bombed,
		// including the added ones.
		Singleton<Battle>.Instance.bubbleBox.BuildSameColorGrids(hitRemoveInfo, removeInfos);
		Singleton<Battle>.Instance.BeforeProcess();
		foreach (BubbleBox.RemoveInfo removeInfo in removeInfos.Values)
		{
			removeInfo.type = BubbleBox.RemoveType.Bombed;
		}
		// Process returns a call that is held until the fairy reaches the grid. AfterProcess and
		// the callback run when processing completes.
		CallFunctionUtils.CallFunction behaviourCall = Singleton<Battle>.Instance.Process(removeInfos, delegate()
		{
			Singleton<Battle>.Instance.AfterProcess();
			if (callback != null)
			{
				callback();
			}
		});
		this._behaviour.Remove(delegate()
		{
			(this._behaviour as ExtraStuffSpriteBehaviour).HitGrid(grid, delegate
			{
				if (Singleton<Battle>.Instance.levelMeta.levelMode == LevelMeta.LevelMode.Boss)
				{
					Singleton<Battle>.Instance.boss.Attacked(delegate
					{
						behaviourCall();
					});
				}
				else
				{
					behaviourCall();
				}
				grid.Crashed(Bubble.CrashFactors.fairyFactors, 6, null);
				UnityEngine.Object.Destroy(base.gameObject);
			});
		});
	}

	/// <summary>
	/// Boss levels hit a random boss grid. Otherwise any other bubble with y no less than own minus
	/// 5 is a candidate, so own 8 allows 3 and up. Bubbles with no same-coloured neighbour are
	/// preferred, and Random-coloured bubbles or ones touching their own colour are the fallback.
	/// Returns null when nothing qualifies.
	/// </summary>
	private Grid FindHitGrid()
	{
		if (Singleton<Battle>.Instance.levelMeta.levelMode == LevelMeta.LevelMode.Boss)
		{
			return Singleton<Battle>.Instance.boss.bossGrids[Singleton<ReplayManager>.Instance.GetRandomRange(0, Singleton<Battle>.Instance.boss.bossGrids.Count, "default")];
		}
		System.Collections.Generic.List<Grid> isolatedGrids = new System.Collections.Generic.List<Grid>();
		System.Collections.Generic.List<Grid> fallbackGrids = new System.Collections.Generic.List<Grid>();
		System.Collections.Generic.Dictionary<Vector2, Grid> grids = Singleton<Battle>.Instance.bubbleBox.grids;
		foreach (Grid grid in grids.Values)
		{
			if (grid != this.grid)
			{
				if (grid.logicPos.y >= this.grid.logicPos.y - 5f)
				{
					if (grid.bubble != null)
					{
						if (grid.bubble.color == LevelMeta.BubbleColor.Random)
						{
							fallbackGrids.Add(grid);
						}
						else
						{
							bool hasSameColorNeighbour = false;
							foreach (Vector2 logicPos in grid.aroundGridLogicPoses)
							{
								if (logicPos != Grid.kUnvalidGridLogicPos)
								{
									if (grids.ContainsKey(logicPos))
									{
										Grid aroundGrid = grids[logicPos];
										if (aroundGrid.bubble != null)
										{
											if (aroundGrid.bubble.color == grid.bubble.color)
											{
												fallbackGrids.Add(grid);
												hasSameColorNeighbour = true;
												break;
											}
										}
									}
								}
							}
							if (!hasSameColorNeighbour)
							{
								isolatedGrids.Add(grid);
							}
						}
					}
				}
			}
		}
		if (isolatedGrids.Count > 0)
		{
			return isolatedGrids[Singleton<ReplayManager>.Instance.GetRandomRange(0, isolatedGrids.Count, "default")];
		}
		if (fallbackGrids.Count > 0)
		{
			return fallbackGrids[Singleton<ReplayManager>.Instance.GetRandomRange(0, fallbackGrids.Count, "default")];
		}
		return null;
	}

	public static bool existsThisLevel = false;
}
