/*
 * Manages the queue of bubbles waiting to be fired, the aiming line, and the firing of the front
 * bubble. The linked list _slatsLink orders the queue: its first slot holds the bubble that is
 * aimed and fired, and ExchangeBubble rotates the list and animates each slot to its new index.
 * While the magic item slot is active it hides the normal slots and stands in for the front slot
 * in every aiming and shooting check. Pointer events call RefreshShootPath, which circle-casts
 * along the aim direction and bounces off box walls to fill the cached path points and the target
 * grid. Releasing the pointer calls Shoot, which launches the current bubble along a copy of those
 * points and records the shot for replay. CreateNextBubble then brings a filled slot to the front
 * and refills the last slot only while the battle still has more bubbles than the queue holds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using UnityEngine.EventSystems;

public class Shooter : MonoBehaviour
{
    private enum BubbleCountType
    {
        /// <summary>
        /// Each member's numeric value equals the count it names.
        /// </summary>
        Two = 2, Three = 3,
    }

    /// <summary>
    /// OnPointerDown refuses to start aiming while this transform carries an iTween component,
    /// which is present while a tween is running on it.
    /// </summary>
    public Transform bubbleChanger;

    /// <summary>
    /// Given index 0 in Awake and Revive; together with bubbleSlots2 it forms the normal two-slot
    /// queue.
    /// </summary>
    public ShooterSlot bubbleSlots1;

    public ShooterSlot bubbleSlots2;

    /// <summary>
    /// Parked at index 2 outside the queue, and only added to the front of _slatsLink when
    /// CreateAssistantBomb finishes creating a bomb.
    /// </summary>
    public ShooterSlot assistantBombSlat;

    /// <summary>
    /// While this slot's GameObject is active, the other three slots are hidden and input, aiming
    /// and Shoot all use this slot as the current one.
    /// </summary>
    public ShooterSlot magicItemSlot;

	public float radius = 0.526f;

    /// <summary>
    /// Indexed by colour value minus one, so colour 1 uses element 0; RunWinAction plays one of
    /// these where each leftover bubble lands.
    /// </summary>
    public List<GameObjectPool> remainderBubbleEffectPools;

    /// <summary>
    /// Indexed the same way as remainderBubbleEffectPools, by colour value minus one.
    /// </summary>
    public List<GameObjectPool> bubbleSmokeEffectPools;

    public GameObjectPool shootAreaEffectPool;

    /// <summary>
    /// Queue order of the slots; First is the slot that is aimed and fired. A slot's position here
    /// only becomes its on-screen index once ExchangeBubble calls ExchangeTo.
    /// </summary>
    private LinkedList<ShooterSlot> _slatsLink = new LinkedList<ShooterSlot>();

    private const string kExhcnageActionName = "exchange";

    /// <summary>
    /// Number of valid entries in _cachedLinePoses from the latest RefreshShootPath or ReplayShoot;
    /// Shoot copies exactly this many points.
    /// </summary>
    private int _cachedLinePosesCount;

    private Vector3[] _cachedLinePoses;

    private RaycastHit2D[] _cachedRaycastHits;

    /// <summary>
    /// Grid.kUnvalidGridLogicPos here means the current aim has no target grid.
    /// </summary>
    private Vector2 _currentShootGridLogicPos;

    private int _shootLayerMask;

    private ShooterBehaviour _behaviour;

    /// <summary>
    /// Aim angle in degrees; RefreshShootPath clears the path outside 25 to 155.
    /// </summary>
    private float _currentShootAngle;

    /// <summary>
    /// Pool elements placed by ShowEffectArea; HideEffectArea disables every one and empties the
    /// list.
    /// </summary>
    private List<GameObjectPoolElement> _effectGridFlags = new List<GameObjectPoolElement>();

    /// <summary>
    /// Target and angle of the effect area currently shown, compared by ShowEffectArea so it can
    /// skip rebuilding the markers.
    /// </summary>
    private Vector2 _preEffectAreaPos = Grid.kUnvalidGridLogicPos;

    private float _preEffectAreaShootAngle = 0.0f;

    /// <summary>
    /// In a tutorial level, counts consecutive shots that did not use the tutorial's magic item
    /// type; Shoot resets it to zero when that type is fired.
    /// </summary>
    public int freeItemContinuoursUnusedCount { get; set; }

    void Awake()
    {
        _behaviour = GetComponent<ShooterBehaviour>();

        // Room for the start point plus up to five bounce or hit points; RefreshShootPath stops
        // adding points when the array is full.
        _cachedLinePoses = new Vector3[6];
        // CircleCastNonAlloc writes at most this many hits per cast, so only the two nearest
        // colliders are considered.
        _cachedRaycastHits = new RaycastHit2D[2];

        // Indexes 0 and 1 are the two queue positions; the assistant slot is parked at 2.
        bubbleSlots1.currentIndex = 0;
        bubbleSlots1.ResetTransform();

        bubbleSlots2.currentIndex = 1;
        bubbleSlots2.ResetTransform();

        assistantBombSlat.currentIndex = 2;
        assistantBombSlat.ResetTransform();

        // Only the two normal slots enter the queue here; the assistant slot joins later through
        // CreateAssistantBomb.
        _slatsLink.AddLast(bubbleSlots1);
        _slatsLink.AddLast(bubbleSlots2);

        // The aiming cast only sees colliders on these three layers.
        _shootLayerMask = LayerMask.GetMask("ActiveBubble", "Default", "BubbleBoxTop");
    }

    void OnEnable()
    {
        // Subscribing here and unsubscribing in OnDisable means a disabled shooter is not called
        // on new rounds.
        Battle.kBattleNewRoundEvent += OnNextRound;
    }

    void OnDisable()
    {
        Battle.kBattleNewRoundEvent -= OnNextRound;
    }

    public void OnNextRound()
    {
        // A magic item slot still showing at a new round is hidden, the normal slots are shown
        // again, and the aim line type goes back to the front bubble's.
        if (magicItemSlot.gameObject.activeSelf)
        {
            magicItemSlot.gameObject.SetActive(false);
            bubbleSlots1.gameObject.SetActive(true);
            bubbleSlots2.gameObject.SetActive(true);
            assistantBombSlat.gameObject.SetActive(true);

            _behaviour.SetLineType(_slatsLink.First.Value.bubble.GetLineType());
        }

        Singleton<Battle>.Instance.role.Idle();
    }

    /// <summary>
    /// 初始化泡泡槽
    /// </summary>
    public void InitBubbles()
    {
        // Only the last slot is filled; CreateNextBubble later rotates it to the front when the
        // front slot is empty.
        var lastSlot = _slatsLink.Last.Value;
        lastSlot.bubble = GetRandomBubble(lastSlot.transform);
    }

    /// <summary>
    /// 生成随机泡泡
    /// </summary>
    private Bubble GetRandomBubble(Transform slat)
    {
        // The bubble is parented to the slot so it moves with the slot's exchange animation.
        var bubbleObj = GameObject.Instantiate(DynamicResourceManager.GetPrefab("Bubble"), slat);
        var bubble = bubbleObj.GetComponent<Bubble>();
        bubble.transform.localPosition = Vector3.zero;
        bubble.transform.localScale = Vector3.one * Grid.defaultScale;
        // Only a fallback: each branch below overwrites it.
        var color = LevelMeta.BubbleColor.Random;
        // A scripted queue colour is used when one exists for this round. With five queued
        // colours, rounds 0 to 4 take them in order, and round 5 onward falls through to the
        // random choice.
        if (Singleton<Battle>.Instance.levelMeta.queneColors == null || Singleton<Battle>.Instance.round > Singleton<Battle>.Instance.levelMeta.queneColors.Count - 1)
        {
            // Copied so the removal below does not touch the board's own collection.
            List<LevelMeta.BubbleColor> existsColors = new List<LevelMeta.BubbleColor>(Singleton<Battle>.Instance.bubbleBox.existsColors);

            if (existsColors.Count != 0)
            {
                var availableColors = new List<LevelMeta.BubbleColor>(existsColors);

                // Colours the assistant has already been sent are avoided; if that leaves nothing,
                // the choice falls back to any colour still on the board.
                if (Singleton<Battle>.Instance.assistant)
                {
                    availableColors.RemoveAll((LevelMeta.BubbleColor sentColor) => {
                        return Singleton<Battle>.Instance.assistant.sentColors.Contains(sentColor);
                    });
                }
                if (availableColors.Count != 0)
                {
                    // Random picks go through ReplayManager's GetRandomRange on the "default"
                    // stream, and the result is used directly as a list index.
                    color = availableColors[Singleton<ReplayManager>.Instance.GetRandomRange(0, availableColors.Count, "default")];
                }
                else
                {
                    color = existsColors[Singleton<ReplayManager>.Instance.GetRandomRange(0, existsColors.Count, "default")];
                }
            }
            else
            {
                // With no colours left on the board, one is drawn from the level's colour count
                // and shifted up by one. For colorCount 4, a draw of 0 gives colour 1 and a draw
                // of 3 gives colour 4, matching the minus-one pool indexing.
                color = (LevelMeta.BubbleColor)(Singleton<ReplayManager>.Instance.GetRandomRange(0, Singleton<Battle>.Instance.levelMeta.colorCount, "default") + 1);
            }
        }
        else
        {
            color = Singleton<Battle>.Instance.levelMeta.queneColors[Singleton<Battle>.Instance.round];
        }

        // Every generated bubble is Normal, whatever type the prefab had.
        bubble.type = LevelMeta.BubbleType.Normal;
        bubble.color = color;
        bubble.Refresh();
        bubble.OnWaitingShoot();

        return bubble;
    }

    /// <summary>
    /// 得到泡泡消失的烟雾特效
    /// </summary>
    public GameObject GetBubbleSmokeEffect(LevelMeta.BubbleColor color)
    {
        // Colour values must start at 1 and must not exceed the pool count, or this index is out
        // of range.
        var pool = bubbleSmokeEffectPools[(int)color - 1];

        // Pools are loaded on first use rather than at startup.
        if (!pool.isLoaded)
            pool.LoadObjs();

        var effect = pool.GetObj();

        effect.SetActive(true);

        effect.transform.localScale = Vector3.one * 0.463f;

        return effect;
    }

    /// <summary>
    /// 创建助手射出的泡泡
    /// </summary>
    public AssistantBomb CreateAssistantBomb(CallFunctionUtils.CallFunction callback)
    {
        // The slot is put at the front position and marked moving until the bomb's creation
        // callback runs.
        assistantBombSlat.currentIndex = 0;
        assistantBombSlat.ResetTransform();
        assistantBombSlat.isMoving = true;
        var assistantBomb = AssistantBomb.Create(assistantBombSlat.transform);
        assistantBomb.OnCreate(() =>
        {
            // If the front slot is empty, it is moved to the back before the bomb goes in front.
            // For example, [empty A, full B] becomes [B, A] and then [bomb, B, A].
            if (_slatsLink.First.Value.bubble == null)
            {
                var firstNode = _slatsLink.First;

                _slatsLink.RemoveFirst();

                _slatsLink.AddLast(firstNode);
            }
            assistantBombSlat.bubble = assistantBomb;
            assistantBombSlat.isMoving = false;
            _slatsLink.AddFirst(assistantBombSlat);

            _behaviour.SetLineType(assistantBomb.GetLineType());

            // No rotation here; this call only animates every slot to its new list index and then
            // calls back.
            ExchangeBubble(false, callback);

            // Adds one to the count that CreateNextBubble compares with the number of queued
            // bubbles, so the bomb is covered by it as well.
            Singleton<Battle>.Instance.IncreaseRemaindBubble();
        });

        return assistantBomb;
    }

    public void DestroyMagicItem()
    {
        // Does nothing when no magic item is shown, or while it is still appearing.
        if (!magicItemSlot.gameObject.activeSelf)
        {
            return;
        }
        if (magicItemSlot.isMoving)
            return;

        bubbleSlots1.gameObject.SetActive(true);
        bubbleSlots2.gameObject.SetActive(true);
        assistantBombSlat.gameObject.SetActive(true);

        magicItemSlot.gameObject.SetActive(false);

        // The slot's content is expected to be a SubMagicItem here.
        MonoBehaviour.Destroy((magicItemSlot.bubble as SubMagicItem).gameObject);
        magicItemSlot.bubble = null;

        // The aim line type returns to that of the bubble at the front of the queue.
        _behaviour.SetLineType(_slatsLink.First.Value.bubble.GetLineType());
    }

    /// <summary>
    /// 创建魔法泡泡
    /// </summary>
    public SubMagicItem CreateMagicItem(SubMagicItem.Type type, CallFunctionUtils.CallFunction callback)
    {
        // Returns null without creating anything when a magic item is already shown or the front
        // slot is empty or still moving, so callers must check the result.
        if (magicItemSlot.gameObject.activeSelf)
            return null;

        if (_slatsLink.First.Value.bubble == null)
        {
            return null;
        }

        if (_slatsLink.First.Value.isMoving)
        {
            return null;
        }

        bubbleSlots1.gameObject.SetActive(false);
        bubbleSlots2.gameObject.SetActive(false);
        assistantBombSlat.gameObject.SetActive(false);

        magicItemSlot.gameObject.SetActive(true);

        // Blocks aiming and DestroyMagicItem until OnCreate's callback clears the flag.
        magicItemSlot.isMoving = true;
        
        var magicItem = SubMagicItem.Create(type, magicItemSlot.transform);

        magicItem.transform.localPosition = Vector3.zero;
        // The item starts at zero scale and grows to full size over 0.4 seconds once created.
        magicItem.transform.localScale = Vector3.zero;

        _behaviour.SetLineType(magicItem.GetLineType());

        magicItemSlot.bubble = magicItem;

        magicItem.OnCreate(()=>
        {
            magicItemSlot.isMoving = false;

            iTween.ScaleTo(magicItem.gameObject, iTween.Hash("scale", Vector3.one, "time", 0.4f));

            if (callback != null)
                callback();
        });

        return magicItem;

    }

    /// <summary>
    /// Recolours a queued normal bubble whose colour is no longer on the board to a random colour
    /// that is. Nothing changes when the board has no colours or the slot holds something that is
    /// not a Bubble.
    /// </summary>
    private void CheckSlotBubbleColor(ShooterSlot slot)
    {
        var existsColors = new List<LevelMeta.BubbleColor>(Singleton<Battle>.Instance.bubbleBox.existsColors);

        if (existsColors.Count > 0)
        {
            var bubble = slot.bubble as Bubble;

            if (bubble != null && !existsColors.Contains(bubble.color))
            {
                var color = existsColors[Singleton<ReplayManager>.Instance.GetRandomRange(0, existsColors.Count, "default")];

                bubble.type = LevelMeta.BubbleType.Normal;
                bubble.color = color;
                bubble.Refresh();
            }
        }
    }
    
    /// <summary>
    /// 复活
    /// </summary>
    public void Revive()
    {
        // Rebuilds the queue in the same order and positions as Awake, then fills the last slot.
        _slatsLink.Clear();

        bubbleSlots1.currentIndex = 0;
        bubbleSlots1.ResetTransform();

        bubbleSlots2.currentIndex = 1;
        bubbleSlots2.ResetTransform();

        assistantBombSlat.currentIndex = 2;
        assistantBombSlat.ResetTransform();

        _slatsLink.AddLast(bubbleSlots1);
        _slatsLink.AddLast(bubbleSlots2);

        InitBubbles();
    }

    public void CreateNextBubble(CallFunctionUtils.CallFunction callback)
    {
        // Colours are checked before the queue advances, so neither queued bubble shows a colour
        // the board no longer has.
        CheckSlotBubbleColor(bubbleSlots1);
        CheckSlotBubbleColor(bubbleSlots2);

        CallFunctionUtils.CallFunction call = () =>
        {
            // Runs after any rotation. If the last slot is empty, it is refilled only while the
            // remaining count exceeds the filled slots; otherwise it is dropped from the queue.
            // With one bubble remaining and one already queued, 1 > 1 fails and the queue shrinks
            // to one slot.
            var lastSlot = _slatsLink.Last.Value;
            if (lastSlot.bubble == null)
            {
                int usefullSlotNumber = 0;

                foreach (var slot in _slatsLink)
                {
                    if (slot.bubble != null)
                        usefullSlotNumber++;
                }

                if (Singleton<Battle>.Instance.remaindBubbles > usefullSlotNumber)
                    lastSlot.bubble = GetRandomBubble(lastSlot.transform);
                else
                {
                    _slatsLink.RemoveLast();
                }
            }

            if (callback != null)
                callback();
        };

        // An empty front is rotated away first, so the filled slot moves forward before the last
        // slot is refilled.
        if (_slatsLink.First.Value.bubble == null)
            ExchangeBubble(true, () => { call(); });
        else
            call();
    }

    /// <summary>
    /// 运行胜利消除动作
    /// </summary>
    public IEnumerator RunWinAction()
    {
        // The shooter returns to normal-slot mode before the leftover bubbles are fired.
        if (magicItemSlot.gameObject.activeSelf)
        {
            magicItemSlot.gameObject.SetActive(false);
            bubbleSlots1.gameObject.SetActive(true);
            bubbleSlots2.gameObject.SetActive(true);
            assistantBombSlat.gameObject.SetActive(true);

            _behaviour.SetLineType(_slatsLink.First.Value.bubble.GetLineType());
        }

        // A pending assistant bomb is destroyed and removed from the queue rather than fired.
        if (assistantBombSlat.bubble != null)
        {
            Destroy((assistantBombSlat.bubble as MonoBehaviour).gameObject);
            assistantBombSlat.bubble = null;
            _slatsLink.Remove(assistantBombSlat);
        }

        ShooterSlot.EnterWinActionMode();

        // Taken once, because the loop itself decrements the battle's count.
        var remindBubble = Singleton<Battle>.Instance.remaindBubbles;

        for (var i = 0; i < remindBubble; i++)
        {
            var complete = false;
            // The front is refilled and the coroutine waits for CreateNextBubble's callback before
            // going on.
            if (_slatsLink.First.Value.bubble == null)
            {
                CreateNextBubble(() => { complete = true; });
                yield return new WaitUntil(() => complete);
            }

            if (_slatsLink.First.Value.isMoving)
            {
                yield return new WaitUntil(() => !_slatsLink.First.Value.isMoving);
            }

            // Targets come in groups of six, and the sweep direction flips every group. i=0 gives
            // 120 degrees at distance 5, i=5 gives 70 degrees at 2.5, i=6 gives 70 degrees at 5,
            // and i=11 gives 120 degrees at 2.5.
            var angle = 0.0f;
            var dist = 5.0f - (i % 6) * 0.5f;

            if ((i / 6) % 2 == 0)
            {
                angle = 120 - (10 * (i % 6));
            }
            else
            {
                angle = 120 - (10 * (5 - (i % 6)));
            }

            var targetPos = (Vector3)RotationHelper.AngleInDegree2Vector(angle) * dist + transform.position;

            var bubbleObj = (_slatsLink.First.Value.bubble as MonoBehaviour).gameObject;

            // Detached so later slot movement does not carry the bubble along while it tweens.
            bubbleObj.transform.SetParent(null);

            // Assumes the front holds a Bubble, since only Bubble provides a colour here.
            LevelMeta.BubbleColor color = bubbleObj.GetComponent<Bubble>().color;

            var effectPool = remainderBubbleEffectPools[(int)color - 1];

            if (!effectPool.isLoaded)
                effectPool.LoadObjs();

            // The for variable is shared across iterations, so it is copied into a local for the
            // tween callback to capture its value at this iteration.
            var index = i;
            iTween.MoveTo(bubbleObj, iTween.Hash("position", targetPos, "time", 0.5f, "easetype", iTween.EaseType.easeOutQuad, "oncomplete", (iTween.iTweenCallbackType)((param) => {
                // Score is the base remain score times the bubble's order: the first bubble scores
                // 0 and the fourth scores three times the base.
                Singleton<Battle>.Instance.Score((int)BattleMeta.baseRemainScore * index, bubbleObj.transform.position);

                var effect = effectPool.GetObj();

                effect.SetActive(true);

                effect.transform.position = bubbleObj.transform.position;

                Destroy(bubbleObj);
            })));

            // The count and the slot are cleared right away, not when the tween ends, so the next
            // iteration finds an empty front and creates the next bubble.
            Singleton<Battle>.Instance.DecreaseRemaindBubble();

            _slatsLink.First.Value.bubble = null;
        }

        ShooterSlot.ExitWinActionMode();
    }

    public void ExchangeBubble(bool autoRemoveFirst, CallFunctionUtils.CallFunction callback)
    {
        // Rotation moves the front slot to the back. The assistant slot only stays in the queue
        // while it still holds a bomb; once empty, it is parked back at index 2.
        if (autoRemoveFirst)
        {
            var firstSlot = _slatsLink.First.Value;

            _slatsLink.RemoveFirst();

            if (firstSlot != assistantBombSlat)
            {
                _slatsLink.AddLast(firstSlot);
            }
            else
            {
                if (assistantBombSlat.bubble != null)
                {
                    _slatsLink.AddLast(assistantBombSlat);
                }
                else
                {
                    assistantBombSlat.currentIndex = 2;
                    assistantBombSlat.ResetTransform();
                }
            }

        }

        // Each slot is told to move to its position in the list; the callbacks finish
        // asynchronously.
        var index = 0;
        foreach (var slot in _slatsLink)
        {
            // Copies are taken per slot for the closure. Only the last slot's callback acts, and
            // only if the front had a bubble, so with an empty front neither the line type nor the
            // callback is touched.
            var slotIndex = index;
            var slotCount = _slatsLink.Count;
            var firstBubble = _slatsLink.First.Value.bubble;

            slot.ExchangeTo(index, () => {

                if (slotIndex == slotCount - 1 && firstBubble != null)
                {
                    _behaviour.SetLineType(firstBubble.GetLineType());

					if (callback != null)
					    callback();
                }
            });

            index++;
        }
    }

    /// <summary>
    /// Aiming starts only outside replay, while the battle is in progress, while the changer is not
    /// tweening, and when the current slot holds a settled bubble.
    /// </summary>
    public void OnPointerDown(BaseEventData data)
    {
        if (Singleton<ReplayManager>.Instance.mode == ReplayManager.Mode.Replay)
        {
            return;
        }

        if (Singleton<Battle>.Instance.gameOverResult != Battle.GameOverResultType.Processing)
        {
            return;
        }

        if (bubbleChanger.GetComponent<iTween>() != null)
            return;

        ShooterSlot currentSlot = null;
        if (magicItemSlot.gameObject.activeSelf)
            currentSlot = magicItemSlot;
        else
            currentSlot = _slatsLink.First.Value;

        if (currentSlot.bubble == null)
            return;

        if (currentSlot.isMoving)
            return;

        var pointerEvent = data as PointerEventData;

        if (pointerEvent == null)
            return;

        if (pointerEvent.enterEventCamera == null)
            return;

        // Direction from the shooter to the pointer's world position, normalised before it is
        // turned into an angle.
        var worldPos = pointerEvent.enterEventCamera.ScreenToWorldPoint(pointerEvent.position);
		var directionVector = (worldPos - transform.position).normalized;

        RefreshShootPath(directionVector);
    }

    public void OnDrag(BaseEventData data)
    {
        var pointerEvent = data as PointerEventData;

        if (pointerEvent == null)
            return;

        if (pointerEvent.enterEventCamera == null)
            return;

        // Movements smaller than one pixel do not recompute the path.
        if (pointerEvent.delta.magnitude < 1)
            return;
        if (Singleton<ReplayManager>.Instance.mode == ReplayManager.Mode.Replay)
        {
            return;
        }
        if (Singleton<Battle>.Instance.gameOverResult != Battle.GameOverResultType.Processing)
        {
            return;
        }

        ShooterSlot currentSlot = null;
        if (magicItemSlot.gameObject.activeSelf)
            currentSlot = magicItemSlot;
        else
            currentSlot = _slatsLink.First.Value;

        if (currentSlot.bubble == null)
            return;

        if (currentSlot.isMoving)
            return;

        var worldPos = pointerEvent.enterEventCamera.ScreenToWorldPoint(pointerEvent.position);
		var directionVector = (worldPos - transform.position).normalized;

        RefreshShootPath(directionVector);
    }

    public void OnPointerUp(BaseEventData data)
    {
        {
            if (Singleton<ReplayManager>.Instance.mode == ReplayManager.Mode.Replay)
            {
                return;
            }
            if (Singleton<Battle>.Instance.gameOverResult != Battle.GameOverResultType.Processing)
            {
                return;
            }

            ShooterSlot currentSlot = null;
            if (magicItemSlot.gameObject.activeSelf)
                currentSlot = magicItemSlot;
            else
                currentSlot = _slatsLink.First.Value;

            if (currentSlot.bubble == null)
                return;

            if (currentSlot.isMoving)
                return;

            // A zero-length line means no valid aim, for example after aiming outside the allowed
            // angle, so releasing there does not fire.
            if (_behaviour.lineRenderer.positionCount == 0)
                return;

            Shoot();
        }
    }

    /// <summary>
    /// Swapping is refused while a magic item is shown or the front bubble is empty or moving; each
    /// accepted swap is recorded for replay.
    /// </summary>
    public void OnPointerClickBubbleChanger(BaseEventData data)
    {
        if (Singleton<ReplayManager>.Instance.mode == ReplayManager.Mode.Replay)
        {
            return;
        }
        if (Singleton<Battle>.Instance.gameOverResult != Battle.GameOverResultType.Processing)
        {
            return;
        }

        if (magicItemSlot.gameObject.activeSelf)
            return;

        if (_slatsLink.First.Value.bubble == null)
            return;

        if (_slatsLink.First.Value.isMoving)
            return;

        Singleton<Battle>.Instance.role.Exchange();

        ExchangeBubble(true, null);

        Singleton<ReplayManager>.Instance.RecordExchange();
    }

    void ClearShootPath()
    {
        {
            // The role's cancel animation only plays if a line was actually showing.
            if (_behaviour.lineRenderer.positionCount != 0)
            {
                Singleton<Battle>.Instance.role.Cancel();
            }
            Singleton<BattleUI>.Instance.RunUIFadeIn();
            // Resets the target and line so Shoot and OnPointerUp see no aim.
            _currentShootGridLogicPos = Grid.kUnvalidGridLogicPos;
            _behaviour.lineRenderer.positionCount = 0;
            HideEffectArea();
            if (Singleton<Battle>.Instance.ghost != null)
            {
                Singleton<Battle>.Instance.ghost.RunFadeIn();

            }
        }
    }

    void RefreshShootPath(Vector2 direction)
    {
        _currentShootAngle = RotationHelper.Vector2AngleInDegree(direction);
        _currentShootGridLogicPos = Grid.kUnvalidGridLogicPos;
        // Only angles from 25 to 155 degrees aim. For example, 90 draws a path, while 20 or 160
        // clears it.
        if (_currentShootAngle < 25 || _currentShootAngle > 155)
        {
            ClearShootPath();
            return;
        }
        {
            // The first valid aim after no line shows puts the role into its ready pose and fades
            // the UI out.
            if (_behaviour.lineRenderer.positionCount == 0)
            {
                Singleton<Battle>.Instance.role.Ready();
                Singleton<BattleUI>.Instance.RunUIFadeOut();
            }
        }

        var startPos = (Vector2)transform.position;

        var ray = direction;

        _cachedLinePoses[0] = startPos;

        Collider2D ignoreCollider = null;

        ShooterSlot currentSlot = null;
        if (magicItemSlot.gameObject.activeSelf)
            currentSlot = magicItemSlot;
        else
            currentSlot = _slatsLink.First.Value;

        var poseIndex = 1;
        var stop = false;

        // Each pass casts from the current start along the current ray. A bubble hit ends the
        // path; a wall hit adds a point and bounces, up to the array length.
        while (poseIndex < _cachedLinePoses.Length && stop == false)
        {
            var hitCount = Physics2D.CircleCastNonAlloc(startPos, (float)BattleMeta.shootColliderRadius, ray, _cachedRaycastHits, Mathf.Infinity, _shootLayerMask);
            for (var i = 0; i < hitCount; i++)
            {
                // The cast ignores the bubble being aimed, which sits at the start point.
                if (_cachedRaycastHits[i].collider.gameObject == (currentSlot.bubble as MonoBehaviour).gameObject)
                    continue;

                if (_cachedRaycastHits[i].collider.tag == "Bubble")
                {
                    var colPos = _cachedRaycastHits[i].point;
                    var hitGrid = _cachedRaycastHits[i].collider.GetComponent<Bubble>().grid;

                    // A SubMagicItem targets the grid of the bubble it hits; other bubbles target
                    // the nearest empty grid next to the hit point.
                    if (currentSlot.bubble as SubMagicItem != null)
                    {
                        _currentShootGridLogicPos = hitGrid.logicPos;
                    }
                    else
                    {
                        _currentShootGridLogicPos = Singleton<Battle>.Instance.bubbleBox.GetNearestEmptyGridFromGridLogicPos(hitGrid, colPos);
                    }
                    stop = true;
                    // The end point is pushed off the hit surface along its normal by half a
                    // bubble radius.
                    _cachedLinePoses[poseIndex] = (Vector3)colPos + (Vector3)_cachedRaycastHits[i].normal * (float)BattleMeta.bubbleRadius * 0.5f;

                    poseIndex++;
                    break;
                }
                else if (_cachedRaycastHits[i].collider.tag == "BubbleBox" && _cachedRaycastHits[i].collider != ignoreCollider)
                {
                    var colPos = _cachedRaycastHits[i].point;
                   
                    ignoreCollider = _cachedRaycastHits[i].collider;

					var aimPos = colPos +
					             _cachedRaycastHits[i].normal * (float)BattleMeta.shootColliderRadius * 0.5f;

                    _cachedLinePoses[poseIndex] = aimPos;

                    poseIndex++;

                    // A MagicItem3 stops at the first wall with no target grid.
                    if (currentSlot.bubble as MagicItem3 != null)
                    {
                        _currentShootGridLogicPos = Grid.kUnvalidGridLogicPos;
                        stop = true;
                    }

                    // Reaching the top side ends the path. An AssistantBomb targets an empty grid
                    // on the top line, and anything else targets the nearest empty grid.
                    if (_cachedRaycastHits[i].collider == Singleton<Battle>.Instance.bubbleBox.upSideCollider)
                    {
                        if (currentSlot.bubble as AssistantBomb != null)
                            _currentShootGridLogicPos = Singleton<Battle>.Instance.bubbleBox.GetTopLineEmptyGridLogicPos(colPos);
                        else
                            _currentShootGridLogicPos = Singleton<Battle>.Instance.bubbleBox.GetNearestEmptyGridLogicPos(colPos);

                        stop = true;
                    }
                    startPos = aimPos;
                    // Mirrors the direction about the wall normal for the next segment.
                    ray = Vector2.Reflect(ray, _cachedRaycastHits[i].normal);
                    break;
                }
            }
        }

        // Includes the start point, so a single bubble hit gives 2.
        _cachedLinePosesCount = poseIndex;

        // At most three points are drawn, the start and two segments, while the full path stays
        // cached for the shot. Five points still show as three.
        _behaviour.lineRenderer.positionCount = Mathf.Min(poseIndex, 3);
        _behaviour.lineRenderer.SetPositions(_cachedLinePoses);

        if (Singleton<Battle>.Instance.ghost != null)
        {
            // The ghost fades out when the aim lands on its grid and fades back in otherwise.
            if (Singleton<Battle>.Instance.ghost.currentGridPos == _currentShootGridLogicPos)
            {
                Singleton<Battle>.Instance.ghost.RunFadeOut();
            }
            else
            {
                Singleton<Battle>.Instance.ghost.RunFadeIn();

            }
        }

        ShowEffectArea();
    }
    void ShowEffectArea()
    {
        ShooterSlot currentSlot = null;
        if (magicItemSlot.gameObject.activeSelf)
            currentSlot = magicItemSlot;
        else
            currentSlot = _slatsLink.First.Value;

        // Only MagicItem contents show an area; for other bubbles, any markers left from an
        // earlier aim stay until ClearShootPath hides them.
        if (currentSlot.bubble as MagicItem == null)
        {
            return;
        }

        if (_currentShootGridLogicPos == Grid.kUnvalidGridLogicPos)
        {
            HideEffectArea();
            return;
        }
        // Skips rebuilding when the target is unchanged and the angle moved under 5 degrees. From
        // 88 to 91 degrees on the same grid, the markers stay.
        if (Mathf.Abs(RotationHelper.AngleDiff(_preEffectAreaShootAngle, _currentShootAngle)) < 5 && _preEffectAreaPos == _currentShootGridLogicPos) return;
        HideEffectArea();

        // The item supplies the grid positions it would affect from the full cached path and the
        // target.
        var poses = (currentSlot.bubble as MagicItem).GetRemovePoses(_cachedLinePoses, _currentShootGridLogicPos);

        foreach (var pos in poses)
        {
            var flag = shootAreaEffectPool.GetElement();

            flag.gameObject.SetActive(true);

            _effectGridFlags.Add(flag);

            var grid = Singleton<Battle>.Instance.bubbleBox.GetGrid(pos);

            // The marker's second child is shown only on grids holding a bubble that is not a
            // Boss.
            if (grid != null && grid.bubble != null && grid.bubble.type != LevelMeta.BubbleType.Boss)
            {
                flag.transform.GetChild(1).gameObject.SetActive(true);
            }
            else
            {
                flag.transform.GetChild(1).gameObject.SetActive(false);
            }

            flag.transform.position = Singleton<Battle>.Instance.bubbleBox.gridsContaner.transform.
                                       TransformPoint(Grid.GetRenderPosFromLogicPos(pos));
        }

        _preEffectAreaPos = _currentShootGridLogicPos;
        _preEffectAreaShootAngle = _currentShootAngle;
    }

    /// <summary>
    /// Also resets the cached angle and target so the next ShowEffectArea always rebuilds.
    /// </summary>
    void HideEffectArea()
    {
        foreach (var flag in _effectGridFlags)
        {
            flag.Disable();
        }
        _effectGridFlags.Clear();
        _preEffectAreaShootAngle = 0;
        _preEffectAreaPos = Grid.kUnvalidGridLogicPos;
    }

    void Shoot()
    {
        ShooterSlot currentSlot = null;

        if (magicItemSlot.gameObject.activeSelf)
            currentSlot = magicItemSlot;
        else
            currentSlot = _slatsLink.First.Value;

        // A SubMagicItem with no target cancels the aim instead of firing; other contents may fire
        // without a target grid.
        if (_currentShootGridLogicPos == Grid.kUnvalidGridLogicPos)
        {
            if (currentSlot.bubble as SubMagicItem != null)
            {
                ClearShootPath();
                return;
            }
        }

        // Only non-SubMagicItem shots use up one of the remaining bubbles.
        if (currentSlot.bubble as SubMagicItem == null)
            Singleton<Battle>.Instance.DecreaseRemaindBubble();

        if (Singleton<Battle>.Instance.tutorialLevelMagicItemType != SubMagicItem.Type.None)
        {
            if (currentSlot.bubble as SubMagicItem == null || (currentSlot.bubble as SubMagicItem).type != Singleton<Battle>.Instance.tutorialLevelMagicItemType)
                freeItemContinuoursUnusedCount++;
            else
                freeItemContinuoursUnusedCount = 0;
        }

        Singleton<Battle>.Instance.role.Shoot();
        // A copy, so later aiming that rewrites the cache cannot change the launched path.
        var poses = new Vector3[_cachedLinePosesCount];
        System.Array.Copy(_cachedLinePoses, 0, poses, 0, poses.Length);

        if (_currentShootGridLogicPos != Grid.kUnvalidGridLogicPos)
        {
            // The last point snaps to the exact world position of the target grid, except for
            // MagicItem3, which keeps its wall point.
            if (currentSlot.bubble as MagicItem3 == null)
                poses[poses.Length - 1] = Grid.GetWorldRenderPosFromLogicPos(_currentShootGridLogicPos);
        }
        var audio = RotationHelper.PlayAudio(gameObject, ResourceCarrier.GetAudioClipByName("发射出去泡泡，声音调小"));
        audio.volume = 0.5f;
		currentSlot.bubble.Launch(poses, _currentShootGridLogicPos);
        // The slot stays in the queue, now empty, until CreateNextBubble rotates it.
        currentSlot.bubble = null;

        Singleton<ReplayManager>.Instance.RecordShoot(poses, _currentShootGridLogicPos);

        // Cleared before ClearShootPath so that the role's cancel animation does not play after a
        // shot.
        _behaviour.lineRenderer.positionCount = 0;

        ClearShootPath();

        if (Singleton<Battle>.Instance.assistant)
        {
            // The assistant's sent colours only steer GetRandomBubble until the next shot.
            Singleton<Battle>.Instance.assistant.sentColors.Clear();
        }
    }

    /// <summary>
    /// Replays a recorded shot by restoring the cached path and target and then running the normal
    /// Shoot. The recorded path must not be longer than the six-point cache.
    /// </summary>
    public void ReplayShoot(Vector3[] poses, Vector2 targetGridPos)
    {
        System.Array.Copy(poses, 0, _cachedLinePoses, 0, poses.Length);
        _cachedLinePosesCount = poses.Length;

        _currentShootGridLogicPos = targetGridPos;

        Shoot();
    }

    /// <summary>
    /// Only a settled normal Bubble at the front can be sent. Its slot is emptied, the bubble is
    /// destroyed at once, and the remaining count drops by one.
    /// </summary>
    public void SendCurrentBubbleToAssistant(CallFunctionUtils.CallFunctionOneArgument callback)
    {
        if (magicItemSlot.gameObject.activeSelf)
            return;

        if (_slatsLink.First.Value.bubble == null)
            return;

        if (_slatsLink.First.Value.isMoving)
            return;

        var tempBubble = _slatsLink.First.Value.bubble as Bubble;

        if (tempBubble == null)
            return;

        _slatsLink.First.Value.bubble = null;

        var sendEffect = Singleton<Battle>.Instance.assistant.bubbleSendEffectPool.GetObj();
        sendEffect.transform.position = tempBubble.transform.position;
        sendEffect.SetActive(true);
        // A pooled effect flies to the assistant's magic ball after a 0.3 second delay over 0.6
        // seconds. It then goes back to its pool and passes the bubble's colour to the callback.
        iTween.MoveTo(sendEffect, iTween.Hash("position", Singleton<Battle>.Instance.assistant.magicBallObj.transform.position, "easetype", iTween.EaseType.easeInOutQuad,
                                           "time", 0.6f, "oncomplete", (iTween.iTweenCallbackType)((param) =>
        {
            sendEffect.transform.SetParent(Singleton<Battle>.Instance.assistant.bubbleSendEffectPool.objParent);
            sendEffect.GetComponent<GameObjectPoolElement>().Disable();

            if (callback != null)
                callback(tempBubble.color);
        }), "delay", 0.3f));

        var effect = GetBubbleSmokeEffect(tempBubble.color);

        effect.transform.position = tempBubble.transform.position;

        Destroy(tempBubble.gameObject);

        Singleton<Battle>.Instance.DecreaseRemaindBubble();
    }

    /// <summary>
    /// True when the magic item slot is showing or any queued slot holds a MagicItem.
    /// </summary>
    public bool ContainsMagicItem()
    {
        if (magicItemSlot.gameObject.activeSelf)
            return true;

        foreach (var slot in _slatsLink)
        {
            if (slot.bubble != null && slot.bubble as MagicItem != null)
                return true;
        }

        return false;
    }
}
