/*
 * Draws a rigidbody's center of mass as a gizmo, in edit mode and play mode. The gizmo is a yellow
 * sphere with a black wire outline, red, green and blue lines along this transform's right, up and
 * forward, and a white line to this object's origin. It can also keep a marker transform at the
 * center of mass. The rigidbody is taken from this object when none is assigned.
 */
using UnityEngine;

[ExecuteAlways]
public class RigidbodyCOMVisualizer : MonoBehaviour
{
    [Header("Target")]
    [SerializeField] private Rigidbody rb;

    [Header("Gizmo")]
    [SerializeField] private bool drawWhenNotSelected = true;
    [SerializeField] private float sphereRadius = 0.08f;
    [SerializeField] private float axisLength = 0.25f;
    [SerializeField] private bool drawLineToObjectOrigin = true;
    [SerializeField] private bool drawLabel = true;

    [Header("Runtime Marker Optional")]
    [SerializeField] private Transform runtimeMarker;
    [SerializeField] private bool keepMarkerAtCOM = true;

    private void Reset()
    {
        rb = GetComponent<Rigidbody>();
    }

    private void OnValidate()
    {
        if (rb == null)
            rb = GetComponent<Rigidbody>();
    }

    private void Update()
    {
        // ExecuteAlways runs Update outside play mode, where the reference is fetched again if it
        // is missing.
        if (!Application.isPlaying && rb == null)
            rb = GetComponent<Rigidbody>();

        if (keepMarkerAtCOM && runtimeMarker != null && rb != null)
        {
            // At runtime this uses worldCenterOfMass; the gizmo computes the same point from the
            // local centerOfMass through the body's transform.
            runtimeMarker.position = rb.worldCenterOfMass;
        }
    }

    /// <summary>
    /// Exactly one of the two gizmo callbacks draws: this one whenever drawWhenNotSelected is set,
    /// the other only while the object is selected.
    /// </summary>
    private void OnDrawGizmos()
    {
        if (!drawWhenNotSelected)
            return;

        DrawCOMGizmo();
    }

    private void OnDrawGizmosSelected()
    {
        if (drawWhenNotSelected)
            return;

        DrawCOMGizmo();
    }

    private void DrawCOMGizmo()
    {
        if (rb == null)
            rb = GetComponent<Rigidbody>();

        if (rb == null)
            return;

        Vector3 worldCOM = rb.transform.TransformPoint(rb.centerOfMass);

        Gizmos.color = Color.yellow;
        Gizmos.DrawSphere(worldCOM, sphereRadius);
        Gizmos.color = Color.black;
        Gizmos.DrawWireSphere(worldCOM, sphereRadius);

        Gizmos.color = Color.red;
        // The axes follow this component's transform, which differs from the body's when rb
        // belongs to another object.
        Gizmos.DrawLine(worldCOM - transform.right * axisLength, worldCOM + transform.right * axisLength);

        Gizmos.color = Color.green;
        Gizmos.DrawLine(worldCOM - transform.up * axisLength, worldCOM + transform.up * axisLength);

        Gizmos.color = Color.blue;
        Gizmos.DrawLine(worldCOM - transform.forward * axisLength, worldCOM + transform.forward * axisLength);

        if (drawLineToObjectOrigin)
        {
            Gizmos.color = Color.white;
            Gizmos.DrawLine(transform.position, worldCOM);
        }
    }
}
