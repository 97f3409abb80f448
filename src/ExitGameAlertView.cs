/*
 * Confirm dialog whose button quits the application.
 */
using UnityEngine;

public class ExitGameAlertView : AnimationAlertView
{
    public void OnGemButtonClicked()
    {
        Application.Quit();
    }

}
