/*
 * Controls a ghost piece on the battle's bubble grid. Start places it at a middle column of row
 * bubbleBox.rowCount. MoveUp then flies it cell by cell to an empty cell found by a depth-first
 * search over the grid's six-neighbour layout. GetBestEmptyGridPath seeds that search,
 * BuildEmptyGridPaths branches it into EmptyGridPath copies, and the path ending at the smallest y
 * wins, with the shortest path breaking ties. Each step of the flight updates _currentGridPos and
 * has Battle refresh its target and grid info, while separate tweens play the win move and a
 * guarded fade between full and 30% opacity.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Spine.Unity;
using Spine;

public class Ghost : MonoBehaviour
{
    /// <summary>
    /// One branch of the search: poses holds the empty cells collected along it, and terminalPos
    /// holds the last cell it was extended to.
    /// </summary>
    private class EmptyGridPath
    {
        public Vector2 terminalPos;
        public HashSet<Vector2> poses;

        /// <summary>
        /// Copies poses into a new set, so a branch can grow without changing the path it was split
        /// from.
        /// </summary>
        public EmptyGridPath(EmptyGridPath otherPath)
        {
            terminalPos = otherPath.terminalPos;
            poses = new HashSet<Vector2>(otherPath.poses);
        }

        /// <summary>
        /// Starts a path at the grid position of the battle's ghost, with no cells collected yet.
        /// </summary>
        public EmptyGridPath()
        {
            poses = new HashSet<Vector2>();
            terminalPos = Singleton<Battle>.Instance.ghost._currentGridPos;
        }
    }

    /// <summary>
    /// Guards the fades so each runs only from the opposite state; a repeated RunFadeOut or
    /// RunFadeIn returns at once.
    /// </summary>
    private bool _isFadedOut = false;

    /// <summary>
    /// Orders in which the six neighbour indices are tried; BuildEmptyGridPaths picks one per call
    /// by comparing fromPos.x with the path's terminal x.
    /// </summary>
    static private int[] aroundIndexCheckOrdersLeft = new int[] { 0, 1, 5, 2, 4, 3 };
    static private int[] aroundIndexCheckOrdersRight = new int[] { 1, 0, 2, 5, 3, 4 };

    public const float kGhostParentHeight = 1.5f;
 
    public Animator animator;

    public SkeletonAnimator skeletonAnimator;
    
    public const string kGhostStateParamFlying = "flying";

    /// <summary>
    /// (-1,-1) marks a ghost not yet placed; MoveUp calls Start while it still holds this value.
    /// </summary>
    private Vector2 _currentGridPos = Vector2.one * -1;
    public Vector2 currentGridPos
    {
        get { return _currentGridPos; }
    }

    public IEnumerator RunWinAction()
    {
        skeletonAnimator.skeleton.FlipX = false;
        animator.SetBool(kGhostStateParamFlying, false);

        float time = 0.8f;
        // Both tweens last the same 0.8 s: the ghost goes to local x 0 and one unit higher, while
        // the bubble box shifts down one unit.
        iTween.MoveTo(gameObject, iTween.Hash("position", new Vector3(0, transform.localPosition.y + 1, 0), "time", time, "easetype", iTween.EaseType.easeInOutQuad, "islocal", true));
        iTween.MoveAdd(Singleton<Battle>.Instance.bubbleBox.gameObject, iTween.Hash("amount", Vector3.down, "time", time, "easetype", iTween.EaseType.easeInOutQuad));

        yield return new WaitForSeconds(time);

        animator.SetTrigger("win");

        // kGhostParentHeight serves here as a 1.5 second wait after the win trigger.
        yield return new WaitForSeconds(kGhostParentHeight);

        // The deactivation is then handed to CallDelay with 2.5, so the object is hidden only when
        // that callback runs.
        CallFunctionUtils.CallDelay(this, 2.5f,
            delegate
            {
                gameObject.SetActive(false);
            });
    }

    public void RunFadeOut()
    {
        if (_isFadedOut)
            return;

        _isFadedOut = true;

        // Tweens from 1 to 0.3 over 0.2 s; onupdate turns each value into a byte alpha, e.g. 0.3 *
        // 255 = 76.5, truncated to 76.
        iTween.ValueTo(base.gameObject, iTween.Hash(
            "from", 1,
            "to", 0.3f,
            "time", 0.2f,
            "onupdate", (iTween.iTweenCallbackType)(delegate(object param)
            {
                byte alpha = (byte)((float)param * 255f);
                skeletonAnimator.skeleton.SetColor(new Color32(255, 255, 255, alpha));
            })));
    }

    public void RunFadeIn()
    {
        if (!_isFadedOut)
            return;

        _isFadedOut = false;

        // Mirrors RunFadeOut, bringing alpha back from 0.3 (76) to 1 (255).
        iTween.ValueTo(base.gameObject, iTween.Hash(
            "from", 0.3f,
            "to", 1,
            "time", 0.2f,
            "onupdate", (iTween.iTweenCallbackType)(delegate(object param)
            {
                byte alpha = (byte)((float)param * 255f);
                skeletonAnimator.skeleton.SetColor(new Color32(255, 255, 255, alpha));
            })));
    }

    public static Ghost Create(Transform parent)
    {
        // Returns the Ghost component of the new instance, so the prefab's root must carry one.
        GameObject go = GameObject.Instantiate(DynamicResourceManager.GetPrefab("Ghost"), parent);

        return go.GetComponent<Ghost>();
    }

    void Start()
    {
        // Picks a middle column by integer division: with 11 columns x is 5 for either parity, and
        // with 10 columns an even row gives 5 and an odd row 4.
        int col = (int)BattleMeta.bubblesCountPerRow;
        float row = Singleton<Battle>.Instance.bubbleBox.rowCount;

        float x = 0;
        if (((int)row) % 2 == 0) {
            x = col / 2;
        } else {
            x = (col - 1) / 2;
        }

        _currentGridPos = new Vector2(x, row);
        // Setting both the logical cell and the transform means later moves start from a matching
        // render position.
        transform.localPosition = Grid.GetRenderPosFromLogicPos(_currentGridPos);
    }

    public int targetRowCount
    {
        get; private set;
    }

    public Vector2 targetPos
    {
        get; private set;
    }

    /// <summary>
    /// callback runs on every exit: when there is no path, when the path stays in place, or after
    /// the last step.
    /// </summary>
    public IEnumerator MoveUp(CallFunctionUtils.CallFunction callback)
    {
        if(_currentGridPos == Vector2.one *-1)
            Start();

        EmptyGridPath bestPath = GetBestEmptyGridPath();
        if(bestPath == null)
        {
            if (callback != null)
                callback();

            yield break;
        }

        targetPos = bestPath.terminalPos;
        targetRowCount = Singleton<Battle>.Instance.bubbleBox.rowCount;

        // The row count follows the end row. With rowCount 20, ghostY 10 gives min(18, 20) = 18,
        // and ghostY 2 gives max(min(5, 20), 6) = 6.
        float ghostY = bestPath.terminalPos.y;
        if(ghostY >= 8)
        {
            targetRowCount = Mathf.Min((int)(ghostY + 8), targetRowCount);
        }
        else
        {
            targetRowCount = Mathf.Max(Mathf.Min((int)(ghostY + 3), targetRowCount), 6);
        }

        // Points are walked in the hash set's enumeration order; a path holding only the current
        // cell means there is nowhere to go.
        Vector2[] pathPoints = new Vector2[bestPath.poses.Count];
        bestPath.poses.CopyTo(pathPoints);
        if(pathPoints.Length == 1 && pathPoints[0] == _currentGridPos)
        {
            if(callback != null)
                callback();

            yield break;
        }

        // The clip loops for the whole flight and is stopped after the last step.
        var audio = RotationHelper.PlayAudio(gameObject, ResourceCarrier.GetAudioClipByName("幽灵2"));
        audio.loop = true;

        animator.SetBool(kGhostStateParamFlying, true);

        for (int i = 0; i < pathPoints.Length; i++)
        {
            var nextPos = Grid.GetRenderPosFromLogicPos(pathPoints[i]);

            bool complete = false;
            Vector3 newAngle = Vector3.zero;
            // A point equal to the current cell keeps a zero rotation and the current flip.
            if (pathPoints[i] != _currentGridPos)
            {
                // The angle is made positive and clamped to 60..120, so the tilt (angle - 90)
                // stays within -30..30 and angles above 90 flip the skeleton; e.g. 150 clamps to
                // 120, giving a flip and a tilt of 30.
                float angle = RotationHelper.Vector2AngleInDegree(nextPos - (Vector2)transform.localPosition);
                angle = Mathf.Abs(angle);
                angle = Mathf.Max(angle, 60);
                angle = Mathf.Min(angle, 120);
                
                if (angle > 90 && angle <= 180)
                {
                    skeletonAnimator.skeleton.FlipX = true;
                }
                else if(angle > 0 && angle <= 90)
                {
                    skeletonAnimator.skeleton.FlipX = false;
                }
                newAngle = Vector3.forward * (angle - 90);
            }

            float time = 0;
            iTween.EaseType easeType = iTween.EaseType.linear;

            // The last step lasts 1 s with easeOutBack and resets rotation to zero.
            if (i == pathPoints.Length - 1)
            {
                time = 1;
                easeType = iTween.EaseType.easeOutBack;
                newAngle = Vector3.zero;
            }
            else
            {
                // Earlier steps speed up: 0.3 s at i = 0, 0.25 s at i = 5, and the 0.2 s floor
                // from i = 10 on.
                time = Mathf.Max(0.2f, 0.3f - i * 0.01f);
                easeType = iTween.EaseType.linear;
            }
            
            // Only the move's oncomplete sets complete, so the loop waits on the position tween
            // and not on the 1 s rotation.
            iTween.RotateTo(gameObject, iTween.Hash("islocal", true, "time", 1, "rotation", newAngle, "easetype", easeType));
            iTween.MoveTo(gameObject, iTween.Hash("islocal", true, "time", time, "position", (Vector3)nextPos, "easetype", easeType, "oncomplete", (iTween.iTweenCallbackType)(delegate(object param)
            {
                complete = true;
            })));

            yield return new WaitUntil(()=> { return complete; });

            // The logical cell changes only after arrival. RefreshGridsInfo may return a callback,
            // which is run here when it is non-null.
            _currentGridPos = pathPoints[i];
            Singleton<Battle>.Instance.RefreshTarget();

            var call = Singleton<Battle>.Instance.bubbleBox.RefreshGridsInfo(null);
            if (call != null)
                call();
        }

        animator.SetBool(kGhostStateParamFlying, false);
        audio.Stop();

        if (callback != null)
            callback();
    }
    
    /// <summary>
    /// Paths with no cells are skipped; otherwise the smallest terminal y wins and ties go to fewer
    /// cells, e.g. two paths ending at y 3 with 4 and 2 cells pick the second. Returns null when
    /// every path is empty.
    /// </summary>
    private EmptyGridPath GetBestEmptyGridPath()
    {
        List<EmptyGridPath> paths = new List<EmptyGridPath>();
        // Records, per cell, which neighbour indices have already been used to enter it; this
        // record is shared by every branch.
        Dictionary<Vector2, bool[]> checkedPoses = new Dictionary<Vector2, bool[]>();
        EmptyGridPath path = new EmptyGridPath();
        paths.Add(path);
        BuildEmptyGridPaths(paths, path, _currentGridPos, checkedPoses);       

        EmptyGridPath bestPath = null;
        float terminalRow = float.MaxValue;
        foreach (var p in paths)
        {   
            if (p.poses.Count <= 0)
                continue;

            var row = p.terminalPos.y;
            if(row < terminalRow)
            {
                terminalRow = row;
                bestPath = p;
            }
            else if (row == terminalRow)
            {
                if (p.poses.Count < bestPath.poses.Count)
                    bestPath = p;
            }
        }

        return bestPath;
    }

    /// <summary>
    /// Depth-first growth: fromPos is added when its cell is empty, and each accepted neighbour
    /// extends path and recurses.
    /// </summary>
    private void BuildEmptyGridPaths(List<EmptyGridPath> paths, EmptyGridPath path, Vector2 fromPos, Dictionary<Vector2, bool[]> checkedPoses)
    {
        if (Singleton<Battle>.Instance.bubbleBox.GetGrid(fromPos) == null)
        {
            path.poses.Add(fromPos);
        }

        int[] indexOrders = null;
        if (fromPos.x > path.terminalPos.x)
        {
            indexOrders = aroundIndexCheckOrdersRight;
        }
        else
        {
            indexOrders = aroundIndexCheckOrdersLeft;
        }

        for (int i = 0; i < indexOrders.Length; i++)
        {
            Vector2 aroundPos = Grid.GetAroundGridLogicPos(fromPos, indexOrders[i]);
            if (aroundPos == Grid.kUnvalidGridLogicPos)
                continue;

            if (checkedPoses.ContainsKey(aroundPos))
            {
                bool[] passedArr = checkedPoses[aroundPos];
                if (passedArr[indexOrders[i]])
                    continue;
            }

            // Once a path has reached a smaller y than the ghost's cell, it may not go back to a
            // larger y.
            if(aroundPos.y > path.terminalPos.y && path.terminalPos.y < _currentGridPos.y)
            {
                continue;
            }

            var g = Singleton<Battle>.Instance.bubbleBox.GetGrid(aroundPos);
            if (g != null)
                continue;

            // Row cap: with rowCount 10 and the ghost at y 10, cells at y 12 or more are rejected.
            if (aroundPos.y >= Mathf.Max(Singleton<Battle>.Instance.bubbleBox.rowCount + 1, _currentGridPos.y + 2))
            {
                continue;
            }

            // A pure-empty cell may be entered only through indices 0 and 1.
            if (indexOrders[i] != 0 && indexOrders[i] != 1 && IsPureEmptyGridPos(aroundPos))
            {
                continue;
            }

            if (path.poses.Contains(aroundPos))
                continue;

            // The copy is taken before path is extended, so after the recursion the loop goes on
            // from fromPos in a fresh branch, and the extended path stays in paths as a candidate.
            EmptyGridPath newPath = new EmptyGridPath(path);
            paths.Add(newPath);

            if (!checkedPoses.ContainsKey(aroundPos))
                checkedPoses.Add(aroundPos, new bool[6]);
            checkedPoses[aroundPos][indexOrders[i]] = true;

            path.terminalPos = aroundPos;

            BuildEmptyGridPaths(paths, path, aroundPos, checkedPoses);

            path = newPath;
        }
    }

    /// <summary>
    /// True only when all six neighbours are valid, empty and below the same row cap the search
    /// uses.
    /// </summary>
    private bool IsPureEmptyGridPos(Vector2 pos)
    {
        for (int i = 0; i < 6; i++)
        {
            var aroundPos = Grid.GetAroundGridLogicPos(pos, i);
            if (aroundPos == Grid.kUnvalidGridLogicPos)
                return false;

            var g = Singleton<Battle>.Instance.bubbleBox.GetGrid(aroundPos);
            if (g != null)
                return false;

            if (aroundPos.y >= Mathf.Max(Singleton<Battle>.Instance.bubbleBox.rowCount + 1, _currentGridPos.y + 2))
            {
                return false;
            }
        }

        return true;
    }
}
