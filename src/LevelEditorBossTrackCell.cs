/*
 * One row in the boss track list. It shows a track's head position and its pose count less one,
 * and it reports selection and removal to the map editor.
 */
using UnityEngine;
using UnityEngine.UI;


public class LevelEditorBossTrackCell : MonoBehaviour
{
	public BossReliveTrack track;

	public Text headPostext;
	public Text posCountText;
	public Toggle selectToggle;

	// Use this for initialization
	void Start ()
	{
		Refresh ();
	}

	public void Refresh ()
	{
		headPostext.text = track.headPos.ToString ();
		// The count shown leaves out one entry: a track with 4 poses shows 3.
		posCountText.text = (track.trackPoses.Count - 1).ToString ();
	}

	public bool IsSelected ()
	{
		return selectToggle.isOn;
	}

	public void OnSelectToggleValueChanged (bool value)
	{
		if (value) {
			Singleton<LevelEditor>.Instance.mapEditor.OnBossTrackSelected (track);
		}
	}

	public void OnRemoveButtonClicked ()
	{
		// The map editor is told before the row destroys itself.
		Singleton<LevelEditor>.Instance.mapEditor.OnBossTrackRemoved (track);
		Destroy (gameObject);
	}
}
