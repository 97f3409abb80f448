/*
 * The level editor's scene and prefabs: the settings and svn bar with the log, the level
 * fields (LevelInfoEditor), the map (LevelMapEditor) with its templates, its own services and
 * alert manager, and the inactive Battle/BattleUI templates of a test play.
 * Option labels start with "<id>：", the id the editor parses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Headless;

/// <summary>
/// Registers the level editor scene and two prefabs, a bubble and a boss track node, both built
/// from plain components. Build creates a services node whose ResourceCarrier gets one blank sprite
/// per bubble colour and per bubble type. It then builds the editor canvas with its LevelEditor,
/// the settings row, the scrolling log, the inactive test play copies, the level info panel and the
/// map panel, and last an instance of the alert manager prefab. The info and map builders give each
/// editor component its fields by assignment. Each repeated row (rate cell, bubble cell, grid slot,
/// track cell) is built once, switched off and stored in a template field.
/// </summary>
public static class LevelEditorScene
{
    public static void Register()
    {
        Engine.RegisterScene("LevelEditorScene", Build);
        Engine.RegisterPrefab("Prefabs/LevelEditorBubble", () => ViewKit.Node("LevelEditorBubble", null, typeof(SpriteRenderer),
            typeof(Rigidbody2D), typeof(BubbleBehaviour), typeof(LevelEditorBubble)));
        Engine.RegisterPrefab("Prefabs/LevelEditorBossTrackNode", () => ViewKit.Node("LevelEditorBossTrackNode", null, typeof(SpriteRenderer)));
    }

    static void Build()
    {
        GameObject services = ViewKit.Node("Services", null, typeof(DynamicResourceManager), typeof(UpdateManager), typeof(ReplayManager));
        services.GetComponent<ReplayManager>().enabled = false;
        ResourceCarrier carrier = services.AddComponent<ResourceCarrier>();
        // Sprites are named by each member's numeric value, colours first and types after; a
        // colour whose value is 2 gives NormalBubble2.
        foreach (LevelMeta.BubbleColor color in Enum.GetValues(typeof(LevelMeta.BubbleColor)))
        {
            carrier.sprites.Add(ViewKit.Blank("NormalBubble" + (int)color));
        }
        foreach (LevelMeta.BubbleType type in Enum.GetValues(typeof(LevelMeta.BubbleType)))
        {
            carrier.sprites.Add(ViewKit.Blank("SpecialBubble" + (int)type));
        }
        Camera camera = ViewKit.Camera("MainCamera", null, true);
        // Above a test play's canvases, so that its stop button takes clicks.
        Canvas canvas = ViewKit.Canvas("LevelEditor", null, camera);
        canvas.sortingOrder = 1;
        LevelEditor editor = canvas.gameObject.AddComponent<LevelEditor>();

        Transform settings = ViewKit.Panel("Settings", canvas.transform);
        editor.levelConfigFilePathInputField = Field("Path", settings);
        editor.svnUsernameInputField = Field("User", settings);
        editor.svnPasswordInputField = Field("Password", settings);
        ViewKit.Button("Save", settings, editor.OnSaveButtonClicked, "保存");
        ViewKit.Button("UpdateAll", settings, editor.OnUpdateAllLevelsButtonClicked, "更新全部");
        ViewKit.Button("CommitAll", settings, editor.OnCommitAllLevelsButtonClicked, "提交全部");
        // The log is three nested parts: the ScrollRect, the content panel assigned to it, and the
        // Text inside that content.
        editor.outputScrollView = ViewKit.Panel("Output", canvas.transform, typeof(ScrollRect)).GetComponent<ScrollRect>();
        editor.outputScrollView.content = ViewKit.Panel("Content", editor.outputScrollView.transform);
        editor.outputText = ViewKit.Label("Text", editor.outputScrollView.content);

        BuildBattleTemplates(editor);
        editor.infoEditor = BuildInfo(canvas.transform);
        editor.mapEditor = BuildMap(canvas.transform);
        // The game's alert manager (its "TextAlert" view, and the tutorial views a test play shows),
        // drawn over the editor.
        UnityEngine.Object.Instantiate(DynamicResourceManager.GetPrefab("AlertViewManager"), canvas.transform).name = "AlertViewManager";
    }

    /// <summary>
    /// The test play's templates, made by BattleScene's own builder and kept inactive: BattleUI
    /// stays its own root, every other new root (the board, shooter, role, touch canvas...) goes
    /// under Battle so that the copy's references point into the copy. BattleScene's camera is dropped: Battle shakes the editor's main camera.
    /// </summary>
    static void BuildBattleTemplates(LevelEditor editor)
    {
        // Snapshot of every object that exists now. Whatever BattleScene.Build adds is found by
        // comparing against this set, so the editor's own objects are never moved or destroyed
        // below.
        HashSet<GameObject> before = new HashSet<GameObject>(Engine.AllObjects());
        BattleScene.Build();
        // Only new objects without a parent count as roots; their children move with them.
        List<GameObject> roots = Engine.AllObjects().Where(g => g.transform.parent == null && !before.Contains(g)).ToList();
        // Battle and BattleUI are looked up on the root objects themselves, not in their children,
        // and First throws if no new root has the component.
        editor.battle = roots.Select(g => g.GetComponent<Battle>()).First(b => b != null);
        editor.battleUi = roots.Select(g => g.GetComponent<BattleUI>()).First(b => b != null);
        // Every other root is moved under Battle below, so switching Battle off also keeps those
        // roots inactive in the hierarchy.
        editor.battle.gameObject.SetActive(false);
        editor.battleUi.gameObject.SetActive(false);
        foreach (GameObject root in roots)
        {
            if (root.GetComponent<Camera>() != null)
            {
                UnityEngine.Object.DestroyImmediate(root);
            }
            else if (root != editor.battle.gameObject && root != editor.battleUi.gameObject)
            {
                // worldPositionStays true keeps each moved root where BattleScene placed it in
                // world space.
                root.transform.SetParent(editor.battle.transform, true);
            }
        }
    }

    static LevelInfoEditor BuildInfo(Transform parent)
    {
        LevelInfoEditor info = ViewKit.Panel("Info", parent, typeof(LevelInfoEditor)).GetComponent<LevelInfoEditor>();
        Transform t = info.transform;
        info.levelIdInputField = Field("LevelId", t);
        ViewKit.Button("Go", t, info.OnGoButtonClicked, "Go");
        info.playButtonText = ViewKit.Button("Play", t, info.OnPlayButtonClicked, "开始试玩").GetComponentInChildren<Text>();
        ViewKit.Button("Save", t, info.OnSaveButtonClicked, "保存");
        ViewKit.Button("Commit", t, info.OnCommitButtonClicked, "提交");
        // Each option label carries the numeric id before the colon, as Labels builds it.
        info.levelTargetDropDown = Pick("Target", t, Labels(typeof(LevelMeta.LevelMode)));
        // Dropdown index 0 means two colours and index 3 means five.
        info.colorCountDropDown = Pick("Colors", t, new[] { "2", "3", "4", "5" });
        info.roundsInputField = Field("Rounds", t);
        info.oneStarScoreInputField = Field("OneStar", t);
        info.twoStartScoreInputField = Field("TwoStar", t);
        info.threeStartScoreInputField = Field("ThreeStar", t);
        info.opcInputField = Field("Opc", t);
        info.gridLoopInputField = Field("GridLoop", t);
        info.fairyDistributionRowInputField = Field("FairyRow", t);
        info.fairyDistributionCountInputField = Field("FairyCount", t);
        info.popQueueInputField = Field("PopQueue", t);
        for (int i = 0; i <= 5; ++i)
        {
            // Each pass takes its own copy. A for loop shares one variable across passes, so
            // lambdas that captured i would all see 6 after the loop; with color, the button
            // captioned 3 passes 3.
            int color = i;
            ViewKit.Button("PopQueue" + i, t, () => info.OnPopQueueButtonsClicked(color), i.ToString());
        }

        info.birdTargetInfoBarObj = ViewKit.Panel("Bird", t).gameObject;
        info.birdDistributionRowInputField = Field("Row", info.birdTargetInfoBarObj.transform);
        info.birdDistributionCountInputField = Field("Count", info.birdTargetInfoBarObj.transform);
        info.birdCountInputField = Field("Birds", info.birdTargetInfoBarObj.transform);
        info.birdTargetInfoBarObj.SetActive(false);

        info.bossTargetInfoBarObj = ViewKit.Panel("Boss", t).gameObject;
        Transform boss = info.bossTargetInfoBarObj.transform;
        info.bossLifeInputField = Field("Life", boss);
        info.fairyMinCountInputField = Field("FairyMin", boss);
        info.fairyMaxCountInputField = Field("FairyMax", boss);
        info.minTrackLengthInputField = Field("MinTrack", boss);
        info.trackRateIdField = Field("RateId", boss);
        info.trackRateRandomRateField = Field("Rate", boss);
        info.trackRateBubbleView = BubbleView("RateBubbles", boss);
        ViewKit.Button("AddRate", boss, info.OnTrackRateListAddButtonClicked, "添加概率");
        info.trackRateListContent = ViewKit.Panel("Rates", boss);
        // The rate cell template sits inside the rate list and stays inactive, so it is out of
        // view until it is copied.
        BossTrackRateCell rate = ViewKit.Panel("RateCell", info.trackRateListContent, typeof(BossTrackRateCell)).GetComponent<BossTrackRateCell>();
        rate.idField = Field("Id", rate.transform);
        rate.randomRateInputField = Field("Rate", rate.transform);
        rate.bubbleView = BubbleView("Bubbles", rate.transform);
        ViewKit.Button("Remove", rate.transform, rate.OnRemoveButtonClicked, "删除");
        rate.gameObject.SetActive(false);
        info.trackRateCellTemplate = rate;
        info.bossTargetInfoBarObj.SetActive(false);
        return info;
    }

    static LevelMapEditor BuildMap(Transform parent)
    {
        LevelMapEditor map = ViewKit.Panel("Map", parent, typeof(LevelMapEditor)).GetComponent<LevelMapEditor>();
        Transform t = map.transform;
        // The background button is created before its siblings, so the panels and buttons made
        // after it draw over it and take clicks first.
        ViewKit.Button("Background", t, map.OnAnyWhereClicked);
        ScrollRect view = ViewKit.Panel("MapView", t, typeof(ScrollRect)).GetComponent<ScrollRect>();
        // One panel serves as both the ScrollRect's content and the editor's mapViewContent, and
        // the grids container goes inside it, so the grids scroll with the view.
        map.mapViewContent = view.content = ViewKit.Panel("Content", view.transform);
        map.gridsContainer = ViewKit.Panel("Grids", map.mapViewContent);
        // The slot is made with no click action. Its listener is added on the next line, once the
        // LevelMapGridSlot component exists to receive it.
        LevelMapGridSlot slot = ViewKit.Button("Slot", t, null).gameObject.AddComponent<LevelMapGridSlot>();
        slot.GetComponent<Button>().onClick.AddListener(slot.OnClicked);
        // Pointer-enter is handled by SlotPointerEnter, which holds a reference to this same slot.
        slot.gameObject.AddComponent<SlotPointerEnter>().slot = slot;
        slot.selectBorder = ViewKit.Picture("SelectBorder", slot.transform).gameObject;
        slot.selectBorder.SetActive(false);
        slot.gameObject.SetActive(false);
        map.gridSlotTemplate = slot;
        map.newEmptyGridXInputField = Field("X", t);
        map.newEmptyGridYInputField = Field("Y", t);
        ViewKit.Button("NewEmpty", t, map.OnNewEmptyGridButtonClicked, "新建空白格");
        ViewKit.Button("AddBubble", t, map.OnAddBubbleButtonClicked, "添加");
        ViewKit.Button("RemoveBubble", t, map.OnRemoveBubbleButtonClicked, "删除");
        map.normalLevelBubbleConfigPanel = ViewKit.Panel("Normal", t).gameObject;
        map.configBubbleView = BubbleView("Bubbles", map.normalLevelBubbleConfigPanel.transform);

        map.bossLevelBubbleConfigPanel = ViewKit.Panel("Boss", t, typeof(ToggleGroup)).gameObject;
        Transform boss = map.bossLevelBubbleConfigPanel.transform;
        ToggleGroup group = boss.GetComponent<ToggleGroup>();
        map.bossBubbleToggle = ViewKit.Toggle("BossBubble", boss, null, true);
        map.bossTrackHeadToggle = ViewKit.Toggle("TrackHead", boss, null, false);
        map.bossTrackNodeToggle = ViewKit.Toggle("TrackNode", boss, null, false);
        // The three mode toggles share one group, so choosing head or node turns off the boss
        // bubble toggle, which starts on.
        map.bossBubbleToggle.group = map.bossTrackHeadToggle.group = map.bossTrackNodeToggle.group = group;
        map.bossTrackViewContent = ViewKit.Panel("Tracks", boss, typeof(ToggleGroup));
        // allowSwitchOff lets every track cell's toggle be off at once, so no track has to stay
        // selected; the mode group above keeps the default and does not allow this.
        map.bossTrackViewContent.GetComponent<ToggleGroup>().allowSwitchOff = true;
        LevelEditorBossTrackCell track = ViewKit.Panel("TrackCell", map.bossTrackViewContent, typeof(LevelEditorBossTrackCell)).GetComponent<LevelEditorBossTrackCell>();
        track.headPostext = ViewKit.Label("Head", track.transform);
        track.posCountText = ViewKit.Label("Count", track.transform);
        track.selectToggle = ViewKit.Toggle("Select", track.transform, track.OnSelectToggleValueChanged, false);
        track.selectToggle.group = map.bossTrackViewContent.GetComponent<ToggleGroup>();
        ViewKit.Button("Remove", track.transform, track.OnRemoveButtonClicked, "删除");
        track.gameObject.SetActive(false);
        map.bossTrackCellTemplate = track;
        map.bossLevelBubbleConfigPanel.SetActive(false);
        return map;
    }

    /// <summary>A stack of bubble rows: type, colour (shown for Normal) and rocket direction (shown for Rocket).</summary>
    static LevelEditorBubbleView BubbleView(string name, Transform parent)
    {
        LevelEditorBubbleView view = ViewKit.Panel(name, parent, typeof(LevelEditorBubbleView)).GetComponent<LevelEditorBubbleView>();
        view.bubbleViewContent = ViewKit.Panel("Content", view.transform);
        LevelEditorBubbleCell cell = ViewKit.Panel("Cell", view.bubbleViewContent, typeof(LevelEditorBubbleCell)).GetComponent<LevelEditorBubbleCell>();
        cell.bubbleDropDown = Pick("Type", cell.transform, Labels(typeof(LevelMeta.BubbleType)));
        cell.normalColorDropDown = Pick("Color", cell.transform, Labels(typeof(LevelMeta.BubbleColor)));
        // Range(0, 7) gives seven options: ids 0 to 5 read "0：dir0" to "5：dir5", and id 6 reads
        // "6：random".
        cell.rocketDirectionDropDown = Pick("Direction", cell.transform, Enumerable.Range(0, 7).Select(d => d + "：" + (d < 6 ? "dir" + d : "random")));
        cell.rocketDirectionDropDown.gameObject.SetActive(false);
        // The type dropdown's listener is wired on the template before it is switched off and
        // stored.
        cell.bubbleDropDown.onValueChanged.AddListener(cell.OnBubbleDropDownValueChanged);
        ViewKit.Button("Remove", cell.transform, cell.OnRemoveButtonClicked, "删除");
        cell.gameObject.SetActive(false);
        view.bubbleCellTemplate = cell;
        ViewKit.Button("Add", view.transform, view.OnAddBubbleButtonClicked, "添加");
        return view;
    }

    static InputField Field(string name, Transform parent)
    {
        return ViewKit.Add<InputField>(name, parent);
    }

    static Dropdown Pick(string name, Transform parent, IEnumerable<string> options)
    {
        Dropdown dropdown = ViewKit.Add<Dropdown>(name, parent);
        // Options are added in the order given, so dropdown index i is the i-th label.
        dropdown.AddOptions(options.ToList());
        return dropdown;
    }

    static IEnumerable<string> Labels(Type enumType)
    {
        // Convert.ToInt32 turns each boxed member into its numeric value, giving labels such as
        // "3：" and then the member's name. Enum.GetValues lists members by value, so a dropdown
        // index need not equal a member's value; the id the editor parses comes from the label.
        return Enum.GetValues(enumType).Cast<object>().Select(v => Convert.ToInt32(v) + "：" + v);
    }
}

/// <summary>The slot's pointer-enter wiring (drag-select), kept on the slot so that clones call their own slot.</summary>
public class SlotPointerEnter : MonoBehaviour, IPointerEnterHandler
{
    /// <summary>
    /// The slot whose OnEnter is called, assigned when the template slot is built.
    /// </summary>
    public LevelMapGridSlot slot;

    /// <summary>
    /// The EventSystem calls this when the pointer enters this object's raycast area.
    /// </summary>
    public void OnPointerEnter(PointerEventData eventData)
    {
        slot.OnEnter();
    }
}
