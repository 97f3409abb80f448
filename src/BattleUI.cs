/*
 * Drives the battle screen's heads-up display. While enabled, it listens to static Battle, bird
 * and item-count events and redraws the target, score bar, star toggles and remaining-move text
 * from the Battle singleton. Item buttons route through OnMagicItemButtonClicked, which either
 * asks the shooter to create an item or opens the buy view. Creating an item swaps the item panel
 * for a cancel button, and the cancel handler or OnNewRound swaps them back. Score gains spawn
 * pooled floating numbers and, when the star count changes, a star that flies to its toggle;
 * removed birds send a feather to the target icon, which refreshes the target on arrival.
 */
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine;

public class BattleUI : Singleton<BattleUI>
{


    /// <summary>
    /// 点击了某一个道具
    /// </summary>
    /// <param name="type"></param>
    public void OnMagicItemButtonClicked(SubMagicItem.Type type)
    {
        // Item use is ignored once the battle has any result other than Processing, so no item can
        // be created after the game ends.
        if (Singleton<Battle>.Instance.gameOverResult != Battle.GameOverResultType.Processing)
        {
            return;
        }
        // Outside the scene named BattleScene the item is created with no count or unlock check;
        // inside it, use needs stock or the level that unlocks the item.
        if (SceneManager.GetActiveScene().name != "BattleScene")
        {
            // A null return means nothing was created, so the panel is left as it is; the callback
            // passed here is what later makes the cancel button interactable.
            if (Singleton<Battle>.Instance.shooter.CreateMagicItem(type, () =>
            {
                magicItemCancelButtonObj.GetComponent<Button>().interactable = true;
            }) == null)
            {
                return;
            }
            // The cancel button replaces the item panel but starts non-interactable, so it cannot
            // be pressed until the shooter's callback fires.
            magicItemCancelButtonObj.SetActive(true);
            magicItemButtonsPanelObj.SetActive(false);
            magicItemCancelButtonObj.GetComponent<Button>().interactable = false;
        }
        else
        {
            string magicItemMetaId = SubMagicItem.GetItemMetaIdByType(type);

            int magicItemUnlockLevelId = (int)ItemMeta.items[magicItemMetaId].unlockLevel;

            int magicItemCount = SubMagicItem.GetMagicItemCount(type);
            // The unlock level doubles as the item's free level: with unlockLevel 12 and levelId
            // 12 the item is usable even with a count of zero.
            if (magicItemCount > 0 || Singleton<Battle>.Instance.levelId == magicItemUnlockLevelId)
            {
                if (Singleton<Battle>.Instance.shooter.CreateMagicItem(type, () =>
                {
                    magicItemCancelButtonObj.GetComponent<Button>().interactable = true;
                }) == null)
                {
                    return;
                }
                magicItemCancelButtonObj.SetActive(true);
                magicItemButtonsPanelObj.SetActive(false);
                magicItemCancelButtonObj.GetComponent<Button>().interactable = false;
            }
            else
            {
                // With no stock and not on the free level, the buy view opens. defaultItemType is
                // set before showing it, because BuyMagicItemView.OnEnable reads it to choose
                // which card starts selected.
                BuyMagicItemView buyMagicItemView = Singleton<AlertViewManager>.Instance.GetAlertViewByName("BuyMagicItemView") as BuyMagicItemView;
                buyMagicItemView.defaultItemType = type;
                Singleton<AlertViewManager>.Instance.ShowAlertView(buyMagicItemView);
            }
        }
    }

    /// <summary>
    /// 道具取消按钮的回调
    /// </summary>
    public void OnMagicItemCancelButtonClicked()
    {
        // Reverses the swap made when an item was created and has the shooter destroy the pending
        // item.
        magicItemCancelButtonObj.SetActive(false);
        magicItemButtonsPanelObj.SetActive(true);
        Singleton<Battle>.Instance.shooter.DestroyMagicItem();
    }

    public void OnBugReportButtonClicked()
    {
        // Both debug handlers do nothing in non-debug builds, where Awake also hides the
        // more-round button.
        if (Debug.isDebugBuild)
        {
            Singleton<ReplayManager>.Instance.SaveReplayAndReportBug();
        }
    }

    public void OnMoreRoundButtonClicked()
    {
        if (Debug.isDebugBuild)
        {
            Singleton<Battle>.Instance.moreRoundButtonClickCount++;
            Singleton<Battle>.Instance.ChangeRemaindBubble(5);
        }
    }

