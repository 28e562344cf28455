/*
 * Grid item tied to a Player: InitTarget stores the player and grid manager before Init, with
 * auto-registration off.
 */
using UnityEngine;

public class PlayerTarget : GridItemBase
{
    public Player player;

    public void InitTarget(Player player, Vector2Int gridPos, Vector2 worldPos)
    {
        this.player = player;
        autoRegister = false; // 而是Player主动注册
        gridManager = GameManager.Instance.GetManager<GridManager>();
        Init(gridPos, worldPos);
    }
}
