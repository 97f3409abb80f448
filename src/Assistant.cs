/*
 * Keeps a point counter toward the level's threshold `Battle.Instance.levelMeta.opc` and shows it
 * as the fill of `magicBallProgress`. Points come from `OnBubbleRemoved`, worth one each, and from
 * `OnAssistantClicked`, worth a quarter of the threshold each. When `CheckPoint` reports the
 * threshold is reached, `CreateAssistantBomb` resets the counter and hides the progress bar. It
 * then has the shooter make a bomb and shows the bar again on the first new round after the bomb
 * reference compares to null.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Assistant : MonoBehaviour {
	public GameObject magicBallObj;
	public Image magicBallProgress;
	public float currentPoint;
	public ParticleSystem progressEffect;
	public ParticleSystem createBombEffect;
	public GameObjectPool bubbleRemoveEffectPool;
	public GameObjectPool bubbleSendEffectPool;
	public GameObjectPool bombRemoveEffectPool;
	/// <summary>
	/// Colors handed over through `OnAssistantClicked`; duplicates collapse since it is a set.
	/// </summary>
	private HashSet<LevelMeta.BubbleColor> _sentColors = new HashSet<LevelMeta.BubbleColor>();
	public HashSet<LevelMeta.BubbleColor> sentColors { get { return _sentColors; } }
	/// <summary>
	/// Holds the new-round handler so it can unsubscribe itself or be removed in `OnDestroy`.
	/// </summary>
	CallFunctionUtils.CallFunction onNewRoundCall;

	void Awake() {
	}

	void RefreshMagicBallProgress(bool animated, CallFunctionUtils.CallFunction callback) {
		// Example: with opc 20 and currentPoint 5, the fill target is 0.25; points past opc give a
		// value above 1.
		float toProgress = currentPoint / Battle.Instance.levelMeta.opc;
		if (animated) {
			// The callback runs on every tween update, not once at the end.
			iTween.ValueTo(magicBallProgress.gameObject, iTween.Hash("from", magicBallProgress.fillAmount, "to", toProgress, "time", 0.5f, "onupdate", (object param) => {
				magicBallProgress.fillAmount = (float) param;
				if (callback != null) {
					callback();
				}
			}, "name", "progress"));
		} else {
			// Stopping the named tween keeps a running animation from overwriting the value set
			// just below.
			iTween.StopByName(magicBallProgress.gameObject, "progress");
			magicBallProgress.fillAmount = toProgress;
		}
	}

	public void OnBubbleRemoved(Vector3 removePos) {
		// While the bar is hidden (a bomb is pending), removals earn no points and show no effect.
		if (!magicBallProgress.gameObject.activeSelf) {
			return;
		}
		currentPoint += 1;
		var newEffect = bubbleRemoveEffectPool.GetObj();
		if (newEffect != null) {
			newEffect.SetActive(true);
			newEffect.transform.position = removePos;
			iTween.MoveTo(newEffect, iTween.Hash("position", magicBallObj.transform.position, "easetype", iTween.EaseType.easeInQuad, "time", 1, "oncomplete", (object param) => {
				var element = newEffect.GetComponent<GameObjectPoolElement>();
				element.Disable();
				progressEffect.gameObject.SetActive(true);
			}));
		}
		RefreshMagicBallProgress(true, null);
	}

	public void OnAssistantClicked() {
		if (Battle.Instance.gameOverResult != Battle.GameOverResultType.Processing) {
			return;
		}
		if (!magicBallProgress.gameObject.activeSelf) {
			return;
		}
		if (Battle.Instance.shooter.ContainsMagicItem()) {
			return;
		}
		Battle.Instance.shooter.SendCurrentBubbleToAssistant((object boxedColor) => {
			var color = (LevelMeta.BubbleColor)boxedColor;
			_sentColors.Add(color);
			// Each send adds opc/4, so four sends from zero reach the threshold.
			currentPoint += Battle.Instance.levelMeta.opc/4f;
			RefreshMagicBallProgress(true, null);
			Battle.Instance.NextRound(false);
			progressEffect.gameObject.SetActive(true);
		});
		ReplayManager.Instance.RecordSendToAssistant();
	}

	public bool CheckPoint() {
		if (currentPoint >= Battle.Instance.levelMeta.opc) {
			return true;
		}
		return false;
	}

	void OnDestroy() {
		if (onNewRoundCall != null) {
			Battle.kBattleNewRoundEvent -= onNewRoundCall;
		}
	}
	
	/// <summary>
	/// Resets points first; the bar stays hidden until the new-round handler finds the bomb gone.
	/// </summary>
	public void CreateAssistantBomb(CallFunctionUtils.CallFunction callback) {
		currentPoint = 0;
		RefreshMagicBallProgress(false, null);

		createBombEffect.gameObject.SetActive(true);
		magicBallProgress.gameObject.SetActive(false);
		CallFunctionUtils.CallDelay(this, 0.5f, () => {
		
			var currentBomb = Battle.Instance.shooter.CreateAssistantBomb(callback);
			// The handler captures `currentBomb`, so each round checks the same bomb until it is
			// gone.
			onNewRoundCall = () => {
				if (currentBomb == null) {
					magicBallProgress.gameObject.SetActive(true);
					Battle.kBattleNewRoundEvent -= onNewRoundCall;
					onNewRoundCall = null;
				}
			};
			Battle.kBattleNewRoundEvent += onNewRoundCall;
		});
	}
}
