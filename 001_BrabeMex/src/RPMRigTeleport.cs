using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.XR.Interaction.Toolkit.Interactables;
using UnityEngine.XR.Interaction.Toolkit.Interactors;

/// <summary>
/// Teleports the body by controller ray. Pressing a hand's activate action shows that hand's ray,
/// and releasing it jumps to the ray's target. Only one ray is shown at a time.
/// </summary>
public class RPMRigTeleport : MonoBehaviour
{
    /// <summary>
    /// Static instance of manager for quick access
    /// </summary>
    public static RPMRigTeleport Instance { get; private set; }

    /// <summary>
    /// Does the teleport use a fade
    /// </summary>
    [SerializeField]
    private bool UsesFade;

    /// <summary>
    /// Time that the fade lasts
    /// </summary>
    [SerializeField]
    private float TeleportFadeTime = 0.25f;

    /// <summary>
    /// Color of the fade effect
    /// </summary>
    [SerializeField]
    private Color TeleportFadeColor = Color.black;

    /// <summary>
    /// Body RB to get the position of the body to apply the height offset
    /// </summary>
    [SerializeField]
    private Rigidbody BodyRB;

    /// <summary>
    /// Position of the head camera to get the verticality offset
    /// </summary>
    [SerializeField]
    private Transform HeadCameraTransform;

    /// <summary>
    /// Offset that is added to each Teleport due to verticality
    /// </summary>
    [SerializeField]
    private float TeleportVerticalOffset = 0.1f;

    /// <summary>
    /// Ray used for Left Hand Teleporting
    /// </summary>
    [SerializeField]
    private XRRayInteractor LeftTeleportRay;

    /// <summary>
    /// Ray used for Right Hand Teleporting
    /// </summary>
    [SerializeField]
    private XRRayInteractor RightTeleportRay;

    /// <summary>
    /// Input Action used for Left Key Press Activation
    /// </summary>
    [Header("Left Activate Action")]
    [SerializeField]
    private InputAction LeftTeleportActivate;

    /// <summary>
    /// Input Action used for Left Key Let Go Deactivation
    /// </summary>
    [Header("Left Deactivate Action")]
    [SerializeField]
    private InputAction LeftTeleportDeactivate;

    /// <summary>
    /// Input Action used for Right Key Press Activation
    /// </summary>
    [Header("Right Activate Action")]
    [SerializeField]
    private InputAction RightTeleportActivate;

    /// <summary>
    /// Input Action used for Right Key Let Go Deactivation
    /// </summary>
    [Header("Right Deactivate Action")]
    [SerializeField]
    private InputAction RightTeleportDeactivate;

    /// <summary>
    /// Event that occurs when teleport is activated
    /// </summary>
    public UnityEvent ActivationEvent;

    /// <summary>
    /// Event that occurs when teleport is deactivated
    /// </summary>
    public UnityEvent DeactivationEvent;

    /// <summary>
    /// Local variable to check if player is teleporting or not to prevent more rays from being shown during another teleport
    /// </summary>
    [HideInInspector]
    public bool TeleportStarted;

    /// <summary>
    /// Both rays start hidden, so nothing is shown until an activate action fires.
    /// </summary>
    void OnEnable()
    {
        LeftTeleportActivate.Enable();
        LeftTeleportDeactivate.Enable();
        RightTeleportActivate.Enable();
        RightTeleportDeactivate.Enable();
        LeftTeleportActivate.performed += LeftActivated;
        RightTeleportActivate.performed += RightActivated;
        LeftTeleportDeactivate.performed += LeftDeactivated;
        RightTeleportDeactivate.performed += RightDeactivated;
        LeftTeleportRay.enabled = false;
        RightTeleportRay.enabled = false;
    }

    void Awake()
    {
        // Each Awake overwrites Instance, so with several in the scene the last one to wake is
        // returned.
        Instance = this;
    }

    void LeftActivated(InputAction.CallbackContext obj)
    {
        // While one ray is shown, a press on the other hand is ignored.
        if (!TeleportStarted)
        {
            RightTeleportRay.enabled = false;
            LeftTeleportRay.enabled = true;
            ActivationEvent.Invoke();
            TeleportStarted = true;
        }
    }

    void LeftDeactivated(InputAction.CallbackContext obj)
    {
        // A release counts only for the hand whose ray is showing. The other hand's release does
        // nothing.
        if (TeleportStarted && LeftTeleportRay.enabled == true)
        {
            LeftTeleportRay.enabled = false;
            TeleportStarted = false;
            StartCoroutine(TeleportRoutine(LeftTeleportRay));
            DeactivationEvent.Invoke();
        }
    }

    void RightActivated(InputAction.CallbackContext obj)
    {
        if (!TeleportStarted)
        {
            RightTeleportRay.enabled = true;
            LeftTeleportRay.enabled = false;
            ActivationEvent.Invoke();
            TeleportStarted = true;
        }
    }

    void RightDeactivated(InputAction.CallbackContext obj)
    {
        if (TeleportStarted && RightTeleportRay.enabled == true)
        {
            RightTeleportRay.enabled = false;
            TeleportStarted = false;
            StartCoroutine(TeleportRoutine(RightTeleportRay));
            DeactivationEvent.Invoke();
        }
    }

