/*
 * Fades in a win or lose panel after a broadcast. The iswin flag decides whether this object
 * reacts to GameWin or to GameOver, and the other message is ignored. Awake gets the
 * BroadcastManager from GameManager and subscribes both handlers, and OnEnable hides the panel by
 * setting alpha to zero.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class WinLoseUI : MonoBehaviour
{
    public bool iswin = true;
    private CanvasGroup canvasGroup;
    private BroadcastManager broadcastManager;
    void Awake()
    {
        canvasGroup = GetComponent<CanvasGroup>();
        broadcastManager = GameManager.Instance.GetManager<BroadcastManager>();
        if (broadcastManager != null)
        {
            broadcastManager.Subscribe(Win);
            broadcastManager.Subscribe(Lose);
        }
    }

    void OnEnable()
    {
        canvasGroup.alpha = 0f; // 确保 UI 元素初始时是隐藏的
    }

    [Broadcast("GameWin")]
    void Win(object data)
    {
        if (!iswin) return; // 只在 UI 元素是胜利界面时响应 "GameWin" 广播
        StartCoroutine(WinCoroutine());
    }

    [Broadcast("GameOver")]
    void Lose(object data)
    {
        if (iswin) return; // 只在 UI 元素是失败界面时响应 "GameOver" 广播
        StartCoroutine(WinCoroutine());
    }

    IEnumerator WinCoroutine()
    {
        yield return new WaitForSeconds(0.5f); // 等待一段时间再开始显示 UI
        canvasGroup.interactable = true;
        canvasGroup.blocksRaycasts = true;
        // Alpha rises by elapsed seconds, so the fade lasts about one second after the half-second
        // delay and ends once alpha reaches 1.
        while (canvasGroup.alpha < 1f)
        {
            canvasGroup.alpha += Time.deltaTime; // 逐渐增加 alpha 值使 UI 可见
            yield return null;
        }
    }
}
