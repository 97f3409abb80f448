/*
 * The prefabs of the ghost, birds and boss modes and the extra stuff on the board: the
 * ghost, the boss with its state machine, the relive track head, and the bat, bird, cloud, spider
 * net and fairy that sit on a bubble. Each Animator gets the states, triggers and clip lengths
 * its code waits on.
 */
using System.Collections.Generic;
using Spine.Unity;
using UnityEngine;
using UnityEngine.Headless;

public static class BattleExtrasViews
{
    public static void Register()
    {
        Engine.RegisterPrefab("Prefabs/Ghost", BuildGhost);
        Engine.RegisterPrefab("Prefabs/Boss", BuildBoss);
        Engine.RegisterPrefab("Prefabs/BossReliveTrackHead", () =>
        {
            GameObject head = ViewKit.Node("BossReliveTrackHead", null, typeof(BossReliveTrack));
            Sound(head, "boss_relive");
            return head;
        });
        Engine.RegisterPrefab("Prefabs/ExtraStuffBat", BuildBat);
        Engine.RegisterPrefab("Prefabs/ExtraStuffBird", BuildBird);
        Engine.RegisterPrefab("Prefabs/ExtraStuffCloud", BuildCloud);
        Engine.RegisterPrefab("Prefabs/ExtraStuffSpiderNet", BuildSpiderNet);
        Engine.RegisterPrefab("Prefabs/ExtraStuffSprite", BuildFairy);
    }

    static GameObject BuildGhost()
    {
        // Active, so that its Start places it after Battle.Start has built the board.
        Ghost ghost = ViewKit.Node("Ghost", null, typeof(Animator), typeof(SkeletonAnimator), typeof(Ghost)).GetComponent<Ghost>();
        ghost.animator = ghost.GetComponent<Animator>();
        ghost.animator.AddState("Idle", 1f, true);
        ghost.animator.AddState("Fly", 0.5f, true);
        ghost.animator.AddState("Win", 1.5f);
        ghost.animator.AddTransition("Idle", "Fly", Ghost.kGhostStateParamFlying);
        ghost.animator.AddTransition("Fly", "Idle", "!" + Ghost.kGhostStateParamFlying);
        ghost.animator.AddTransition(Animator.AnyState, "Win", "win");
        ghost.skeletonAnimator = ghost.GetComponent<SkeletonAnimator>();
        return ghost.gameObject;
    }

    static GameObject BuildBoss()
    {
        GameObject root = ViewKit.Node("Boss", null, typeof(Animator), typeof(BossBehaviour), typeof(Boss));
        BossBehaviour behaviour = root.GetComponent<BossBehaviour>();
        Sound(root, "boss_refresh");
        behaviour.hittedClip = ViewKit.Clip("boss_hitted");
        behaviour.refreshClip = ViewKit.Clip("boss_refresh");
        behaviour.canvas = ViewKit.Canvas("Canvas", root.transform, null);
        behaviour.bossGraphic = ViewKit.Add<SkeletonGraphic>("BossGraphic", behaviour.canvas.transform);
        // An attack ends after its clip (the relive tracks start then); each queued hit plays
        // Hitted once; the last hit at life 0 ends in Dead. The life parameter is only set by hits,
        // and hitted counts the hit playing with those queued behind it until the Hitted exit.
        Animator animator = behaviour.bossAnimator = root.GetComponent<Animator>();
        animator.AddState(BossBehaviour.kIdleStateName, 1f, true);
        animator.AddState(BossBehaviour.kAttackStateName, 1f);
        animator.AddState(BossBehaviour.kHittedStateName, 0.6f);
        animator.AddState(BossBehaviour.kDeadStateName, 1f);
        animator.AddTransition(BossBehaviour.kIdleStateName, BossBehaviour.kHittedStateName, "hitted>0");
        animator.AddTransition(BossBehaviour.kIdleStateName, BossBehaviour.kAttackStateName, "attack");
        animator.AddTransition(BossBehaviour.kAttackStateName, BossBehaviour.kIdleStateName, null, true);
        animator.AddTransition(BossBehaviour.kHittedStateName, BossBehaviour.kDeadStateName, "life==0 && hitted<2", true);
        animator.AddTransition(BossBehaviour.kHittedStateName, BossBehaviour.kIdleStateName, null, true);
        animator.AddBehaviour(new PZStateManchine());
        return root;
    }

    static GameObject BuildBat()
    {
        GameObject root = ViewKit.Node("ExtraStuffBat", null, typeof(Animator), typeof(ExtraStuffBatBehaviour), typeof(ExtraStuffBat));
        Sound(root, "bat");
        ExtraStuffBatBehaviour behaviour = root.GetComponent<ExtraStuffBatBehaviour>();
        behaviour.body = Sprite("Body", root.transform, "BatBody", true);
        behaviour.hand = Sprite("Hand", root.transform, "BatHand", true);
        Animator animator = root.GetComponent<Animator>();
        FlyDropStates(animator);
        ViewKit.SetSerialized(behaviour, "_animator", animator);
        return root;
    }

