/*
 * LobbyScene: the Lobby with its music, the level map (a scroll list of map modules holding the
 * level slots, the player's icon, the settings button), the top bar, and the prefabs the map
 * loads: LevelMapModule<N>, LevelButton and LevelLock. The level slots sit where the LevelInfo
 * config places its levels. The canvas follows the screen's ratio; the logo the language and
 * platform.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Headless;

/// <summary>
/// Register hooks Build up as the lobby scene's builder and adds prefab builders for map modules 2
/// to 9, the level button and the level lock. Build makes the lobby's camera, music and canvas,
/// then the level map. The map is a vertical scroll list whose content stacks the in-scene first
/// module at the bottom, with a CollectionView for the remaining modules above it. Build also adds
/// the top bar, the logo variants and a 3:4 screen-ratio filter that drives handlers on the canvas,
/// camera, top bar and logo. Slots reads LevelInfoMeta for both the first module and each module
/// prefab, placing one empty transform for each level of that module.
/// </summary>
public static class LobbyScene
{
    const float kWidth = 720;
    const float kFirstModuleHeight = 1000;
    // LevelMap places the modules above the first one 750 units apart.
    const float kModuleHeight = 750;
    /// <summary>
    /// Module 1 is built inside the scene, so prefabs are registered for module indices 2 through 9
    /// only.
    /// </summary>
    const int kMaxModules = 9;

    public static void Register()
    {
        Engine.RegisterScene(Director.kSceneNameLobby, Build);
        for (int index = 2; index <= kMaxModules; ++index)
        {
            // A C# for loop shares one variable across iterations. Copying it gives each lambda
            // its own index; without the copy, every prefab would see the final value.
            int moduleIndex = index;
            Engine.RegisterPrefab("Prefabs/LevelMapModule" + moduleIndex, () =>
            {
                RectTransform root = Box("LevelMapModule" + moduleIndex, null, kWidth, kModuleHeight);
                Slots(root.gameObject.AddComponent<LevelMapModule>(), root, moduleIndex);
                return root.gameObject;
            });
        }
        Engine.RegisterPrefab("Prefabs/LevelButton", BuildLevelButton);
        Engine.RegisterPrefab("Prefabs/LevelLock", BuildLevelLock);
    }

    static void Build()
    {
        Camera camera = ViewKit.Camera("LobbyCamera", null, false);
        Lobby lobby = ViewKit.Node("Lobby").AddComponent<Lobby>();
        ViewKit.Music(lobby.gameObject, "LobbyMusic");
        Canvas canvas = ViewKit.Canvas("LobbyCanvas", null, camera);

        LevelMap levelMap = ViewKit.Panel("LevelMap", canvas.transform, typeof(LevelMap)).GetComponent<LevelMap>();
        // Created inactive, so the Awake and OnEnable of its components wait until it is
        // activated.
        levelMap.gameObject.SetActive(false);
        lobby.levelMap = levelMap;
        ScrollRect panel = ViewKit.Panel("LevelListPanel", levelMap.transform, typeof(ScrollRect)).GetComponent<ScrollRect>();
        panel.horizontal = false;
        panel.viewport = ViewKit.Panel("Viewport", panel.transform);
        // The content stacks the first module at the bottom and the other modules above it.
        float modulesHeight = kModuleHeight * ((int)LobbyMeta.levelMapModulesCount - 1);
        float height = kFirstModuleHeight + modulesHeight;
        panel.content = Box("Content", panel.viewport, kWidth, height);
        levelMap.levelListPanel = panel;

        // Box offsets from the content's center. With a height of 7000, y is (1000 - 7000) / 2 =
        // -3000, so this module spans -3500 to -2500 and its bottom meets the content's bottom.
        levelMap.firstLevelModule = Box("FirstLevelModule", panel.content, kWidth, kFirstModuleHeight, (kFirstModuleHeight - height) / 2)
            .gameObject.AddComponent<LevelMapModule>();
        // Slots for module 1 go into a stretched Frame panel inside the module rather than onto
        // the module itself.
        Slots(levelMap.firstLevelModule, ViewKit.Panel("Frame", levelMap.firstLevelModule.transform), 1);

        // With a height of 7000, y is (7000 - 6000) / 2 = 500, so the box spans -2500 to 3500 and
        // starts right at the first module's top edge.
        CollectionView modules = Box("Modules", panel.content, kWidth, modulesHeight, (height - modulesHeight) / 2)
            .gameObject.AddComponent<CollectionView>();
        modules.scrollRect = panel;
        // The collection's content is this Modules box, not the scroll rect's whole content.
        modules.contentView = modules.transform as RectTransform;
        modules.direction = CollectionView.Direction.Vertical;
        // The cell template has the size of one module and is a child of the Modules box.
        modules.cellTempate = Box("Cell", modules.transform, kWidth, kModuleHeight);
        modules.cellTempate.gameObject.AddComponent<LevelMapModuleCell>();
        levelMap.levelMapCollectionView = modules;

        // The player icon hangs directly under the scroll content, at its center, and not under
        // any module.
        levelMap.localUserIcon = ViewKit.Picture("LocalUserIcon", panel.content, "LocalUserIcon").gameObject;
        ViewKit.Button("SettingButton", levelMap.transform, levelMap.OnSettingButtonClicked);

        TopBar topBar = ViewKit.Node("TopBar", canvas.transform, typeof(RectTransform), typeof(TopBar)).GetComponent<TopBar>();
        topBar.lifeText = ViewKit.Label("LifeText", topBar.transform);
        topBar.lifeTimerText = ViewKit.Label("LifeTimerText", topBar.transform);
        topBar.maxHealthTextObj = AlertViews.Localized("MaxHealthText", topBar.transform, "ui_max_health").gameObject;
        topBar.gemText = ViewKit.Label("GemText", topBar.transform);
        ViewKit.Button("AddLifeButton", topBar.transform, topBar.OnAddLifeButtonClicked);
        ViewKit.Button("AddGemButton", topBar.transform, topBar.OnAddGemButtonClicked);

        GameObject logo = ViewKit.Node("Logo", canvas.transform, typeof(RectTransform));
        // The two labels share one language list and differ only in name, text and
        // activeWhenLocal, which is true for the CN label and false for the EN one.
        foreach (bool chinese in new[] { true, false })
        {
            GameObjectLocalizer localizer = ViewKit.Label(chinese ? "LogoCN" : "LogoEN", logo.transform, chinese ? "LogoCN" : "LogoEN")
                .gameObject.AddComponent<GameObjectLocalizer>();
            localizer.localLanguages = new List<SystemLanguage> { SystemLanguage.Chinese, SystemLanguage.ChineseSimplified };
            localizer.activeWhenLocal = chinese;
        }
        PlatformFilter appStoreLogo = ViewKit.Label("AppStoreLogo", logo.transform, "AppStoreLogo").gameObject.AddComponent<PlatformFilter>();
        appStoreLogo.platform = RuntimePlatform.Android;
        appStoreLogo.isActive = false;

        // On a 3:4 screen the canvas matches the height, the camera shows less, the top bar
        // shrinks and the logo makes room.
        ScreenRatiosFilter filter = canvas.gameObject.AddComponent<ScreenRatiosFilter>();
        filter.ratios = new List<Vector2> { new Vector2(3, 4) };
        filter.fitType = ScreenRatiosFilter.FitType.Anyone;
        ScreenRatiosSetCanvasMatchHandler match = canvas.gameObject.AddComponent<ScreenRatiosSetCanvasMatchHandler>();
        match.scaler = canvas.GetComponent<CanvasScaler>();
        match.matchOnFit = 1;
        ScreenRatiosSetCameraSizeHandler size = camera.gameObject.AddComponent<ScreenRatiosSetCameraSizeHandler>();
        size.camera = camera;
        // This shrinks the orthographic size from the 6.4 that ViewKit.Camera sets to 4.8, which
        // is three quarters of it.
        size.sizeOnFit = 4.8f;
        ScreenRatiosSetScaleHandler scale = topBar.gameObject.AddComponent<ScreenRatiosSetScaleHandler>();
        scale.scaleOnFit = new Vector3(0.8f, 0.8f, 1);
        ScreenRatiosSetActiveHandler hide = logo.AddComponent<ScreenRatiosSetActiveHandler>();
        hide.activeOnFit = false;
        // The four handlers sit on four different objects, and this list ties all of them to the
        // one filter on the canvas.
        filter.hanlders = new List<ScreenRatiosHandler> { match, size, scale, hide };
    }

    /// <summary>
    /// The RectTransform keeps its default centered anchors. That makes sizeDelta the real size and
    /// y an offset from the parent's center.
    /// </summary>
    static RectTransform Box(string name, Transform parent, float width, float height, float y = 0)
    {
        RectTransform rt = ViewKit.Node(name, parent, typeof(RectTransform)).transform as RectTransform;
        rt.sizeDelta = new Vector2(width, height);
        rt.anchoredPosition = new Vector2(0, y);
        return rt;
    }

    // One slot a level of the module, at the level's position in the module.
    static void Slots(LevelMapModule module, Transform frame, int moduleIndex)
    {
        // These are parallel arrays: entry k of each refers to the same level, in the order the
        // dictionary enumerates its values. A module with no levels gets two empty arrays.
        List<Transform> slots = new List<Transform>();
        List<int> ids = new List<int>();
        foreach (LevelInfoMeta.LevelInfo info in LevelInfoMeta.levelInfos.Values)
        {
            if ((int)info.moduleIndex == moduleIndex)
            {
                Transform slot = ViewKit.Node("Slot" + info.metaId, frame, typeof(RectTransform)).transform;
                // The config positions are local to the frame, measured from its pivot.
                slot.localPosition = new Vector3((float)info.localPositionX, (float)info.localPositionY, 0);
                slots.Add(slot);
                ids.Add((int)info.metaId);
            }
        }
        module.levelButtonTransfroms = slots.ToArray();
        module.levelButtonIds = ids.ToArray();
    }

    static GameObject BuildLevelButton()
    {
        LevelButton button = ViewKit.Node("LevelButton", null, typeof(Image), typeof(Button), typeof(LevelButton)).GetComponent<LevelButton>();
        button.button = button.GetComponent<Button>();
        button.button.onClick.AddListener(button.OnClicked);
        button.levelButtonImage = button.GetComponent<Image>();
        button.targetIcon = ViewKit.Picture("TargetIcon", button.transform);
        button.levelIdtext = ViewKit.Label("LevelIdText", button.transform);
        // Stars is asked for 3, and entries 0 to 2 become the one-, two- and three-star objects.
        List<GameObject> stars = AlertViews.Stars(button.transform, 3);
        button.oneStarObj = stars[0];
        button.twoStarObj = stars[1];
        button.threeStarObj = stars[2];
        return button.gameObject;
    }

    static GameObject BuildLevelLock()
    {
        LevelLock levelLock = ViewKit.Node("LevelLock", null, typeof(Image), typeof(Button), typeof(LevelLock)).GetComponent<LevelLock>();
        levelLock.GetComponent<Button>().onClick.AddListener(levelLock.OnClicked);
        // The lock's own image uses a blank sprite named "LevelLock", and its light uses one named
        // "LevelLockLight".
        levelLock.GetComponent<Image>().sprite = ViewKit.Blank("LevelLock");
        levelLock.lockLight = ViewKit.Picture("LockLight", levelLock.transform, "LevelLockLight");
        return levelLock.gameObject;
    }
}
