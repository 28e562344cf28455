/*
 * Registry of grid cells and the items on them, both keyed by integer coordinate. Only one cell
 * can exist per coordinate. Each coordinate's item list is created on first use, and a move takes
 * an item out of one list and puts it into another. RegisterGridItem snaps a freely placed item to
 * its nearest cell.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GridManager : ManagerBase
{
    public Dictionary<Vector2Int, GridBase> grids = new Dictionary<Vector2Int, GridBase>();
    public Dictionary<Vector2Int ,List<GridItemBase>> gridItems = new Dictionary<Vector2Int ,List<GridItemBase>>();
    public override void Init()
    {
        base.Init();
    }

    public GridBase GetGrid(Vector2Int gridPos)
    {
        // Uses the indexer, so an unknown coordinate throws KeyNotFoundException.
        return grids[gridPos];
    }

    public void AddGrid(GridBase grid, Vector2Int gridPos)
    {
        if (grids.ContainsKey(gridPos))
        {
            Debug.LogError($"Grid {grid.name} already exists in grid {gridPos}");
            return;
        }
        grids.Add(gridPos, grid);
    }

    public void RemoveGrid(Vector2Int gridPos)
    {
        if (!grids.ContainsKey(gridPos))
        {
            Debug.LogError($"Grid {gridPos} not found");
            return;
        }
        grids.Remove(gridPos);
    }

    public void AddGridItem(GridItemBase gridItem, Vector2Int gridPos)
    {
        if (!gridItems.TryGetValue(gridPos, out var itemsInCell))
        {
            itemsInCell = new List<GridItemBase>();
            gridItems.Add(gridPos, itemsInCell);
        }

        itemsInCell.Add(gridItem);
    }

    public void RemoveGridItem(GridItemBase gridItem, Vector2Int gridPos)
    {
        if (gridItems.TryGetValue(gridPos, out var itemsInCell))
        {
            // An absent item is ignored, and an emptied list stays in the dictionary.
            itemsInCell.Remove(gridItem);
        }
    }

    public void MoveGridItem(GridItemBase gridItem, Vector2Int fromGridPos, Vector2Int toGridPos)
    {
        Debug.Log($"MoveGridItem {gridItem.name} from {fromGridPos} to {toGridPos}");
        if (!gridItems.TryGetValue(fromGridPos, out var itemsInCell))
        {
            Debug.LogError($"GridItem {gridItem.name} not found in grid {fromGridPos}");
            return;
        }
        // If the item is not recorded at fromGridPos, it is not moved and an error is logged.
        if (!itemsInCell.Contains(gridItem))
        {
            Debug.LogError($"GridItem {gridItem.name} not found in grid {fromGridPos}");
            return;
        }

        RemoveGridItem(gridItem, fromGridPos);
        AddGridItem(gridItem, toGridPos);
    }

    public List<GridItemBase> GetGridItems(Vector2Int gridPos)
    {
        if (!gridItems.TryGetValue(gridPos, out var itemsInCell))
        {
            // Empty coordinates get a fresh list, so items added to it are not registered.
            // Otherwise the live list is returned.
            return new List<GridItemBase>();
        }
        return itemsInCell;
    }

    public void RegisterGridItem(GridItemBase gridItem)
    {
        if (gridItem == null)
        {
            Debug.LogError("RegisterGridItem failed: gridItem is null.");
            return;
        }

        if (grids.Count == 0)
        {
            Debug.LogError($"RegisterGridItem failed: no grids exist for {gridItem.name}.");
            return;
        }

        var itemPos = gridItem.transform.position;
        var closestGridPos = new Vector2Int();
        var closestDistanceSqr = float.MaxValue;

        foreach (var grid in grids)
        {
            var gridPos = grid.Value.transform.position;
            // This is the squared 3D distance, z included. An item at (1.2, 0.9) picks the cell at
            // (1, 1), at 0.05, over the one at (2, 1), at 0.65. On a tie the cell enumerated first
            // is kept.
            float distanceSqr = (itemPos - gridPos).sqrMagnitude;

            if (distanceSqr < closestDistanceSqr)
            {
                closestDistanceSqr = distanceSqr;
                closestGridPos = grid.Key;
            }
        }

        gridItem.Init( closestGridPos, GridPosToWorldPos(closestGridPos));
    }
    public Vector2 GridPosToWorldPos(Vector2Int gridPos)
    {
        if (grids.TryGetValue(gridPos, out var grid) && grid != null)
        {
            return grid.transform.position;
        }

        // An unknown or destroyed cell maps to the origin.
        return Vector2.zero;
    }
}
