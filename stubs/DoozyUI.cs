// Stand-in for DoozyUI's notification manager (DoozyUI). Engine prefabs are not written: the program
// registers one builder per notification name, and a name with no builder gives a plain
// notification object of that name holding its text.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DoozyUI
{
    // Carried by each shown notification, so that the game can find and hide it.
    public class UINotification : MonoBehaviour
    {
        public string Text;
        public float Lifetime;
        private float m_shownTime;

        public void HideNotification()
        {
            Destroy(gameObject);
        }

        void Update()
        {
            m_shownTime += Time.unscaledDeltaTime;
            if (Lifetime > 0 && m_shownTime >= Lifetime)
                HideNotification();
        }
    }

    public static class UIManager
    {
        private static readonly Dictionary<string, Func<GameObject>> m_builders = new Dictionary<string, Func<GameObject>>();
        private static float m_timeScale = 1f;

        public static Transform UIContainer;
        public static bool gamePaused { get; private set; }

        public static void RegisterNotification(string _name, Func<GameObject> _builder)
        {
            m_builders[_name] = _builder;
        }

        // Builds the notification inactive, puts it under the UI container, then activates it; it
        // hides itself after _lifetime seconds of real time when _lifetime is above 0.
        public static void ShowNotification(string _name, float _lifetime, bool _addToQueue, string _text = null)
        {
            GameObject notification = m_builders.TryGetValue(_name, out Func<GameObject> builder) ? builder() : new GameObject();
            notification.SetActive(false);
            notification.name = _name;
            notification.transform.parent = UIContainer;
            UINotification component = notification.GetComponent<UINotification>() ?? notification.AddComponent<UINotification>();
            component.Text = _text;
            component.Lifetime = _lifetime;
            Debug.Log("Notification shown: " + _name + (_text == null ? string.Empty : " \"" + _text + "\""));
            notification.SetActive(true);
        }

        // Pausing stops scaled time; unpausing gives back the time scale it had.
        public static void TogglePause()
        {
            if (!gamePaused)
                m_timeScale = Time.timeScale;
            Time.timeScale = gamePaused ? m_timeScale : 0f;
            gamePaused = !gamePaused;
        }

        internal static void Reset()
        {
            m_builders.Clear();
            gamePaused = false;
            UIContainer = null;
        }
    }
}
