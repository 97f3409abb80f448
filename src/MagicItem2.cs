/*
 * Drives the row power-up with the same flight-then-burst pattern as MagicItem1. The difference is
 * that the dark panel fades in during the flight, the trails draw on the Effect sorting layer, the
 * item moves at full shot speed, and the burst lasts a shorter 0.4 s. GetRemovePoses clears the
 * target cell plus up to two cells on each side with the same y.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MagicItem2 : SubMagicItem
{
	public override void OnRemove(Vector2 targetGridLogicPos, CallFunctionUtils.CallFunction callback)
	{
		GameObject removeEffect = Object.Instantiate(DynamicResourceManager.GetPrefab("MagicItemRemove2"));
		removeEffect.transform.position = base.transform.position;
		// OnRemove returns immediately; the caller continues only when this callback fires after
		// 0.4 s.
		CallFunctionUtils.CallDelay(this, 0.4f, delegate
		{
			if (callback != null)
			{
				callback();
			}
		});
	}

	protected override IEnumerator MoveLine(Vector3[] pathPoints, CallFunctionUtils.CallFunction callback)
	{
		Singleton<BattleUI>.Instance.RunBlackPanelFade(0f, 0.6f);
		GameObject moveEffect = Object.Instantiate(DynamicResourceManager.GetPrefab("MagicItemMove2"));
		LineRenderer[] moveEffectLines = moveEffect.GetComponentsInChildren<LineRenderer>();
		foreach (LineRenderer lineRenderer in moveEffectLines)
		{
			// Each trail renderer is put on the Effect sorting layer before it is stretched.
			lineRenderer.sortingLayerName = "Effect";
			lineRenderer.positionCount = 2;
			lineRenderer.SetPosition(0, pathPoints[0]);
			lineRenderer.SetPosition(1, pathPoints[0]);
		}
		bool complete = false;
		// Travels in a straight line from the first to the last path point at the full
		// BattleMeta.shootSpeed. Each update moves both the trail end and this item to the tweened
		// point, and completion sets the flag the coroutine waits on.
		iTween.ValueTo(moveEffect, iTween.Hash("from", pathPoints[0], "to", pathPoints[pathPoints.Length - 1], "speed", (float)BattleMeta.shootSpeed, "easetype", iTween.EaseType.linear, "onupdate", new iTween.iTweenCallbackType(delegate(object param)
		{
			Vector3 movePos = (Vector3)param;
			foreach (LineRenderer lineRenderer in moveEffectLines)
			{
				lineRenderer.SetPosition(1, movePos);
			}
			base.transform.position = movePos;
		}), "oncomplete", new iTween.iTweenCallbackType(delegate
		{
			complete = true;
			iTween.FadeTo(moveEffect, iTween.Hash("includechildren", true, "alpha", 0, "time", 0.2f, "oncomplete", new iTween.iTweenCallbackType(delegate
			{
				Object.Destroy(moveEffect);
			})));
			if (callback != null)
			{
				callback();
			}
		})));
		yield return new WaitUntil(() => complete);
	}

	public override HashSet<Vector2> GetRemovePoses(Vector3[] pathPoints, Vector2 targetGridLogicPos)
	{
		HashSet<Vector2> removePoses = new HashSet<Vector2>();
		// The target is added without an availability check; only the four side cells are tested.
		// For target (5,3) the result is (3,3) through (7,3), minus any side cell that
		// IsGridLogicPosAvailible rejects, such as one near the ends of the row.
		removePoses.Add(targetGridLogicPos);
		Vector2 leftPos1 = targetGridLogicPos + new Vector2(-1f, 0f);
		if (Grid.IsGridLogicPosAvailible(leftPos1))
		{
			removePoses.Add(leftPos1);
		}
		Vector2 leftPos2 = targetGridLogicPos + new Vector2(-2f, 0f);
		if (Grid.IsGridLogicPosAvailible(leftPos2))
		{
			removePoses.Add(leftPos2);
		}
		Vector2 rightPos1 = targetGridLogicPos + new Vector2(1f, 0f);
		if (Grid.IsGridLogicPosAvailible(rightPos1))
		{
			removePoses.Add(rightPos1);
		}
		Vector2 rightPos2 = targetGridLogicPos + new Vector2(2f, 0f);
		if (Grid.IsGridLogicPosAvailible(rightPos2))
		{
			removePoses.Add(rightPos2);
		}
		return removePoses;
	}
}
