/*
 * Adds an animator and flying between cells to extra items. FlyToGrid moves the parent Grid, not
 * this object, along a curved tween named "fly" from its current local position to a cell's render
 * position. The time, easing and control point come from subclass overrides. Drop and the
 * subclasses' Remove stop that tween by its name.
 */
using UnityEngine;

public abstract class ExtraStuffFlyDropBehaviour : ExtraStuffBehaviour
{
	[UnityEngine.SerializeField]
	protected UnityEngine.Animator _animator;

	public override void Drop(CallFunctionUtils.CallFunction callback)
	{
		// The caller is released after 0.5 s, regardless of how far the animation has progressed.
		CallFunctionUtils.CallDelay(this, 0.5f, callback);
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

	public virtual void Fly()
	{
	}

	public virtual void FlyToGrid(UnityEngine.Vector2 logicPos, CallFunctionUtils.CallFunction callback)
	{
		UnityEngine.Vector2 targetPos = Grid.GetRenderPosFromLogicPos(logicPos);
		UnityEngine.GameObject gridObject = base.GetComponentInParent<Grid>().gameObject;
		UnityEngine.Vector3 startPos = gridObject.transform.localPosition;
		float flyTime = this.GetFlyTime();
		// The callback is timed on Battle to match flyTime, independent of the tween itself.
		CallFunctionUtils.CallDelay(Singleton<Battle>.Instance, flyTime, callback);
		// Stopping any running "fly" tween first keeps two moves from driving the grid at once.
		iTween.StopByName(gridObject, "fly");
		RotationHelper.iTweenRandomLerpMove(gridObject, startPos, targetPos, flyTime, 
			this.GetFlyEaseType(), null, this.GetMidPos(), true, "fly");
	}

	public virtual void StopFly()
	{
		if (this._animator != null)
		{
			this._animator.SetTrigger("drop_over");
		}
	}

	public abstract float GetFlyTime();
	public abstract iTween.EaseType GetFlyEaseType();
	public abstract UnityEngine.Vector3 GetMidPos();
}
