/*
 * Spider web over a cell, with one strand object per neighbour direction. Refresh runs at Start
 * and on each new battle round, fading strands in or out to match which neighbours hold bubbles.
 * The map tracks the strands that are shown, and hiding the last one asks the grid to remove the
 * web. Drop leaves the web in place.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ExtraStuffSpiderNet : ExtraStuff
{
	/// <summary>
	/// Keys are the neighbour indices 0 to 5 of shown strands. The count of this map, not
	/// aroundNetObjs, decides when the web goes.
	/// </summary>
	public Dictionary<int, GameObject> aroundNetObjMap { get; private set; }

	public override void Remove(CallFunctionUtils.CallFunction callback)
	{
		iTween.FadeTo(base.gameObject, iTween.Hash(new object[]
		{
			"alpha",
			0,
			"time",
			0.5f,
			"oncomplete",
			new iTween.iTweenCallbackType(delegate(object param)
			{
				if (callback != null)
				{
					callback();
				}
				UnityEngine.Object.Destroy(base.gameObject);
			})
		}));
	}

	public override void Drop(CallFunctionUtils.CallFunction callback)
	{
	}

	protected override void Awake()
	{
		base.Awake();
		this.aroundNetObjMap = new Dictionary<int, GameObject>();
		this._audioSource = base.GetComponent<AudioSource>();
		// Subscribed here and unsubscribed in OnDestroy, so a destroyed web gets no round events.
		Battle.kBattleNewRoundEvent += this.OnNewRound;
	}

	private void OnDestroy()
	{
		Battle.kBattleNewRoundEvent -= this.OnNewRound;
	}

	private void OnNewRound()
	{
		this.Refresh();
	}

	/// <summary>
	/// Shows a web strand for each of the six neighbours holding a bubble and hides the rest. The
	/// rest are hidden after the loop, so the web only removes itself when no neighbour holds one.
	/// </summary>
	public void Refresh()
	{
		List<int> emptied = new List<int>();
		for (int i = 0; i < 6; i++)
		{
			Grid aroundGrid = this.grid.GetAroundGrid(i);
			if (aroundGrid != null && aroundGrid.bubble != null)
			{
				this.AddAroundNet(i);
			}
			else
			{
				emptied.Add(i);
			}
		}
		emptied.ForEach(this.RemoveAroundNet);
	}

	private void Start()
	{
		this.Refresh();
	}

	public void AddAroundNet(int index)
	{
		if (this.aroundNetObjs[index].activeSelf)
		{
			return;
		}
		this._audioSource.Play();
		this.aroundNetObjs[index].SetActive(true);
		iTween.FadeTo(this.aroundNetObjs[index], iTween.Hash(new object[]
		{
			"alpha",
			1,
			"time",
			0.5f
		}));
		if (!this.aroundNetObjMap.ContainsKey(index))
		{
			this.aroundNetObjMap.Add(index, this.aroundNetObjs[index]);
		}
	}

	public void RemoveAroundNet(int index)
	{
		// Returns before the count check, so removal of the web is triggered only by hiding a
		// strand that was active.
		if (!this.aroundNetObjs[index].activeSelf)
		{
			return;
		}
		this._audioSource.Play();
		iTween.FadeTo(this.aroundNetObjs[index], iTween.Hash(new object[]
		{
			"alpha",
			0,
			"time",
			0.5f,
			"oncomplete",
			new iTween.iTweenCallbackType(delegate(object param)
			{
				// activeSelf stays true until the fade ends, so a second call during the fade
				// returns early.
				this.aroundNetObjs[index].SetActive(false);
			})
		}));
		if (this.aroundNetObjMap.ContainsKey(index))
		{
			this.aroundNetObjMap.Remove(index);
		}
		if (this.aroundNetObjMap.Count == 0)
		{
			this.grid.RemoveExtraStuff(LevelMeta.BubbleType.SpiderNet, null);
		}
	}

	private AudioSource _audioSource;

	/// <summary>
	/// Refresh indexes 0 to 5, so the list needs at least six entries in GetAroundGrid's order.
	/// </summary>
	public List<GameObject> aroundNetObjs;
}
