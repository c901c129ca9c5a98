/*
 * Drives first-person movement and looking for non-VR players: on desktop through Input System
 * actions, and on Android through an on-screen thumbstick, touch swipes and, optionally, the
 * attitude sensor. OnEnable registers input callbacks that cache move and look vectors. Update
 * applies desktop look, and FixedUpdate dispatches movement by CurrentPlatform, which
 * StartupRoutine picks once Photon is ready. Pitch and yaw accumulate in xRotation and yRotation,
 * which desktop look, swipe look and the gyro toggle routines all share. The focus action and seat
 * events gate movement through allowMovement and the crouch action, and a watch-style quick menu
 * is reparented to serve as a flat UI.
 */
using AbxrLib.Runtime.Services;
using Autohand;
using Newtonsoft.Json;
using Photon.Pun;
using System;
using System.Collections;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.EnhancedTouch;
using UnityEngine.Rendering;
using Touch = UnityEngine.InputSystem.EnhancedTouch.Touch;
using BrabeMex;
using BrabeMex.Startup;
using NaughtyAttributes;

public class VXRL_PlayerMovement_Desktop : MonoBehaviour, IDragHandler, IPointerDownHandler,IPointerUpHandler
{
    [Header("Movement Settings")]
    public float ControllerWalkSpeed = 3f;
    public float LookSpeed = 3;
    public float LookSpeed_Gamepad = 3;
    public bool UseGyroAim = true;
    [ShowIf("UseGyroAim")]
    public float LookSpeed_Gyro = 300;
    [ShowIf("UseGyroAim")]
    [SerializeField] float CalibrationTolerance = 0.9f;
    public bool UsePhoneJoystickMove = true;
    [ShowIf("UsePhoneJoystickMove")]
    public float LookSpeed_Swipe = 10;


    [Header("Player References")]
    public CharacterController playerController;
    public AutoHandPlayer AHplayerController;
    public PlayerSit playerSit;
    public Transform cameraTransform;
    public Transform playerAvatar;
    public MiniMenuLinker MenuLink;
    public DecoupledRigLinker VXRLRigLinker;

    [SerializeField]
    private UnityEngine.Rendering.RenderPipelineAsset urpAsset;
    private UnityEngine.Rendering.RenderPipelineAsset OriginalurpAsset;

    [ShowIf("UseGyroAim")]
    public UnityEvent GyroActiveEvent;
    [ShowIf("UseGyroAim")]
    [SerializeField] private Transform CalibrationArrowParent;
    [ShowIf("UseGyroAim")]
    [SerializeField] private Transform CalibrationArrow;
    public UnityEvent AndroidPhoneEvent;
    public UnityEvent DesktopEvent;
    public UnityEvent CreatorSpaceOn;
    [ShowIf("UsePhoneJoystickMove")]
    public ThumbstickController MoveStick;
    [HideInInspector]
    public bool TouchscreenMoving = false;
    [HideInInspector]
    public bool CanGyroWalk = false;

    [Header("Platfrom Switching. Use the bools to test in-editor!")]
    public PlatformType CurrentPlatform;
    public bool ManualAndroid = false;
    [ShowIf("ManualAndroid")]
    public bool ManualScreen = false;
    [Header("Multipliers for player tweaking. Don't modify in the inspector!")]
    public float WalkSpeed_Mult = 1;
    public float LookSpeed_Mult = 1;
    public float LookSpeed_Gamepad_Mult = 1;

    public InputAction MoveAction;
    [SerializeField] InputAction LookAction;
    [SerializeField] InputAction CrouchAction;
    [SerializeField] bool FocusToggle = false;
    [SerializeField] InputAction FocusAction;
    [SerializeField] InputAction MenuAction;
    [SerializeField] VXRLWatch QuickMenu;
    [SerializeField] GameObject QuickMenuParent;
    [SerializeField] LayerMask UILayer;
    public UnityEvent MenuEvent;
    public UnityEvent FocusToggleOnEvent;
    public UnityEvent FocusToggleOffEvent;
    public bool allowMovement = true;          // Determines if the player can move or not.
    public float gravity = -9.81f;          // Gravity value for the character movement.

