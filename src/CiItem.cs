/*
 * Grid item that opens and closes its ci object on alternate rounds, driven by the two broadcast
 * coroutines subscribed in Init. Starting open, in round one PlayerStep closes it and sets
 * haveClose, so that round's AfterOtherStep only clears the flag. In round two PlayerStep finds it
 * closed, and AfterOtherStep reopens it and hurts any Player in its cell.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CiItem : GridItemBase
{
    public GameObject ci;
    public bool isOpen = true;
    private bool haveClose = false;

    public override void  Init(Vector2Int gridPos, Vector2 worldPos)
    {
        base.Init(gridPos, worldPos);
        // Matches the ci object to the serialized isOpen before any broadcast arrives.
        UpdateCi();
        var broadcastManager = GameManager.Instance.GetManager<BroadcastManager>();
        if (broadcastManager != null)
        {
            broadcastManager.SubscribeCoroutine(BeforePlayerStep, this);
            broadcastManager.SubscribeCoroutine(AfterOtherStep, this);
        }

    }

    private void UpdateCi()
    {
        if (isOpen)
        {
            ci.SetActive(true);
        }
        else
        {
            ci.SetActive(false);
        }
    }

    public override void SetGridPos(Vector2Int gridPos)
    {
        base.SetGridPos(gridPos);
    }

    [BroadcastCoroutine("PlayerStep")]
    public IEnumerator BeforePlayerStep(System.Action onComplete, object data)
    {
        if (isOpen)
        {
            isOpen = false;
            haveClose = true;
            UpdateCi();
        }

        onComplete?.Invoke();
        yield break;
    }

    [BroadcastCoroutine("AfterOtherStep")]
    public IEnumerator AfterOtherStep(System.Action onComplete, object data)
    {
        if (haveClose)
        {
            haveClose = false;
            onComplete?.Invoke();
            yield break;
        }

        if (!isOpen)
        {
            isOpen = true;
            UpdateCi();
        }

        // The hurt check runs whenever haveClose was not set, so an item that was already open
        // also hurts a Player standing on it.
        if (gridManager.GetGridItems(GridPos).Count > 0)
        {
            if (gridManager.GetGridItems(GridPos).Find(item => item is Player) != null)
            {
                var player = gridManager.GetGridItems(GridPos).Find(item => item is Player) as Player;
                yield return player.Hurt();
            }
        }
        onComplete?.Invoke();
    }
}
