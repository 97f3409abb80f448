/*
 * Drives the ring power-up. MoveLine flies the item in a straight line from the first to the last
 * path point while line-renderer trails stretch behind it. GetRemovePoses picks the target cell
 * and its six neighbours, and OnRemove plays the burst before handing control back. Both MoveLine
 * and OnRemove report completion only through their callbacks, so the caller's next step waits on
 * them.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MagicItem1 : SubMagicItem
{
	public override void OnRemove(Vector2 targetGridLogicPos, CallFunctionUtils.CallFunction callback)
	{
		Singleton<BattleUI>.Instance.RunBlackPanelFade(0f, 0.4f);
		GameObject removeEffect = Object.Instantiate(DynamicResourceManager.GetPrefab("MagicItemRemove1"));
		removeEffect.transform.position = base.transform.position;
		// OnRemove returns at once; the callback waits 0.7 s so the burst effect can play first.
		CallFunctionUtils.CallDelay(this, 0.7f, delegate
		{
			if (callback != null)
			{
				callback();
			}
		});
	}

	protected override IEnumerator MoveLine(Vector3[] pathPoints, CallFunctionUtils.CallFunction callback)
	{
		GameObject moveEffect = Object.Instantiate(DynamicResourceManager.GetPrefab("MagicItemMove1"));
		LineRenderer[] moveEffectLines = moveEffect.GetComponentsInChildren<LineRenderer>();
		// Both ends start on the first path point, so each trail has zero length until the first
		// tween update moves its end.
		foreach (LineRenderer lineRenderer in moveEffectLines)
		{
			lineRenderer.positionCount = 2;
			lineRenderer.SetPosition(0, pathPoints[0]);
			lineRenderer.SetPosition(1, pathPoints[0]);
		}
		bool complete = false;
		// Only the first and last path points are used, so any bends in the path are skipped.
		// Speed is half of BattleMeta.shootSpeed, so this item flies more slowly than a MagicItem2
		// shot.
		iTween.ValueTo(moveEffect, iTween.Hash("from", pathPoints[0], "to", pathPoints[pathPoints.Length - 1], "speed", (float)BattleMeta.shootSpeed / 2f, "easetype", iTween.EaseType.linear, "onupdate", new iTween.iTweenCallbackType(delegate(object param)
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
			// The trail fades over 0.2 s and is then destroyed, while the callback below runs at
			// once without waiting for the fade.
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
		removePoses.Add(targetGridLogicPos);
		// Indices 0 to 5 cover the six neighbouring cells. Neighbours reported as
		// kUnvalidGridLogicPos, such as those past an edge, are skipped, so the set holds 1 to 7
		// positions.
		for (int i = 0; i < 6; i++)
		{
			Vector2 aroundGridLogicPos = Grid.GetAroundGridLogicPos(targetGridLogicPos, i);
			if (aroundGridLogicPos != Grid.kUnvalidGridLogicPos && !removePoses.Contains(aroundGridLogicPos))
			{
				removePoses.Add(aroundGridLogicPos);
			}
		}
		return removePoses;
	}
}