    /// <summary>
    /// Base walk speed: ControllerWalkSpeed, or the AutoHand player's maxMoveSpeed times 100 when
    /// one is assigned, set in Start.
    /// </summary>
    private float speedValue;
    public Vector3 InitialDir;

    /// <summary>
    /// Euler angles captured at Start; FixedUpdate keeps the avatar's pitch and roll at these
    /// values and copies only the camera's yaw.
    /// </summary>
    private Vector3 startingRotation;
    /// <summary>
    /// Last values written by the input callbacks, used when polling the action returns nothing.
    /// </summary>
    private Vector2 movementInput;
    private Vector2 lookInput;

    /// <summary>
    /// Accumulated pitch (x, clamped to plus or minus 90) and yaw (y) in degrees; the yaw only
    /// reaches the camera when there is no CharacterController.
    /// </summary>
    private float xRotation = 0;
    private float yRotation = 0;

    /// <summary>
    /// When true, swipe deltas stop accumulating into xRotation and yRotation.
    /// </summary>
    private bool ScrollLock = false;

    [SerializeField] private TextMeshProUGUI LookReadout;

    /// <summary>
    /// Single active instance, claimed in OnEnable.
    /// </summary>
    private static VXRL_PlayerMovement_Desktop _instance;
    public static VXRL_PlayerMovement_Desktop Instance
    {
        get
        {
            return _instance;
        }
    }

    private void OnEnable()
    {

        // Check if an instance already exists.
        if (_instance != null && _instance != this)
        {
            // If an instance already exists and it's not this one, destroy this instance.
            Destroy(gameObject);
        }
        else
        {
            // If there is no existing instance, set this as the instance.
            _instance = this;

        }


        // The attitude sensor has to be enabled in the Input System before Screen_Movement can
        // read its attitude; OnDisable turns it back off.
        if (UseGyroAim && AttitudeSensor.current != null)
        {
            InputSystem.EnableDevice(AttitudeSensor.current);
        }

        MoveAction.Enable();
        // These callbacks only cache the vector; ReadMoveInput and ReadLookInput prefer a fresh
        // poll and fall back to the cached value.
        MoveAction.performed += ctx => movementInput = ctx.ReadValue<Vector2>();
        MoveAction.canceled += ctx => movementInput = Vector2.zero;

        LookAction.Enable();
        LookAction.performed += ctx => lookInput = ctx.ReadValue<Vector2>();
        LookAction.canceled += ctx => lookInput = Vector2.zero;

        CrouchAction.Enable();
        CrouchAction.performed += CrouchAction_performed;
        CrouchAction.canceled += CrouchAction_canceled;

        FocusAction.Enable();
        FocusAction.performed += FocusAction_performed;
        FocusAction.canceled += FocusAction_cancel;
        // When the player manager disables key controls, any focus state that froze movement is
        // ended.
        LocalPlayerManager.OnDisabledKeyControls += FocusAction_forceEnd;

        MenuAction.Enable();
        MenuAction.performed += MenuAction_performed;

        // The cursor is locked and hidden from the start; UnlockMouse reverses this.
        LockMouse();

        DisableCameraPoseDrivers();

        if (playerSit != null)
        {
            // While the player is seated, the crouch action is switched off, and it is switched
            // back on when they stand up; the avatar skips its height lerp just before sitting.
            playerSit.BeforeEnterSeat += LocalPlayerManager.GetInstance.avatarController.SkipLerpToCorrectHeight;
            playerSit.OnEnterSeat += CrouchAction.Disable;
            playerSit.OnExitSeat += CrouchAction.Enable;
        }
    }

    private void CrouchAction_canceled(InputAction.CallbackContext obj)
    {
        // Releasing crouch lets the avatar controller lerp back to its normal height.
        if (LocalPlayerManager.GetInstance.avatarController)
        {
            LocalPlayerManager.GetInstance.avatarController.LerpToCorrectHeight();
        }
    }

    private void CrouchAction_performed(InputAction.CallbackContext obj)
    {
        // Each press halves the current y of the seated offset, so repeated presses compound: 0.8
        // becomes 0.4, then 0.2.
        Vector3 currentSittingOffset = LocalPlayerManager.GetInstance.avatarController.seatedOffset.localPosition;
        Vector3 newSittingOffset = new Vector3(currentSittingOffset.x, currentSittingOffset.y / 2, currentSittingOffset.z);
        if (LocalPlayerManager.GetInstance.avatarController)
        {
            LocalPlayerManager.GetInstance.avatarController.seatedOffset.localPosition = newSittingOffset;
        }
    }

