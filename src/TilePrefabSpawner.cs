/*
 * Turns the painted cells of this object's Tilemap into spawned prefabs, then hides the tilemap.
 * ScanAllTiles destroys the previous scan's objects and visits every cell in the bounds. Each
 * non-empty cell gets its mapped prefab, if any, plus the default prefab, if set, at the cell
 * centre. Their grid components are initialised with the cell coordinate.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;

/// <summary>
/// 用于决定哪些格子使用什么预制体（挂在购物界处用的关卡tilemap上）
/// </summary>
public class TilePrefabSpawner : MonoBehaviour
{
    [Tooltip("在这里添加特定 Tile → 预制体 映射（优先使用）")]
    public List<TilePrefabPair> mappings = new();

    [Tooltip("为所有 tile 生成的通用预制体（永远生成，即使有特定映射）")]
    public GameObject defaultPrefab;

    [System.Serializable]
    public class TilePrefabPair { public TileBase tile; public GameObject prefab; }

    public Tilemap tilemap;
    private Dictionary<TileBase, GameObject> mapDict;
    private readonly Dictionary<Vector3Int, List<GameObject>> spawned = new();

    void Awake()
    {
        tilemap = GetComponent<Tilemap>();
        // Pairs missing a tile or prefab are skipped, and a later pair for the same tile replaces
        // an earlier one.
        mapDict = new();
        foreach (var p in mappings)
            if (p.tile && p.prefab) mapDict[p.tile] = p.prefab;

        // 扫描所有格子
        ScanAllTiles();
        // This hides the tiles only; spawned prefabs are created without a parent and stay active.
        gameObject.SetActive(false);
    }

    public void ScanAllTiles()
    {
        foreach (var kv in spawned)
            foreach (var go in kv.Value)
                if (go) Destroy(go);
        spawned.Clear();

        foreach (var pos in tilemap.cellBounds.allPositionsWithin)
            SpawnForCell(pos);
    }

    private void SpawnForCell(Vector3Int pos)
    {
        var tile = tilemap.GetTile(pos);
        if (tile == null) return;

        Vector3 center = tilemap.GetCellCenterWorld(pos);
        // z is dropped to give the 2D grid coordinate.
        Vector2Int coord = new Vector2Int(pos.x, pos.y);

        var list = new List<GameObject>();

        // 特定映射优先
        if (mapDict.TryGetValue(tile, out var prefab) && prefab != null)
        {
            var go = Instantiate(prefab, center, prefab.transform.rotation);
            if (go.TryGetComponent<GridItemBase>(out var grid))
            {
                grid.Init(coord, center);
            }
            list.Add(go);
        }

        // 再生成通用预制体
        if (defaultPrefab != null)
        {
            var go2 = Instantiate(defaultPrefab, center, defaultPrefab.transform.rotation);
            if (go2.TryGetComponent<GridBase>(out var grid))
            {
                grid.Init(coord);
            }
            list.Add(go2);
        }

        if (list.Count == 0) return;
        spawned[pos] = list;
    }
}
