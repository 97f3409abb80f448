/*
 * BattleScene and the prefabs a battle loads: the board with its walls, the shooter with
 * its slots and aim line, the role, the assistant, the shield, the drop triggers, the HUD and the
 * effect pools; the bubble, special bubbles, items, backgrounds, star and effect prefabs. Effects
 * that the code never puts back end themselves when their particles end (ParticleDeadTrigger).
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.Headless;

/// <summary>
/// Register only hands the engine a scene builder and named prefab builders; nothing is made until
/// one of them is called, and each builder makes new objects every time it runs.
/// </summary>
public static class BattleScene
{
    /// <summary>
    /// World y of the shooter; the HUD's bubble changer is placed from the shooter's position, so
    /// it follows this value too.
    /// </summary>
    const float kShooterY = -4.2f;

    public static void Register()
    {
        Engine.RegisterScene("BattleScene", Build);
        Engine.RegisterPrefab("Prefabs/Bubble", BuildBubble);
        for (int i = 1; i <= 5; ++i)
        {
            // The lambda must capture a copy: the for variable i is one variable for the whole
            // loop, and each closure would read 6 once the loop ends; id gives Background1 to
            // Background5 their own number.
            int id = i;
            Engine.RegisterPrefab("Prefabs/Background" + id, () => BuildBackground(id));
        }
        for (int i = 1; i <= 4; ++i)
        {
            // The prefab name doubles as the image's sprite name, so Tutorial3 is a panel showing
            // the sprite Tutorial3.
            string name = "Tutorial" + i;
            Engine.RegisterPrefab("Prefabs/" + name, () =>
            {
                RectTransform tutorial = ViewKit.Panel(name, null);
                ViewKit.Picture("Image", tutorial, name);
                return tutorial.gameObject;
            });
        }
        Engine.RegisterPrefab("Prefabs/Star", BuildStar);
        Engine.RegisterPrefab("Prefabs/WinExpEffect", () =>
        {
            // EndingEffect makes the object destroy itself when its particles end; the renderer
            // and a 4x4 texture named WinExp are added on top of that.
            GameObject effect = EndingEffect("WinExpEffect");
            effect.AddComponent<ParticleSystemRenderer>();
            effect.AddComponent<ParticleTexture>().particelTexture = new Texture2D(4, 4) { name = "WinExp" };
            return effect;
        });
        // Each special bubble is a sprite named after its own prefab, carrying its component; the
        // rocket and clone add children below.
        Engine.RegisterPrefab("Prefabs/SpecialStuffLineBomb", () => Special<SpecialStuffLineBomb>("SpecialStuffLineBomb").gameObject);
        Engine.RegisterPrefab("Prefabs/SpecialStuffAreaBomb", () => Special<SpecialStuffAreaBomb>("SpecialStuffAreaBomb").gameObject);
        Engine.RegisterPrefab("Prefabs/SpecialStuffRocket", () =>
        {
            SpecialStuffRocket rocket = Special<SpecialStuffRocket>("SpecialStuffRocket");
            rocket.rocketArrowObj = Sprite("Arrow", rocket.transform, "RocketArrow").gameObject;
            rocket.rocketArrowRotateObj = Sprite("ArrowRotate", rocket.transform, "RocketArrowRotate").gameObject;
            // The rocket has two arrows, and only the plain one is visible at first; the rotating
            // arrow waits inactive for the rocket's code.
            rocket.rocketArrowRotateObj.SetActive(false);
            return rocket.gameObject;
        });
        Engine.RegisterPrefab("Prefabs/SpecialStuffClone", () =>
        {
            SpecialStuffClone clone = Special<SpecialStuffClone>("SpecialStuffClone");
            clone.highlight = Sprite("Highlight", clone.transform, "CloneHighlight");
            // Alpha 0 leaves the highlight invisible until code changes its colour.
            clone.highlight.color = new Color(1, 1, 1, 0);
            return clone.gameObject;
        });
        // Items are built like special bubbles, a sprite named after the prefab plus the item's
        // component, but the GameObject is returned directly.
        Engine.RegisterPrefab("Prefabs/MagicItem1", () => Item<MagicItem1>("MagicItem1"));
        Engine.RegisterPrefab("Prefabs/MagicItem2", () => Item<MagicItem2>("MagicItem2"));
        Engine.RegisterPrefab("Prefabs/MagicItem3", () => Item<MagicItem3>("MagicItem3"));
        Engine.RegisterPrefab("Prefabs/AssistantBomb", () => Item<AssistantBomb>("AssistantBomb"));
        Engine.RegisterPrefab("Prefabs/MagicItemCreate", () =>
        {
            GameObject effect = EndingEffect("MagicItemCreate");
            // The circle particle's mover gets raduis 0.5 (the field's name as it stands); the
            // outer effect still ends itself through EndingEffect.
            ViewKit.Add<ParticleSystem>("CircleParticle", effect.transform).gameObject.AddComponent<ParticleMoveCircle>().raduis = 0.5f;
            return effect;
        });
        foreach (string name in new[] { "MagicItemRemove1", "MagicItemRemove2", "MagicItemMove3" })
        {
            string effectName = name;
            // These three effects are only a particle system that destroys itself when its
            // particles end.
            Engine.RegisterPrefab("Prefabs/" + effectName, () => EndingEffect(effectName));
        }
        foreach (string name in new[] { "MagicItemMove1", "MagicItemMove2" })
        {
            string effectName = name;
            Engine.RegisterPrefab("Prefabs/" + effectName, () =>
            {
                // Two LineRenderer trails under one node; no dead trigger is attached to these.
                GameObject trails = ViewKit.Node(effectName);
                ViewKit.Add<LineRenderer>("Trail1", trails.transform);
                ViewKit.Add<LineRenderer>("Trail2", trails.transform);
                return trails;
            });
        }
    }

    public static void Build()
    {
        // Battle is made first: its Awake must run before Shooter's, whose slots read
        // Battle.Instance.shooter.radius.
        GameObject battleObj = ViewKit.Node("Battle");
        ViewKit.Music(battleObj, "battle_bgm");
        Battle battle = battleObj.AddComponent<Battle>();
        Camera camera = ViewKit.Camera("Main Camera", null, true);

        // SceneObjs holds the sky; Battle keeps references to both.
        GameObject sceneObjs = ViewKit.Node("SceneObjs");
        battle.sceneObjs = sceneObjs;
        SpriteRenderer sky = Sprite("Sky", sceneObjs.transform, "Sky");
        // The sky starts fully transparent, so it shows only once code raises its alpha.
        sky.color = new Color(1, 1, 1, 0);
        battle.skyObj = sky.gameObject;

        battle.bubbleBox = BuildBubbleBox();
        battle.shooter = BuildShooter();
        battle.role = BuildRole();
        battle.assistant = BuildAssistant();
        battle.shield = BuildShield();
        // The drop terminal is a 30-wide trigger at world y -9, well below the shooter at -4.2,
        // with no parent.
        Trigger("DropTerminal", null, new Vector2(0, -9), new Vector2(30, 1));

        // Every battle-wide pool sits under one EffectPools node that is a child of the Battle
        // object.
        Transform pools = ViewKit.Node("EffectPools", battleObj.transform).transform;
        // Only the remove and drop-out pools load on start; the other battle pools pass false.
        battle.removeEffectPool = EffectPool("RemoveEffectPool", pools, true);
        battle.dropOutEffectPool = EffectPool("DropOutEffectPool", pools, true);
        battle.areaBombRemoveEffectPool = EffectPool("AreaBombRemoveEffectPool", pools, false);
        battle.lineBombRemoveEffectPool = EffectPool("LineBombRemoveEffectPool", pools, false);
        battle.birdRemoveEffectPool = EffectPool("BirdRemoveEffectPool", pools, false);
        battle.birdTargetChangeEffectPool = EffectPool("BirdTargetChangeEffectPool", pools, false);
        battle.fairyHitEffectPool = EffectPool("FairyHitEffectPool", pools, false);
        // For this pool objParent is the pool's own transform, as for the clone pool and the
        // assistant's send pool; the other pools leave it unset.
        battle.fairyHitEffectPool.objParent = battle.fairyHitEffectPool.transform;
        // The fairy's hit effect rides with it for 1.5 s before it lands.
        ParticleSystem.MainModule fairyHit = battle.fairyHitEffectPool.template.GetComponent<ParticleSystem>().main;
        fairyHit.duration = 2.5f;
        battle.stoneRemoveEffectPool = EffectPool("StoneRemoveEffectPool", pools, false);
        battle.rocketRemoveEffectPool = EffectPool("RocketRemoveEffectPool", pools, false);
        battle.cloneAnimPool = EffectPool("CloneAnimPool", pools, false);
        battle.cloneAnimPool.objParent = battle.cloneAnimPool.transform;
        // The clone pool's template gets a sprite and a z-order offset of 5 on top of the particle
        // system and dead trigger that EffectPool gave it.
        GameObject cloneAnim = battle.cloneAnimPool.template.gameObject;
        cloneAnim.AddComponent<SpriteRenderer>().sprite = ViewKit.Blank("CloneAnim");
        cloneAnim.AddComponent<GridDynamicZorder>().zOrderOffset = 5;
        // The bird pool holds Spine skeletons rather than particles, so no dead trigger is
        // attached to its elements.
        battle.birdSpinePool = Pool("BirdSpinePool", pools, false, (parent) =>
        {
            GameObjectPoolElement bird = ViewKit.Add<GameObjectPoolElement>("BirdSpine", parent);
            bird.gameObject.AddComponent<Spine.Unity.SkeletonAnimation>();
            return bird;
        });

        // BuildHud must follow BuildShooter: it reads battle.shooter to wire the touch handlers
        // and to place the changer.
        BuildHud(battle, camera);
    }

    static BubbleBox BuildBubbleBox()
    {
        // The grids container and the top line sit under the box, so they move with it.
        BubbleBox box = ViewKit.Add<BubbleBox>("BubbleBox", null);
        box.gridsContaner = ViewKit.Node("GridsContainer", box.transform).transform;
        box.bubbleTopLine = Sprite("BubbleTopLine", box.gridsContaner, "BubbleTopLine").transform;
        // RefreshColliders puts the side walls at x = -+perRow*radius, y = -5 and stretches them to
        // the box height; their inner faces are the box edges. The top wall rests on the board.
        box.leftSideCollider = Wall("LeftWall", box.transform, new Vector2(-0.5f, 0), new Vector2(1, 10), "Default");
        box.rightSideCollider = Wall("RightWall", box.transform, new Vector2(0.5f, 0), new Vector2(1, 10), "Default");
        // The top wall is on its own BubbleBoxTop layer, while the side walls are on Default, so a
        // layer mask can tell them apart.
        box.upSideCollider = Wall("TopWall", box.transform, Vector2.zero, new Vector2(9, 1), "BubbleBoxTop");
        box.upSideCollider.transform.localPosition = new Vector3(0, -5);
        return box;
    }

    /// <summary>
    /// Every wall is tagged BubbleBox; the layer name must exist in the project, since
    /// LayerMask.NameToLayer returns -1 for an unknown name and -1 is not a valid layer.
    /// </summary>
    static BoxCollider2D Wall(string name, Transform parent, Vector2 offset, Vector2 size, string layer)
    {
        BoxCollider2D wall = ViewKit.Add<BoxCollider2D>(name, parent);
        wall.offset = offset;
        wall.size = size;
        wall.tag = "BubbleBox";
        wall.gameObject.layer = LayerMask.NameToLayer(layer);
        return wall;
    }

    // Triggers sit on "Ignore Raycast", out of the shoot mask: the aim casts also report triggers.
    static BoxCollider2D Trigger(string tag, Transform parent, Vector2 position, Vector2 size)
    {
        // The object is named and tagged with the same string, which must be a tag defined in the
        // project, or setting the tag fails.
        BoxCollider2D trigger = ViewKit.Add<BoxCollider2D>(tag, parent);
        trigger.isTrigger = true;
        trigger.size = size;
        trigger.tag = tag;
        trigger.gameObject.layer = LayerMask.NameToLayer("Ignore Raycast");
        // With a null parent the local position is the world position.
        trigger.transform.localPosition = position;
        return trigger;
    }

    static Shooter BuildShooter()
    {
        GameObject shooterObj = ViewKit.Node("Shooter");
        // The shooter root carries both the aim-line behaviour and the Shooter component; the
        // slots and pools below are its children.
        shooterObj.transform.position = new Vector3(0, kShooterY);
        ShooterBehaviour behaviour = shooterObj.AddComponent<ShooterBehaviour>();
        Shooter shooter = shooterObj.AddComponent<Shooter>();
        behaviour.lineRenderer = ViewKit.Add<LineRenderer>("ShootLine", shooterObj.transform);
        behaviour.lineBasesMaterails = new List<Material>();
        behaviour.lineTopsMaterials = new List<Material>();
        behaviour.rootParticles = new List<ParticleSystem>();
        behaviour.cornerParticles = new List<ParticleSystem>();
        behaviour.terminalParticles = new List<ParticleSystem>();
        // Each line type gets one base material, one top material and three particles, added in
        // the order Enum.GetValues gives (by underlying value), so all five lists line up index
        // for index.
        foreach (ShooterBehaviour.LineType type in Enum.GetValues(typeof(ShooterBehaviour.LineType)))
        {
            // The cast picks the Material(Shader) constructor, since a bare null would match both
            // it and Material(Material).
            behaviour.lineBasesMaterails.Add(new Material((Shader)null) { name = "LineBase" + type });
            behaviour.lineTopsMaterials.Add(new Material((Shader)null) { name = "LineTop" + type });
            // Line particles loop and start inactive.
            behaviour.rootParticles.Add(Particle("RootParticle" + type, shooterObj.transform, true, false));
            behaviour.cornerParticles.Add(Particle("CornerParticle" + type, shooterObj.transform, true, false));
            behaviour.terminalParticles.Add(Particle("TerminalParticle" + type, shooterObj.transform, true, false));
        }
        shooter.bubbleChanger = ViewKit.Node("BubbleChanger", shooterObj.transform).transform;
        shooter.bubbleSlots1 = Slot("BubbleSlot1", shooter.bubbleChanger);
        shooter.bubbleSlots2 = Slot("BubbleSlot2", shooter.bubbleChanger);
        shooter.assistantBombSlat = Slot("AssistantBombSlot", shooter.bubbleChanger);
        shooter.magicItemSlot = Slot("MagicItemSlot", shooter.bubbleChanger);
        // The magic item slot rests one shooter radius above the changer's origin and stays hidden
        // until needed; the other slots are left at the origin here.
        shooter.magicItemSlot.transform.localPosition = new Vector3(0, shooter.radius);
        shooter.magicItemSlot.gameObject.SetActive(false);
        shooter.remainderBubbleEffectPools = new List<GameObjectPool>();
        shooter.bubbleSmokeEffectPools = new List<GameObjectPool>();
        // Colours run from 1 to 5, so list index 0 holds colour 1; for each colour two pools are
        // built, neither loading on start.
        for (int color = 1; color <= 5; ++color)
        {
            shooter.remainderBubbleEffectPools.Add(EffectPool("RemainderBubbleEffectPool" + color, shooterObj.transform, false));
            shooter.bubbleSmokeEffectPools.Add(EffectPool("BubbleSmokeEffectPool" + color, shooterObj.transform, false));
        }
        // An area flag: child 1 marks a cell that holds a bubble.
        shooter.shootAreaEffectPool = Pool("ShootAreaEffectPool", shooterObj.transform, true, (parent) =>
        {
            GameObjectPoolElement flag = ViewKit.Add<GameObjectPoolElement>("AreaFlag", parent);
            Sprite("Area", flag.transform, "AreaFlag");
            Sprite("Mark", flag.transform, "AreaFlagMark");
            return flag;
        });
        return shooter;
    }

    static ShooterSlot Slot(string name, Transform parent)
    {
        ShooterSlot slot = ViewKit.Add<ShooterSlot>(name, parent);
        // Each slot's circle sprite starts hidden.
        slot.circle = Sprite("Circle", slot.transform, "SlotCircle").gameObject;
        slot.circle.SetActive(false);
        return slot;
    }

    static Role BuildRole()
    {
        GameObject roleObj = ViewKit.Node("Role");
        // The role stands at y -5.4, below the shooter at -4.2.
        roleObj.transform.position = new Vector3(0, -5.4f);
        Animator animator = roleObj.AddComponent<Animator>();
        // The level start clip shakes the screen, then springs the rotate area in after Role's
        // 1.15 s step has shown it, and ends before the first round's "idle".
        animator.AddState("Idle", 1f, true);
        animator.AddState("LevelStart", 1.4f, false, null, (0.9f, "ShakeScreen"), (1.25f, "RotateAreaStart"));
        foreach (string state in new[] { "Ready", "Shoot", "Cancel", "Exchange", "Win" })
        {
            // Only Ready and Win loop; Shoot, Cancel and Exchange play once and, with LevelStart,
            // go back to Idle by exit time through the loop below.
            animator.AddState(state, 0.4f, state == "Ready" || state == "Win");
        }
        // Every trigger comes from AnyState, so a trigger can cut into whatever the role is
        // playing.
        animator.AddTransition(Animator.AnyState, "LevelStart", "level_start");
        animator.AddTransition(Animator.AnyState, "Ready", "ready");
        animator.AddTransition(Animator.AnyState, "Shoot", "shoot");
        animator.AddTransition(Animator.AnyState, "Cancel", "cancel");
        animator.AddTransition(Animator.AnyState, "Exchange", "exchange");
        animator.AddTransition(Animator.AnyState, "Win", "win");
        animator.AddTransition(Animator.AnyState, "Idle", "idle");
        foreach (string state in new[] { "LevelStart", "Shoot", "Cancel", "Exchange" })
        {
            animator.AddTransition(state, "Idle", null, true);
        }
        animator.AddBehaviour(new RoleStateMachine());
        Role role = roleObj.AddComponent<Role>();
        role.audioSource = roleObj.AddComponent<AudioSource>();
        role.magicStickClip = ViewKit.Clip("magic_stick");
        // The rotate area lies 0.4 below the role, at world y -5.8, and stays inactive until the
        // role's own code turns it on.
        role.rotateArea = Trigger("DropRotateArea", roleObj.transform, new Vector2(0, -0.4f), new Vector2(4, 1)).gameObject;
        role.rotateArea.SetActive(false);
        return role;
    }

    static Assistant BuildAssistant()
    {
        Assistant assistant = ViewKit.Add<Assistant>("Assistant", null);
        assistant.transform.position = new Vector3(-2.4f, -5f);
        // The click handler ignores the pointer data and simply forwards to the assistant.
        ViewKit.OnPointer(assistant.gameObject, EventTriggerType.PointerClick, (data) => assistant.OnAssistantClicked());
        assistant.magicBallObj = Sprite("MagicBall", assistant.transform, "MagicBall").gameObject;
        assistant.magicBallProgress = ViewKit.Picture("MagicBallProgress", assistant.magicBallObj.transform, "MagicBallProgress");
        // Fill 0 shows the progress ball empty at start.
        assistant.magicBallProgress.fillAmount = 0;
        // Both effects play once and start inactive.
        assistant.progressEffect = Particle("ProgressEffect", assistant.transform, false, false);
        assistant.createBombEffect = Particle("CreateBombEffect", assistant.transform, false, false);
        foreach (ParticleSystem effect in new[] { assistant.progressEffect, assistant.createBombEffect })
        {
            GameObject effectObj = effect.gameObject;
            // destroy is false, so the effect hides itself when its particles end and can be
            // turned on again; effectObj is a per-iteration copy, so each listener hides its own
            // effect.
            DeadTrigger(effectObj, false).onDeadEvent.AddListener(() => effectObj.SetActive(false));
        }
        assistant.bubbleRemoveEffectPool = EffectPool("BubbleRemoveEffectPool", assistant.transform, true);
        assistant.bubbleSendEffectPool = EffectPool("BubbleSendEffectPool", assistant.transform, true);
        assistant.bubbleSendEffectPool.objParent = assistant.bubbleSendEffectPool.transform;
        // All three assistant pools load on start, and only the send pool sets objParent.
        assistant.bombRemoveEffectPool = EffectPool("BombRemoveEffectPool", assistant.transform, true);
        return assistant;
    }

    static Shield BuildShield()
    {
        // In a ghost level the last live row rests centred at y 0.7 (its bottom at 0.4) and the
        // first cut row one row lower, at 0.18. The band lies on that line: every cut row crosses
        // it as the board scrolls down (or rests on it), while a live bubble pushed by a landing or
        // a fairy (0.12 at most) stays above it.
        BoxCollider2D collider = Trigger("Shield", null, new Vector2(0, 0.18f), new Vector2(6.6f, 0.05f));
        collider.gameObject.AddComponent<SpriteRenderer>().sprite = ViewKit.Blank("Shield");
        collider.gameObject.AddComponent<AudioSource>().clip = ViewKit.Clip("shield");
        Shield shield = collider.gameObject.AddComponent<Shield>();
        shield.collisionSprite = Sprite("Collision", shield.transform, "ShieldCollision");
        // The shield, its sprite and its sound are built up front but start inactive.
        shield.gameObject.SetActive(false);
        return shield;
    }

    static void BuildHud(Battle battle, Camera camera)
    {
        // The touch area takes the aim (down, drag, up); the changer over the shooter swaps bubbles.
        Canvas touchCanvas = ViewKit.Canvas("TouchCanvas", null, camera);
        // A stretched black panel at alpha 0 covers the touch canvas, so it shows nothing until
        // its colour changes; BattleUI keeps it as blackPanel.
        Image blackPanel = ViewKit.Picture("BlackPanel", touchCanvas.transform);
        ViewKit.Stretch(blackPanel.rectTransform);
        blackPanel.color = new Color(0, 0, 0, 0);
        RectTransform touchArea = ViewKit.Panel("TouchArea", touchCanvas.transform, typeof(NonDrawingGraphic));
        Shooter shooter = battle.shooter;
        ViewKit.OnPointer(touchArea.gameObject, EventTriggerType.PointerDown, shooter.OnPointerDown);
        ViewKit.OnPointer(touchArea.gameObject, EventTriggerType.Drag, shooter.OnDrag);
        ViewKit.OnPointer(touchArea.gameObject, EventTriggerType.PointerUp, shooter.OnPointerUp);
        // The changer is created after the touch area, so it lies above it in the canvas and takes
        // the pointer first where the two overlap.
        RectTransform changer = ViewKit.Node("BubbleChanger", touchCanvas.transform, typeof(RectTransform), typeof(NonDrawingGraphic)).transform as RectTransform;
        // Its position is copied once from the shooter's world position, so it does not follow
        // later moves of the shooter.
        changer.position = shooter.transform.position;
        ViewKit.OnPointer(changer.gameObject, EventTriggerType.PointerClick, shooter.OnPointerClickBubbleChanger);

        GameObject uiObj = ViewKit.Node("BattleUI");
        BattleUI ui = uiObj.AddComponent<BattleUI>();
        ui.blackPanel = blackPanel;
        ui.canvas1 = ViewKit.Canvas("Canvas1", uiObj.transform, camera);
        Transform hud = ui.canvas1.transform;
        ui.topBar = ViewKit.Panel("TopBar", hud).gameObject;
        ui.targetImage = ViewKit.Picture("TargetImage", ui.topBar.transform);
        ui.targetText = ViewKit.Label("TargetText", ui.topBar.transform);
        ui.topBarBoss = ViewKit.Panel("TopBarBoss", hud).gameObject;
        ui.bossLifeProgressBar2 = ViewKit.Picture("BossLifeProgressBar2", ui.topBarBoss.transform, "BossLifeBar");
        // Two life bars both start full; bar 2 is created first, so bar 1 draws over it.
        ui.bossLifeProgressBar1 = ViewKit.Picture("BossLifeProgressBar1", ui.topBarBoss.transform, "BossLifeBar");
        ui.bossLifeProgressBar1.fillAmount = ui.bossLifeProgressBar2.fillAmount = 1;
        ui.levelText = ViewKit.Label("LevelText", hud);
        ui.scoreText = ViewKit.Label("ScoreText", hud);
        ui.remaindRoundText = ViewKit.Label("RemaindRoundText", hud);
        ui.scoreProgressBar = ViewKit.Picture("ScoreProgressBar", hud, "ScoreProgressBar");
        ui.starToggles = new Toggle[3];
        for (int i = 0; i < 3; ++i)
        {
            // Three star toggles, all off at start, each anchored at (4, 0) inside the score bar.
            ui.starToggles[i] = ViewKit.Node("Star" + (i + 1), ui.scoreProgressBar.transform, typeof(Image), typeof(Toggle)).GetComponent<Toggle>();
            ui.starToggles[i].isOn = false;
            (ui.starToggles[i].transform as RectTransform).anchoredPosition = new Vector2(4, 0);
        }
        ui.magicItemButtonsPanelObj = ViewKit.Panel("MagicItemButtons", hud).gameObject;
        for (int i = 1; i <= 3; ++i)
        {
            MagicItemButton itemButton = ViewKit.Node("MagicItemButton" + i, ui.magicItemButtonsPanelObj.transform, typeof(Image), typeof(Button), typeof(MagicItemButton)).GetComponent<MagicItemButton>();
            itemButton.GetComponent<Button>().onClick.AddListener(itemButton.OnClicked);
            // Button i gets the item Type whose underlying value is i, for i from 1 to 3.
            itemButton.type = (SubMagicItem.Type)i;
            // The whole button, the + buy button and the count button all call the same OnClicked,
            // so any of them acts as a press on the item.
            itemButton.buyButton = ViewKit.Button("BuyButton", itemButton.transform, itemButton.OnClicked, "+");
            itemButton.countButton = ViewKit.Button("CountButton", itemButton.transform, itemButton.OnClicked);
            itemButton.countText = ViewKit.Label("CountText", itemButton.countButton.transform);
            itemButton.lightObj = ViewKit.Picture("Light", itemButton.transform, "ItemLight").gameObject;
            itemButton.lightObj.SetActive(false);
        }
        // The cancel button starts hidden.
        ui.magicItemCancelButtonObj = ViewKit.Button("MagicItemCancelButton", hud, ui.OnMagicItemCancelButtonClicked).gameObject;
        ui.magicItemCancelButtonObj.SetActive(false);
        ViewKit.Button("SettingButton", hud, ui.OnSettingButtonClicked);
        ui.moreRoundButton = ViewKit.Button("MoreRoundButton", hud, ui.OnMoreRoundButtonClicked, "+5");
        ui.bugReportButton = ViewKit.Button("BugReportButton", hud, ui.OnBugReportButtonClicked);
        ui.scoreTextPool = Pool("ScoreTextPool", hud, true, (parent) =>
        {
            GameObjectPoolElement text = ViewKit.Add<GameObjectPoolElement>("ScoreChangeText", parent);
            // Score texts do not take raycasts, so floating numbers never block touches meant for
            // the HUD.
            text.gameObject.AddComponent<Text>().raycastTarget = false;
            return text;
        });
        // Feather sprites 1 to 5, by colour, go into a private serialized field of BattleUI
        // through SetSerialized.
        List<Sprite> feathers = new List<Sprite>();
        for (int color = 1; color <= 5; ++color)
        {
            feathers.Add(ViewKit.Blank("Feather" + color));
        }
        ViewKit.SetSerialized(ui, "_featherSprites", feathers);
    }

    static GameObject BuildBubble()
    {
        GameObject bubble = ViewKit.Node("Bubble", null, typeof(SpriteRenderer), typeof(Rigidbody2D), typeof(CircleCollider2D), typeof(BubbleBehaviour), typeof(Bubble));
        bubble.tag = "Bubble";
        // The sprite is 0.54 in radius at scale 1; the bubble is scaled to Grid.defaultScale.
        bubble.GetComponent<CircleCollider2D>().radius = 0.54f;
        Rigidbody2D body = bubble.GetComponent<Rigidbody2D>();
        // Kinematic with zero gravity: physics never moves the bubble, so only code places it, and
        // its collider still takes part in contacts and casts.
        body.isKinematic = true;
        body.gravityScale = 0;
        // includeChildren makes the z-order also cover any children the bubble gets.
        bubble.AddComponent<GridDynamicZorder>().includeChildren = true;
        return bubble;
    }

    static GameObject BuildBackground(int id)
    {
        BackgroundBehaviour background = ViewKit.Add<BackgroundBehaviour>("Background" + id, null);
        background.backgroundSprite = Sprite("Background", background.transform, "Background" + id);
        // The cloud floats with RandomFloat, using a time of 2 and an offset of 0.1.
        RandomFloat cloud = Sprite("FloatCloud", background.transform, "Cloud" + id).gameObject.AddComponent<RandomFloat>();
        cloud.time = 2;
        cloud.offset = 0.1f;
        return background.gameObject;
    }

    static GameObject BuildStar()
    {
        Animator animator = ViewKit.Add<Animator>("Star", null);
        // The star loops Fly until an exit or win trigger, and its particle loops and starts
        // active.
        animator.AddState("Fly", 1f, true);
        animator.AddState("Exit", 0.5f);
        animator.AddState("Win", 0.5f);
        animator.AddTransition(Animator.AnyState, "Exit", "exit");
        animator.AddTransition(Animator.AnyState, "Win", "win");
        animator.gameObject.AddComponent<SpriteRenderer>().sprite = ViewKit.Blank("Star");
        Particle("StarParticle", animator.transform, true, true);
        return animator.gameObject;
    }

    static T Special<T>(string name) where T : SpecialStuff
    {
        // The constraint limits T to special bubble types; the node gets a SpriteRenderer and T,
        // and its sprite is named after the node.
        T special = ViewKit.Node(name, null, typeof(SpriteRenderer), typeof(T)).GetComponent<T>();
        special.GetComponent<SpriteRenderer>().sprite = ViewKit.Blank(name);
        return special;
    }

    static GameObject Item<T>(string name) where T : MagicItem
    {
        GameObject item = ViewKit.Node(name, null, typeof(SpriteRenderer), typeof(T));
        item.GetComponent<SpriteRenderer>().sprite = ViewKit.Blank(name);
        return item;
    }

    static SpriteRenderer Sprite(string name, Transform parent, string sprite)
    {
        SpriteRenderer renderer = ViewKit.Add<SpriteRenderer>(name, parent);
        // Unlike the bird views' helper, this one always assigns a sprite by the given name.
        renderer.sprite = ViewKit.Blank(sprite);
        return renderer;
    }

    static ParticleSystem Particle(string name, Transform parent, bool loop, bool active)
    {
        ParticleSystem particle = ViewKit.Add<ParticleSystem>(name, parent);
        // MainModule is a struct, but it writes through to the particle system, so setting loop on
        // this local copy still changes the system.
        ParticleSystem.MainModule main = particle.main;
        main.loop = loop;
        particle.gameObject.SetActive(active);
        return particle;
    }

    static DeadTrigger DeadTrigger(GameObject go, bool destroy)
    {
        // The ParticleDeadTrigger is returned as a DeadTrigger, with destroyOnDead set from
        // destroy.
        ParticleDeadTrigger trigger = go.AddComponent<ParticleDeadTrigger>();
        trigger.destroyOnDead = destroy;
        // A new UnityEvent is created before returning, so callers can AddListener on it at once.
        trigger.onDeadEvent = new UnityEvent();
        return trigger;
    }

    // A one-shot effect prefab that destroys itself when its particles end.
    static GameObject EndingEffect(string name)
    {
        GameObject effect = ViewKit.Add<ParticleSystem>(name, null).gameObject;
        DeadTrigger(effect, true);
        return effect;
    }

    // A pool with an inactive template under it; clones are made under the template's parent.
    static GameObjectPool Pool(string name, Transform parent, bool loadOnStart, Func<Transform, GameObjectPoolElement> template)
    {
        GameObjectPool pool = ViewKit.Add<GameObjectPool>(name, parent);
        // Every pool made here has a capacity of 5.
        pool.capacity = 5;
        pool.loadOnStart = loadOnStart;
        // The template is built under the pool's own transform and then deactivated, so the
        // template itself never shows.
        pool.template = template(pool.transform);
        pool.template.gameObject.SetActive(false);
        return pool;
    }

    // A pool of effects that go back to the pool when their particles end.
    static GameObjectPool EffectPool(string name, Transform parent, bool loadOnStart)
    {
        return Pool(name, parent, loadOnStart, (poolTransform) =>
        {
            // The element is named after the pool with every "Pool" removed, e.g.
            // BubbleSmokeEffectPool3 becomes BubbleSmokeEffect3.
            GameObjectPoolElement element = ViewKit.Add<GameObjectPoolElement>(name.Replace("Pool", ""), poolTransform);
            element.gameObject.AddComponent<ParticleSystem>();
            // destroy is false, so an element whose particles end calls Disable and stays alive to
            // be used again.
            DeadTrigger(element.gameObject, false).onDeadEvent.AddListener(element.Disable);
            return element;
        });
    }
}
