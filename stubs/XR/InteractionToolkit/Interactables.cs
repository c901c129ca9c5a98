// Stands in for XR Interaction Toolkit's interactable interfaces (IXRInteractable, IXRSelectInteractable, IXRHoverInteractable).
namespace UnityEngine.XR.Interaction.Toolkit.Interactables
{
    public interface IXRInteractable
    {
        Transform transform { get; }
    }

    public interface IXRSelectInteractable : IXRInteractable { }
    public interface IXRHoverInteractable : IXRInteractable { }
}
