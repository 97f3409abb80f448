/*
 * A removable row of level-editor fields; its remove button destroys the row's whole GameObject.
 */
using UnityEngine;
using UnityEngine.UI;

public class BossTrackRateCell : MonoBehaviour
{
    public InputField idField;
    public LevelEditorBubbleView bubbleView;
    public InputField randomRateInputField;

    public void OnRemoveButtonClicked()
    {
        Destroy(gameObject);
    }
}
