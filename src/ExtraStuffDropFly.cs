/*
 * Shared drop logic for stuff that flies to a new cell instead of falling. Drop asks
 * FindNextLogicPos for an empty cell, and with none it removes the grid. Otherwise it disables the
 * bubble's collider, moves the grid, adds it to the box and plays the behaviour's drop. It then
 * flies to the cell and restores the collider before calling back. Start launches
 * RandomActionRepeatly, which subclasses override for idle animations.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public abstract class ExtraStuffDropFly : ExtraStuff
{
	protected override void Awake()
	{
		base.Awake();
	}

	protected virtual void Start()
	{
		base.StartCoroutine(this.RandomActionRepeatly());
	}

	protected virtual IEnumerator RandomActionRepeatly()
	{
		yield return null;
		yield break;
	}

	public override void Drop(CallFunctionUtils.CallFunction callback)
	{
		Vector2 nextPos = this.FindNextLogicPos();
		// With no free cell, the grid is removed at once and the callback runs synchronously.
		if (nextPos == Grid.kUnvalidGridLogicPos)
		{
			this.grid.Remove(0f, null, BubbleBox.RemoveScoreType.Normal);
			if (callback != null)
			{
				callback();
			}
			return;
		}
		this.Fly();
		this.grid.MoveToLogicPos(nextPos);
		// Declared before the behaviour call but assigned after it, so the closure reads whatever
		// value it holds when the drop animation ends. It stays null in SendGhostToTop levels.
		CallFunctionUtils.CallFunction refreshCall = null;
		this._behaviour.Drop(delegate()
		{
			if (refreshCall != null)
			{
				refreshCall();
			}
			(this._behaviour as ExtraStuffFlyDropBehaviour).FlyToGrid(nextPos, delegate
			{
				this.StopFly();
				if (callback != null)
				{
					callback();
				}
			});
		});
		Singleton<Battle>.Instance.bubbleBox.AddGrid(this.grid);
		if (Singleton<Battle>.Instance.levelMeta.levelMode != LevelMeta.LevelMode.SendGhostToTop)
		{
			// RefreshGridsInfo returns a follow-up call that runs once the drop animation ends,
			// before the fly-to-grid step.
			refreshCall = Singleton<Battle>.Instance.bubbleBox.RefreshGridsInfo(null, false);
		}
	}

	protected virtual void Fly()
	{
		// The collider stays off for the whole flight and is switched back on by StopFly.
		this.grid.bubble.GetComponent<Collider2D>().enabled = false;
		(this._behaviour as ExtraStuffFlyDropBehaviour).Fly();
	}

	protected virtual void StopFly()
	{
		// The grid or its bubble may be gone by the end of the flight, and then the collider and
		// behaviour are left untouched.
		if (this.grid == null || this.grid.bubble == null)
		{
			return;
		}
		this.grid.bubble.GetComponent<Collider2D>().enabled = true;
		(this._behaviour as ExtraStuffFlyDropBehaviour).StopFly();
	}

	protected virtual Vector2 FindNextLogicPos()
	{
		// Candidates are empty cells next to any bubble, except cells with y 0. The sets filled
		// are: same colour with greater y, then same colour with y above own minus 10 up to own
		// (own 12 keeps 3 to 12), then other colour with greater y, then other colour in that
		// window. Far cells are those with y at or below own minus 10 and above rowCount minus 5.
		// Other-colour far cells go into sameColorRowDownAroundLogicPoses and same-colour far
		// cells into sameColorRowDownEmptyAroundLogicPoses.
		HashSet<Vector2> sameColorRowUpAroundLogicPoses = new HashSet<Vector2>();
		HashSet<Vector2> sameColorRowDownAroundLogicPoses = new HashSet<Vector2>();
		HashSet<Vector2> sameColorRowDownEmptyAroundLogicPoses = new HashSet<Vector2>();
		HashSet<Vector2> sameColorEmptyAroundLogicPoses = new HashSet<Vector2>();
		HashSet<Vector2> notSameColorRowUpAroundLogicPoses = new HashSet<Vector2>();
		HashSet<Vector2> notSameColorRowDownAroundLogicPoses = new HashSet<Vector2>();
		Dictionary<Vector2, Grid> grids = Singleton<Battle>.Instance.bubbleBox.grids;
		int rowCount = Singleton<Battle>.Instance.bubbleBox.rowCount;
		foreach (Grid grid in grids.Values)
		{
			if (grid.bubble != null)
			{
				foreach (Vector2 aroundPos in grid.aroundGridLogicPoses)
				{
					if (aroundPos != Grid.kUnvalidGridLogicPos)
					{
						if (aroundPos.y != 0f)
						{
							if (!grids.ContainsKey(aroundPos))
							{
								if (grid.bubble.color == this.grid.bubble.color)
								{
									if (aroundPos.y > this.grid.logicPos.y)
									{
										if (!sameColorEmptyAroundLogicPoses.Contains(aroundPos))
										{
											sameColorEmptyAroundLogicPoses.Add(aroundPos);
										}
										continue;
									}
								}
								if (grid.bubble.color == this.grid.bubble.color)
								{
									if (aroundPos.y <= this.grid.logicPos.y)
									{
										if (aroundPos.y > this.grid.logicPos.y - 10f)
										{
											if (!sameColorRowUpAroundLogicPoses.Contains(aroundPos))
											{
												sameColorRowUpAroundLogicPoses.Add(aroundPos);
											}
										}
										else if (aroundPos.y > rowCount - 5 && !sameColorRowDownEmptyAroundLogicPoses.Contains(aroundPos))
										{
											sameColorRowDownEmptyAroundLogicPoses.Add(aroundPos);
										}
										continue;
									}
								}
								if (grid.bubble.color != this.grid.bubble.color)
								{
									if (aroundPos.y > this.grid.logicPos.y)
									{
										if (!notSameColorRowUpAroundLogicPoses.Contains(aroundPos))
										{
											notSameColorRowUpAroundLogicPoses.Add(aroundPos);
										}
										continue;
									}
								}
								if (grid.bubble.color != this.grid.bubble.color)
								{
									if (aroundPos.y <= this.grid.logicPos.y)
									{
										if (aroundPos.y > this.grid.logicPos.y - 10f)
										{
											if (!notSameColorRowDownAroundLogicPoses.Contains(aroundPos))
											{
												notSameColorRowDownAroundLogicPoses.Add(aroundPos);
											}
										}
										else if (aroundPos.y > rowCount - 5 && !sameColorRowDownAroundLogicPoses.Contains(aroundPos))
										{
											sameColorRowDownAroundLogicPoses.Add(aroundPos);
										}
									}
								}
							}
						}
					}
				}
			}
		}
		// Earlier sets win and the pick within a set is random. kUnvalidGridLogicPos means every
		// set was empty.
		HashSet<Vector2>[] posCollects = new HashSet<Vector2>[]
		{
			sameColorEmptyAroundLogicPoses,
			sameColorRowUpAroundLogicPoses,
			notSameColorRowUpAroundLogicPoses,
			notSameColorRowDownAroundLogicPoses,
			sameColorRowDownAroundLogicPoses,
			sameColorRowDownEmptyAroundLogicPoses
		};
		foreach (HashSet<Vector2> posCollect in posCollects)
		{
			if (posCollect.Count > 0)
			{
				Vector2[] poses = new Vector2[posCollect.Count];
				posCollect.CopyTo(poses);
				return poses[Singleton<ReplayManager>.Instance.GetRandomRange(0, posCollect.Count, "default")];
			}
		}
		return Grid.kUnvalidGridLogicPos;
	}
}
