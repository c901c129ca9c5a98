/*
 * Drives a hand-follow Transform from Input System actions so a desktop or mobile player can
 * position and rotate an Autohand hand without tracked controllers. OnEnable subscribes callbacks
 * that cache stick and scroll values and forward grab, squeeze, rotate-mode and recenter presses,
 * then starts StartupRoutine. StartupRoutine waits for Photon readiness or offline mode, forces
 * seating and points each hand's follow target at a platform-specific Transform. Update moves or
 * rotates HandFollower only while player movement is disallowed, clamps it to a box around
 * HandRestrictor, swaps the hand material near grabbables and raises off-center events.
 * CallStartupRoutine re-fetches both hands from AutoHandPlayer and reruns startup.
 */
using System.Collections;
using Autohand;
using NaughtyAttributes;
using Photon.Pun;
using RootMotion.FinalIK;
using UMA.CharacterSystem;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using BrabeMex.Areas;
using BrabeMex.Startup;

public class VXRL_Desktop_HandMover : MonoBehaviour
{
    /// <summary>
    /// This hand is steered by HandFollower on desktop, and its palm drives both the proximity
    /// material check and the highlighter distance.
    /// </summary>
    public Hand hand;
    public Hand InactiveHand;
    [SerializeField] private SkinnedMeshRenderer HandMesh;
    [SerializeField] private Material AltHandMaterial;
    [SerializeField] private Material HoverHandMaterial;

    [SerializeField] private VXRL_PlayerMovement_Desktop PlayerComponent;
    public Transform HandFollower;
    public Transform InactiveHandFollower_L;
    public Transform InactiveHandFollower_R;

    /// <summary>
    /// This marker is shown while the palm is more than HighlightFollowerDistance from
    /// HandFollower, for example when physics holds the hand back from its follow point.
    /// </summary>
    [ShowIf("UseHighlight")] [SerializeField]
    private GameObject HandFollower_Highlighter;

    [ShowIf("UseHighlight")] [SerializeField]
    private float HighlightFollowerDistance;

    VRIK vrik;

    [Header("For moving the hand vertically")]
    public InputAction UpDownAction;
    [Header("For grabbin'")] public InputAction GrabAndReleaseAction;
    [Header("For squeezin'")] public InputAction SqueezeAction;
    [Header("For moving the hand laterally")] [SerializeField]
    private InputAction HandMoveAction;

    [Header("For rotating the hand")] [SerializeField]
    private InputAction RotateAction_Vector;

    [Header("For toggling Rotate on and off")] [SerializeField]
    private InputAction RotateAction_Toggle;

    [Header("Recenter hand")] [SerializeField]
    private InputAction ResetAction;

    /// <summary>
    /// Set between performed and canceled of RotateAction_Toggle; while it is set, look input
    /// rotates HandFollower instead of moving it.
    /// </summary>
    [SerializeField] private bool IsRotating;

    /// <summary>
    /// These hold the last values from the move, rotate and up-down callbacks, reset to zero on
    /// canceled, and feed the gamepad branch of Update.
    /// </summary>
    private Vector2 HandVector;
    private Vector2 RotateVector;
    private float ScrollVector;
    [SerializeField] private Transform OriginPoint;
    [SerializeField] private Transform HandRestrictor;

    public UnityEvent RotateOn;
    public UnityEvent RotateOff;
    public UnityEvent HandOffCenter;
    public UnityEvent HandCenter;
    /// <summary>
    /// Set by OnEnable and by recentering, and cleared when HandFollower first drifts past
    /// OffCenterThreshold, so HandOffCenter fires once per departure.
    /// </summary>
    private bool Centered;
    
    public bool useAlternativeMaterial = true;
    public LayerMask LayersToHighlight = -1;
    
    public float UpDownSpeed_Scroll = 1f;
    public float UpDownSpeed_Button = 1f;
    public float UpDownSpeed_Gamepad = 1f;
    public float ForwardBackSpeed = 1f;
    public float ForwardBackSpeed_Gamepad = 1f;
    public float RotateSpeed = 1f;
    public float RotateSpeed_Gamepad = 1f;
    
