/*
 * Base types for bubble specials: each handles its bubble's removal and drop, and bomb kinds
 * extend a shared removal map with the grids they reach.
 */
using System.Collections.Generic;
using UnityEngine;


public abstract class SpecialStuff : MonoBehaviour
{
    public Bubble bubble;

    public abstract void OnBubbleRemoved();
    public abstract void OnBubbleDroped();
}

public abstract class SpecialStuffBomb : SpecialStuff
{
    public abstract void BuildBombedGrids(BubbleBox.RemoveInfo gridRemoveInfo, Dictionary<Vector2, BubbleBox.RemoveInfo> removeInfos);
}
