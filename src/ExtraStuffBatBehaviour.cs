/*
 * Controls a bat item that sits on a grid cell and tilts itself toward its direction of travel.
 * While the base class tweens the parent Grid along its fly path, a scheduled per-frame update
 * eases the bat's z rotation toward a clamped heading. Fly starts that update and StopFly ends it.
 * Remove sets _isRemoved, schedules the update again so it switches to tilting by the bat's own
 * exit motion, and tweens the bat off-screen while it shrinks. A static flag lets only one bat
 * removal sound start until that sound ends.
 */
using UnityEngine;
using System;
using System.Collections;

public class ExtraStuffBatBehaviour : ExtraStuffFlyDropBehaviour, IUpdateSchedulable, IBaseSchedulable
{
	private bool _isRemoved;

	/// <summary>
	/// Shared by all bats. It is set when a bat starts its removal sound and cleared once that
	/// sound stops or its AudioSource is gone, so overlapping removals do not stack sounds.
	/// </summary>
	private static bool _isAnyBatAudioPlaying;

	private UnityEngine.AudioSource _audioSource;

	/// <summary>
	/// Parent cell, found in Start. Its local position is what the fly tween moves and what the
	/// flying tilt logic samples.
	/// </summary>
	private Grid _grid;

	public UnityEngine.SpriteRenderer hand;

	public UnityEngine.SpriteRenderer body;

	/// <summary>
	/// Render-space destination, set by FlyToGrid. It is read both for the path midpoint and to
	/// level the bat once it is within 0.25 of it.
	/// </summary>
	private UnityEngine.Vector3 _targetPos = UnityEngine.Vector3.zero;
	/// <summary>
	/// Position at the previous update: the grid's local position while flying, and the bat's own
	/// local position after removal. The difference from this frame gives the heading.
	/// </summary>
	private UnityEngine.Vector3 _prePos = UnityEngine.Vector3.zero;

	private void Awake()
	{
		_audioSource = GetComponent<UnityEngine.AudioSource>();
	}

	public override UnityEngine.Vector3 GetMidPos()
	{
		// Halfway between the grid's current position and the target, with the x jittered by up to
		// ±1. The base FlyToGrid uses this as the curve's control point.
		UnityEngine.Vector3 result = UnityEngine.Vector3.Lerp(_grid.transform.localPosition, _targetPos, 0.5f);
		result.x += (UnityEngine.Random.value * 2f - 1f) * 1f;
		return result;
	}

	public override float GetFlyTime()
	{
		// Fly duration between 2 and 2.5 seconds.
		return 2f + UnityEngine.Random.value * 0.5f;
	}

	public override iTween.EaseType GetFlyEaseType()
	{
		return iTween.EaseType.easeInOutQuad;
	}

	private void Start()
	{
		_grid = GetComponentInParent<Grid>();
	}

	public override void Remove(CallFunctionUtils.CallFunction callback)
	{
		if (!_isAnyBatAudioPlaying)
		{
			_audioSource.Play();
			_isAnyBatAudioPlaying = true;
			// The reset is run on Battle rather than on this bat so it can still complete after
			// this bat is destroyed, which is also why the wait treats a null AudioSource as
			// finished.
			CallFunctionUtils.CallAfter(
				Singleton<Battle>.Instance, 
				new CallFunctionUtils.CallFunction(() => 
				{
					_isAnyBatAudioPlaying = false;
				}), 
				new System.Collections.IEnumerator[] { new UnityEngine.WaitUntil(new Func<bool>(() => 
				{
					return this._audioSource == null || !this._audioSource.isPlaying; 
				})) });
		}
		// Moves child sorting to a layer above the bubbles so the exiting bat draws over them.
		GridDynamicZorder[] zorders = GetComponentsInChildren<GridDynamicZorder>();
		for (int i = 0; i < zorders.Length; i++)
		{
			zorders[i].SetLayer("HigherThanBubbles");
		}
		this._isRemoved = true;
		// The caller is released after 0.5 s, well before the 1.5 s exit move ends.
		CallFunctionUtils.CallDelay(this, 0.5f, callback);
		UnityEngine.Vector3 startPos = base.transform.position;
		// The exit point is at x = -3 or x = 3 at random, with y within ±1 of the current height.
		float exitX = -3f;
		if (UnityEngine.Random.value >= 0.5f)
		{
			exitX *= -1f;
		}
		UnityEngine.Vector3 exitPos = new UnityEngine.Vector3(exitX, base.transform.position.y + UnityEngine.Random.value * 2f - 1f);
		// The control point is the midpoint, shifted by up to ±1 in x and lowered by up to 1, so
		// the exit path sags before rising away.
		UnityEngine.Vector3 controlPoint = UnityEngine.Vector3.Lerp(base.transform.position, exitPos, 0.5f);
		controlPoint.x += (UnityEngine.Random.value * 2f - 1f) * 1f;
		controlPoint.y += -UnityEngine.Random.value;
		float moveTime = 1.5f;
		// The update must run during the exit because _isRemoved now makes it tilt by the bat's
		// own motion. It is unscheduled in the completion callback just before the object is
		// destroyed.
		UpdateManager.ScheduleUpdate(this);
		RotationHelper.iTweenRandomLerpMove(base.gameObject, startPos, exitPos, moveTime, iTween.EaseType.easeInQuad, 
			new iTween.iTweenCallbackType((object param1) => 
			{
				UpdateManager.UnscheduleUpdate(this);
				UnityEngine.Object.Destroy(base.gameObject);
			}), controlPoint, false, string.Empty);
		iTween.ScaleTo(base.gameObject, iTween.Hash(new object[]
			{
				"scale",
				UnityEngine.Vector3.one * 0.7f,
				"time",
				moveTime,
				"easetype",
				iTween.EaseType.easeInQuad
			}));
		// The drop trigger fires only if Drop is not already playing. Any pending drop_over is
		// cleared first so it cannot cut the new drop short.
		if (this._animator != null)
		{
			UnityEngine.AnimatorStateInfo currentAnimatorStateInfo = this._animator.GetCurrentAnimatorStateInfo(0);
			if (!currentAnimatorStateInfo.IsName("Drop"))
			{
				this._animator.ResetTrigger("drop_over");
				this._animator.SetTrigger("drop");
			}
		}
	}

