/*
 * Drives a forklift from the keyboard for desktop testing. Start can make the motherboard
 * drive-ready and spawn a follow camera. Each FixedUpdate polls WASD and the arrow keys into the
 * current* debug fields, then sends them to the motherboard's input callbacks and increment
 * methods. LateUpdate eases the camera toward an offset behind the forklift.
 * DefaultExecutionOrder(10000) makes this script's callbacks run after those of scripts at the
 * default order in each frame and physics step.
 */
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Simple desktop/debug driver for checking forklift motion, sound and machine state
/// without needing an XR headset or a full VR interaction setup.
///
/// Put this on the forklift root that has ForkliftMotherboard.
/// </summary>
[DefaultExecutionOrder(10000)]
public class ForkliftDesktopPhysicsTester : MonoBehaviour
{
    [Header("References")]
    [SerializeField] private ForkliftMotherboard motherboard;
    [SerializeField] private Rigidbody rb;

    [Header("Startup State")]
    [SerializeField] private bool makeDriveReadyOnStart = true;
    [SerializeField] private bool engineOn = true;
    [SerializeField] private ForkliftMotherboard.Gear startingGear = ForkliftMotherboard.Gear.Drive;
    [SerializeField] private bool parkingBrakeOff = true;
    [SerializeField] private bool wakeRigidbody = true;

    [Header("WASD Driving")]
    [SerializeField] private bool enableWASDDriving = true;

    [Tooltip("W = Drive gear, S = Reverse gear. This is usually what you want for quick testing.")]
    [SerializeField] private bool switchGearWithWAndS = true;

    [Tooltip("Drive value sent to ForkliftMotherboard.OnDrive while W or S is held.")]
    [SerializeField, Range(0f, 1f)] private float driveValue = 1f;

    [Tooltip("If W/S feel backward, toggle this.")]
    [SerializeField] private bool invertDriveGears = false;

    [Tooltip("Optional brake value when neither W nor S is held. Usually 0 for natural rolling tests.")]
    [SerializeField, Range(0f, 1f)] private float idleBrakeValue = 0f;

    [Tooltip("Optional brake value when W and S are held together.")]
    [SerializeField, Range(0f, 1f)] private float bothKeysBrakeValue = 1f;

    [SerializeField] private Key brakeKey = Key.LeftShift;

    [SerializeField] private float steerSensitivity = 3.5f;
    [SerializeField] private float steerReturnSpeed = 5f;
    [Header("Steering")]
    [SerializeField] private bool invertSteering = false;

    [Header("Fork / Tilt Arrow Controls")]
    [SerializeField] private bool enableArrowKeyForkControls = true;

    [Tooltip("If true, arrow key fork controls force the motherboard Operational value on.")]
    [SerializeField] private bool forceOperationalForForkControls = true;

    [SerializeField] private Key forkRaiseKey = Key.UpArrow;
    [SerializeField] private Key forkLowerKey = Key.DownArrow;
    [SerializeField] private Key tiltBackKey = Key.LeftArrow;
    [SerializeField] private Key tiltForwardKey = Key.RightArrow;

    [SerializeField, Range(0f, 1f)] private float forkControlValue = 1f;
    [SerializeField] private bool invertForkVertical = false;
    [SerializeField] private bool invertForkTilt = false;

    [Header("Camera")]
    [SerializeField] private bool spawnTestCamera = true;
    [SerializeField] private bool disableOtherAudioListeners = true;
    [SerializeField] private Vector3 cameraOffset = new Vector3(0f, 3.2f, -6.5f);
    [SerializeField] private Vector3 cameraLookOffset = new Vector3(0f, 1.2f, 0f);
    [SerializeField] private float cameraPositionSharpness = 10f;
    [SerializeField] private float cameraRotationSharpness = 12f;
    [SerializeField] private float cameraFieldOfView = 65f;

