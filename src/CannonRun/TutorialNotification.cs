/*
 * Shows a tutorial hint while the current level part is a tutorial part, choosing the star or
 * general page from how far the player's tutorial progress counter has reached. In any other case
 * it closes at once; otherwise it pauses the game until OnClose unpauses and hides it.
 */
using UnityEngine;
using DoozyUI;

namespace CannonRun
{
	public class TutorialNotification : MonoBehaviour 
	{
        public GameObject TurnContent;
        public GameObject StarContent;
        public GameObject GeneralContent;

		public void OnClose()
        {
            UnpauseGame();
            Singleton<Game>.Instance.HideAllNotifications();
        }

        void Awake()
        {
            LevelPart part  = Singleton<Game>.Instance.EndlessLevel.CurrentLevelPart;
            if( part == null ||
                part.IsTutorial == false )
            {
                OnClose();
                return;
            }

            // Only the GEM and GEN progress values show a hint; any other value closes the popup.
            bool gems       = Singleton<Game>.Instance.Player.PersistentData.TutorialPartsPlayed == (int)Game.TUTORIAL_PARTS.GEM;
            bool general    = Singleton<Game>.Instance.Player.PersistentData.TutorialPartsPlayed == (int)Game.TUTORIAL_PARTS.GEN;
            if( gems == false &&
                general == false )
            {
                OnClose();
                return;
            }

            GoogleAnalyticsV4.instance.LogEvent("GameEvent", gems ? "TutorialNotification_Stars" : "TutorialNotification_General", string.Empty, 1L);

            PauseGame();
            TurnContent.SetActive(false);
            StarContent.SetActive(gems);
            GeneralContent.SetActive(general);
        }

        private void UnpauseGame()
        {
            // TogglePause flips the state, so each helper checks the current state first to avoid
            // reversing a pause it did not set.
            if( UIManager.gamePaused )
            {
                UIManager.TogglePause();
            }
        }

        private void PauseGame()
        {
            if( !UIManager.gamePaused )
            {
                UIManager.TogglePause();
            }
        }
	}
}