	/// <summary>
	/// Unlike the base Drop, which waits 0.5 s, the bat releases its caller on the next frame.
	/// </summary>
	public override void Drop(CallFunctionUtils.CallFunction callback)
	{
		CallFunctionUtils.CallNextFrame(this, callback);
		UnityEngine.GameObject target = base.GetComponentInParent<Grid>().gameObject;
		iTween.StopByName(target, "fly");
		if (this._animator != null)
		{
			UnityEngine.AnimatorStateInfo currentAnimatorStateInfo = this._animator.GetCurrentAnimatorStateInfo(0);
			if (!currentAnimatorStateInfo.IsName("Drop"))
			{
				this._animator.ResetTrigger("drop_over");
				this._animator.SetTrigger("drop");
			}
		}
	}

	public override void Fly()
	{
		base.Fly();
		// Seeding _prePos keeps the first update from measuring a jump from a stale position.
		this._prePos = this._grid.transform.localPosition;
		UpdateManager.ScheduleUpdate(this);
	}

	public override void FlyToGrid(UnityEngine.Vector2 logicPos, CallFunctionUtils.CallFunction callback)
	{
		// This must be set before the base call, because the base FlyToGrid calls GetMidPos, which
		// reads _targetPos.
		this._targetPos = Grid.GetRenderPosFromLogicPos(logicPos);
		base.FlyToGrid(logicPos, callback);
	}

	public override void StopFly()
	{
		base.StopFly();
		UpdateManager.UnscheduleUpdate(this);
		this._prePos = this._grid.transform.localPosition;
		// Rotates back to upright at 100 degrees per second.
		iTween.RotateTo(base.gameObject, iTween.Hash(new object[]
			{
				"islocal",
				true,
				"rotation",
				UnityEngine.Vector3.zero,
				"speed",
				100,
				"easetype",
				iTween.EaseType.easeInOutQuad
			}));
		if (this._animator != null)
		{
			this._animator.SetTrigger("drop_over");
		}
	}

	public void ScheduledUpdate()
	{
		if (!this._isRemoved)
		{
			if (this._grid != null && this._grid.transform.localPosition != this._prePos)
			{
				float heading = 0f;
				// Within 0.25 of the target the heading counts as 90, which gives zero tilt, so
				// the bat levels off as it arrives.
				if (UnityEngine.Vector2.Distance(this._targetPos, this._grid.transform.localPosition) < 0.25f)
				{
					heading = 90f;
				}
				else
				{
					// The absolute angle is clamped to 45..135, so the tilt (heading minus 90)
					// stays within ±45 degrees. For example, a heading of 20 becomes 45, which
					// gives a tilt of -45.
					heading = RotationHelper.Vector2AngleInDegree(this._grid.transform.localPosition - this._prePos);
					heading = UnityEngine.Mathf.Abs(heading);
					heading = UnityEngine.Mathf.Max(heading, 45f);
					heading = UnityEngine.Mathf.Min(heading, 135f);
				}
				float tilt = heading - 90f;
				UnityEngine.Vector3 eulerAngles = base.transform.localEulerAngles;
				// The rotation turns by at most 5 degrees per update toward the tilt. For example,
				// a difference of 12 adds 5 this frame, and a difference of -3 adds -3.
				float tiltDiff = RotationHelper.AngleDiff(tilt, eulerAngles.z);
				if (tiltDiff < 0f)
				{
					eulerAngles.z += UnityEngine.Mathf.Max(-5f, tiltDiff);
				}
				else
				{
					eulerAngles.z += UnityEngine.Mathf.Min(5f, tiltDiff);
				}
				base.transform.localEulerAngles = eulerAngles;
				this._prePos = this._grid.transform.localPosition;
			}
			return;
		}
		// After removal the same smoothing follows the bat's own movement, but with a wider
		// 30..150 clamp, so the tilt can reach ±60 degrees.
		float exitHeading = RotationHelper.Vector2AngleInDegree(base.transform.localPosition - this._prePos);
		exitHeading = UnityEngine.Mathf.Abs(exitHeading);
		exitHeading = UnityEngine.Mathf.Max(exitHeading, 30f);
		exitHeading = UnityEngine.Mathf.Min(exitHeading, 150f);
		float exitTilt = exitHeading - 90f;
		UnityEngine.Vector3 exitEulerAngles = base.transform.localEulerAngles;
		float exitTiltDiff = RotationHelper.AngleDiff(exitTilt, exitEulerAngles.z);
		if (exitTiltDiff < 0f)
		{
			exitEulerAngles.z += UnityEngine.Mathf.Max(-5f, exitTiltDiff);
		}
		else
		{
			exitEulerAngles.z += UnityEngine.Mathf.Min(5f, exitTiltDiff);
		}
		base.transform.localEulerAngles = exitEulerAngles;
		this._prePos = base.transform.localPosition;
	}
}
