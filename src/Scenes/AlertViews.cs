/*
 * The AlertViewManager prefab with every view the code shows by name, each hidden over a full-screen
 * raycast background, its fields and buttons wired to the view's own methods (so that the manager's clone calls the clone), and the
 * ShareImageCarrier prefab that registers the share images.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Headless;

public static class AlertViews
{
    /// <summary>
    /// Registers the two prefab builders under their resource paths.
    /// </summary>
    public static void Register()
    {
        Engine.RegisterPrefab("Prefabs/AlertViewManager", BuildManager);
        Engine.RegisterPrefab("Prefabs/ShareImageCarrier", BuildShareImageCarrier);
    }

    /// <summary>
    /// The views built here are all children of the manager's root.
    /// AlertViewManager.GetAlertViewByName searches its children, inactive ones included, by
    /// GameObject name, so each name given to View must equal the string the code passes to
    /// ShowAlertView or HideAlertView.
    /// </summary>
    static GameObject BuildManager()
    {
        // The root panel carries the AlertViewManager component itself, which is what puts every
        // view below under the manager's child search.
        Transform root = ViewKit.Panel("AlertViewManager", null, typeof(AlertViewManager));

        ExitGameAlertView exitGame = View<ExitGameAlertView>(root, "ExitGameAlertView");
        Localized("ContentText", exitGame.transform, "ui_exit_game_content");
        // The handler is bound to this view instance's own method, so a clone of the prefab calls
        // its own clone of the view.
        ViewKit.Button("ConfirmButton", exitGame.transform, exitGame.OnGemButtonClicked);

        LockAlertView lockView = View<LockAlertView>(root, "LockAlertView");
        Localized("ContentText", lockView.transform, "ui_lock_alert_content");
        lockView.starText = ViewKit.Label("StarText", lockView.transform);

        // Both level views share the EnterLevelAlertView type and differ in name and in target
        // image count: three for a plain level, one for a boss level.
        EnterLevel(root, "EnterLevelAlertView", 3);
        EnterLevel(root, "EnterBossLevelAlertView", 1);

        SettingView setting = View<SettingView>(root, "SettingView");
        setting.soundToggle = ViewKit.Toggle("SoundToggle", setting.transform, setting.OnSoundToggleValueChanged);
        setting.musicToggle = ViewKit.Toggle("MusicToggle", setting.transform, setting.OnMusicToggleValueChanged);
        setting.shareButton = ViewKit.Button("ShareButton", setting.transform, setting.OnShareButtonClicked);
        setting.homeButton = ViewKit.Button("HomeButton", setting.transform, setting.OnHomeButtonClicked);
        setting.exitButton = ViewKit.Button("ExitButton", setting.transform, setting.OnExitButtonClicked);
        setting.retryButton = ViewKit.Button("RetryButton", setting.transform, setting.OnRetryButtonClicked);

        BuyHealth(root);

        LoseAlertView lose = View<LoseAlertView>(root, "LoseAlertView");
        lose.levelIdText = ViewKit.Label("LevelIdText", lose.transform);
        ViewKit.Button("RetryButton", lose.transform, lose.OnRetryButtonClicked);

        WinAlertView win = View<WinAlertView>(root, "WinAlertView");
        win.levelIdText = ViewKit.Label("LevelIdText", win.transform);
        win.scoreText = ViewKit.Label("ScoreText", win.transform);
        win.starObjs = Stars(win.transform, 3);
        ViewKit.Button("NextButton", win.transform, win.OnNextButtonClicked);
        ViewKit.Button("ShareButton", win.transform, win.OnShareButtonClicked);

        ReviveAlertView revive = View<ReviveAlertView>(root, "ReviveAlertView");
        revive.descriptionText = ViewKit.Label("DescriptionText", revive.transform);
        revive.gemCostText = ViewKit.Label("GemCostText", revive.transform);
        revive.addMoveCountText = ViewKit.Label("AddMoveCountText", revive.transform);
        ViewKit.Button("GemButton", revive.transform, revive.OnGemButtonClicked);
        revive.freeButton = ViewKit.Button("FreeButton", revive.transform, revive.OnFreeButtonClicked);

        ExitBattleAlertView exitBattle = View<ExitBattleAlertView>(root, "ExitBattleAlertView");
        ViewKit.Button("ConfirmButton", exitBattle.transform, exitBattle.OnGemButtonClicked);

        TutorialView tutorial = View<TutorialView>(root, "TutorialView");
        tutorial.tutorialObjContainer = ViewKit.Panel("TutorialObjContainer", tutorial.transform);
        tutorial.tutorialText = ViewKit.Label("TutorialText", tutorial.transform);

        // The mask view gets no close button, so nothing here wires it to OnCloseButtonClicked.
        // Tapping its mask calls OnMaskClicked instead.
        TutorialMaskView mask = View<TutorialMaskView>(root, "TutorialMaskView", false);
        mask.maskObj = ViewKit.Button("Mask", mask.transform, mask.OnMaskClicked).gameObject;
        mask.contentText = ViewKit.Label("ContentText", mask.transform);

        BuyMagicItem(root);

        TextAlertView text = View<TextAlertView>(root, "TextAlert");
        text.titleText = ViewKit.Label("TitleText", text.transform);
        text.contentText = ViewKit.Label("ContentText", text.transform);
        return root.gameObject;
    }

    // A hidden full-screen view on a raycast background that keeps taps from what lies beneath, with a close
    // button unless it has none.
    static T View<T>(Transform manager, string name, bool closeButton = true) where T : AlertViewBehaviour
    {
        // The Image added to the panel is the raycast background that catches taps meant for what
        // lies beneath.
        GameObject go = ViewKit.Panel(name, manager, typeof(Image)).gameObject;
        // A view must start inactive. HideAlertView treats an inactive view as one still waiting
        // in the list. When the current view hides, the next one is only presented if it is
        // inactive. A view left active would never have Enter run. Because the view component is
        // added while the object is inactive, Unity holds back its Awake and OnEnable until
        // Present activates it.
        go.SetActive(false);
        T view = go.AddComponent<T>();
        if (closeButton)
        {
            // The close button ends in HideAlertView(this, null), so the view's exit action runs
            // before it deactivates.
            ViewKit.Button("CloseButton", go.transform, view.OnCloseButtonClicked);
        }
        return view;
    }

    // A label whose authored text is a text key, shown in the player's language.
    public static Text Localized(string name, Transform parent, string key)
    {
        // The label's text is the key itself. The TextLocalizer added next works on that text.
        Text label = ViewKit.Label(name, parent, key);
        label.gameObject.AddComponent<TextLocalizer>();
        return label;
    }

    public static List<GameObject> Stars(Transform parent, int count)
    {
        List<GameObject> stars = new List<GameObject>();
        // Numbering starts at 1, so a count of 3 yields Star1, Star2 and Star3 in list order. Each
        // star uses the same "Star" sprite.
        for (int i = 1; i <= count; ++i)
        {
            stars.Add(ViewKit.Picture("Star" + i, parent, "Star").gameObject);
        }
        return stars;
    }

    static void EnterLevel(Transform root, string name, int targetImages)
    {
        EnterLevelAlertView view = View<EnterLevelAlertView>(root, name);
        view.titleText = ViewKit.Label("TitleText", view.transform);
        view.levelModeText = ViewKit.Label("LevelModeText", view.transform);
        view.starObjs = Stars(view.transform, 3);
        view.targetImageObjs = new List<GameObject>();
        // Numbering starts at 0: a boss level, with targetImages 1, gets only TargetImage0, which
        // shows sprite TargetIcon0.
        for (int i = 0; i < targetImages; ++i)
        {
            view.targetImageObjs.Add(ViewKit.Picture("TargetImage" + i, view.transform, "TargetIcon" + i).gameObject);
        }
        view.lifeCostText = ViewKit.Label("LifeCostText", view.transform);
        // The heart is a child of the cost label, so it moves and hides along with that label.
        ViewKit.Picture("Heart", view.lifeCostText.transform, "Heart");
        ViewKit.Button("EnterButton", view.transform, view.OnEnterButtonClicked);
    }

    static void BuyHealth(Transform root)
    {
        BuyHealthView view = View<BuyHealthView>(root, "BuyHealthView");
        view.heartObj = ViewKit.Picture("Heart", view.transform, "Heart").gameObject;
        view.healthText = ViewKit.Label("HealthText", view.transform);
        view.timeLeftTextsObj = ViewKit.Panel("TimeLeftTexts", view.transform).gameObject;
        // The time label sits under the TimeLeftTexts panel, so switching timeLeftTextsObj shows
        // or hides both of them together.
        view.timeText = ViewKit.Label("TimeText", view.timeLeftTextsObj.transform);
        view.maxHealthTextObj = Localized("MaxHealthText", view.transform, "ui_max_health").gameObject;
        view.buyHealthBarsObj = ViewKit.Panel("BuyHealthBars", view.transform).gameObject;
        view.buyHealthBars = new List<BuyHealthBar>();
        // One row a health product of the Product config: 1 life, 3 lives, fill up.
        for (int id = 1; id <= 3; ++id)
        {
            BuyHealthBar bar = ViewKit.Panel("BuyHealthBar" + id, view.buyHealthBarsObj.transform, typeof(BuyHealthBar)).GetComponent<BuyHealthBar>();
            bar.healthProductMetaId = id;
            // Each bar keeps a reference back to the view that owns it.
            bar.parentView = view;
            bar.addHealthCountText = ViewKit.Label("AddHealthCountText", bar.transform);
            bar.descriptionText = ViewKit.Label("DescriptionText", bar.transform);
            bar.gemCostText = ViewKit.Label("GemCostText", bar.transform);
            ViewKit.Button("BuyButton", bar.transform, bar.OnBuyButtonClicked);
            view.buyHealthBars.Add(bar);
        }
        view.fullHealthViewObj = ViewKit.Panel("FullHealthView", view.transform).gameObject;
        view.shareBarObj = ViewKit.Panel("ShareBar", view.transform).gameObject;
        view.shareRewardHealthText = ViewKit.Label("ShareRewardHealthText", view.shareBarObj.transform);
        // The share button lives under ShareBar, so hiding shareBarObj also hides the button and
        // the reward label.
        ViewKit.Button("ShareButton", view.shareBarObj.transform, view.OnSharedButtonClicked);
    }

    static void BuyMagicItem(Transform root)
    {
        BuyMagicItemView view = View<BuyMagicItemView>(root, "BuyMagicItemView");
        view.cards = new List<BuyItemCard>();
        view.magicButtonBorderLights = new List<GameObject>();
        view.magicButtonShadow = new List<GameObject>();
        view.magicItemButtons = new List<MagicItemButton>();
        // With allowSwitchOff set, every card's toggle in the group may be off at the same moment,
        // so the view can open with no card chosen.
        ToggleGroup group = ViewKit.Panel("Cards", view.transform, typeof(ToggleGroup)).GetComponent<ToggleGroup>();
        group.allowSwitchOff = true;
        Transform buttons = ViewKit.Panel("MagicItemButtons", view.transform);
        // Card n sells item product n, whose item is SubMagicItem.Type n.
        for (int n = 1; n <= 3; ++n)
        {
            // The Animator is added on the card's own panel, and the next lines read it back from
            // that same object.
            BuyItemCard card = ViewKit.Panel("BuyItemCard" + n, group.transform, typeof(BuyItemCard), typeof(Animator)).GetComponent<BuyItemCard>();
            card.itemProductId = n;
            card.parentView = view;
            card.animator = card.GetComponent<Animator>();
            card.toggle = ViewKit.Toggle("Toggle", card.transform, card.OnToggleValueChanged, false);
            // Joining the group makes the cards exclusive: switching one card on switches the
            // others off.
            card.toggle.group = group;
            card.itemIcon = ViewKit.Picture("ItemIcon", card.transform);
            card.countText = ViewKit.Label("CountText", card.transform);
            card.buyCostText = ViewKit.Label("BuyCostText", card.transform);
            card.magicItemNameText = ViewKit.Label("MagicItemNameText", card.transform);
            ViewKit.Button("BuyButton", card.transform, card.OnBuyButtonClicked);
            view.cards.Add(card);

            // The shadow is added to the same parent just before its button. Later siblings draw
            // on top in Unity UI, so each shadow sits beneath its button.
            view.magicButtonShadow.Add(ViewKit.Picture("Shadow" + n, buttons, "MagicItemShadow").gameObject);
            MagicItemButton button = ViewKit.Panel("MagicItemButton" + n, buttons, typeof(MagicItemButton)).GetComponent<MagicItemButton>();
            button.type = (SubMagicItem.Type)n;
            // The buy button and the count button both call the same OnClickedInBuyView handler.
            button.buyButton = ViewKit.Button("BuyButton", button.transform, button.OnClickedInBuyView);
            button.countButton = ViewKit.Button("CountButton", button.transform, button.OnClickedInBuyView);
            button.countText = ViewKit.Label("CountText", button.countButton.transform);
            GameObject light = ViewKit.Picture("BorderLight", button.transform, "MagicItemBorderLight").gameObject;
            // Each border light starts hidden. Its index in magicButtonBorderLights matches that
            // of its button in magicItemButtons, and of its card, all at n − 1.
            light.SetActive(false);
            view.magicButtonBorderLights.Add(light);
            view.magicItemButtons.Add(button);
        }
        // The container and the text are added after the cards and buttons, so as later siblings
        // they draw on top of them.
        view.tutorialObjContainer = ViewKit.Panel("TutorialObjContainer", view.transform);
        view.tutorialText = ViewKit.Label("TutorialText", view.transform);
    }

    static GameObject BuildShareImageCarrier()
    {
        ResourceCarrier carrier = ViewKit.Node("ShareImageCarrier", null, typeof(ResourceCarrier)).GetComponent<ResourceCarrier>();
        // ResourceCarrier.Awake registers textures by asset name, so these four names are the keys
        // that GetTextureByName must be given.
        foreach (string name in new[] { "ShareImageCN", "ShareImageEN", "ShareImageCN_ad", "ShareImageEN_ad" })
        {
            // The texture is 4 × 4, and its name is set before it is added, because registration
            // reads the name.
            Texture2D texture = new Texture2D(4, 4);
            texture.name = name;
            carrier.textures.Add(texture);
        }
        return carrier.gameObject;
    }
}
