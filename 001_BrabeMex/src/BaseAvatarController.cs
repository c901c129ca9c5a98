/*
 * Abstract avatar base that handles two height jobs and maps height to UMA DNA. ResetCalibration
 * shows a calibration plane and canvas. While calibrating, Update moves the plane down to the
 * lowest controller and keeps the canvas at head height, then CalculateHeight turns head-to-floor
 * distance into a height and hides them. UpdateCorrectHeight (fast) or LerpToCorrectHeight (slow)
 * sets a flag that makes Update step seatedOffset toward CalculateIntendedSeatedOffsetHeight.
 * SetHeightScale pushes a curve-mapped height setting into the avatar's DNA.
 */
using System;
using AvatarComms;
using Autohand;
using CW.Common;
using Photon.Realtime;
using UMA;
using UMA.CharacterSystem;
using UnityEngine;
using BrabeMex.Startup;
using Random = UnityEngine.Random;
using BrabeMex;
using NaughtyAttributes;

/// <summary>
/// Base class for all avatar-based scripts.
/// </summary>
public abstract class BaseAvatarController: VXRLCallbacks
{
    public GameObject UMARoot;
    public DynamicCharacterAvatar umaAvatar;
    public AvatarCustomizeController avatarCustomizeController;

    public Transform headConstraint;
    public Transform cameraParent;

    protected Animator animator;
    /// <summary>
    /// Added to camera height to reach the top of the head, and subtracted twice in the
    /// seated-height formula.
    /// </summary>
    private readonly float headRadius = .13f;
    public bool isGrounded = false;
    public bool isClimbing = false;
    /// <summary>
    /// Subtracted from the plane's height to get the floor height used by CalculateHeight.
    /// </summary>
    private readonly float characterOffset = .08f;
    /// <summary>
    /// Distance in front of the head, in metres, at which ResetCalibration places the canvas.
    /// </summary>
    private readonly float canvasDepth = 1f;

    public Transform leftHand, rightHand;

    public bool UmaReady { get; protected set; } = false;

    public float playerScale;
    
    [Header("Height Offsets")]
    public Transform seatedOffset;
    public VXRLSitTriggerBodyPlaceTarget BodyPlaceTarget;
    
    /// <summary>
    /// Maps height setting to a DNA value. For example, 1.294 gives 0.198 and 2.284 gives 0.843,
    /// with smooth values between the keys.
    /// </summary>
    [SerializeField]
    protected AnimationCurve heightSettingToDNA = new AnimationCurve(
      new Keyframe(0, 0, 0.5486862f, 0.1530139f, 0.0f, 0.33333334f),
      new Keyframe(1.294f, 0.198f, 0.1530139f, 0.6515152f, 0.33333334f, 0.33333334f),
      new Keyframe(2.284f, 0.843f, 0.69418406f, 0.69418406f, 0.3333334f, 0.33333334f)
    );
    private float floorHeight;
    private bool isCalibratingHeight;
    private bool isLerpingToCorrectHeight;
    /// <summary>
    /// Distance moved per Update step, not a lerp fraction; 0 means no move is in progress.
    /// </summary>
    private float lerpSpeed = 0;


    public Transform neckBone;
    public Transform jawBone;
    public Transform headBone;

    #region Height Calibration Variables

    [SerializeField, BoxGroup("Height Calibration References")]
    private GameObject calibrationParent;

    [SerializeField, BoxGroup("Height Calibration References")]
    private GameObject calibrationPlane;

    [SerializeField, BoxGroup("Height Calibration References")]
    private GameObject headCamera;

    [SerializeField, BoxGroup("Height Calibration References")]
    private GameObject calibrationCanvas;

    #endregion


    [SerializeField]
    protected GameObject playerCtrlBase;

    public Transform leftController, rightController;

    public LayerMask groundMask;

    public AutoHandNetworkPlayerRigLinker rigLinker;

    public override void OnUserSettingsUpdated()
    {
        UpdateCorrectHeight();
    }

    public void UpdateCorrectHeight()
    {
        // A step of 10 passes any target closer than 10 units, so the next Update snaps straight
        // to the target.
        lerpSpeed = 10;
        isLerpingToCorrectHeight = true;
    }


