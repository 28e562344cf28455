/*
 * Grid cell that stores its coordinate on Init and registers with GridManager, which rejects a
 * second cell at one coordinate.
 */
using UnityEngine;

public class GridBase : MonoBehaviour
{
    [SerializeField] private Vector2Int _gridPos = Vector2Int.zero;

    private GridManager gridManager;
    public Vector2Int GridPos => _gridPos;

    public virtual void Init(Vector2Int gridPos)
    {
        _gridPos = gridPos;
        gridManager = GameManager.Instance.GetManager<GridManager>();
        gridManager.AddGrid(this, gridPos);
    }

}
