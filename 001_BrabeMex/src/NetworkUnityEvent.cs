/*
 * Serializable internal pairing of an event name with a UnityEvent.
 */
using UnityEngine;
using UnityEngine.Events;

[System.Serializable]
internal struct NetworkUnityEvent
{
    public string eventName;
    public UnityEvent NetworkEvent;
}
