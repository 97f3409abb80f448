using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Lock marker on the first level that needs more stars; it pulses its light and opens the lock
/// dialog when clicked.
/// </summary>
public class LevelLock : MonoBehaviour
{
    public int levelId;
    public Image lockLight;

    private IEnumerator Start()
    {
        // Each fade takes one second and the wait matches it, so the light pulses out and back
        // every two seconds for the object's lifetime.
        while (true) {
            iTween.FadeTo(lockLight.gameObject, iTween.Hash(
                "alpha", 0,
                "time", 1,
                "easetype", iTween.EaseType.linear));
            yield return new WaitForSeconds(1);
            iTween.FadeTo(lockLight.gameObject, iTween.Hash(
                "alpha", 1,
                "time", 1,
                "easetype", iTween.EaseType.linear));
            yield return new WaitForSeconds(1);
        }
    }

    public void OnClicked()
    {
        var lockView = Singleton<AlertViewManager>.Instance.GetAlertViewByName("LockAlertView") as LockAlertView;
        lockView.lockLevelId = levelId;
        Singleton<AlertViewManager>.Instance.ShowAlertView(lockView);
    }
}
