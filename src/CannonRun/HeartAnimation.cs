using System;
using UnityEngine;
using DG.Tweening;

namespace CannonRun
{
    /// <summary>
    /// The hearts animation shown when hearts are granted. It runs on real time, so it plays over a
    /// paused game too.
    /// </summary>
    public class HeartAnimation : MonoBehaviour
    {
        /// <summary>
        /// Shows the animation and, after _duration seconds, hides it (unless _keepVisible) and
        /// calls back.
        /// </summary>
        public void PlayAnimation(Action _callback, float _duration, bool _keepVisible)
        {
            gameObject.SetActive(true);
            DOVirtual.DelayedCall(_duration, () =>
            {
                if (!_keepVisible)
                    gameObject.SetActive(false);
                _callback();
            }, true);
        }
    }
}