    private void OnDisable()
    {
        if (UseGyroAim && AttitudeSensor.current != null)
        {
            InputSystem.DisableDevice(AttitudeSensor.current);
        }
        MoveAction.Disable();
        LookAction.Disable();
        FocusAction.Disable();
        MenuAction.Disable();
        CrouchAction.Disable();
        // OnDisabledKeyControls is a static event on LocalPlayerManager, so the handler has to be
        // removed here or the event would keep calling this component.
        LocalPlayerManager.OnDisabledKeyControls -= FocusAction_forceEnd;
        if (playerSit != null)
        {
            playerSit.BeforeEnterSeat -= LocalPlayerManager.GetInstance.avatarController.SkipLerpToCorrectHeight;
            playerSit.OnEnterSeat -= CrouchAction.Disable;
            playerSit.OnExitSeat -= CrouchAction.Enable;
        }
    }

    private void MenuAction_performed(InputAction.CallbackContext obj)
    {
        // Toggles the quick menu's visibility; both references are checked because Start reparents
        // the menu under QuickMenuParent.
        if (QuickMenu && QuickMenuParent)
        {
            QuickMenu.gameObject.SetActive(!QuickMenu.gameObject.activeSelf);
        }
    }

    /// <summary>
    /// Public version of the same toggle, callable from UnityEvents or other scripts.
    /// </summary>
    public void MenuToggle()
    {
        if (QuickMenu && QuickMenuParent)
        {
            QuickMenu.gameObject.SetActive(!QuickMenu.gameObject.activeSelf);
        }
    }

    private void FocusAction_performed(InputAction.CallbackContext obj)
    {
        // Focus input is ignored while the player manager reports other key controls as off; when
        // no manager exists, it goes ahead.
        if (LocalPlayerManager.GetInstance && !LocalPlayerManager.GetInstance.OtherKeyControls)
        {
            return;
        }
        // In toggle mode each press flips movement and fires the matching event; in hold mode
        // movement is frozen only while the key is held and is restored in FocusAction_cancel.
        if (FocusToggle)
        {
            allowMovement = !allowMovement;
            if (allowMovement)
            {
                FocusToggleOffEvent.Invoke();
            }
            else
            {
                FocusToggleOnEvent.Invoke();
            }
        }
        else
        {
            allowMovement = false;
        }
    }
    private void FocusAction_cancel(InputAction.CallbackContext obj)
    {
        if (LocalPlayerManager.GetInstance && !LocalPlayerManager.GetInstance.OtherKeyControls)
        {
            return;
        }
        // In toggle mode the release does nothing, since the press has already flipped the state.
        if (FocusToggle)
        {
            return;
        }
        allowMovement = true;
    }
    /// <summary>
    /// Restores movement and fires the off event only when movement is currently off, so repeated
    /// calls don't fire the event again.
    /// </summary>
    private void FocusAction_forceEnd()
    {
        if (allowMovement)
        {
            return;
        }

        allowMovement = true;
        FocusToggleOffEvent.Invoke();
    }
    /// <summary>
    /// Mirror of FocusAction_forceEnd: freezes movement and fires the on event only when movement
    /// is currently on.
    /// </summary>
    private void FocusAction_forceStart()
    {
        if (!allowMovement)
        {
            return;
        }

        allowMovement = false;
        FocusToggleOnEvent.Invoke();
    }

    void Start()
    {
        // ControllerWalkSpeed is the default; an AutoHand player overrides it and starts the async
        // startup, which is not awaited, so Start returns at once. Platform detection and quick
        // menu setup happen only on this path.
        speedValue = ControllerWalkSpeed;
        startingRotation = transform.rotation.eulerAngles;
        if (AHplayerController)
        {
            speedValue = AHplayerController.maxMoveSpeed * 100;
            StartupRoutine();
        }
    }

