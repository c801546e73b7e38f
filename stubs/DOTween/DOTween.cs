// Stand-in for DOTween (DG.Tweening): tweens of position, scale, fill and paths, delayed calls, and their settings, advanced by the player loop.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public enum Ease
    {
        OutQuad,
        InQuart,
        OutQuart
    }

    public enum PathType
    {
        Linear
    }

    public enum PathMode
    {
        Full3D
    }

    public class Tween
    {
        internal object target;
        internal float delay;
        internal float duration;
        internal int loops = 1;
        internal bool autoKill = true;
        internal bool relative;
        internal Ease ease = Ease.OutQuad;
        internal TweenCallback onComplete;
        internal bool active = true;
        internal bool playing = true;
        internal bool complete;
        internal bool startedUp;
        internal double elapsed;

        /// <summary>Takes the start (and, if relative, the end) values when the delay is over.</summary>
        internal Action<Tween> startup;

        /// <summary>Puts the target at a share of the way, 0 to 1, already eased.</summary>
        internal Action<float> apply;

        internal Tween(object target, float duration, Action<Tween> startup, Action<float> apply)
        {
            this.target = target;
            this.duration = duration;
            this.startup = startup;
            this.apply = apply;
            TweenManager.Add(this);
        }
    }

    public class Tweener : Tween
    {
        internal Tweener(object target, float duration, Action<Tween> startup, Action<float> apply)
            : base(target, duration, startup, apply)
        {
        }
    }

    public static class DOTween
    {
        /// <summary>Kills the tweens whose target is targetOrId (completing them first if asked); returns how many.</summary>
        public static int Kill(object targetOrId, bool complete = false)
        {
            int count = 0;
            foreach (Tween t in TweenManager.Snapshot())
            {
                // Only the target is compared, because tweens here carry no id; DOTween's Kill
                // also matches tweens by an id set with SetId.
                if (t.active && t.target != null && t.target.Equals(targetOrId))
                {
                    if (complete && !t.complete)
                    {
                        TweenManager.Finish(t);
                    }
                    TweenManager.Kill(t);
                    count++;
                }
            }
            return count;
        }
    }

    public static class DOVirtual
    {
        public static Tween DelayedCall(float delay, TweenCallback callback, bool ignoreTimeScale = true)
        {
            // ignoreTimeScale is not used here; in DOTween, true makes the delayed call run on
            // unscaled time.
            Tween t = new Tween(null, 0, null, null);
            t.delay = delay;
            t.onComplete = callback;
            return t;
        }
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOScale(this Transform target, float endValue, float duration)
        {
            Vector3 from = Vector3.zero;
            Vector3 to = Vector3.zero;
            return new Tweener(target, duration, t =>
            {
                from = target.localScale;
                to = new Vector3(endValue, endValue, endValue);
                if (t.relative)
                {
                    to = from + to;
                }
            }, k => target.localScale = from + (to - from) * k);
        }

        public static Tweener DOScaleX(this Transform target, float endValue, float duration)
        {
            return Number(target, endValue, duration, () => target.localScale.x, x =>
            {
                Vector3 s = target.localScale;
                s.x = x;
                target.localScale = s;
            });
        }

        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration)
        {
            return Number(target, endValue, duration, () => target.localPosition.y, y =>
            {
                Vector3 p = target.localPosition;
                p.y = y;
                target.localPosition = p;
            });
        }

        /// <summary>Moves along the way points from where the target is, at an even speed along the straight segments.</summary>
        public static Tweener DOLocalPath(this Transform target, Vector3[] path, float duration, PathType pathType, PathMode pathMode)
        {
            List<Vector3> points = new List<Vector3>();
            List<float> lengths = new List<float>();
            return new Tweener(target, duration, t =>
            {
                points.Clear();
                lengths.Clear();
                points.Add(target.localPosition);
                points.AddRange(path);
                float total = 0;
                lengths.Add(0);
                for (int i = 1; i < points.Count; i++)
                {
                    Vector3 d = points[i] - points[i - 1];
                    total += (float)Math.Sqrt(d.x * d.x + d.y * d.y + d.z * d.z);
                    lengths.Add(total);
                }
            }, k =>
            {
                float total = lengths[lengths.Count - 1];
                float at = total * k;
                int i = 1;
                while (i < points.Count - 1 && lengths[i] < at)
                {
                    i++;
                }
                if (points.Count == 1)
                {
                    target.localPosition = points[0];
                    return;
                }
                float segment = lengths[i] - lengths[i - 1];
                float share = segment <= 0 ? 1 : (at - lengths[i - 1]) / segment;
                target.localPosition = points[i - 1] + (points[i] - points[i - 1]) * Math.Min(1, Math.Max(0, share));
            });
        }

        public static Tweener DOFillAmount(this Image target, float endValue, float duration)
        {
            // endValue is used as given; DOTween clamps it to the range 0 to 1 first.
            return Number(target, endValue, duration, () => target.fillAmount, v => target.fillAmount = v);
        }

        /// <summary>A tween of one number of the target, read by get (at the start) and written by set.</summary>
        static Tweener Number(object target, float endValue, float duration, Func<float> get, Action<float> set)
        {
            float from = 0;
            float to = 0;
            return new Tweener(target, duration, t =>
            {
                from = get();
                to = t.relative ? from + endValue : endValue;
            }, k => set(from + (to - from) * k));
        }

        public static int DOKill(this Component target, bool complete = false)
        {
            return DOTween.Kill(target, complete);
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

        /// <summary>Plays the tween loops times (-1: for ever), each time from the start.</summary>
        public static T SetLoops<T>(this T t, int loops) where T : Tween
        {
            t.loops = loops;
            return t;
        }

        public static T SetAutoKill<T>(this T t, bool autoKillOnCompletion) where T : Tween
        {
            t.autoKill = autoKillOnCompletion;
            return t;
        }

        public static T SetRelative<T>(this T t) where T : Tween
        {
            t.relative = true;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onComplete = action;
            return t;
        }
    }

    public static class TweenExtensions
    {
        /// <summary>Back to the start values and playing again, the delay too if includeDelay.</summary>
        public static void Restart(this Tween t, bool includeDelay)
        {
            if (!t.active)
            {
                return;
            }
            t.elapsed = includeDelay ? 0 : t.delay;
            t.complete = false;
            t.playing = true;
            if (t.startedUp && t.apply != null)
            {
                t.apply(0);
            }
        }

        public static bool IsPlaying(this Tween t)
        {
            return t.active && t.playing && !t.complete;
        }

        public static void TogglePause(this Tween t)
        {
            if (t.active)
            {
                t.playing = !t.playing;
            }
        }
    }

    /// <summary>The DOTween Pro component: its tween is made on Awake. The inspector's settings are absent: it loops for ever and moves nothing.</summary>
    public class DOTweenAnimation : MonoBehaviour
    {
        public Tween tween;

        void Awake()
        {
            tween = new Tweener(transform, 1, null, null).SetLoops(-1).SetAutoKill(false);
        }
    }

    internal static class TweenManager
    {
        static readonly List<Tween> tweens = new List<Tween>();

        static TweenManager()
        {
            Engine.FrameHooks += Update;
            Engine.Resetting += () => tweens.Clear();
        }

        internal static void Add(Tween t)
        {
            tweens.Add(t);
        }

        internal static Tween[] Snapshot()
        {
            return tweens.ToArray();
        }

        internal static void Kill(Tween t)
        {
            t.active = false;
            tweens.Remove(t);
        }

        static void Update(float deltaTime)
        {
            foreach (Tween t in Snapshot())
            {
                try
                {
                    Step(t, deltaTime);
                }
                catch (Exception e)
                {
                    Kill(t);
                    Debug.LogException(e);
                }
            }
        }

        static void Step(Tween t, float deltaTime)
        {
            UnityEngine.Object unityTarget = t.target as UnityEngine.Object;
            if (!t.active)
            {
                return;
            }
            if (!ReferenceEquals(unityTarget, null) && !unityTarget)
            {
                Kill(t);
                return;
            }
            if (!t.playing || t.complete)
            {
                return;
            }
            t.elapsed += deltaTime;
            if (t.elapsed + 1e-6 < t.delay)
            {
                return;
            }
            if (!t.startedUp)
            {
                t.startedUp = true;
                if (t.startup != null)
                {
                    t.startup(t);
                }
            }
            double run = t.elapsed - t.delay;
            int loopsDone = t.duration <= 0 ? int.MaxValue : (int)Math.Floor((run + 1e-6) / t.duration);
            if (t.loops >= 0 && loopsDone >= Math.Max(1, t.loops))
            {
                Finish(t);
                return;
            }
            if (t.apply != null)
            {
                double inLoop = Math.Max(0, run - (double)loopsDone * t.duration);
                t.apply(Eased(t.ease, (float)Math.Min(1, inLoop / t.duration)));
            }
        }

        /// <summary>Puts the target at its end, fires OnComplete, and kills the tween if it is to be killed (and not restarted by then).</summary>
        internal static void Finish(Tween t)
        {
            if (!t.startedUp)
            {
                t.startedUp = true;
                if (t.startup != null)
                {
                    t.startup(t);
                }
            }
            if (t.apply != null)
            {
                t.apply(1);
            }
            t.complete = true;
            t.playing = false;
            if (t.onComplete != null)
            {
                try
                {
                    t.onComplete();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
            if (t.autoKill && t.complete && t.active)
            {
                Kill(t);
            }
        }

        static float Eased(Ease ease, float k)
        {
            switch (ease)
            {
                case Ease.InQuart:
                    return k * k * k * k;
                case Ease.OutQuart:
                    return 1 - (1 - k) * (1 - k) * (1 - k) * (1 - k);
                default:
                    return 1 - (1 - k) * (1 - k);
            }
        }
    }
}
