// Stand-in for the DOTween library (DG.Tweening, DG.Tweening.Core, DG.Tweening.Plugins.Options):
// tweens that really move their values over scaled time, loop as asked and fire OnComplete.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DG.Tweening.Plugins.Options
{
    public struct FloatOptions { }
    public struct VectorOptions { }
    public struct ColorOptions { }
    public struct QuaternionOptions { }
}

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T value);

    public class TweenerCore<T1, T2, TPlugOptions> : Tweener
    {
        internal TweenerCore(object target, Func<T2> get, Action<T2> set, T2 end, float duration, Func<T2, T2, float, T2> lerp, Func<T2, T2, T2> add)
            : base(target, duration)
        {
            T2 start = default, change = default;
            bool relative = false;
            begin = () => { start = get(); change = relative ? end : Differences.Of(start, end); };
            makeRelative = () => relative = true;
            apply = t => set(add(start, lerp(default, change, t)));
            nextLoop = incremental => { if (incremental) start = add(start, change); };
        }
    }

    static class Differences
    {
        public static T Of<T>(T a, T b)
        {
            object r = (a, b) switch
            {
                (float x, float y) => y - x,
                (Vector3 x, Vector3 y) => y - x,
                (Vector2 x, Vector2 y) => y - x,
                (Color x, Color y) => new Color(y.r - x.r, y.g - x.g, y.b - x.b, y.a - x.a),
                _ => throw new NotSupportedException(typeof(T).Name),
            };
            return (T)r;
        }
    }
}

namespace DG.Tweening
{
    using DG.Tweening.Core;
    using DG.Tweening.Plugins.Options;

    public enum LoopType { Restart, Yoyo, Incremental }
    public enum RotateMode { Fast, FastBeyond360, WorldAxisAdd, LocalAxisAdd }

    public class Tween
    {
        internal object target;
        internal float duration, elapsed, delay;
        internal int loops = 1, loopsDone;
        internal LoopType loopType;
        internal bool started, killed;
        internal Action begin, makeRelative;
        internal Action<float> apply;
        internal Action<bool> nextLoop;
        internal TweenCallback onComplete;
        public bool active => !killed;
        internal Tween(object target, float duration) { this.target = target; this.duration = duration; DOTween.tweens.Add(this); }
        public void Kill(bool complete = false) { if (complete && !killed) { apply?.Invoke(1); onComplete?.Invoke(); } killed = true; }
        public bool IsActive() => !killed;
        public bool IsPlaying() => !killed;

        internal void Step(float dt)
        {
            if (target is UnityEngine.Object o && o == null) { killed = true; return; }
            if (!started) { if ((delay -= dt) > 0) return; started = true; begin(); }
            elapsed += dt;
            while (!killed)
            {
                float t = duration <= 0 ? 1 : Mathf.Clamp01(elapsed / duration);
                apply(loopType == LoopType.Yoyo && loopsDone % 2 == 1 ? 1 - t : t);
                if (t < 1) return;
                loopsDone++;
                if (loops >= 0 && loopsDone >= loops) { killed = true; onComplete?.Invoke(); return; }
                elapsed -= duration <= 0 ? elapsed : duration;
                nextLoop(loopType == LoopType.Incremental);
                if (duration <= 0) return;
            }
        }
    }

    public class Tweener : Tween { internal Tweener(object target, float duration) : base(target, duration) { } }
    public delegate void TweenCallback();

    public static class TweenSettingsExtensions
    {
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
        public static T SetRelative<T>(this T t, bool relative = true) where T : Tween { if (relative) t.makeRelative?.Invoke(); return t; }
        public static T SetDelay<T>(this T t, float delay) where T : Tween { t.delay = delay; return t; }
        public static T SetLoops<T>(this T t, int loops, LoopType loopType = LoopType.Restart) where T : Tween { t.loops = loops; t.loopType = loopType; return t; }
    }