    private async Task StartupRoutine()
    {
        // Yields once per frame until Photon is connected and ready; if the offline settings say
        // not to connect, it continues at once.
        while (!PhotonNetwork.IsConnectedAndReady && VXRLOfflineLabsSettings.ShouldConnectToPhoton)
        {
            await Task.Yield();
        }

        VXRSettingsManager.Instance.SeatedSetting = true;

        // Android, or ManualAndroid in the editor, selects touch controls; the ChromeOS check can
        // switch to Android_Keyboard unless ManualScreen forces screen mode.
        if (Application.platform == RuntimePlatform.Android || ManualAndroid)
        {

            AndroidPhoneEvent.Invoke();
            CurrentPlatform = PlatformType.Android_Screen;
            if (IsChromeOS())
            {
                if (!ManualScreen)
                {
                    CurrentPlatform = PlatformType.Android_Keyboard;
                }
            }

            if (urpAsset != null)
            {
                // The asset reaches the bool parameter through UnityEngine.Object's implicit bool
                // conversion, so this call is LoadURP(true) whenever the asset exists.
                LoadURP(urpAsset);
            }
        }

        // Desktop editors and players pick keyboard mode unless ManualAndroid is testing the
        // Android path; other platforms keep the CurrentPlatform set in the inspector.
        if (Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.OSXPlayer || Application.platform == RuntimePlatform.OSXEditor)
        {
            if (!ManualAndroid)
            {
                DesktopEvent.Invoke();
                CurrentPlatform = PlatformType.Desktop_Keyboard;
                DisableCameraPoseDrivers();

            }
        }

        // A session not started from the lobby or starting scene reads the creator space flag from
        // the scene's spawn point. Otherwise, outside the lobby, the flag comes from the
        // downloaded module, with CurrentModule preferred over CurrentStoredModule.
        if (!VXRLJoinState.Instance || !VXRLJoinState.Instance.BeganInLobbyOrStartingScene)
        {
            VXRLPlayerSpawnPoint SpawnPoint = FindAnyObjectByType<VXRLPlayerSpawnPoint>();
            if (SpawnPoint != null)
            {
                if (SpawnPoint.EnableCreatorSpaceFunctionality)
                {
                    EnableCreatorSpace();
                }
            }
        }
        else if (VXRLJoinState.Instance && VXRLDownloadState.Instance && !VXRLJoinState.Instance.IsInLobby)
        {
            if (VXRLDownloadState.Instance.CurrentModule != null || VXRLDownloadState.Instance.CurrentStoredModule != null)
            {
                VXRLModuleInfo ModuleInfo = VXRLDownloadState.Instance.CurrentModule;
                if (ModuleInfo == null)
                {
                    ModuleInfo = VXRLDownloadState.Instance.CurrentStoredModule;
                }
                if (ModuleInfo.IsCreatorSpaceInternally)
                {
                    EnableCreatorSpace();
                }
            }
        }
        // The watch menu becomes a flat screen menu: placed at the origin of QuickMenuParent,
        // given zero activation thresholds and moved to the UI layer. Its raycaster is turned on
        // and its pose provider off, and it stays hidden until the menu action shows it.
        QuickMenu.transform.parent = QuickMenuParent.transform;
        QuickMenu.transform.SetLocalPositionAndRotation(Vector3.zero, Quaternion.identity);
        QuickMenu.activateThreshold = 0;
        QuickMenu.deactivateThreshold = 0;
        ChangeObjectLayer(QuickMenu.gameObject, UILayer);
        QuickMenu.NonVR = true;
        QuickMenu.raycaster.enabled = true;
        QuickMenu.playerPoseProvider.enabled = false;
        QuickMenu.gameObject.SetActive(false);
        QuickMenu.watchObject.SetActive(true);
    }

