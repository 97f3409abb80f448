/*
 * Forwards the Animator's state enter and exit events to the Role on the same object, looking the
 * Role up lazily and caching it once found.
 */
using UnityEngine;

public class RoleStateMachine : StateMachineBehaviour
{
	private Role _role;

	private void Init(Animator animator)
	{
		// The lookup repeats on each event until a Role is found.
		if (_role == null)
		{
			_role = animator.GetComponent<Role>();
		}
	}

	public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		base.OnStateEnter(animator, stateInfo, layerIndex);
		Init(animator);
		_role.OnStateEnter(stateInfo);
	}

	public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		base.OnStateExit(animator, stateInfo, layerIndex);
		Init(animator);
		_role.OnStateExit(stateInfo);
	}
}
