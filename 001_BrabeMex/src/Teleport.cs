/*
 * Moves the player rig from one controller's joystick in one of two modes. In Driven mode the
 * stick axes are stored and UpdateDrive slides the rig each frame while the stick click allows it.
 * Otherwise, pushing the stick forward or back shows the ballistic arc: UpdateTeleport draws it
 * and places the TeleportCursor, a state change of the stick click can then call AttemptTeleport,
 * and sideways flicks while the arc is hidden snap-turn the rig by 15 degrees. Teleports and turns
 * both build a TeleportParameters action that playerRig.FadeTransition runs.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using NaughtyAttributes;
using System;

public class Teleport : MonoBehaviour
{
    public LocomotionType locomotionType;

    [Range(.01f, 10)]
    public float velocity = 7;
    [Range(.01f, 100)]
    public float maxTime = 1.5f;
    [Range(.01f, .5f)]
    public float resolution = 0.1f;
   
    [Range(.01f, 10)]
    public float driveSpeed = 7;
    public LayerMask layerMask;
    public LineRenderer lineRenderer;
    public TeleportCursor Cursor;
    public PlayerRig playerRig;

    public AudioClip clip;
    private Controller controller;
    /// <summary>
    /// Starts true so that the Disable call at the end of Awake actually runs and hides the arc;
    /// Enable and Disable return early when the flag already matches.
    /// </summary>
    private bool active = true;
    private float prevH;
    private float prevV;

    private bool drive;
    private float driveH;
    private float driveV;
    private int lastDriveFrame = -1;

    private void Awake()
    {
        lineRenderer = GetComponent<LineRenderer>();
        playerRig = transform.GetComponentInParent<PlayerRig>();
        Cursor = transform.GetComponentInChildren<TeleportCursor>();
        controller = transform.GetComponentInParent<Controller>();
        controller.JoystickClick.FullTriggerStateChanged.AddListener(JoystickStateChanged);
        controller.HorizontalJoystick.TriggerValueChanged.AddListener(JoystickHorizontalChanged);
        controller.VerticalJoystick.TriggerValueChanged.AddListener(JoystickVerticalChanged);
        // Subscribed here rather than in OnEnable, so driven movement keeps running while Disable
        // has deactivated this object; only OnDestroy removes it.
        InputSystem.onAfterUpdate += UpdateDrive;
        Disable();
    }
    private void OnDestroy()
    {
        InputSystem.onAfterUpdate -= UpdateDrive;
    }
    private void UpdateDrive()
    {
        // Runs at most once per frame, so a held stick keeps moving the rig.
        if (locomotionType != LocomotionType.Driven || !drive || lastDriveFrame == Time.frameCount) return;
        lastDriveFrame = Time.frameCount;
        if (controller.Capabilities.Teleport.Available)
            playerRig.rig.localPosition += (Vector3.right * driveH + Vector3.forward * driveV) * Time.deltaTime * driveSpeed;
    }
    public void OnEnable()
    {
        InputSystem.onAfterUpdate += UpdateTeleport;
    }
    public void OnDisable()
    {
        InputSystem.onAfterUpdate -= UpdateTeleport;
    }

    public void JoystickHorizontalChanged(float value)
    {
        if (locomotionType == LocomotionType.Driven)
        {
            // Driven movement is applied each frame from the last reported stick value.
            driveH = value;
        }
        else
        {
            if (!active)
            {
                // Turns only when the stick crosses 0.6 from below, so holding it to one side
                // gives a single 15-degree turn until it drops back under 0.6.
                if (Mathf.Abs(value) > .6f & Mathf.Abs(prevH) < .6f)
                {
                    if (value < 0)
                    {
                        var info = controller.GetControllerInfo;
                        if (clip) info.AudioSrc.PlayOneShot(clip,.5f);
                        
                        info.SendImpulse(.5f, .2f);
                        playerRig.FadeTransition(TeleportAction(playerRig.rig.position,
                            playerRig.rig.eulerAngles + new Vector3(0,-15,0), 
                            playerRig),
                            .2f);
                    }
                    else
                    {
                        var info = controller.GetControllerInfo;
                        if (clip) info.AudioSrc.PlayOneShot(clip,.5f);
                        info.SendImpulse(.5f, .2f);
                        playerRig.FadeTransition(TeleportAction(playerRig.rig.position,
                            playerRig.rig.eulerAngles + new Vector3(0,15,0),
                            playerRig),
                            .2f);
                    }
                }
                // Only updated while the arc is hidden, so prevH keeps its last value from that
                // state while the arc is shown.
                prevH = value;
            }
        }
    }
    public void JoystickVerticalChanged(float value)
    {
        if (locomotionType == LocomotionType.Driven)
        {
            driveV = value;
        }
        else
        {
            // Past 0.5 forward or back shows the arc; returning inside 0.5 hides it, after which
            // AttemptTeleport does nothing because active is false.
            if (Mathf.Abs(value) > .5f)
            {
                Enable();
            }
            else
            {
                Disable();
            }
            prevV = value;
        }
    }
    public void JoystickStateChanged(InteractorInfo info)
    {
        var controllerInfo = info.Cast<ControllerInfo>();
        if (locomotionType == LocomotionType.Driven)
        {
            if (controllerInfo.Selecting || controllerInfo.JoystickClick.State == Control.Status.Blocked)
            {
                // Stopping drive halts UpdateDrive but keeps the last stick values stored.
                drive = false;
            }
            else
            {
                drive = true;
            }
        }
        else
        {
            if (!controller.Capabilities.Teleport.Available)
                return;
            // Parsed as (Selecting && SelectingPreventsMovement) || Blocked, so a blocked click
            // hides the arc even when nothing is being selected.
            if (controllerInfo.Selecting && controllerInfo.SelectingPreventsMovement || controllerInfo.JoystickClick.State == Control.Status.Blocked)
            {
                Disable();
            }
            else
            {
                // Teleports only when the click's previous status was Engaged; other transitions
                // do nothing here.
                if (controllerInfo.JoystickClick.PreviousStatus == Control.Status.Engaged)
                {
                    AttemptTeleport();
                    if (clip) controllerInfo.AudioSrc.PlayOneShot(clip,.5f);
                    controllerInfo.SendImpulse(.5f, .2f);

                }
            }
        }
    }

    public Vector3 CursorForward { get { return Cursor.Forward; } }
    public Vector3 CursorPosition { get { return Cursor.Position;  } }
    public Vector3 CursorUp { get { return Cursor.Up;  } }
    public Quaternion LookDirection { get { return Cursor.LookRotation;}}

    private void UpdateTeleport()
    {
        if(controller.Capabilities.Teleport.Available == false)
        {
            Disable();
            return;
        }

        int resultLength = Ballistics.ArcCast(
            transform.position,
            transform.forward,
            velocity,
            resolution,
            maxTime,
            out Vector3[] Samples, out RaycastHit hit);

        // One point more than the samples: the last slot holds the hit point, or repeats the final
        // sample when nothing was hit.
        lineRenderer.positionCount = resultLength + 1;
        for (int i = 0; i < resultLength; i++)
        {
            lineRenderer.SetPosition(i, Samples[i]);
        }
        // A result shorter than the sample array is treated as a hit.
        if (resultLength < Samples.Length)
        {
            lineRenderer.SetPosition(resultLength, hit.point);

            var position = (new Vector2(controller.HorizontalJoystick.Value, controller.VerticalJoystick.Value));
            // Stick readings below 0.9 are zeroed, which TeleportCursor turns into an angle of 0,
            // so the landing heading follows the controller until the stick is pushed almost
            // fully.
            if (position.magnitude < .9f) position = Vector2.zero;
            Cursor.UpdateCursor(hit, transform.forward, position);
        }
        else
        {
            lineRenderer.SetPosition(resultLength, Samples[resultLength - 1]);
            Cursor.Disable();
        }
    }

    [Button("AttemptTeleport")]
    public void AttemptTeleport()
    {
        if (!Cursor.Valid || !active) return;

        Vector3 desiredPosition = CursorPosition;

        // Rotation from the player's current orientation to the cursor's; only its yaw is applied
        // to the rig, which keeps its existing pitch and roll.
        Quaternion change = LookDirection * Quaternion.Inverse(playerRig.player.rotation);


        var euler = playerRig.rig.eulerAngles;

        Vector3 newRotation = new Vector3(euler.x,
            (change * (playerRig.rig.rotation)).eulerAngles.y,
            playerRig.rig.eulerAngles.z);
        
        // Takes away the player's horizontal offset from the rig, measured before the turn.
        // Example: cursor (5,0,5), rig (0,0,0) and player (1,1.7,2) give a rig position of
        // (4,0,3).
        Vector3 newPosition = desiredPosition
                              - ((new Vector3(
                                    playerRig.player.position.x, 0,
                                    playerRig.player.position.z)
                                  - new Vector3(
                                        playerRig.rig.position.x, 0,
                                        playerRig.rig.position.z)
                                  
                                    ));

        playerRig.FadeTransition(TeleportAction(newPosition,newRotation,playerRig), .5f);

    }

    /// <summary>
    /// TeleportParameters is a struct, so the delegate holds its own boxed copy and the target
    /// stays fixed at the values given here whenever it is invoked.
    /// </summary>
    static Action TeleportAction(Vector3 position, Vector3 eulerAngles, PlayerRig rig)
    {
        return new TeleportParameters(position, eulerAngles, rig).Teleport;
    }

    public void Disable()
    {
        if (!active) return;
        // Paired with RegisterBlocker in Enable; the active flag keeps the registrations and
        // removals balanced.
        controller.Capabilities?.ColliderSelect.UnregisterBlocker(this);
        active = false;
        gameObject.SetActive(false);
    }
    public void Enable()
    {
        if (active) return;
        controller.Capabilities?.ColliderSelect.RegisterBlocker(this);
        active = true;
        gameObject.SetActive(true);
    }
}