    [Header("Debug")]
    [SerializeField] private ForkliftMotherboard.Gear currentCommandedGear;
    [SerializeField] private float currentDrive = 0f;
    [SerializeField] private float currentBrake = 0f;
    [SerializeField] private float currentSteer = 0f;
    [SerializeField] private float currentForkVertical = 0f;
    [SerializeField] private float currentForkTilt = 0f;
    [SerializeField] private float currentSpeed = 0f;

    private Camera testCamera;
    private Transform cameraTransform;

    /// <summary>
    /// Unity calls Reset in the editor when the component is added or reset, filling both
    /// references from the same GameObject. Awake repeats this only for references left empty.
    /// </summary>
    private void Reset()
    {
        motherboard = GetComponent<ForkliftMotherboard>();
        rb = GetComponent<Rigidbody>();
    }

    private void Awake()
    {
        if (motherboard == null)
        {
            motherboard = GetComponent<ForkliftMotherboard>();
        }

        if (rb == null)
        {
            rb = GetComponent<Rigidbody>();
        }
    }

    private void Start()
    {
        if (this.makeDriveReadyOnStart)
        {
            MakeForkliftDriveReady();
        }

        if (this.spawnTestCamera)
        {
            SpawnOrSetupCamera();
        }
    }

    /// <summary>
    /// Input is polled and sent in the physics step, so the steering ramp below advances by
    /// Time.fixedDeltaTime.
    /// </summary>
    private void FixedUpdate()
    {
        if (motherboard == null)
        {
            return;
        }

        if (enableWASDDriving)
        {
            PollWASD();
            SendInputsToMotherboard();
        }

        if (enableArrowKeyForkControls)
        {
            PollArrowKeyForkControls();
            SendForkInputsToMotherboard();
        }

        if (rb != null)
        {
            currentSpeed = rb.linearVelocity.magnitude;
        }
    }

    private void LateUpdate()
    {
        if (spawnTestCamera && cameraTransform != null)
        {
            UpdateCamera();
        }
    }

    /// <summary>
    /// Also available from the component's context menu in the inspector.
    /// </summary>
    [ContextMenu("Make Forklift Drive Ready")]
    public void MakeForkliftDriveReady()
    {
        if (motherboard == null)
        {
            Debug.LogWarning("ForkliftDesktopPhysicsTester: No ForkliftMotherboard found.", this);
            return;
        }

        // The engine and parking brake are changed only when their flags are set. The gear is
        // always shifted to startingGear.
        if (engineOn)
        {
            motherboard.Operational = true;
        }

        if (parkingBrakeOff)
        {
            motherboard.HardSetParkingBrakeValue(0f);
        }

        SetGear(startingGear);

        if (rb != null)
        {
            // Turns the rigidbody non-kinematic with gravity so physics can move the forklift.
            rb.isKinematic = false;
            rb.useGravity = true;

            if (wakeRigidbody)
            {
                rb.WakeUp();
            }
        }

        currentDrive = 0f;
        currentBrake = 0f;
        currentSteer = 0f;
        currentForkVertical = 0f;
        currentForkTilt = 0f;

        // Sends zero on every input callback so the motherboard gets the same neutral input as the
        // cleared fields. A callback with no listeners is skipped.
        motherboard.OnDrive?.Invoke(0f);
        motherboard.OnBrake?.Invoke(0f);
        motherboard.OnParkingBrake?.Invoke(0f);
        motherboard.OnSteer?.Invoke(0f);

        Debug.Log("ForkliftDesktopPhysicsTester: Forklift made drive-ready for desktop physics testing.", this);
    }

