/*
 * Edits one grid's bubble layers as rows cloned from a template cell under bubbleViewContent.
 * SetBubbles rebuilds the rows from LevelMeta data. GetBubbles reads them back and rejects the
 * result unless exactly one layer is a bottom bubble.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class LevelEditorBubbleView : MonoBehaviour
{
	public RectTransform bubbleViewContent;
	public LevelEditorBubbleCell bubbleCellTemplate;

	public void OnAddBubbleButtonClicked ()
	{
		GameObject bubbleCell = GameObject.Instantiate (bubbleCellTemplate.gameObject, bubbleViewContent);
		bubbleCell.SetActive (true);
	}

	public List<LevelMeta.Grid.Bubble> GetBubbles ()
	{
		List<LevelMeta.Grid.Bubble> bubbles = new List<LevelMeta.Grid.Bubble> ();
		// This reads every cell under this object, and the template is skipped explicitly below.
		LevelEditorBubbleCell[] bubbleCells = GetComponentsInChildren<LevelEditorBubbleCell> ();
		int bottomBubbleCount = 0;
		foreach (LevelEditorBubbleCell cell in bubbleCells) {
			if (cell == bubbleCellTemplate) {
				continue;
			}
			
			LevelMeta.Grid.Bubble bubble = new LevelMeta.Grid.Bubble ();
			bubble.type = cell.GetSelectionBubbleType ();
			// Normal and special types count as bottom layers. One Normal plus one other type
			// passes, while two Normal layers, or none, fail.
			if (Grid.IsSpecialBubbleType (bubble.type) || bubble.type == LevelMeta.BubbleType.Normal) {
				bottomBubbleCount++;
			}
			// Direction and colour are stored for every layer, whatever its type.
			bubble.rocketDirection = cell.GetSelectionRocketDirection ();
			bubble.color = cell.GetSelectionColor ();
			bubbles.Add (bubble);
		}
		// The alert is shown here and null is returned, so callers must handle null as a failed
		// check.
		if (bottomBubbleCount != 1) {
			Singleton<LevelEditor>.Instance.ShowErrorAlert ("一个球必须有且只有一个底层泡泡");
			return null;
		}
		return bubbles;
	}

	public void SetBubbles (List<LevelMeta.Grid.Bubble> bubbles)
	{
		// A null list leaves the rows unchanged, while an empty list removes every row except the
		// template.
		if (bubbles == null) {
			return;
		}
		// Clear old bubbles

		for (int i = 0; i < bubbleViewContent.childCount; ++i) {
			GameObject childGo = bubbleViewContent.GetChild (i).gameObject;
			if (childGo == bubbleCellTemplate.gameObject) {
				continue;
			}
			// Destroy takes effect at the end of the frame, so childCount and the indices stay
			// stable during this loop.
			Destroy (childGo);
		}

		// Set new bubbles
		foreach (LevelMeta.Grid.Bubble bubble in bubbles) {
			GameObject bubbleCell = GameObject.Instantiate (bubbleCellTemplate.gameObject, bubbleViewContent);
			bubbleCell.SetActive (true);

			LevelEditorBubbleCell cell = bubbleCell.GetComponent<LevelEditorBubbleCell> ();
			cell.SetSelectionBubbleType (bubble.type);
			cell.SetSelectionColor (bubble.color);
			cell.SetSelectionRocktDirction (bubble.rocketDirection);
		}
	}
}
