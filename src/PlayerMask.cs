/*
 * Shows at most one of the player's mask visuals according to the current Mask value, and sets the
 * player's draw order through its SortingGroup.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Rendering;

public class PlayerMask : MonoBehaviour
{
    public Mask mask;
    public List<GameObject> masks = new();
    public SortingGroup sortingGroup;

    public void SetMask(Mask mask, int layer)
    {
        this.mask = mask;
        UpdateAppearance();
        sortingGroup.sortingOrder = layer;
    }

    public void UpdateAppearance()
    {
        // Everything is hidden first, so the previous mask never stays visible.
        foreach (var item in masks)
        {
            item.SetActive(false);
        }
        // masks must hold up, down, left, right, up_end, down_end, left_end, right_end and pause
        // at indices 0 to 8; none, or any other value, leaves all hidden.
        switch (mask)
        {
            case Mask.up:
                masks[0].SetActive(true);
                break;
            case Mask.down:
                masks[1].SetActive(true);
                break;
            case Mask.left:
                masks[2].SetActive(true);
                break;
            case Mask.right:
                masks[3].SetActive(true);
                break;
            case Mask.up_end:
                masks[4].SetActive(true);
                break;
            case Mask.down_end:
                masks[5].SetActive(true);
                break;
            case Mask.left_end:
                masks[6].SetActive(true);
                break;
            case Mask.right_end:
                masks[7].SetActive(true);
                break;
            case Mask.pause:
                masks[8].SetActive(true);
                break;
            case Mask.none:
            default:
                break;
        }
    }
}
