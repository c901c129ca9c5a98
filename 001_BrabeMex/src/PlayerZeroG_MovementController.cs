using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Events;
using System;
using Autohand;
using BrabeMex.Startup;

/// <summary>
/// PlayerZeroG_MovementController handles all movement based control comparisons for zero gravity walking and swimming
/// It constantly compares the user steer direction with where they are actually going and acts intelligently for natural movement
/// This should be a singleton that other scripts can depend on and should always be assigned a single input stream in Inspector
/// </summary>
public class PlayerZeroG_MovementController : MonoBehaviour
{
    #region Inspector Variables
    [Header("Move Activate")]
    public InputAction MoveActivationAction;

    [Header("Move Deactivate")]
    public InputAction MoveDeactivationAction;

    [Header("Move Axis")]
    public InputAction MoveAxisAction;

    #endregion

    [SerializeField]
    private Transform DebugPointer;

    //References
    private AutoHandPlayer PlayerAH => LocalPlayerManager.GetInstance.aHPlayer;
    private Rigidbody PlayerBody => PlayerAH.body; //VXR Player Body
    private Transform PlayerHead => PlayerAH.headCamera.transform; // VXR Player HMD

    private Transform TrackerOffset => PlayerAH.trackingContainer;

    //Variables
    private Vector2 MoveInput = new();
    private bool BasicMoveActive = false;
    private bool connectedToDesktopControls;

    [SerializeField]
    private float StrokeForce = 4;
    [SerializeField]
    private float BasicMoveForce = 0.5f; //The base movement forcer. this is the amount of force we move you when not actively 
    [SerializeField]
    private float MaxSwimSpeed = 4f; //The Max Speed you can reach during useual movement. Stroke speed and other dynamics can pass T, this just blocks noraml movement speed max

    [SerializeField, Range(0, 1)]
    private float ArmBackwardCheck = .5f;

    public bool CanStrokeToSpeedUp = true;

    [Header("Stroke above this force to invoke the Stroke Event")]
    [SerializeField]
    private float SwimStrokeEventThreshold = .25f;
    public UnityEvent StrokeEvent;
    bool StrokeBool = false; //This just lets us now in the logic when its safe to invoke the stroke event, it isnt perfect as its not a collider, but it has been tested to be good enough


    /// <summary>
    /// Is called everytime the class is enabled
    /// </summary>
    private void OnEnable()
    {
        MoveActivationAction.Enable();
        MoveActivationAction.performed += MoveStart;

        MoveDeactivationAction.Enable();
        MoveDeactivationAction.performed += MoveEnd;

        MoveAxisAction.Enable();
        MoveAxisAction.performed += SetMoveInput;
    }

    /// <summary>
    /// Is called everytime the class is disabled
    /// </summary>
    private void OnDisable()
    {
        MoveActivationAction.Disable();
        MoveActivationAction.performed -= MoveStart;

        MoveDeactivationAction.Disable();
        MoveDeactivationAction.performed -= MoveEnd;

        MoveAxisAction.Disable();
        MoveAxisAction.performed -= SetMoveInput;

        // The desktop move action is hooked up lazily in FixedUpdate, so it is unhooked here only
        // if that hook-up happened and the desktop instance still exists.
        if (connectedToDesktopControls && VXRL_PlayerMovement_Desktop.Instance != null)
        {
            VXRL_PlayerMovement_Desktop.Instance.MoveAction.performed -= MoveStart;
            VXRL_PlayerMovement_Desktop.Instance.MoveAction.canceled -= MoveEnd;

            VXRL_PlayerMovement_Desktop.Instance.MoveAction.performed -= SetMoveInput;

            connectedToDesktopControls = false;
        }
    }

    /// <summary>
    /// Event callback to set <see cref="BasicMoveActive"/> to true
    /// </summary>
    /// <param name="obj">Callback context</param>
    private void MoveStart(InputAction.CallbackContext obj)
    {
        BasicMoveActive = true;
    }

    /// <summary>
    /// Event callback to set <see cref="BasicMoveActive"/> to false and reset movement
    /// </summary>
    /// <param name="obj">Callback context</param>
    private void MoveEnd(InputAction.CallbackContext obj)
    {
        BasicMoveActive = false;
        MoveInput = Vector2.zero;
    }

    /// <summary>
    /// Event callback to set <see cref="MoveInput"/> to what was read in <see cref="InputAction.CallbackContext"/>
    /// </summary>
    /// <param name="ctx">Callback context</param>
    void SetMoveInput(InputAction.CallbackContext ctx) => MoveInput = ctx.ReadValue<Vector2>();

    /// <summary>
    /// Just a way to toggle the ability to speed up when moving
    /// Used within the TabletController for when it wants to disable stroke
    /// </summary>
    /// <param name="CanStroke">bool to determine if you are able to speed up</param>
    public void ToggleCanStroke(bool CanStroke)
    {
        CanStrokeToSpeedUp = CanStroke;
    }

