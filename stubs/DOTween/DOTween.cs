// Stand-in for the DOTween tween library: transform tweens, sequences, eases and callbacks. Tweens
// advance with scaled time every frame, driven by a kept runner object as the library's own is.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DG.Tweening
{
    /// <summary>
    /// Only seven eases are defined here, a small part of DOTween's list.
    /// </summary>
    public enum Ease { Linear, InQuad, OutQuad, InOutQuad, InOutSine, InBack, OutBack }

    public delegate void TweenCallback();

    public class Tween
    {
        public bool active = true;
        internal object target;
        internal float duration, elapsed;
        internal Ease ease = Ease.OutQuad;
        internal TweenCallback onComplete;
        internal Action begin;
        internal Action<float> apply;
        private bool begun;

        /// <summary>Advances by dt and returns the time left over once the tween has ended.</summary>
        internal virtual float Advance(float dt)
        {
            if (!begun)
            {
                begun = true;
                begin?.Invoke();
            }
            elapsed += dt;
            apply?.Invoke(Evaluate(duration <= 0f ? 1f : Math.Min(1f, elapsed / duration)));
            return elapsed - duration;
        }

        internal virtual float TotalDuration => duration;

        internal float Evaluate(float t)
        {
            const float c1 = 1.70158f, c3 = c1 + 1f;
            switch (ease)
            {
                case Ease.InQuad: return t * t;
                case Ease.OutQuad: return 1f - (1f - t) * (1f - t);
                case Ease.InOutQuad: return t < 0.5f ? 2f * t * t : 1f - (-2f * t + 2f) * (-2f * t + 2f) / 2f;
                case Ease.InOutSine: return -(MathF.Cos(MathF.PI * t) - 1f) / 2f;
                case Ease.InBack: return c3 * t * t * t - c1 * t * t;
                case Ease.OutBack: return 1f + c3 * MathF.Pow(t - 1f, 3f) + c1 * MathF.Pow(t - 1f, 2f);
                default: return t;
            }
        }
    }

    public class Tweener : Tween
    {
    }

    public sealed class Sequence : Tween
    {
        private readonly List<Tween> items = new List<Tween>();
        private int current;

        public Sequence Append(Tween tween)
        {
            DOTween.tweens.Remove(tween);
            items.Add(tween);
            return this;
        }

        internal override float TotalDuration => items.Sum(t => t.TotalDuration);

        internal override float Advance(float dt)
        {
            while (current < items.Count)
            {
                dt = items[current].Advance(dt);
                if (dt < 0f) return dt;
                current++;
            }
            return dt;
        }
    }

    public static class DOTween
    {
        internal static readonly List<Tween> tweens = new List<Tween>();
        private static Runner runner;

        public static Sequence Sequence() => Add(new Sequence());

        internal static T Add<T>(T tween) where T : Tween
        {
            if (runner == null)
            {
                runner = new GameObject("[DOTween]").AddComponent<Runner>();
                UnityEngine.Object.DontDestroyOnLoad(runner);
            }
            tweens.Add(tween);
            return tween;
        }

        internal static void Update(float dt)
        {
            foreach (var tween in tweens.ToList())
            {
                if (!tween.active) continue;
                if (tween.target is UnityEngine.Object o && o == null)
                {
                    tween.Kill();
                    continue;
                }
                if (tween.Advance(dt) < 0f) continue;
                tween.active = false;
                tween.onComplete?.Invoke();
            }
            tweens.RemoveAll(t => !t.active);
        }

        private class Runner : MonoBehaviour
        {
            private void Update() => DOTween.Update(Time.deltaTime);
        }
    }

    public static class ShortcutExtensions
    {
        private static Tweener To(Transform target, float duration, Func<Vector3> get, Func<Vector3, Vector3> end, Action<Vector3> set)
        {
            var tween = new Tweener { target = target, duration = duration };
            Vector3 start = default, to = default;
            tween.begin = () =>
            {
                start = get();
                to = end(start);
            };
            tween.apply = t => set(start + (to - start) * t);
            return DOTween.Add(tween);
        }

        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration)
            => To(target, duration, () => target.position, _ => endValue, v => target.position = v);

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration)
            => To(target, duration, () => target.localPosition, _ => endValue, v => target.localPosition = v);

        public static Tweener DOMoveX(this Transform target, float endValue, float duration)
            => To(target, duration, () => target.position, s => new Vector3(endValue, s.y, s.z), v => target.position = v);

        public static Tweener DOScale(this Transform target, float endValue, float duration)
            => To(target, duration, () => target.localScale, _ => Vector3.one * endValue, v => target.localScale = v);

        /// <summary>
        /// The complete argument is ignored here: tweens stop where they are and OnComplete never
        /// runs. DOTween with complete true first sends them to their end values and fires
        /// OnComplete.
        /// </summary>
        public static int DOKill(this Component target, bool complete = false)
        {
            var killed = DOTween.tweens.Where(t => t.active && ReferenceEquals(t.target, target)).ToList();
            foreach (var tween in killed) tween.Kill();
            return killed.Count;
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T tween, Ease ease) where T : Tween
        {
            tween.ease = ease;
            return tween;
        }

        public static T OnComplete<T>(this T tween, TweenCallback action) where T : Tween
        {
            tween.onComplete = action;
            return tween;
        }
    }

    public static class TweenExtensions
    {
        public static float Duration(this Tween tween, bool includeLoops = true) => tween.TotalDuration;

        /// <summary>
        /// complete is ignored here too, so a killed tween stays where it stopped and skips
        /// OnComplete, unlike DOTween with complete true.
        /// </summary>
        public static void Kill(this Tween tween, bool complete = false) => tween.active = false;

        public static CustomYieldInstruction WaitForCompletion(this Tween tween) => new WaitUntil(() => !tween.active);
    }
}
