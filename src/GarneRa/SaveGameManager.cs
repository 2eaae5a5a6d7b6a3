using System;
using System.IO;
using UnityEngine;
using CannonRun;

namespace GarneRa
{
    /// <summary>
    /// Writes the player's data as JSON to a file in the persistent data folder and reads it back.
    /// A load is answered in Update, on a later frame than the request.
    /// </summary>
    public class SaveGameManager : Singleton<SaveGameManager>
    {
        public const int STATE_IDLE = 0;
        public const int STATE_LOADING = 1;
        public const string FILE_NAME = "crsvg";
        public const string BACKUP_FILE_NAME = FILE_NAME + ".bak";

        public VCG.CGFsm Fsm { get; } = new VCG.CGFsm("IDLE", "LOADING");

        private Action<PersistentPlayerData> m_loadCallback;

        /// <summary>
        /// The play time is brought up to date before it is written.
        /// </summary>
        public void Save(PersistentPlayerData _data)
        {
            _data.UpdatePlayTime();
            Write(FILE_NAME, _data);
        }

        public void SaveBackup(PersistentPlayerData _data)
        {
            Write(BACKUP_FILE_NAME, _data);
        }

        /// <summary>
        /// Calls back with the saved data, or with null when there is none or it cannot be read.
        /// </summary>
        public void Load(Action<PersistentPlayerData> _callback)
        {
            m_loadCallback = _callback;
            Fsm.SetState(STATE_LOADING);
        }

        /// <summary>
        /// Slot 0 is the file itself; slot n is the file with n appended. The quiet flag leaves
        /// out the log line.
        /// </summary>
        public void DeleteFile(string _fileName, int _slot, bool _quiet)
        {
            string path = FilePath(_slot == 0 ? _fileName : _fileName + _slot);
            File.Delete(path);
            if (!_quiet)
                Debug.Log("Deleted " + path);
        }

        void Update()
        {
            if (Fsm.GetState() != STATE_LOADING)
                return;

            Fsm.SetState(STATE_IDLE);
            PersistentPlayerData data = null;
            try
            {
                data = JsonUtility.FromJson<PersistentPlayerData>(File.ReadAllText(FilePath(FILE_NAME)));
            }
            catch (Exception e)
            {
                Debug.Log("No save loaded: " + e.Message);
            }
            m_loadCallback(data);
        }

        private void Write(string _fileName, PersistentPlayerData _data)
        {
            File.WriteAllText(FilePath(_fileName), JsonUtility.ToJson(_data));
        }

        private static string FilePath(string _fileName)
        {
            string folder = Application.persistentDataPath;
            Directory.CreateDirectory(folder);
            return Path.Combine(folder, _fileName);
        }
    }
}
