// Small working replacement for DigitalRuby.Tween: float tweens by key, eased over time from a hidden
// behaviour's Update, so they go with their scene. Only what the scripts call.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DigitalRuby.Tween
{
    public enum TweenStopBehavior
    {
        DoNotModify,
    }

    public interface ITween<T>
    {
        T CurrentValue { get; }
        float CurrentProgress { get; }
    }

    public static class TweenScaleFunctions
    {
        public static readonly Func<float, float> CubicEaseInOut = t => t < 0.5f ? 4 * t * t * t : 1 - (float)Math.Pow(2 - 2 * t, 3) / 2;
        public static readonly Func<float, float> SineEaseInOut = t => (1 - (float)Math.Cos(Math.PI * t)) / 2;
    }

    public class FloatTween : ITween<float>
    {
        internal string m_key;
        internal float m_start;
        internal float m_end;
        internal float m_duration;
        internal Func<float, float> m_scale;
        internal Action<ITween<float>> m_progress;
        internal Action<ITween<float>> m_completion;
        float m_elapsed;

        public float CurrentProgress { get; private set; }
        public float CurrentValue => m_start + (m_end - m_start) * CurrentProgress;

        /// <summary>
        /// Stops without calling anything and without touching what the tween moved.
        /// </summary>
        public void Stop(TweenStopBehavior stopBehavior) => TweenFactory.s_runner?.m_tweens.Remove(this);

        /// <summary>
        /// Returns true once the tween has ended: progress is called a last time, then completion.
        /// </summary>
        internal bool Advance(float deltaTime)
        {
            m_elapsed += deltaTime;
            float time = m_duration > 0 ? Mathf.Clamp(m_elapsed / m_duration, 0, 1) : 1;
            CurrentProgress = m_scale(time);
            m_progress?.Invoke(this);
            if (time < 1) return false;
            m_completion?.Invoke(this);
            return true;
        }
    }

    public static class TweenFactory
    {
        internal static TweenRunner s_runner;

        /// <summary>
        /// A running tween with the same key is stopped without completing.
        /// </summary>
        public static FloatTween Tween(string key, float start, float end, float duration, Func<float, float> scaleFunc, Action<ITween<float>> progress, Action<ITween<float>> completion)
        {
            if (s_runner == null) s_runner = new GameObject("TweenFactory", typeof(TweenRunner)).GetComponent<TweenRunner>();
            s_runner.m_tweens.RemoveAll(t => t.m_key == key);
            FloatTween tween = new FloatTween { m_key = key, m_start = start, m_end = end, m_duration = duration, m_scale = scaleFunc, m_progress = progress, m_completion = completion };
            s_runner.m_tweens.Add(tween);
            return tween;
        }
    }

    internal class TweenRunner : MonoBehaviour
    {
        internal readonly List<FloatTween> m_tweens = new List<FloatTween>();

        void Update()
        {
            foreach (FloatTween tween in m_tweens.ToArray())
            {
                if (m_tweens.Contains(tween) && tween.Advance(Time.deltaTime)) m_tweens.Remove(tween);
            }
        }
    }
}
