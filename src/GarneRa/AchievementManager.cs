/*
 * Caches the achievements the game services report, so that their progress can be sent again. A
 * load replaces the whole list, a removal empties it, and a resubmit reports each cached id with
 * its stored percentage.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GarneRa
{
    /// <summary>
    /// Keeps the achievements loaded from the game services, to submit them again.
    /// </summary>
    public class AchievementManager : Singleton<AchievementManager>
    {
        private readonly List<IAchievement> m_achievements = new List<IAchievement>();

        public void LoadAchievements()
        {
            // The list changes only when the services call back, so a resubmit made before then
            // sends the old list, which is empty on a first run.
            Social.LoadAchievements(_achievements =>
            {
                m_achievements.Clear();
                m_achievements.AddRange(_achievements);
            });
        }

        public void RemoveSavedAchievements()
        {
            m_achievements.Clear();
        }

        public void ResubmitAllAchievements()
        {
            foreach (IAchievement achievement in m_achievements)
                Social.ReportProgress(achievement.id, achievement.percentCompleted, null);
        }
    }
}
