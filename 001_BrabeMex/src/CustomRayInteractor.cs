using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Casts a ray from the controller, sends pointer clicks to UI colliders on the given layers and
/// draws the ray with a line.
/// </summary>
public class CustomRayInteractor : MonoBehaviour
{
    public Transform rayOrigin;
    public float rayLength = 10f;
    public LayerMask uiLayerMask;
    public LineRenderer lineRenderer;

    private GameObject lastHitObject;

    void OnEnable()
    {
        // Hooked to onBeforeRender so the ray follows the controller pose that is actually
        // rendered; it is unhooked on disable so no callback is left on a disabled object.
        Application.onBeforeRender += EarlyUpdate;
    }
    void OnDisable()
    {
        Application.onBeforeRender -= EarlyUpdate;
    }

    void Start()
    {
        lineRenderer.startWidth = 0.01f;
        lineRenderer.endWidth = 0.01f;
        // Index 0 is the ray origin and index 1 is the hit point or the far end.
        lineRenderer.positionCount = 2; // For start and end points

        // Set the material
        lineRenderer.material = new Material(Shader.Find("Sprites/Default"));
    
        // Set the color (make sure it's visible)
        lineRenderer.startColor = Color.white;
        lineRenderer.endColor = Color.white;
    }

    void EarlyUpdate()
    {
        // Raycast from the controller position
        Ray ray = new Ray(rayOrigin.position, rayOrigin.forward);

        // Only colliders on uiLayerMask count, and nothing past rayLength is hit.
        if (Physics.Raycast(ray, out RaycastHit hit, rayLength, uiLayerMask))
        {
            // A click is sent once when the ray first comes to rest on a collider.
            if (hit.collider.gameObject != lastHitObject)
            {
                lastHitObject = hit.collider.gameObject;
                HandleUIInteraction(hit);
            }
            DrawRay(ray.origin, hit.point); // Update the line to the hit point
        }
        else
        {
            lastHitObject = null;
            DrawRay(ray.origin, ray.origin + ray.direction * rayLength); // No hit, draw max length
        }
    }

    /// <summary>
    /// Hit points are world positions, but they are put into the screen-space position field of the
    /// pointer event.
    /// </summary>
    private void HandleUIInteraction(RaycastHit hit)
    {
        // Check if the object hit has a UI component
        if (hit.collider != null)
        {
            PointerEventData pointerData = new PointerEventData(EventSystem.current)
            {
                pointerId = -1, // Custom pointer ID
                position = hit.point,
            };

            // Simulate a pointer click event
            ExecuteEvents.Execute(hit.collider.gameObject, pointerData, ExecuteEvents.pointerClickHandler);
        }
    }

    private void DrawRay(Vector3 start, Vector3 end)
    {
        lineRenderer.SetPosition(0, start);
        lineRenderer.SetPosition(1, end);
    }
}
