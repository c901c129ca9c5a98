using Autohand;
using UnityEngine;

/// <summary>
/// Locks the grabbable on this object: while locked it cannot be grabbed, and hands holding it let go.
/// </summary>
public class XR_Interactable_Lock : MonoBehaviour
{
    public void ToggleLock(bool locked)
    {
        if (!TryGetComponent(out Grabbable grabbable))
        {
            return;
        }

        grabbable.isGrabbable = !locked;
        if (locked)
        {
            grabbable.ForceHandsRelease();
        }
    }
}
