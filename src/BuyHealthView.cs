using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Dialog for refilling lives: shows current/max life, a countdown to the next life while the timer
/// runs, and the buy bars; a full-life view replaces them when the timer is stopped.
/// </summary>
public class BuyHealthView : AnimationAlertView, IUpdateSchedulable
{
    public Text healthText;
    
    public GameObject timeLeftTextsObj;
    public GameObject maxHealthTextObj;
    public Text timeText;

    public List<BuyHealthBar> buyHealthBars;

    public GameObject buyHealthBarsObj;
    public GameObject fullHealthViewObj;
    public GameObject heartObj;

    public GameObject shareBarObj;

    public Text shareRewardHealthText;

    /// <summary>
    /// Cleared while the heart squash animation plays so life-change events don't overwrite the
    /// count before the animation reaches its midpoint.
    /// </summary>
    private bool _refreshWhenChange = true;

    private double _preLifeTime;

    public BuyHealthView()
    {
    }

    public void OnSharedButtonClicked()
    {
        BusinessManager.ShareGame((success) =>
        {
            // The share reward is granted at most once per day; Director.Awake clears the flag on
            // a new calendar day.
            if (success && !Settings.shareRewardToday)
            {
                Settings.shareRewardToday = true;
                LocalUser.Instance.ChangeLife((int)LobbyMeta.shareRewardHealth);
            }
        });
    }

    private void OnEnable()
    {
        _refreshWhenChange = true;
        healthText.text = LocalUser.Instance.life.ToString() + "/" + ((int)LobbyMeta.maxLife).ToString();
        shareRewardHealthText.text = "+" + ((int)LobbyMeta.shareRewardHealth).ToString();
        
        RefreshLifeTimer();
        // Subscribed here and removed in OnDisable so a hidden dialog never receives life events.
        LocalUser.kOnLocalUserLifeChanged += OnLifeChanged;
        
        UpdateManager.ScheduleUpdate(this);
    }

    private void RefreshLifeTimer()
    {
        if (LocalUser.Instance.lifeTimer.running)
        {
            timeLeftTextsObj.SetActive(true);
            maxHealthTextObj.SetActive(false);
            double timeLeft = LocalUser.Instance.lifeTimer.time;
            // Whole seconds split into minutes and seconds, e.g. 125.7 gives 02:05; minutes are
            // not capped at 59.
            int timeLeftSecond = (int)timeLeft % 60;
            int timeLeftMinute = (int)timeLeft / 60;
            timeText.text = string.Format("{0:D2}:{1:D2}", timeLeftMinute, timeLeftSecond);
            
            buyHealthBarsObj.SetActive(true);
            fullHealthViewObj.SetActive(false);

            shareBarObj.SetActive(false);
        }
        else
        {
            timeLeftTextsObj.SetActive(false);
            maxHealthTextObj.SetActive(true);

            buyHealthBarsObj.SetActive(false);
            fullHealthViewObj.SetActive(true);

            shareBarObj.SetActive(false);
        }
    }

    private void OnDisable()
    {
        LocalUser.kOnLocalUserLifeChanged -= OnLifeChanged;
        UpdateManager.UnscheduleUpdate(this);
    }

    private void OnLifeChanged()
    {
        if (_refreshWhenChange)
        {
            healthText.text = LocalUser.Instance.life.ToString() + "/" + ((int)LobbyMeta.maxLife).ToString();
        }
        RefreshLifeTimer();
    }

    public void ScheduledUpdate()
    {
        // Redraws only when the timer value differs from the last one drawn, not on every frame.
        if (LocalUser.Instance.lifeTimer.running && _preLifeTime != LocalUser.Instance.lifeTimer.time)
        {
            _preLifeTime = LocalUser.Instance.lifeTimer.time;
            RefreshLifeTimer();
        }
    }

    public void OnBuyHealth(BuyHealthBar bar, int buyHealthCount)
    {
        // The count text is refreshed inside the second tween's callback, after the squash, then
        // _refreshWhenChange is restored.
        _refreshWhenChange = false;
        iTween.ScaleTo(heartObj, iTween.Hash("scale", new Vector3(1.5f, 0.8f, 1), "time", 0.1f, "easetype", iTween.EaseType.easeInQuad, "oncomplete", (iTween.iTweenCallbackType)((param) => {
            iTween.ScaleTo(heartObj, iTween.Hash("scale", new Vector3(0.8f, 1.5f, 1), "time", 0.1f, "easetype", iTween.EaseType.easeOutQuad, "oncomplete", (iTween.iTweenCallbackType)((param1) => {
                    _refreshWhenChange = true;
                    healthText.text = LocalUser.Instance.life.ToString() + "/" + ((int)LobbyMeta.maxLife).ToString();
                    iTween.ScaleTo(heartObj, iTween.Hash("scale", Vector3.one, "time", 0.5f, "easetype", iTween.EaseType.spring));
                })));
        })));
    }
}
