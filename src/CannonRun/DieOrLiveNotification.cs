using UnityEngine;
using TMPro;
using DoozyUI;

namespace CannonRun
{
    /// <summary>
    /// The prompt after a death: continue from the last cannon for hearts, or give up the run.
    /// </summary>
    public class DieOrLiveNotification : MonoBehaviour
    {
        /// <summary>
        /// The hearts each continue costs. Its length is the number of continues a run allows.
        /// </summary>
        public static readonly int[] RESPAWN_COSTS = { 1, 2, 3 };

        public TextMeshProUGUI CostText;

        void Awake()
        {
            CostText.text = RESPAWN_COSTS[Singleton<Game>.Instance.Player.Respawns].ToString();
        }

        /// <summary>
        /// Pays the continue and respawns at the last cannon; with too few hearts the shop opens
        /// instead, and closing it brings this prompt back.
        /// </summary>
        public void OnContinue()
        {
            Player player = Singleton<Game>.Instance.Player;
            int cost = RESPAWN_COSTS[player.Respawns];
            Singleton<Game>.Instance.HideAllNotifications();
            if (player.PersistentData.Hearts < cost)
            {
                UIManager.ShowNotification("UI/Notification_Shop", -1f, false);
                return;
            }

            player.PersistentData.Hearts -= cost;
            player.DieOrLiveNotificationVisible = false;
            player.Save();
            player.RemoveHeart();
        }

        public void OnGiveUp()
        {
            Player player = Singleton<Game>.Instance.Player;
            player.DieOrLiveNotificationVisible = false;
            Singleton<Game>.Instance.HideAllNotifications();
            player.Die();
            Singleton<Game>.Instance.EndRun();
        }
    }
}