    void EnableCreatorSpace()
    {
        CreatorSpaceOn.Invoke();
        if (!cameraTransform)
        {
            return;
        }
        // CreatorSpaceOn has already fired even if there is no camera; from here on, any
        // PhysicsRaycaster that is not an IgnoreTriggerPhysicsRaycaster is replaced by one.
        if (cameraTransform.TryGetComponent(out PhysicsRaycaster physicsRaycaster))
        {
            if (physicsRaycaster is not IgnoreTriggerPhysicsRaycaster)
            {
                // Disabling first stops it from handling events for the rest of this frame,
                // because Destroy only takes effect at the end of the frame.
                physicsRaycaster.enabled = false;
                Destroy(physicsRaycaster);
            }
        }
        {
            if (!cameraTransform.TryGetComponent(out IgnoreTriggerPhysicsRaycaster ignoreTriggerPhysicsRaycaster))
            {
                ignoreTriggerPhysicsRaycaster = cameraTransform.gameObject.AddComponent<IgnoreTriggerPhysicsRaycaster>();
            }
            // Clearing these bits stops pointer raycasts from the camera hitting the Hand and
            // NetworkedObject layers.
            ignoreTriggerPhysicsRaycaster.eventMask &= ~LayerMask.GetMask("Hand", "NetworkedObject");
        }
    }

    private static bool IsDesktopPlatform(PlatformType platform)
    {
        return platform == PlatformType.Desktop_Keyboard || platform == PlatformType.Desktop_Gamepad;
    }

    private void DisableCameraPoseDrivers()
    {
        if (!cameraTransform)
        {
            return;
        }

        // TrackedPoseDriver is matched by type name, so its type doesn't have to be referenced;
        // each match is disabled so it stops writing the camera pose that the look code sets.
        var components = cameraTransform.GetComponents<Behaviour>();
        for (int i = 0; i < components.Length; i++)
        {
            var b = components[i];
            if (b && b.GetType().Name == "TrackedPoseDriver")
            {
                b.enabled = false;
            }
        }
    }

    private Vector2 ReadMoveInput()
    {
        // A polled value with squared length above 0.0001 (length 0.01) wins; otherwise the last
        // callback value is used, which is zero after a cancel.
        Vector2 value = MoveAction.ReadValue<Vector2>();
        if (value.sqrMagnitude > 0.0001f)
        {
            return value;
        }
        return movementInput;
    }

    private Vector2 ReadLookInput()
    {
        Vector2 value = LookAction.ReadValue<Vector2>();
        if (value.sqrMagnitude > 0.0001f)
        {
            return value;
        }
        return lookInput;
    }

    private float GetDesktopLookSpeed()
    {
        // Gamepad look speed applies only while the right stick is deflected past length 0.1;
        // otherwise the mouse speed is used.
        bool usingGamepad = Gamepad.current != null && Gamepad.current.rightStick.ReadValue().sqrMagnitude > 0.01f;
        return usingGamepad ? LookSpeed_Gamepad * LookSpeed_Gamepad_Mult : LookSpeed * LookSpeed_Mult;
    }

    void Update()
    {
        // Look runs every frame, but only on desktop platforms and only while movement is allowed;
        // touch look runs inside Screen_Movement during FixedUpdate.
        if (!allowMovement)
        {
            return;
        }
        if (!IsDesktopPlatform(CurrentPlatform))
        {
            return;
        }

        Desktop_Look(ReadLookInput());
    }

    void FixedUpdate()
    {
        // When movement is frozen while input is still held, the cached input is cleared and a
        // zero move is sent to both controllers; later steps skip this because the input is now
        // zero.
        if (!allowMovement && movementInput != Vector2.zero)
        {
            movementInput = Vector2.zero;

            if (playerController)
            {
                playerController.Move(Vector3.zero);
            }
            if (AHplayerController)
            {
                AHplayerController.Move(Vector2.zero);
            }
        }



        if (allowMovement)
        {
            switch (CurrentPlatform)
            {
                // Android_Keyboard has no movement branch here.
                case PlatformType.Android_Keyboard:
                    break;
                case PlatformType.Desktop_Keyboard:
                case PlatformType.Desktop_Gamepad:
                    Desktop_Move(ReadMoveInput());
                    break;
                case PlatformType.Android_Screen:
                    Screen_Movement();
                    break;
            }
        }

        // The avatar copies only the camera's local yaw and keeps the pitch and roll it had at
        // Start.
        Vector3 correctedRotation = cameraTransform.localRotation.eulerAngles;
        correctedRotation.y = cameraTransform.localRotation.eulerAngles.y;
        correctedRotation.x = startingRotation.x;
        correctedRotation.z = startingRotation.z;

        if (playerAvatar)
        {
            playerAvatar.localRotation = Quaternion.Euler(correctedRotation);
        }

    }
    // Method to enable player movement.
    public void EnableMovement()
    {
        allowMovement = true;
    }

