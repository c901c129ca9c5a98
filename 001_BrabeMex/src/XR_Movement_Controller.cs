using UnityEngine;

/// <summary>
/// Movement helpers shared by the XR and desktop movement controllers.
/// </summary>
public static class XR_Movement_Controller
{
    /// <summary>
    /// The transform's forward flattened onto the ground plane (not normalized); looking straight
    /// up or down falls back to its up vector flattened, so a direction is always given.
    /// </summary>
    public static Vector3 ConstrainedForward(Transform transform)
    {
        Vector3 forward = Vector3.ProjectOnPlane(transform.forward, Vector3.up);
        return forward.sqrMagnitude > 1e-6f ? forward : Vector3.ProjectOnPlane(transform.up, Vector3.up);
    }
}
