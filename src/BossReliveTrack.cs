/*
 * Moves bubbles along a boss track of grid positions, one slot toward the tail at each step, and
 * spawns a new bubble at the head whenever the slot after it is empty. RefreshBubbles repeats
 * timed passes until nothing moves, then runs its callback. ReliveBubbles wraps that loop and
 * shortens the track by one tail position on every second round in which something moved. Init or
 * InitForLevelEditor must run first, because both build trackPoses and set the head. The loop
 * sound plays while bubbles move and stops once they settle.
 */
using System.Collections.Generic;
using UnityEngine;

public class BossReliveTrack : MonoBehaviour
{
    private AudioSource _audioSource;
    [SerializeField] private Vector2 _headPos;
    public Vector2 headPos{
        get{
            return _headPos;
        }
    }
    /// <summary>
    /// Ordered from the head (First) to the tail (Last). Each pass moves a bubble from a node into
    /// the node after it.
    /// </summary>
    public LinkedList<Vector2> trackPoses { get; private set; }
    /// <summary>
    /// Counts the rounds in which at least one bubble moved. Its parity decides when the track is
    /// trimmed.
    /// </summary>
    private int _reliveCount = 0;
    /// <summary>
    /// Set by any pass that moved something. ReliveBubbles reads it and clears it, so it only
    /// reflects the current round.
    /// </summary>
    private bool _reliveThisRound = false;
    private float _moveTime = 0.15f;
    private void Awake() {
        _audioSource = GetComponent<AudioSource>();
    }
    /// <summary>
    /// Builds a track that holds only the head. The editor extends it through AddPos.
    /// </summary>
    public void InitForLevelEditor(Vector2 headPos) {
        trackPoses = new LinkedList<Vector2>();
        _headPos = headPos;
        transform.localPosition = Vector3.zero;
        AddPos(headPos);
    }
    public void AddPos(Vector2 pos) {
        trackPoses.AddLast(pos);
    }
    /// <summary>
    /// poses[0] becomes the head, so an empty list throws here. The list order is kept as the track
    /// order.
    /// </summary>
    public void Init(List<Vector2> poses) {
        trackPoses = new LinkedList<Vector2>(poses);
        _headPos = poses[0];
        transform.localPosition = Grid.GetRenderPosFromLogicPos(_headPos);
    }
    /// <summary>
    /// One pass moves each bubble at most one slot, then calls itself again after _moveTime. The
    /// loop ends on the first pass that moves nothing, so the callback runs only once the track is
    /// packed.
    /// </summary>
    private void RefreshBubbles(CallFunctionUtils.CallFunction callback) {
        if (!_audioSource.isPlaying) {
            _audioSource.Play();
        }
        // Walking from the tail back to the head frees a slot before the bubble behind it is
        // checked. A run of bubbles can therefore shift one step together in a single pass.
        var pos = trackPoses.Last;
        CallFunctionUtils.CallFunctionOneArgument combinedCallback = null;
        var modeProperty = Singleton<Battle>.Instance.levelMeta.levelModeProperty;
        while(true) {
            if (pos.Next != null) {
                var grid = Singleton<Battle>.Instance.bubbleBox.GetGrid(pos.Next.Value);
                if (grid == null) {
                    Grid effectGrid = null;
                    // The head node always spawns a new grid, at _headPos, instead of moving
                    // whatever sits there. The new grid then moves into the slot after the head.
                    if (pos == trackPoses.First) {
                        effectGrid = Grid.Create(Singleton<Battle>.Instance.bubbleBox.gridsContaner);
                        var meta = new LevelMeta.Grid();
                        meta.position = _headPos;
                        var rateOfRandomIds = Singleton<Battle>.Instance.levelMeta
						    .levelModeProperty
						    .bossReliveBubbleCreateToken
						    .bossReliveBubbleCreateArangements[0]
						    .rateOfRandomIds;
					    var randomList = new List<float>();
					    foreach (var rateOfRandomId in rateOfRandomIds) {
						    randomList.Add(rateOfRandomId.randomPercentage);
					    }
					    var pickedIndex = Singleton<ReplayManager>.Instance.GetRandomIndex(randomList, "default");
                        // An index of -1 means no weighted preset was picked, so a random
                        // single-colour bubble is built instead. Only arrangement 0 supplies the
                        // weights.
                        if (pickedIndex == -1) {
                            meta.bubbles = new List<LevelMeta.Grid.Bubble>();
						    var bubble = new LevelMeta.Grid.Bubble();
						    bubble.type = LevelMeta.BubbleType.Normal;
						    // Adding one maps the drawn value onto the colour enum, which starts
						    // at 1. GetLineType in Bubble subtracts that one again.
						    bubble.color = (LevelMeta.BubbleColor)(Singleton<ReplayManager>.Instance.GetRandomRange(0, Singleton<Battle>.Instance.levelMeta.colorCount, "default") + 1);
						    meta.bubbles.Add(bubble);
                            bool createSprite = false;
                            var fairyCount = Singleton<Battle>.Instance.boss.fairyCount;
                            // The chance of adding a fairy falls as the boss's fairy count grows:
                            // 60% below minFairyCount, 40% below maxFairyCount, 1% otherwise.
                            if (fairyCount < modeProperty.minFairyCount) {
                                createSprite = Singleton<ReplayManager>.Instance.GetRandomValue("default") < 0.6f;
                            }
                            else if (fairyCount < modeProperty.maxFairyCount) {
                                createSprite = Singleton<ReplayManager>.Instance.GetRandomValue("default") < 0.4f;
                            }
                            else {
                                createSprite = Singleton<ReplayManager>.Instance.GetRandomValue("default") < 0.01f;
                            }
                            if (createSprite) {
                                var fairyBubble = new LevelMeta.Grid.Bubble();
                                fairyBubble.type = LevelMeta.BubbleType.Sprite;
                                meta.bubbles.Add(fairyBubble);
                                Singleton<Battle>.Instance.boss.fairyCount++;
                            }
						    effectGrid.SetMeta(meta);
                        }
                        else {
                            // The picked weight entry's randomId selects a preset bubble list.
                            // That list is assigned to the meta as is.
                            var randomIdAndProperty = modeProperty.bossReliveBubbleCreateToken.bossReliveBubbleRandomIdAndProperties[rateOfRandomIds[pickedIndex].randomId];
					        meta.bubbles = randomIdAndProperty.bubbles;
					        effectGrid.SetMeta(meta);
                            // A preset's fairy is counted as a random one is, since its removal lowers the count.
                            if (effectGrid.GetExtraStuffByType(LevelMeta.BubbleType.Sprite)) {
                                Singleton<Battle>.Instance.boss.fairyCount++;
                            }
                        }
                    }
                    else {
                        effectGrid = Singleton<Battle>.Instance.bubbleBox.GetGrid(pos.Value);
                    }
                    if (effectGrid != null) {
                        // The grid is removed under its old key and added again after
                        // MoveToLogicPos, so the box's lookup follows the new position.
                        Singleton<Battle>.Instance.bubbleBox.grids.Remove(effectGrid.logicPos);
                        combinedCallback += effectGrid.MoveToLogicPos(pos.Next.Value);
                        Singleton<Battle>.Instance.bubbleBox.AddGrid(effectGrid);
                    }
                }
            }
            if (pos.Previous == null) break;
            pos = pos.Previous;
        }
        if (combinedCallback != null) {
            _reliveThisRound = true;
            // All moves gathered in this pass start together with the same duration. The next pass
            // is scheduled to run after that duration.
            combinedCallback(_moveTime);
            CallFunctionUtils.CallDelay(this, _moveTime, () => {
                RefreshBubbles(callback);
            });
        }
        else {
            _audioSource.Stop();
            if (callback != null) callback();
        }
    }
    public void ReliveBubbles(CallFunctionUtils.CallFunction callback) {
        RefreshBubbles(()=>{
            if (_reliveThisRound) {
                _reliveThisRound = false;
                _reliveCount += 1;
                // The track loses its tail on the 2nd, 4th, 6th… moving round, and only while it
                // is longer than minReliveBubblePosesLength.
                if (_reliveCount % 2 == 0 && trackPoses.Count > Singleton<Battle>.Instance.levelMeta.levelModeProperty.minReliveBubblePosesLength) {
                    trackPoses.RemoveLast();
                }
            }
            if (callback != null) callback();
        });
    }
    public static BossReliveTrack Create(Transform parent) {
        var trackHeadObj = GameObject.Instantiate(DynamicResourceManager.GetPrefab("BossReliveTrackHead"), parent);
        return trackHeadObj.GetComponent<BossReliveTrack>();
    }
}
