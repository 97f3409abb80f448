/*
 * Cloud cover drawn 1.2 times larger than its cell, idling with a randomly chosen animation.
 * Removing and dropping both play the remove animation and destroy the object half a second later.
 * Only removal plays a sound.
 */
using System;
using UnityEngine;

public class ExtraStuffCloud : ExtraStuff
{
	public override Grid grid
	{
		get
		{
			return base.grid;
		}
		set
		{
			base.grid = value;
			base.transform.localPosition = Vector3.zero;
			base.transform.localScale = Vector3.one * 1.2f;
		}
	}

	protected override void Awake()
	{
		base.Awake();
		this._animtor = base.GetComponent<Animator>();
		this._audioSource = base.GetComponent<AudioSource>();
	}

	private void Start()
	{
		// The integer overload excludes the upper bound, so the index is 0 or 1, and the speed
		// ranges from 1 to 1.5.
		this._animtor.SetFloat("idle_index", UnityEngine.Random.Range(0, 2));
		this._animtor.SetFloat("idle_speed", UnityEngine.Random.value * 0.5f + 1f);
	}

	public override void Remove(CallFunctionUtils.CallFunction callback)
	{
		this._audioSource.Play();
		this._animtor.SetTrigger("remove");
		CallFunctionUtils.CallDelay(this, 0.5f, delegate()
		{
			UnityEngine.Object.Destroy(base.gameObject);
			if (callback != null)
			{
				callback();
			}
		});
	}

	public override void Drop(CallFunctionUtils.CallFunction callback)
	{
		this._animtor.SetTrigger("remove");
		CallFunctionUtils.CallDelay(this, 0.5f, delegate()
		{
			UnityEngine.Object.Destroy(base.gameObject);
			if (callback != null)
			{
				callback();
			}
		});
	}

	private AudioSource _audioSource;

	private Animator _animtor;
}
