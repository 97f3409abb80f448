/*
 * Places the boss over the bubble-box cells listed in the level data, builds a relive track for
 * each usable path, and reacts to hits. Attacked lowers its life and Battle's target together and
 * shakes the camera. ReliveBubbles plays the attack, runs every track at once and reports back
 * when all are done.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class Boss : MonoBehaviour
{
    public List<BossReliveTrack> tracks { get; private set; }

    /// <summary>
    /// Starts at the level's boss life; Battle.RefreshTarget reads it as the remaining target.
    /// </summary>
    public int life;

    public int fairyCount;
 
    public List<Grid> bossGrids { get; private set; }

    BossBehaviour _behaviour;

    /// <summary>
    /// The callback fires once, after the last track reports done, or at once when there are no
    /// tracks.
    /// </summary>
    public void ReliveBubbles(CallFunctionUtils.CallFunction callback)
    { 
        // A shared counter counts finished tracks; the track that brings it to tracks.Count ends
        // the attack and calls back.
        _behaviour.Attack(delegate()
        {
            int i = 0;
            foreach (BossReliveTrack track in tracks)
            {
                track.ReliveBubbles(delegate ()
                {
                    if (++i == tracks.Count)
                    {
                        _behaviour.AttackDone();
                        if (callback != null)
                        {
                            callback.Invoke();
                        }
                    }
                });
            }
            if (tracks.Count == 0)
            {
                _behaviour.AttackDone();
                if (callback != null)
                {
                    callback.Invoke();
                }
            }
        });
    }

    void Awake()
    {
        _behaviour = GetComponent<BossBehaviour>();
    }

    // Use this for initialization
    void Start()
    {
        tracks = new List<BossReliveTrack>();
        LevelMeta levelMeta = Singleton<Battle>.Instance.levelMeta;
        bossGrids = new List<Grid>();
        int maxPositionX = 0;
        int maxPositionY = 0;
        foreach (LevelMeta.Grid grid in levelMeta.grids)
        {
            bossGrids.Add(Singleton<Battle>.Instance.bubbleBox.GetGrid(grid.position));
            if ((int)grid.position.x > maxPositionX)
            {
                maxPositionX = (int)grid.position.x;
            }
            if ((int)grid.position.y > maxPositionY)
            {
                maxPositionY = (int)grid.position.y;
            }
        }
        // One cell in from the largest grid x and y; the sprite flips when this column is left of
        // the row middle. With 10 per row the threshold is 4, so x = 3 flips and x = 4 does not.
        Vector2 bossRenderGridPos = new Vector2(maxPositionX - 1, maxPositionY - 1);
        if (bossRenderGridPos.x < (int)BattleMeta.bubblesCountPerRow / 2 - 1)
        {
            _behaviour.SetFlipX(true);
        }
        transform.localPosition = Grid.GetRenderPosFromLogicPos(bossRenderGridPos);
        foreach (List<Vector2> path in levelMeta.levelModeProperty.bossReliveBubblePoses)
        {
            // Paths with 0 or 1 point are skipped.
            if (path.Count <= 1)
            {
                continue;
            }
            BossReliveTrack track = BossReliveTrack.Create(transform.parent);
            track.Init(path);
            tracks.Add(track);
        }
        life = levelMeta.levelModeProperty.bossLife;
    }

    /// <summary>
    /// Life and Battle's target count drop by one together.
    /// </summary>
    public void Attacked(CallFunctionUtils.CallFunction callback)
    {
        life--;
        Singleton<Battle>.Instance.AchieveTarget();
        _behaviour.Hitted(life, callback);
        StartCoroutine(Singleton<Battle>.Instance.Shake());
    }

    public static Boss Create(Transform parent)
    {
        GameObject obj = Instantiate(DynamicResourceManager.GetPrefab("Boss"), parent);
        return obj.GetComponent<Boss>();
    }
}
