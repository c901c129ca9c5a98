/*
 * Base class for objects that act on Interactables. Subclasses supply the Info value and the enter
 * and exit logic, while this class holds the lists of current and selected interactables and hands
 * them out by reference, so callers change the same lists. ProcessData publishes the current Info
 * through InfoChanged.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

[System.Serializable]
public class InteractorInfoEvent : UnityEvent<InteractorInfo> { }

public abstract class Interactor : MonoBehaviour
{
    List<Interactable> interactables = new List<Interactable>();

    public abstract InteractorInfo Info { get; }

    public InteractorInfoEvent InfoChanged;

    internal abstract void EnterInteractable(Interactable interactable);
    internal abstract void ExitInteractable(Interactable interactable);

    public List<Interactable> Interactables { get { return interactables; } }

    List<Interactable> selectedInteractables = new List<Interactable>();

    public List<Interactable> SelectedInteractables { get { return selectedInteractables; } }

    public void ProcessData()
    {
        // Info is read again on every call, so listeners receive whatever the subclass returns at
        // that moment.
        InfoChanged?.Invoke(Info);
    }
}
