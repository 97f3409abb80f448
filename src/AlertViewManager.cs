using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Shows the alert views, its own (inactive) children found by GameObject name, one at a time. A
/// view shown while another is up waits in the list behind it; hiding the current view runs its
/// exit action, deactivates it, calls back and then shows the next. A pushed view comes in front
/// at once, and the one beneath it is current again when it hides. Loading a scene in place of
/// the others drops every view, shown or waiting.
/// </summary>
public class AlertViewManager : Singleton<AlertViewManager>
{
    /// <summary>
    /// Raised when the last view of the list has hidden.
    /// </summary>
    public static CallFunctionUtils.CallFunction kOnAlertViewListFinished;

    // Index 0 is the current view.
    private List<AlertViewBehaviour> _views = new List<AlertViewBehaviour>();
    private List<AlertViewBehaviour> _exitingViews = new List<AlertViewBehaviour>();

    protected override void Awake()
    {
        base.Awake();
        SceneManager.sceneLoaded += OnSceneLoaded;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        SceneManager.sceneLoaded -= OnSceneLoaded;
    }

    public AlertViewBehaviour GetAlertViewByName(string name)
    {
        foreach (AlertViewBehaviour view in GetComponentsInChildren<AlertViewBehaviour>(true))
        {
            if (view.gameObject.name == name)
            {
                return view;
            }
        }
        return null;
    }

    /// <summary>
    /// The view in front, still while it exits; null when none is shown.
    /// </summary>
    public AlertViewBehaviour GetCurrentAlertView()
    {
        return _views.Count > 0 ? _views[0] : null;
    }

    public void ShowAlertView(string name)
    {
        ShowAlertView(GetAlertViewByName(name));
    }

    public void ShowAlertView(AlertViewBehaviour view)
    {
        _views.Add(view);
        if (_views.Count == 1)
        {
            Present(view);
        }
    }

    internal void PushAlertView(AlertViewBehaviour view)
    {
        _views.Insert(0, view);
        Present(view);
    }

    public void HideAlertView(string name, AlertViewCallback callback = null)
    {
        HideAlertView(GetAlertViewByName(name), callback);
    }

    public void HideAlertView(AlertViewBehaviour view, AlertViewCallback callback)
    {
        if (_exitingViews.Contains(view))
        {
            return;
        }
        // A view still waiting in the list has nothing to animate.
        if (!view.gameObject.activeSelf)
        {
            _views.Remove(view);
            if (callback != null)
            {
                callback();
            }
            return;
        }
        _exitingViews.Add(view);
        view.Exit(() =>
        {
            // False when a scene load dropped the view meanwhile.
            if (!_exitingViews.Remove(view))
            {
                return;
            }
            view.gameObject.SetActive(false);
            _views.Remove(view);
            if (callback != null)
            {
                callback();
            }
            if (_views.Count == 0)
            {
                if (kOnAlertViewListFinished != null)
                {
                    kOnAlertViewListFinished();
                }
            }
            else if (!_views[0].gameObject.activeSelf)
            {
                Present(_views[0]);
            }
        });
    }

    private void Present(AlertViewBehaviour view)
    {
        view.gameObject.SetActive(true);
        view.transform.SetAsLastSibling();
        view.Enter();
    }

    private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        if (mode != LoadSceneMode.Single)
        {
            return;
        }
        foreach (AlertViewBehaviour view in _views)
        {
            view.gameObject.SetActive(false);
        }
        _views.Clear();
        _exitingViews.Clear();
    }
}
