using UnityEngine;

/// <summary>
/// Base of the scene's single managers. Instance is the scene's T, or a new one on a GameObject of
/// its own where the scene has none.
/// </summary>
public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
    private static T m_instance;

    public static T Instance
    {
        get
        {
            if (!m_instance)
                m_instance = FindObjectOfType<T>() ?? new GameObject(typeof(T).Name).AddComponent<T>();
            return m_instance;
        }
    }
}
