/*
 * A grid item that shows a mask lying on a grid cell and can be picked up by the player. On Init
 * it sets its mask visual and, if other MaskItems share the cell, shifts itself upward and raises
 * its sorting offset so stacked masks stay visible. PickUpMask takes it off the grid, tweens it
 * above the player and destroys it once the tween's duration has passed.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Rendering;

public class MaskItem : GridItemBase
{
    public Mask mask;
    public PlayerMask playerMask;
    public LayerHelper layerHelper;
    public SortingGroup sortingGroup;

    public Vector3 pickUpOffset = new Vector3(0, 0.5f, 0);
    public Vector3 eachMaskOffset = new Vector3(0, 0.2f, 0);

    public override void Init(Vector2Int gridPos, Vector2 worldPos)
    {
        base.Init(gridPos, worldPos);
        
        // Mask.none skips the mask visual setup.
        if (mask != Mask.none)
        {
            InitMask(mask, worldPos);
        }

        ApplyStackingOffset();
    }

    void ApplyStackingOffset()
    {
        if (gridManager == null) return;

        if (!gridManager.gridItems.TryGetValue(GridPos, out var items) || items == null)
            return;

        // Counts the other MaskItems in this cell. For example, two already there give index 2,
        // which moves this item up 0.4 by default and raises the layer offset by 4.
        int index = 0;
        foreach (var item in items)
        {
            if (item == null || item == this) continue;
            if (item is MaskItem)
            {
                index += 1;
            }
        }

        if (index <= 0) return;

        transform.DOMove(transform.position + eachMaskOffset * index, 0.1f)
            .SetEase(Ease.OutQuad);

        if (layerHelper != null)
        {
            layerHelper.offset += index * 2;
        }
    }

    public void InitMask(Mask mask, Vector2 worldPos)
    {
        this.mask = mask;
        playerMask.SetMask(mask, 0);
        transform.position = worldPos;
    }

    public IEnumerator PickUpMask(Player player)
    {
        // The LayerHelper is switched off and the sorting order is set to 999 so the item draws
        // above others during its flight.
        layerHelper.enabled = false;
        sortingGroup.sortingOrder = 999;
        gridManager.RemoveGridItem(this, GridPos);
        transform.DOMove(player.transform.position + pickUpOffset, 0.25f)
            .SetEase(Ease.OutQuad);
        // The wait matches the 0.25 s tween so the object is destroyed when it arrives.
        yield return new WaitForSeconds(0.25f);
        Destroy(gameObject);
    }
}