    /// <summary>
    /// These runtime multipliers apply on top of the base speeds, and each product is then scaled
    /// by Time.deltaTime in Update.
    /// </summary>
    [Header("Multipliers for player tweaking. Don't modify in the inspector!")]
    public float UpDownSpeed_Scroll_Mult = 1f;
    public float UpDownSpeed_Button_Mult = 1f;
    public float UpDownSpeed_Gamepad_Mult = 1f;
    public float ForwardBackSpeed_Mult = 1f;
    public float ForwardBackSpeed_Gamepad_Mult = 1f;
    public float RotateSpeed_Mult = 1f;
    public float RotateSpeed_Gamepad_Mult = 1f;
    
    /// <summary>
    /// Fraction of avatar height that is subtracted from pelvis height to place the inactive hand.
    /// </summary>
    private float handHipOffset = 0.03f;

    [Header("If the hand is occupied by physics, show where the follow point is still!")]
    public bool UseHighlight = true;
    
    /// <summary>
    /// Box limits in HandRestrictor's local space, used by ClampTransform; the negative bounds
    /// cover left, down and back.
    /// </summary>
    [SerializeField] [Range(-1f,0f)] private float MaxXDistanceLeft = -0.1f;
    [SerializeField] [Range(0f,1f)] private float MaxXDistanceRight = 0.1f;
    [SerializeField] [Range(0f,1f)] private float MaxYDistanceUp = 0.1f;
    [SerializeField] [Range(-1f,0f)] private float MaxYDistanceDown = -0.1f;
    [SerializeField] [Range(0f,1f)] private float MaxZDistanceForward = 0.1f;
    [SerializeField] [Range(-1f,0f)] private float MaxZDistanceBack = -0.1f;
    /// <summary>
    /// World distance between OriginPoint and HandFollower beyond which HandOffCenter fires.
    /// </summary>
    [SerializeField][Range(0f,0.5f)] private float OffCenterThreshold = 0.1f;

    private void OnEnable()
    {
        // The performed and canceled lambdas keep HandVector, RotateVector and ScrollVector
        // mirroring the current input, and set them to zero when it is released.
        HandMoveAction.Enable();
        HandMoveAction.performed += ctx => HandVector = ctx.ReadValue<Vector2>();
        HandMoveAction.canceled += ctx => HandVector = Vector2.zero;
        
        RotateAction_Vector.Enable();
        RotateAction_Vector.performed += ctx => RotateVector = ctx.ReadValue<Vector2>();
        RotateAction_Vector.canceled += ctx => RotateVector = Vector2.zero;

        UpDownAction.Enable();
        UpDownAction.performed += ctx => ScrollVector = ctx.ReadValue<float>();
        UpDownAction.canceled += ctx => ScrollVector = 0;
        
        RotateAction_Toggle.Enable();
        RotateAction_Toggle.performed += RotateAction_performed;
        RotateAction_Toggle.canceled += RotateAction_cancel;
        
        GrabAndReleaseAction.Enable();
        GrabAndReleaseAction.performed += GrabAndReleaseAction_performed;
        GrabAndReleaseAction.canceled += GrabAndReleaseAction_canceled;
        
        SqueezeAction.Enable();
        SqueezeAction.performed += SqueezeAction_performed;
        SqueezeAction.canceled += SqueezeAction_canceled;
        
        ResetAction.Enable();
        ResetAction.performed += ResetAction_performed;
        
        // Starts the follower at the origin pose and reports it as centered before startup assigns
        // any follow targets.
        HandFollower.localPosition = OriginPoint.localPosition;
        HandFollower.localRotation = OriginPoint.localRotation;
        HandCenter.Invoke();
        Centered = true;

        StartCoroutine(StartupRoutine());
    }

    private void OnDisable()
    {
        // Disabling the actions stops their callbacks, so grab, squeeze and rotate mode are no
        // longer driven while the component is off.
        HandMoveAction.Disable();
        RotateAction_Vector.Disable();
        UpDownAction.Disable();
        RotateAction_Toggle.Disable();
        GrabAndReleaseAction.Disable();
        SqueezeAction.Disable();
        ResetAction.Disable();
    }

