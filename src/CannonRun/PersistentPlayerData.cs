using System;
using CodeStage.AntiCheat.ObscuredTypes;

namespace CannonRun
{
    /// <summary>
    /// The player's saved data. A new player starts with the defaults below.
    /// </summary>
    [Serializable]
    public class PersistentPlayerData
    {
        public ObscuredInt Hearts = 5;
        public ObscuredInt AimHelper = 3;
        public ObscuredInt Helmets;
        public ObscuredInt MaxHeight;
        public ObscuredInt MaxHeight1X;
        public ObscuredFloat Juice;
        public ObscuredInt SuperFruits;
        public ObscuredInt TutorialPartsPlayed;
        public ObscuredInt LastSpecialOffer;
        public ObscuredInt GameServiceConnectReward;
        public ObscuredInt AdsWatched;
        public ObscuredInt RatingPopup;
        public ObscuredInt ShowedRatingPopup;
        /// <summary>
        /// Whole seconds of play, brought up to date by UpdatePlayTime.
        /// </summary>
        public ObscuredInt PlayTime;
        public float TempMusicVolume = 1f;
        public float TempSfxVolume = 1f;
        public bool PowerSave;

        private DateTime m_lastPlayTimeUpdate = DateTime.UtcNow;

        /// <summary>
        /// Adds the whole seconds of real time since the last call, or since the data was made or
        /// loaded. The part of a second left over counts towards the next call.
        /// </summary>
        public void UpdatePlayTime()
        {
            int seconds = (int)(DateTime.UtcNow - m_lastPlayTimeUpdate).TotalSeconds;
            m_lastPlayTimeUpdate = m_lastPlayTimeUpdate.AddSeconds(seconds);
            PlayTime += seconds;
        }
    }
}
