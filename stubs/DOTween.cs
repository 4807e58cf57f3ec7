// A small working replacement of DOTween (DG.Tweening): tweens and sequences moved on the engine's
// frames in game time, with only the members that src/ calls.
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public enum Ease
    {
        Linear,
        OutQuad,
        OutBack
    }

    public enum LoopType
    {
        Restart,
        Yoyo
    }

    public static class DOTween
    {
        internal static List<Tween> active = new List<Tween>();

        public static Sequence Sequence() => new Sequence();

        internal static void Step(float deltaTime)
        {
            foreach (Tween t in active.ToArray())
            {
                t.Step(deltaTime);
            }
        }
    }

    public class Tween
    {
        internal float duration, delay, elapsed;
        internal Ease ease = Ease.OutQuad;
        private int loops = 1;
        private LoopType loopType;
        private TweenCallback onComplete;
        private Func<Action<float>> setup;
        internal Action<float> apply;

        // setup reads the start value from the target when the tween starts and gives back the
        // setter of the eased progress, 0 to 1.
        internal Tween(float duration, Func<Action<float>> setup)
        {
            this.duration = duration;
            this.setup = setup;
            DOTween.active.Add(this);
        }

        public Tween SetDelay(float delay)
        {
            this.delay = delay;
            return this;
        }

        public Tween SetEase(Ease ease)
        {
            this.ease = ease;
            return this;
        }

        public Tween SetLoops(int loops, LoopType loopType)
        {
            this.loops = loops;
            this.loopType = loopType;
            return this;
        }

        public Tween OnComplete(TweenCallback action)
        {
            onComplete = action;
            return this;
        }

        public void Kill()
        {
            DOTween.active.Remove(this);
        }

        internal void Step(float deltaTime)
        {
            elapsed += deltaTime;
            float time = elapsed - delay;
            if (time < 0)
            {
                return;
            }

            bool done = loops > 0 && time >= duration * loops;
            int loop = duration > 0 ? (int)(time / duration) : 0;
            float f = done ? 1 : time / duration - loop;
            Goto(Eased(ease, loopType == LoopType.Yoyo && loop % 2 == 1 ? 1 - f : f));
            if (done)
            {
                Kill();
                onComplete?.Invoke();
            }
        }

        internal virtual void Goto(float t)
        {
            apply = apply ?? setup();
            apply(t);
        }

        internal static float Eased(Ease ease, float t)
        {
            float u = t - 1;
            return ease == Ease.Linear ? t : ease == Ease.OutBack ? 1 + 2.70158f * u * u * u + 1.70158f * u * u : t * (2 - t);
        }
    }

    public class Sequence : Tween
    {
        private List<(Tween tween, float at)> items = new List<(Tween, float)>();
        private float lastAt;

        internal Sequence() : base(0, null)
        {
            ease = Ease.Linear;
        }

        public Sequence Append(Tween t)
        {
            lastAt = duration;
            return Join(t);
        }

        public Sequence Join(Tween t)
        {
            DOTween.active.Remove(t);
            items.Add((t, lastAt));
            duration = Math.Max(duration, lastAt + t.delay + t.duration);
            return this;
        }

        // A tween of the sequence starts when the sequence's time reaches it, and stays where it
        // ended until the sequence goes back over it.
        internal override void Goto(float t)
        {
            foreach ((Tween tween, float at) in items)
            {
                float local = t * duration - at - tween.delay;
                if (local >= 0 || tween.apply != null)
                {
                    float f = tween.duration > 0 ? Math.Clamp(local / tween.duration, 0, 1) : 1;
                    tween.Goto(Eased(tween.ease, f));
                }
            }
        }
    }

    public static class ShortcutExtensions
    {
        private static Tween To(Func<float> get, Action<float> set, float end, float duration)
        {
            return new Tween(duration, () =>
            {
                float start = get();
                return t => set(start + (end - start) * t);
            });
        }

        private static Tween To(Func<Vector3> get, Action<Vector3> set, Vector3 end, float duration)
        {
            return new Tween(duration, () =>
            {
                Vector3 start = get();
                return t => set(start + (end - start) * t);
            });
        }

        // A punch shakes around the start value, fading out, and ends back on it.
        private static Tween Punch(Func<Vector3> get, Action<Vector3> set, Vector3 punch, float duration, int vibrato)
        {
            return new Tween(duration, () =>
            {
                Vector3 start = get();
                return t => set(start + punch * (float)(Math.Sin(t * vibrato * Math.PI) * (1 - t)));
            });
        }

        /// <summary>
        /// snapping is ignored here, as in DOMoveY and DOLocalMove. DOTween instead rounds the
        /// tweened values to whole numbers when snapping is true.
        /// </summary>
        public static Tween DOMoveX(this Transform target, float endValue, float duration, bool snapping)
        {
            return To(() => target.position.x, x => target.position = new Vector3(x, target.position.y, target.position.z), endValue, duration);
        }

        public static Tween DOMoveY(this Transform target, float endValue, float duration, bool snapping)
        {
            return To(() => target.position.y, y => target.position = new Vector3(target.position.x, y, target.position.z), endValue, duration);
        }

        public static Tween DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping)
        {
            return To(() => target.localPosition, v => target.localPosition = v, endValue, duration);
        }

        public static Tween DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return To(() => target.localScale, v => target.localScale = v, endValue, duration);
        }

        public static Tween DOScale(this Transform target, float endValue, float duration)
        {
            return target.DOScale(new Vector3(endValue, endValue, endValue), duration);
        }

        public static Tween DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato)
        {
            return Punch(() => target.localScale, v => target.localScale = v, punch, duration, vibrato);
        }

        public static Tween DOPunchRotation(this Transform target, Vector3 punch, float duration, int vibrato)
        {
            return Punch(() => target.localEulerAngles, v => target.localEulerAngles = v, punch, duration, vibrato);
        }

        public static Tween DOFillAmount(this Image target, float endValue, float duration)
        {
            return To(() => target.fillAmount, f => target.fillAmount = f, endValue, duration);
        }

        public static Tween DOFade(this TextMeshProUGUI target, float endValue, float duration)
        {
            return To(() => target.color.a, a => target.color.a = a, endValue, duration);
        }

        public static Tween DOColor(this TextMeshProUGUI target, Color endValue, float duration)
        {
            return new Tween(duration, () =>
            {
                Color s = target.color;
                return t => target.color = new Color(s.r + (endValue.r - s.r) * t, s.g + (endValue.g - s.g) * t,
                    s.b + (endValue.b - s.b) * t, s.a + (endValue.a - s.a) * t);
            });
        }

        public static Tween DOFloat(this Material target, float endValue, string property, float duration)
        {
            return To(() => target.GetFloat(property), f => target.SetFloat(property, f), endValue, duration);
        }
    }
}
