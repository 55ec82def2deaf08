// Stand-in for DOTween (DG.Tweening), which no registry here serves: the tweens and extension
// methods the game's scripts call. Tweens advance with the engine's frames from a hidden
// MonoBehaviour, take their start value on their first update after the delay, ease as named,
// loop as asked and land on their end value. A tween whose target is gone is dropped silently.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public enum Ease { Unset, Linear, InOutQuart, InQuint }

    public enum LoopType { Restart, Yoyo }

    public delegate void TweenCallback();

    public class Tween
    {
        internal UnityEngine.Object target;
        internal float duration, delay;
        internal int loops = 1;
        internal LoopType loopType;
        internal Ease ease;
        internal TweenCallback onComplete;
    }

    public class Tweener : Tween
    {
        internal Func<Vector3> getter;
        internal Action<Vector3> setter;
        internal Vector3 start, end;
        internal Func<Vector3, float, Vector3> shape;
        bool started;
        float elapsed;

        internal Tweener(UnityEngine.Object target, Func<Vector3> getter, Action<Vector3> setter, Vector3 end, float duration)
        {
            this.target = target;
            this.getter = getter;
            this.setter = setter;
            this.end = end;
            this.duration = duration;
            DOTweenComponent.Driver.tweens.Add(this);
        }

        public Tweener SetDelay(float delay) { this.delay = delay; return this; }
        public Tweener SetEase(Ease ease) { this.ease = ease; return this; }
        public Tweener SetLoops(int loops, LoopType loopType = LoopType.Restart) { this.loops = loops; this.loopType = loopType; return this; }
        public Tweener OnComplete(TweenCallback action) { onComplete = action; return this; }

        /// <summary>Moves the tween on by dt; false once it has ended or its target is gone.</summary>
        internal bool Advance(float dt)
        {
            if (!target) return false;
            if (delay > 0)
            {
                delay -= dt;
                if (delay > 0) return true;
                dt = -delay;
            }
            if (!started)
            {
                started = true;
                start = getter();
            }
            elapsed += dt;
            int done = duration > 0 ? (int)(elapsed / duration) : int.MaxValue;
            if (loops >= 0 && done >= loops)
            {
                setter(Value(loopType == LoopType.Yoyo && loops % 2 == 0 ? 0 : 1));
                onComplete?.Invoke();
                return false;
            }
            float t = (elapsed - done * duration) / duration;
            setter(Value(loopType == LoopType.Yoyo && done % 2 == 1 ? 1 - t : t));
            return true;
        }

        Vector3 Value(float t) => shape != null ? shape(start, t) : Vector3.LerpUnclamped(start, end, Eased(t));

        float Eased(float t)
        {
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.InOutQuart: return t < 0.5f ? 8 * t * t * t * t : 1 - (float)Math.Pow(-2 * t + 2, 4) / 2;
                case Ease.InQuint: return t * t * t * t * t;
                default: return 1 - (1 - t) * (1 - t);
            }
        }
    }

    /// <summary>The hidden object that drives all tweens each frame.</summary>
    public class DOTweenComponent : MonoBehaviour
    {
        static DOTweenComponent driver;
        internal readonly List<Tweener> tweens = new List<Tweener>();

        internal static DOTweenComponent Driver
        {
            get
            {
                if (!driver)
                {
                    var go = new GameObject("[DOTween]") { hidden = true };
                    driver = go.AddComponent<DOTweenComponent>();
                }
                return driver;
            }
        }

        void Update()
        {
            foreach (var tween in tweens.ToList())
            {
                bool alive = false;
                try
                {
                    alive = tween.Advance(Time.deltaTime);
                }
                catch (Exception e) when (!tween.target)
                {
                }
                catch (Exception e)
                {
                    UnityEngine.Debug.LogException(e);
                }
                if (!alive) tweens.Remove(tween);
            }
        }
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOLocalMove(this Transform t, Vector3 endValue, float duration) =>
            new Tweener(t, () => t.localPosition, v => t.localPosition = v, endValue, duration);

        public static Tweener DOLocalMoveX(this Transform t, float endValue, float duration) =>
            new Tweener(t, () => new Vector3(t.localPosition.x, 0), v => t.localPosition = new Vector3(v.x, t.localPosition.y, t.localPosition.z), new Vector3(endValue, 0), duration);

        public static Tweener DOLocalMoveY(this Transform t, float endValue, float duration) =>
            new Tweener(t, () => new Vector3(t.localPosition.y, 0), v => t.localPosition = new Vector3(t.localPosition.x, v.x, t.localPosition.z), new Vector3(endValue, 0), duration);

        public static Tweener DOScale(this Transform t, Vector3 endValue, float duration) =>
            new Tweener(t, () => t.localScale, v => t.localScale = v, endValue, duration);

        public static Tweener DOScale(this Transform t, float endValue, float duration) =>
            t.DOScale(new Vector3(endValue, endValue, endValue), duration);

        /// <summary>Shakes the scale around its start value, fading out when asked, and ends on it.</summary>
        public static Tweener DOShakeScale(this Transform t, float duration, float strength = 1, int vibrato = 10, float randomness = 90, bool fadeOut = true)
        {
            var tween = new Tweener(t, () => t.localScale, v => t.localScale = v, t.localScale, duration);
            // randomness is ignored here. This shake adds one fixed sine equally to all three
            // axes, whereas DOTween shakes the axes randomly.
            tween.shape = (start, k) => k >= 1 ? start : start + Vector3.one * (strength * (float)Math.Sin(k * vibrato * Math.PI) * (fadeOut ? 1 - k : 1));
            return tween;
        }

        public static Tweener DORotate(this Transform t, Vector3 endValue, float duration) =>
            new Tweener(t, () => t.localEulerAngles, v => t.localEulerAngles = v, endValue, duration);

        public static Tweener DOFade(this Image image, float endValue, float duration) =>
            new Tweener(image, () => new Vector3(image.color.a, 0), v => image.color = new Color(image.color.r, image.color.g, image.color.b, v.x), new Vector3(endValue, 0), duration);

        public static Tweener DOValue(this Slider slider, float endValue, float duration) =>
            new Tweener(slider, () => new Vector3(slider.value, 0), v => slider.value = v.x, new Vector3(endValue, 0), duration);

        public static Tweener DOAnchorPosX(this RectTransform t, float endValue, float duration) =>
            new Tweener(t, () => new Vector3(t.anchoredPosition.x, 0), v => t.anchoredPosition = new Vector2(v.x, t.anchoredPosition.y), new Vector3(endValue, 0), duration);
    }
}
