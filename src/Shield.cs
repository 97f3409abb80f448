/*
 * Runs the shield that drops the bubbles reaching it. Other code queues grids with AddWillDropGrid
 * and AddWillRelatedDropGrid. On the next UpdateManager update, while the shield is enabled, the
 * whole batch drops together with one sound and one flash of collisionSprite. Start separately
 * pulses the shield's own alpha forever.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Shield : MonoBehaviour, IUpdateSchedulable, IBaseSchedulable
{
	private SpriteRenderer _sp;

	public SpriteRenderer collisionSprite;

	private AudioSource _audioSource;

	private List<Grid> _willDropGrids = new List<Grid>();

	/// <summary>
	/// Grids to drop along with a queued grid, keyed by that grid; an entry stays until its key
	/// grid is itself queued and dropped.
	/// </summary>
	private Dictionary<Grid, List<Grid>> _willRelatedDropGrids = new Dictionary<Grid, List<Grid>>();

	private void Awake()
	{
		_audioSource = GetComponent<AudioSource>();
		_sp = GetComponent<SpriteRenderer>();
	}

	private IEnumerator Start()
	{
		Color color = _sp.color;
		color.a = 0f;
		_sp.color = color;
		// Fades in from transparent over 3 s and waits 4 s (3 s of fade plus 1 s of hold). It then
		// loops between 0.3 and full alpha on the same 4 s rhythm.
		iTween.FadeTo(base.gameObject, iTween.Hash("alpha", 1, "time", 3, "easetype", iTween.EaseType.easeInOutQuad, "includechildren", false));
		yield return new WaitForSeconds(4f);
		while (true)
		{
			iTween.FadeTo(base.gameObject, iTween.Hash("alpha", 0.3f, "time", 3, "easetype", iTween.EaseType.easeInOutQuad, "includechildren", false));
			yield return new WaitForSeconds(4f);
			iTween.FadeTo(base.gameObject, iTween.Hash("alpha", 1, "time", 3, "easetype", iTween.EaseType.easeInOutQuad, "includechildren", false));
			yield return new WaitForSeconds(4f);
		}
	}

	public void ScheduledUpdate()
	{
		DropAllWillDropGrids();
	}

	private void OnEnable()
	{
		UpdateManager.ScheduleUpdate(this);
	}

	private void OnDisable()
	{
		UpdateManager.UnscheduleUpdate(this);
	}

	public void AddWillDropGrid(Grid willDropGrid)
	{
		// Duplicates are not filtered, so a grid queued twice is dropped twice.
		_willDropGrids.Add(willDropGrid);
	}

	public void AddWillRelatedDropGrid(Grid willDropGrid, Grid relatedGrid)
	{
		List<Grid> relatedGrids = null;
		if (!_willRelatedDropGrids.ContainsKey(willDropGrid))
		{
			relatedGrids = new List<Grid>();
			_willRelatedDropGrids.Add(willDropGrid, relatedGrids);
		}
		else
		{
			relatedGrids = _willRelatedDropGrids[willDropGrid];
		}
		relatedGrids.Add(relatedGrid);
	}

	private void DropAllWillDropGrids()
	{
		if (_willDropGrids.Count == 0)
		{
			return;
		}
		_audioSource.Play();
		// Stopping the running fade lets a new flash restart at full alpha instead of competing
		// with a half-finished one.
		iTween.Stop(collisionSprite.gameObject);
		Color color = collisionSprite.color;
		color.a = 1f;
		collisionSprite.color = color;
		iTween.FadeTo(collisionSprite.gameObject, iTween.Hash("alpha", 0, "time", 0.2f, "easetype", iTween.EaseType.linear, "includechildren", false));
		// Sorting with BubbleBox.GridComparer.defaultComparer fixes the order in which the batch
		// drops.
		_willDropGrids.Sort(BubbleBox.GridComparer.defaultComparer);
		foreach (Grid willDropGrid in _willDropGrids)
		{
			Dictionary<Vector2, Grid> grids = Singleton<Battle>.Instance.bubbleBox.grids;
			// Only the queued grid is removed from bubbleBox.grids here; its related grids are
			// dropped without being removed.
			if (grids.ContainsKey(willDropGrid.logicPos))
			{
				grids.Remove(willDropGrid.logicPos);
			}
			willDropGrid.Drop(null);
			if (_willRelatedDropGrids.ContainsKey(willDropGrid))
			{
				List<Grid> relatedGrids = _willRelatedDropGrids[willDropGrid];
				foreach (Grid relatedGrid in relatedGrids)
				{
					relatedGrid.Drop(null);
				}
				// Each related list is cleared and its key removed after use, so a later batch
				// starts empty.
				relatedGrids.Clear();
				_willRelatedDropGrids.Remove(willDropGrid);
			}
		}
		_willDropGrids.Clear();
	}
}
