using System;
using UnityEngine;
using DarkTonic.MasterAudio;
using DoozyUI;

namespace CannonRun
{
    /// <summary>
    /// Holds the scene's parts and the game's state: the main menu (PRE_GAME) or a run (PLAYING).
    /// </summary>
    public class Game : Singleton<Game>
    {
        public static class FSM
        {
            public enum STATES
            {
                PRE_GAME,
                PLAYING,
            }
        }

        /// <summary>
        /// Values of TutorialPartsPlayed at which the tutorial notification shows its general page
        /// and its star page.
        /// </summary>
        public enum TUTORIAL_PARTS
        {
            GEN = 0,
            GEM = 4,
        }

        private const int FRAME_RATE = 60;
        private const int POWER_SAVE_FRAME_RATE = 30;

        public Player Player;
        public GameObject UIContainer;
        public EndlessLevel EndlessLevel;
        public PlaylistController PlaylistController;

        public VCG.CGFsm GameFsm { get; } = new VCG.CGFsm(Enum.GetNames(typeof(FSM.STATES)));

        public bool IsPlaying()
        {
            return GameFsm.GetState() == (int)FSM.STATES.PLAYING;
        }

        public void HideAllNotifications()
        {
            foreach (UINotification notification in UIContainer.GetComponentsInChildren<UINotification>(true))
                notification.HideNotification();
        }

        public void UpdatePowerSaveSettings()
        {
            Application.targetFrameRate = Player.PersistentData.PowerSave ? POWER_SAVE_FRAME_RATE : FRAME_RATE;
        }

        /// <summary>
        /// The main menu's play button. A run starts from the start cannon, with the level's pickups
        /// back and its cannons readied at the player's difficulty.
        /// </summary>
        public void OnPlay()
        {
            if (GameFsm.GetState() != (int)FSM.STATES.PRE_GAME || !Player.LoadingDone)
                return;

            GameFsm.SetState((int)FSM.STATES.PLAYING);
            foreach (Cannon cannon in EndlessLevel.GetComponentsInChildren<Cannon>(true))
                cannon.Init(Player.Difficulty);
            EndlessLevel.ResetForContinue(Player.StartCannon);
            Player.StartLevel(Player.StartCannon);
        }

        /// <summary>
        /// Ends the run: its height becomes the record where it beats it, its bottles add to the
        /// juice, the scores are saved and submitted, and the main menu comes back.
        /// </summary>
        public void EndRun()
        {
            PersistentPlayerData data = Player.PersistentData;
            if (Player.MaxHeight > data.MaxHeight)
                data.MaxHeight = (int)Player.MaxHeight;
            data.Juice += Player.NumBottles;

            Player.Save();
            Player.UpdateAchievementsAndLeaderboards();
            GoogleAnalyticsV4.instance.LogEvent("GameEvent", "EndRun", string.Empty, (long)Player.MaxHeight);

            GameFsm.SetState((int)FSM.STATES.PRE_GAME);
            Player.StartMainMenu();
        }

        void Start()
        {
            GameFsm.SetState((int)FSM.STATES.PRE_GAME);
            Player.Load();
        }

        void Update()
        {
            // A player who died with no continue left ends the run.
            if (IsPlaying() && Player.Dead)
                EndRun();
        }
    }
}
