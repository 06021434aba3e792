using UnityEngine;

/// <summary>
/// One instance per type: Get answers the instance in the scene, creating it when there is none;
/// Create makes it if it does not exist yet, from the prefab of the type's name in Resources where
/// there is one, else on an object of its own.
/// </summary>
public class ZalnoviaSingleton<T> : MonoBehaviour where T : MonoBehaviour
{
    private static T s_instance;

    public static bool Exists
    {
        get { return Find() != null; }
    }

    public static T Get
    {
        get { return Find() ?? Create(); }
    }

    public static T Create()
    {
        T instance = Find();
        if (instance == null)
        {
            var prefab = Resources.Load<GameObject>(typeof(T).Name);
            GameObject owner = prefab != null ? Instantiate(prefab) : new GameObject(typeof(T).Name);
            DontDestroyOnLoad(owner);
            instance = owner.GetComponent<T>() ?? owner.AddComponent<T>();
            s_instance = instance;
        }
        return instance;
    }

    private static T Find()
    {
        if (s_instance == null)
        {
            s_instance = FindObjectOfType<T>();
        }
        return s_instance == null ? null : s_instance;
    }
}