    public void CallStartupRoutine()
    {
        // Takes the right hand as the controlled hand and the left as the inactive one; the
        // coroutine starts only if this behaviour is active, since StartCoroutine needs that.
        hand = AutoHandPlayer.Instance.handRight;
        InactiveHand = AutoHandPlayer.Instance.handLeft;
        HandMesh = AutoHandPlayer.Instance.transform.parent.GetComponentInChildren<SkinnedMeshRenderer>();
        if (isActiveAndEnabled) StartCoroutine(StartupRoutine());
    }

    IEnumerator StartupRoutine()
    {
        // Polls each frame until Photon is connected and ready, or settings say Photon is not
        // used, so seating and follow targets are set only after that point.
        yield return new WaitUntil(() => PhotonNetwork.IsConnectedAndReady || (!VXRLOfflineLabsSettings.ShouldConnectToPhoton));
        LocalPlayerManager.GetInstance.SetForceSeated(LocalPlayerManager.ForceSeatedReason.DesktopRig, true);

        // On Android both hands follow the inactive follower Transforms, and on Windows and macOS
        // the right hand follows the movable HandFollower. Other platforms leave the follow
        // targets unchanged.
        if (Application.platform == RuntimePlatform.Android)
        {
            hand.follow = InactiveHandFollower_R;
            InactiveHand.follow = InactiveHandFollower_L;
        }
        
        if (Application.platform == RuntimePlatform.WindowsEditor || 
            Application.platform == RuntimePlatform.WindowsPlayer ||
            Application.platform == RuntimePlatform.OSXPlayer ||
            Application.platform == RuntimePlatform.OSXEditor)
        {
            hand.follow = HandFollower;
            InactiveHand.follow = InactiveHandFollower_L;
            if (useAlternativeMaterial)
                HandMesh.material = AltHandMaterial;
        }
        
        UpdateInactiveHand();
    }

    public void UpdateInactiveHand()
    {
        // Returns without any change if there is no follow target or settings are not ready, and
        // nothing here retries later.
        if(InactiveHand.follow == null) return;
        if (!VXRSettingsManager.IsReady) return;
        
        // VRIK is looked up on the avatar once and then cached.
        if (vrik == null)
        {
            vrik = LocalPlayerManager.GetInstance.avatarController.umaAvatar.GetComponent<VRIK>();
        }

        if (vrik == null)
        {
            Debug.LogError("Could not get reference to VRIK");
            return;
        }
        
        float AvatarHeight = LocalPlayerManager.GetInstance.avatarController.HeightSettingToDNAHeight(VXRSettingsManager.Instance.HeightSetting);
        // Only Y changes, becoming pelvis height minus handHipOffset times the height value; for
        // example, pelvis 1.0 and height 1.8 give 1.0 − 0.054 = 0.946.
        InactiveHand.follow.position = new Vector3(InactiveHand.follow.position.x,vrik.references.pelvis.position.y-handHipOffset*AvatarHeight, InactiveHand.follow.position.z);
    }

    void HandMatForcer()
    {
        Collider[] overlaps = new Collider[128];
        // The sphere has radius reachDistance and is centred half that distance ahead of the palm.
        // It checks the highlight layers minus the hand's ignored grab layers, includes triggers,
        // and c is the number of colliders written.
        var c = Physics.OverlapSphereNonAlloc(hand.palmTransform.position + (hand.palmTransform.forward * (hand.reachDistance/2)), hand.reachDistance, overlaps, LayersToHighlight & ~ hand.ignoreGrabCheckLayers, QueryTriggerInteraction.Collide);
        // With no hits, the alternate material is shown.
        if (c < 1)
        {
            if (HandMesh.material != AltHandMaterial)
                HandMesh.material = AltHandMaterial;
            return;
        } 
        
        foreach (var overlap in overlaps)
        {
            // NonAlloc fills slots from the start, so the first empty slot ends the scan.
            if (overlap == null) return;
            // A Grabbable switches the mesh to the hover material and stops the scan. A collider
            // without one sets the alternate material and the scan continues, so a later Grabbable
            // can still switch it to hover.
            if (overlap.TryGetComponent(out Grabbable grabbable))
            {
                if (HandMesh.material != HoverHandMaterial)
                {
                    HandMesh.material = HoverHandMaterial;
                    return;
                }
            }
            else
            {
                if(HandMesh.material != AltHandMaterial)
                    HandMesh.material = AltHandMaterial;
            }
        }
    }
    