    //Player movement on the X/Z (function called by the input system action map )
    public void OnMove(InputAction.CallbackContext context)
    {
        movementInput = context.ReadValue<Vector2>();
    }


    // Method to disable player movement.
    public void DisableMovement()
    {
        allowMovement = false;
    }
    public void GyroWalk(bool toggle)
    {
        CanGyroWalk = toggle;
    }

    public void GyroAimToggle()
    {
        // Turning the gyro on runs GyroSetupCoroutine and turning it off runs CancelGyroRoutine;
        // each flips UseGyroAim after the next fixed step rather than immediately.
        if (!UseGyroAim)
        {
            StartCoroutine(GyroSetupCoroutine());
            StopCoroutine(CancelGyroRoutine());

        }
        else
        {
            StopCoroutine(GyroSetupCoroutine());
            StartCoroutine(CancelGyroRoutine());
        }
    }

    private IEnumerator GyroSetupCoroutine()
    {

        //Switch sightly later (to catch up with cancel gyro stuff)
        yield return new WaitForFixedUpdate();
        // Records the normalized ConstrainedForward of the camera at activation; CalibrateArrow
        // points the arrow at this heading until the camera lines up with it.
        InitialDir = XR_Movement_Controller.ConstrainedForward(cameraTransform).normalized;
        UseGyroAim = !UseGyroAim;

        // The arrow appears one second after the gyro takes over.
        yield return new WaitForSeconds(1);
        CalibrationArrowParent.gameObject.SetActive(true);

    }
    private IEnumerator CancelGyroRoutine()
    {
        yield return new WaitForFixedUpdate();
        // Touch look restarts from zero pitch and the camera's current yaw, so the view does not
        // jump back to the angles it held before the gyro moved the camera.
        xRotation = 0;
        yRotation = cameraTransform.localRotation.eulerAngles.y;
        UseGyroAim = !UseGyroAim;
    }

    private void CalibrateArrow()
    {
        if (CalibrationArrowParent.gameObject.activeSelf)
        {
            Debug.DrawRay(cameraTransform.position, cameraTransform.forward, Color.red);
            Debug.DrawRay(cameraTransform.position, InitialDir, Color.green);
            CalibrationArrow.rotation = Quaternion.LookRotation(InitialDir, Vector3.up);

            // With the default tolerance of 0.9 degrees, the arrow hides once camera forward is
            // within that angle of InitialDir; the check runs only while the arrow is visible.
            if (Vector3.Angle(cameraTransform.forward.normalized, InitialDir) < CalibrationTolerance)
            {
                CalibrationArrowParent.gameObject.SetActive(false);
            }
        }
    }

    Quaternion GyroToUnity(Quaternion q)
    {
        // Negating z and w is the usual conversion of a right-handed sensor attitude to Unity's
        // left-handed axes; Screen_Movement then rotates the result 90 degrees about x.
        return new Quaternion(q.x, q.y, -q.z, -q.w);
    }

    public static void LockMouse()
    {
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;
    }
    public static void UnlockMouse()
    {
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;
    }
    public void ScreenScrollLockToggle(bool Toggle)
    {
        ScrollLock = Toggle;
    }

    void Desktop_Move(Vector2 WalkVector)
    {
        if (playerController)
        {

            // The 2D input is mapped onto the player's facing: x to right, y to forward.
            Vector3 moveDir = playerController.transform.right * WalkVector.x + playerController.transform.forward * WalkVector.y;
            // FixedUpdate calls this, and there Time.deltaTime returns the fixed step. For
            // example, speed 3, multiplier 1 and a 0.02 step give 0.06 units per step along the
            // player's facing.
            playerController.Move(moveDir * (speedValue * WalkSpeed_Mult * Time.deltaTime));
        }

        if (AHplayerController)
        {
            // AutoHand receives the raw 2D vector scaled the same way, not a world-space
            // direction.
            AHplayerController.Move(WalkVector * (speedValue * WalkSpeed_Mult * Time.fixedDeltaTime), false,false);
        }
    }

