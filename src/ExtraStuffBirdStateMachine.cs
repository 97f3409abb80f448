/*
 * Forwards the animator state enter, exit and update callbacks to the ExtraStuffBirdBehaviour
 * found above the animator.
 */
using UnityEngine;

public class ExtraStuffBirdStateMachine : StateMachineBehaviour
{
	private ExtraStuffBirdBehaviour _birdBehaviour;

	/// <summary>
	/// Looks up the bird behaviour once and caches it.
	/// </summary>
	private void Init(Animator animator)
	{
		if (this._birdBehaviour != null)
		{
			return;
		}
		this._birdBehaviour = animator.GetComponentInParent<ExtraStuffBirdBehaviour>();
	}

	public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		base.OnStateEnter(animator, stateInfo, layerIndex);
		this.Init(animator);
		this._birdBehaviour.OnBirdStateEnter(stateInfo);
	}

	public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		base.OnStateExit(animator, stateInfo, layerIndex);
		// Only OnStateEnter calls Init, so exit and update rely on an enter having run first to
		// set _birdBehaviour.
		this._birdBehaviour.OnBirdStateExit(stateInfo);
	}

	public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		base.OnStateUpdate(animator, stateInfo, layerIndex);
		this._birdBehaviour.OnBirdStateUpdate(stateInfo);
	}
}
