using UnityEngine;
using DG.Tweening;

namespace CannonRun
{
    /// <summary>
    /// Kills the player on contact. Its solid collider sits on a child.
    /// </summary>
    public class Obstacle : MonoBehaviour
    {
        public void TriggerHitAnimation(TweenCallback _callback)
        {
            transform.DOPunchScale(Vector3.one * 0.3f, 0.3f, 10, 1.0f).OnComplete(_callback);
        }
    }
}
