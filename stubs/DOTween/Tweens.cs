// Stand-in of the DOTween plug-in's core (DG.Tweening): tweens and sequences played on the frame loop, every ease linear.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public delegate void DOSetter<in T>(T pNewValue);

    public enum Ease
    {
        Unset,
        Linear
    }

    public enum LoopType
    {
        Restart
    }

    public enum RotateMode
    {
        Fast,
        LocalAxisAdd
    }

    public static class DOTween
    {
        private const float Eps = 1E-04f;
        private static readonly List<Tween> playing = new List<Tween>();

        static DOTween()
        {
            EngineLoop.Frame += OnFrame;
        }

        public static Sequence Sequence() => Add(new Sequence());

        public static Tweener To(DOSetter<float> setter, float startValue, float endValue, float duration)
        {
            return Add(new Tweener(null, duration, () => p => setter(startValue + (endValue - startValue) * p)));
        }

        internal static T Add<T>(T t) where T : Tween
        {
            playing.Add(t);
            return t;
        }

        internal static void Remove(Tween t) => playing.Remove(t);

        internal static bool Near(float a, float b) => Math.Abs(a - b) < Eps;

        // Loop index and position in the loop at time 'local' past the delay; the index is 'loops' once finite loops are over.
        internal static (int loop, float p) Split(float local, float duration, int loops)
        {
            if (duration <= Eps)
            {
                return (loops < 0 ? 0 : loops, 1f);
            }
            int loop = (int)Math.Floor((local + Eps) / duration);
            if (loops >= 0 && loop >= loops)
            {
                return (loops, 1f);
            }
            return (loop, Mathf.Clamp01((local - loop * duration) / duration));
        }

        internal static void Fire(TweenCallback callback)
        {
            try
            {
                callback?.Invoke();
            }
            catch (Exception e)
            {
                Debug.LogWarning("DOTween: an error inside a tween callback was taken care of: " + e);
            }
        }

        private static void OnFrame()
        {
            foreach (Tween t in playing.ToArray())
            {
                if (t.active && t.parent == null)
                {
                    t.Goto(t.pos + Time.deltaTime);
                    if (t.completed && t.autoKill)
                    {
                        t.Kill();
                    }
                }
            }
        }
    }

    public abstract class Tween
    {
        public TweenCallback onComplete;
        public TweenCallback onUpdate;
        public TweenCallback onKill;

        internal bool active = true;
        internal bool started;
        internal bool completed;
        internal bool autoKill = true;
        internal bool quiet;
        internal float delay;
        internal int loops = 1;
        internal float pos;
        internal Sequence parent;

        internal abstract float Duration { get; }

        internal float FullDuration => loops < 0 ? float.PositiveInfinity : delay + Duration * loops;

        // Renders the tween at time 'to' of its whole timeline (delay and loops included).
        internal abstract void Goto(float to);

        internal void AfterGoto()
        {
            DOTween.Fire(onUpdate);
            if (loops >= 0 && pos >= FullDuration - 1E-04f)
            {
                if (!completed)
                {
                    completed = true;
                    DOTween.Fire(onComplete);
                }
            }
            else
            {
                completed = false;
            }
        }

        public bool IsActive() => active;

        public bool IsComplete() => completed;

        public void Kill(bool complete = false)
        {
            if (!active || parent != null)
            {
                return;
            }
            if (complete)
            {
                Complete();
                if (!active)
                {
                    return;
                }
            }
            active = false;
            DOTween.Remove(this);
            if (this is Sequence s)
            {
                s.KillNested();
            }
            DOTween.Fire(onKill);
        }

        public void Complete() => Complete(false);

        // For a sequence, 'withCallbacks' decides whether the callbacks inside it still fire on the way to the end.
        public void Complete(bool withCallbacks)
        {
            if (!active || parent != null || loops < 0)
            {
                return;
            }
            quiet = !withCallbacks;
            Goto(FullDuration);
            quiet = false;
            if (autoKill)
            {
                Kill();
            }
        }
    }

    public class Tweener : Tween
    {
        private readonly float duration;
        private readonly UnityEngine.Object target;
        private readonly Func<Action<float>> startup;
        private Action<float> apply;

        // 'startup' reads the start value when the tween starts and returns what renders progress 0..1.
        internal Tweener(UnityEngine.Object target, float duration, Func<Action<float>> startup)
        {
            this.target = target;
            this.duration = duration;
            this.startup = startup;
        }

        internal override float Duration => duration;

        internal override void Goto(float to)
        {
            if (!ReferenceEquals(target, null) && target == null)
            {
                if (parent == null)
                {
                    Kill();
                }
                return;
            }
            to = Math.Max(0f, Math.Min(to, FullDuration));
            bool back = to < pos;
            pos = to;
            if (to < delay)
            {
                if (started && back)
                {
                    apply(0f);
                }
            }
            else
            {
                if (!started)
                {
                    started = true;
                    apply = startup();
                }
                apply(DOTween.Split(to - delay, duration, loops).p);
            }
            AfterGoto();
        }
    }

    public sealed class Sequence : Tween
    {
        private readonly List<(float at, Tween tween, TweenCallback callback)> items = new List<(float, Tween, TweenCallback)>();
        private float duration;
        private float lastAt;
        private int loop;
        private float local = -1f;

        internal Sequence()
        {
        }

        internal override float Duration => duration;

        // Once started, a sequence takes no more parts: the tween given stays on its own.
        internal bool Take(Tween t)
        {
            if (started || !active || t == null || !t.active || t.parent != null || t == this)
            {
                return false;
            }
            DOTween.Remove(t);
            t.parent = this;
            if (t.loops < 0)
            {
                t.loops = 1;
            }
            return true;
        }

        internal void Insert(float at, Tween t)
        {
            if (Take(t))
            {
                items.Add((at, t, null));
                lastAt = at;
                duration = Math.Max(duration, at + t.FullDuration);
            }
        }

        internal void AddCallback(float at, TweenCallback callback)
        {
            if (!started)
            {
                items.Add((at, null, callback));
                duration = Math.Max(duration, at);
            }
        }

        internal void AddInterval(float interval)
        {
            if (!started)
            {
                duration += interval;
            }
        }

        internal void Prepend(float interval)
        {
            if (!started)
            {
                for (int i = 0; i < items.Count; i++)
                {
                    items[i] = (items[i].at + interval, items[i].tween, items[i].callback);
                }
                lastAt += interval;
                duration += interval;
            }
        }

        internal float End => duration;
        internal float LastAt => lastAt;

        internal void KillNested()
        {
            foreach (var item in items)
            {
                if (item.tween != null)
                {
                    item.tween.parent = null;
                    item.tween.active = false;
                    if (item.tween is Sequence s)
                    {
                        s.KillNested();
                    }
                }
            }
        }

        internal override void Goto(float to)
        {
            if (!started)
            {
                started = true;
                items.Sort((a, b) => a.at.CompareTo(b.at));
            }
            to = Math.Max(0f, Math.Min(to, FullDuration));
            pos = to;
            if (duration <= 1E-04f)
            {
                // An empty-length sequence plays one loop per update, or all its loops at once when they are finite.
                for (int n = loops < 0 ? 1 : loops - loop; n > 0; n--)
                {
                    RenderLoop(-1f, 0f);
                    loop++;
                }
            }
            else
            {
                var (target, p) = DOTween.Split(to - delay, duration, loops);
                while (loop < target && active)
                {
                    RenderLoop(local, duration);
                    loop++;
                    local = -1f;
                    if (loops < 0 || loop < loops)
                    {
                        for (int i = items.Count - 1; i >= 0; i--)
                        {
                            if (items[i].tween != null && items[i].tween.started)
                            {
                                items[i].tween.Goto(0f);
                            }
                        }
                    }
                }
                if (loops < 0 || loop < loops)
                {
                    RenderLoop(local, p * duration);
                    local = p * duration;
                }
            }
            if (active)
            {
                AfterGoto();
            }
        }

        // Plays the parts from 'from' (-1: the loop has not begun) to 'to', in the order of their times.
        private void RenderLoop(float from, float to)
        {
            foreach (var item in items.ToArray())
            {
                if (!active)
                {
                    return;
                }
                if (item.callback != null)
                {
                    if (from + 1E-04f < item.at && item.at <= to + 1E-04f && !quiet)
                    {
                        DOTween.Fire(item.callback);
                    }
                }
                else if (to + 1E-04f >= item.at)
                {
                    float t = Math.Min(to - item.at, item.tween.FullDuration);
                    if (!item.tween.started || !DOTween.Near(t, item.tween.pos))
                    {
                        item.tween.Goto(Math.Max(t, 0f));
                    }
                }
            }
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween => t;

        public static T SetRecyclable<T>(this T t, bool recyclable) where T : Tween => t;

        public static T SetLoops<T>(this T t, int loops) where T : Tween
        {
            if (!t.started)
            {
                t.loops = loops < -1 ? -1 : loops == 0 ? 1 : loops;
            }
            return t;
        }

        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween => t.SetLoops(loops);

        // On a sequence the delay is an interval put before everything in it, so it comes back with every loop.
        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            if (t is Sequence s)
            {
                s.Prepend(delay);
            }
            else if (!t.started)
            {
                t.delay = delay;
            }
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

        public static Sequence Append(this Sequence s, Tween t)
        {
            s.Insert(s.End, t);
            return s;
        }

        public static Sequence Join(this Sequence s, Tween t)
        {
            s.Insert(s.LastAt, t);
            return s;
        }

        public static Sequence AppendCallback(this Sequence s, TweenCallback callback)
        {
            s.AddCallback(s.End, callback);
            return s;
        }

        public static Sequence AppendInterval(this Sequence s, float interval)
        {
            s.AddInterval(interval);
            return s;
        }
    }
}
