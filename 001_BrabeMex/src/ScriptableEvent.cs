using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// An event kept as an asset, so that objects in a scene can listen to it without referencing
/// whoever raises it (a subtitle sequence, a UnityEvent set in the scene). Listeners add themselves
/// to onEventRaised; Raise calls them all.
/// </summary>
[CreateAssetMenu(fileName = "ScriptableEvent", menuName = "ScriptableObjects/ScriptableEvent")]
public class ScriptableEvent : ScriptableObject
{
    public UnityAction onEventRaised;

    public void Raise()
    {
        onEventRaised?.Invoke();
    }
}
