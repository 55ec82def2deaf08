using UnityEngine;

/// <summary>
/// Base of the scene's one-of-a-kind scripts. Instance is the scene's active object of that type,
/// or, when the scene holds none, a new one on a new GameObject.
/// </summary>
public class MonoSingleton<T> : MonoBehaviour where T : MonoSingleton<T>
{
    private static T instance;

    public static T Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType<T>();
            }
            if (instance == null)
            {
                instance = new GameObject(typeof(T).Name).AddComponent<T>();
            }
            return instance;
        }
    }
}