    static GameObject BuildBird()
    {
        GameObject root = ViewKit.Node("ExtraStuffBird", null, typeof(Animator), typeof(ExtraStuffBirdBehaviour), typeof(ExtraStuffBird));
        ExtraStuffBirdBehaviour behaviour = root.GetComponent<ExtraStuffBirdBehaviour>();
        ViewKit.SetSerialized(behaviour, "_spriteRenderer", Sprite("Bird", root.transform, null, false));
        ViewKit.SetSerialized(behaviour, "_zoomBirdSpriteRenderer", Sprite("ZoomBird", root.transform, null, false));
        ViewKit.SetSerialized(behaviour, "_leftRingSpriteRenderer", Sprite("LeftRing", root.transform, null, false));
        ViewKit.SetSerialized(behaviour, "_rightRingSpriteRenderer", Sprite("RightRing", root.transform, null, false));
        // One sprite a colour, in the colours' order: Red, Blue, Yellow, Green, Purple.
        foreach (string list in new[] { "_birdSprites", "_birdZoomSprites", "_ringSprites" })
        {
            List<Sprite> sprites = new List<Sprite>();
            for (int color = 1; color <= 5; ++color)
            {
                sprites.Add(ViewKit.Blank(list.Substring(1) + color));
            }
            ViewKit.SetSerialized(behaviour, list, sprites);
        }
        Animator animator = root.GetComponent<Animator>();
        FlyDropStates(animator);
        animator.AddState("Remove", 0.5f);
        animator.AddState("Light", 0.6f);
        animator.AddState("Zoom", 0.6f);
        animator.AddTransition(Animator.AnyState, "Remove", "remove");
        foreach (string state in new[] { "Light", "Zoom" })
        {
            animator.AddTransition("Idle", state, state.ToLower());
            animator.AddTransition(state, "Idle", null, true);
        }
        animator.AddBehaviour(new ExtraStuffBirdStateMachine());
        ViewKit.SetSerialized(behaviour, "_animator", animator);
        return root;
    }

    static GameObject BuildCloud()
    {
        GameObject root = ViewKit.Node("ExtraStuffCloud", null, typeof(Animator), typeof(ExtraStuffCloud));
        Sound(root, "cloud");
        Animator animator = root.GetComponent<Animator>();
        animator.AddState("Idle", 2f, true);
        animator.AddState("Remove", 0.5f);
        animator.AddTransition(Animator.AnyState, "Remove", "remove");
        return root;
    }

    static GameObject BuildSpiderNet()
    {
        // The web fades out when removed; a strand a neighbour direction, hidden and transparent
        // until a bubble sits there.
        GameObject root = ViewKit.Node("ExtraStuffSpiderNet", null, typeof(SpriteRenderer), typeof(ExtraStuffSpiderNet));
        root.GetComponent<SpriteRenderer>().sprite = ViewKit.Blank("SpiderNet");
        Sound(root, "spider_net");
        ExtraStuffSpiderNet net = root.GetComponent<ExtraStuffSpiderNet>();
        net.aroundNetObjs = new List<GameObject>();
        for (int i = 0; i < 6; ++i)
        {
            SpriteRenderer strand = Sprite("Net" + i, root.transform, "SpiderNetStrand", false);
            strand.color = new Color(1, 1, 1, 0);
            strand.gameObject.SetActive(false);
            net.aroundNetObjs.Add(strand.gameObject);
        }
        return root;
    }

    static GameObject BuildFairy()
    {
        GameObject root = ViewKit.Node("ExtraStuffSprite", null, typeof(ExtraStuffSpriteBehaviour), typeof(ExtraStuffSprite));
        ExtraStuffSpriteBehaviour behaviour = root.GetComponent<ExtraStuffSpriteBehaviour>();
        behaviour.headParticle = ViewKit.Add<ParticleSystem>("HeadParticle", root.transform);
        behaviour.hitClip = ViewKit.Clip("fairy_hit");
        behaviour.enterClip = ViewKit.Clip("fairy_enter");
        return root;
    }

    // Bat and bird: "drop" while their cell flies, "drop_over" when it lands.
    static void FlyDropStates(Animator animator)
    {
        animator.AddState("Idle", 1f, true);
        animator.AddState("Drop", 0.5f, true);
        animator.AddTransition(Animator.AnyState, "Drop", "drop");
        animator.AddTransition("Drop", "Idle", "drop_over");
    }

    static SpriteRenderer Sprite(string name, Transform parent, string sprite, bool zorder)
    {
        SpriteRenderer renderer = ViewKit.Add<SpriteRenderer>(name, parent);
        renderer.sprite = sprite == null ? null : ViewKit.Blank(sprite);
        if (zorder)
        {
            renderer.gameObject.AddComponent<GridDynamicZorder>().zOrderOffset = 2;
        }
        return renderer;
    }

    // The object's sound, played by its code only.
    static void Sound(GameObject go, string clip)
    {
        AudioSource source = go.AddComponent<AudioSource>();
        source.clip = ViewKit.Clip(clip);
        source.playOnAwake = false;
    }
}
