/*
 * Shows tutorial number tutorialId. On enable it instantiates that tutorial's prefab into a
 * container and sets the localized text; on disable it destroys the instance, so each enable
 * starts with a fresh one.
 */
using UnityEngine;
using UnityEngine.UI;

public class TutorialView : AlertViewBehaviour
{
    public int tutorialId;

    public Text tutorialText;
    public Transform tutorialObjContainer;
    private GameObject _tutorialObj;

    void OnEnable()
    {
        _tutorialObj = Instantiate(DynamicResourceManager.GetPrefab("Tutorial" + tutorialId));
        // SetParent keeps the world position by default, which changes the local values, so saving
        // and restoring them keeps the prefab's own local layout inside the container. For
        // tutorialId 3 the prefab is Tutorial3 and the text key is tutorial_3.
        Vector3 localPosition = _tutorialObj.transform.localPosition;
        Vector3 localScale = _tutorialObj.transform.localScale;
        _tutorialObj.transform.SetParent(tutorialObjContainer);
        _tutorialObj.transform.localPosition = localPosition;
        _tutorialObj.transform.localScale = localScale;

        tutorialText.text = TextManager.GetLocalizedText("tutorial_" + tutorialId);
    }

    void OnDisable()
    {
        if (_tutorialObj != null)
        {
            Destroy(_tutorialObj);
            _tutorialObj = null;
        }
    }
}
