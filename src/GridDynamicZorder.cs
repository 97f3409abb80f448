/*
 * Gives renderers on a bubble or overlay a sorting order from the nearest parent Grid's row: row ×
 * 10 + zOrderOffset. Row 3 with offset 2 gives 32, so lower rows draw over higher ones. Start
 * resolves the grid and renderers, and Grid.RefreshZorder calls back in after changes.
 */
using System.Collections.Generic;

using UnityEngine;

// 动态设置zorder
public class GridDynamicZorder : MonoBehaviour
{
    ParticleSystem p;

    // 需要设置优先级的渲染器
    private List<Renderer> _renderers;
    private Grid _grid;

    // 是否包含子 renderer
    public bool includeChildren;
    // zorder偏移值
    public int zOrderOffset;

    private void Awake()
    {
        _renderers = new List<Renderer>();
    }

    private void Start()
    {
        RefreshGrid();
        RefreshRenderers();
        RefreshZorder();
    }

    // 刷新格子数据
    public void RefreshGrid()
    {
        _grid = GetComponentInParent<Grid>();
    }
   
    // 刷新render
    public void RefreshRenderers()
    {
        _renderers.Clear();
        _renderers.AddRange(GetComponents<Renderer>());

        if (includeChildren)
        {
            _renderers.AddRange(GetComponentsInChildren<Renderer>());
        }
    }

    public void SetLayer(string layerName)
    {
        foreach (Renderer ren in _renderers)
        {
            ren.sortingLayerName = layerName;
        }
    }

    private void OnEnable()
    {
        // On first enable this runs before Start, while no grid is set yet, so it returns without
        // changing anything.
        RefreshZorder();
    }

    // 更新优先级
    public void RefreshZorder()
    {
        if (_grid == null)
            return;

        foreach (Renderer ren in _renderers)
        {
            ren.sortingOrder = (int)_grid.logicPos.y * 10 + zOrderOffset;
        }
    }
}