    private void PollWASD()
    {
        Keyboard keyboard = Keyboard.current;

        // With no keyboard present, drive and steering drop to 0 at once instead of easing, and
        // the idle brake applies.
        if (keyboard == null)
        {
            currentDrive = 0f;
            currentBrake = idleBrakeValue;
            currentSteer = 0f;
            return;
        }

        bool wPressed = keyboard.wKey.isPressed;
        bool sPressed = keyboard.sKey.isPressed;
        bool aPressed = keyboard.aKey.isPressed;
        bool dPressed = keyboard.dKey.isPressed;

        bool brakePressed = keyboard[brakeKey].isPressed;

        // Precedence runs brake key, then W and S together, then W, then S, then nothing. For
        // example, W held with LeftShift gives drive 0 and brake bothKeysBrakeValue, 1 by default.
        if (brakePressed)
        {
            currentDrive = 0f;
            currentBrake = bothKeysBrakeValue;
        }
        else if (wPressed && sPressed)
        {
            currentDrive = 0f;
            currentBrake = bothKeysBrakeValue;
        }
        else if (wPressed)
        {
            currentDrive = driveValue;
            currentBrake = 0f;

            // Runs every physics step while the key is held. SetGear returns early once the gear
            // matches, so it shifts only on the first step.
            if (switchGearWithWAndS)
            {
                SetGear(invertDriveGears ? ForkliftMotherboard.Gear.Reverse : ForkliftMotherboard.Gear.Drive);
            }
        }
        else if (sPressed)
        {
            currentDrive = driveValue;
            currentBrake = 0f;

            if (switchGearWithWAndS)
            {
                SetGear(invertDriveGears ? ForkliftMotherboard.Gear.Drive : ForkliftMotherboard.Gear.Reverse);
            }
        }
        else
        {
            currentDrive = 0f;
            currentBrake = idleBrakeValue;
        }

        // A gives -1 and D gives +1, so holding both adds up to 0 and the wheel returns to centre.
        float desiredSteer = 0f;

        if (aPressed)
        {
            desiredSteer -= 1f;
        }

        if (dPressed)
        {
            desiredSteer += 1f;
        }

        if (invertSteering)
        {
            desiredSteer *= -1f;
        }

        // Turning in uses steerSensitivity and centring uses steerReturnSpeed. At a 0.02 s fixed
        // step, 3.5 moves 0.07 per step, so reaching full lock from 0 takes about 15 steps.
        // Returning at 5 moves 0.1 per step, 10 steps.
        float steerLerpSpeed = Mathf.Abs(desiredSteer) > 0.01f ? steerSensitivity : steerReturnSpeed;

        currentSteer = Mathf.MoveTowards(
            currentSteer,
            desiredSteer,
            steerLerpSpeed * Time.fixedDeltaTime
        );
    }

    private void PollArrowKeyForkControls()
    {
        // Cleared every step, so fork input lasts only while a key is held.
        currentForkVertical = 0f;
        currentForkTilt = 0f;

        Keyboard keyboard = Keyboard.current;

        if (keyboard == null)
        {
            return;
        }

        if (keyboard[forkRaiseKey].isPressed)
        {
            currentForkVertical += 1f;
        }

        if (keyboard[forkLowerKey].isPressed)
        {
            currentForkVertical -= 1f;
        }

        if (keyboard[tiltBackKey].isPressed)
        {
            currentForkTilt += 1f;
        }

        if (keyboard[tiltForwardKey].isPressed)
        {
            currentForkTilt -= 1f;
        }

        // Opposite keys cancel to 0 before scaling. Up alone with forkControlValue 0.5 gives 0.5,
        // which the invert flag turns into -0.5.
        currentForkVertical = Mathf.Clamp(currentForkVertical, -1f, 1f) * forkControlValue;
        currentForkTilt = Mathf.Clamp(currentForkTilt, -1f, 1f) * forkControlValue;

        if (invertForkVertical)
        {
            currentForkVertical *= -1f;
        }

        if (invertForkTilt)
        {
            currentForkTilt *= -1f;
        }
    }

    private void SendInputsToMotherboard()
    {
        if (motherboard == null)
        {
            return;
        }

        // Each step turns Operational on and releases any parking brake above 0.001, whatever
        // engineOn and parkingBrakeOff said at startup.
        if (!motherboard.Operational)
        {
            motherboard.Operational = true;
        }

        if (motherboard.ParkingBrakeValue > 0.001f)
        {
            motherboard.SetParkingBrakeOff();
        }

        motherboard.OnDrive?.Invoke(currentDrive);
        motherboard.OnBrake?.Invoke(currentBrake);
        // The parking brake input is sent as 0 on every step.
        motherboard.OnParkingBrake?.Invoke(0f);
        motherboard.OnSteer?.Invoke(currentSteer);
    }