    /// <summary>
    /// Waits for the end of the frame. It then jumps only if the ray has a valid target and the
    /// head is not colliding; otherwise it returns before any fade starts.
    /// </summary>
    IEnumerator TeleportRoutine(XRRayInteractor Ray)
    {
        yield return new WaitForEndOfFrame();
        List<IXRInteractable> ValidTargets = new List<IXRInteractable>();
        Ray.GetValidTargets(ValidTargets);

        if (ValidTargets.Count < 1 || HeadCollisionManager.HeadColliding)
        {
            yield break;
        }

        if (UsesFade)
        {
            ColorFilter_Controller.FadePanelChange(TeleportFadeColor, TeleportFadeTime, true);
            yield return new WaitForSeconds(TeleportFadeTime);
        }
        // The body is made kinematic so physics does not move it while its position is set
        // directly.
        BodyRB.isKinematic = true;

        Vector3 HitPoint = Vector3.zero;

        // Targets are checked again after the fade wait, since the ray or the head may have
        // changed meanwhile. If this check fails, the fade is ended and physics is restored before
        // returning.
        Ray.GetValidTargets(ValidTargets);

        if (ValidTargets.Count < 1 || HeadCollisionManager.HeadColliding)
        {
            if (UsesFade)
            {
                ColorFilter_Controller.FadePanelChange(ColorFilter_Controller.CurrentColor, TeleportFadeTime, false);
            }
            BodyRB.isKinematic = false;
            yield break;
        }

        if (Ray.TryGetCurrent3DRaycastHit(out RaycastHit hit))
        {
            HitPoint = hit.point;
        }

        // The horizontal offset from body to head is subtracted so the head, not the body centre,
        // lands over the hit point. Example: head (1.2, 1.7, 0.5), body (1, 0, 0), hit (5, 0, 3)
        // and offset 0.1 give body (4.8, 0.1, 2.5).
        Vector3 PlayerCameraDiff = HeadCameraTransform.position - BodyRB.position;
        PlayerCameraDiff = new Vector3(PlayerCameraDiff.x, 0, PlayerCameraDiff.z);

        Vector3 VerticalOffset = new Vector3(0, TeleportVerticalOffset, 0);

        BodyRB.position = HitPoint - PlayerCameraDiff + VerticalOffset;

        if (UsesFade)
        {
            ColorFilter_Controller.FadePanelChange(ColorFilter_Controller.CurrentColor, TeleportFadeTime, false);
            yield return new WaitForSeconds(TeleportFadeTime);
        }
        BodyRB.isKinematic = false;

        yield return null;
    }

    /// <summary>
    /// Guards only the manual jumps. It is separate from TeleportStarted, so a ray jump can still
    /// run during a manual one.
    /// </summary>
    private bool isManuallyTeleporting = false;

    /// <summary>
    /// Public Function to manually teleport the player to the passed transform point
    /// </summary>
    /// <param name="Point">Target transform to teleport to</param>
    public void ManualTeleportPlayer(Transform Point)
    {
        if (!isManuallyTeleporting)
        {
            isManuallyTeleporting = true;
            StartCoroutine(TeleportRoutine(Point));
        }
    }

    /// <summary>
    /// Public Function to manually teleport the player to the passed transform point using its rotation as well
    /// </summary>
    /// <param name="Point">Target transform to teleport to</param>
    public void ManualTeleportPlayerWithRotation(Transform Point)
    {
        if (!isManuallyTeleporting)
        {
            isManuallyTeleporting = true;
            StartCoroutine(TeleportRoutineWithRotation(Point));
        }
    }

    /// <summary>
    /// Co-Routine that occurs when a player is trying to manually teleport to a provided location
    /// </summary>
    /// <param name="Point">Target transform to teleport to</param>
    protected IEnumerator TeleportRoutine(Transform Point)
    {
        // Always fades, whatever UsesFade says, and moves to Point.position with no head or
        // vertical offset. The jump takes about twice TeleportFadeTime, e.g. 0.5 s at 0.25.
        yield return new WaitForEndOfFrame();

        ColorFilter_Controller.FadePanelChange(TeleportFadeColor, TeleportFadeTime, true);
        yield return new WaitForSeconds(TeleportFadeTime);

        BodyRB.MovePosition(Point.position);

        ColorFilter_Controller.FadePanelChange(ColorFilter_Controller.CurrentColor, TeleportFadeTime, false);
        yield return new WaitForSeconds(TeleportFadeTime);

        // Cleared only once the fade back has finished, so calls made during either fade are
        // dropped.
        isManuallyTeleporting = false;

        yield return null;
    }

    protected IEnumerator TeleportRoutineWithRotation(Transform Point)
    {
        // Runs the same steps as TeleportRoutine(Transform): fade, MovePosition to Point.position
        // and MoveRotation to Point.rotation, fade back, then clear the flag.
        yield return new WaitForEndOfFrame();

        ColorFilter_Controller.FadePanelChange(TeleportFadeColor, TeleportFadeTime, true);
        yield return new WaitForSeconds(TeleportFadeTime);

        BodyRB.MovePosition(Point.position);
        BodyRB.MoveRotation(Point.rotation);

        ColorFilter_Controller.FadePanelChange(ColorFilter_Controller.CurrentColor, TeleportFadeTime, false);
        yield return new WaitForSeconds(TeleportFadeTime);

        isManuallyTeleporting = false;

        yield return null;
    }
}
