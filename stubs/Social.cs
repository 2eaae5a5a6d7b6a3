// Stand-in for the Unity engine's game-services API (UnityEngine.Social) and the sign-in service
// behind it: the local user signs in when asked; reported scores and achievement progress are kept
// here and can be loaded back.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser
    {
        bool authenticated { get; }
        void Authenticate(Action<bool> _callback);
    }

    public interface IScore
    {
        string leaderboardID { get; }
        long value { get; }
    }

    public interface IAchievement
    {
        string id { get; }
        double percentCompleted { get; }
    }
}

namespace UnityEngine
{
    public static class Social
    {
        private class LocalUser : ILocalUser
        {
            public bool authenticated { get; set; }

            public void Authenticate(Action<bool> _callback)
            {
                authenticated = true;
                _callback(true);
            }
        }

        private class Entry : IScore, IAchievement
        {
            public string leaderboardID { get; set; }
            public string id { get { return leaderboardID; } }
            public long value { get; set; }
            public double percentCompleted { get; set; }
        }

        private static LocalUser m_localUser = new LocalUser();
        private static readonly Dictionary<string, Entry> m_scores = new Dictionary<string, Entry>();
        private static readonly Dictionary<string, Entry> m_achievements = new Dictionary<string, Entry>();

        public static ILocalUser localUser { get { return m_localUser; } }

        // A leaderboard keeps each player's best score.
        public static void ReportScore(long _score, string _board, Action<bool> _callback)
        {
            // Only one entry is kept per board, the highest score reported, with no user attached,
            // so a load gives at most one score, unlike a real leaderboard, which holds a score
            // for each player.
            if (!m_scores.TryGetValue(_board, out Entry entry) || entry.value < _score)
                m_scores[_board] = new Entry { leaderboardID = _board, value = _score };
            // The score is stored whether or not the user is signed in, and only the callback
            // reports which.
            _callback?.Invoke(m_localUser.authenticated);
        }

        public static void LoadScores(string _board, Action<IScore[]> _callback)
        {
            _callback(m_scores.Where(_entry => _entry.Key == _board).Select(_entry => (IScore)_entry.Value).ToArray());
        }

        public static void ReportProgress(string _achievement, double _progress, Action<bool> _callback)
        {
            m_achievements[_achievement] = new Entry { leaderboardID = _achievement, percentCompleted = _progress };
            _callback?.Invoke(m_localUser.authenticated);
        }

        public static void LoadAchievements(Action<IAchievement[]> _callback)
        {
            _callback(m_achievements.Values.ToArray());
        }

        internal static void Reset()
        {
            m_localUser = new LocalUser();
            m_scores.Clear();
            m_achievements.Clear();
        }
    }
}