    private void SendForkInputsToMotherboard()
    {
        if (motherboard == null)
        {
            return;
        }

        if (forceOperationalForForkControls && !motherboard.Operational)
        {
            motherboard.Operational = true;
        }

        // The 0.001 threshold skips the increment calls when no arrow key is held.
        if (Mathf.Abs(currentForkVertical) > 0.001f)
        {
            motherboard.IncrementVertical(currentForkVertical);
        }

        if (Mathf.Abs(currentForkTilt) > 0.001f)
        {
            motherboard.IncrementTilt(currentForkTilt);
        }

        // Wake the rigidbody while the forks are being moved.
        if (rb != null)
        {
            if (Mathf.Abs(currentForkVertical) > 0.001f || Mathf.Abs(currentForkTilt) > 0.001f)
            {
                rb.WakeUp();
            }
        }
    }

    private void SetGear(ForkliftMotherboard.Gear gear)
    {
        if (motherboard == null)
        {
            return;
        }

        // Keeps currentCommandedGear in sync even when no shift is needed. ShiftGear takes the
        // gear as its int value.
        if (motherboard.gear == gear)
        {
            currentCommandedGear = gear;
            return;
        }

        motherboard.ShiftGear((int)gear);
        currentCommandedGear = gear;
    }

    private void SpawnOrSetupCamera()
    {
        // Always creates a new camera object.
        GameObject cameraObject = new GameObject("Forklift Physics Test Camera");
        testCamera = cameraObject.AddComponent<Camera>();
        testCamera.fieldOfView = cameraFieldOfView;
        // The MainCamera tag makes this camera eligible for Camera.main.
        testCamera.tag = "MainCamera";

        AudioListener listener = cameraObject.AddComponent<AudioListener>();

        // Unity expects one active AudioListener. All others are disabled so this camera hears the
        // forklift.
        if (disableOtherAudioListeners)
        {
            AudioListener[] otherListeners = FindObjectsByType<AudioListener>(FindObjectsSortMode.None);

            foreach (AudioListener otherListener in otherListeners)
            {
                if (otherListener != listener)
                {
                    otherListener.enabled = false;
                }
            }
        }

        cameraTransform = cameraObject.transform;

        // Offsets are in the forklift's local space. The camera starts already in place and aimed,
        // so the first smoothed frame does not sweep in from the world origin.
        Vector3 startPosition = transform.TransformPoint(cameraOffset);
        Vector3 startLookTarget = transform.TransformPoint(cameraLookOffset);

        cameraTransform.position = startPosition;
        cameraTransform.rotation = Quaternion.LookRotation(startLookTarget - startPosition, Vector3.up);
    }

    private void UpdateCamera()
    {
        Vector3 desiredPosition = transform.TransformPoint(cameraOffset);
        Vector3 desiredLookTarget = transform.TransformPoint(cameraLookOffset);

        // 1 - exp(-k·dt) gives smoothing that is independent of frame rate. With k 10, one 60 fps
        // frame gives t ≈ 0.154 and one 30 fps frame gives about 0.283, the same as two 60 fps
        // frames (1 - 0.846²).
        float positionT = 1f - Mathf.Exp(-cameraPositionSharpness * Time.deltaTime);
        float rotationT = 1f - Mathf.Exp(-cameraRotationSharpness * Time.deltaTime);

        cameraTransform.position = Vector3.Lerp(cameraTransform.position, desiredPosition, positionT);

        // The look direction is measured from the already moved camera position.
        Vector3 lookDirection = desiredLookTarget - cameraTransform.position;

        // Skips rotation when the camera is within about 0.03 units of the look target, avoiding a
        // zero look vector.
        if (lookDirection.sqrMagnitude > 0.001f)
        {
            Quaternion desiredRotation = Quaternion.LookRotation(lookDirection.normalized, Vector3.up);
            cameraTransform.rotation = Quaternion.Slerp(cameraTransform.rotation, desiredRotation, rotationT);
        }
    }
}
