/*
 * Sets the SortingGroup's order from world height every frame so lower objects draw in front; for
 * example y = 2.35 gives -23 + offset.
 */
using UnityEngine;
using UnityEngine.Rendering;

public class LayerHelper : MonoBehaviour
{
    SortingGroup sortingGroup;
    public int offset = 0;
    void Awake()
    {
        sortingGroup = GetComponent<SortingGroup>();
        if (sortingGroup == null)
        {
            enabled = false;
        }
    }

    void Update()
    {
        sortingGroup.sortingOrder = (int)(-transform.position.y * 10) + offset;
    }
}
