/*
 * Base for items attached to grid cells, each defining its own removal and drop.
 */
using UnityEngine;

public abstract class ExtraStuffBehaviour : MonoBehaviour
{
	public abstract void Remove(CallFunctionUtils.CallFunction callback);

	public abstract void Drop(CallFunctionUtils.CallFunction callback);
}