    void SqueezeAction_canceled(InputAction.CallbackContext obj)
    {
        hand.Unsqueeze();
    }
    void SqueezeAction_performed(InputAction.CallbackContext obj)
    {
        hand.Squeeze();
    }

    void ResetAction_performed(InputAction.CallbackContext obj)
    {
        // Recentering is ignored when a LocalPlayerManager exists and OtherKeyControls is off.
        if (LocalPlayerManager.GetInstance && !LocalPlayerManager.GetInstance.OtherKeyControls)
            return;
        HandFollower.localPosition = OriginPoint.localPosition;
        HandFollower.localRotation = OriginPoint.localRotation;
        HandCenter.Invoke();
        Centered = true;
    }

    void GrabAndReleaseAction_canceled(InputAction.CallbackContext obj)
    {
        hand.Release();
    }

    /// <summary>
    /// Grab runs on press and Release on cancel, so the hand holds only while the button is down.
    /// </summary>
    void GrabAndReleaseAction_performed(InputAction.CallbackContext obj)
    {
        hand.Grab();
    }

    /// <summary>
    /// These public entry points let UI or event wiring grab and release without going through the
    /// input action.
    /// </summary>
    public void TryGrab()
    {
        hand.Grab();
    }
    
    public void Release()
    {
        hand.Release();
    }
    
    void RotateAction_performed(InputAction.CallbackContext obj)
    {
        IsRotating = true;
        RotateOn.Invoke();
    }

    void RotateAction_cancel(InputAction.CallbackContext obj)
    {
        IsRotating = false;
        RotateOff.Invoke();
    }

    void ClampTransform()
    {
        // Works in HandRestrictor's local space, so the limits follow its position, rotation and
        // scale. For example, a local x of 0.25 with MaxXDistanceRight 0.1 becomes 0.1 before
        // converting back to world space.
        Vector3 ClampedPosition = HandRestrictor.InverseTransformPoint(HandFollower.position);
        ClampedPosition.x = Mathf.Clamp(ClampedPosition.x, MaxXDistanceLeft, MaxXDistanceRight);
        ClampedPosition.y = Mathf.Clamp(ClampedPosition.y, MaxYDistanceDown, MaxYDistanceUp);
        ClampedPosition.z = Mathf.Clamp(ClampedPosition.z, MaxZDistanceBack, MaxZDistanceForward);
        HandFollower.position = HandRestrictor.TransformPoint(ClampedPosition);
    }

