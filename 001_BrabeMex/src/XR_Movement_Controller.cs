using UnityEngine;

/// <summary>
/// Movement directions for the player rig.
/// </summary>
public static class XR_Movement_Controller
{
    /// <summary>
    /// The way the transform faces, kept to the ground plane (its vertical part removed; not
    /// normalised, and zero when it looks straight up or down).
    /// </summary>
    public static Vector3 ConstrainedForward(Transform transform)
    {
        return Vector3.ProjectOnPlane(transform.forward, Vector3.up);
    }
}
