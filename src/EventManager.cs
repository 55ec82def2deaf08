using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Hands a named event to the scene's objects, as Unity's messages go.
/// </summary>
public class EventManager : MonoSingleton<EventManager>
{
    public void Send(string eventName)
    {
        foreach (GameObject root in SceneManager.GetActiveScene().GetRootGameObjects())
        {
            root.BroadcastMessage(eventName, null, SendMessageOptions.DontRequireReceiver);
        }
    }
}
