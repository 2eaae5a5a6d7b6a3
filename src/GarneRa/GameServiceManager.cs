using UnityEngine;

namespace GarneRa
{
    /// <summary>
    /// Signs the local user in to the game services on start.
    /// </summary>
    public class GameServiceManager : Singleton<GameServiceManager>
    {
        public bool IsConnected()
        {
            return Social.localUser.authenticated;
        }

        void Start()
        {
            Social.localUser.Authenticate(_success => Debug.Log("Game services signed in: " + _success));
        }
    }
}
