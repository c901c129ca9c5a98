/*
 * Raises a UnityEvent from Awake, before Start runs on this object.
 */
using UnityEngine;
using UnityEngine.Events;

public class EventOnAwake : MonoBehaviour
{
    public UnityEvent OnAwake;
    private void Awake()
    {
        OnAwake?.Invoke();
    }
}
