using UnityEngine;

namespace GarneRa
{
    public class LeaderboardManager : Singleton<LeaderboardManager>
    {
        /// <summary>
        /// Reports the score while the user is signed in; otherwise it is dropped.
        /// </summary>
        public void SubmitScoreToLeaderboard(string _leaderboardId, long _score)
        {
            if (!Singleton<GameServiceManager>.Instance.IsConnected())
                return;

            Social.ReportScore(_score, _leaderboardId, _success => Debug.Log("Score " + _score + " to " + _leaderboardId + ": " + _success));
        }
    }
}
