using System.Collections;
using UnityEngine;
using Autohand.Demo;
using NaughtyAttributes;
using UnityEngine.XR;

/// <summary>
/// A VR controller input component that activates teleportation.
/// Reads trigger input from the controller and initiates teleport sequence when pressed.
/// Add this component as a child of VRController objects.
/// </summary>
public class VXRLTeleportSource : MonoBehaviour {
    [Header("Teleport Source Configuration")]
    [Tooltip("The teleporter system to use. If null, will search for VXRLMovementTeleporter in scene.")]
    public VXRLMovementTeleporter teleporter;

    [Tooltip("The object to shoot the beam from (usually this transform, but can be a child)")]
    public Transform aimer;

    [Tooltip("This gameobject will match the position of the teleport point when aiming")]
    public VXRLTeleportIndicator indicator;

    [Tooltip("Optional: Used for anti-gravity detection. If null, uses global anti-grav detector from teleporter.")]
    public TeleportAntigravDetector tpAntigravDetector;

    [Header("Input Settings")]
    [Tooltip("XR Node for this controller (LeftHand or RightHand)")]
    [SerializeField] private XRNode xrNode = XRNode.RightHand;

    [Tooltip("Button to use for teleporting")]
    [SerializeField] private CommonButton button = CommonButton.primaryButton;

    [Header("Activation Settings")]
    [Tooltip("How long the button must be held before activating (prevents accidental clicks)")]
    [Min(0f)]
    public float pressTimeThreshold = 0.25f;

    [Header("Debug")]
    [ReadOnly, SerializeField] private bool isTeleporting = false;

    private InputDevice xrDevice;
    private bool initialized = false;
    private bool lastButtonState = false;
    private float currentPressTime = 0f;

    /// <summary>
    /// Is this teleport source ready to teleport?
    /// </summary>
    public bool IsManualTeleportReady {
        // Also blocked while the teleporter runs a sequence, including one started by another
        // source.
        get {
            return initialized &&
                   enabled &&
                   isActiveAndEnabled &&
                   teleporter != null &&
                   !isTeleporting &&
                   !teleporter.TeleportSequenceRunning;
        }
    }

    private void Awake() {
        // Auto-find aimer if not set
        if (aimer == null)
            aimer = transform;

        // Auto-find teleporter if not set
        if (teleporter == null) {
            teleporter = FindFirstObjectByType<VXRLMovementTeleporter>();
            if (teleporter == null) {
                Debug.LogWarning($"{nameof(VXRLTeleportSource)} on {gameObject.name} could not find {nameof(VXRLMovementTeleporter)} in scene!", this);
            }
        }

        // Apply anti-grav settings if detector is assigned
        if (tpAntigravDetector != null && teleporter) {
            // Applied once here; later changes to the multiplier are not picked up.
            tpAntigravDetector.SetPosition(teleporter.antiGravDistanceMultiplier);
        }
    }

    private void OnEnable() {
        AcquireDevice();
        // Unsubscribed in OnDisable; keep the pairs balanced so handlers never stack up.
        InputDevices.deviceConnected += OnDeviceConnected;
        InputDevices.deviceDisconnected += OnDeviceDisconnected;
    }

    private void OnDisable() {
        // Cancel any active teleport when disabled
        if (isTeleporting && teleporter != null) {
            teleporter.CancelTeleport();
            isTeleporting = false;
            currentPressTime = 0f;
        }

        InputDevices.deviceConnected -= OnDeviceConnected;
        InputDevices.deviceDisconnected -= OnDeviceDisconnected;
    }

    public void Start() {
        // Runs after every Awake has done its auto-find; disabling here stops Update for good.
        Initialize();
    }

    /// <summary>
    /// Initialize the teleport source.
    /// </summary>
    private void Initialize() {
        if (initialized)
            return;

        if (teleporter == null) {
            Debug.LogError($"{nameof(VXRLTeleportSource)} on {gameObject.name} has no teleporter assigned!", this);
            enabled = false;
            return;
        }

        if (aimer == null) {
            Debug.LogError($"{nameof(VXRLTeleportSource)} on {gameObject.name} has no aimer assigned!", this);
            enabled = false;
            return;
        }

        // Indicator is optional - teleport can still work without it
        if (indicator == null) {
            Debug.LogWarning($"{nameof(VXRLTeleportSource)} on {gameObject.name} has no indicator assigned! Teleport visuals will not work.", this);
        }

        initialized = true;
    }

