/*
 * Drives the shooter character's Animator through named triggers and runs the start-of-level
 * sequence. LevelStart plays the magic-stick sound and, 1.15 s later, shows rotateArea collapsed
 * to zero scale. RotateAreaStart then springs the area back and, 0.5 s later, calls the callback
 * that LevelStart stored.
 */
using UnityEngine;

public class Role : MonoBehaviour
{
	private Animator _animator;

	public AudioSource audioSource;

	public AudioClip magicStickClip;

	public GameObject rotateArea;

	private CallFunctionUtils.CallFunction _levelStartCallback;

	private float _initDropAreaScale;

	private void Awake()
	{
		_animator = GetComponent<Animator>();
	}

	public void Ready()
	{
		// Clearing pending shoot and cancel triggers keeps a stale one from firing after the ready
		// transition.
		_animator.ResetTrigger("shoot");
		_animator.ResetTrigger("cancel");
		_animator.SetTrigger("ready");
	}

	public void Cancel()
	{
		_animator.ResetTrigger("ready");
		_animator.ResetTrigger("shoot");
		_animator.SetTrigger("cancel");
	}

	public void Shoot()
	{
		_animator.SetTrigger("shoot");
	}

	public void Idle()
	{
		_animator.SetTrigger("idle");
	}

	public void Win()
	{
		_animator.SetTrigger("win");
	}

	public void Exchange()
	{
		_animator.SetTrigger("exchange");
	}

	public void LevelStart(CallFunctionUtils.CallFunction callback)
	{
		_levelStartCallback = callback;
		_animator.SetTrigger("level_start");
		audioSource.clip = magicStickClip;
		audioSource.Play();
		CallFunctionUtils.CallDelay(this, 1.15f, delegate
		{
			rotateArea.gameObject.SetActive(true);
			// Only the x scale is recorded, and it is restored on all three axes, so a non-uniform
			// area comes back uniform.
			_initDropAreaScale = rotateArea.transform.localScale.x;
			rotateArea.transform.localScale = Vector3.zero;
		});
	}

	public void ShakeScreen()
	{
		StartCoroutine(Singleton<Battle>.Instance.Shake(2));
	}

	public void RotateAreaStart()
	{
		// Relies on the delayed step in LevelStart having run; before that, _initDropAreaScale is
		// still zero or a value from an earlier level.
		iTween.ScaleTo(rotateArea.gameObject, iTween.Hash("scale", Vector3.one * _initDropAreaScale, "time", 0.6f, "easetype", iTween.EaseType.spring));
		CallFunctionUtils.CallDelay(this, 0.5f, _levelStartCallback);
	}

	public void OnStateEnter(AnimatorStateInfo state)
	{
	}

	public void OnStateExit(AnimatorStateInfo state)
	{
	}
}
