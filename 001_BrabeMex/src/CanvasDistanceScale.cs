using UnityEngine;

/// <summary>
/// Grows a world-space panel with camera distance so it stays readable, easing the change over time
/// to avoid jitter.
/// </summary>
public class CanvasDistanceScale : MonoBehaviour
{
    [SerializeField] private float minDistance = 1f;  // Minimum distance where scaling starts
    [SerializeField] private float maxDistance = 4f;  // Maximum distance where scaling has full effect
    [SerializeField] private float maxScaleFactor = 1.2f; // Maximum size increase when far away
    [SerializeField] private float smoothTime = 0.2f; // Controls the smoothness of the scaling

    private Transform playerCameraTransform;
    private Vector3 originalScale;
    private float currentScale;
    private float scaleVelocity = 0f; // Used in SmoothDamp for smooth interpolation

    void Start()
    {
        originalScale = transform.localScale;
        currentScale = 1f; // Start at neutral scale
        // Needs a camera tagged MainCamera at Start; a camera swapped in later is not followed.
        playerCameraTransform = Camera.main.transform;
    }

    void LateUpdate()
    {
        float distance = Vector3.Distance(transform.position, playerCameraTransform.position);

        // Clamp the distance between min and max
        distance = Mathf.Clamp(distance, minDistance, maxDistance);

        // Normalize the distance between 0 (close) and 1 (far)
        float targetScale = Mathf.SmoothStep(1f, maxScaleFactor, (distance - minDistance) / (maxDistance - minDistance));

        // Smoothly interpolate the current scale toward the target scale
        currentScale = Mathf.SmoothDamp(currentScale, targetScale, ref scaleVelocity, smoothTime);

        // Apply the smoothed scale to the Canvas
        transform.localScale = originalScale * currentScale;
    }
}
