using UnityEngine;
using DarkTonic.MasterAudio;

namespace GarneRa
{
    /// <summary>
    /// The music and sound volumes, handed to Master Audio, and the music's beat.
    /// </summary>
    public class AudioSystem : Singleton<AudioSystem>
    {
        public float BeatsPerMinute = 120f;

        private float m_musicVolume = 1f;
        private float m_sfxVolume = 1f;
        private float m_beatTime;

        public void SetMusicVolume(float _volume)
        {
            m_musicVolume = _volume;
            MasterAudio.PlaylistMasterVolume = _volume;
        }

        public float GetMusicVolume()
        {
            return m_musicVolume;
        }

        public void SetSfxVolume(float _volume)
        {
            m_sfxVolume = _volume;
            MasterAudio.MasterVolumeLevel = _volume;
        }

        public float GetSfxVolume()
        {
            return m_sfxVolume;
        }

        /// <summary>
        /// Seconds of real time to the music's next beat.
        /// </summary>
        public float GetTimeToNextBeat()
        {
            float beat = 60f / BeatsPerMinute;
            return beat - m_beatTime % beat;
        }

        void Update()
        {
            m_beatTime += Time.unscaledDeltaTime;
        }
    }
}
