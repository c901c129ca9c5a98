using System;
using UnityEngine.Events;

/// <summary>
/// An event of a dial (AutohandDial) raised with <see cref="eventValue"/> while the dial's value
/// is within one snap step of it.
/// </summary>
[Serializable]
public class SpecifiedValueEvent
{
    public float eventValue;
    public UnityEvent<float> onValueReached = new UnityEvent<float>();
}
