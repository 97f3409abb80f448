/*
 * Base for objects attached to a grid cell: assigning grid resets the local position and scale,
 * and Awake caches the ExtraStuffBehaviour on the same object for subclasses.
 */
using UnityEngine;

public abstract class ExtraStuff : MonoBehaviour
{
	public virtual Grid grid
	{
		get
		{
			return this._grid;
		}
		set
		{
			this._grid = value;
			base.transform.localPosition = Vector3.zero;
			base.transform.localScale = Vector3.one;
		}
	}

	protected virtual void Awake()
	{
		this._behaviour = base.GetComponent<ExtraStuffBehaviour>();
	}

	public abstract void Remove(CallFunctionUtils.CallFunction callback);

	public abstract void Drop(CallFunctionUtils.CallFunction callback);

	private Grid _grid;

	protected ExtraStuffBehaviour _behaviour;
}