    public void UpdateCorrectHeightOnNextFixedUpdate()
    {
        StartCoroutine(UpdateCorrectHeightOnNextFixedUpdateCoroutine());
    }

    private System.Collections.IEnumerator UpdateCorrectHeightOnNextFixedUpdateCoroutine()
    {
        // Waits for a physics step and then the end of that frame before flagging the height
        // update.
        yield return new WaitForFixedUpdate();
        yield return new WaitForEndOfFrame();

        UpdateCorrectHeight();
    }

    public float HeightSettingToDNAHeight(float height)
    {
        return heightSettingToDNA.Evaluate(height);
    }


    public void LerpToCorrectHeight()
    {
        // The slow move never overrides one already running, so a fast move in progress keeps its
        // speed of 10.
        if (isLerpingToCorrectHeight)
        {
            return;
        }

        lerpSpeed = 0.03f;
        isLerpingToCorrectHeight = true;
    }
    
    /// <summary>
    /// Sets only the Y at once and keeps the current X and Z. It leaves any running move flagged,
    /// and it also updates the player's heightOffset.
    /// </summary>
    public void SkipLerpToCorrectHeight()
    {
        float newSeatedHeight = CalculateIntendedSeatedOffsetHeight();
        seatedOffset.localPosition = new Vector3(seatedOffset.localPosition.x, newSeatedHeight, 
          seatedOffset.localPosition.z);
    }
    

    /// <summary>
    /// Abstract function that changes the avatar's racial template.
    /// </summary>
    /// <param name="raceName">Name of the race to change to.</param>
    public abstract void ChangeAvatar(string raceName);


    protected virtual void Update()
    {
        if (isCalibratingHeight)
        {
            // The plane can only move down: touching the floor with either controller lowers it,
            // and raising them does not.
            float newPlaneY =
              Mathf.Min(calibrationPlane.transform.position.y,
                        leftController.position.y,
                        rightController.position.y);


            calibrationPlane.transform.position = new Vector3(calibrationPlane.transform.position.x,
                                                              newPlaneY,
                                                              calibrationPlane.transform.position.z);

            // Only the canvas height follows the head camera; X and Z keep their values.
            var forward = new Vector3(calibrationCanvas.transform.position.x, headCamera.transform.position.y,
                                      calibrationCanvas.transform.position.z);

            calibrationCanvas.transform.position = forward;
        }

        if (!animator && umaAvatar)
        {
            animator = umaAvatar.GetComponent<Animator>();
        }

        if (!seatedOffset)
        {
            return;
        }

        if (!isLerpingToCorrectHeight)
        {
            return;
        }
        
        float intendedSeatedOffsetHeight = CalculateIntendedSeatedOffsetHeight();
        
        Vector3 targetPosition = new Vector3(0, intendedSeatedOffsetHeight, 0);

        // The target has X and Z at 0, so those axes are pulled to zero as well. When a step lands
        // within lerpSpeed of the target, it snaps exactly and clears the flag.
        Vector3 direction = (targetPosition - seatedOffset.localPosition).normalized;
        var newPosition = seatedOffset.localPosition + direction * lerpSpeed;

        if (Vector3.Distance(newPosition, targetPosition) < lerpSpeed)
        {
            newPosition = targetPosition;

            isLerpingToCorrectHeight = false;
            lerpSpeed = 0;
        }

        seatedOffset.localPosition = newPosition;
    }


    /// <summary>
    /// In seated mode, returns HeightSetting minus the camera's height above seatedOffset minus
    /// 2×headRadius. For example, 1.8 − 1.2 − 0.26 gives 0.34. Otherwise it returns 0. As a side
    /// effect it sets heightOffset: while in a seat this is −HeightSetting/2 in seated mode (−0.9
    /// for a setting of 1.8), −1 outside seated mode, and 0 when not in a seat.
    /// </summary>
    private float CalculateIntendedSeatedOffsetHeight()
    {
        // Determine the new Y-axis position
        float seatedOffsetHeight = 0.0f;
        float seatOffsetLift = 1;

        if (LocalPlayerManager.GetInstance.IsInSeatedMode)
        {
            seatedOffsetHeight = VXRSettingsManager.Instance.HeightSetting - (headCamera.transform.position.y - seatedOffset.position.y) -
              2 * headRadius;

            seatOffsetLift = (VXRSettingsManager.Instance.HeightSetting * 0.5f);
        }

        if (LocalPlayerManager.GetInstance.SitComponent.CurrentSeat)
        {
            LocalPlayerManager.GetInstance.aHPlayer.heightOffset = -seatOffsetLift;
        }
        else
        {
            LocalPlayerManager.GetInstance.aHPlayer.heightOffset = 0;
        }

        return seatedOffsetHeight;

    }

