using UnityEngine;

public delegate void AlertViewCallback();

/// <summary>
/// Base of the alert views. AlertViewManager shows and hides them and runs their enter and exit
/// actions, since the views' own OnEnable and OnDisable are busy filling and clearing them.
/// </summary>
public class AlertViewBehaviour : MonoBehaviour
{
    /// <summary>
    /// What the close buttons call: hides this view.
    /// </summary>
    public virtual void OnCloseButtonClicked()
    {
        Singleton<AlertViewManager>.Instance.HideAlertView(this, null);
    }

    /// <summary>
    /// Shows view in front of this one at once; this one is the current view again once that one
    /// hides.
    /// </summary>
    public void PushView(AlertViewBehaviour view)
    {
        Singleton<AlertViewManager>.Instance.PushAlertView(view);
    }

    internal void Enter()
    {
        RunCustomEnterAction();
    }

    internal void Exit(AlertViewCallback callback)
    {
        RunCustomExitAction(callback);
    }

    /// <summary>
    /// Runs once the view is shown. A plain view appears as it is.
    /// </summary>
    protected virtual void RunCustomEnterAction()
    {
    }

    /// <summary>
    /// Runs when the view is to hide and calls callback when done. A plain view is done at once.
    /// </summary>
    protected virtual void RunCustomExitAction(AlertViewCallback callback)
    {
        if (callback != null)
        {
            callback();
        }
    }
}
