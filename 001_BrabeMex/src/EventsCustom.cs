using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

//Serializable Events with parameters for the hologram events and events in the future.
#region Custom Hologram Events
[System.Serializable]
public class HologramEvent : UnityEvent
{
}
#endregion

#region Custom Timestamp Events
/// <summary>
/// Parameterless UnityEvent subclasses marked Serializable so they show in the inspector and in
/// serialized lists.
/// </summary>
[System.Serializable]
public class TimestampEvent : UnityEvent
{
}

//Used for easier manipulation for future events
[System.Serializable]
public class TimestampDictionary
{
    /// <summary>
    /// The two lists are independent. Nothing here pairs an event with a timestamp or keeps their
    /// counts equal.
    /// </summary>
    public List<TimestampEvent> eventList = new List<TimestampEvent>();
    public List<double> timestamps = new List<double>();
}
#endregion