    public void ResetCalibration()
    {
        isCalibratingHeight = true;
        calibrationParent.SetActive(true);

        // Starts the plane under the head at the lower controller's height, turned to the head's
        // yaw.
        var positionHint = new Vector3(headCamera.transform.position.x,
                                       Mathf.Min(rightController.position.y, leftController.position.y),
                                       headCamera.transform.position.z);

        calibrationPlane.transform.position = positionHint;

        calibrationPlane.transform.eulerAngles = new Vector3(calibrationPlane.transform.eulerAngles.x,
                                                             headCamera.transform.eulerAngles.y,
                                                             calibrationPlane.transform.eulerAngles.z);

        // Flattens head-forward onto the plane of the player's up axis, so looking down does not
        // drop the canvas into the floor.
        var positionHint2 = headCamera.transform.position +
          Vector3.ProjectOnPlane(headCamera.transform.forward, playerCtrlBase.transform.up) * canvasDepth;

        calibrationCanvas.transform.position = positionHint2;

        // Keeps only yaw after LookAt, then turns 180° so the canvas's forward axis points away
        // from the head.
        calibrationCanvas.transform.LookAt(headCamera.transform);

        calibrationCanvas.transform.eulerAngles = new Vector3(0f, calibrationCanvas.transform.eulerAngles.y, 0.0f);
        calibrationCanvas.transform.Rotate(new Vector3(0, 180, 0));
    }

    public virtual void SetHeightScale(float height)
    {
        // Hands and Height get the curve value. With a helmet, Head gets |scale − 1| clamped to
        // 0.28. For example, scale 0.843 gives 0.157, and scale 0.198 gives 0.802, which clamps to
        // 0.28.
        float scale = heightSettingToDNA.Evaluate(height);

        //scale characters dna features
        avatarCustomizeController.SetDNADirect("Hands", scale);
        avatarCustomizeController.SetDNADirect("Height", scale, true);

        var helmet = avatarCustomizeController.umaAvatar.GetWardrobeItem("Helmet");

        if (helmet != null)
        {
            float headscale = Mathf.Clamp(Mathf.Abs(scale - 1), 0, 0.28f);
            avatarCustomizeController.SetDNADirect("Head", headscale, true);
        }
    }

    public void CalculateHeight()
    {
        // Without an initialized menu and height handler, calibration is closed without recording
        // a height.
        if (!VXRLMenu.Initialized
            || !VXRLMenu.Settings.PlayerHeightHandler)
        {
            calibrationParent.SetActive(false);
            isCalibratingHeight = false;
            return;
        }

        // Example: plane at 0.10 gives a floor of 0.02, and a camera at 1.60 then gives 1.60 +
        // 0.13 − 0.02 = 1.71.
        floorHeight = calibrationPlane.transform.position.y - characterOffset;

        float playerHeight = headCamera.transform.position.y + headRadius - floorHeight;

        VXRLMenu.Settings.PlayerHeightHandler.Calibrate(playerHeight);

        calibrationParent.SetActive(false);
        isCalibratingHeight = false;
    }

    /// <summary>
    /// Linear scan with exact, case-sensitive name match; returns false when there are no
    /// parameters.
    /// </summary>
    public static bool HasParameter(Animator animator, string paramName)
    {
        foreach (var param in animator.parameters)
        {
            if (param.name == paramName)
            {
                return true;
            }
        }

        return false;
    }


    /// <summary>
    /// UmaReady is never set back to false in this class.
    /// </summary>
    public virtual void OnCharacterCreated(UMAData arg0)
    {
        UmaReady = true;
    }

    public virtual void OnCharacterUpdated(UMAData arg0)
    {
    }
}
