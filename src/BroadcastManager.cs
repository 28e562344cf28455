/*
 * Routes string-keyed messages from senders to registered handlers without either side holding a
 * reference to the other. Two independent tables are kept: plain handlers that take the data
 * object, and coroutine handlers that get a completion callback plus the data. Subscribe and
 * SubscribeCoroutine add entries under the message in a method's [Broadcast] or
 * [BroadcastCoroutine] attribute, or under an explicit message. Broadcast and BroadcastCoroutine
 * call one message's entries and drop those whose target is gone. Entries also leave by callback,
 * by target, in the periodic sweep started in Start, or all at once in Release.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;

/// <summary>
/// 广播消息管理器，使用类似GameManager的订阅注册模式
/// 实现解耦的消息通信系统
/// </summary>
public class BroadcastManager : ManagerBase
{
    /// <summary>
    /// 消息类型到订阅者的映射字典
    /// </summary>
    private Dictionary<string, List<SubscriberInfo>> subscribers = new();
    /// <summary>
    /// 消息类型到协程订阅者的映射字典
    /// </summary>
    private Dictionary<string, List<SubscriberInfoCoroutine>> subscribersCoroutine = new();

    /// <summary>
    /// 订阅者信息类，用于管理订阅者和回调函数
    /// </summary>
    private class SubscriberInfo
    {
        public object target;         // 订阅者对象
        public Action<object> callback; // 回调方法（非协程）
        public bool isUnityObject;      // 是否为Unity对象，用于特殊处理

        public SubscriberInfo(object target, Action<object> callback)
        {
            this.target = target;
            this.callback = callback;
            // isUnityObject is fixed when the entry is made, so IsValid keeps applying the
            // destroyed-object test even after the object's native side is gone.
            this.isUnityObject = target is UnityEngine.Object;
        }

        /// <summary>
        /// 检查订阅者是否有效（目标不为null且Unity对象未被销毁）
        /// </summary>
        public bool IsValid()
        {
            // target is typed object, so != null is a plain reference test that a destroyed Unity
            // object still passes; its Equals(null) returning true is what marks the entry
            // invalid. A plain object fails only when target is null, as with a static handler
            // subscribed without a target.
            if (isUnityObject)
            {
                // Unity对象检查
                return target != null && !((UnityEngine.Object)target).Equals(null);
            }
            else
            {
                // 普通对象检查
                return target != null;
            }
        }
    }

    /// <summary>
    /// 订阅者信息类，用于管理订阅者和回调函数
    /// </summary>
    private class SubscriberInfoCoroutine
    {
        public object target;         // 订阅者对象
        /// <summary>
        /// The first argument is the Action the handler coroutine must invoke when it finishes; the
        /// second is the broadcast data.
        /// </summary>
        public Func<Action, object, IEnumerator> callback; // 回调方法
        public bool isUnityObject;      // 是否为Unity对象，用于特殊处理

        public SubscriberInfoCoroutine(object target, Func<Action, object, IEnumerator> callback)
        {
            this.target = target;
            this.callback = callback;
            this.isUnityObject = target is UnityEngine.Object;
        }

        /// <summary>
        /// 检查订阅者是否有效（目标不为null且Unity对象未被销毁）
        /// </summary>
        public bool IsValid()
        {
            // Same validity rule as SubscriberInfo.IsValid, applied to coroutine entries.
            if (isUnityObject)
            {
                // Unity对象检查
                return target != null && !((UnityEngine.Object)target).Equals(null);
            }
            else
            {
                // 普通对象检查
                return target != null;
            }
        }
    }

    /// <summary>
    /// 初始化广播管理器
    /// </summary>
    public override void Init()
    {
        base.Init();
    }

    /// <summary>
    /// 广播消息给所有订阅者
    /// </summary>
    /// <param name="message">消息类型，用于区分不同类型的广播</param>
    /// <param name="data">随消息一起发送的数据，可以是任意类型</param>
    public void Broadcast(string message, object data = null)
    {
        // A null or empty message is rejected with a warning before any lookup, since Dictionary
        // key lookups throw on a null key.
        if (string.IsNullOrEmpty(message))
        {
            Debug.LogWarning("[BroadcastManager] 消息类型不能为空");
            return;
        }

        // No key means nobody subscribed, or the list emptied and its key was removed; this
        // returns quietly.
        if (!subscribers.ContainsKey(message))
        {
            return;
        }

        var subscribersList = subscribers[message];
        // Invalid entries are only collected during the loop and are removed afterwards from the
        // live list rather than from the snapshot, so subscriptions made or dropped by handlers
        // during the loop are kept.
        var invalidSubscribers = new List<SubscriberInfo>();
        // A copy is walked, so a subscriber leaving in its handler does not skip the next one.
        var snapshot = subscribersList.ToArray();

        // 安全地调用所有订阅者
        for (int i = 0; i < snapshot.Length; i++)
        {
            var subscriber = snapshot[i];
            if (subscriber.IsValid())
            {
                try
                {
                    // Handlers run synchronously in subscription order; an exception is logged
                    // with its stack trace and the remaining handlers still run.
                    subscriber.callback?.Invoke(data);
                }
                catch (Exception ex)
                {
                    Debug.LogError($"[BroadcastManager] 广播消息 '{message}' 时发生错误: {ex}");
                }
            }
            else
            {
                // 标记无效订阅者，稍后清理
                invalidSubscribers.Add(subscriber);
                if (subscriber.isUnityObject)
                {
                    Debug.LogWarning($"[BroadcastManager] 检测到已销毁的Unity对象订阅者，消息类型: '{message}'，自动取消注册");
                }
                else
                {
                    Debug.LogWarning($"[BroadcastManager] 检测到无效的订阅者，消息类型: '{message}'，自动取消注册");
                }
            }
        }

        // 清理无效订阅者
        foreach (var invalidSubscriber in invalidSubscribers)
        {
            // Remove matches this exact entry instance; if a handler already unsubscribed it,
            // nothing happens.
            subscribersList.Remove(invalidSubscriber);
        }

        // 如果没有有效订阅者，清理消息类型
        if (subscribersList.Count == 0)
        {
            // Example: three entries with the second's target destroyed: the first and third run,
            // the second is removed, and two remain, so the key stays. Had all three been
            // destroyed, the key would go, and the next Subscribe recreates it.
            subscribers.Remove(message);
        }
    }

    /// <summary>
    /// 广播消息给所有订阅者
    /// </summary>
    /// <param name="message">消息类型，用于区分不同类型的广播</param>
    /// <param name="data">随消息一起发送的数据，可以是任意类型</param>
    public IEnumerator BroadcastCoroutine(string message, object data = null)
    {
        // As an iterator, this body runs only once the returned IEnumerator is iterated, for
        // example by yield return in a caller's coroutine; an empty or null message ends it at
        // once with a warning.
        if (string.IsNullOrEmpty(message))
        {
            Debug.LogWarning("[BroadcastManager] 消息类型不能为空");
            yield break;
        }

        if (!subscribersCoroutine.ContainsKey(message))
        {
            yield break;
        }

        var subscribersList = subscribersCoroutine[message];
        var invalidSubscribers = new List<SubscriberInfoCoroutine>();

        // Holds each subscriber whose coroutine has started but has not yet reported completion;
        // the final WaitUntil holds until it is empty.
        List<SubscriberInfoCoroutine> runningList = new();
        var snapshot = subscribersList.ToArray();

        // 安全地调用所有订阅者
        for (int i = 0; i < snapshot.Length; i++)
        {
            var subscriber = snapshot[i];
            if (subscriber.IsValid())
            {
                try
                {
                    // Added before StartCoroutine because Unity runs a coroutine synchronously up
                    // to its first yield. A handler that signals completion at once would
                    // otherwise remove its entry before the add and leave it waited on forever.
                    runningList.Add(subscriber);
                    // All handler coroutines are started in this one pass, so they run side by
                    // side, not one after another. Each gets a closure that removes its own entry,
                    // and the handler must call it, or the wait below never ends.
                    StartCoroutine(subscriber.callback?.Invoke(() =>
                    {
                        runningList.Remove(subscriber);
                    }, data));
                }
                catch (Exception ex)
                {
                    // A subscriber that failed to start never completes, so it is not waited for.
                    runningList.Remove(subscriber);
                    // Only the exception message is logged here, whereas Broadcast logs the whole
                    // exception.
                    Debug.LogError($"[BroadcastManager] 广播消息 '{message}' 时发生错误: {ex.Message}");
                }
            }
            else
            {
                // 标记无效订阅者，稍后清理
                invalidSubscribers.Add(subscriber);
                if (subscriber.isUnityObject)
                {
                    Debug.LogWarning($"[BroadcastManager] 检测到已销毁的Unity对象订阅者，消息类型: '{message}'，自动取消注册");
                }
                else
                {
                    Debug.LogWarning($"[BroadcastManager] 检测到无效的订阅者，消息类型: '{message}'，自动取消注册");
                }
            }
        }

        // 清理无效订阅者
        foreach (var invalidSubscriber in invalidSubscribers)
        {
            subscribersList.Remove(invalidSubscriber);
        }

        // 如果没有有效订阅者，清理消息类型
        if (subscribersList.Count == 0)
        {
            subscribersCoroutine.Remove(message);
        }

        // Invalid entries are pruned before this wait, so cleanup does not depend on handlers
        // finishing. Example: two handlers signal after 1 s and 3 s; the caller resumes on the
        // first frame, checked after 3 s, where the list is empty.
        yield return new WaitUntil(() => runningList.Count == 0);
    }

    /// <summary>
    /// 订阅指定类型的广播消息
    /// </summary>
    /// <param name="callback">消息处理回调方法</param>
    /// <param name="target">订阅者对象，用于管理生命周期，通常传入this</param>
    public void Subscribe(Action<object> callback, object target = null)
    {
        //使用反射获取特性
        var attribute = callback.Method.GetCustomAttributes(typeof(Broadcast), false)
                                        .FirstOrDefault() as Broadcast;
        // The message comes only from a [Broadcast] attribute declared directly on the delegate's
        // method. An unmarked method, such as a plain lambda, gets a warning and nothing is
        // stored.
        if (attribute == null || string.IsNullOrEmpty(attribute.Message))
        {
            Debug.LogWarning($"[BroadcastManager] 方法上没有 Broadcast 特性或消息为空");
            return;
        }
        string message = attribute.Message;

        if (string.IsNullOrEmpty(message))
        {
            Debug.LogWarning("[BroadcastManager] 消息类型不能为空");
            return;
        }

        if (callback == null)
        {
            Debug.LogWarning("[BroadcastManager] 回调方法不能为空");
            return;
        }

        // 如果没有提供target，使用callback的目标对象
        if (target == null && callback.Target != null)
        {
            // A null target falls back to the delegate's instance, which is null for a static
            // method. Unsubscribe applies the same rule, so calls given the same arguments resolve
            // to the same pair.
            target = callback.Target;
        }

        // 初始化消息类型的订阅者列表
        if (!subscribers.ContainsKey(message))
        {
            subscribers[message] = new List<SubscriberInfo>();
        }

        var subscriberList = subscribers[message];

        // 检查是否已经订阅（防止重复订阅）
        foreach (var existing in subscriberList)
        {
            // Delegate == compares both method and instance, and target is compared by reference.
            // The same handler on two objects gives two entries, while a repeat on one object is
            // ignored with a warning.
            if (existing.callback == callback && existing.target == target)
            {
                Debug.LogWarning($"[BroadcastManager] 重复订阅消息 '{message}'");
                return;
            }
        }

        // 添加新订阅者
        subscriberList.Add(new SubscriberInfo(target, callback));

        Debug.Log($"[BroadcastManager] 订阅消息 '{message}'，当前订阅者数量: {subscriberList.Count}");
    }
    /// <summary>
    /// 订阅指定类型的广播消息
    /// </summary>
    /// <param name="callback">消息处理回调方法</param>
    /// <param name="target">订阅者对象，用于管理生命周期，通常传入this</param>
    public void SubscribeCoroutine(Func<Action, object, IEnumerator> callback, object target = null)
    {
        //使用反射获取特性
        var attribute = callback.Method.GetCustomAttributes(typeof(BroadcastCoroutine), false)
                                        .FirstOrDefault() as BroadcastCoroutine;
        // Same flow as Subscribe, but the message must come from a [BroadcastCoroutine] attribute,
        // and the entry goes into the coroutine table, which Broadcast never reads.
        if (attribute == null || string.IsNullOrEmpty(attribute.Message))
        {
            Debug.LogWarning($"[BroadcastManager] 方法上没有 BroadcastCoroutine 特性或消息为空");
            return;
        }
        string message = attribute.Message;

        if (string.IsNullOrEmpty(message))
        {
            Debug.LogWarning("[BroadcastManager] 消息类型不能为空");
            return;
        }

        if (callback == null)
        {
            Debug.LogWarning("[BroadcastManager] 回调方法不能为空");
            return;
        }

        // 如果没有提供target，使用callback的目标对象
        if (target == null && callback.Target != null)
        {
            target = callback.Target;
        }

        // 初始化消息类型的订阅者列表
        if (!subscribersCoroutine.ContainsKey(message))
        {
            subscribersCoroutine[message] = new List<SubscriberInfoCoroutine>();
        }

        var subscriberList = subscribersCoroutine[message];

        // 检查是否已经订阅（防止重复订阅）
        foreach (var existing in subscriberList)
        {
            if (existing.callback == callback && existing.target == target)
            {
                Debug.LogWarning($"[BroadcastManager] 重复订阅消息 '{message}'");
                return;
            }
        }

        // 添加新订阅者
        subscriberList.Add(new SubscriberInfoCoroutine(target, callback));

        Debug.Log($"[BroadcastManager] 订阅消息 '{message}'，当前订阅者数量: {subscriberList.Count}");
    }

    /// <summary>
    /// 订阅指定类型的广播消息
    /// </summary>
    /// <param name="callback">消息处理回调方法</param>
    /// <param name="target">订阅者对象，用于管理生命周期，通常传入this</param>
    public void SubscribeCoroutine(Func<Action, object, IEnumerator> callback, object target, string message)
    {
        // Takes the message directly and reads no attribute, so any method or lambda with the
        // coroutine signature is accepted; otherwise entries are stored exactly as in the
        // attribute-based overload.
        if (string.IsNullOrEmpty(message))
        {
            Debug.LogWarning("[BroadcastManager] 消息类型不能为空");
            return;
        }

        if (callback == null)
        {
            Debug.LogWarning("[BroadcastManager] 回调方法不能为空");
            return;
        }

        // 如果没有提供target，使用callback的目标对象
        if (target == null && callback.Target != null)
        {
            target = callback.Target;
        }

        // 初始化消息类型的订阅者列表
        if (!subscribersCoroutine.ContainsKey(message))
        {
            subscribersCoroutine[message] = new List<SubscriberInfoCoroutine>();
        }

        var subscriberList = subscribersCoroutine[message];

        // 检查是否已经订阅（防止重复订阅）
        foreach (var existing in subscriberList)
        {
            if (existing.callback == callback && existing.target == target)
            {
                Debug.LogWarning($"[BroadcastManager] 重复订阅消息 '{message}'");
                return;
            }
        }

        // 添加新订阅者
        subscriberList.Add(new SubscriberInfoCoroutine(target, callback));

        Debug.Log($"[BroadcastManager] 订阅消息 '{message}'，当前订阅者数量: {subscriberList.Count}");
    }

    /// <summary>
    /// 取消订阅指定类型的广播消息
    /// </summary>
    /// <param name="message">消息类型</param>
    /// <param name="callback">消息处理回调方法</param>
    /// <param name="target">订阅者对象</param>
    public void Unsubscribe(string message, Action<object> callback, object target = null)
    {
        // An empty message, a null callback or an unknown message returns silently, where
        // Subscribe would warn.
        if (string.IsNullOrEmpty(message) || callback == null)
        {
            return;
        }

        if (!subscribers.ContainsKey(message))
        {
            return;
        }

        // 如果没有提供target，使用callback的目标对象
        if (target == null && callback.Target != null)
        {
            target = callback.Target;
        }

        var subscriberList = subscribers[message];

        // 反向遍历查找并移除匹配的订阅者
        for (int i = subscriberList.Count - 1; i >= 0; i--)
        {
            var subscriber = subscriberList[i];
            if (subscriber.callback == callback && subscriber.target == target)
            {
                // The break removes at most one entry; every subscribe path rejects duplicates, so
                // a matching pair occurs at most once per message.
                subscriberList.RemoveAt(i);
                Debug.Log($"[BroadcastManager] 取消订阅消息 '{message}'");
                break;
            }
        }

        // 如果没有订阅者了，清理消息类型
        if (subscriberList.Count == 0)
        {
            // The key is dropped once its list is empty, even if nothing matched, so lists kept in
            // the table are never empty.
            subscribers.Remove(message);
        }
    }

    /// <summary>
    /// 取消订阅指定类型的广播消息
    /// </summary>
    /// <param name="message">消息类型</param>
    /// <param name="callback">消息处理回调方法</param>
    /// <param name="target">订阅者对象</param>
    public void UnsubscribeCoroutine(string message, Func<Action, object, IEnumerator> callback, object target = null)
    {
        // Counterpart of Unsubscribe for the coroutine table; a coroutine BroadcastCoroutine has
        // already started keeps running after its entry is removed.
        if (string.IsNullOrEmpty(message) || callback == null)
        {
            return;
        }

        if (!subscribersCoroutine.ContainsKey(message))
        {
            return;
        }

        // 如果没有提供target，使用callback的目标对象
        if (target == null && callback.Target != null)
        {
            target = callback.Target;
        }

        var subscriberList = subscribersCoroutine[message];

        // 反向遍历查找并移除匹配的订阅者
        for (int i = subscriberList.Count - 1; i >= 0; i--)
        {
            var subscriber = subscriberList[i];
            if (subscriber.callback == callback && subscriber.target == target)
            {
                subscriberList.RemoveAt(i);
                Debug.Log($"[BroadcastManager] 取消订阅消息 '{message}'");
                break;
            }
        }

        // 如果没有订阅者了，清理消息类型
        if (subscriberList.Count == 0)
        {
            subscribersCoroutine.Remove(message);
        }
    }

    /// <summary>
    /// 根据目标对象取消所有订阅，通常在对象销毁时调用
    /// </summary>
    /// <param name="target">目标对象（订阅者），为null时不做任何处理</param>
    public void UnsubscribeAll(object target)
    {
        // Matching is by target reference alone, whatever the callback, so every entry of this
        // target under every message in the Action<object> table goes. The coroutine table needs
        // UnsubscribeAllCoroutine.
        if (target == null)
        {
            return;
        }

        var messagesToRemove = new List<string>();

        // 遍历所有消息类型
        foreach (var kvp in subscribers)
        {
            string message = kvp.Key;
            var subscriberList = kvp.Value;

            // 反向遍历查找并移除匹配的订阅者
            for (int i = subscriberList.Count - 1; i >= 0; i--)
            {
                if (subscriberList[i].target == target)
                {
                    subscriberList.RemoveAt(i);
                    Debug.Log($"[BroadcastManager] 取消订阅消息 '{message}' (UnsubscribeAll)");
                }
            }

            // 如果这个消息类型没有订阅者了，标记为待删除
            if (subscriberList.Count == 0)
            {
                // Empty keys are removed after the foreach because removing from a Dictionary
                // while enumerating it throws; changing the lists inside is allowed.
                messagesToRemove.Add(message);
            }
        }

        // 清理空的消息类型
        foreach (var message in messagesToRemove)
        {
            subscribers.Remove(message);
        }
    }

    /// <summary>
    /// 根据目标对象取消所有订阅，通常在对象销毁时调用
    /// </summary>
    /// <param name="target">目标对象（订阅者），为null时不做任何处理</param>
    public void UnsubscribeAllCoroutine(object target)
    {
        // Same as UnsubscribeAll, applied to the coroutine table.
        if (target == null)
        {
            return;
        }

        var messagesToRemove = new List<string>();

        // 遍历所有消息类型
        foreach (var kvp in subscribersCoroutine)
        {
            string message = kvp.Key;
            var subscriberList = kvp.Value;

            // 反向遍历查找并移除匹配的订阅者
            for (int i = subscriberList.Count - 1; i >= 0; i--)
            {
                if (subscriberList[i].target == target)
                {
                    subscriberList.RemoveAt(i);
                    Debug.Log($"[BroadcastManager] 取消订阅消息 '{message}' (UnsubscribeAll)");
                }
            }

            // 如果这个消息类型没有订阅者了，标记为待删除
            if (subscriberList.Count == 0)
            {
                messagesToRemove.Add(message);
            }
        }

        // 清理空的消息类型
        foreach (var message in messagesToRemove)
        {
            subscribersCoroutine.Remove(message);
        }
    }

    /// <summary>
    /// 清理无效的订阅者（已销毁的对象）
    /// 建议定期调用此方法清理内存泄漏
    /// </summary>
    public void CleanupInvalidSubscribers()
    {
        // Sweeps the whole Action<object> table with the same IsValid test Broadcast uses, so
        // stale entries under messages that are never broadcast are dropped too.
        var messagesToRemove = new List<string>();
        int totalCleaned = 0;

        foreach (var kvp in subscribers)
        {
            string message = kvp.Key;
            var subscriberList = kvp.Value;

            // 反向遍历清理无效订阅者
            for (int i = subscriberList.Count - 1; i >= 0; i--)
            {
                var subscriber = subscriberList[i];
                if (!subscriber.IsValid())
                {
                    subscriberList.RemoveAt(i);
                    totalCleaned++;
                }
            }

            // 如果这个消息类型没有订阅者了，标记为待删除
            if (subscriberList.Count == 0)
            {
                messagesToRemove.Add(message);
            }
        }

        // 清理空的消息类型
        foreach (var message in messagesToRemove)
        {
            subscribers.Remove(message);
        }

        if (totalCleaned > 0)
        {
            Debug.Log($"[BroadcastManager] 清理了 {totalCleaned} 个无效订阅者");
        }
    }

    /// <summary>
    /// 清理无效的订阅者（已销毁的对象）
    /// 建议定期调用此方法清理内存泄漏
    /// </summary>
    public void CleanupInvalidSubscribersCoroutine()
    {
        // Coroutine-table counterpart; Start does not schedule it, so in this class invalid
        // coroutine entries are pruned only here or during BroadcastCoroutine.
        var messagesToRemove = new List<string>();
        int totalCleaned = 0;

        foreach (var kvp in subscribersCoroutine)
        {
            string message = kvp.Key;
            var subscriberList = kvp.Value;

            // 反向遍历清理无效订阅者
            for (int i = subscriberList.Count - 1; i >= 0; i--)
            {
                var subscriber = subscriberList[i];
                if (!subscriber.IsValid())
                {
                    subscriberList.RemoveAt(i);
                    totalCleaned++;
                }
            }

            // 如果这个消息类型没有订阅者了，标记为待删除
            if (subscriberList.Count == 0)
            {
                messagesToRemove.Add(message);
            }
        }

        // 清理空的消息类型
        foreach (var message in messagesToRemove)
        {
            subscribersCoroutine.Remove(message);
        }

        if (totalCleaned > 0)
        {
            Debug.Log($"[BroadcastManager] 清理了 {totalCleaned} 个无效订阅者");
        }
    }

    /// <summary>
    /// 获取调试信息
    /// </summary>
    public string GetDebugInfo()
    {
        var sb = new StringBuilder();
        sb.AppendLine("=== BroadcastManager 调试信息 ===");
        // This count covers only the Action<object> table.
        sb.AppendLine($"消息类型数量: {subscribers.Count}");

        foreach (var kvp in subscribers)
        {
            string message = kvp.Key;
            var subscriberList = kvp.Value;
            sb.AppendLine($"- {message}: {subscriberList.Count} 个订阅者");

            foreach (var subscriber in subscriberList)
            {
                string status = subscriber.IsValid() ? "有效" : "无效";
                string targetType = subscriber.target?.GetType().Name ?? "null";
                sb.AppendLine($"  * {targetType} ({status})");
            }
        }

        // Coroutine entries follow in the same format, so a message present in both tables is
        // listed twice.
        foreach (var kvp in subscribersCoroutine)
        {
            string message = kvp.Key;
            var subscriberList = kvp.Value;
            sb.AppendLine($"- {message}: {subscriberList.Count} 个订阅者");

            foreach (var subscriber in subscriberList)
            {
                string status = subscriber.IsValid() ? "有效" : "无效";
                string targetType = subscriber.target?.GetType().Name ?? "null";
                sb.AppendLine($"  * {targetType} ({status})");
            }
        }

        return sb.ToString();
    }

    void Start()
    {
        // The first sweep runs 30 s after Start and then every 30 s; nameof keeps the string
        // InvokeRepeating looks up in step with the method name. Only the Action<object> table is
        // swept.
        InvokeRepeating(nameof(CleanupInvalidSubscribers), 30f, 30f);
    }

    /// <summary>
    /// 释放广播管理器
    /// </summary>
    public override void Release()
    {
        // Both tables are emptied after base.Release, so later broadcasts find no subscribers
        // until new ones are added.
        base.Release();

        // 清理所有订阅者
        subscribers.Clear();
        subscribersCoroutine.Clear();
    }
}

/// <summary>
/// 广播方法特性，标记方法为广播接收器
/// </summary>
[AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
public class Broadcast : Attribute
{
    /// <summary>
    /// The key read by the attribute-based Subscribe; AllowMultiple = false gives a method at most
    /// one [Broadcast], so one message per method on that path.
    /// </summary>
    public string Message { get; }

    public Broadcast(string message)
    {
        Message = message;
    }
}

/// <summary>
/// 广播方法特性，标记方法为广播接收器
/// </summary>
[AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
public class BroadcastCoroutine : System.Attribute
{
    /// <summary>
    /// Read only by the attribute-based SubscribeCoroutine overload; the overload taking an
    /// explicit message ignores it.
    /// </summary>
    public string Message { get; }

    public BroadcastCoroutine(string message)
    {
        Message = message;
    }
}
