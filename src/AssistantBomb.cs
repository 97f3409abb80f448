/*
 * Implements the bomb that `Assistant` gives the shooter. It grows out of the magic ball, travels
 * the shot path one segment at a time and scores each side bounce. It clears the cells up to two
 * steps around where it lands.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AssistantBomb : MagicItem {

	public override void OnRemove(Vector2 targetGridLogicPos, CallFunctionUtils.CallFunction callback) {
		// The effect is taken from the assistant's bomb pool and placed at the bomb's position.
		Grid.Crashed(targetGridLogicPos, Bubble.CrashFactors.assitantBombFactors, 2, null, false, targetGridLogicPos);
		var effect = Battle.Instance.assistant.bombRemoveEffectPool.GetObj();
		effect.SetActive(true);
		effect.transform.position = transform.position;
		// The callback fires 1.7 seconds after the crash, timed by delay alone.
		CallFunctionUtils.CallDelay(this, 1.7f, callback);
	}

	public override void OnCreate(CallFunctionUtils.CallFunction callback) {
		transform.position = Battle.Instance.assistant.magicBallObj.transform.position;
		transform.localScale = Vector3.zero;
		// Grows from zero to grid scale in 0.2s, then slides to the parent's local origin in 0.5s
		// before the callback.
		iTween.ScaleTo(gameObject, iTween.Hash("scale", Vector3.one * Grid.defaultScale, "time", 0.2f, "easetype", iTween.EaseType.easeOutElastic, "oncomplete", (object param) => {
			iTween.MoveTo(gameObject, iTween.Hash("easetype", iTween.EaseType.easeInOutQuad, "islocal", true, "position", Vector3.zero, "time", 0.5f, "oncomplete", (object param2) => {
				if (callback != null) {
					callback();
				}
			}));
		}));
	}

	public override ShooterBehaviour.LineType GetLineType() {
		return ShooterBehaviour.LineType.MagicItem;
	}

	/// <summary>
	/// Fewer than two points means no movement, and the callback runs at once.
	/// </summary>
	protected override IEnumerator MoveLine(Vector3[] pathPoints, CallFunctionUtils.CallFunction callback) {
		if (pathPoints.Length >= 2) {
			for (int i = 0; i < pathPoints.Length - 1; ++i) {
				transform.position = pathPoints[i];
				bool complete = false;
				iTween.MoveTo(gameObject, iTween.Hash("speed", (float) BattleMeta.shootSpeed, "position", pathPoints[i+1], "easetype", iTween.EaseType.linear, "oncomplete", (object param) => {
					complete = true;
				}));
				// Every point except the last is a wall bounce, and each scores the running count
				// times sideCollisionScore. With four points and a count starting at 0, the two
				// bounces score 1x and then 2x.
				if (i != pathPoints.Length - 2) {
					++Battle.Instance.sideCollisionCount;
					Battle.Instance.Score(Battle.Instance.sideCollisionCount * (int)BattleMeta.sideCollisionScore, pathPoints[i+1]);
				}
				// Waits for the segment's tween to finish before the next segment begins.
				yield return new WaitUntil(() => {return complete;});
			}
		}

		if (callback != null) {
			callback();
		}
	}


	/// <summary>
	/// Collects each valid neighbour and each valid neighbour of those, for a radius of two cells;
	/// invalid positions are skipped.
	/// </summary>
	public override HashSet<Vector2> GetRemovePoses(Vector3[] pathPoints, Vector2 targetGridLogicPos) {
		HashSet<Vector2> aroundGridLogicPos = new HashSet<Vector2>();
		for (int i=0; i < 6; ++i) {
			Vector2 pos = Grid.GetAroundGridLogicPos(targetGridLogicPos, i);
			if (pos == Grid.kUnvalidGridLogicPos) {
				continue;
			}
			if (!aroundGridLogicPos.Contains(pos)) {
				aroundGridLogicPos.Add(pos);
			}
			for (int j = 0; j < 6; ++j) {
				Vector2 aroundPos = Grid.GetAroundGridLogicPos(pos, j);
				if (aroundPos == Grid.kUnvalidGridLogicPos) {
					continue;
				}
				if (!aroundGridLogicPos.Contains(aroundPos)) {
					aroundGridLogicPos.Add(aroundPos);
				}
			}
		}
		return aroundGridLogicPos;
	}

	protected override void AfterLaunch() {
	}

	protected override BubbleBox.RemoveScoreType GetRemoveScoreType() {
		return BubbleBox.RemoveScoreType.AssistantBomb;
	}

	public static AssistantBomb Create(Transform parent) {
		GameObject obj = Instantiate(DynamicResourceManager.GetPrefab("AssistantBomb"), parent);
		AssistantBomb item = obj.GetComponent<AssistantBomb>();
		return item;
	}
}
