/*
 * Chooses where a bat flies when dropped. It collects empty cells next to bubbles, skipping cells
 * with y 0, and sorts them into tiers by bubble colour and by row distance from the bat. It then
 * returns a random pick from the first tier that is not empty. Drop in ExtraStuffDropFly uses the
 * result.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ExtraStuffBat : ExtraStuffDropFly
{
	/// <summary>
	/// Both the destruction and the callback are left to the behaviour.
	/// </summary>
	public override void Remove(CallFunctionUtils.CallFunction callback)
	{
		this._behaviour.Remove(callback);
	}

	protected override void Start()
	{
		base.Start();
	}

	protected override Vector2 FindNextLogicPos()
	{
		int rowCount = Singleton<Battle>.Instance.bubbleBox.rowCount;
		HashSet<Vector2> sameColorBelowNearPoses = new HashSet<Vector2>();
		HashSet<Vector2> sameColorBelowFarPoses = new HashSet<Vector2>();
		HashSet<Vector2> sameColorAbovePoses = new HashSet<Vector2>();
		HashSet<Vector2> otherColorBelowNearPoses = new HashSet<Vector2>();
		HashSet<Vector2> otherColorAbovePoses = new HashSet<Vector2>();
		HashSet<Vector2> otherColorBelowFarPoses = new HashSet<Vector2>();
		Dictionary<Vector2, Grid> grids = Singleton<Battle>.Instance.bubbleBox.grids;
		foreach (Grid boxGrid in grids.Values)
		{
			if (boxGrid.bubble == null)
			{
				continue;
			}
			// With a ghost present, these are ignored: bubbles at or past the ghost's target row,
			// neighbours in those rows, and the ghost's target cell.
			if (Singleton<Battle>.Instance.ghost != null && boxGrid.logicPos.y >= Singleton<Battle>.Instance.ghost.targetRowCount)
			{
				continue;
			}
			foreach (Vector2 aroundPos in boxGrid.aroundGridLogicPoses)
			{
				if (aroundPos == Grid.kUnvalidGridLogicPos || aroundPos.y == 0f)
				{
					continue;
				}
				if (Singleton<Battle>.Instance.ghost != null)
				{
					if (aroundPos.y >= Singleton<Battle>.Instance.ghost.targetRowCount)
					{
						continue;
					}
					if (aroundPos == Singleton<Battle>.Instance.ghost.targetPos)
					{
						continue;
					}
				}
				if (grids.ContainsKey(aroundPos))
				{
					continue;
				}
				bool sameColor = boxGrid.bubble.color == this.grid.bubble.color;
				// Tiers are set by y against the bat's own row. Greater y comes first. Next is y
				// above own minus 10 up to own, so own 30 keeps 21 to 30. Otherwise only y above
				// rowCount minus 5 counts, so rowCount 20 keeps 16 to 20. Other cells are dropped.
				if (aroundPos.y > this.grid.logicPos.y)
				{
					if (sameColor)
					{
						sameColorAbovePoses.Add(aroundPos);
					}
					else
					{
						otherColorAbovePoses.Add(aroundPos);
					}
				}
				else if (aroundPos.y > this.grid.logicPos.y - 10f)
				{
					if (sameColor)
					{
						sameColorBelowNearPoses.Add(aroundPos);
					}
					else
					{
						otherColorBelowNearPoses.Add(aroundPos);
					}
				}
				else if (aroundPos.y > rowCount - 5)
				{
					if (sameColor)
					{
						sameColorBelowFarPoses.Add(aroundPos);
					}
					else
					{
						otherColorBelowFarPoses.Add(aroundPos);
					}
				}
			}
		}
		// Unlike the ExtraStuffDropFly order, same-colour far cells here come before other-colour
		// far cells.
		HashSet<Vector2>[] posCollects = new HashSet<Vector2>[]
		{
			sameColorAbovePoses,
			sameColorBelowNearPoses,
			otherColorAbovePoses,
			otherColorBelowNearPoses,
			sameColorBelowFarPoses,
			otherColorBelowFarPoses
		};
		foreach (HashSet<Vector2> posCollect in posCollects)
		{
			if (posCollect.Count > 0)
			{
				// HashSet has no indexer, so the set is copied to an array before ReplayManager
				// supplies the random index.
				Vector2[] poses = new Vector2[posCollect.Count];
				posCollect.CopyTo(poses);
				return poses[Singleton<ReplayManager>.Instance.GetRandomRange(0, posCollect.Count, "default")];
			}
		}
		return Grid.kUnvalidGridLogicPos;
	}
}
