/*
 * Lays out a virtualized vertical grid of cells inside a ScrollRect, creating GameObjects only for
 * cells whose bounds overlap the viewport. Start wires the scroll listener and calls ReloadData.
 * ReloadData destroys every existing cell, works out how many cells fit per row from the content
 * width, sizes the content height for cellsCount cells and places the visible ones. Each scroll
 * change reruns ResetVisibleCells, which pools cells that leave the viewport and reuses pooled
 * cells (or clones cellTempate) for cells that enter it. visibleCells maps grid index to cell
 * object and backs both index lookups.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class CollectionView : MonoBehaviour {
    /// <summary>
    /// Called with each cell that has just become visible and its grid index, including recycled
    /// cells, so it must overwrite any content left over from a previous index.
    /// </summary>
    public delegate void CollectionCellResetCallback(GameObject cellObj, int index);
    public ScrollRect scrollRect;
    public RectTransform cellTempate;
    public RectTransform contentView;
    public Direction direction;
    public Vector2 padding;
    public int cellsCount; // rows * columns
    public CollectionCellResetCallback cellResetCallback;
    /// <summary>
    /// Cells per horizontal row, computed in ReloadData; it stays zero until then, which turns
    /// ResetVisibleCells into a no-op.
    /// </summary>
    private int cellsPerRow;
    private int rowCount;
    private List<GameObject> reusableCells;
    private Dictionary<int, GameObject> visibleCells;

    public enum Direction {
        Horizontal,
        Vertical,
    }
    
    /// <summary>
    /// Scans visible cells only, so a recycled or never-shown cell returns -1.
    /// </summary>
    public int GetIndexOfCell(GameObject cell) {
        foreach (var item in visibleCells) {
            if (item.Value == cell) {
                return item.Key;
            }
        }
        return -1;
    }
    public GameObject GetCellByIndex(int index) {
        if (visibleCells.ContainsKey(index)){
            return visibleCells [index];
        }
        return null;
    }
    // Use this for initialization
    void Start () {
        contentView =  contentView != null ? contentView : scrollRect.content;
        visibleCells = new Dictionary<int, GameObject> ();
        reusableCells = new List<GameObject> ();
        scrollRect.onValueChanged.AddListener (OnScrollRectValueChange);
        // Both collections must exist before this call, because ReloadData returns early while
        // either is null.
        ReloadData ();//init
        // The template is hidden only after the first layout; it keeps supplying its rect size for
        // later layouts but is never shown as a cell.
        cellTempate.gameObject.SetActive (false);
    }
    void OnScrollRectValueChange(Vector2 pos) {
        ResetVisibleCells ();
    }

    /// <summary>
    /// Takes the first pooled cell. When the pool is empty, it clones the template under
    /// contentView with unit scale and the template's offsets, so the clone gets the template's
    /// size.
    /// </summary>
    GameObject GetReusableCell() {
        if (reusableCells.Count == 0) {
            GameObject obj = Instantiate (cellTempate.gameObject);
            obj.transform.SetParent (contentView);
            obj.transform.localScale = new Vector3 (1, 1, 1);
            
            RectTransform rt = (obj.transform as RectTransform);
            rt.offsetMax = cellTempate.offsetMax;
            rt.offsetMin = cellTempate.offsetMin;
            
            return obj;
        }
        GameObject result = reusableCells [0];
        reusableCells.RemoveAt (0);
        return result;
    }

    /// <summary>
    /// Uses the same column and row arithmetic as ResetVisibleCells, but tests the cell against the
    /// content rect instead of the viewport.
    /// </summary>
    bool GetCellVisible(int index) {
        int pCol = index % cellsPerRow;
        int pRow = index / cellsPerRow;
        float posX = - contentView.rect.width / 2.0f + padding.x + (pCol) * (cellTempate.rect.width + padding.x);
        float posY = contentView.rect.height - padding.y - (pRow + 1) * (cellTempate.rect.height + padding.y);
        Rect cellBounds = new Rect (posX, posY, cellTempate.rect.width, cellTempate.rect.height);
        Rect viewBounds = new Rect (0, 0, contentView.rect.width, contentView.rect.height);
        return viewBounds.Overlaps (cellBounds);
    }
    
    void ResetVisibleCells() {
        if (cellsPerRow == 0) {
            return;
        }
        Rect viewBounds = new Rect ();
        // Centering at minus half the size makes the rect span from -size to zero on both axes; a
        // 400x800 viewport covers x -400..0 and y -800..0.
        viewBounds.center = -scrollRect.viewport.rect.size / 2.0f;
        viewBounds.size = scrollRect.viewport.rect.size;
        if (direction == Direction.Vertical) {
            for (int i = 0; i < cellsCount; i++) {
                int pCol = i % cellsPerRow;
                int pRow = i / cellsPerRow;
                
                // Column is i % cellsPerRow and grid row is i / cellsPerRow; with 3 per row, index 7 is column 1
                // of row 2. The x offset steps by cell width plus padding and adds the pivot share
                // of the width.
                float posX = - contentView.rect.width / 2.0f + padding.x + (pCol) * (cellTempate.rect.width + padding.x) + (cellTempate.rect.width * cellTempate.pivot.x);
                // Measured downward from the content's top half-height, so row 0 sits one cell
                // height plus padding below the top and each later row one step lower.
                float posY = contentView.rect.height / 2.0f - padding.y - (pRow + 1) * (cellTempate.rect.height + padding.y) + (cellTempate.rect.height * cellTempate.pivot.y);
                //default pivot = { x: 0.5, y: 0.5 }
                cellTempate.anchoredPosition = new Vector2 (posX, posY);
                
                cellTempate.SetParent (scrollRect.viewport);
                Vector2 cellPosOfViewport = cellTempate.anchoredPosition;
                Rect cellBounds = new Rect ();
                cellBounds.center = (cellPosOfViewport - cellTempate.rect.size / 2.0f);
                cellBounds.size = cellTempate.rect.size;
                cellTempate.SetParent (contentView);
                
                if (viewBounds.Overlaps (cellBounds)) {
                    // Cells that are already visible are left untouched, so the callback runs only
                    // when a cell enters the view.
                    if (!visibleCells.ContainsKey (i)) {
                        GameObject cellObj = GetReusableCell ();
                        cellObj.SetActive (true);
                        visibleCells.Add (i, cellObj);
                        
                        if (cellResetCallback != null) {
                            cellResetCallback (cellObj, i);
                        }
                        
                        RectTransform rt = cellObj.GetComponent<RectTransform>();
                        // The position is set after the callback, so any anchoredPosition the
                        // callback assigns is overwritten.
                        rt.anchoredPosition = new Vector2 (posX, posY);
                    }
                } else {
                    if (visibleCells.ContainsKey(i))
                    {
                        GameObject cellObj = visibleCells[i];
                        // Cells that leave the view are deactivated and pooled rather than
                        // destroyed.
                        cellObj.SetActive (false);
                        reusableCells.Add (cellObj);
                        
                        visibleCells.Remove (i);
                    }
                }
            }
        }
    }
    
    public void ReloadData() {
        // Returns before Start has created the collections, and also while the content has no
        // width, since cellsPerRow would then come out zero or negative.
        if ((visibleCells == null) || (reusableCells == null)) {
            return;
        }
        if (contentView.rect.width == 0) {
            return;
        }
        foreach (var item in visibleCells) {
            Destroy (item.Value);
        }
        visibleCells.Clear ();
        foreach (var item in reusableCells) {
            Destroy (item);
        }
        reusableCells.Clear ();
        
        if (direction == Direction.Vertical) {
            // Integer division of the usable width by the cell pitch: width 700, padding.x 10 and
            // cell width 100 give 690 / 110 = 6 cells per row.
            cellsPerRow = (int)(contentView.rect.width - padding.x) / (int)(cellTempate.rect.width + padding.x);
            // Rounds up: 20 cells at 6 per row gives 3 + 1 = 4 rows.
            rowCount = cellsCount / cellsPerRow + (cellsCount % cellsPerRow != 0 ? 1 : 0);
            // Each row adds cell height plus padding, with one trailing padding: 4 rows of 100
            // with padding.y 10 gives 450.
            contentView.SetSizeWithCurrentAnchors (RectTransform.Axis.Vertical, rowCount * (padding.y + cellTempate.rect.height) + padding.y);
            ResetVisibleCells ();
        }
    }
}
