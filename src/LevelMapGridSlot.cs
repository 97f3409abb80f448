/*
 * A level-editor map cell built on Grid. SetMeta takes a grid meta, recomputes the six neighbor
 * positions, places the cell on screen and rebuilds its bubble and extra stuffs from the meta's
 * bubble list. Selection lives only in the select border's active state. Clicks, and hovers made
 * with the mouse held, are forwarded to the editor map, which owns the selection set.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LevelMapGridSlot : Grid {
    public GameObject selectBorder;
    
    public GameObject bossTrackNode; // the node that contain boss move track, cann't config other stuff

    /// <summary>
    /// Tracks whose head is this cell; stays empty for every other cell.
    /// </summary>
    public HashSet<BossReliveTrack> bossTracks = new HashSet<BossReliveTrack>();
    
    public LevelMeta.Grid meta {
        get {
            return _meta;
        }
    }

    /// <summary>
    /// Neighbors are looked up in the map editor's dictionary, so an index past the array, an
    /// invalid position or a position without a slot gives null.
    /// </summary>
    public override Grid GetAroundGrid(int aroundIndex) {
        if (aroundIndex >= aroundGridLogicPoses.Length) {
            return null;
        }
        Vector2 pos = aroundGridLogicPoses[aroundIndex];
        if (pos == Grid.kUnvalidGridLogicPos) {
            return null;
        }
        return Singleton<LevelEditor>.Instance.mapEditor.GetGridSlot(pos);
    }

    /// <summary>
    /// The old bubble and extra stuffs are always destroyed first, so the editor can edit the meta
    /// in place and pass it back here to rebuild the visuals from scratch.
    /// </summary>
    public override void SetMeta(LevelMeta.Grid gridMeta) {
        _meta = gridMeta;

        // update aroundGridLogicPoses
        for (int i = 0; i < 6; ++i) {
            aroundGridLogicPoses[i] = Grid.GetAroundGridLogicPos(logicPos, i);
        }

        // update position and name
        name = logicPos.ToString();
        transform.localPosition = LevelEditorGetRenderPosFromLogicPos(gridMeta.position);

        // refresh bubble
        if (bubble != null) {
            // destroy old bubble
            GameObject.Destroy(bubble.gameObject);
            bubble = null;
        }
        if (_extraStuffs != null) {
            foreach (var stuff in _extraStuffs.Values) {
                GameObject.Destroy(stuff.gameObject);
            }
            _extraStuffs.Clear();
        }
        // All entries share one bubble: each normal or special entry overwrites its type and
        // refreshes it, while extra-stuff entries are added beside it.
        if (gridMeta.bubbles != null) {
            // create bubble
            GameObject obj = GameObject.Instantiate(DynamicResourceManager.GetPrefab("LevelEditorBubble"), transform);
            bubble = obj.GetComponent<Bubble>();
            // setup bubble according to meta
            foreach (var bubbleMeta in gridMeta.bubbles) {
                if (bubbleMeta.type == LevelMeta.BubbleType.Normal) {
                    bubble.color = bubbleMeta.color;
                    bubble.type = bubbleMeta.type;
                    bubble.Refresh();
                }
                else if (Grid.IsSpecialBubbleType(bubbleMeta.type)) { 
                    bubble.type = bubbleMeta.type;
                    bubble.Refresh();
                    if (bubbleMeta.type == LevelMeta.BubbleType.Rocket) {
                        // Rocket directions are rotated for display by (d + 5) % 6, so 0 becomes 5
                        // and 2 becomes 1, while 6 passes through unchanged.
                        if (bubbleMeta.rocketDirection != 6) {
                            ((bubble.special as SpecialStuffRocket)).direction = (bubbleMeta.rocketDirection + 5) % 6;
                        }
                        else {
                            ((bubble.special as SpecialStuffRocket)).direction = 6;
                        }
                        
                    }
                }
                else if (Grid.IsExtraStuffType(bubbleMeta.type)) {
                    AddExtraStuff(bubbleMeta.type);
                }
            }
        }
        RefreshZorder();
    }

    /// <summary>
    /// Even rows center on column bubblePerRow / 2 in integer division, and odd rows sit half a
    /// bubble over; with 11 per row, even x = 5 lands at 0 and odd x = 4 at -r. Each row steps down
    /// by Grid.kSqr3 * r, with row 0 at -r.
    /// </summary>
    public static Vector2 LevelEditorGetRenderPosFromLogicPos(Vector2 pos) {
        int bubblePerRow = (int)BattleMeta.bubblesCountPerRow;
        float r = (float)BattleMeta.bubbleRadius;
        Vector2 renderPos = Vector2.zero;
        if ((int)(pos.y) % 2 == 0) {
            renderPos.x = (pos.x - bubblePerRow / 2) * r * 2;
        }
        else {
            renderPos.x = (pos.x - (bubblePerRow / 2 - 0.5f)) * r * 2;
        }
        renderPos.y = (-Grid.kSqr3 * pos.y - 1) * r;
        return renderPos;
    }

    public void OnClicked() {
        Singleton<LevelEditor>.Instance.mapEditor.OnSlotSelected(this);
    }

    public void OnEnter() {
        // Acts only while the left button is held, so a drag toggles each cell it enters.
        if (Input.GetMouseButton(0)) {
            Singleton<LevelEditor>.Instance.mapEditor.OnSlotSelected(this);
        }
    }

    public bool isSelected() {
        // The border's active state is the only record of selection.
        return selectBorder.activeSelf;
    }

    public void Select() {
        if (!selectBorder.activeSelf) {
            selectBorder.SetActive(true);
        }
    }
        

    public void Deselect() {
        if (selectBorder.activeSelf) {
            selectBorder.SetActive(false);
        }
    }
}