    public static class DOTween
    {
        internal static readonly List<Tween> tweens = new List<Tween>();
        /// <summary>
        /// Does nothing in this stub, whereas DOTween preallocates tween capacity.
        /// </summary>
        public static void SetTweensCapacity(int tweeners, int sequences) { }
        /// <summary>
        /// Returns nothing and has no complete option, unlike DOTween's KillAll, which returns how
        /// many tweens it killed.
        /// </summary>
        public static void KillAll() { foreach (var t in tweens) t.killed = true; tweens.Clear(); }

        /// <summary>Moves every live tween by the frame's scaled time.</summary>
        public static void Step(float dt)
        {
            // In this stub, tweens move only when this Step is called, whereas DOTween updates its
            // tweens by itself each frame.
            foreach (var t in tweens.ToArray()) if (!t.killed) t.Step(dt);
            tweens.RemoveAll(t => t.killed);
        }

        internal static TweenerCore<T, T, O> Make<T, O>(object target, Func<T> get, Action<T> set, T end, float duration, Func<T, T, float, T> lerp, Func<T, T, T> add)
            => new TweenerCore<T, T, O>(target, get, set, end, duration, lerp, add);

        public static TweenerCore<float, float, FloatOptions> To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
            => Make<float, FloatOptions>(null, () => getter(), v => setter(v), endValue, duration, (a, b, t) => a + (b - a) * t, (a, b) => a + b);
        internal static TweenerCore<Vector3, Vector3, VectorOptions> V3(object target, Func<Vector3> get, Action<Vector3> set, Vector3 end, float duration)
            => Make<Vector3, VectorOptions>(target, get, set, end, duration, (a, b, t) => a + (b - a) * t, (a, b) => a + b);
        internal static TweenerCore<Color, Color, ColorOptions> C(object target, Func<Color> get, Action<Color> set, Color end, float duration)
            => Make<Color, ColorOptions>(target, get, set, end, duration, (a, b, t) => new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t),
                (a, b) => new Color(a.r + b.r, a.g + b.g, a.b + b.b, a.a + b.a));
        internal static TweenerCore<float, float, FloatOptions> F(object target, Func<float> get, Action<float> set, float end, float duration)
        {
            var t = To(() => get(), v => set(v), end, duration);
            t.target = target;
            return t;
        }

