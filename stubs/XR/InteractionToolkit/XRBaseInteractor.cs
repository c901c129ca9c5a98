// Stands in for XR Interaction Toolkit's interactors (XRBaseInteractor, XRBaseInputInteractor, XRDirectInteractor): they hover and select only what a host or test sets; nothing is found by physics.
using System.Collections.Generic;
using UnityEngine.XR.Interaction.Toolkit.Interactables;

namespace UnityEngine.XR.Interaction.Toolkit.Interactors
{
    public abstract class XRBaseInteractor : MonoBehaviour
    {
        readonly List<IXRSelectInteractable> selected = new List<IXRSelectInteractable>();
        readonly List<IXRHoverInteractable> hovered = new List<IXRHoverInteractable>();
        readonly List<IXRInteractable> validTargets = new List<IXRInteractable>();

        public List<IXRHoverInteractable> interactablesHovered { get { return hovered; } }
        public IXRSelectInteractable firstInteractableSelected { get { return selected.Count > 0 ? selected[0] : null; } }
        public bool hasSelection { get { return selected.Count > 0; } }
        public virtual bool isHoverActive { get { return isActiveAndEnabled; } }
        public bool IsBlockedByInteractionWithinGroup() { return false; }

        public virtual void GetValidTargets(List<IXRInteractable> targets) { targets.Clear(); targets.AddRange(validTargets); }

        // Stand-in: what this interactor selects, hovers or aims at from now on.
        public void SetSelected(params IXRSelectInteractable[] interactables) { selected.Clear(); selected.AddRange(interactables); }
        public void SetHovered(params IXRHoverInteractable[] interactables) { hovered.Clear(); hovered.AddRange(interactables); }
        public void SetValidTargets(params IXRInteractable[] targets) { validTargets.Clear(); validTargets.AddRange(targets); }
    }

    public abstract class XRBaseInputInteractor : XRBaseInteractor
    {
    }

    public class XRDirectInteractor : XRBaseInputInteractor
    {
    }
}
