/*
 * Forwards an Animator state's enter, update and exit callbacks, with their arguments unchanged,
 * to the assigned observer's methods of the same names. When no observer is set, all three calls
 * do nothing.
 */
using UnityEngine;

public class PZStateManchine : StateMachineBehaviour 
{
    public PZStateObserver observer;


    override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (observer != null)
        {
            observer.OnStateEnter(animator, stateInfo, layerIndex);
        }

    }

    override public void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (observer != null)
        {
            observer.OnStateUpdate(animator, stateInfo, layerIndex);
        }
    }

    override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (observer != null)
        {
            observer.OnStateExit(animator, stateInfo, layerIndex);
        }
    }

 }
