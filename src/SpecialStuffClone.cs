/*
 * Special on clone bubbles: it pulses a highlight every two to three seconds and, when a
 * neighbouring bubble of a real colour is removed, becomes a normal bubble of that colour behind a
 * coloured pooled animation. BuildCloneGrids collects adjacent clone grids and marks each as
 * cloned, so each is collected at most once. Clone retypes and recolours the bubble at once, but
 * refreshes it only after the 0.75 second animation. Awake sets a static flag marking clones
 * present this level.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class SpecialStuffClone : SpecialStuff
{
    public static bool existsThisLevel = false;

    public SpriteRenderer highlight;
    /// <summary>
    /// Set by BuildCloneGrids; once true this clone is never collected again, and nothing here
    /// clears it.
    /// </summary>
    private bool _isCloned = false;

    /// <summary>
    /// Indexed by bubble colour minus one in RunCloneAction, so five colour values starting at 1
    /// map to these entries.
    /// </summary>
    private static Color[] cloneAnimColors = {
        new Color(1,36.0f/255,30.0f/255,1.0f) ,
        new Color(55.0f/255,181.0f/255,251.0f/255,1.0f) ,
        new Color(1,209.0f/255,41.0f/255,1.0f) ,
        new Color(101.0f/255,236.0f/255,36.0f/255,1.0f) ,
        new Color(218.0f/255, 49/255.0f, 240.0f/255,1.0f) ,
};

    public override void OnBubbleDroped()
    {
    }

    public override void OnBubbleRemoved()
    {

    }

    private void Awake()
    {
        existsThisLevel = true;
    }

    void Start()
    {
        StartCoroutine(RandomActionRepeatly());
    }

    IEnumerator RandomActionRepeatly()
    {
        while (true)
        {
            // Waits uniformly between 2 and 3 seconds before each pulse.
            yield return new WaitForSeconds(UnityEngine.Random.value * 1.0f + 2.0f);
            RunFadeAction();
        }
    }

    /// <summary>
    /// Fades the highlight up over 1 second and back down over another, 2 seconds in all, no longer
    /// than the shortest wait between pulses.
    /// </summary>
    private void RunFadeAction()
    {
        iTween.FadeTo(this.highlight.gameObject, iTween.Hash(
                "alpha", 1,
                "time", 1.0f,
                "easetype", iTween.EaseType.linear,
                "oncomplete", delegate (System.Object param)
                {
                    iTween.FadeTo(this.highlight.gameObject, iTween.Hash(
                    "alpha", 0,
                    "time", 1.0f,
                    "easetype", iTween.EaseType.linear));
                }
                ));
    }

    public void Clone(LevelMeta.BubbleColor otherColor, CallFunctionUtils.CallFunction callback)
    {
        // Type and colour change immediately; the visuals follow only when Refresh runs in the
        // animation's callback.
        this.bubble.type = LevelMeta.BubbleType.Normal;
        this.bubble.color = otherColor;
        RunCloneAction(delegate ()
        {
            this.bubble.Refresh();
            if (callback != null)
            {
                callback();
            }
        });
    }


    private void RunCloneAction(CallFunctionUtils.CallFunction callback)
    {
        GameObject cloneAnimObj = Battle.Instance.cloneAnimPool.GetObj();
        cloneAnimObj.SetActive(true);
        cloneAnimObj.transform.SetParent(this.transform.parent);
        cloneAnimObj.transform.localPosition = Vector3.zero;


        GridDynamicZorder zOrder = cloneAnimObj.GetComponent<GridDynamicZorder>();
        zOrder.RefreshGrid();
        zOrder.RefreshZorder();

        SpriteRenderer sr = cloneAnimObj.GetComponent<SpriteRenderer>();
        // Reads bubble.color after Clone has set it to otherColor, so the animation shows the new
        // colour.
        sr.color = cloneAnimColors[(int)this.bubble.color - 1];

        // The name is captured up front so the delayed delegate can log which grid it served
        // before rethrowing a failure.
        var gridName = this.bubble.grid.name;

        // The delay runs on Battle.Instance rather than this component, then returns the animation
        // object under the pool's parent.
        CallFunctionUtils.CallDelay(Battle.Instance, 0.75f, delegate ()
        {
            try
            {
                cloneAnimObj.transform.SetParent(Battle.Instance.cloneAnimPool.objParent);
                if (callback != null)
                {
                    callback();
                }
            }
            catch (Exception exception)
            {
                Debug.Log(gridName);
                throw exception;
            }
        });
    }

    public static void BuildCloneGrids(Grid removeGrid, HashSet<Grid> cloneGrids)
    {
        // A removed grid without a bubble, or with Random colour, clones nothing.
        if (removeGrid.bubble == null || removeGrid.bubble.color == LevelMeta.BubbleColor.Random)
        {
            return;
        }

        foreach (Vector2 gridLogicPos in removeGrid.aroundGridLogicPoses)
        {
            if (gridLogicPos == Grid.kUnvalidGridLogicPos)
            {
                continue;
            }

            Grid grid = Battle.Instance.bubbleBox.GetGrid(gridLogicPos);
            if (grid == null)
            {
                continue;
            }

            if (grid.bubble == null)
            {
                continue;
            }

            if (grid.bubble.type != LevelMeta.BubbleType.CloneBubble)
            {
                continue;
            }

            if ((grid.bubble.special as SpecialStuffClone)._isCloned)
            {
                continue;
            }

            (grid.bubble.special as SpecialStuffClone)._isCloned = true;

            cloneGrids.Add(grid);
        }
    }
}
