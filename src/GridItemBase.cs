/*
 * Base for objects that stand on a grid cell. With autoRegister, Start has GridManager snap the
 * object to the nearest cell. That calls Init, which records the coordinate, adds the item to that
 * cell's list and moves the transform there.
 */
using DG.Tweening;
using UnityEngine;

public class GridItemBase : MonoBehaviour
{
    [SerializeField]private Vector2Int _gridPos = Vector2Int.zero;
    public bool autoRegister = true;
    protected GridManager gridManager;
    public Vector2Int GridPos => _gridPos;

    public virtual void Init(Vector2Int gridPos , Vector2 worldPos)
    {
        _gridPos = gridPos;
        gridManager = GameManager.Instance.GetManager<GridManager>();
        Debug.Log($"Init {gameObject.name} at {gridPos}");
        gridManager.AddGridItem(this, gridPos);
        transform.position = worldPos;
    }

    public virtual void SetGridPos(Vector2Int gridPos)
    {
        // The manager is updated before _gridPos because it needs the old cell. The transform is
        // not moved.
        gridManager.MoveGridItem(this,this._gridPos, gridPos);
        _gridPos = gridPos;
    }

    public virtual void RemoveGridItem()
    {
        gridManager.RemoveGridItem(this, _gridPos);
    }

    public virtual void Start()
    {
        if(autoRegister)
        {
            gridManager = GameManager.Instance.GetManager<GridManager>();
            gridManager.RegisterGridItem(this);
        }
    }
}
