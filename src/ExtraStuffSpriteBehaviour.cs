/*
 * Controls an item whose head particle circles its origin on every scheduled update. HitGrid stops
 * the circling and reparents the particle under the grids container. After a 0.8 s delay it moves
 * the particle onto the target grid over 0.7 s, carrying a pooled hit effect. Then, after 0.1 s
 * more, it plays the hit sound, destroys the particle and calls back. Drop does nothing, and
 * Remove only delays its callback by 0.1 s.
 */
using UnityEngine;
using System;

public class ExtraStuffSpriteBehaviour : ExtraStuffBehaviour, IUpdateSchedulable, IBaseSchedulable
{
	public UnityEngine.ParticleSystem headParticle;

	private float _currentAngle;

	public float _r = 0.1f;

	public float _angleSpeed = 120f;

	public UnityEngine.AudioClip hitClip;

	public UnityEngine.AudioClip enterClip;

	private void OnEnable()
	{
		UpdateManager.ScheduleUpdate(this);
	}

	private void OnDisable()
	{
		UpdateManager.UnscheduleUpdate(this);
	}

	public void ScheduledUpdate()
	{
		// The angle is in degrees and is never wrapped. At 120 degrees per second the particle
		// circles once every 3 s at radius _r.
		this._currentAngle += this._angleSpeed * UnityEngine.Time.deltaTime;
		this.headParticle.transform.localPosition = new UnityEngine.Vector3(UnityEngine.Mathf.Cos(this._currentAngle * UnityEngine.Mathf.Deg2Rad) * this._r, UnityEngine.Mathf.Sin(this._currentAngle * UnityEngine.Mathf.Deg2Rad) * this._r, 0f);
	}

	private void Awake()
	{
	}

	public override void Drop(CallFunctionUtils.CallFunction callback)
	{
	}

	public override void Remove(CallFunctionUtils.CallFunction callback)
	{
		CallFunctionUtils.CallDelay(this, 0.1f, callback);
	}

	public void HitGrid(Grid grid, CallFunctionUtils.CallFunction callback)
	{
		UpdateManager.UnscheduleUpdate(this);
		this.headParticle.transform.localPosition = UnityEngine.Vector3.zero;
		// The move below targets the grid's local position, so the particle is placed under the
		// grids container first.
		this.headParticle.transform.SetParent(Singleton<Battle>.Instance.bubbleBox.gridsContaner);
		UnityEngine.GameObject hitEffect = Singleton<Battle>.Instance.fairyHitEffectPool.GetObj();
		hitEffect.transform.SetParent(this.headParticle.transform);
		hitEffect.SetActive(true);
		RotationHelper.PlayAudio(hitEffect, this.enterClip);
		hitEffect.transform.localPosition = UnityEngine.Vector3.zero;
		iTween.MoveTo(this.headParticle.gameObject, iTween.Hash(new object[]
			{
				"islocal",
				true,
				"position",
				grid.transform.localPosition,
				"time",
				0.7f,
				"easetype",
				iTween.EaseType.easeInBack,
				"oncomplete",
				new iTween.iTweenCallbackType((object param) =>
				{
					// The effect is moved back under its pool's parent before the particle is
					// destroyed, so it is not destroyed along with it.
					hitEffect.transform.SetParent(Singleton<Battle>.Instance.fairyHitEffectPool.objParent);
					CallFunctionUtils.CallDelay(this, 0.1f, new CallFunctionUtils.CallFunction(() =>
						{
							RotationHelper.PlayAudio(hitEffect, this.hitClip);
							UnityEngine.Object.Destroy(headParticle.gameObject);
							if (callback != null)
							{
								callback();
							}
						}));
				}),
				"delay",
				0.8f
			}));
	}
}
