// Stand-in for the tween library (DG.Tweening), written for this project from its callers:
// DOTween.To(getter, setter, endValue, duration).SetUpdate(true) moves a float over the frames.
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);

    public class Tweener
    {
        internal DOSetter<float> setter;
        internal float startValue;
        internal float endValue;
        internal float duration;
        internal float elapsed;
        internal bool isIndependentUpdate;

        /// <summary>
        /// True makes the tween run on unscaled time, so it still moves while Time.timeScale is 0.
        /// </summary>
        public Tweener SetUpdate(bool isIndependentUpdate)
        {
            this.isIndependentUpdate = isIndependentUpdate;
            return this;
        }

        /// <summary>
        /// Moves one step; returns true once the end value is reached.
        /// </summary>
        internal bool Step()
        {
            elapsed += isIndependentUpdate ? Time.unscaledDeltaTime : Time.deltaTime;
            float t = duration <= 0 ? 1 : Mathf.Clamp01(elapsed / duration);
            setter(startValue + (endValue - startValue) * t);
            return t >= 1;
        }
    }

    public static class DOTween
    {
        static DOTweenComponent runner;

        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            if (runner == null)
            {
                GameObject go = new GameObject("[DOTween]");
                Object.DontDestroyOnLoad(go);
                runner = go.AddComponent<DOTweenComponent>();
            }
            Tweener tween = new Tweener { setter = setter, startValue = getter(), endValue = endValue, duration = duration };
            runner.tweens.Add(tween);
            return tween;
        }
    }

    /// <summary>
    /// Hidden behaviour whose Update moves every running tween one step a frame.
    /// </summary>
    public class DOTweenComponent : MonoBehaviour
    {
        internal readonly List<Tweener> tweens = new List<Tweener>();

        void Update()
        {
            tweens.RemoveAll(tween => tween.Step());
        }
    }
}
