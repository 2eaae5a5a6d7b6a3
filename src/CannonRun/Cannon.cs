using UnityEngine;
using DG.Tweening;
using DarkTonic.MasterAudio;

namespace CannonRun
{
    /// <summary>
    /// Catches the player and shoots it on. A cannon with a turning speed swings its z angle while
    /// it holds the player; an AUTO cannon fires the player itself after a short delay.
    /// </summary>
    public class Cannon : MonoBehaviour
    {
        public enum CannonType
        {
            STANDARD,
            AUTO,
        }

        public CannonType Type;
        public CannonVisual Visual;
        /// <summary>
        /// The shot's force, given in one physics step.
        /// </summary>
        public float Force = 1000f;
        /// <summary>
        /// A stored aim angle; int.MaxValue means none.
        /// </summary>
        public int LastRotationPos = int.MaxValue;
        /// <summary>
        /// Degrees of swing phase a second; 0 keeps the cannon still.
        /// </summary>
        public float TurnSpeed;
        public float MaxAngle = 45f;
        public float AutoShootDelay = 0.5f;

        private float m_turnSpeed;
        private float m_turnTime;
        private bool m_holdsPlayer;
        private Tween m_autoShot;

        public void Init(float _difficulty)
        {
            m_holdsPlayer = false;
            m_turnSpeed = TurnSpeed * _difficulty;
        }

        public void SetHoldsPlayer()
        {
            m_holdsPlayer = true;
            Singleton<Game>.Instance.EndlessLevel.CannonReached(this);

            if (Type == CannonType.AUTO)
                m_autoShot = DOVirtual.DelayedCall(AutoShootDelay, Singleton<Game>.Instance.Player.OnShoot, false);
        }

        public void Shoot()
        {
            m_holdsPlayer = false;
            if (m_autoShot != null)
                m_autoShot.Kill(false);

            MasterAudio.PlaySoundAndForget("cannonShot");
            Visual.Recoil();
        }

        void Update()
        {
            if (!m_holdsPlayer || m_turnSpeed == 0)
                return;

            m_turnTime += Time.deltaTime;
            transform.localEulerAngles = new Vector3(0, 0, MaxAngle * Mathf.Sin(m_turnTime * m_turnSpeed * Mathf.Deg2Rad));
        }
    }
}
