using TriLibCore.Extensions;
using UnityEngine;
using UnityEngine.Events;
using VXR;

/// <summary>
/// Object that allows player to select/interact with it using raycasts
/// </summary>
public class RaycastSelectableObject : MonoBehaviour
{
    [Header("Events")]
    public UnityEvent onInteract;
    
    /// <summary>
    /// Trigger onInteract event
    /// </summary>
    public void Interact()
    {
        // Called by RaycastHandPointer when input arrives while this object is under its ray.
        onInteract?.Invoke();
        Debug.Log("Trigger");
    }
}
