// Stand-in for DOTween's settings, control and shortcut extension methods (DG.Tweening).
using System;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static partial class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            if (t != null) t.ease = ease;
            return t;
        }

        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            if (t != null) t.delay = delay;
            return t;
        }

        /// <summary>-1 loops forever; 0 counts as 1.</summary>
        public static T SetLoops<T>(this T t, int loops, LoopType loopType = LoopType.Restart) where T : Tween
        {
            if (t == null) return t;
            t.loops = loops < -1 ? -1 : loops == 0 ? 1 : loops;
            t.loopType = loopType;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t != null) t.onComplete = action;
            return t;
        }

        /// <summary>Places the tween at the end of the sequence (its own delay becomes a gap before it).</summary>
        public static Sequence Append(this Sequence s, Tween t)
        {
            if (s != null && t != null) s.Insert(t, s.duration);
            return s;
        }

        public static Sequence AppendInterval(this Sequence s, float interval)
        {
            if (s != null) s.duration += interval;
            return s;
        }
    }

    public static partial class TweenExtensions
    {
        /// <summary>Stops the tween (safe on null or finished ones); with complete, jumps to its end and calls OnComplete first.</summary>
        public static void Kill(this Tween t, bool complete = false)
        {
            if (t != null) t.Kill(complete);
        }

        /// <summary>Tweens play as soon as they are made and nothing pauses them, so this only hands the tween back.</summary>
        public static T Play<T>(this T t) where T : Tween { return t; }

        /// <summary>A yield instruction that waits until the tween completes or is killed.</summary>
        public static CustomYieldInstruction WaitForCompletion(this Tween t) { return new WaitForCompletionYield(t); }

        sealed class WaitForCompletionYield : CustomYieldInstruction
        {
            readonly Tween m_tween;
            public WaitForCompletionYield(Tween t) { m_tween = t; }
            public override bool keepWaiting { get { return m_tween != null && m_tween.active && !m_tween.isComplete; } }
        }
    }

    public static partial class ShortcutExtensions
    {
        static float Lerp(float a, float b, float f) { return a + (b - a) * f; }

        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration)
        {
            return Tweener.Make(target, () => target.position, v => target.position = v, endValue, duration, Vector3.LerpUnclamped);
        }

        public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration)
        {
            return Tweener.Make(target, () => target.localPosition.x, x => { Vector3 p = target.localPosition; p.x = x; target.localPosition = p; }, endValue, duration, Lerp);
        }

        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration)
        {
            return Tweener.Make(target, () => target.localPosition.y, y => { Vector3 p = target.localPosition; p.y = y; target.localPosition = p; }, endValue, duration, Lerp);
        }

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return Tweener.Make(target, () => target.localScale, v => target.localScale = v, endValue, duration, Vector3.LerpUnclamped);
        }

        public static Tweener DOScale(this Transform target, float endValue, float duration)
        {
            return target.DOScale(new Vector3(endValue, endValue, endValue), duration);
        }

        /// <summary>Kills the tweens whose target is this component; answers how many.</summary>
        public static int DOKill(this Component target, bool complete = false)
        {
            return DOTween.Kill(target, complete);
        }

        internal static Tweener DOAlpha(object target, DOGetter<Color> getter, DOSetter<Color> setter, float endValue, float duration)
        {
            return Tweener.Make(target, () => getter().a, a => { Color c = getter(); c.a = a; setter(c); }, endValue, duration, Lerp);
        }
    }

    public static partial class ShortcutExtensions43
    {
        public static Tweener DOFade(this SpriteRenderer target, float endValue, float duration)
        {
            return ShortcutExtensions.DOAlpha(target, () => target.color, c => target.color = c, endValue, duration);
        }
    }

    public static partial class ShortcutExtensions46
    {
        static float Lerp(float a, float b, float f) { return a + (b - a) * f; }

        public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration)
        {
            return Tweener.Make(target, () => target.anchoredPosition, v => target.anchoredPosition = v, endValue, duration, Vector2.LerpUnclamped);
        }

        public static Tweener DOAnchorPosX(this RectTransform target, float endValue, float duration)
        {
            return Tweener.Make(target, () => target.anchoredPosition.x, x => { Vector2 p = target.anchoredPosition; p.x = x; target.anchoredPosition = p; }, endValue, duration, Lerp);
        }

        public static Tweener DOAnchorPosY(this RectTransform target, float endValue, float duration)
        {
            return Tweener.Make(target, () => target.anchoredPosition.y, y => { Vector2 p = target.anchoredPosition; p.y = y; target.anchoredPosition = p; }, endValue, duration, Lerp);
        }

        public static Tweener DOSizeDelta(this RectTransform target, Vector2 endValue, float duration)
        {
            return Tweener.Make(target, () => target.sizeDelta, v => target.sizeDelta = v, endValue, duration, Vector2.LerpUnclamped);
        }

        public static Tweener DOFade(this Graphic target, float endValue, float duration)
        {
            return ShortcutExtensions.DOAlpha(target, () => target.color, c => target.color = c, endValue, duration);
        }

        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
        {
            return Tweener.Make(target, () => target.alpha, a => target.alpha = a, endValue, duration, Lerp);
        }

        public static Tweener DOHorizontalNormalizedPos(this ScrollRect target, float endValue, float duration, bool snapping = false)
        {
            return Tweener.Make(target, () => target.horizontalNormalizedPosition, v => target.horizontalNormalizedPosition = snapping ? (float)Math.Round(v) : v, endValue, duration, Lerp);
        }

        public static Tweener DOVerticalNormalizedPos(this ScrollRect target, float endValue, float duration, bool snapping = false)
        {
            return Tweener.Make(target, () => target.verticalNormalizedPosition, v => target.verticalNormalizedPosition = snapping ? (float)Math.Round(v) : v, endValue, duration, Lerp);
        }

        /// <summary>Types endValue over the old text: the first (eased share) characters are the new text's, the rest what is left of the old one,
        /// shrinking so that the old text is gone when the tween ends. Rich text tags and scrambling are not handled (no caller's text has tags).</summary>
        public static Tweener DOText(this Text target, string endValue, float duration, bool richTextEnabled = true, ScrambleMode scrambleMode = ScrambleMode.None, string scrambleChars = null)
        {
            return Tweener.Make(target, () => target.text ?? "", s => target.text = s, endValue ?? "", duration, TypeText);
        }

        static string TypeText(string start, string end, float f)
        {
            int len = Math.Max(0, Math.Min(end.Length, (int)Math.Round(end.Length * f)));
            StringBuilder sb = new StringBuilder(end, 0, len, start.Length + end.Length);
            if (len < end.Length && len < start.Length)
            {
                int keep = start.Length > end.Length ? start.Length - (int)(start.Length * ((float)len / end.Length)) : start.Length - len;
                sb.Append(start, len, Math.Min(keep, start.Length - len));
            }
            return sb.ToString();
        }
    }
}
