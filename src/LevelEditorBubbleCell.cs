/*
 * One editable layer of a bubble, set through three dropdowns whose option texts begin with an
 * integer id and a full-width colon. The getters parse that id back into enum or int values. The
 * setters choose an option by id through LevelInfoEditor.GetIndexFromDropDownById. Changing the
 * type shows the colour dropdown only for Normal and the rocket direction dropdown only for
 * Rocket.
 */
using UnityEngine;
using UnityEngine.UI;

public class LevelEditorBubbleCell : MonoBehaviour
{
	public Dropdown bubbleDropDown;
	public Dropdown normalColorDropDown;
	public Dropdown rocketDirectionDropDown;

	public void OnRemoveButtonClicked ()
	{
		Destroy (gameObject);
	}

	public void OnBubbleDropDownValueChanged (int value)
	{
		string selectionStr = bubbleDropDown.options [value].text;
		// An option "3：…" yields 3. Text with no full-width colon makes Substring throw, and a
		// non-numeric prefix makes int.Parse throw.
		int bubbleType = int.Parse (selectionStr.Substring (0, selectionStr.IndexOf ('：')));
		normalColorDropDown.gameObject.SetActive (bubbleType == (int)LevelMeta.BubbleType.Normal);
		rocketDirectionDropDown.gameObject.SetActive (bubbleType == (int)LevelMeta.BubbleType.Rocket);
	}

	public void SetSelectionBubbleType (LevelMeta.BubbleType bubbleType)
	{
		bubbleDropDown.value = LevelInfoEditor.GetIndexFromDropDownById ((int)bubbleType, bubbleDropDown);
	}

	public void SetSelectionColor (LevelMeta.BubbleColor color)
	{
		normalColorDropDown.value = LevelInfoEditor.GetIndexFromDropDownById ((int)color, normalColorDropDown);
	}

	public void SetSelectionRocktDirction (int direction)
	{
		// Direction is matched as a raw int, with no enum.
		rocketDirectionDropDown.value = LevelInfoEditor.GetIndexFromDropDownById (direction, rocketDirectionDropDown);
	}

	public LevelMeta.BubbleType GetSelectionBubbleType ()
	{		
		string selectionStr = bubbleDropDown.options [bubbleDropDown.value].text;
		int result = int.Parse (selectionStr.Substring (0, selectionStr.IndexOf ('：')));
		return (LevelMeta.BubbleType)result;
	}

	/// <summary>
	/// Colour and direction are read even while their dropdowns are hidden, so they return whatever
	/// option is currently selected.
	/// </summary>
	public LevelMeta.BubbleColor GetSelectionColor ()
	{
		string selectionStr = normalColorDropDown.options [normalColorDropDown.value].text;
		int result = int.Parse (selectionStr.Substring (0, selectionStr.IndexOf ('：')));
		return (LevelMeta.BubbleColor)result;
	}

	public int GetSelectionRocketDirection ()
	{
		string selectionStr = rocketDirectionDropDown.options [rocketDirectionDropDown.value].text;
		int result = int.Parse (selectionStr.Substring (0, selectionStr.IndexOf ('：')));
		return result;
	}
}
