/*
 * When pasted, the bubble joins the ActiveBubble layer, centres itself on the grid, and is made
 * kinematic with no gravity.
 */
using UnityEngine;


public class LevelEditorBubble : Bubble
{
	public override void OnPasted (Grid tGrid)
	{		
		gameObject.layer = LayerMask.NameToLayer ("ActiveBubble");
		grid = tGrid;
		transform.SetParent (grid.transform);
		transform.localPosition = Vector2.zero;

		_r2d.isKinematic = true;
		_r2d.gravityScale = 0;

	}
}
