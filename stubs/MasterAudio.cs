// Stand-in for Master Audio (DarkTonic.MasterAudio), an audio device: it keeps the volume levels and
// the current playlist's name, and plays nothing.
using UnityEngine;

namespace DarkTonic.MasterAudio
{
    public class MasterAudio : MonoBehaviour
    {
        public static float PlaylistMasterVolume = 1f;
        public static float MasterVolumeLevel = 1f;

        public static void PlaySoundAndForget(string _soundGroupName)
        {
        }
    }

    public class PlaylistController : MonoBehaviour
    {
        public string PlaylistName;

        public void ChangePlaylist(string _playlistName, bool _playFirstClip = true)
        {
            PlaylistName = _playlistName;
        }
    }
}