    public void OnSettingButtonClicked()
    {
        // Settings open only inside the scene named BattleScene.
        if (SceneManager.GetActiveScene().name != "BattleScene")
        {
            return;
        }
        Singleton<AlertViewManager>.Instance.ShowAlertView("SettingView");
    }


    #region Refresh Text, Score, Move Count

    // 目标文本
    public Text targetText;

    // 积分文本
    public Text scoreText;

    // 剩余回合数文本
    public Text remaindRoundText;

    //分数进度条
    public Image scoreProgressBar;

    //目标图标
    public Image targetImage;

    //星星
    public Toggle[] starToggles;

    //当前等级文本
    public Text levelText;

    /// <summary>
    /// The bug-report button is hidden in every build, and the more-round button only in non-debug
    /// builds; base.Awake runs between the two.
    /// </summary>
    protected override void Awake()
    {
        bugReportButton.gameObject.SetActive(false);
        base.Awake();
        if (!Debug.isDebugBuild)
        {
            moreRoundButton.gameObject.SetActive(false);
        }
    }

    public GameObject magicItemButtonsPanelObj;
    public GameObject magicItemCancelButtonObj;
    public GameObject buyMagicItemUIObj;
    public GameObject topBar;
    #endregion
    #region Boss Battle

    public GameObject topBarBoss;
    public Image bossLifeProgressBar1;
    public Image bossLifeProgressBar2;
    public void RunBlackPanelFade(float delay1 = 0, float delay2 = 0)
    {
        // Fades the black panel to half alpha over 0.1 s after delay1, then on completion back to
        // zero over 0.1 s after delay2. For example, delay1 0 and delay2 0.3 gives a quick dim
        // held for 0.3 s.
        iTween.FadeTo(blackPanel.gameObject, iTween.Hash(
            "alpha", 0.5,
            "time", 0.1f,
            "oncomplete", new iTween.iTweenCallbackType(
            delegate (object param)
            {
                iTween.FadeTo(blackPanel.gameObject, iTween.Hash(
            "alpha", 0,
            "time", 0.1f,
            "delay", delay2));
            }), "delay", delay1
            ));
    }

    public void RunUIFadeOut()
    {
        // Dims canvas1 to 0.3 alpha over 0.2 s; RunUIFadeIn brings it back to full alpha over the
        // same time.
        iTween.FadeTo(canvas1.gameObject, iTween.Hash(
            "alpha", 0.3,
            "time", 0.2f));
    }

    public void RunUIFadeIn()
    {
        iTween.FadeTo(canvas1.gameObject, iTween.Hash(
            "alpha", 1,
            "time", 0.2f));
    }
    #endregion
    #region Bird

    /// <summary>
    /// Feather sprites are indexed by bubble color value minus one, so the first entry belongs to
    /// color 1.
    /// </summary>
    [SerializeField]
    List<Sprite> _featherSprites;

    #endregion
    #region Event

    public Image blackPanel;
    public Canvas canvas1;
    public Canvas canvas4;
    public Button moreRoundButton;
    public Button bugReportButton;
    #endregion


    #region Score Text and effect

    public GameObjectPool scoreTextPool;
    /// <summary>
    /// Star count seen at the last score change; it starts at 0 so that the first star earned
    /// triggers its animation.
    /// </summary>
    private int _preStar = 0;

    #endregion

    private void OnEnable()
    {
        // These are static events, so each subscription is paired with a removal in OnDisable;
        // otherwise a disabled or destroyed BattleUI would still receive calls.
        Battle.kBattleScoreChangeEvent += OnScoreChanged;
        Battle.kBattleTargetChangeEvent += OnTargetChanged;
        Battle.kBattleNewRoundEvent += OnNewRound;
        ExtraStuffBird.birdRemoveEvent += OnBirdRemoved;
        LocalUser.kOnLocalUserItemCountChanged += OnItemCountChanged;
        Battle.kRemaindBubblesChangeEvent += OnRemaindBubblesChange;
    }

    private void OnDisable()
    {
        Battle.kBattleScoreChangeEvent -= OnScoreChanged;
        Battle.kBattleTargetChangeEvent -= OnTargetChanged;
        Battle.kBattleNewRoundEvent -= OnNewRound;
        ExtraStuffBird.birdRemoveEvent -= OnBirdRemoved;
        LocalUser.kOnLocalUserItemCountChanged -= OnItemCountChanged;
        Battle.kRemaindBubblesChangeEvent -= OnRemaindBubblesChange;
    }