    //Acts
    void ZeroGMove()
    {
        // Adjust forward movement
        float velForward = MoveInput.y;
        // Adjust lateral movement
        float velLateral = MoveInput.x;

        // Thumbstick input is zeroed in the default profile, and the force block below is also
        // skipped there, so nothing in this method pushes the body outside water or zero gravity.
        if (NewZeroGravHandler.IsDefaultProfile)
        {
            velForward = 0;
            velLateral = 0;
        }

        // Missing hands count as zero velocity, so a hand that is absent contributes no stroke.
        Vector3 LeftHandVelocity = PlayerAH && PlayerAH.handLeft && PlayerAH.handLeft.handFollow ? PlayerAH.handLeft.handFollow.lastVelocity : Vector3.zero;
        Vector3 RightHandVelocity = PlayerAH && PlayerAH.handRight && PlayerAH.handRight.handFollow ? PlayerAH.handRight.handFollow.lastVelocity : Vector3.zero;


        // DebugPointer is purely visual. LookRotation of a zero velocity logs a warning but does
        // not affect movement.
        if (DebugPointer)
        {
            // Example linear velocity in world space
            Vector3 velocity = TrackerOffset.TransformDirection(LeftHandVelocity);

            // Apply the rotation
            DebugPointer.rotation = Quaternion.LookRotation(velocity);
        }


        // Only accept directional movement if not in Default Profile and we're grabbing
        if (!NewZeroGravHandler.IsDefaultProfile && BasicMoveActive)
        {
            // Add relative forward force
            PlayerBody.AddForce(BasicMoveForce * velForward * PlayerHead.forward, ForceMode.Acceleration);

            // Add relative lateral force
            PlayerBody.AddForce(Quaternion.Euler(0, 90, 0) * PlayerHead.forward * BasicMoveForce * velLateral, ForceMode.Acceleration);

            // A stroke adds force along the head direction on top of the stick force.
            float strokefactor = CanStrokeToSpeedUp ? SwimStrokeFactor(LeftHandVelocity, RightHandVelocity) : 0;


            PlayerBody.AddForce(PlayerHead.forward * strokefactor * StrokeForce, ForceMode.Acceleration);


            // Clamp body swimming velocity
            PlayerBody.linearVelocity = Vector3.ClampMagnitude(PlayerBody.linearVelocity, MaxSwimSpeed);

            // StrokeBool makes the event fire once each time strokefactor rises past the
            // threshold. It must drop back below the threshold before the event can fire again.
            if (strokefactor >= SwimStrokeEventThreshold && StrokeBool == false && CanStrokeToSpeedUp)
            {
                StrokeBool = true;
                StrokeEvent.Invoke();
            }

            if (strokefactor < SwimStrokeEventThreshold && StrokeBool == true)
                StrokeBool = false;
        }
    }

    ///<summary>
    /// Gets the stroke strength from both hands.
    /// * Each hand counts only while it moves backward relative to where the head is facing
    /// </summary>
    float SwimStrokeFactor(Vector3 leftHandVelocity, Vector3 rightHandVelocity)
    {
        float LeftArm = 0f;
        float RightArm = 0f;

        Vector3 VelocityInWorldSpace_Left = TrackerOffset.TransformDirection(leftHandVelocity); //Velocity wont be accurate without the tracker offset, other swapping to Worldspace Velocity from autohand is required
        Vector3 VelocityInWorldSpace_Right = TrackerOffset.TransformDirection(rightHandVelocity); //Velocity wont be accurate without the tracker offset, other swapping to Worldspace Velocity from autohand is required

        // The hand counts only when the reverse of its world velocity lines up with head forward
        // within ArmBackwardCheck, meaning the hand is pulling back.
        if (BodyAlignmentSystem.IsFacingSameDirection(-VelocityInWorldSpace_Left, PlayerHead.forward, ArmBackwardCheck))
        {
            // The unrotated local velocity is used for magnitude. Rotation does not change length,
            // so this equals the world speed.
            LeftArm = Mathf.Abs(leftHandVelocity.magnitude);
        }

        if (BodyAlignmentSystem.IsFacingSameDirection(-VelocityInWorldSpace_Right, PlayerHead.forward, ArmBackwardCheck))
        {
            RightArm = Mathf.Abs(rightHandVelocity.magnitude);
        }

        // Both hands add together. For example, 1.2 and 0.8 give 2.0, which is multiplied by
        // StrokeForce 4 for 8 m/s² of acceleration.
        return LeftArm + RightArm;
    }


    #region Movement


    private void FixedUpdate()
    {

        // Check for a movement controller
        if (!connectedToDesktopControls && VXRL_PlayerMovement_Desktop.Instance != null)
        {
            VXRL_PlayerMovement_Desktop.Instance.MoveAction.performed += MoveStart;
            VXRL_PlayerMovement_Desktop.Instance.MoveAction.canceled += MoveEnd;

            VXRL_PlayerMovement_Desktop.Instance.MoveAction.performed += SetMoveInput;

            connectedToDesktopControls = true;
        }

        // Perform movement
        ZeroGMove();
    }
}
#endregion
