// Stand-in for the DOTween library: tweens advanced every frame by a hidden engine object, as DOTween does.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T value);

    public class Tween
    {
        internal float duration, elapsed;
        internal Action<float> apply;
        internal TweenCallback onComplete;
        public bool active { get; internal set; } = true;

        public void Kill(bool complete = false)
        {
            if (!active) return;
            if (complete) apply(1f);
            active = false;
            if (complete && onComplete != null) onComplete();
        }

        internal void Step(float dt)
        {
            elapsed += dt;
            apply(duration > 0 ? Mathf.Clamp01(elapsed / duration) : 1f);
            if (elapsed >= duration) Kill(true);
        }
    }

    public class Tweener : Tween
    {
    }

    public static class TweenExtensions
    {
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onComplete = action;
            return t;
        }
    }

    public static class DOTween
    {
        internal static readonly List<Tween> s_Tweens = new List<Tween>();
        static Updater s_Updater;

        class Updater : MonoBehaviour
        {
            void Update()
            {
                foreach (var t in s_Tweens.ToArray())
                    if (t.active) t.Step(Time.deltaTime);
                s_Tweens.RemoveAll(t => !t.active);
            }
        }

        internal static T Add<T>(T t) where T : Tween
        {
            if (!s_Updater)
            {
                s_Tweens.Clear();
                var go = new GameObject("[DOTween]");
                UnityEngine.Object.DontDestroyOnLoad(go);
                s_Updater = go.AddComponent<Updater>();
            }
            s_Tweens.Add(t);
            return t;
        }

        // Tweens a float from its current value to endValue over duration seconds (linear).
        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            float from = getter();
            // This stub always eases linearly; DOTween eases with OutQuad unless told otherwise.
            return Add(new Tweener { duration = duration, apply = k => setter(from + (endValue - from) * k) });
        }
    }

    public static class ShortcutExtensions
    {
        // Shakes the local position by up to strength on each axis, a new offset every frame (vibrato seeds the offsets), back to the start at the end.
        public static Tweener DOShakePosition(this Transform target, float duration, Vector3 strength, int vibrato, float randomness, bool snapping, bool fadeOut)
        {
            // randomness is ignored here; in DOTween it limits how far each shake's direction may
            // turn.
            Vector3 start = target.localPosition;
            var rnd = new System.Random(vibrato);
            return DOTween.Add(new Tweener
            {
                duration = duration,
                apply = k =>
                {
                    if (!target) return;
                    if (k >= 1f)
                    {
                        target.localPosition = start;
                        return;
                    }
                    Vector3 s = fadeOut ? strength * (1f - k) : strength;
                    var d = new Vector3((float)(rnd.NextDouble() * 2 - 1) * s.x, (float)(rnd.NextDouble() * 2 - 1) * s.y, (float)(rnd.NextDouble() * 2 - 1) * s.z);
                    if (snapping) d = new Vector3(Mathf.Round(d.x), Mathf.Round(d.y), Mathf.Round(d.z));
                    target.localPosition = start + d;
                }
            });
        }
    }
}
