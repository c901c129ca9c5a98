/*
 * Keeps one persistent controller that maps event names to multicast delegates, so scripts can
 * subscribe, unsubscribe and fire events by string without holding references to each other.
 * Instance finds or creates the controller on first use, and Awake keeps the first one and
 * destroys later copies. StartListening adds a listener to a name's delegate, and StopListening
 * removes it and drops the name once nothing is left. TriggerEvent calls the listeners in the
 * order they subscribed, with the given parameters.
 */
using System.Collections.Generic;
using UnityEngine;

public class GlobalEventController : MonoBehaviour
{
    private static GlobalEventController _instance;

    public delegate void EventReceiver(params object[] parameters);
    
    // Dictionary to store event names and their respective receivers
    private Dictionary<string, EventReceiver> eventDictionary;

    public static GlobalEventController Instance
    {
        get
        {
            // Lookup is lazy: an existing controller in the scene is reused before a new
            // GameObject is created. Calling Init again is harmless because it only builds the
            // dictionary when it is missing.
            if (_instance == null)
            {
                _instance = FindFirstObjectByType<GlobalEventController>();
                if (_instance == null)
                {
                    GameObject go = new GameObject("GlobalEventController");
                    _instance = go.AddComponent<GlobalEventController>();
                }

                _instance.Init();
            }
            return _instance;
        }
    }

    private void Awake()
    {
        if (_instance == null)
        {
            _instance = this;
            Init();
            DontDestroyOnLoad(this.gameObject);
        }
        else if (_instance != this)
        {
            Destroy(gameObject); // Prevent duplicates
        }
    }

    private void Init()
    {
        if (eventDictionary == null)
        {
            eventDictionary = new Dictionary<string, EventReceiver>();
        }
    }

    public static void StartListening(string eventName, EventReceiver listener)
    {
        if (listener == null)
        {
            Debug.LogWarning("Attempting to subscribe with a null listener to event: " + eventName);
            return;
        }

        EventReceiver eventReceiver = Instance.GetOrAddEvent(eventName);
        // Delegates are immutable, so += produces a new delegate that must be written back into
        // the dictionary, or the subscription would be lost.
        eventReceiver += listener;
        Instance.eventDictionary[eventName] = eventReceiver;
        Debug.Log("Subscribed to event: " + eventName);
    }

    public static void StopListening(string eventName, EventReceiver listener)
    {
        // This checks _instance rather than Instance, so unsubscribing when no controller is alive
        // returns instead of creating a new one.
        if (_instance == null || listener == null) return;

        if (Instance.eventDictionary.TryGetValue(eventName, out EventReceiver eventReceiver))
        {
            eventReceiver -= listener;
            // Removing the last listener leaves null, so the name is removed and a later
            // TriggerEvent for it will warn.
            if (eventReceiver == null || eventReceiver.GetInvocationList().Length == 0)
            {
                Instance.eventDictionary.Remove(eventName); 
            }
            else
            {
                Instance.eventDictionary[eventName] = eventReceiver;
            }
        }
        else
        {
            Debug.LogWarning("Attempting to unsubscribe from a non-existing event: " + eventName);
        }
        Debug.Log("Unsubscribed from event: " + eventName);
    }

    public static void TriggerEvent(string eventName, params object[] parameters)
    {
        if (Instance.eventDictionary.TryGetValue(eventName, out EventReceiver eventReceiver))
        {
            // A name added by GetOrAddEvent can still hold null, hence the ?. check. An exception
            // thrown by one listener stops the listeners after it.
            eventReceiver?.Invoke(parameters);
        }
        else
        {
            Debug.LogWarning("No listeners for event: " + eventName);
        }
    }

    private EventReceiver GetOrAddEvent(string eventName)
    {
        if (!eventDictionary.TryGetValue(eventName, out EventReceiver eventReceiver))
        {
            eventReceiver = null;
            eventDictionary.Add(eventName, eventReceiver);
        }

        return eventReceiver;
    }

    public static void LogAllEvents()
    {
        foreach (var entry in Instance.eventDictionary)
        {
            int listenerCount = entry.Value?.GetInvocationList().Length ?? 0;
            Debug.Log($"Event: {entry.Key}, Listeners: {listenerCount}");
        }
    }
}
