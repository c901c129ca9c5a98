/*
 * Declares the four callbacks an interactor drives on an interactable: enter, exit, select and
 * deselect, each receiving the interactor's InteractorInfo.
 */
using UnityEngine;

public abstract class Interactable : MonoBehaviour
{
    public bool deselectOnInteractorExit;

    public abstract void InteractorEnter(InteractorInfo other);
    public abstract void InteractorExit(InteractorInfo other);
    public abstract void InteractorSelect(InteractorInfo other);
    public abstract void InteractorDeselect(InteractorInfo other);
}
