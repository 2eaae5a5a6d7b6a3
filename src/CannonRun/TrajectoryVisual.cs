using UnityEngine;

namespace CannonRun
{
    /// <summary>
    /// The aim: the flight a shot would take from the player's cannon, as the points of a line. It
    /// follows the cannon's swing while the player waits.
    /// </summary>
    public class TrajectoryVisual : MonoBehaviour
    {
        private const int NUM_POINTS = 120;

        public Vector3[] Points = new Vector3[NUM_POINTS];

        private Player m_player;
        private Cannon m_cannon;

        public void Init(Player _player)
        {
            m_player = _player;
            gameObject.SetActive(true);
            SetNewCannon(_player.CurrentCannon);
        }

        /// <summary>
        /// Computes the flight as Player.OnShoot starts it: the cannon's direction (or its stored
        /// aim) and force in one physics step, then gravity, a point each physics step.
        /// </summary>
        public void SetNewCannon(Cannon _cannon)
        {
            m_cannon = _cannon;
            float angle = _cannon.transform.eulerAngles.z;
            if (_cannon.LastRotationPos != int.MaxValue)
                angle += _cannon.LastRotationPos - _cannon.transform.localEulerAngles.z;

            float step = Time.fixedDeltaTime;
            Vector3 velocity = new Vector3(-Mathf.Sin(angle * Mathf.Deg2Rad), Mathf.Cos(angle * Mathf.Deg2Rad)) * (_cannon.Force / m_player.Rigidbody.mass * step);
            Vector3 point = _cannon.transform.position;
            for (int i = 0; i < NUM_POINTS; i++)
            {
                velocity = velocity + Physics.gravity * step;
                point = point + velocity * step;
                Points[i] = point;
            }
        }

        public void Quit()
        {
            m_cannon = null;
            gameObject.SetActive(false);
        }

        void LateUpdate()
        {
            if (m_cannon && m_player.InCannon && m_player.CurrentCannon == m_cannon)
                SetNewCannon(m_cannon);
        }
    }
}
