using System;
using System.Collections.Generic;
using UnityEngine;
using DarkTonic.MasterAudio;

namespace CannonRun
{
    /// <summary>
    /// Something to catch in flight. Kind is its index in DataList, which unlocks it by height.
    /// </summary>
    public class Pickup : MonoBehaviour
    {
        public enum PickupType
        {
            STANDARD,
            AIM,
            SUPERPICKUP,
        }

        [Serializable]
        public class PickupData
        {
            public string Name;
            public int Meter;
        }

        [Serializable]
        private class PickupDataList
        {
            public List<PickupData> Items = new List<PickupData>();
        }

        /// <summary>
        /// The pickup kinds in unlock order, each unlocked above its Meter.
        /// </summary>
        public static List<PickupData> DataList { get; private set; }

        public PickupType Type;
        public int Kind;
        public int Value = 1;
        public string Sound = "pickup";
        public bool Collected;

        public static void LoadPickupData()
        {
            DataList = JsonUtility.FromJson<PickupDataList>(Resources.Load<TextAsset>("PickupData").text).Items;
        }

        public void Collect()
        {
            Collected = true;
            gameObject.SetActive(false);
            MasterAudio.PlaySoundAndForget(Sound);
        }
    }
}
