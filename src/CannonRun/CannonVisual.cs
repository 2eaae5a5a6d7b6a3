/*
 * Moves the cannon's asset down 0.2 units on each shot and puts it back 0.15 s later, and shows
 * the bonus effect for 0.5 s. Both undo steps are delayed calls that run on scaled game time, so a
 * paused game holds them.
 */
using UnityEngine;
using DG.Tweening;

namespace CannonRun
{
    /// <summary>
    /// The cannon's art: its asset, which kicks back on a shot, and the bonus effect.
    /// </summary>
    public class CannonVisual : MonoBehaviour
    {
        private const float BONUS_EFFECT_TIME = 0.5f;
        private const float RECOIL_DISTANCE = 0.2f;
        private const float RECOIL_TIME = 0.15f;

        public Transform CannonAsset;
        public GameObject BonusEffect;

        public void ShowBonusEffect()
        {
            BonusEffect.SetActive(true);
            DOVirtual.DelayedCall(BONUS_EFFECT_TIME, () => BonusEffect.SetActive(false), false);
        }

        public void ResetCannonAssetPosition()
        {
            CannonAsset.localPosition = Vector3.zero;
        }

        public void Recoil()
        {
            CannonAsset.localPosition = new Vector3(0, -RECOIL_DISTANCE, 0);
            DOVirtual.DelayedCall(RECOIL_TIME, ResetCannonAssetPosition, false);
        }
    }
}
