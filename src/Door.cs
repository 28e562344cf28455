/*
 * Grid item with no behaviour of its own beyond GridItemBase registration and moves.
 */
using UnityEngine;

public class Door : GridItemBase
{
    public override void Init(Vector2Int gridPos, Vector2 worldPos)
    {
        base.Init(gridPos, worldPos);
    }

    public override void SetGridPos(Vector2Int gridPos)
    {
        base.SetGridPos(gridPos);
    }

}