    private void OnItemCountChanged()
    {
        // While an item is pending, any change to item counts turns the cancel button
        // non-interactable again.
        if (magicItemCancelButtonObj.activeSelf)
        {
            magicItemCancelButtonObj.GetComponent<Button>().interactable = false;
        }
    }

    void Start()
    {
        // Boss levels show the boss top bar with its life bars. Other modes show the normal bar
        // with a target icon named "TargetIcon" followed by the level mode's integer value.
        if (Singleton<Battle>.Instance.levelMeta.levelMode == LevelMeta.LevelMode.Boss)
        {
            topBarBoss.SetActive(true);
            topBar.SetActive(false);
        }
        else
        {
            topBarBoss.SetActive(false);
            topBar.SetActive(true);
            targetImage.sprite = ResourceCarrier.GetSpriteByName("TargetIcon" + (int)Singleton<Battle>.Instance.levelMeta.levelMode);
            targetImage.SetNativeSize();
        }
        // Initial draw, since the handlers only run on later changes. RefreshStars runs only here
        // because the thresholds stay fixed during a level.
        RefreshTarget();
        RefreshScore();
        remaindRoundText.text = Singleton<Battle>.Instance.remaindBubbles.ToString();

        RefreshStars();

        levelText.text = "Level " + Singleton<Battle>.Instance.levelId;
    }

    private void OnRemaindBubblesChange()
    {
        remaindRoundText.text = Singleton<Battle>.Instance.remaindBubbles.ToString();
    }

    private void OnNewRound()
    {
        // Each new round restores the item panel if a pending item left it hidden, so the cancel
        // button does not carry over between rounds.
        if (!magicItemButtonsPanelObj.activeSelf)
        {
            magicItemButtonsPanelObj.SetActive(true);
            magicItemCancelButtonObj.SetActive(false);
        }
    }

    private void OnTargetChanged()
    {
        // In SaveBird mode the target text is refreshed by OnBirdRemoved when the feather lands,
        // so the count changes with the animation rather than at once.
        if (Singleton<Battle>.Instance.levelMeta.levelMode != LevelMeta.LevelMode.SaveBird)
        {
            RefreshTarget();
        }
    }

    private void OnScoreChanged(object boxedScoreAdd, object boxedWorldPos)
    {
        // Event arguments arrive boxed. The first must be an int score gain and the second a
        // Vector3 world position, or the unboxing throws.
        int scoreAdd = (int)boxedScoreAdd;
        Vector3 worldPos = (Vector3)boxedWorldPos;

        // The floating number comes from a pool and grows from zero to full size over 0.3 s with a
        // spring ease. At the same time it rises 0.5 units over 0.6 s, then returns itself to the
        // pool through GameObjectPoolElement.Disable.
        GameObject scoreChangeTextObj = scoreTextPool.GetObj();
        scoreChangeTextObj.SetActive(true);
        scoreChangeTextObj.transform.position = worldPos;
        scoreChangeTextObj.transform.localScale = Vector3.zero;
        Text scoreChangeText = scoreChangeTextObj.GetComponent<Text>();
        scoreChangeText.text = scoreAdd.ToString();

        iTween.MoveBy(scoreChangeTextObj, iTween.Hash(
            "amount", Vector3.up * 0.5f,
            "time", 0.6f,
            "oncomplete", new iTween.iTweenCallbackType(delegate (object param)
            {
                scoreChangeTextObj.GetComponent<GameObjectPoolElement>().Disable();
            })
            ));

        iTween.ScaleTo(scoreChangeTextObj, iTween.Hash(
            "scale", Vector3.one,
            "time", 0.3f,
            "easetype", iTween.EaseType.spring));

        RefreshScore();

        // When GetStar differs from the last recorded count, the toggle for the new count is
        // targeted; reaching 2 stars uses starToggles[1].
        int star = Singleton<Battle>.Instance.GetStar();
        if (star != _preStar)//得一颗星
        {
            _preStar = star;//记录上次的星星的星数
            Toggle starToggle = starToggles[star - 1];
            // The star is a fresh prefab instance. After 0.3 s it flies to the toggle over 1 s
            // while shrinking to 0.3 scale and spinning 360 degrees; all three use the same time
            // and ease, so they finish together.
            GameObject starObj = Instantiate(DynamicResourceManager.GetPrefab("Star"));
            Animator starAnimator = starObj.GetComponentInChildren<Animator>();
            
            CallFunctionUtils.CallDelay(Singleton<Battle>.Instance, 0.3f, delegate
            {
                float starMoveTime = 1f;
                RotationHelper.iTweenRandomLerpMove(starObj, starObj.transform.position, starToggle.transform.position, starMoveTime, iTween.EaseType.easeInOutExpo, delegate (object param)
                {
                    // On arrival the animator's exit trigger fires and the toggle turns on; 1 s
                    // later the particles stop.
                    starAnimator.SetTrigger("exit");
                    starToggle.isOn = true;

                    CallFunctionUtils.CallDelay(Singleton<Battle>.Instance, 1f, delegate
                   {
                       ParticleSystem starParticle = starObj.GetComponentInChildren<ParticleSystem>();
                       starParticle.Stop();
                       // Destroys the star object once its stopped particle system has died out.
                       CallFunctionUtils.CallAfter(Singleton<Battle>.Instance, () => 
                       {
                           Destroy(starObj);
                       }
                       ,new WaitWhile(()=>starParticle.IsAlive()) );
                   }
                        );
                });
                iTween.ScaleTo(starObj, iTween.Hash(
                    "scale", Vector3.one * 0.3f,
                    "time", starMoveTime,
                    "easetype", iTween.EaseType.easeInOutExpo
                    ));
                iTween.RotateAdd(starObj, iTween.Hash(
                    "amount", Vector3.forward * 360,
                    "time", starMoveTime,
                    "easetype", iTween.EaseType.easeInOutExpo
                    ));
            });

        }
    }

