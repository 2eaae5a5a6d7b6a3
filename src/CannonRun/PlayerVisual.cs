using UnityEngine;
using DG.Tweening;
using GarneRa;

namespace CannonRun
{
    /// <summary>
    /// The player's art. Animation names the animation playing; in super mode the player pulses on
    /// the music's beat.
    /// </summary>
    public class PlayerVisual : MonoBehaviour
    {
        public string Animation { get; private set; }

        private Tweener m_beatPulse;

        public void StartShoot() { Animation = "Shoot"; }
        public void StartLoad() { Animation = "Load"; }
        public void StartFall() { Animation = "Fall"; }
        public void StartDie() { Animation = "Die"; }

        public void TriggerBeatPulse()
        {
            ResetBeatPulse();
            m_beatPulse = transform.DOPunchScale(Vector3.one * 0.25f, 0.3f, 0, 1.0f).SetDelay(Singleton<AudioSystem>.Instance.GetTimeToNextBeat()).OnComplete(TriggerBeatPulse).SetUpdate(UpdateType.Normal, true);
        }

        public void ResetBeatPulse()
        {
            if (m_beatPulse != null)
                m_beatPulse.Kill(false);

            transform.localScale = Vector3.one;
        }
    }
}
