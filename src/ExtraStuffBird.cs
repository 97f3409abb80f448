/*
 * Bird that hides its bubble's sprite, takes the bubble's colour, and alternates Zoom and Light
 * animations until destroyed. Removal waits for the behaviour and then destroys the object. In
 * SaveBird levels it also counts toward the level target.
 */
using System;
using System.Collections;
using UnityEngine;

public class ExtraStuffBird : ExtraStuffDropFly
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
			if (this.grid != null && this.grid.bubble != null)
			{
				this.grid.bubble.GetComponent<SpriteRenderer>().enabled = false;
				(this._behaviour as ExtraStuffBirdBehaviour).SetColor(this.grid.bubble.color);
			}
		}
	}

	protected override void Start()
	{
		base.Start();
	}

	protected override IEnumerator RandomActionRepeatly()
	{
		for (;;)
		{
			// Random.value lies in 0 to 1, so each pause lasts 4 to 7 seconds.
			yield return new WaitForSeconds(UnityEngine.Random.value * 3f + 4f);
			(this._behaviour as ExtraStuffBirdBehaviour).Zoom();
			yield return new WaitForSeconds(UnityEngine.Random.value * 3f + 4f);
			(this._behaviour as ExtraStuffBirdBehaviour).Light();
		}
		yield break;
	}

	public override void Remove(CallFunctionUtils.CallFunction callback)
	{
		this._behaviour.Remove(delegate()
		{
			UnityEngine.Object.Destroy(base.gameObject);
			if (callback != null)
			{
				callback();
			}
		});
		// Raised straight away, before the removal animation finishes and the object is destroyed.
		ExtraStuffBird.birdRemoveEvent(this);
		if (Singleton<Battle>.Instance.levelMeta.levelMode == LevelMeta.LevelMode.SaveBird)
		{
			Singleton<Battle>.Instance.AchieveTarget();
		}
	}

	public static ExtraStuffBird.Event birdRemoveEvent;

	public delegate void Event(ExtraStuffBird bird);
}
