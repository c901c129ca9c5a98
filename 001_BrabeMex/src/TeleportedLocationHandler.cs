/*
 * Holds two inspector-set arrays of UnityEvents, and fires every event of the first on
 * InitLocation and every event of the second on DeInitLocation, in array order.
 */
using UnityEngine;
using UnityEngine.Events;

public class TeleportedLocationHandler : MonoBehaviour
{



    [SerializeField] private UnityEvent[] InitLocationEvents;
    [SerializeField] private UnityEvent[] DeInitLocationEvents;

    public void InitLocation()
    {
        foreach (var InitLocationEvent in InitLocationEvents)
        {
            // The null-conditional skips array slots that hold no event.
            InitLocationEvent?.Invoke();
        }
    }

    public void DeInitLocation()
    {
        foreach (var DeInitLocationEvent in DeInitLocationEvents)
        {
            DeInitLocationEvent?.Invoke();
        }
    }
}
