/*
 * Shown when a level is lost: it displays the level id and keeps the ad triangle visible while
 * open. Retry pushes the enter-level view for the same level, and closing loads the lobby once the
 * hide has completed.
 */
using UnityEngine.UI;
using UnityEngine;

public class LoseAlertView : AnimationAlertView
{
    /// <summary>
    /// 关卡ID文本
    /// </summary>
    public Text levelIdText;
    private void OnEnable()
    {
        levelIdText.text = Singleton<Battle>.Instance.levelId.ToString();
        BusinessManager.ShowAdTriangle();
    }

    private void OnDisable()
    {
        BusinessManager.HideAdTriangle();
    }

    /// <summary>
    /// 重试按钮的点击回调
    /// </summary>
    public void OnRetryButtonClicked()
    {
        EnterLevelAlertView enterLevelView = Singleton<AlertViewManager>.Instance.GetAlertViewByName("EnterLevelAlertView") as EnterLevelAlertView;
        enterLevelView.levelId = Singleton<Battle>.Instance.levelId;
        PushView(enterLevelView);
    }

    public override void OnCloseButtonClicked()
    {
        Singleton<AlertViewManager>.Instance.HideAlertView(this, () =>
        {
            Singleton<Director>.Instance.LoadLobby();
        });
    }
}