    void Desktop_Look(Vector2 LookVector)
    {
        var speed = GetDesktopLookSpeed();
        float horizontalMovement = LookVector.x * speed * Time.deltaTime;
        float verticalMovement = LookVector.y * speed * Time.deltaTime;

        // Mouse up (positive y) lowers xRotation, which pitches the camera up. For example, y of 2
        // at speed 3 over 0.016 s subtracts 0.096 degrees.
        xRotation -= verticalMovement;
        yRotation += horizontalMovement;

        //Clamp the look
        xRotation = Mathf.Clamp(xRotation, -90, 90f);


        //Apply the rotations to the relative Pitch and Yaw objects
        if (DistanceGrabTester.TestModeEnabled)
        {
            // In distance-grab test mode the body yaws toward the test position and the camera
            // keeps only the accumulated pitch; without a CharacterController, the camera looks
            // straight at the target.
            Vector3 targetPos = DistanceGrabTester.TestPosition;
            if (playerController)
            {
                Vector3 bodyDirection = Quaternion.LookRotation(targetPos - playerController.transform.position).eulerAngles;
                playerController.transform.rotation = Quaternion.Euler(0, bodyDirection.y, 0);
                cameraTransform.localRotation = Quaternion.Euler(xRotation, 0f, 0);
            }
            else
            {
                cameraTransform.localRotation = Quaternion.LookRotation(targetPos - cameraTransform.position);
            }
        }
        else
        {
            if (playerController)
            {
                // With a CharacterController, yaw turns the body by this frame's delta and the
                // camera keeps only pitch; otherwise the camera carries both accumulated angles.
                playerController.transform.Rotate(Vector3.up * horizontalMovement);
                cameraTransform.localRotation = Quaternion.Euler(xRotation, 0f, 0);

            }
            else
            {
                cameraTransform.localRotation = Quaternion.Euler(xRotation, yRotation, 0);

            }
        }
    }

    void Screen_Movement()
    {
        //StickDirection
        Vector2 StickDirection = new Vector2(MoveStick.Horizontal(),MoveStick.Vertical());
        Vector2 ScreenLook = Vector2.zero;

        var TouchList = Touch.activeTouches;
        // A single touch counts as look input only when it is not on the stick. With two touches,
        // the second is used unless the stick reports finger 2, in which case the first is used.
        if (TouchList.Count == 1 && !MoveStick.Touched)
        {
            ScreenLook = ScreenSwipeCam(TouchList[0]);
        }
        if (TouchList.Count == 2 && MoveStick.TouchedFinger != 2)
        {
            ScreenLook = ScreenSwipeCam(TouchList[1]);
        }
        if (TouchList.Count == 2 && MoveStick.TouchedFinger == 2)
        {
            ScreenLook = ScreenSwipeCam(TouchList[0]);
        }

        //Move the Player
        if (playerController)
        {

            // Camera axes are flattened onto the ground plane, so looking up or down doesn't slow
            // the walk or push it off the ground.
            Vector3 flatForward = Vector3.ProjectOnPlane(cameraTransform.forward, Vector3.up).normalized;
            Vector3 flatRight = Vector3.ProjectOnPlane(cameraTransform.right, Vector3.up).normalized;
            Vector3 moveDir = flatRight * StickDirection.x + flatForward * StickDirection.y;
            playerController.Move(speedValue * Time.deltaTime * WalkSpeed_Mult * moveDir);
        }

        if (AHplayerController)
        {
            AHplayerController.Move(speedValue * Time.fixedDeltaTime * WalkSpeed_Mult * StickDirection, false,false);
        }

        //Swipe screenLook
        float xLookValue = ScreenLook.x * LookSpeed_Swipe * Time.deltaTime;
        // Pixel deltas become degrees: a 20 px swipe at speed 10 over 0.02 s gives 4 degrees.
        float yLookValue = ScreenLook.y * LookSpeed_Swipe * Time.deltaTime;
        if (!ScrollLock)
        {
            xRotation -= yLookValue;
            yRotation += xLookValue;
        }

        //Clamp the look
        xRotation = Mathf.Clamp(xRotation, -90f, 90f);
        // Without gyro, the swipe angles drive the view, and any calibration arrow left over from
        // an earlier gyro session is hidden.
        if (!UseGyroAim)
        {
            if (playerController)
            {
                playerController.transform.Rotate(Vector3.up * xLookValue);
                cameraTransform.localRotation = Quaternion.Euler(xRotation, 0f, 0);
            }
            else
            {
                cameraTransform.localRotation = Quaternion.Euler(xRotation, yRotation, 0);
            }

            //Just reset the arrow
            if (CalibrationArrowParent.gameObject.activeSelf)
            {
                CalibrationArrowParent.gameObject.SetActive(false);
            }
        }

        // When gyro aim is active, it overwrites the camera rotation from the sensor after the
        // swipe block has run, so the sensor takes precedence.
        if (UseGyroAim && AttitudeSensor.current != null && AttitudeSensor.current.enabled)
        {
            Quaternion attitude = AttitudeSensor.current.attitude.ReadValue();

            Quaternion correctedAttitude = GyroToUnity(attitude);

            // Fix axis mapping
            Quaternion fix = Quaternion.Euler(90f, 0f, 0f);
            Quaternion finalRotation = fix * correctedAttitude;

            CalibrateArrow();
            cameraTransform.localRotation = Quaternion.Slerp(cameraTransform.localRotation, finalRotation, Time.deltaTime * LookSpeed_Gyro);
        }

    }

