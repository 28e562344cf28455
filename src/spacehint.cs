/*
 * Registers a coroutine handler with the BroadcastManager in Awake; when it runs, it shows the
 * hint sprite and plays a quick 1.1x scale pop that settles back to 1x.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class spacehint : MonoBehaviour
{
    public SpriteRenderer spriteRenderer;
    public Sprite spaceHintSprite; 
    void Awake(){
        BroadcastManager broadcastManager = GameManager.Instance.GetManager<BroadcastManager>();
        broadcastManager.SubscribeCoroutine(ClickCoroutine, this);
    }

   
    [BroadcastCoroutine("BeforePlayerStep")]
    IEnumerator ClickCoroutine(Action onComplete, object data)
    {
        spriteRenderer.sprite = spaceHintSprite;
        transform.DOScale(1.1f, 0.1f).SetEase(Ease.OutBack).OnComplete(() =>
        {
            transform.DOScale(1f, 0.1f).SetEase(Ease.InBack);
        });
        enabled = false; // 脚本执行完后禁用自身，防止对更多的 Broadcast 进行响应
        // onComplete is called straight away, not after the 0.2 s tween, so whatever waits on it
        // carries on while the pop is still playing.
        onComplete?.Invoke();
        yield break;
    }

}
