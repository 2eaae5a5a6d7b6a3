using System.Collections.Generic;
using UnityEngine;
using DoozyUI;

namespace CannonRun
{
    /// <summary>
    /// The level the player flies up through: its parts, cannons and pickups. It drives the
    /// tutorial: each catch in a tutorial part shows the tutorial notification, and each tutorial
    /// part left for the next part counts in TutorialPartsPlayed.
    /// </summary>
    public class EndlessLevel : MonoBehaviour
    {
        /// <summary>
        /// The heights of the difficulty levels. Player.DifficultyFactors has one entry more.
        /// </summary>
        public int[] HeightLevels;

        private readonly List<Pickup> m_superPickups = new List<Pickup>();
        private LevelPart m_lastPart;

        /// <summary>
        /// The part of the cannon holding the player, or of the last cannon that held it.
        /// </summary>
        public LevelPart CurrentLevelPart
        {
            get
            {
                Cannon cannon = Singleton<Game>.Instance.Player.CurrentCannon;
                return cannon ? cannon.GetComponentInParent<LevelPart>() : null;
            }
        }

        public void CannonReached(Cannon _cannon)
        {
            LevelPart part = _cannon.GetComponentInParent<LevelPart>();
            LevelPart lastPart = m_lastPart;
            m_lastPart = part;
            if (!Singleton<Game>.Instance.IsPlaying())
                return;

            if (lastPart && lastPart.IsTutorial && part != lastPart)
                Singleton<Game>.Instance.Player.PersistentData.TutorialPartsPlayed++;

            if (part && part.IsTutorial)
                UIManager.ShowNotification("UI/Notification_Tutorial", -1f, false);
        }

        /// <summary>
        /// Shows the pickups that are unlocked and not collected; the AIM pickups stay hidden while
        /// the aim is on.
        /// </summary>
        public void UpdatePickups()
        {
            Player player = Singleton<Game>.Instance.Player;
            foreach (Pickup pickup in GetComponentsInChildren<Pickup>(true))
                pickup.gameObject.SetActive(!pickup.Collected && pickup.Kind < player.PickupsUnlocked && !(pickup.Type == Pickup.PickupType.AIM && player.AimOn));
        }

        public void RemoveAimPickups()
        {
            UpdatePickups();
        }

        /// <summary>
        /// On, the standard pickups count as super pickups; off, they are standard again.
        /// </summary>
        public void SetSuperPickups(bool _on)
        {
            foreach (Pickup pickup in m_superPickups)
                pickup.Type = Pickup.PickupType.STANDARD;
            m_superPickups.Clear();
            if (!_on)
                return;

            foreach (Pickup pickup in GetComponentsInChildren<Pickup>(true))
            {
                if (pickup.Type != Pickup.PickupType.STANDARD)
                    continue;
                pickup.Type = Pickup.PickupType.SUPERPICKUP;
                m_superPickups.Add(pickup);
            }
        }

        /// <summary>
        /// The pickups collected above the cannon come back for the retry.
        /// </summary>
        public void ResetForContinue(Cannon _cannon)
        {
            foreach (Pickup pickup in GetComponentsInChildren<Pickup>(true))
            {
                if (pickup.transform.position.y > _cannon.transform.position.y)
                    pickup.Collected = false;
            }
            UpdatePickups();
        }
    }
}
