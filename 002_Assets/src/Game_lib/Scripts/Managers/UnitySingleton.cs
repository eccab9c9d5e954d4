using UnityEngine;

// The single instance of a manager: the one in the scene, or one made on first use and kept across scene loads.
public class UnitySingleton<T> : MonoBehaviour where T : MonoBehaviour
{
    private static T m_instance;

    public static T Instance
    {
        get
        {
            if (m_instance == null)
            {
                m_instance = (T)FindObjectOfType(typeof(T));
                if (m_instance == null)
                {
                    GameObject go = new GameObject(typeof(T).Name);
                    m_instance = go.AddComponent<T>();
                    DontDestroyOnLoad(go);
                }
            }
            return m_instance;
        }
    }
}
