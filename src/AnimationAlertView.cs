using UnityEngine;

/// <summary>
/// An alert view that pops up from small to full size and shrinks away again before it hides.
/// </summary>
public class AnimationAlertView : AlertViewBehaviour
{
    private const float kSmallScale = 0.1f;
    private const float kAnimationTime = 0.2f;

    protected override void RunCustomEnterAction()
    {
        iTween.Stop(gameObject);
        transform.localScale = Vector3.one * kSmallScale;
        iTween.ScaleTo(gameObject, iTween.Hash(
            "scale", Vector3.one,
            "time", kAnimationTime,
            "easetype", iTween.EaseType.easeOutBack));
    }

    protected override void RunCustomExitAction(AlertViewCallback callback)
    {
        iTween.Stop(gameObject);
        iTween.ScaleTo(gameObject, iTween.Hash(
            "scale", Vector3.one * kSmallScale,
            "time", kAnimationTime,
            "easetype", iTween.EaseType.easeInBack,
            "oncomplete", (iTween.iTweenCallbackType)((object param) =>
            {
                // Back to full size, as laid out, while hidden.
                transform.localScale = Vector3.one;
                if (callback != null)
                {
                    callback();
                }
            })));
    }
}
