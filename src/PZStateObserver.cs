using UnityEngine;

/// <summary>
/// Receives the state callbacks that a PZStateManchine gets from its Animator.
/// </summary>
public interface PZStateObserver
{
    void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex);
    void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex);
    void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex);
}