    private Vector2 ScreenSwipeCam(Touch CurrentTouch)
    {
        Vector2 ScreenLook = Vector2.zero;
        // Only touches in the Moved phase contribute; began, stationary and ended touches give
        // zero look.
        if (CurrentTouch.phase == UnityEngine.InputSystem.TouchPhase.Moved)
        {
            float deltaY = CurrentTouch.delta.y;
            float deltaX = CurrentTouch.delta.x;
            ScreenLook = new Vector2(deltaX, deltaY);
        }
        return ScreenLook;
    }

    public void LoadURP(bool DoIt)
    {
        if (urpAsset != null & DoIt)
        {
            // The current default pipeline is saved so LoadURP(false) can restore it. Both
            // graphics and quality settings are assigned because a pipeline set on the quality
            // level takes precedence over the default.
            OriginalurpAsset = GraphicsSettings.defaultRenderPipeline;
            GraphicsSettings.defaultRenderPipeline = null;
            QualitySettings.renderPipeline = null;
            GraphicsSettings.defaultRenderPipeline = urpAsset;
            QualitySettings.renderPipeline = urpAsset;
        }
        if (DoIt == false)
        {
            // Restores whatever was saved; if LoadURP(true) never ran, the saved value is null and
            // both settings are cleared.
            GraphicsSettings.defaultRenderPipeline = null;
            QualitySettings.renderPipeline = null;
            GraphicsSettings.defaultRenderPipeline = OriginalurpAsset;
            QualitySettings.renderPipeline = OriginalurpAsset;
        }
    }

    private void ChangeObjectLayer(GameObject obj, LayerMask layerMask)
    {
        // Uses the lowest layer bit set in the mask, so a mask with bits 5 and 8 gives layer 5. An
        // empty mask logs an error and changes nothing; otherwise every descendant is set
        // recursively.
        int layer = -1;
        for (int i = 0; i < 32; i++)
        {
            if (layerMask == (layerMask | (1 << i)))
            {
                layer = i;
                break;
            }
        }

        if (layer != -1)
        {
            obj.layer = layer;

            foreach (Transform child in obj.transform)
            {
                ChangeObjectLayer(child.gameObject, layerMask);
            }
        }
        else
        {
            Debug.LogError("Layer in LayerMask does not exist!");
        }
    }

    public void OnDrag(PointerEventData eventData)
    {

    }

    public void OnPointerDown(PointerEventData eventData)
    {
        OnDrag(eventData);
    }

    public void OnPointerUp(PointerEventData eventData)
    {
    }

    bool IsChromeOS()
    {
        return false;
    }

    bool IsKeyboardConnected()
    {
        return false;
    }

    /// <summary>
    /// Desktop values get mouse or gamepad look in Update and movement in FixedUpdate;
    /// Android_Screen gets touch and gyro handling; Android_Keyboard is handled by neither.
    /// </summary>
    public enum PlatformType
    {
        Desktop_Keyboard,
        Desktop_Gamepad,
        Android_Screen,
        Android_Keyboard
    }
}
