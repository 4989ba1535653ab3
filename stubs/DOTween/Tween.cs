// Stand-in for DOTween's core (DG.Tweening: Tween, Tweener, Sequence, DOTween, Ease), driven by the engine stand-in's clock.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);

    /// <summary>
    /// Only six eases exist in this stub, unlike DOTween, whose Ease also has Linear, InOutQuad and
    /// many more; OutQuad is the default in both.
    /// </summary>
    public enum Ease { OutQuad, InSine, OutSine, OutQuart, InBack, OutBack }
    /// <summary>
    /// DOTween also has an Incremental loop type, which this stub lacks.
    /// </summary>
    public enum LoopType { Restart, Yoyo }
    public enum ScrambleMode { None }

    /// <summary>A tween or sequence: plays duration * loops seconds of scaled time after its delay.</summary>
    public abstract partial class Tween
    {
        internal object target;
        internal float duration, delay;
        internal int loops = 1;
        internal LoopType loopType;
        internal Ease ease = Ease.OutQuad;
        internal TweenCallback onComplete;
        internal bool active = true, isComplete, isSequenced;
        float m_elapsedDelay, m_position;
        int m_cycle;

        /// <summary>Puts the tween at a time within one cycle; answers false when its target is gone.</summary>
        internal abstract bool Goto(float time);

        bool Backward(int cycle) { return loopType == LoopType.Yoyo && cycle % 2 == 1; }

        /// <summary>Moves to a position over all loops, passing through the end of each cycle; answers false when the target is gone.</summary>
        internal bool MoveTo(float p)
        {
            bool finite = loops >= 0;
            if (finite && p >= duration * loops - 1e-5f) p = duration * loops;
            int cycle = duration <= 0 ? 0 : (int)(p / duration);
            if (finite && cycle > loops - 1) cycle = loops - 1;
            if (cycle < m_cycle) m_cycle = cycle;
            while (m_cycle < cycle)
            {
                if (!Goto(Backward(m_cycle) ? 0 : duration)) return false;
                m_cycle++;
                if (loopType == LoopType.Restart && !Goto(0)) return false;
            }
            float local = p - cycle * duration;
            if (!Goto(Backward(cycle) ? duration - local : local)) return false;
            bool done = finite && p >= duration * loops;
            if (done && !isComplete)
            {
                isComplete = true;
                if (!isSequenced) active = false;
                if (onComplete != null) onComplete();
            }
            else if (!done) isComplete = false;
            return true;
        }

        internal void Advance(float dt)
        {
            if (m_elapsedDelay < delay)
            {
                m_elapsedDelay += dt;
                if (m_elapsedDelay < delay - 1e-5f) return;
                dt = Math.Max(0f, m_elapsedDelay - delay);
                m_elapsedDelay = delay;
            }
            m_position += dt;
            if (!MoveTo(m_position)) active = false;
        }

        internal void Kill(bool complete)
        {
            if (!active || isSequenced) return;
            if (complete && loops >= 0) MoveTo(duration * loops);
            active = false;
        }

        internal static bool TargetGone(object target)
        {
            UnityEngine.Object o = target as UnityEngine.Object;
            return !ReferenceEquals(o, null) && !o;
        }

        internal static float Evaluate(Ease ease, float t)
        {
            const float s = 1.70158f;
            switch (ease)
            {
                case Ease.InSine: return 1f - (float)Math.Cos(t * Math.PI / 2);
                case Ease.OutSine: return (float)Math.Sin(t * Math.PI / 2);
                case Ease.OutQuart: t -= 1; return 1f - t * t * t * t;
                case Ease.InBack: return t * t * ((s + 1) * t - s);
                case Ease.OutBack: t -= 1; return t * t * ((s + 1) * t + s) + 1;
                default: return -t * (t - 2);
            }
        }
    }

    /// <summary>A tween of one value: its start is read when it starts (after its delay), then eased towards the end.</summary>
    public sealed partial class Tweener : Tween
    {
        readonly Func<Action<float>> m_startup;
        Action<float> m_apply;

        internal Tweener(object target, float duration, Func<Action<float>> startup)
        {
            this.target = target;
            this.duration = duration;
            m_startup = startup;
            DOTween.Add(this);
        }

        internal static Tweener Make<T>(object target, DOGetter<T> getter, DOSetter<T> setter, T end, float duration, Func<T, T, float, T> lerp)
        {
            return new Tweener(target, duration, () =>
            {
                T start = getter();
                return f => setter(lerp(start, end, f));
            });
        }

        internal override bool Goto(float time)
        {
            if (TargetGone(target)) return false;
            if (m_apply == null) m_apply = m_startup();
            m_apply(Evaluate(ease, duration > 0 ? time / duration : 1f));
            return true;
        }
    }

    /// <summary>Tweens placed one after the other on a time line, each started when the sequence reaches it.
    /// A tween whose target is gone leaves the sequence; the sequence dies when none is left.</summary>
    public sealed partial class Sequence : Tween
    {
        class Item { public Tween tween; public float start, end; }
        readonly List<Item> m_items = new List<Item>();
        float m_time;
        bool m_lostTweens;

        internal Sequence() { DOTween.Add(this); }

        internal void Insert(Tween t, float at)
        {
            DOTween.Remove(t);
            at += t.delay;
            t.isSequenced = true;
            t.delay = 0;
            if (t.loops < 0) t.loops = 1;
            Item item = new Item { tween = t, start = at, end = at + t.duration * t.loops };
            m_items.Add(item);
            if (item.end > duration) duration = item.end;
        }

        internal override bool Goto(float time)
        {
            float from = m_time;
            m_time = time;
            bool forward = time >= from;
            for (int n = 0; n < m_items.Count; n++)
            {
                int i = forward ? n : m_items.Count - 1 - n;
                Item it = m_items[i];
                if (forward ? (it.end < from || it.start > time) : (it.start > from || it.end < time)) continue;
                if (it.tween.MoveTo(Mathf.Clamp(time - it.start, 0, it.end - it.start))) continue;
                m_items.RemoveAt(i);
                m_lostTweens = true;
                if (forward) n--;
            }
            return !m_lostTweens || m_items.Count > 0;
        }
    }

    public static partial class DOTween
    {
        static readonly List<Tween> s_tweens = new List<Tween>();

        static DOTween()
        {
            Host.Tick += Update;
            // Host.Resetting kills and forgets every tween; DOTween itself has no such hook.
            Host.Resetting += () =>
            {
                foreach (Tween t in s_tweens) t.active = false;
                s_tweens.Clear();
            };
        }

        internal static void Add(Tween t) { s_tweens.Add(t); }
        internal static void Remove(Tween t) { s_tweens.Remove(t); }

        static void Update(float scaledDt, float unscaledDt)
        {
            foreach (Tween t in s_tweens.ToArray())
                if (t.active) t.Advance(scaledDt);
            s_tweens.RemoveAll(t => !t.active);
        }

        public static Sequence Sequence() { return new Sequence(); }

        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            return Tweener.Make(null, getter, setter, endValue, duration, (a, b, f) => a + (b - a) * f);
        }

        public static Tweener To(DOGetter<int> getter, DOSetter<int> setter, int endValue, float duration)
        {
            return Tweener.Make(null, getter, setter, endValue, duration, (a, b, f) => (int)Math.Round(a + (b - a) * f));
        }

        /// <summary>Kills the playing tweens (not those nested in a sequence) of the target; answers how many.</summary>
        public static int Kill(object target, bool complete = false)
        {
            int count = 0;
            foreach (Tween t in s_tweens.ToArray())
            {
                if (!t.active || !ReferenceEquals(t.target, target)) continue;
                t.Kill(complete);
                count++;
            }
            return count;
        }
    }
}
