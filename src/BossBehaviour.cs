/*
 * Drives the boss's Spine animation and sounds from an Animator state machine. Awake registers
 * this object as the observer on the Animator's PZStateManchine behaviour. Entering a state plays
 * the matching Spine animation, and leaving the Hitted or Attack state runs the callback passed to
 * Hitted or Attack. Hitted queues one callback per hit and passes the queue length to the Animator
 * through the hitted integer.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Spine.Unity;

public class BossBehaviour : MonoBehaviour, PZStateObserver
{
    public AudioClip hittedClip;
    public AudioClip refreshClip;

    private AudioSource _audioSource;
    
    public Canvas canvas;
    
    public SkeletonGraphic bossGraphic;
    
    public Animator bossAnimator;

    private CallFunctionUtils.CallFunction _attackCallback;
    /// <summary>
    /// One entry per pending hit; each Hitted state exit consumes the oldest.
    /// </summary>
    private Queue<CallFunctionUtils.CallFunction> _hittedCallbacks = new Queue<CallFunctionUtils.CallFunction>();

    [HideInInspector]
    public const string kIdleAnimationName = "dai_ji";
    [HideInInspector]
    public const string kAttackAnimationName = "gong_ji";
    [HideInInspector]
    public const string kHittedAnimationName = "ai_da";
    [HideInInspector]
    public const string kDeadAnimationName = "dead";
    
    [HideInInspector]
    public const string kIdleStateName = "Idle";
    [HideInInspector]
    public const string kAttackStateName = "Attack";
    [HideInInspector]
    public const string kHittedStateName = "Hitted";
    [HideInInspector]
    public const string kDeadStateName = "Dead";
    
    private const string kAttackParamName = "attack";
    private const string kAttackDoneParamName = "attack_done";
    private const string kHittedParamName = "hitted";
    private const string kLifeParamName = "life";

    public void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
        
    }

    public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
        if (stateInfo.IsName(kIdleStateName)) {
            // Only the idle animation loops; the attack, hit and death animations play once.
            bossGraphic.AnimationState.SetAnimation(0, kIdleAnimationName, true);
        }
        else if (stateInfo.IsName(kAttackStateName)) {
            bossGraphic.AnimationState.SetAnimation(0, kAttackAnimationName, false);
        }
        else if (stateInfo.IsName(kHittedStateName)) {
            bossGraphic.AnimationState.SetAnimation(0, kHittedAnimationName, false);
        }
        else if (stateInfo.IsName(kDeadStateName)) {
            bossGraphic.AnimationState.SetAnimation(0, kDeadAnimationName, false);
        }
    }

    public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (stateInfo.IsName(kHittedStateName)) {
            if (_hittedCallbacks.Count != 0) {
                // Runs the oldest hit callback, then lowers the hitted parameter to the remaining
                // count, which reaches zero once every queued hit has been handled.
                _hittedCallbacks.Dequeue()();
                bossAnimator.SetInteger(kHittedParamName, _hittedCallbacks.Count);
            }
        }
        else if (stateInfo.IsName(kAttackStateName)) {
            if (_attackCallback != null) {
                // The callback is not cleared, so it runs again if the Attack state exits again
                // before Attack supplies a new one.
                _attackCallback();
            }
        }
    }

    private void Awake()
    {
        canvas.worldCamera = Camera.main;
        bossAnimator.GetBehaviour<PZStateManchine>().observer = this;
        _audioSource = GetComponent<AudioSource>();
    }
    
    public void SetFlipX(bool flipX)
    {
        bossGraphic.Skeleton.FlipX = flipX;
    }
    
    
    /// <summary>
    /// life is clamped at zero before it reaches the life parameter; callback runs when a Hitted
    /// state exits.
    /// </summary>
    public void Hitted(int life, CallFunctionUtils.CallFunction callback)
    {
        _hittedCallbacks.Enqueue(callback);
        bossAnimator.SetInteger(kHittedParamName, _hittedCallbacks.Count);
        bossAnimator.SetInteger(kLifeParamName, Mathf.Max(0, life));
        // Hit and attack share one AudioSource, so a new sound cuts off the one playing; the hit
        // sound plays lower, at pitch 0.8.
        _audioSource.clip = hittedClip;
        _audioSource.volume = 0.7f;
        _audioSource.pitch = 0.8f;
        _audioSource.Play();
    }

    public void Attack(CallFunctionUtils.CallFunction callback)
    {
        _attackCallback = callback;
        // Replaces any callback still pending from an earlier attack.
        bossAnimator.SetTrigger(kAttackParamName);
        _audioSource.clip = refreshClip;
        _audioSource.volume = 0.7f;
        _audioSource.pitch = 1.1f;
        _audioSource.Play();
    }

    /// <summary>
    /// Attack never sets this trigger itself, so it must be called separately to send attack_done.
    /// </summary>
    public void AttackDone()
    {
        bossAnimator.SetTrigger(kAttackDoneParamName);
    }
}
