// Stand-in for DOTween (DG.Tweening), a small working replacement: delayed calls, a move along z and
// a punch of the scale, advanced once a frame by the engine's frame loop on scaled or unscaled time.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public enum Ease
    {
        Linear,
        InOutCubic,
    }

    public enum UpdateType
    {
        Normal,
    }

    public class Tween
    {
        internal float m_delay;
        internal float m_duration;
        internal float m_elapsed;
        internal bool m_independentUpdate;
        /// <summary>
        /// Left unset this is Linear, so a tween without SetEase runs linearly in this stub, while
        /// DOTween's default ease is OutQuad.
        /// </summary>
        internal Ease m_ease;
        internal TweenCallback m_onComplete;
        internal Action<float> m_apply;
        internal bool m_killed;

        // A killed tween never calls back unless it is completed by the kill.
        public void Kill(bool _complete = false)
        {
            if (m_killed)
                return;
            m_killed = true;
            if (!_complete)
                return;
            m_apply?.Invoke(1f);
            m_onComplete?.Invoke();
        }

        internal void Advance()
        {
            m_elapsed += m_independentUpdate ? Time.unscaledDeltaTime : Time.deltaTime;
            if (m_elapsed < m_delay)
                return;
            float progress = m_duration <= 0 ? 1f : Math.Min(1f, (m_elapsed - m_delay) / m_duration);
            if (m_ease == Ease.InOutCubic)
                progress = progress < 0.5f ? 4 * progress * progress * progress : 1 - (float)Math.Pow(2 - 2 * progress, 3) / 2;
            m_apply?.Invoke(progress);
            if (m_elapsed - m_delay >= m_duration)
                Kill(true);
        }
    }

    public class Tweener : Tween
    {
    }

    public static class DOTween
    {
        private static readonly List<Tween> m_tweens = new List<Tween>();

        internal static T Add<T>(T _tween) where T : Tween
        {
            m_tweens.Add(_tween);
            return _tween;
        }

        internal static void Update()
        {
            foreach (Tween tween in m_tweens.ToArray())
            {
                if (!tween.m_killed)
                    tween.Advance();
            }
            m_tweens.RemoveAll(_tween => _tween.m_killed);
        }

        internal static void Clear()
        {
            m_tweens.Clear();
        }
    }

    public static class DOVirtual
    {
        public static Tween DelayedCall(float _delay, TweenCallback _callback, bool _ignoreTimeScale = true)
        {
            return DOTween.Add(new Tween { m_delay = _delay, m_onComplete = _callback, m_independentUpdate = _ignoreTimeScale });
        }
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOMoveZ(this Transform _target, float _endValue, float _duration)
        {
            Tweener tweener = new Tweener { m_duration = _duration };
            float start = float.NaN;
            tweener.m_apply = _progress =>
            {
                Vector3 position = _target.position;
                if (float.IsNaN(start))
                    start = position.z;
                position.z = start + (_endValue - start) * _progress;
                _target.position = position;
            };
            return DOTween.Add(tweener);
        }

        // Punches out towards start + punch and back to the start scale over the duration.
        public static Tweener DOPunchScale(this Transform _target, Vector3 _punch, float _duration, int _vibrato = 10, float _elasticity = 1f)
        {
            Tweener tweener = new Tweener { m_duration = _duration };
            Vector3 start = _target.localScale;
            // Vibrato and elasticity are ignored, so the scale makes one sine swing out and back,
            // where DOTween oscillates it as those two settings direct.
            tweener.m_apply = _progress =>
            {
                if (_target)
                    _target.localScale = start + _punch * (float)Math.Sin(Math.PI * _progress);
            };
            return DOTween.Add(tweener);
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T _tween, Ease _ease) where T : Tween { _tween.m_ease = _ease; return _tween; }
        public static T SetDelay<T>(this T _tween, float _delay) where T : Tween { _tween.m_delay = _delay; return _tween; }
        /// <summary>
        /// The flag is ignored in this stub, while DOTween uses it to decide whether a killed tween
        /// is pooled for reuse.
        /// </summary>
        public static T SetRecyclable<T>(this T _tween, bool _recyclable) where T : Tween { return _tween; }
        public static T OnComplete<T>(this T _tween, TweenCallback _callback) where T : Tween { _tween.m_onComplete = _callback; return _tween; }
        /// <summary>
        /// The update type is ignored in this stub, while DOTween runs the tween in the normal,
        /// late or fixed update loop that it names.
        /// </summary>
        public static T SetUpdate<T>(this T _tween, UpdateType _updateType, bool _isIndependentUpdate) where T : Tween { _tween.m_independentUpdate = _isIndependentUpdate; return _tween; }
    }
}
