/*
 * Drives one bubble through its life: it waits in the shooter, flies along a bounce path, sticks
 * to a grid, shakes when nearby bubbles are hit, and leaves play by popping, falling off screen or
 * spiralling into a drop area. The Rigidbody2D's physics layer and kinematic state are switched at
 * each stage, and OnTriggerEnter2D picks its reaction from the current layer. Points go to Battle
 * on every removal, bounce and drop. In Clean mode, pasting raises the target count, and removing
 * or dropping lowers it.
 */
using System.Collections;
using UnityEngine;

public class Bubble : MonoBehaviour, IShootable
{ 
    /// <summary>
    /// Parameters for Crashed. Each tween value is factor times a term built from the level plus a
    /// constant.
    /// </summary>
    public class CrashFactors 
    {
        public float delayFactor;
        public float delayConstant;
        public float timeFactor;
        public float timeConstant;
        public float moveFactor;
        public float moveConstant;
        public float scaleFactor;
        public float scaleConstant = 1;
        public static CrashFactors defaultFactors;
        public static CrashFactors fairyFactors;
        public static CrashFactors assitantBombFactors;
        /// <summary>
        /// Worked values at level 1: defaults give a 0.1 s delay, a 0.05 s tween and a 0.01 push.
        /// Fairy factors give 0.2 s, 0.1 s and 0.02. Assistant-bomb factors give 0 s, 0.7 s and 0.2
        /// at any level. All three leave the scale factor at 1, so none of them starts a scale
        /// tween.
        /// </summary>
        static CrashFactors() {
            defaultFactors = new CrashFactors();
            defaultFactors.delayFactor = 0.02f;
            defaultFactors.timeConstant = 0.05f;
            defaultFactors.moveFactor = 0.01f;
            fairyFactors = new CrashFactors();
            fairyFactors.delayFactor = 0.04f;
            fairyFactors.timeConstant = 0.1f;
            fairyFactors.moveFactor = 0.02f;
            assitantBombFactors = new CrashFactors();
            assitantBombFactors.delayConstant = 0f;
            assitantBombFactors.timeConstant = 0.7f;
            assitantBombFactors.moveConstant = 0.2f;
            assitantBombFactors.scaleConstant = 1f;
        }
    }
    /// <summary>
    /// Incremented in every Awake, so each instance gets an id one higher than the last one
    /// created. It is never reset here.
    /// </summary>
    public static int maxBubbleId = 0;
    protected BubbleBehaviour _behaviour;
    protected Rigidbody2D _r2d;
    public SpecialStuff special;
    public int bubbleId;
    public LevelMeta.BubbleType type;
    public LevelMeta.BubbleColor color;
    public Grid grid { get; protected set; }
	private CallFunctionUtils.CallFunction _dropOutOfScreenCallback = null;
    /// <summary>
    /// Rebuilds the embedded special object from the current type. Any earlier special is destroyed
    /// first, so only one is attached at a time. Types without a branch leave special null.
    /// </summary>
    public void Refresh() {
        _behaviour.SetTypeAndColor(type, color);
        if (special != null) {
            Destroy(special.gameObject);
            special = null;
        }
        if (Grid.IsSpecialBubbleType(type)) {
            GameObject embedBubble = null;
            if (type == LevelMeta.BubbleType.LineBomb) {
                embedBubble = GameObject.Instantiate(DynamicResourceManager.GetPrefab("SpecialStuffLineBomb"), transform);
            }
            else if (type == LevelMeta.BubbleType.AreaBomb) {
                embedBubble = GameObject.Instantiate(DynamicResourceManager.GetPrefab("SpecialStuffAreaBomb"), transform);
            }
            else if (type == LevelMeta.BubbleType.Rocket) {
                embedBubble = GameObject.Instantiate(DynamicResourceManager.GetPrefab("SpecialStuffRocket"), transform);
            }
            else if (type == LevelMeta.BubbleType.CloneBubble) {
                embedBubble = GameObject.Instantiate(DynamicResourceManager.GetPrefab("SpecialStuffClone"), transform);
            }
            else if (type == LevelMeta.BubbleType.Stone) {
                // Stone has no prefab: an empty child object carries the SpecialStuffStone
                // component.
                embedBubble = new GameObject();
                embedBubble.transform.SetParent(transform);
                embedBubble.AddComponent<SpecialStuffStone>();
            }
            if (embedBubble != null) {
                embedBubble.transform.localPosition = Vector3.zero;
                embedBubble.transform.localScale = Vector3.one;
                special = embedBubble.GetComponent<SpecialStuff>();
                special.bubble = this;
            }
        }
    }
    /// <summary>
    /// Scoring, the special's hook, destruction and the callback all run after the behaviour's
    /// removal delay. The Clean-mode target call at the end runs at once.
    /// </summary>
    public void Remove(float delay, CallFunctionUtils.CallFunction callback, BubbleBox.RemoveScoreType removeScoreType) {
        _behaviour.Remove(delay, ()=>{
            if (Singleton<Battle>.Instance.assistant) {
                Singleton<Battle>.Instance.assistant.OnBubbleRemoved(transform.position);
            }
            if (special != null) {
                special.OnBubbleRemoved();
            }
            Singleton<Battle>.Instance.removeThisRound = true;
            if (removeScoreType == BubbleBox.RemoveScoreType.Normal) {
                // The normal removal score grows with the combo: combo 2 pays three times
                // baseRemoveScore.
                Singleton<Battle>.Instance.Score((int)BattleMeta.baseRemoveScore * (Singleton<Battle>.Instance.combo + 1), transform.position);
            }
            else if (removeScoreType == BubbleBox.RemoveScoreType.AssistantBomb) {
                Singleton<Battle>.Instance.Score((int)BattleMeta.assistantBombRemoveScore, transform.position);
            }
            else if (removeScoreType == BubbleBox.RemoveScoreType.MagicItem) {
                Singleton<Battle>.Instance.Score((int)BattleMeta.magicItemRemoveScore, transform.position);
            }
            else if (removeScoreType == BubbleBox.RemoveScoreType.WinClean) {
                if (special != null)
                    Singleton<Battle>.Instance.Score((int)BattleMeta.dropScoreSpecial, transform.position);
                else
                    Singleton<Battle>.Instance.Score((int)BattleMeta.dropScore, transform.position);
            }
            GameObject.Destroy(gameObject);
            if (callback != null) callback();
        }); 
        if (Singleton<Battle>.Instance.levelMeta.levelMode == LevelMeta.LevelMode.RemoveAllBubble) {
            Singleton<Battle>.Instance.AchieveTarget();
        }
    }
    /// <summary>
    /// Hands the bubble over to physics and stores the callback. The callback runs only when the
    /// bubble reaches the drop terminal or finishes spiralling out.
    /// </summary>
    public void Drop(CallFunctionUtils.CallFunction callback) {
        if (special != null) {
            special.OnBubbleDroped();
        }
        if (Singleton<Battle>.Instance.levelMeta.levelMode == LevelMeta.LevelMode.RemoveAllBubble) {
            Singleton<Battle>.Instance.AchieveTarget();
        }
        gameObject.layer = LayerMask.NameToLayer("DropBubble");
        _r2d.isKinematic = false;
        // The impulse points upward with a random sideways part: x lies in -1 to 1 and y in 0 to
        // 1, scaled by bubblesDropForce.
        _r2d.AddForce(new Vector2(Random.value * 2 - 1, Random.value) * (float)BattleMeta.bubblesDropForce, ForceMode2D.Impulse);
        _r2d.gravityScale = 1;
        _r2d.constraints = RigidbodyConstraints2D.None;
        _dropOutOfScreenCallback = callback;
    }
    private void OnTriggerEnter2D(Collider2D otherCollider) 
    {
        // The reaction depends on the layer the bubble is in. A stuck bubble only reacts to the
        // shield, and a falling bubble reacts to the terminal or to a spin area.
        if (gameObject.layer == LayerMask.NameToLayer("ActiveBubble"))
        {
            if (otherCollider.tag == "Shield")
            {
                Singleton<Battle>.Instance.shield.AddWillDropGrid(grid);
            }
        }
        else if (gameObject.layer == LayerMask.NameToLayer("DropBubble"))
        {
            if (otherCollider.tag == "DropTerminal")
            {
                // A null check stops the score and callback from firing twice if another terminal
                // trigger arrives.
                if (_dropOutOfScreenCallback != null) {
                    if (special != null) {
                        Singleton<Battle>.Instance.Score((int)BattleMeta.dropScoreSpecial, transform.position);
                    }
                    else {
                        Singleton<Battle>.Instance.Score((int)BattleMeta.dropScore, transform.position);
                    }
                    GameObject.Destroy(gameObject);
                    _dropOutOfScreenCallback();
                    _dropOutOfScreenCallback = null;
                }
            }
            else if (otherCollider.tag == "DropRotateArea" && !_r2d.isKinematic)
            {
                // The !isKinematic test above makes only the first spin-area contact start the
                // spiral, because this block sets isKinematic.
                var area = otherCollider as BoxCollider2D;
                _r2d.gravityScale = 0f;
                _r2d.isKinematic = true;
                _r2d.angularVelocity = 0;
                _r2d.velocity = Vector2.zero;
                // The spiral is an ellipse centred on world x = 0. Its horizontal radius is half
                // the area's width and its vertical radius is a sixth of that. A 6-wide area gives
                // radii 3 and 0.5.
                var maxLR = area.size.x / 2;
                var maxSR = maxLR/6;
                // The start angle comes from x, clamped so acos stays defined. A bubble at x = 0
                // starts at 90°.
                var angle = Mathf.Acos(Mathf.Max(Mathf.Min(transform.position.x / maxLR, 1), -1)) * Mathf.Rad2Deg;
                var fromY = otherCollider.transform.position.y - Mathf.Sin(Mathf.Deg2Rad * angle) * maxSR;
                var toY = otherCollider.transform.position.y - area.size.y;
                // h is the bubble's current height as a fraction of the way from fromY down to
                // toY. The tween runs on from h to 1, so the spiral picks up where the bubble
                // entered.
                var h = (transform.position.y - fromY) / (toY - fromY);
                var angleSpeed = Random.Range(360, 540);
                var initScale = transform.localScale.x;
                iTween.ValueTo(gameObject, iTween.Hash("easetype", iTween.EaseType.linear, "time", 1.5f + Random.value, "from", h, "to", 1, "onupdate", (iTween.iTweenCallbackType)((object param) =>
                {
                    var v = (float)param;
                    var nY = (toY - fromY) * v + fromY;
                    // At v = 1 both radii and the scale have shrunk to 40% of their start.
                    var nMaxLR = maxLR * (1 - v * 0.6f);
                    var nMaxSR = maxSR * (1 - v * 0.6f);
                    // The angle advances by a random 360–540 degrees per second, whatever the
                    // tween progress.
                    angle += Time.deltaTime * angleSpeed;
                    var nPos = new Vector3(Mathf.Cos(Mathf.Deg2Rad * angle) * nMaxLR, nY + Mathf.Sin(Mathf.Deg2Rad * angle) * nMaxSR, 0);
                    transform.position = nPos;
                    transform.localScale = Vector3.one * initScale * (1 - v * 0.6f);
                }), "oncomplete", (iTween.iTweenCallbackType)((object param) =>
                {
                    var dropOutEffect = Singleton<Battle>.Instance.dropOutEffectPool.GetObj();
                    dropOutEffect.SetActive(true);
                    dropOutEffect.transform.position = transform.position;
                    if (special != null) {
                        Singleton<Battle>.Instance.Score((int)BattleMeta.dropScoreSpecial, transform.position);
                    }
                    else {
                        Singleton<Battle>.Instance.Score((int)BattleMeta.dropScore, transform.position);
                    }
                    GameObject.Destroy(gameObject);
                    // The callback is cleared after it runs, the same as on the terminal path.
                    if (_dropOutOfScreenCallback != null) {
                        _dropOutOfScreenCallback();
                        _dropOutOfScreenCallback = null;
                    }
                })));
            }
        }
    }
    private void Awake() {
        bubbleId = maxBubbleId++;
        _behaviour = GetComponent<BubbleBehaviour>();
        _r2d = GetComponent<Rigidbody2D>();
    }
    public void OnWaitingShoot() {
        gameObject.layer = LayerMask.NameToLayer("ShootBubble");
        _r2d.isKinematic = true;
        _r2d.gravityScale = 0;
    }
    /// <summary>
    /// Parents the bubble to its grid and freezes it there. In Clean mode each pasted bubble adds
    /// one to the target, and Remove or Drop takes it back.
    /// </summary>
    public virtual void OnPasted(Grid tGrid) {
        gameObject.layer = LayerMask.NameToLayer("ActiveBubble");
        grid = tGrid;
        transform.SetParent(grid.transform);
        transform.localPosition = Vector2.zero;
        _r2d.isKinematic = true;
        _r2d.gravityScale = 0;
        if (Singleton<Battle>.Instance.levelMeta.levelMode == LevelMeta.LevelMode.RemoveAllBubble) {
            Singleton<Battle>.Instance.IncreateTarget();
        }
    }
    /// <summary>
    /// Level grows with push strength: higher levels get a shorter delay and a shorter tween but a
    /// longer push. The sound volume is level*0.02+0.01, so level 3 gives 0.07.
    /// </summary>
    public void Crashed(int level, Vector3 fromPos, CrashFactors factors) {
        var delay = factors.delayFactor * (6 - level) + factors.delayConstant; 
        var time = factors.timeFactor * (6 - level) + factors.timeConstant; 
        var pushDistance = level * factors.moveFactor + factors.moveConstant;
        var powerFactor = level * factors.scaleFactor + factors.scaleConstant;
        // The scale tween runs only when the factors change the scale. It returns the bubble to
        // 0.463, the same base factor used for the peak.
        if (powerFactor != 1) {
            iTween.ScaleTo(gameObject, iTween.Hash("delay", delay, "scale", Vector3.one * powerFactor * 0.463f, "time", time, "easetype", iTween.EaseType.easeOutQuad, "oncomplete", (iTween.iTweenCallbackType)((object param)=>{
                iTween.ScaleTo(this.gameObject, iTween.Hash("scale", Vector3.one * 0.463f, "time", 0.1f, "easetype", iTween.EaseType.easeInQuad));
            })));
        }
        if (pushDistance != 0) {
            // The push points away from fromPos, then a second tween of the same duration brings
            // the bubble back to its grid centre.
            iTween.MoveAdd(gameObject, iTween.Hash(
                "islocal", true, 
                "delay", delay, 
                "amount", (grid.transform.position - fromPos).normalized * pushDistance, 
                "easetype", iTween.EaseType.easeOutQuad, 
                "time", time,
                "oncomplete", (iTween.iTweenCallbackType)((object param)=>{
					iTween.MoveTo(this.gameObject, iTween.Hash("islocal", true, "position", Vector3.zero, "easetype", iTween.EaseType.easeInQuad, "time", time));
                })
            ));
        }
        CallFunctionUtils.CallDelay(this, Mathf.Max(delay, 0), ()=>{
            var audio = RotationHelper.PlayAudio(gameObject, ResourceCarrier.GetAudioClipByName("泡泡相互撞击"));
            audio.volume = level * 0.02f + 0.01f;
        });
    }
    /// <summary>
    /// Each segment snaps the bubble to its start point, then waits for the tween to reach the next
    /// point. With fewer than two points the callback runs at once.
    /// </summary>
    private IEnumerator MoveLine(Vector3[] pathPoints, CallFunctionUtils.CallFunction callback) {
        var clip = ResourceCarrier.GetAudioClipByName("球撞墙");
        if (pathPoints.Length >= 2) {
            for (int i = 0; i < pathPoints.Length - 1; i++) {
                transform.position = pathPoints[i];
                bool complete = false;
                iTween.MoveTo(gameObject, iTween.Hash(
                    "speed", (float)BattleMeta.shootSpeed, 
                    "position", pathPoints[i+1],
                    "easetype", iTween.EaseType.linear,
                    "oncomplete", (iTween.iTweenCallbackType)((object param)=>{
                        complete = true;
                    })
                ));
                // Every corner except the final point counts as a wall bounce and pays
                // sideCollisionCount times the base score. A 4-point path pays 1× and then 2× (if
                // the count starts at 0), booked as each segment starts.
                if (i != pathPoints.Length - 2) {
                    Singleton<Battle>.Instance.sideCollisionCount += 1;
                    Singleton<Battle>.Instance.Score(Singleton<Battle>.Instance.sideCollisionCount * (int)BattleMeta.sideCollisionScore, pathPoints[i+1]);
                }
                yield return new WaitUntil(() => complete); 
                RotationHelper.PlayAudio(gameObject, clip); 
            }
        }
        if (callback != null) callback();
    }
    /// <summary>
    /// An invalid target cell means the shot found no place to stick. The bubble turns into smoke
    /// and the next round starts on the next frame, so the bubble can be destroyed first.
    /// </summary>
    public void Launch(Vector3[] pathPoints, Vector2 targetGridLogicPos) {
        gameObject.transform.SetParent(Singleton<Battle>.Instance.transform);
        StartCoroutine(MoveLine(pathPoints, ()=> {
            if (targetGridLogicPos == Grid.kUnvalidGridLogicPos) {
                var effect = Singleton<Battle>.Instance.shooter.GetBubbleSmokeEffect(color);
                effect.transform.position = transform.position;
                GameObject.Destroy(gameObject);
                CallFunctionUtils.CallNextFrame(Singleton<Battle>.Instance, ()=> {
                    Singleton<Battle>.Instance.NextRound(true);
                });
            }
            else {
                // Pastes the bubble, then runs BeforeProcess, Process with the NewPasted removal
                // and AfterProcess in order. Process only returns the work, and Invoke starts it.
                var grid = Singleton<Battle>.Instance.bubbleBox.PasteBubble(this, targetGridLogicPos);
                Singleton<Battle>.Instance.BeforeProcess();
                Singleton<Battle>.Instance.Process(grid, BubbleBox.RemoveType.NewPasted, BubbleBox.RemoveScoreType.Normal, ()=>{
                    Singleton<Battle>.Instance.AfterProcess();
                }).Invoke();
            }
        }));
    }
    /// <summary>
    /// Colour values start at 1 and line types at 0, hence the subtraction.
    /// </summary>
    public ShooterBehaviour.LineType GetLineType() {
        return (ShooterBehaviour.LineType)((int)color - 1);
    }
}
