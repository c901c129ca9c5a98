/// <summary>
/// Four callbacks for an interactor entering, exiting, selecting and deselecting.
/// </summary>
public interface IInteractable 
{
    void InteractorEnter(InteractorInfo other);
    void InteractorExit(InteractorInfo other);
    void InteractorSelect(InteractorInfo other);
    void InteractorDeselect(InteractorInfo other);
}
