// Stand-in for DOTween (DG.Tweening): tweens that a hidden runner advances each frame on the
// engine's simulated, scaled time. A tween starts on the frame after it is made, waits out its
// delay, reads its start value, sets eased values each frame and fires OnUpdate, then OnComplete.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public delegate T DOGetter<out T>();

    public delegate void DOSetter<in T>(T pNewValue);

    /// <summary>
    /// Only seven eases exist here, against the much larger set in DOTween.
    /// </summary>
    public enum Ease
    {
        Linear,
        OutQuad,
        OutCubic,
        InOutQuart,
        OutExpo,
        InCirc,
        OutCirc
    }

    public abstract class Tween
    {
        internal float duration;
        internal float delay;
        internal float elapsed;
        internal Ease ease = Ease.OutQuad;
        internal TweenCallback onUpdate;
        internal TweenCallback onComplete;
        internal UnityEngine.Object target;
        internal bool hasTarget;
        internal bool started;
        internal bool killed;

        /// <summary>Reads the start value; called once, when the delay is over.</summary>
        internal abstract void Startup();

        /// <summary>Sets the value at eased progress t (0 to 1; some eases pass 1 on the way).</summary>
        internal abstract void Apply(float t);

        /// <summary>Advances by dt; returns true once the tween is over.</summary>
        internal bool Step(float dt)
        {
            if (killed) return true;
            if (hasTarget && target == null) return true;
            elapsed += dt;
            if (elapsed < delay) return false;
            if (!started)
            {
                started = true;
                Startup();
            }
            float p = duration <= 0f ? 1f : Mathf.Clamp01((elapsed - delay) / duration);
            Apply(p >= 1f ? 1f : Easing.Evaluate(ease, p));
            if (onUpdate != null) onUpdate();
            if (p < 1f) return false;
            killed = true;
            if (onComplete != null) onComplete();
            return true;
        }
    }

    public class Tweener : Tween
    {
        readonly Action startup;
        readonly Action<float> apply;

        internal Tweener(Action startup, Action<float> apply, float duration)
        {
            this.startup = startup;
            this.apply = apply;
            this.duration = duration;
        }

        internal override void Startup() { if (startup != null) startup(); }

        internal override void Apply(float t) { apply(t); }
    }

    public static class DOTween
    {
        static readonly List<Tween> tweens = new List<Tween>();
        static readonly List<Tween> added = new List<Tween>();
        static TweenRunner runner;

        /// <summary>Tweens a float from the getter's value (read when the tween starts) to endValue.</summary>
        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            float start = 0f;
            return Add(new Tweener(() => start = getter(), t => setter(start + (endValue - start) * t), duration));
        }

        /// <summary>A virtual tween: calls the setter with values from startValue to endValue.</summary>
        public static Tweener To(DOSetter<float> setter, float startValue, float endValue, float duration)
        {
            return Add(new Tweener(null, t => setter(startValue + (endValue - startValue) * t), duration));
        }

        /// <summary>Tweens only the alpha of a color, keeping its other channels as they are.</summary>
        public static Tweener ToAlpha(DOGetter<Color> getter, DOSetter<Color> setter, float endValue, float duration)
        {
            float start = 0f;
            return Add(new Tweener(() => start = getter().a, t =>
            {
                Color c = getter();
                c.a = start + (endValue - start) * t;
                setter(c);
            }, duration));
        }

        /// <summary>Kills every tween without completing it.</summary>
        public static void Clear(bool destroy = false)
        {
            // The destroy argument is ignored here; in DOTween, true also destroys its own
            // GameObject and resets its settings.
            foreach (Tween t in tweens) t.killed = true;
            foreach (Tween t in added) t.killed = true;
            tweens.Clear();
            added.Clear();
        }

        /// <summary>Kills, without completing them, the tweens whose target is targetOrId.</summary>
        public static int Kill(object targetOrId, bool complete = false)
        {
            int count = 0;
            foreach (Tween t in tweens.Concat(added))
            {
                // Only the target is matched here, and complete is ignored, so no tween is
                // completed. DOTween also matches an id and, with complete true, completes the
                // tweens before killing them.
                if (t.killed || !ReferenceEquals(t.target, targetOrId)) continue;
                t.killed = true;
                count++;
            }
            return count;
        }

        internal static T Add<T>(T tween) where T : Tween
        {
            added.Add(tween);
            if (runner == null)
            {
                var go = new GameObject("[DOTween]");
                UnityEngine.Object.DontDestroyOnLoad(go);
                runner = go.AddComponent<TweenRunner>();
            }
            return tween;
        }

        internal static void Step(float dt)
        {
            tweens.AddRange(added);
            added.Clear();
            foreach (Tween t in tweens.ToArray())
            {
                bool over;
                try
                {
                    over = t.Step(dt);
                }
                catch (Exception e)
                {
                    Debug.LogWarning("DOTween: a tween was killed after an error: " + e.Message);
                    over = true;
                }
                if (over)
                {
                    t.killed = true;
                    tweens.Remove(t);
                }
            }
        }
    }

    /// <summary>The hidden object whose Update advances the tweens.</summary>
    internal class TweenRunner : MonoBehaviour
    {
        void Update() { DOTween.Step(Time.deltaTime); }
    }

    public static class ShortcutExtensions
    {
        static Tweener Vector(Transform target, Func<Vector3> get, Action<Vector3> set, Vector3 endValue, float duration)
        {
            Vector3 start = Vector3.zero;
            var t = new Tweener(() => start = get(), p => set(start + (endValue - start) * p), duration);
            t.target = target;
            t.hasTarget = true;
            return DOTween.Add(t);
        }

        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration)
        {
            return Vector(target, () => target.position, v => target.position = v, endValue, duration);
        }

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration)
        {
            return Vector(target, () => target.localPosition, v => target.localPosition = v, endValue, duration);
        }

        public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration)
        {
            float start = 0f;
            var t = new Tweener(() => start = target.localPosition.x, p =>
            {
                Vector3 v = target.localPosition;
                v.x = start + (endValue - start) * p;
                target.localPosition = v;
            }, duration);
            t.target = target;
            t.hasTarget = true;
            return DOTween.Add(t);
        }

        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration)
        {
            float start = 0f;
            var t = new Tweener(() => start = target.localPosition.y, p =>
            {
                Vector3 v = target.localPosition;
                v.y = start + (endValue - start) * p;
                target.localPosition = v;
            }, duration);
            t.target = target;
            t.hasTarget = true;
            return DOTween.Add(t);
        }

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return Vector(target, () => target.localScale, v => target.localScale = v, endValue, duration);
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t.ease = ease;
            return t;
        }

        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            t.delay = delay;
            return t;
        }

        public static T SetTarget<T>(this T t, object target) where T : Tween
        {
            // A target that is not a UnityEngine.Object is stored as null here, so Kill with that
            // object finds nothing; DOTween keeps any object as the target.
            t.target = target as UnityEngine.Object;
            t.hasTarget = t.target != null;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onComplete = action;
            return t;
        }

        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onUpdate = action;
            return t;
        }
    }

    internal static class Easing
    {
        public static float Evaluate(Ease ease, float t)
        {
            switch (ease)
            {
                case Ease.OutQuad: return -t * (t - 2f);
                case Ease.OutCubic: t -= 1f; return t * t * t + 1f;
                case Ease.InOutQuart:
                    t *= 2f;
                    if (t < 1f) return 0.5f * t * t * t * t;
                    t -= 2f;
                    return -0.5f * (t * t * t * t - 2f);
                case Ease.OutExpo: return t >= 1f ? 1f : 1f - (float)Math.Pow(2, -10 * t);
                case Ease.InCirc: return -((float)Math.Sqrt(1f - t * t) - 1f);
                case Ease.OutCirc: t -= 1f; return (float)Math.Sqrt(1f - t * t);
                default: return t;
            }
        }
    }
}