    void Update()
    {
        var gamepad = Gamepad.current;
        // True only on frames with mouse motion, scroll or a new key press; on every other frame
        // the gamepad branch runs on the cached input values.
        bool controlsMKB = (Mouse.current != null && (Mouse.current.delta.ReadValue() != Vector2.zero ||
                                                      Mouse.current.scroll.value != Vector2.zero ||
                                                      Keyboard.current.anyKey.wasPressedThisFrame));
        
        float UpDownSpeed = 0f;


        if (useAlternativeMaterial)
        {
            HandMatForcer();
        }
        

        // Dirty but functional
        if (UseHighlight)
        {
            // The highlighter shows whenever the palm lags the follower by more than
            // HighlightFollowerDistance, and SetActive is called only when its state changes.
            if (hand != null && Vector3.Distance(hand.palmTransform.position, HandFollower.position) > HighlightFollowerDistance)
            {
                if (!HandFollower_Highlighter.activeSelf)
                {
                    HandFollower_Highlighter.SetActive(true);
                }
            }
            else
            {
                if (HandFollower_Highlighter.activeSelf)
                {
                    HandFollower_Highlighter.SetActive(false);   
                }
            }
        }
        
        // Hand input is ignored entirely while the player is allowed to move.
        if (!PlayerComponent.allowMovement)
        {
            if (Centered && Vector3.Distance(OriginPoint.position, HandFollower.position) > OffCenterThreshold)
            {
                HandOffCenter.Invoke();
                Centered = false;
            }
            
            // Button up-down speed applies when no scroll arrived this frame; otherwise the mouse
            // branch below replaces it with scroll speed.
            if (Mouse.current == null || Mouse.current.scroll.value == Vector2.zero)
            {
                UpDownSpeed = ScrollVector * UpDownSpeed_Button * UpDownSpeed_Button_Mult;
            }
            

        if (controlsMKB)
            {
                


                Vector2 move = HandMoveAction.ReadValue<Vector2>(); 
                // A near-zero polled value falls back to the vector cached by the callback.
                if (move.sqrMagnitude <= 0.0001f) move = HandVector;
                
                Vector2 rotate = RotateAction_Vector.ReadValue<Vector2>(); 
                if (rotate.sqrMagnitude <= 0.0001f) rotate = RotateVector;
                
                // move.x goes to local X and move.y to local Z; for example, move (1, 0) with
                // speed 1, multiplier 1 and deltaTime 0.02 shifts X by 0.02.
                float f = move.x * ForwardBackSpeed * ForwardBackSpeed_Mult * Time.deltaTime;
                float g = move.y * ForwardBackSpeed * ForwardBackSpeed_Mult * Time.deltaTime;
                float h = rotate.x * RotateSpeed * RotateSpeed_Mult * Time.deltaTime;
                float i = rotate.y * RotateSpeed * RotateSpeed_Mult * Time.deltaTime;

                if (Mouse.current.scroll.value != Vector2.zero)
                {
                    UpDownSpeed = ScrollVector * UpDownSpeed_Scroll * UpDownSpeed_Scroll_Mult;
                }

                if (!IsRotating)
                {
                    HandFollower.localPosition +=
                        new Vector3(f, UpDownSpeed * Time.deltaTime, g);
                    ClampTransform();
                }
                else
                {
                    // The pitch axis is horizontal and perpendicular to the camera's flattened
                    // forward, so vertical input tilts the hand relative to the view while
                    // horizontal input yaws it about world up. When the camera looks straight up
                    // or down, the flattened forward, and therefore the axis, has zero length.
                    Vector3 PlanarCamForward = Vector3.ProjectOnPlane(PlayerComponent.cameraTransform.forward, Vector3.up);
                    Vector3 RightDir = Vector3.Cross(PlanarCamForward.normalized, Vector3.up);
                    Vector3 AxisVector =  RightDir.normalized;
                    
                    // Rotation in this branch neither moves nor clamps the follower.
                    HandFollower.Rotate(AxisVector,-i, Space.World);
                    HandFollower.Rotate(Vector3.up,h, Space.World);
                }
            }
            else // Gamepad
            {
                float f = HandVector.x * ForwardBackSpeed_Gamepad * ForwardBackSpeed_Gamepad_Mult * Time.deltaTime;
                float g = HandVector.y * ForwardBackSpeed_Gamepad * ForwardBackSpeed_Gamepad_Mult * Time.deltaTime;
                float h = RotateVector.x * RotateSpeed_Gamepad * RotateSpeed_Gamepad_Mult * Time.deltaTime;
                float i = RotateVector.y * RotateSpeed_Gamepad * RotateSpeed_Gamepad_Mult * Time.deltaTime;
            
                if (!IsRotating)
                {
                    // Stick up-down input applies only when not rotating; otherwise it is zeroed.
                    UpDownSpeed = ScrollVector * UpDownSpeed_Gamepad * UpDownSpeed_Gamepad_Mult;
                    
                }
                else
                {
                    UpDownSpeed = 0;
                    Vector3 PlanarCamForward = Vector3.ProjectOnPlane(PlayerComponent.cameraTransform.forward, Vector3.up);
                    Vector3 RightDir = Vector3.Cross(PlanarCamForward.normalized, Vector3.up);
                    Vector3 AxisVector = RightDir.normalized;
                    HandFollower.Rotate(AxisVector,-i, Space.World);
                    HandFollower.Rotate(Vector3.up,h, Space.World);
                }
                
                // Unlike in the mouse branch, lateral movement and clamping still apply while
                // rotating.
                HandFollower.localPosition +=
                    new Vector3(f, UpDownSpeed * Time.deltaTime, g);
                ClampTransform();
            }
            


        }
    }
}
