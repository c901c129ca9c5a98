/*
 * Static hub between tracked objects and minimaps. Tracked objects add and remove themselves from
 * a shared list and report moves. Those calls are turned into events that each enabled minimap
 * subscribes to. A minimap registering late receives every object already in the list, and
 * unregistering removes its icons for them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static class MinimapRegister
{
    public static event Action<TrackedObject> OnTrackedObjectRegistered;
    public static event Action<TrackedObject> OnTrackedObjectUnregistered;
    public static event Action<TrackedObject> OnTrackedObjectChanged;

    public static List<TrackedObject> TrackedObjects = new List<TrackedObject>();

    public static void RegisterTrackedObject(TrackedObject trackedObject)
    {
        // Duplicates return early, so the registered event fires only once per object.
        if (TrackedObjects.Contains(trackedObject))
            return;

        TrackedObjects.Add(trackedObject);

        OnTrackedObjectRegistered?.Invoke(trackedObject);
    }

    public static void UnregisterTrackedObject(TrackedObject trackedObject)
    {

        // Unknown objects return early without raising the unregistered event.
        if (!TrackedObjects.Contains(trackedObject))
            return;

        TrackedObjects.Remove(trackedObject);
        OnTrackedObjectUnregistered?.Invoke(trackedObject);
    }

    public static void TrackeObjectChanged(TrackedObject trackedObject)
    {
        // Forwarded without checking the list, so every subscribed minimap must already know the
        // object.
        OnTrackedObjectChanged?.Invoke(trackedObject);
    }

    public static void RegisterMiniMap(Minimap minimap)
    {
        OnTrackedObjectChanged += minimap.TrackedObjectChanged;
        OnTrackedObjectRegistered += minimap.RegisterTrackedObject;
        OnTrackedObjectUnregistered += minimap.UnregisterTrackedObject;

        // Replays existing objects so a minimap enabled after them still gets their icons.
        foreach(TrackedObject trackedObject in TrackedObjects)
        {
            minimap.RegisterTrackedObject(trackedObject);
        }
    }

    public static void UnregisterMinimap(Minimap minimap)
    {
        OnTrackedObjectChanged -= minimap.TrackedObjectChanged;
        OnTrackedObjectRegistered -= minimap.RegisterTrackedObject;
        OnTrackedObjectUnregistered -= minimap.UnregisterTrackedObject;

        // Removes this minimap's icons for all current objects, since it no longer receives
        // unregister events.
        foreach (TrackedObject trackedObject in TrackedObjects)
        {
            minimap.UnregisterTrackedObject(trackedObject);
        }
    }
}
