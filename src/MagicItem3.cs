/*
 * Drives the straight-line power-up. It shows a beam from the shooter toward the end of the path
 * and clears every active, on-screen bubble that a bubble-sized circle sweeps through along the
 * first path segment. Unlike the other items it never moves itself, and both steps hand control
 * back almost at once.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MagicItem3 : SubMagicItem
{
	/// <summary>
	/// Reused hit buffer; a cast that touches more than 25 colliders reports only 25, so bubbles
	/// beyond that count are not cleared.
	/// </summary>
	private RaycastHit2D[] cachedResults = new RaycastHit2D[25];

	public override void OnRemove(Vector2 targetGridLogicPos, CallFunctionUtils.CallFunction callback)
	{
		Singleton<BattleUI>.Instance.RunBlackPanelFade(0f, 0.2f);
		CallFunctionUtils.CallNextFrame(this, callback);
	}

	protected override IEnumerator MoveLine(Vector3[] pathPoints, CallFunctionUtils.CallFunction callback)
	{
		Vector3 originPos = Singleton<Battle>.Instance.shooter.transform.position;
		Vector3 targetPos = pathPoints[pathPoints.Length - 1];
		// The angle of the shooter-to-target vector, less 90 degrees, becomes the beam's z
		// rotation.
		float angle = RotationHelper.Vector2AngleInDegree(targetPos - originPos) - 90f;
		Singleton<BattleUI>.Instance.RunBlackPanelFade(0f, 0.6f);
		GameObject moveEffect = Object.Instantiate(DynamicResourceManager.GetPrefab("MagicItemMove3"));
		moveEffect.transform.position = Singleton<Battle>.Instance.shooter.transform.position;
		moveEffect.transform.localEulerAngles = Vector3.forward * angle;
		// The callback fires after 0.1 s and the coroutine ends on the next frame; the beam object
		// is not destroyed here.
		CallFunctionUtils.CallDelay(this, 0.1f, callback);
		yield return null;
	}

	public override HashSet<Vector2> GetRemovePoses(Vector3[] pathPoints, Vector2 targetGridLogicPos)
	{
		HashSet<Vector2> removePoses = new HashSet<Vector2>();
		Vector3 shooterPos = Singleton<Battle>.Instance.shooter.transform.position;
		// The cast starts at the shooter, not at pathPoints[0], and follows the direction of the
		// first segment, so pathPoints needs at least two entries. No distance is given, so the
		// cast has no length limit.
		int hitCount = Physics2D.CircleCastNonAlloc(shooterPos, (float)BattleMeta.bubbleRadius, pathPoints[1] - pathPoints[0], cachedResults);
		for (int i = 0; i < hitCount; i++)
		{
			RaycastHit2D hit = cachedResults[i];
			if (hit.collider.tag == "Bubble")
			{
				if (hit.collider.gameObject.layer != LayerMask.NameToLayer("ActiveBubble"))
				{
					continue;
				}
				Bubble bubble = hit.collider.GetComponent<Bubble>();
				// Bubbles without a grid cell, or whose y is below bubbleBox.minYInScreen, are
				// left alone.
				if (bubble != null && bubble.grid != null && !(bubble.grid.logicPos.y < Singleton<Battle>.Instance.bubbleBox.minYInScreen))
				{
					removePoses.Add(bubble.grid.logicPos);
				}
			}
		}
		return removePoses;
	}
}
