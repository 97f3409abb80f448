/*
 * On confirm, loads the lobby, calls BusinessManager.ReviewPort and then closes this view.
 */
using UnityEngine;

public class ExitBattleAlertView : AnimationAlertView
{
    public void OnGemButtonClicked()
    {
        Singleton<Director>.Instance.LoadLobby();
        BusinessManager.ReviewPort();
        OnCloseButtonClicked();
    }
}
