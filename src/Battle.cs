/*
 * Runs one level of a bubble-shooting battle as a scene singleton. Start builds the level data and
 * sets a target count for each mode (birds, boss life, ghost rows or all grids). It loads only the
 * effect pools for special stuff present in the level, slides the scene in, then shows tutorials
 * and starts the first round. Each round goes through NextRound, which may first run a ghost or
 * boss move, then creates the next shooter bubble or loses when bubbles run out. Removal work is
 * counted by BeforeProcess and AfterProcess, and the count returning to zero starts the next
 * round. gameOverResult guards Win and Lose so each fires once until Revive resets it.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;

public class Battle : Singleton<Battle>, IUpdateSchedulable
{
    /// <summary>
    /// Processing means rounds may still run; Win and Lose stop NextRound, Win and Lose, and only
    /// Revive sets the state back to Processing.
    /// </summary>
    public enum GameOverResultType
    {
        Processing = 0,
        Win = 1,
        Lose = -1
    }

    public int levelId;
    public BubbleBox bubbleBox;
    public Shooter shooter;
    public GameObject sceneObjs;
    public int moreRoundButtonClickCount = 0;
    public Role role;
    public Assistant assistant;
    public Shield shield;
    public GameObjectPool removeEffectPool;
    public GameObjectPool dropOutEffectPool;
    public GameObjectPool areaBombRemoveEffectPool;
    public GameObjectPool lineBombRemoveEffectPool;
    public GameObjectPool birdRemoveEffectPool;
    public GameObjectPool birdTargetChangeEffectPool;
    public GameObjectPool birdSpinePool;
    public GameObjectPool fairyHitEffectPool;
    public GameObjectPool cloneAnimPool;
    public GameObjectPool stoneRemoveEffectPool;
    public GameObjectPool rocketRemoveEffectPool;
    /// <summary>
    /// Read and cleared inside NextRound: when true the combo grows by one, and in boss mode it
    /// also makes the boss relive bubbles before the round starts.
    /// </summary>
    public bool removeThisRound = false;
    public int sideCollisionCount = 0;
    public const string kColliderTagEmptyGrid = "EmptyGrid";
    public const string kColliderTagBubble = "Bubble";
    public const string kColliderTagBubbleBox = "BubbleBox";
    public const string kColliderTagDropTernimal = "DropTerminal";
    public const string kColliderTagDropRotateArea = "DropRotateArea";
    public const string kColliderTagShield = "Shield";
    public const string kColliderLayerDropBubble = "DropBubble";
    public const string kColliderLayerActiveBubble = "ActiveBubble";
    public const string kColliderLayerShootBubble = "ShootBubble";
    public const string kColliderLayerDefault = "Default";
    public const string kColliderLayerBubbleBoxTop = "BubbleBoxTop";
    /// <summary>
    /// Checked by NextRound, Win and Lose, so once a result is set no further rounds or second
    /// results happen until Revive.
    /// </summary>
    public GameOverResultType gameOverResult = GameOverResultType.Processing;
    public LevelMeta levelMeta;
    public GameObject skyObj;
    public AudioSource audioSource;
    /// <summary>
    /// The clip the AudioSource had at Awake, kept so Revive can restore looping background music
    /// after boss, win or lose clips replaced it.
    /// </summary>
    AudioClip _backgroundAudioClip;
    /// <summary>
    /// Recorded in Start; Shake snaps the camera back to it before and after shaking, so
    /// overlapping shakes cannot leave the camera drifted.
    /// </summary>
    Vector3 _mainCameraOriginPos;

    /// <summary>
    /// These events are static, so listeners outlive any one battle. The new-round and
    /// target-change events are invoked without a null check, so a listener must be attached before
    /// NextRound or any target change runs.
    /// </summary>
    public static CallFunctionUtils.CallFunction kBattleNewRoundEvent;
    public static CallFunctionUtils.CallFunctionTwoArgument kBattleScoreChangeEvent;
    public static CallFunctionUtils.CallFunction kBattleTargetChangeEvent;         
    public static CallFunctionUtils.CallFunction kRemaindBubblesChangeEvent;
    public static CallFunctionUtils.CallFunction kBattleCheckRemoveStepExitEvent;
    public static CallFunctionUtils.CallFunction kBattleRefreshStepExitEvent;
    /// <summary>
    /// Number of removal processes still running; BeforeProcess raises it and AfterProcess lowers
    /// it, starting the next round when it drops to zero.
    /// </summary>
    public int processCount = 0;

    /// <summary>
    /// None until OnTutorialViewFinished finds an item unlocked at this level; it picks the magic
    /// item button the tutorial mask points at.
    /// </summary>
    public SubMagicItem.Type tutorialLevelMagicItemType { get;  private set; }

    /// <summary>
    /// Compared with the revive product's limit in Lose to decide between offering a revive and
    /// showing the lose view.
    /// </summary>
    public int reviveTimes { get; private set; }
    public bool hasFreeRevived { get; private set; }
    public Boss boss { get; private set; }
    public Ghost ghost { get; private set; }
    /// <summary>
    /// Shots left: starts at the level's queue count and changes only through ChangeRemaindBubble;
    /// NextRound loses when it is zero or below and no assistant bomb is due.
    /// </summary>
    public int remaindBubbles { get; private set; }
    public int round { get; private set; }
    public int score { get; private set; }
    /// <summary>
    /// Meaning depends on level mode: birds left to save, boss life, the ghost's row, or the grid
    /// count in RemoveAllBubble. Win fires when it reaches zero or below.
    /// </summary>
    public int remaindTargetCount { get; private set; }
    public int combo { get; private set; }

    /// <summary>
    /// Fixed screen height of 10 world units; Start uses it to place the scene one screen below its
    /// rest position before sliding it up.
    /// </summary>
    public float kScreenHeight
    {
        get
        {
            return 10;
        }
    }

    /// <summary>
    /// Logs an error when BattleScene is active without a Director. Music volume is 1 or 0 from the
    /// setting, and ignoreListenerVolume keeps it apart from the global listener volume.
    /// </summary>
    protected override void Awake()
    {
        tutorialLevelMagicItemType = SubMagicItem.Type.None;
        if (SceneManager.GetActiveScene().name == "BattleScene" && Singleton<Director>.Instance == null)
        {
            Debug.LogError("Must Launch From Loading Scene");
        }
        base.Awake();
        audioSource = GetComponent<AudioSource>();
        audioSource.ignoreListenerVolume = true;
        audioSource.volume = Settings.isMusicOn ? 1f : 0f;
        _backgroundAudioClip = audioSource.clip;
        // Loading any other scene additively mutes and pauses this battle; OnDestroy removes both
        // handlers so the static SceneManager events do not call into a destroyed battle.
        SceneManager.sceneLoaded += OnAdditiveSceneLoaded;
        SceneManager.sceneUnloaded += OnAdditiveSceneUnloaded;
        if (Singleton<Director>.Instance != null)
        {
            Singleton<Director>.Instance.battleCount++;
        }
    }

    /// <summary>
    /// Battle updates only while enabled; ScheduledUpdate handles the Escape key.
    /// </summary>
    void OnEnable()
    {
        UpdateManager.ScheduleUpdate(this);
    }

    void OnDisable()
    {
        UpdateManager.UnscheduleUpdate(this);
    }

    /// <summary>
    /// Undoes OnAdditiveSceneLoaded when a scene other than BattleScene is unloaded: sound is
    /// unmuted and updates resume.
    /// </summary>
    void OnAdditiveSceneUnloaded(Scene scene)
    {
        if (scene.name != "BattleScene")
        {
            audioSource.mute = false;
            UpdateManager.ScheduleUpdate(this);
        }
    }

    void OnAdditiveSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        if (scene.name != "BattleScene")
        {
            audioSource.mute = true;
            UpdateManager.UnscheduleUpdate(this);
        }
    }

    /// <summary>
    /// Resets static per-level flags and the bubble id counter. Because they are static, they would
    /// otherwise carry into the next battle and load effect pools it does not need.
    /// </summary>
    protected override void OnDestroy()
    {
        SceneManager.sceneLoaded -= OnAdditiveSceneLoaded;
        SceneManager.sceneUnloaded -= OnAdditiveSceneUnloaded;
        SpecialStuffAreaBomb.existsThisLevel = false;
        SpecialStuffLineBomb.existsThisLevel = false;
        ExtraStuffSprite.existsThisLevel = false;
        SpecialStuffClone.existsThisLevel = false;
        SpecialStuffStone.existsThisLevel = false;
        SpecialStuffRocket.existsThisLevel = false;
        Bubble.maxBubbleId = 0;
        if (Singleton<ReplayManager>.Instance != null)
        {
            Singleton<ReplayManager>.Instance.enabled = false;
        }
        base.OnDestroy();
    }

    /// <summary>
    /// Runs the level intro. Grids and shooter bubbles must be built before pool loading and the
    /// grid-based targets below, which read the flags and counts that building produces.
    /// </summary>
    void Start()
    {
        GameObject mainCamera = Camera.main.gameObject;
        _mainCameraOriginPos = mainCamera.transform.position;
        Singleton<ReplayManager>.Instance.running = true;
        // When no levelMeta was assigned before Start, it is built from levelId, and the config
        // file at Levels/Level{levelId} is then unloaded.
        if (levelMeta == null)
        {
            levelMeta = new LevelMeta(this.levelId);
            string path = string.Format("Levels/Level{0}", levelId);
            ConfigManager.UnloadConfigFile(path);
        }
        remaindBubbles = levelMeta.queueCount;
        // Keeps the assistant only on its unlock level or once the player's level has reached it;
        // setting it to null makes NextRound skip the assistant check.
        if ((levelId != (int)BattleMeta.assistantUnlockLevel) && (LocalUser.Instance.level < (int)BattleMeta.assistantUnlockLevel))
        {
            assistant.gameObject.SetActive(false);
            assistant = null;
        }
        // Background 1 is used when the level has no entry in LevelInfoMeta.
        int backgroundId = 1;
        if (LevelInfoMeta.levelInfos.ContainsKey(levelId))
        {
            backgroundId = (int)LevelInfoMeta.levelInfos[levelId].backgroundId;
        }
        GameObject background = UnityEngine.Object.Instantiate(DynamicResourceManager.GetPrefab(string.Format("Background{0}", backgroundId)), sceneObjs.transform);
        background.transform.localPosition = Vector3.zero;
        background.transform.localScale = Vector3.one * 0.8f;
        if (levelMeta.levelMode == LevelMeta.LevelMode.SaveBird)
        {
            remaindTargetCount = levelMeta.levelModeProperty.countOfTarget;
            birdRemoveEffectPool.LoadObjs();
            birdTargetChangeEffectPool.LoadObjs();
            birdSpinePool.LoadObjs();
        }
        else if (levelMeta.levelMode == LevelMeta.LevelMode.Boss)
        {
            boss = Boss.Create(bubbleBox.gridsContaner);
            remaindTargetCount = levelMeta.levelModeProperty.bossLife;
            audioSource.clip = ResourceCarrier.GetAudioClipByName("boss_level");
            audioSource.Play();
        }
        else if (levelMeta.levelMode == LevelMeta.LevelMode.SendGhostToTop)
        {
            ghost = Ghost.Create(bubbleBox.gridsContaner);
        }
        bubbleBox.InitGrids();
        shooter.InitBubbles();
        // These flags are read only after InitGrids and InitBubbles, so whatever those calls set
        // decides which effect pools are loaded.
        if (SpecialStuffAreaBomb.existsThisLevel)
        {
            areaBombRemoveEffectPool.LoadObjs();
        }
        if (SpecialStuffLineBomb.existsThisLevel)
        {
            lineBombRemoveEffectPool.LoadObjs();
        }
        if (ExtraStuffSprite.existsThisLevel)
        {
            fairyHitEffectPool.LoadObjs();
        }
        if (SpecialStuffClone.existsThisLevel)
        {
            cloneAnimPool.LoadObjs();
        }
        if (SpecialStuffStone.existsThisLevel)
        {
            stoneRemoveEffectPool.LoadObjs();
        }
        if (SpecialStuffRocket.existsThisLevel)
        {
            rocketRemoveEffectPool.LoadObjs();
        }
        // These targets are read after InitGrids, since they come from the built box: every grid
        // for RemoveAllBubble, every row for SendGhostToTop.
        if (levelMeta.levelMode == LevelMeta.LevelMode.RemoveAllBubble)
        {
            remaindTargetCount = bubbleBox.grids.Count;
        }
        else if (levelMeta.levelMode == LevelMeta.LevelMode.SendGhostToTop)
        {
            remaindTargetCount = bubbleBox.rowCount;
        }
        // The scene starts one screen below, and the box starts at -(height - 10). For example, a
        // box of height 16 starts at y = -6.
        sceneObjs.transform.position = Vector3.up * -kScreenHeight;
        bubbleBox.transform.position = Vector3.up * -(bubbleBox.height - kScreenHeight);
        Singleton<BattleUI>.Instance.gameObject.SetActive(false);
        shooter.gameObject.SetActive(false);
        int speed = 6;
        // The slide runs at 6 units per second, but never shorter than 1.5 s. For example, y = -6
        // gives max(1, 1.5) = 1.5 s and y = -15 gives 2.5 s; both objects tween to zero over the
        // same time.
        float time = Mathf.Max(Mathf.Abs(bubbleBox.transform.position.y / speed), 1.5f);
        iTween.MoveTo(sceneObjs, iTween.Hash("position", Vector3.zero, "time", time, "easetype", iTween.EaseType.easeOutQuad));
        iTween.MoveTo(bubbleBox.gameObject, iTween.Hash("position", Vector3.zero, "time", time, "easetype", iTween.EaseType.easeOutQuad));
        // The role's intro starts 1.5 s before the slide ends, or at once when the slide lasts 1.5
        // s. This level's tutorials are then queued sorted by their index.
        CallFunctionUtils.CallDelay(this, Mathf.Max(time - 1.5f, 0f), delegate
				{
            role.LevelStart(delegate
				    {
                List<int> tutorialMetaIds = new List<int>();
                foreach (TutorialMeta.Tutorial tutorial in TutorialMeta.tutorials.Values)
                {
                    if ((int)tutorial.levelId == levelId)
                    {
                        tutorialMetaIds.Add((int)tutorial.metaId);
                    }
                }
                tutorialMetaIds.Sort(delegate (int metaIdA, int metaIdB)
                {
                    TutorialMeta.Tutorial tutorialA = TutorialMeta.tutorials[metaIdA];
                    TutorialMeta.Tutorial tutorialB = TutorialMeta.tutorials[metaIdB];
                    return Comparer<int>.Default.Compare((int)tutorialA.index, (int)tutorialB.index);
                });
                // Subscribes only when there is a tutorial to show; OnTutorialViewFinished removes
                // itself, so it runs once.
                if (tutorialMetaIds.Count > 0)
                {
                    AlertViewManager.kOnAlertViewListFinished += OnTutorialViewFinished;
                }
                foreach (int tutorialMetadId in tutorialMetaIds)
                {
                    TutorialView tutorialView = Singleton<AlertViewManager>.Instance.GetAlertViewByName("TutorialView") as TutorialView;
                    tutorialView.tutorialId = tutorialMetadId;
                    Singleton<AlertViewManager>.Instance.ShowAlertView(tutorialView);
                }
            });
        });
        // When the slide ends, the UI and shooter are shown, the ghost and shield too in ghost
        // mode, and the first round starts.
        CallFunctionUtils.CallDelay(this, time, delegate
        {
            Singleton<BattleUI>.Instance.gameObject.SetActive(true);
            shooter.gameObject.SetActive(true);
            if (levelMeta.levelMode == LevelMeta.LevelMode.SendGhostToTop)
            {
                ghost.gameObject.SetActive(true);
                shield.gameObject.SetActive(true);
            }
            NextRound(true);
        });
    }

    /// <summary>
    /// After the tutorial views finish, it looks for a magic item whose unlock level is this level.
    /// Each match overwrites tutorialLevelMagicItemType and shows another mask view.
    /// </summary>
    void OnTutorialViewFinished()
    {
        AlertViewManager.kOnAlertViewListFinished -= OnTutorialViewFinished;
        foreach (ItemMeta.Item item in ItemMeta.items.Values)
        {
            SubMagicItem.Type itemType = SubMagicItem.GetItemTypeByMetaId(item.metaId);
            if (itemType != SubMagicItem.Type.None && (int)item.unlockLevel == levelId)
            {
                tutorialLevelMagicItemType = SubMagicItem.GetItemTypeByMetaId(item.metaId);
                ShowItemTutorialMaskView();
            }
        }
    }

    /// <summary>
    /// Finds the button named MagicItemButton plus the type's numeric value, for example
    /// MagicItemButton3, and centres the mask on it. A click forwards to BattleUI as if that button
    /// was pressed.
    /// </summary>
    void ShowItemTutorialMaskView()
    {
        TutorialMaskView tutorialMaskView = Singleton<AlertViewManager>.Instance.GetAlertViewByName("TutorialMaskView") as TutorialMaskView;
        tutorialMaskView.maskPos = Singleton<BattleUI>.Instance.magicItemButtonsPanelObj.transform.Find("MagicItemButton" + (int)tutorialLevelMagicItemType).transform.position;
        tutorialMaskView.clickCallback = delegate
        {
            Singleton<BattleUI>.Instance.OnMagicItemButtonClicked(tutorialLevelMagicItemType);
        };
        tutorialMaskView.contentTextString = TextManager.GetLocalizedText("ui_item_tutorial_mask_view_content", "Default");
        Singleton<AlertViewManager>.Instance.ShowAlertView(tutorialMaskView);
    }

    /// <summary>
    /// Each loop moves the camera by six offsets that sum to zero: x and y go -0.02/+0.02,
    /// +0.04/-0.04, -0.02/+0.02, +0.02/+0.02, -0.04/-0.04, +0.02/+0.02. One loop takes 0.24 s.
    /// </summary>
    public IEnumerator Shake(int times = 1)
    {
        float shakeDistance = 0.02f;
        float moveTime = 0.03f;
        GameObject mainCamera = Camera.main.gameObject;
        mainCamera.transform.position = _mainCameraOriginPos;
        for (int i = 0; i < times; i++)
        {
            iTween.MoveAdd(mainCamera, iTween.Hash("amount", Vector3.left * shakeDistance + Vector3.up * shakeDistance, "time", moveTime));
            yield return new WaitForSeconds(moveTime);
            iTween.MoveAdd(mainCamera, iTween.Hash("amount", Vector3.right * shakeDistance * 2f + Vector3.down * shakeDistance * 2f, "time", moveTime * 2f));
            yield return new WaitForSeconds(moveTime * 2f);
            iTween.MoveAdd(mainCamera, iTween.Hash("amount", Vector3.left * shakeDistance + Vector3.up * shakeDistance, "time", moveTime));
            yield return new WaitForSeconds(moveTime);
            iTween.MoveAdd(mainCamera, iTween.Hash("amount", Vector3.right * shakeDistance + Vector3.up * shakeDistance, "time", moveTime));
            yield return new WaitForSeconds(moveTime);
            iTween.MoveAdd(mainCamera, iTween.Hash("amount", Vector3.left * shakeDistance * 2f + Vector3.down * shakeDistance * 2f, "time", moveTime * 2f));
            yield return new WaitForSeconds(moveTime * 2f);
            iTween.MoveAdd(mainCamera, iTween.Hash("amount", Vector3.right * shakeDistance + Vector3.up * shakeDistance, "time", moveTime));
            yield return new WaitForSeconds(moveTime);
        }
        mainCamera.transform.position = _mainCameraOriginPos;
    }

    /// <summary>
    /// Ignored while the battle is still running. It counts the revive, adds the revive product's
    /// moves and restarts the shooter; NextRound works only because the state was set back to
    /// Processing first.
    /// </summary>
    public void Revive(bool isFreeRevive)
    {
        if (gameOverResult == GameOverResultType.Processing)
        {
            return;
        }
        reviveTimes++;
        if (isFreeRevive)
        {
            hasFreeRevived = true;
        }
        gameOverResult = GameOverResultType.Processing;
        ChangeRemaindBubble((int)ProductMeta.reviveProduct.moveAdd);
        shooter.Revive();
        NextRound(true);
        audioSource.clip = _backgroundAudioClip;
        audioSource.loop = true;
        audioSource.Play();
    }

    /// <summary>
    /// Ghost and boss moves run before the round body, and the body reads and clears
    /// removeThisRound.
    /// </summary>
    public void NextRound(bool cleanComboWhenNoRemove = true)
    {
        if (gameOverResult != GameOverResultType.Processing)
        {
            return;
        }
        // Combo rule: a removal this round adds one; no removal resets it to 0 only when
        // cleanComboWhenNoRemove is true. A due assistant bomb is checked before the bubble count,
        // so it can still be fired with no bubbles left.
        CallFunctionUtils.CallFunction newRoundCall = delegate
        {
            if (removeThisRound)
            {
                combo++;
                removeThisRound = false;
            }
            else if (cleanComboWhenNoRemove)
            {
                combo = 0;
            }
            round++;
            if (assistant != null && assistant.CheckPoint())
            {
                assistant.CreateAssistantBomb(delegate ()
                {
                    shooter.CreateNextBubble(null);
                });
            }
            else if (remaindBubbles <= 0)
            {
                if (gameOverResult == GameOverResultType.Processing)
                {
                    Lose();
                }
            }
            else
            {
                shooter.CreateNextBubble(null);
            }
            kBattleNewRoundEvent.Invoke();
            // Once the shooter has counted enough rounds with the free item unused, the item
            // tutorial mask is shown again and the counter is reset.
            if (shooter.freeItemContinuoursUnusedCount >= BattleMeta.freeMagicItemContinuoursUnusedAlertTimes)
            {
                ShowItemTutorialMaskView();
                shooter.freeItemContinuoursUnusedCount = 0;
            }
        };
        // The ghost moves up every round. The boss relives bubbles only after a round with a
        // removal or before the first round, since round is still 0 until the round body
        // increments it.
        if (levelMeta.levelMode == LevelMeta.LevelMode.SendGhostToTop)
        {
            StartCoroutine(ghost.MoveUp(newRoundCall));
        }
        else if (levelMeta.levelMode == LevelMeta.LevelMode.Boss && (removeThisRound || round == 0))
        {
            boss.ReliveBubbles(newRoundCall);
        }
        else
        {
            newRoundCall();
        }
    }

    /// <summary>
    /// Adds to the running score and reports the change and where it happened; the score event,
    /// unlike the round event, may have no listener.
    /// </summary>
    public void Score(int scoreChange, Vector3 position)
    {
        score += scoreChange;
        if (kBattleScoreChangeEvent != null)
        {
            kBattleScoreChangeEvent.Invoke(scoreChange, position);
        }
    }

    /// <summary>
    /// Recomputes the target from live state for three modes. In SaveBird mode the count is left as
    /// it stands. In ghost mode the target is the ghost's row, so reaching row 0 wins.
    /// </summary>
    public void RefreshTarget()
    {
        if (levelMeta.levelMode == LevelMeta.LevelMode.RemoveAllBubble)
        {
            remaindTargetCount = bubbleBox.grids.Count;
        }
        else if (levelMeta.levelMode == LevelMeta.LevelMode.SendGhostToTop)
        {
            remaindTargetCount = (int)ghost.currentGridPos.y;
        }
        else if (levelMeta.levelMode == LevelMeta.LevelMode.Boss)
        {
            remaindTargetCount = boss.life;
        }
        kBattleTargetChangeEvent();
        if (remaindTargetCount <= 0)
        {
            Win();
        }
    }

    /// <summary>
    /// Called for each target met, for example by Boss.Attacked, which lowers boss life by one
    /// alongside it.
    /// </summary>
    public void AchieveTarget()
    {
        remaindTargetCount--;
        kBattleTargetChangeEvent();
        if (remaindTargetCount <= 0)
        {
            Win();
        }
    }

    /// <summary>
    /// Raises the target by one; no win check is needed because the count only grows.
    /// </summary>
    public void IncreateTarget()
    {
        remaindTargetCount++;
        kBattleTargetChangeEvent();
    }

    /// <summary>
    /// Ignored unless BattleScene is the active scene and the battle is still running. The win
    /// routines go to CallAfter along with the delegate that shows WinAlertView. The ghost's
    /// routine is null when there is no ghost.
    /// </summary>
    void Win()
    {
        if (SceneManager.GetActiveScene().name != "BattleScene")
        {
            return;
        }
        if (gameOverResult != GameOverResultType.Processing)
        {
            return;
        }
        gameOverResult = GameOverResultType.Win;
        Debug.Log("Win");
        CallFunctionUtils.CallAfter(this, delegate ()
        {
            Singleton<AlertViewManager>.Instance.ShowAlertView("WinAlertView");
        }, bubbleBox.CleanRemaindGrids(), 
            ghost != null ? ghost.RunWinAction() : null, 
            CallFunctionUtils.CallDelay(0.5f, delegate ()
            {
                audioSource.clip = ResourceCarrier.GetAudioClipByName("成功");
                audioSource.Play();
                audioSource.loop = false;
                role.Win();
            }), 
            shooter.RunWinAction(), 
            RunWinAction());
        if (Singleton<AlertViewManager>.Instance.GetAlertViewByName("SettingView").gameObject.activeInHierarchy)
        {
            Singleton<AlertViewManager>.Instance.HideAlertView("SettingView");
        }
        Singleton<BattleUI>.Instance.canvas1.gameObject.SetActive(false);
    }

    /// <summary>
    /// All bubble-count changes go through ChangeRemaindBubble so its event fires.
    /// </summary>
    public void DecreaseRemaindBubble()
    {
        ChangeRemaindBubble(-1);
    }

    public void IncreaseRemaindBubble()
    {
        ChangeRemaindBubble(1);
    }

    /// <summary>
    /// No lower bound is applied; NextRound treats any value of zero or below as out of shots.
    /// </summary>
    public void ChangeRemaindBubble(int change)
    {
        remaindBubbles += change;
        if (kRemaindBubblesChangeEvent != null)
        {
            kRemaindBubblesChangeEvent.Invoke();
        }
    }

    /// <summary>
    /// Hides the battle UI, spawns the win effect, raises the camera 12 units over 1.5 s and fades
    /// the sky in over 3 s. The routine ends when the camera tween completes, without waiting for
    /// the fade.
    /// </summary>
    IEnumerator RunWinAction()
    {
        Singleton<BattleUI>.Instance.gameObject.SetActive(false);
        Instantiate(DynamicResourceManager.GetPrefab("WinExpEffect"), transform);
        bool complete = false;
        iTween.MoveAdd(Camera.main.gameObject, iTween.Hash("amount", Vector3.up * 12f, "time", 1.5f, "easetype", iTween.EaseType.easeInOutExpo, "oncomplete", new iTween.iTweenCallbackType(delegate (object param)
        {
            complete = true;
        })));
        iTween.FadeTo(skyObj, iTween.Hash("alpha", 1, "time", 3f, "easetype", iTween.EaseType.linear, "includechildren", true));
        yield return new WaitUntil(delegate ()
        {
            return complete;
        });
    }

    /// <summary>
    /// Returns the first index whose threshold the score is below, reading starLimit[0..2]. For
    /// example, limits 1000, 2000, 3000 and score 1500 give 1 star; 3000 or more gives 3.
    /// </summary>
    public int GetStar()
    {
        for (int i = 0; i < 3; i++)
        {
            if (score < levelMeta.starLimit[i])
            {
                return i;
            }
        }
        return 3;
    }

    /// <summary>
    /// Same guards as Win. The lose sound plays at once; after 1 s a revive is offered if revives
    /// remain, otherwise the lose view is shown.
    /// </summary>
    void Lose()
    {
        if (SceneManager.GetActiveScene().name != "BattleScene")
        {
            return;
        }
        if (gameOverResult != GameOverResultType.Processing)
        {
            return;
        }
        gameOverResult = GameOverResultType.Lose;
        Debug.Log("Lose");
        CallFunctionUtils.CallDelay(this, 1f, delegate ()
        {
            if (reviveTimes < ProductMeta.reviveProduct.limitTimes)
            {
                Singleton<AlertViewManager>.Instance.ShowAlertView("ReviveAlertView");
            }
            else
            {
                Singleton<AlertViewManager>.Instance.ShowAlertView("LoseAlertView");
            }
        });
        audioSource.clip = ResourceCarrier.GetAudioClipByName("失败");
        audioSource.loop = false;
        audioSource.Play();
    }

    /// <summary>
    /// Every call must be paired with one AfterProcess, or the next round never starts.
    /// </summary>
    public void BeforeProcess()
    {
        processCount++;
    }

    /// <summary>
    /// Returns the refresh call produced by RefreshGridsInfo with false, leaving the full refresh
    /// to AfterProcess; a null callback is skipped.
    /// </summary>
    CallFunctionUtils.CallFunction ProcessAfterRemove(CallFunctionUtils.CallFunction callback)
    {
        return bubbleBox.RefreshGridsInfo(delegate ()
        {
            if (callback != null)
            {
                callback.Invoke();
            }
        }, false);
    }

    /// <summary>
    /// refreshBehaviourCall is assigned after CheckRemoveGrids returns. The completion delegate
    /// reads the variable when it runs, so it sees the refresh call if it runs after that
    /// assignment. On completion the exit event fires, then the refresh, then the callback. The
    /// caller runs the returned removeCall.
    /// </summary>
    public CallFunctionUtils.CallFunction Process(Dictionary<Vector2, BubbleBox.RemoveInfo> gridRemoveInfos, CallFunctionUtils.CallFunction callback)
    {
        CallFunctionUtils.CallFunction refreshBehaviourCall = null;
        CallFunctionUtils.CallFunction removeCall = bubbleBox.CheckRemoveGrids(gridRemoveInfos, delegate ()
        {
            if (kBattleCheckRemoveStepExitEvent != null)
            {
                kBattleCheckRemoveStepExitEvent();
            }
            refreshBehaviourCall();
            if (callback != null)
            {
                callback.Invoke();
            }
        });
        refreshBehaviourCall = ProcessAfterRemove(null);
        return removeCall;
    }

    /// <summary>
    /// Same order as the dictionary overload, but the removal starts from one grid with a given
    /// remove type and score type.
    /// </summary>
    public CallFunctionUtils.CallFunction Process(Grid grid, BubbleBox.RemoveType type, BubbleBox.RemoveScoreType scoreType, CallFunctionUtils.CallFunction callback)
    {
        CallFunctionUtils.CallFunction refreshBehaviourCall = null;
        CallFunctionUtils.CallFunction removeCall = bubbleBox.CheckRemoveGrids(grid, type, scoreType, delegate ()
        {
            if (kBattleCheckRemoveStepExitEvent != null)
            {
                kBattleCheckRemoveStepExitEvent();
            }
            refreshBehaviourCall();
            if (callback != null)
            {
                callback.Invoke();
            }
        });
        refreshBehaviourCall = ProcessAfterRemove(null);
        return removeCall;
    }

    /// <summary>
    /// Only the last process to finish advances the game: it does the full grid refresh, then
    /// NextRound. Resetting to 0 keeps extra calls from driving the count negative.
    /// </summary>
    public void AfterProcess()
    {
        processCount--;
        if (processCount <= 0)
        {
            processCount = 0;
            CallFunctionUtils.CallFunction refreshBehaviourCall = bubbleBox.RefreshGridsInfo(null, true);
            if (refreshBehaviourCall != null)
            {
                refreshBehaviourCall();
            }
            NextRound(true);
        }
    }

    #region IUpdateSchedulable implementation

    /// <summary>
    /// Escape opens the exit dialog only when no other alert view is showing; while an additive
    /// scene is loaded this is not scheduled.
    /// </summary>
    public void ScheduledUpdate()
    {
        if (Input.GetKeyDown(KeyCode.Escape) && Singleton<AlertViewManager>.Instance.GetCurrentAlertView() == null)
        {
            ExitBattleAlertView exitBattleAlertView = Singleton<AlertViewManager>.Instance.GetAlertViewByName("ExitBattleAlertView") as ExitBattleAlertView;
            Singleton<AlertViewManager>.Instance.ShowAlertView(exitBattleAlertView);
        }
    }

    #endregion
}
