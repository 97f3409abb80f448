/*
 * Offers to continue a lost level, either by paying gems or for free while Battle.hasFreeRevived
 * is false. The free button follows video-ad availability through BusinessManager events
 * subscribed while the view is open. Either way the view hides first, and Battle.Revive runs in
 * the hide callback with a flag saying whether the revive was free. Closing without reviving shows
 * the lose view.
 */
using UnityEngine;
using UnityEngine.UI;

public class ReviveAlertView : AnimationAlertView
{
    /// <summary>
    /// 提示文本
    /// </summary>
    public Text descriptionText;
    /// <summary>
    /// 复活所需钻石花费文本
    /// </summary>
    public Text gemCostText;

    /// <summary>
    /// 复活增加的回合数文本
    /// </summary>
    public Text addMoveCountText;

    /// <summary>
    /// 免费复活按钮
    /// </summary>
    public Button freeButton;

    private void OnEnable()
    {
        // The description text is chosen by level mode and formatted with the remaining target
        // count.
        descriptionText.text = string.Format(TextManager.GetLocalizedText("ui_review_view_description_" + (int)Singleton<Battle>.Instance.levelMeta.levelMode),
            Singleton<Battle>.Instance.remaindTargetCount);
        gemCostText.text = ((int)ProductMeta.reviveProduct.gemCost).ToString();
        addMoveCountText.text = "+" + (int)ProductMeta.reviveProduct.moveAdd;
        // The free button is enabled only if no free revive has been used and either a video ad is
        // available or ifshowvideo is set.
        freeButton.interactable = !Singleton<Battle>.Instance.hasFreeRevived && BusinessManager.IsVideoAdAvailable();
        freeButton.interactable |= !Singleton<Battle>.Instance.hasFreeRevived && BusinessManager.ifshowvideo;
        BusinessManager.kOnVideoAdAvailable += OnVideoAdAvailable;
        BusinessManager.kOnVideoAdFinished += OnVideoAdFinished;
    }

    private void OnDisable()
    {
        BusinessManager.kOnVideoAdAvailable -= OnVideoAdAvailable;
        BusinessManager.kOnVideoAdFinished -= OnVideoAdFinished;
    }

    /// <summary>
    /// 钻石复活的按钮回调
    /// </summary>
    public void OnGemButtonClicked()
    {
        // ChangeGem reports whether the gems were spent; the revive happens only then.
        if (LocalUser.Instance.ChangeGem(-(int)ProductMeta.reviveProduct.gemCost))
        {
            DoRevive(false);
            //统计
            System.Collections.Generic.Dictionary<string, string> _params = new System.Collections.Generic.Dictionary<string, string>();
            _params.Add("level_id", Singleton<Battle>.Instance.levelId.ToString());
        }
    }

    /// <summary>
    /// 免费复活按钮的回调
    /// </summary>
    public void OnFreeButtonClicked()
    {
    }

    private void DoRevive(bool isFreeRevive) {
        Singleton<AlertViewManager>.Instance.HideAlertView(this, () =>
        {
            Singleton<Battle>.Instance.Revive(isFreeRevive);
        });
    }

    private void OnVideoAdAvailable(bool isAvailable)
    {
        // Later availability changes recompute the button from hasFreeRevived and the ad flag
        // alone.
        freeButton.interactable = !Singleton<Battle>.Instance.hasFreeRevived && isAvailable;
    }

    private void OnVideoAdFinished(bool isComplete)
    {
        // Only a completed ad grants the free revive.
        if (isComplete)
        {
            DoRevive(true);
            //统计
            System.Collections.Generic.Dictionary<string, string> _params = new System.Collections.Generic.Dictionary<string, string>();
            _params.Add("level_id", Singleton<Battle>.Instance.levelId.ToString());
        }
    }

    public override void OnCloseButtonClicked()
    {
        // After the base close the lose view is shown, so declining the revive leads to the loss
        // screen.
        base.OnCloseButtonClicked();
        Singleton<AlertViewManager>.Instance.ShowAlertView("LoseAlertView");
    }
}
