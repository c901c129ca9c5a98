/*
 * Forces a ForensicsCamera back to regular mode and unbinds its external inputs. This runs when
 * PrepareForBriefcaseDespawn is called and again when the component is destroyed.
 */
using UnityEngine;

/// <summary>
/// Cleans up local camera/input state before a pooled briefcase is despawned.
/// </summary>
[DisallowMultipleComponent]
public sealed class BriefcaseCameraCleanupAdapter : MonoBehaviour
{
    private ForensicsCamera forensicsCamera;

    /// <summary>
    /// A null argument is ignored, so an injected camera never replaces one that is already stored.
    /// </summary>
    public void Initialize(ForensicsCamera camera)
    {
        if (camera != null)
        {
            forensicsCamera = camera;
        }
    }

    private void Awake()
    {
        FindCameraIfNeeded();
    }

    /// <summary>
    /// Searches only this GameObject, and only while no camera is stored, so a camera passed to
    /// Initialize takes precedence.
    /// </summary>
    private void FindCameraIfNeeded()
    {
        if (forensicsCamera == null)
        {
            forensicsCamera = GetComponent<ForensicsCamera>();
        }
    }

    public void PrepareForBriefcaseDespawn()
    {
        FindCameraIfNeeded();
        if (forensicsCamera == null)
        {
            return;
        }

        forensicsCamera.ForceReturnToRegularMode();
        forensicsCamera.UnbindExternalInputsForDespawn();
    }

    private void OnDestroy()
    {
        FindCameraIfNeeded();
        if (forensicsCamera == null)
        {
            return;
        }

        forensicsCamera.ForceReturnToRegularMode();
        forensicsCamera.UnbindExternalInputsForDespawn();
    }
}
