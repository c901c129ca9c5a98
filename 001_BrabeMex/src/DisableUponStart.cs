/*
 * Invokes the inspector-assigned onGameLaunch event once in Start, letting scene objects react at
 * launch.
 */
using UnityEngine;
using UnityEngine.Events;

public class DisableUponStart : MonoBehaviour
{
    [SerializeField]
    private UnityEvent onGameLaunch;
    private void Start()
    {
        if(onGameLaunch != null)
        {
            onGameLaunch.Invoke();
        }
    }
}