        /// <summary>Shakes around the value at start, back to it at the end.</summary>
        internal static Tweener Shake(object target, Func<Vector3> get, Action<Vector3> set, float duration, Vector3 strength)
        {
            var t = new Tweener(target, duration);
            Vector3 origin = default;
            t.begin = () => origin = get();
            t.apply = k => set(k >= 1 ? origin : origin + Vector3.Scale(strength, new Vector3(UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(-1f, 1f))) * (1 - k));
            t.nextLoop = i => { };
            return t;
        }
    }

    public static class ShortcutExtensions
    {
        public static TweenerCore<Color, Color, ColorOptions> DOColor(this Camera c, Color end, float d) => DOTween.C(c, () => c.backgroundColor, v => c.backgroundColor = v, end, d);
        public static TweenerCore<Color, Color, ColorOptions> DOColor(this SpriteRenderer r, Color end, float d) => DOTween.C(r, () => r.color, v => r.color = v, end, d);
        public static TweenerCore<Color, Color, ColorOptions> DOColor(this Light l, Color end, float d) => DOTween.C(l, () => l.color, v => l.color = v, end, d);
        public static TweenerCore<float, float, FloatOptions> DOIntensity(this Light l, float end, float d) => DOTween.F(l, () => l.intensity, v => l.intensity = v, end, d);
        public static TweenerCore<float, float, FloatOptions> DOFade(this AudioSource s, float end, float d) => DOTween.F(s, () => s.volume, v => s.volume = v, end, d);

        /// <summary>
        /// The snapping argument is ignored here.
        /// </summary>
        public static TweenerCore<Vector3, Vector3, VectorOptions> DOMove(this Transform t, Vector3 end, float d, bool snapping = false) => DOTween.V3(t, () => t.position, v => t.position = v, end, d);
        public static TweenerCore<float, float, FloatOptions> DOMoveY(this Transform t, float end, float d) => DOTween.F(t, () => t.position.y, v => t.position = new Vector3(t.position.x, v, t.position.z), end, d);
        public static TweenerCore<float, float, FloatOptions> DOLocalMoveX(this Transform t, float end, float d) => DOTween.F(t, () => t.localPosition.x, v => t.localPosition = new Vector3(v, t.localPosition.y, t.localPosition.z), end, d);
        public static TweenerCore<float, float, FloatOptions> DOLocalMoveY(this Transform t, float end, float d) => DOTween.F(t, () => t.localPosition.y, v => t.localPosition = new Vector3(t.localPosition.x, v, t.localPosition.z), end, d);
        public static TweenerCore<Vector3, Vector3, VectorOptions> DOScale(this Transform t, Vector3 end, float d) => DOTween.V3(t, () => t.localScale, v => t.localScale = v, end, d);
        public static TweenerCore<Vector3, Vector3, VectorOptions> DOScale(this Transform t, float end, float d) => t.DOScale(new Vector3(end, end, end), d);
        /// <summary>Rotates through Euler angles; FastBeyond360 goes the whole way, Fast the short way.</summary>
        public static TweenerCore<Vector3, Vector3, VectorOptions> DORotate(this Transform t, Vector3 end, float d, RotateMode mode = RotateMode.Fast)
        {
            Vector3 euler = t.eulerAngles;
            if (mode == RotateMode.Fast)
            {
                var now = t.eulerAngles;
                end = new Vector3(now.x + Short(end.x - now.x), now.y + Short(end.y - now.y), now.z + Short(end.z - now.z));
            }
            return DOTween.V3(t, () => euler = t.eulerAngles, v => { euler = v; t.rotation = Quaternion.Euler(v); }, end, d);
        }
        static float Short(float a) { a %= 360; if (a > 180) a -= 360; if (a < -180) a += 360; return a; }
        /// <summary>
        /// The stub ignores vibrato, randomness, snapping and fadeOut. It picks a fresh random
        /// offset on each step and shrinks it linearly to zero.
        /// </summary>
        public static Tweener DOShakePosition(this Transform t, float d, Vector3 strength, int vibrato = 10, float randomness = 90, bool snapping = false, bool fadeOut = true)
            => DOTween.Shake(t, () => t.localPosition, v => t.localPosition = v, d, strength);
        public static Tweener DOShakePosition(this Transform t, float d, float strength = 1, int vibrato = 10, float randomness = 90, bool snapping = false, bool fadeOut = true)
            => t.DOShakePosition(d, new Vector3(strength, strength, 0), vibrato, randomness, snapping, fadeOut);
        /// <summary>
        /// Ignores vibrato, randomness and fadeOut.
        /// </summary>
        public static Tweener DOShakeScale(this Transform t, float d, float strength = 1, int vibrato = 10, float randomness = 90, bool fadeOut = true)
            => DOTween.Shake(t, () => t.localScale, v => t.localScale = v, d, new Vector3(strength, strength, strength) * 0.1f);
        public static Tweener DOShakeRotation(this Transform t, float d, Vector3 strength, int vibrato = 10, float randomness = 90, bool fadeOut = true)
            => DOTween.Shake(t, () => t.localEulerAngles, v => t.localEulerAngles = v, d, strength);

        public static TweenerCore<Color, Color, ColorOptions> DOColor(this UnityEngine.UI.Graphic g, Color end, float d) => DOTween.C(g, () => g.color, v => g.color = v, end, d);
        public static TweenerCore<float, float, FloatOptions> DOAnchorPosX(this RectTransform t, float end, float d, bool snapping = false) => DOTween.F(t, () => t.anchoredPosition.x, v => t.anchoredPosition = new Vector2(v, t.anchoredPosition.y), end, d);
    }
}