    /// <summary>
    /// Check input state and handle teleport logic.
    /// </summary>
    private void Update() {
        if (!initialized || teleporter == null)
            return;

        bool currentButtonState = GetInputState();

        // Handle button press/release
        if (currentButtonState != lastButtonState) {
            lastButtonState = currentButtonState;

            // Button released - execute teleport if we were aiming
            if (!currentButtonState && isTeleporting) {
                // The flag clears at once, so a new hold can aim while the jump coroutine is still
                // running.
                StartCoroutine(ExecuteTeleport());
                isTeleporting = false;
                currentPressTime = 0f;
            }
        }

        // Track how long button is held
        if (currentButtonState) {
            // At 90 fps with a 0.25 s threshold, aiming starts on the 23rd held frame (23 × 0.0111
            // ≈ 0.256).
            currentPressTime += Time.deltaTime;

            // If we've held long enough, start aiming
            if (!isTeleporting && currentPressTime >= pressTimeThreshold) {
                // On failure the flag stays false and the start is retried every frame while held.
                if (StartTeleport()) {
                    isTeleporting = true;
                }
            }
        } else {
            // Button not pressed - reset timer
            if (currentPressTime > 0f) {
                currentPressTime = 0f;
            }
        }
    }

    /// <summary>
    /// Get the current input state from the XR controller.
    /// </summary>
    private bool GetInputState() {
        // Reacquire device if invalid
        if (!xrDevice.isValid) {
            // An invalid device reads as released, so losing the controller mid-aim fires the
            // teleport.
            xrDevice = InputDevices.GetDeviceAtXRNode(xrNode);
            if (!xrDevice.isValid)
                return false;
        }

        // An unsupported feature reads as not pressed.
        return xrDevice.TryGetFeatureValue(XRHandControllerLink.GetCommonButton(button), out bool pressed) && pressed;
    }

    /// <summary>
    /// Start the teleport targeting sequence.
    /// </summary>
    /// <returns>True if teleport sequence started successfully</returns>
    private bool StartTeleport() {
        if (teleporter == null)
            return false;

        return teleporter.StartTeleport(this);
    }

    /// <summary>
    /// Execute the teleport based on current teleport point.
    /// </summary>
    private IEnumerator ExecuteTeleport() {
        if (teleporter == null)
            yield break;

        yield return teleporter.Teleport();
    }

    /// <summary>
    /// Manually trigger teleport start (for non-VR input sources).
    /// </summary>
    public void ManualStartTeleport() {
        if (!isTeleporting && StartTeleport()) {
            isTeleporting = true;
            // lastButtonState is untouched, so the aim lasts until a manual execute or cancel, or
            // a physical press and release.
            currentPressTime = pressTimeThreshold; // Bypass hold requirement for manual trigger
        }
    }

    /// <summary>
    /// Manually trigger teleport execution (for non-VR input sources).
    /// </summary>
    public void ManualExecuteTeleport() {
        if (isTeleporting) {
            StartCoroutine(ExecuteTeleport());
            isTeleporting = false;
            currentPressTime = 0f;
        }
    }

    /// <summary>
    /// Manually cancel teleport (for non-VR input sources).
    /// </summary>
    public void ManualCancelTeleport() {
        if (isTeleporting && teleporter != null) {
            teleporter.CancelTeleport();
            isTeleporting = false;
            currentPressTime = 0f;
        }
    }

    /// <summary>
    /// Check if currently in teleport aiming mode.
    /// </summary>
    public bool IsTeleporting() {
        return isTeleporting;
    }

    private void OnDeviceConnected(InputDevice d) => AcquireDevice();
    private void OnDeviceDisconnected(InputDevice d) {
        // Only clears the device if it is the one gone; another device disconnecting leaves it in
        // place.
        if (!xrDevice.isValid)
            xrDevice = default;
    }

    private void AcquireDevice() {
        // May be invalid here; GetInputState retries every frame.
        xrDevice = InputDevices.GetDeviceAtXRNode(xrNode);
    }

    /// <summary>
    /// Change the XR node this controller listens to.
    /// </summary>
    public void ChangeXRNode(XRNode node) {
        // Changing the node does not cancel an aim in progress.
        xrNode = node;
        AcquireDevice();
    }
}
