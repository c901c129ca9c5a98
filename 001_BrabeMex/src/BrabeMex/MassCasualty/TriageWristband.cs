namespace BrabeMex.MassCasualty
{
  using System.Collections.Generic;
  using Estrada;
  using UnityEngine;
  using UnityEngine.Events;
  using UnityEngine.InputSystem;
  using VXRLInputSystem;

  /// <summary>
  /// Casts a ray from the wrist, highlights the nearest victim it hits, and applies tagValue to
  /// that victim when tagAction is performed.
  /// </summary>
  public class TriageWristband : MonoBehaviour
  {
    [SerializeField] private float maxRaycastDistance = 4f;
    [SerializeField] private bool showRaycastVisualization = true;
    [Header("Raycast Settings")]
    [SerializeField] private int skipFrames = 2; // Number of frames to skip between raycasts
    [Header("Visualization")]
    [SerializeField] private HighlightManager highlightVictim;
    [SerializeField] private LineRenderer raycastLineRenderer; // For visualizing the raycast

    [Header("Events")]
    public UnityEvent onHit;
    [Header("Events")]
    public UnityEvent onLeave;

    public TriageTag tagValue;
    public InputAction tagAction;

    private Camera mainCamera;
    private Victim currentVictim;
    private Victim lastVictim;
    private int currentFrame;
    private RaycastHit[] hitBuffer = new RaycastHit[32]; // Reusable buffer for raycast hits

    private void Awake()
    {
      // Cache main camera reference
      mainCamera = Camera.main;

      if (mainCamera == null)
      {
        // This fallback covers scenes with no camera tagged as main.
        mainCamera = FindFirstObjectByType<Camera>();
      }

      // Initialize line renderer for debugging raycasts
      if (raycastLineRenderer != null)
      {
        raycastLineRenderer.positionCount = 2;
        raycastLineRenderer.startWidth = 0.01f;
        raycastLineRenderer.endWidth = 0.01f;

        if (raycastLineRenderer.material == null)
        {
          raycastLineRenderer.material = new Material(Shader.Find("Sprites/Default"));
        }

        raycastLineRenderer.startColor = Color.yellow;
        raycastLineRenderer.endColor = Color.yellow;
        raycastLineRenderer.enabled = showRaycastVisualization;
      }
    }

    private void OnEnable()
    {
      tagAction.Enable();
      // Enable and subscribe are paired with Disable and unsubscribe in OnDisable, so repeated
      // enabling does not stack Tag handlers.
      tagAction.performed += Tag;

      // Enforce that the visualization is enabled when the script is enabled
      if (raycastLineRenderer != null && showRaycastVisualization)
      {
        raycastLineRenderer.enabled = true;
      }
    }

    private void OnDisable()
    {
      tagAction.Disable();
      tagAction.performed -= Tag;

      // Clean up when disabled
      if (currentVictim != null && highlightVictim != null)
      {
        highlightVictim.Remove(currentVictim.gameObject);
      }

      // Both are cleared so the next enable starts from "no victim", and the first victim hit
      // after that raises onHit again.
      currentVictim = null;
      lastVictim = null;

      // Force disable visualization when script is disabled
      if (raycastLineRenderer != null)
      {
        raycastLineRenderer.enabled = false;
      }
    }

    private void FixedUpdate()
    {
      // With skipFrames 2, a raycast runs on every second physics step. Any value of 1 or less
      // casts on every step.
      if (++currentFrame < skipFrames)
        return;

      currentFrame = 0;

      if (mainCamera == null)
      {
        mainCamera = Camera.main;

        if (mainCamera == null)
          return;
      }

      // Raycast from the full-screen controller
      var rayOrigin = transform.position;
      // In VR the ray follows the wrist direction; otherwise it follows where the camera is
      // looking, still starting from the wrist.
      var rayDirection = XR_Detector.IsVRSessionActive() ? transform.forward : mainCamera.transform.forward;

      // Reset buffer
      var hitCount = Physics.RaycastNonAlloc(rayOrigin, rayDirection, hitBuffer, maxRaycastDistance);

      // Calculate visualization end point
      Vector3 visualizationEndPoint = rayOrigin + rayDirection * maxRaycastDistance;

      // Find the closest victim and update visualization endpoint
      Victim closestVictim = null;
      float closestDistance = float.PositiveInfinity;

      if (hitCount > 0)
      {
        float closestHitDistance = float.PositiveInfinity;
        int closestHitIndex = -1;

        // Single pass through hits to find both closest actual hit and closest victim
        for (int i = 0; i < hitCount; i++)
        {
          var hit = hitBuffer[i];

          // Skip invalid hits or self-hits
          if (hit.collider == null || hit.collider.transform.IsChildOf(transform))
            continue;

          // Track closest actual hit for visualization
          if (hit.distance < closestHitDistance)
          {
            closestHitDistance = hit.distance;
            closestHitIndex = i;
          }

          // Check if it's a victim and closer than current closest victim
          if (hit.collider.TryGetComponent(out Victim victim) && hit.distance < closestDistance)
          {
            closestDistance = hit.distance;
            closestVictim = victim;
          }
        }

        // Update visualization to stop at the closest hit
        if (closestHitIndex >= 0)
        {
          visualizationEndPoint = hitBuffer[closestHitIndex].point;
        }
      }

      // Update visualization
      UpdateRaycastVisualization(rayOrigin, visualizationEndPoint);

      // currentVictim is set before Hit or Release runs, and lastVictim is updated only after, so
      // both methods see the old and new targets.
      currentVictim = closestVictim;

      if (currentVictim != lastVictim)
      {
        if (currentVictim == null)
        {
          Release();
        }
        else
        {
          Hit();
        }
      }

      lastVictim = currentVictim;
    }

    private void UpdateRaycastVisualization(Vector3 start, Vector3 end)
    {
      if (raycastLineRenderer != null)
      {
        if (showRaycastVisualization)
        {
          raycastLineRenderer.enabled = true;
          raycastLineRenderer.SetPosition(0, start);
          raycastLineRenderer.SetPosition(1, end);
        }
        else
        {
          raycastLineRenderer.enabled = false;
        }
      }
    }

    private void Hit()
    {
      // Moving straight from one victim to another removes the old highlight here, because Release
      // is not called in that case.
      if (lastVictim != null && highlightVictim != null)
      {
        highlightVictim.Remove(lastVictim.gameObject);
      }

      if (currentVictim != null && highlightVictim != null)
      {
        highlightVictim.Add(currentVictim.gameObject);
      }

      onHit?.Invoke();
    }

    private void Release()
    {
      if (lastVictim == null)
        return;

      if (highlightVictim != null)
      {
        highlightVictim.Remove(lastVictim.gameObject);
      }

      currentVictim = null;

      onLeave?.Invoke();
    }

    private void Tag(InputAction.CallbackContext context)
    {
      if (currentVictim == null)
        return;

      // The tag goes out as the enum name, for example "RED".
      currentVictim.SetTag(tagValue.ToString());
    }

  }
}
