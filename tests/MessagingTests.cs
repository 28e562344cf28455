/*
 * Drives the level's BroadcastManager with Receiver objects. A plain broadcast calls each
 * subscribed method at once. A coroutine broadcast starts each subscriber's routine and returns an
 * enumerator that ends only after every started routine has called onComplete. A subscribe call
 * given only a method takes the message type from its Broadcast or BroadcastCoroutine attribute.
 * Warnings and errors are checked through log lines, and subscriber counts through GetDebugInfo.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>Job 8: BroadcastManager as the level's GameManager holds it.</summary>
public class MessagingTests : GameTest
{
    /// <summary>
    /// Fail throws, Leave and LeaveWork unsubscribe themselves during their own call, Missing
    /// returns no routine, and Untagged carries no attribute, so each method tests one case.
    /// </summary>
    public class Receiver : MonoBehaviour
    {
        public readonly List<object> received = new List<object>();
        public float delay;

        [Broadcast("Ping")]
        public void Ping(object data) => received.Add(data);

        [Broadcast("Ping")]
        public void Fail(object data) => throw new InvalidOperationException("boom");

        [BroadcastCoroutine("Work")]
        public IEnumerator Work(Action onComplete, object data)
        {
            // The delay lets a test tell a fast receiver from a slow one by the frame in which
            // data arrives.
            yield return new WaitForSeconds(delay);
            received.Add(data);
            onComplete();
        }

        public void Untagged(object data) { }

        [Broadcast("Ping")]
        public void Leave(object data) => GameManager.Instance.GetManager<BroadcastManager>().Unsubscribe("Ping", Leave);

        [BroadcastCoroutine("Work")]
        public IEnumerator LeaveWork(Action onComplete, object data)
        {
            GameManager.Instance.GetManager<BroadcastManager>().UnsubscribeCoroutine("Work", LeaveWork);
            onComplete();
            yield break;
        }

        [BroadcastCoroutine("Work")]
        public IEnumerator Missing(Action onComplete, object data) => null;
    }

    /// <summary>
    /// Stays null until the first Listen, which plays Level 1 once, so every later receiver in the
    /// test shares the same manager.
    /// </summary>
    private BroadcastManager broadcast;

    private Receiver Listen(string name, float delay = 0f)
    {
        if (broadcast == null)
        {
            Play("Level 1");
            broadcast = Manager<BroadcastManager>();
        }
        var receiver = new GameObject(name).AddComponent<Receiver>();
        receiver.delay = delay;
        return receiver;
    }

    [Fact]
    public void BroadcastsReachSubscribersAndCoroutineBroadcastsWaitForEveryReceiver()
    {
        var fast = Listen("Fast", 0.2f);
        var slow = Listen("Slow", 0.6f);
        broadcast.Subscribe(fast.Ping);
        broadcast.SubscribeCoroutine(fast.Work);
        // This form gives the target and message type explicitly instead of reading them from the
        // attribute.
        broadcast.SubscribeCoroutine(slow.Work, slow, "Work");
        broadcast.Broadcast("Ping", 7);
        Assert.Equal(new object[] { 7 }, fast.received);

        bool finished = false;
        broadcast.StartCoroutine(Await(broadcast.BroadcastCoroutine("Work", 8), () => finished = true));
        // 24 frames cover fast's 0.2 s wait but not slow's 0.6 s, so the broadcast is still open.
        // After 48 frames slow has received 8 and the wrapper has run. Slow never gets Ping
        // because it subscribed only to Work.
        Engine.RunFrames(24);
        Assert.Equal(new object[] { 7, 8 }, fast.received);
        Assert.Empty(slow.received);
        Assert.False(finished);
        Engine.RunFrames(24);
        Assert.Equal(new object[] { 8 }, slow.received);
        Assert.True(finished);
    }

    /// <summary>
    /// Yielding the broadcast enumerator makes this wrapper resume only when that enumerator ends,
    /// and then it runs the callback.
    /// </summary>
    private static IEnumerator Await(IEnumerator routine, Action then)
    {
        yield return routine;
        then();
    }

    [Fact]
    public void DuplicateUntaggedAndEmptySubscriptionsAreRefusedWithAWarning()
    {
        var receiver = Listen("R");
        // The second subscription of Ping is refused, so 1 arrives only once. Untagged has no
        // attribute and is refused, and an empty message type warns without calling anyone.
        broadcast.Subscribe(receiver.Ping);
        broadcast.Subscribe(receiver.Ping);
        broadcast.Subscribe(receiver.Untagged);
        broadcast.Broadcast("");
        broadcast.Broadcast("Ping", 1);
        Assert.Equal(new object[] { 1 }, receiver.received);
        Assert.Contains("Warning: [BroadcastManager] 重复订阅消息 'Ping'", log);
        Assert.Contains("Warning: [BroadcastManager] 方法上没有 Broadcast 特性或消息为空", log);
        Assert.Contains("Warning: [BroadcastManager] 消息类型不能为空", log);
    }

    [Fact]
    public void AFailingSubscriberIsLoggedAndTheOthersStillReceive()
    {
        var receiver = Listen("R");
        // Fail is subscribed first and throws. The error is logged with the message type and the
        // exception text, and Ping still receives 2.
        broadcast.Subscribe(receiver.Fail);
        broadcast.Subscribe(receiver.Ping);
        broadcast.Broadcast("Ping", 2);
        Assert.Equal(new object[] { 2 }, receiver.received);
        Assert.Contains(log, line => line.StartsWith("Error: [BroadcastManager] 广播消息 'Ping' 时发生错误") && line.Contains("boom"));
    }

    [Fact]
    public void ACoroutineSubscriberThatStartsNoRoutineDoesNotHoldTheBroadcast()
    {
        var receiver = Listen("R");
        // Missing yields a null routine, which the broadcast does not wait for. It ends within two
        // frames, as soon as Work, with its zero delay, calls onComplete.
        broadcast.SubscribeCoroutine(receiver.Missing);
        broadcast.SubscribeCoroutine(receiver.Work);
        bool finished = false;
        broadcast.StartCoroutine(Await(broadcast.BroadcastCoroutine("Work", 4), () => finished = true));
        Engine.RunFrames(2);
        Assert.True(finished);
        Assert.Equal(new object[] { 4 }, receiver.received);
    }

    [Fact]
    public void ASubscriberLeavingInItsHandlerDoesNotSkipTheNext()
    {
        var leaving = Listen("Leaving");
        var staying = Listen("Staying");
        // Both leaving handlers are subscribed before the staying ones and remove themselves
        // mid-dispatch. The staying receiver must still get 5 and 6, so a removal during a call
        // cannot move the next subscriber out of turn.
        broadcast.Subscribe(leaving.Leave);
        broadcast.Subscribe(staying.Ping);
        broadcast.SubscribeCoroutine(leaving.LeaveWork);
        broadcast.SubscribeCoroutine(staying.Work);
        broadcast.Broadcast("Ping", 5);
        broadcast.StartCoroutine(broadcast.BroadcastCoroutine("Work", 6));
        Engine.RunFrame();
        Assert.Equal(new object[] { 5, 6 }, staying.received);
    }

    [Fact]
    public void UnsubscribeRemovesOneCallbackAndUnsubscribeAllEveryOneOfATarget()
    {
        var a = Listen("A");
        var b = Listen("B");
        broadcast.Subscribe(a.Ping);
        broadcast.Subscribe(b.Ping);
        broadcast.SubscribeCoroutine(a.Work);
        broadcast.SubscribeCoroutine(b.Work);
        // Unsubscribe removes only the named callback, so b still receives both messages.
        // UnsubscribeAll and its coroutine form then remove every entry of b, and a type with no
        // subscribers left drops out of the debug info.
        broadcast.Unsubscribe("Ping", a.Ping);
        broadcast.UnsubscribeCoroutine("Work", a.Work);
        broadcast.Broadcast("Ping", 1);
        broadcast.StartCoroutine(broadcast.BroadcastCoroutine("Work", 2));
        Engine.RunFrame();
        Assert.Empty(a.received);
        Assert.Equal(new object[] { 1, 2 }, b.received);

        broadcast.UnsubscribeAll(b);
        broadcast.UnsubscribeAllCoroutine(b);
        Assert.DoesNotContain("Ping", broadcast.GetDebugInfo());
        Assert.DoesNotContain("Work", broadcast.GetDebugInfo());
    }

    [Fact]
    public void DestroyedSubscribersAreDroppedOnBroadcastAndEveryThirtySeconds()
    {
        var gone = Listen("Gone");
        var kept = Listen("Kept");
        broadcast.Subscribe(gone.Ping);
        broadcast.Subscribe(kept.Ping);
        // After the destroy and a frame, the next broadcast finds the dead subscriber, warns, and
        // drops it, leaving one subscriber. The second destroyed subscriber is removed with no
        // broadcast at all, by the sweep that the 30-second wait reaches.
        Object.Destroy(gone.gameObject);
        Engine.RunFrame();
        broadcast.Broadcast("Ping", 3);
        Assert.Empty(gone.received);
        Assert.Contains("Warning: [BroadcastManager] 检测到已销毁的Unity对象订阅者，消息类型: 'Ping'，自动取消注册", log);
        Assert.Contains("- Ping: 1 个订阅者", broadcast.GetDebugInfo());

        Object.Destroy(kept.gameObject);
        Run("wait 30");
        Assert.Contains("[BroadcastManager] 清理了 1 个无效订阅者", log);
        Assert.DoesNotContain("Ping", broadcast.GetDebugInfo());
    }
}
