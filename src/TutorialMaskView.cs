/*
 * Tutorial overlay that places a mask object at a world position and shows a text. Clicking the
 * mask runs the optional callback and then closes the view.
 */
using UnityEngine;
using UnityEngine.UI;

public class TutorialMaskView : AlertViewBehaviour
{
    public string contentTextString;
    public Vector3 maskPos;

    public Text contentText;
    public GameObject maskObj;
    public CallFunctionUtils.CallFunction clickCallback;

    void OnEnable()
    {
        // maskPos is a world point converted into this view's local space, with z flattened to 0.
        // It lines up only when maskObj's parent shares that space.
        Vector3 pos = transform.InverseTransformPoint(maskPos);
        pos.z = 0;
        maskObj.transform.localPosition = pos;

        contentText.text = contentTextString;
    }

    public void OnMaskClicked()
    {
        if (clickCallback != null)
        {
            clickCallback();
        }

        OnCloseButtonClicked();
    }

    #region MyClass

    protected override void RunCustomEnterAction()
    {

    }

    protected override void RunCustomExitAction(AlertViewCallback callback)
    {
        // There is no exit animation; the callback runs immediately.
        if (callback != null)
        {
            callback();
        }
    }

    #endregion
}