    private void RefreshScore()
    {
        //ProgressBar
        scoreText.text = Singleton<Battle>.Instance.score.ToString();
        // The bar width is the score's share of the three-star threshold times the sprite's
        // texture width, capped at full. For example, starLimit[2] 3000, score 1500 and a 400-wide
        // texture give 200.
        Vector2 barSize = scoreProgressBar.sprite.textureRect.size;
        float star3Score = Singleton<Battle>.Instance.levelMeta.starLimit[2];
        (scoreProgressBar.transform as RectTransform).SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, Mathf.Min(Singleton<Battle>.Instance.score / star3Score, 1) * barSize.x);
    }

    private void RefreshStars()
    {
        //StarsPosition
        Vector2 barSize = scoreProgressBar.sprite.textureRect.size;
        // Places the first two star markers along the bar at their thresholds' share of the
        // three-star score; the third marker is not moved here. For example, starLimit[0] 1000 of
        // 3000 on a 400-wide bar puts the first marker at x 133.3.
        float star3Score = Singleton<Battle>.Instance.levelMeta.starLimit[2];

        (starToggles[0].transform as RectTransform).anchoredPosition = new Vector2(Singleton<Battle>.Instance.levelMeta.starLimit[0] / star3Score * barSize.x, (starToggles[0].transform as RectTransform).anchoredPosition.y);
        (starToggles[1].transform as RectTransform).anchoredPosition = new Vector2(Singleton<Battle>.Instance.levelMeta.starLimit[1] / star3Score * barSize.x, (starToggles[1].transform as RectTransform).anchoredPosition.y);
    }

    private void RefreshTarget()
    {
        // SaveBird shows saved out of total, so countOfTarget 5 with 2 remaining gives "3/5".
        // RemoveAllBubble and SendGhostToTop show the remaining count, Boss updates the life bars,
        // and any other mode leaves the text unchanged.
        if (Singleton<Battle>.Instance.levelMeta.levelMode == LevelMeta.LevelMode.SaveBird)
        {
            int target = Singleton<Battle>.Instance.levelMeta.levelModeProperty.countOfTarget;
            targetText.text = (target - Singleton<Battle>.Instance.remaindTargetCount).ToString() + "/" + target;
        }
        else if (Singleton<Battle>.Instance.levelMeta.levelMode == LevelMeta.LevelMode.RemoveAllBubble)
        {
            targetText.text = Singleton<Battle>.Instance.remaindTargetCount.ToString();
        }
        else if (Singleton<Battle>.Instance.levelMeta.levelMode == LevelMeta.LevelMode.SendGhostToTop)
        {
            targetText.text = Singleton<Battle>.Instance.remaindTargetCount.ToString();
        }
        else if (Singleton<Battle>.Instance.levelMeta.levelMode == LevelMeta.LevelMode.Boss)
        {
            int bossLife = Singleton<Battle>.Instance.levelMeta.levelModeProperty.bossLife;
            int currentBossLife = Singleton<Battle>.Instance.boss.life;
            // Boss life is shown as a fraction of its starting life, so 30 of 100 gives 0.3. The
            // first bar tweens there in 0.2 s, and only then does the second follow over 0.5 s, so
            // it trails behind.
            float progress = (float)currentBossLife / (float)bossLife;
            iTween.ValueTo(bossLifeProgressBar1.gameObject, iTween.Hash(
                "from", bossLifeProgressBar1.fillAmount,
                "to", progress,
                "time", 0.2f,
                "onupdate", new iTween.iTweenCallbackType(delegate (object param)
                {
                    bossLifeProgressBar1.fillAmount = (float)param;
                }),
                "oncomplete", new iTween.iTweenCallbackType(delegate (object param1)
                {
                    iTween.ValueTo(bossLifeProgressBar2.gameObject, iTween.Hash(
                "from", bossLifeProgressBar2.fillAmount,
                "to", progress,
                "time", 0.5f,
                "onupdate", new iTween.iTweenCallbackType(delegate (object param)
                {
                    bossLifeProgressBar2.fillAmount = (float)param;
                })));
                })
                ));
        }
    }

    private void OnBirdRemoved(ExtraStuffBird bird)
    {
        // The feather sprite follows the bird's bubble color, so the color value must be at least
        // 1 and within the sprite list.
        LevelMeta.BubbleColor birdColor = bird.grid.bubble.color;
        Sprite featherSprite = _featherSprites[(int)birdColor - 1];
        // The feather is a new UI object under canvas1, excluded from layout so its hand-set
        // position holds. It starts at the bird's position with 0.8 scale and a random tilt of 90
        // to 179 degrees.
        GameObject featherObj = new GameObject("Feather");
        featherObj.transform.SetParent(canvas1.transform);
        LayoutElement layoutElement = featherObj.AddComponent<LayoutElement>();
        layoutElement.ignoreLayout = true;
        Image featherImage = featherObj.AddComponent<Image>();
        featherImage.sprite = featherSprite;
        featherImage.SetNativeSize();
        featherObj.transform.position = bird.transform.position;
        featherObj.transform.localScale = Vector3.one * 0.8f;
        featherObj.transform.localEulerAngles = Vector3.forward * UnityEngine.Random.Range(90, 180);
        // Flight time is distance divided by 100, and the sound plays half a second before
        // arrival, or at once for short flights. For example, distance 250 gives a 2.5 s flight
        // with the sound at 2.0 s.
        float distance = Vector3.Distance(targetImage.transform.position, featherObj.transform.position);
        float time = distance / 100;
        // The path bends through the midpoint, lowered by a random amount of up to one unit.
        Vector3 centerPoint = Vector3.Lerp(featherObj.transform.position, targetImage.transform.position, 0.5f);
        centerPoint.y += -UnityEngine.Random.value;
        CallFunctionUtils.CallDelay(this, Mathf.Max(time - 0.5f, 0), () =>
         {
             AudioSource audio = RotationHelper.PlayAudio(this.gameObject, ResourceCarrier.GetAudioClipByName("完成目标"));
             audio.volume = 0.6f;
         });
        RotationHelper.iTweenRandomLerpMove(featherObj, featherObj.transform.position, targetImage.transform.position, time, iTween.EaseType.easeInOutQuad,
            delegate (object param)
            {
                // On arrival the feather is destroyed, the target text updated and a pooled effect
                // shown at the target icon.
                Destroy(featherObj);
                RefreshTarget();
                GameObject birdTargetChangeEffect = Singleton<Battle>.Instance.birdTargetChangeEffectPool.GetObj();
                birdTargetChangeEffect.SetActive(true);
                birdTargetChangeEffect.transform.position=targetImage.transform.position;
                birdTargetChangeEffect.transform.localScale=Vector3.one;
            }, centerPoint);
        // Spin and shrink last as long as the flight, so they end as the feather lands.
        iTween.RotateTo(featherObj, iTween.Hash(
            "rotation", Vector3.forward * 360,
            "time", time,
            "easetype", iTween.EaseType.easeInOutQuad
            ));
        iTween.ScaleTo(featherObj, iTween.Hash(
            "scale", Vector3.one * 0.6f,
            "time", time,
            "easetype", iTween.EaseType.easeInOutQuad
            ));
    }
}
