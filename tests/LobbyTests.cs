/*
 * Exercises the lobby from start to end. EnterLobby starts the game in its loading scene, taps
 * through the cover and waits for the level map. Each test then clicks controls by their scene
 * path and checks the screen text, the current alert view, the LocalUser state and the archive on
 * disk. Tests that set LocalUser fields directly either save the archive and restart on the same
 * folder, or act at once within the session. The life refill is tested by moving
 * TimerManager.timeDiff instead of waiting real time.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using LitJson;
using UnityEngine;
using UnityEngine.Headless;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Xunit;

public class LobbyTests
{
    /// <summary>
    /// Dialogs are cloned under the Director's global canvas, so their buttons are addressed under
    /// this prefix.
    /// </summary>
    const string Views = "Director/GlobalCanvas/AlertViewManager(Clone)/";
    const string Map = "LobbyCanvas/LevelMap/LevelListPanel/Viewport/Content/";
    /// <summary>
    /// The level 1 button in the first map module.
    /// </summary>
    const string Level1 = Map + "FirstLevelModule/Frame/Slot1/LevelButton(Clone)";

    // Starts the game (a new save unless given) and taps through the loading screen into the lobby's map.
    static string EnterLobby(string dir = null, params string[] options)
    {
        // The options go to the game as argument pairs such as "--language", "cn".
        dir = Play.Start("LoadingScene", dir, options);
        Text status = Engine.FindByPath("LoadingCanvas/Loading/DoingWhatText").GetComponent<Text>();
        // Compares with the localized start text, so the check holds in any language.
        System.Func<bool> touchToStart = () => status.text == TextManager.GetLocalizedText("cover_touch_start", "Cover");
        Play.Until(touchToStart);
        // A tap is lost when the "touch to start" pulse's next tween replaces the tap's; a user taps again.
        for (int i = 0; i < 3 && touchToStart(); i++)
        {
            Play.Do("click LoadingCanvas/Loading");
            Play.Wait(0.3f);
        }
        // The map counts as ready once a level button appears on the screen.
        Play.Until(() => Play.Screen().Contains("LevelButton(Clone)"));
        return dir;
    }

    static JsonData Archive(string dir)
    {
        // The save folder must hold exactly one .zyr file, because Single throws on none or on
        // several. Its text is decrypted and then parsed as JSON.
        return JsonMapper.ToObject(Encrypter.Decrypt(File.ReadAllText(Directory.GetFiles(dir, "*.zyr").Single())));
    }

    /// <summary>
    /// Returns null when no dialog is open.
    /// </summary>
    static AlertViewBehaviour Current() { return AlertViewManager.Instance.GetCurrentAlertView(); }

    [Fact]
    public void ALevelTapOpensItsDialogAndEnterSpendsALifeSavesAndLoadsTheBattle()
    {
        string dir = EnterLobby();
        Play.Do("click " + Level1);
        Play.Wait(0.5f);
        string screen = Play.Screen();
        Assert.Contains("EnterLevelAlertView/TitleText: 1", screen);
        Assert.Contains("EnterLevelAlertView/LevelModeText: Remove all bubbles", screen);
        Assert.Contains("EnterLevelAlertView/LifeCostText: -1", screen);

        Play.Do("click " + Views + "EnterLevelAlertView/EnterButton");
        Play.Until(() => SceneManager.GetActiveScene().name == "BattleScene");
        // Entering spends one of the five lives. The archive on disk already holds 4 when the
        // battle scene is active, and no dialog is left current.
        Assert.Equal(4, LocalUser.Instance.life);
        Assert.Equal(4, (int)Archive(dir)["life"]);
        Assert.Null(Current());

        // Back in the lobby the same dialog enters again.
        Director.Instance.LoadLobby();
        Play.Until(() => Play.Screen().Contains("LevelButton(Clone)"));
        Play.Do("click " + Level1);
        Play.Wait(0.5f);
        Play.Do("click " + Views + "EnterLevelAlertView/EnterButton");
        Play.Until(() => SceneManager.GetActiveScene().name == "BattleScene");
        // The second entry spends another life, leaving 3.
        Assert.Equal(3, LocalUser.Instance.life);
        Assert.Empty(Play.Errors());
    }

    [Fact]
    public void TheMapShowsStarsOpenAndClosedLevelsThePlayerAndTheLockWhoseDialogTellsTheStarsNeeded()
    {
        string dir = EnterLobby();
        LocalUser user = LocalUser.Instance;
        // Level 3 is reached with 2 stars in all. Level 1 has 2 stars and levels 2 and 3 have
        // none. The archive is saved and the lobby is started again on the same folder, so the map
        // is built from these values.
        user.level = 3;
        user.stars = 2;
        for (int id = 1; id <= 3; ++id)
        {
            user.levelInfos[id] = new LocalUser.LevelInfo { levelId = id, star = id == 1 ? 2 : 0 };
        }
        user.SaveArchive();
        EnterLobby(dir);
        Play.Wait(0.5f);

        // Level 1 shows its second star but not its third.
        Assert.True(Engine.FindByPath(Level1 + "/Star2").activeSelf);
        Assert.False(Engine.FindByPath(Level1 + "/Star3").activeSelf);
        string screen = Play.Screen();
        string module2 = Map + "Modules/Cell(Clone)/LevelMapModule2(Clone)/";
        // Buttons exist up to level 4, the next level, which carries a lock. There is no button
        // for level 5.
        Assert.Contains("Slot3/LevelButton(Clone)/LevelIdText: 3", screen);
        Assert.Contains(module2 + "Slot4/LevelButton(Clone)/LevelIdText: 4", screen);
        Assert.Contains(module2 + "Slot4/LevelLock(Clone)", screen);
        Assert.DoesNotContain("Slot5/LevelButton", screen);
        // The player's icon stands 40 units above the next level, in the second module.
        Transform content = Engine.FindByPath(Map + "LocalUserIcon").transform.parent;
        // Slot4's world position is turned into the content's local space, where the icon's
        // localPosition lives. The asserts compare both to one decimal place.
        Vector3 next = content.InverseTransformPoint(Engine.FindByPath(module2 + "Slot4").transform.position);
        Vector3 icon = Engine.FindByPath(Map + "LocalUserIcon").transform.localPosition;
        Assert.Equal(next.x, icon.x, 1);
        Assert.Equal(next.y + 40, icon.y, 1);

        Play.Do("click " + module2 + "Slot4/LevelLock(Clone)");
        Play.Wait(0.5f);
        // The lock's dialog shows the stars owned against the stars needed, here 2 of 3.
        Assert.Contains("LockAlertView/StarText: (2/3)", Play.Screen());
    }

    [Fact]
    public void AnOpenDialogCoversTheMapSoTheLockTakesATapOnlyOnceItCloses()
    {
        EnterLobby();
        string lockButton = Map + "Modules/Cell(Clone)/LevelMapModule2(Clone)/Slot4/LevelLock(Clone)";
        Play.Do("click " + Level1);
        Play.Wait(0.5f);
        Play.Do("click " + lockButton);
        // The screen lists a button that lies under an open dialog as taking no clicks.
        Assert.Contains("button " + lockButton + " (takes no clicks)", Play.Screen());
        Play.Do("click " + Views + "EnterLevelAlertView/CloseButton");
        Play.Wait(0.5f);
        // Closing the level dialog leaves no current view.
        Assert.Null(Current());

        Play.Do("click " + lockButton);
        Play.Wait(0.5f);
        Assert.Equal("LockAlertView", Current().name);
    }

    [Fact]
    public void WithNoLivesEnterOpensTheBuyHealthViewAndBuyingALifeSpendsGems()
    {
        EnterLobby();
        LocalUser user = LocalUser.Instance;
        // Subtracting the current count brings lives to zero, and ChangeLife reports success.
        Assert.True(user.ChangeLife(-user.life));
        Play.Do("click " + Level1);
        Play.Wait(0.5f);
        Play.Do("click " + Views + "EnterLevelAlertView/EnterButton");
        Play.Wait(1f);
        // With no life, Enter opens the buy-health view over the level dialog, and the scene stays
        // the lobby.
        Assert.Equal("BuyHealthView", Current().name);
        Assert.Equal("LobbyScene", SceneManager.GetActiveScene().name);
        Assert.Contains("BuyHealthView/HealthText: 0/5", Play.Screen());

        int gem = user.gem;
        Play.Do("click " + Views + "BuyHealthView/BuyHealthBars/BuyHealthBar1/BuyButton");
        Play.Wait(1f);
        Assert.Equal(1, user.life);
        // Bar 1 buys one life for 20 gems. The view and the top bar show the new counts.
        Assert.Equal(gem - 20, user.gem);
        Assert.Contains("BuyHealthView/HealthText: 1/5", Play.Screen());
        Assert.Contains("TopBar/LifeText: 1", Play.Screen());
        Assert.Contains("TopBar/GemText: " + (gem - 20), Play.Screen());

        // The buy-health view was pushed over the level dialog, which is current again when it closes.
        Play.Do("click " + Views + "BuyHealthView/CloseButton");
        Play.Wait(0.5f);
        Assert.Equal("EnterLevelAlertView", Current().name);
        Play.Do("click " + Views + "EnterLevelAlertView/EnterButton");
        Play.Until(() => SceneManager.GetActiveScene().name == "BattleScene");
        // Entering now spends the bought life, leaving 0.
        Assert.Equal(0, user.life);
    }

    [Fact]
    public void FillingLivesCostsByTheMissingOnesAndTooFewGemsAskForTheShop()
    {
        EnterLobby();
        LocalUser user = LocalUser.Instance;
        // With 3 of 5 lives missing, bar 3 costs 35 gems. Buying it fills lives back to 5 at once,
        // with no wait.
        Assert.True(user.ChangeLife(-3));
        Play.Do("click LobbyCanvas/TopBar/AddLifeButton");
        Play.Wait(0.5f);
        Assert.Contains("BuyHealthBar3/GemCostText: 35", Play.Screen());
        int gem = user.gem;
        Play.Do("click " + Views + "BuyHealthView/BuyHealthBars/BuyHealthBar3/BuyButton");
        Assert.Equal(5, user.life);
        Assert.Equal(gem - 35, user.gem);

        Assert.True(user.ChangeLife(-1));
        user.gem = 10;
        // The log is cleared so that only the lines from this click are searched.
        Play.Log.Clear();
        // One life is missing and only 10 gems are left against bar 1's 20. The purchase is
        // refused, lives and gems are unchanged, and the shop scene is named in the log.
        Play.Do("click " + Views + "BuyHealthView/BuyHealthBars/BuyHealthBar1/BuyButton");
        Play.Wait(0.5f);
        Assert.Equal(4, user.life);
        Assert.Equal(10, user.gem);
        Assert.Contains(Play.Log, l => l.Contains("ShopScene"));
    }

    [Fact]
    public void TheSettingToggleSoundAndMusicAndAreKeptAcrossARestart()
    {
        string dir = EnterLobby();
        Play.Do("click LobbyCanvas/LevelMap/SettingButton");
        Play.Wait(0.5f);
        Play.Do("click " + Views + "SettingView/MusicToggle", "click " + Views + "SettingView/SoundToggle");
        // Music off silences the lobby's audio source, and sound off sets the global AudioListener
        // volume to 0.
        Assert.Equal(0f, Lobby.Instance.audioSource.volume);
        Assert.Equal(0f, AudioListener.volume);

        // Starting again on the same save folder keeps both off, and the music toggle reads off.
        EnterLobby(dir);
        Assert.Equal(0f, Lobby.Instance.audioSource.volume);
        Assert.Equal(0f, AudioListener.volume);
        Play.Do("click LobbyCanvas/LevelMap/SettingButton");
        Play.Wait(0.5f);
        Assert.Contains("SettingView/MusicToggle: off", Play.Screen());
        Play.Do("click " + Views + "SettingView/MusicToggle");
        // Turning music on again restores the source's full volume.
        Assert.Equal(1f, Lobby.Instance.audioSource.volume);
    }

    [Fact]
    public void EscapeOpensTheExitDialogOnlyWhenNoOtherIsShownAndItsConfirmQuits()
    {
        EnterLobby();
        Play.Do("click LobbyCanvas/LevelMap/SettingButton");
        Play.Wait(0.5f);
        Play.Do("key Escape");
        // With the settings view open, Escape opens nothing else, and the settings view stays
        // current.
        Assert.Equal("SettingView", Current().name);
        Play.Do("click " + Views + "SettingView/CloseButton");
        Play.Wait(0.5f);
        Play.Do("key Escape");
        Play.Wait(0.5f);
        Assert.Contains("ExitGameAlertView/ConfirmButton", Play.Screen());
        Play.Do("click " + Views + "ExitGameAlertView/ConfirmButton");
        // Confirming asks the engine to quit, which Engine.quitRequested records.
        Assert.True(Engine.quitRequested);
    }

    [Fact]
    public void TheTopBarCountsTheRefillDownAndShowsFullLivesWhenItEnds()
    {
        EnterLobby();
        LocalUser user = LocalUser.Instance;
        // At full lives the top bar shows the max-health text.
        Assert.Contains("TopBar/MaxHealthText", Play.Screen());
        Assert.True(user.ChangeLife(-1));
        Play.Wait(0.1f);
        Assert.Contains("TopBar/LifeText: 4", Play.Screen());
        // Losing a life starts the refill countdown.
        Assert.Contains("TopBar/LifeTimerText: 29:59", Play.Screen());
        TimerManager.timeDiff += 65;
        Play.Wait(0.1f);
        // Moving the clock 65 seconds ahead takes 29:59, 1799 seconds, down to 1734 seconds, which
        // is 28:54.
        Assert.Contains("TopBar/LifeTimerText: 28:54", Play.Screen());
        // Adding a whole refill duration ends the countdown. The life is back, the timer text is
        // gone and the max text returns.
        TimerManager.timeDiff += LobbyMeta.lifeRecoverDuration;
        Play.Wait(0.1f);
        // The offset is reset before the asserts, so nothing after them sees a shifted clock.
        TimerManager.timeDiff = 0;
        Assert.Contains("TopBar/LifeText: 5", Play.Screen());
        Assert.DoesNotContain("LifeTimerText", Play.Screen());
        Assert.Contains("TopBar/MaxHealthText", Play.Screen());
    }

    [Fact]
    public void TheLogoFollowsTheLanguageAndPlatformAndTheLayoutFollowsTheScreenRatio()
    {
        // With Chinese as the language, the Chinese logo shows and neither the English logo nor
        // the App Store logo does. The top bar's text uses the localized string and the CNFont
        // font.
        EnterLobby(null, "--language", "cn");
        string screen = Play.Screen();
        Assert.Contains("Logo/LogoCN", screen);
        Assert.DoesNotContain("LogoEN", screen);
        Assert.DoesNotContain("AppStoreLogo", screen);
        Text maxHealth = Engine.FindByPath("LobbyCanvas/TopBar/MaxHealthText").GetComponent<Text>();
        Assert.Equal(TextManager.GetLocalizedText("ui_max_health"), maxHealth.text);
        Assert.Same(ResourceCarrier.GetFontByName("CNFont"), maxHealth.font);
        // The default screen gives the lobby camera an orthographic size of 6.4.
        Assert.Equal(6.4f, Engine.FindByPath("LobbyCamera").GetComponent<Camera>().orthographicSize);

        // A 768x1024 screen, a 3:4 ratio, hides the logo, sets the camera size to 4.8, matches the
        // canvas fully by height and scales the top bar to 0.8.
        EnterLobby(null, "--screen", "768x1024");
        Assert.DoesNotContain("Logo", Play.Screen());
        Assert.Equal(4.8f, Engine.FindByPath("LobbyCamera").GetComponent<Camera>().orthographicSize);
        Assert.Equal(1f, Engine.FindByPath("LobbyCanvas").GetComponent<CanvasScaler>().matchWidthOrHeight);
        Assert.Equal(0.8f, Engine.FindByPath("LobbyCanvas/TopBar").transform.localScale.x);
    }

    [Fact]
    public void TheLobbyKeepsTheEditorsSettingsOfTheSameFolder()
    {
        string levels = Play.NewDir();
        // The editor saves its settings into the new save folder, and the lobby is then entered
        // from that same folder.
        string dir = Play.Start("LevelEditorScene");
        Play.Do("type LevelEditor/Settings/Path " + levels, "type LevelEditor/Settings/User alice",
            "type LevelEditor/Settings/Password secret", "click LevelEditor/Settings/Save",
            "click LevelEditor/AlertViewManager/TextAlert/CloseButton");
        EnterLobby(dir);
        // What the player writes when it quits.
        PlayerPrefs.Save();
        // Restarting the editor on that folder must still show the path and user it saved.
        Play.Start("LevelEditorScene", dir);
        string screen = Play.Screen() + "\n";
        Assert.Contains("input  LevelEditor/Settings/Path: " + levels + "\n", screen);
        Assert.Contains("input  LevelEditor/Settings/User: alice\n", screen);
    }

    [Fact]
    public void ABarWithTheLifeTextAloneShowsFullLives()
    {
        string dir = EnterLobby();
        LocalUser user = LocalUser.Instance;
        // The class allows a bar without the timer text, e.g. one that shows the lives alone.
        TopBar bar = ViewKit.Node("LifeBar", Engine.FindByPath("LobbyCanvas").transform, typeof(RectTransform), typeof(TopBar)).GetComponent<TopBar>();
        // Only the life text and the max-health object are set, so the timer text stays null.
        bar.lifeText = ViewKit.Label("LifeText", bar.transform);
        bar.maxHealthTextObj = ViewKit.Label("MaxHealthText", bar.transform).gameObject;
        Play.Wait(0.1f);
        // After a frame the bar shows the five lives.
        Assert.Equal("5", bar.lifeText.text);
        Assert.True(user.ChangeLife(-1));
        Assert.True(user.ChangeLife(1));
        // Losing and regaining a life brings the count back to five without a timer text to
        // update. The max text stays shown and the archive holds 5.
        Assert.Equal("5", bar.lifeText.text);
        Assert.True(bar.maxHealthTextObj.activeSelf);
        Assert.Equal(5, (int)Archive(dir)["life"]);
        Assert.Empty(Play.Errors());
    }
}
