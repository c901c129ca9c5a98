/*
 * Drives a UMA avatar's VRIK solver in two ways. It switches between half-body references (root
 * through head only) and the saved full-body references when the customize controller raises its
 * events. In full-body mode, every LateUpdate it also places the elbow bend goals from the hand
 * orientation. Update records the upper-arm positions that LateUpdate uses as the arm origin. The
 * maintainPelvisPosition value is saved and zeroed for half-body, then restored after a two-frame
 * delay when switching back.
 */
using System.Collections;
using RootMotion.FinalIK;
using uMa = UMA.CharacterSystem;
using UnityEngine;

using UnityEngine.Events;

public class AvatarVRIKController : MonoBehaviour
{
    /// <summary>
    /// Clamp for the elbow roll angle in degrees: x is the minimum and y the maximum.
    /// </summary>
    public Vector2 elbowRotationRange = new Vector2(-5, 90);
    /// <summary>
    /// When the angle differs from the current one by at most elbowSnapAngle it is applied
    /// directly, otherwise it is approached by Lerp with Time.deltaTime * elbowSmoothSpeed.
    /// </summary>
    public float elbowSmoothSpeed = 5f;
    public float elbowSnapAngle = 2f;
    public bool isNetworkController;

    private AvatarCustomizeController customizeController;
    private VRIK vrik;
    public uMa.DynamicCharacterAvatar umaAvatar;
    /// <summary>
    /// Copy of the solver's original references, taken in SetupVRIKRefs; it is the source for both
    /// the half-body and the full-body sets.
    /// </summary>
    private VRIK.References fullBodyRefs = new VRIK.References();

    private Vector3 cachedUpperLeftArm;
    private Vector3 cachedUpperRightArm;
    
    private Transform leftElbowGoal;
    private Transform rightElbowGoal;
    
    private float leftCurrentAngle;
    private float rightCurrentAngle;

    private float cachedMaintainPelvis;
    /// <summary>
    /// Prevents a second half-body switch from overwriting the saved pelvis value with the zero
    /// already set.
    /// </summary>
    private bool isPelvisZeroed;

    private Transform left, right;

    private bool isInitialized;

    /// <summary>
    /// Requires an AvatarCustomizeController on the same object; its result is used without a null
    /// check.
    /// </summary>
    void OnEnable()
    {
        customizeController = this.GetComponent<AvatarCustomizeController>();
        umaAvatar = customizeController.avatarController.umaAvatar;
        
        customizeController.OnAvatarLoadedDelayed.AddListener(DelayedSetVRIKHalfBody);
        customizeController.OnChangeHalfBody.AddListener((isHalfBody) =>
        {
            SetVRIKHalfBody(isHalfBody);
        });
        
        SetupVRIKRefs();
        SetupHands();
        isInitialized = true;
    }

    private void OnDisable()
    {
        isInitialized = false;
    }

    void Update()
    {
        if (!isInitialized)
            return;
        // Positions are read in Update, before LateUpdate computes the arm directions from them.
        if (vrik.references.leftUpperArm)
            cachedUpperLeftArm = vrik.references.leftUpperArm.position;
        if (vrik.references.rightUpperArm)
            cachedUpperRightArm = vrik.references.rightUpperArm.position;
        
    }

    /// <summary>
    /// For each arm the code takes the direction from the cached upper arm to the hand. It projects
    /// the hand's right axis onto the plane across that direction, the left side negated to mirror
    /// it. It then measures the signed roll of that axis against a reference bend direction built
    /// from the arm direction and the shoulder's up.
    /// </summary>
    void LateUpdate()
    {
        if (customizeController.IsFullbody)
        {
            if (!left || !right)
                SetupHands();
            
            Vector3 armDirectionL = (left.position - cachedUpperLeftArm).normalized;
            Vector3 armDirectionR = (right.position - cachedUpperRightArm).normalized;
            
            Vector3 flattenedHandRightL = Vector3.ProjectOnPlane(-left.right, armDirectionL).normalized;
            Vector3 flattenedHandRightR = Vector3.ProjectOnPlane(right.right, armDirectionR).normalized;

            Vector3 shoulderBendDirectionL = Vector3.Cross(armDirectionL, vrik.references.leftShoulder.up).normalized;
            float smoothedAngleL = Vector3.SignedAngle(shoulderBendDirectionL, flattenedHandRightL, -armDirectionL);

            // Apply limiting to the smoothed angle
            if (smoothedAngleL < elbowRotationRange.x)
            {
                smoothedAngleL = elbowRotationRange.x;
            }
            else if (smoothedAngleL > elbowRotationRange.y)
            {
                smoothedAngleL = elbowRotationRange.y;
            }

            // The cross product operands are swapped relative to the left side and the rotation
            // axis is not negated, mirroring the left-arm computation.
            Vector3 shoulderBendDirectionR = Vector3.Cross(vrik.references.rightShoulder.up, armDirectionR).normalized;
            float smoothedAngleR = Vector3.SignedAngle(shoulderBendDirectionR, flattenedHandRightR, armDirectionR);

            // Apply limiting to the smoothed angle
            if (smoothedAngleR < elbowRotationRange.x)
            {
                smoothedAngleR = elbowRotationRange.x;
            }
            else if (smoothedAngleR > elbowRotationRange.y)
            {
                smoothedAngleR = elbowRotationRange.y;
            }

            // Example: current 0°, target 30°, speed 5, deltaTime 0.02 gives a Lerp factor of 0.1
            // and a new angle of 3°; a target of 1.5° would snap, since the difference is at most
            // 2.
            leftCurrentAngle = Mathf.Abs(leftCurrentAngle - smoothedAngleL) <= elbowSnapAngle ? smoothedAngleL : Mathf.Lerp(leftCurrentAngle, smoothedAngleL, Time.deltaTime * elbowSmoothSpeed);
            // The reference bend direction is rotated by the smoothed angle around the arm axis to
            // get a unit offset.
            flattenedHandRightL = Quaternion.AngleAxis(leftCurrentAngle, -armDirectionL) * shoulderBendDirectionL;

            rightCurrentAngle = Mathf.Abs(rightCurrentAngle - smoothedAngleR) <= elbowSnapAngle ? smoothedAngleR : Mathf.Lerp(rightCurrentAngle, smoothedAngleR, Time.deltaTime * elbowSmoothSpeed);
            flattenedHandRightR = Quaternion.AngleAxis(rightCurrentAngle, armDirectionR) * shoulderBendDirectionR;

            // The goal ends up one unit from the hand along the rotated direction.
            if (leftElbowGoal && left)
                leftElbowGoal.position = left.position + flattenedHandRightL; // Use the smoothed elbow position
            if (rightElbowGoal && right)
                rightElbowGoal.position = right.position + flattenedHandRightR; // Use the smoothed elbow position
        }
    }

    /// <summary>
    /// Uses the "as" cast, so a controller of the other type yields null and the field access
    /// throws NullReferenceException.
    /// </summary>
    private void SetupHands()
    {
        if (!isNetworkController)
        {
            left = (customizeController.avatarController as LocalAvatarController).leftHand; //hand_l
            right = (customizeController.avatarController as LocalAvatarController).rightHand; //hand_r
        }
        else
        {
            left = (customizeController.avatarController as NetworkAvatarController).leftHandTarget; //hand_l
            right = (customizeController.avatarController as NetworkAvatarController).rightHandTarget; //hand_r

        }

    }

    /// <summary>
    /// Logs an error and returns early if the customize controller, the UMA avatar or the VRIK
    /// component is missing; VRIK is fetched from customizeController.umaAvatar.
    /// </summary>
    public void SetupVRIKRefs()
    {
        if (!customizeController)
        {
            customizeController = this.GetComponent<AvatarCustomizeController>();
            if (!customizeController)
            {
                Debug.LogError("NO CUSTOMIZE CONTROLLER");
                return;
            }
        }

        if (!umaAvatar)
        {
            umaAvatar = customizeController.avatarController.umaAvatar;
            if (!umaAvatar)
            {
                Debug.LogError("NO UMA AVATAR");
                return;
            }
        }

        vrik = customizeController.umaAvatar.GetComponent<VRIK>();
        if (!vrik)
        {
            Debug.LogError("NO VRIK COMPONENT");
            return;
        }
        
        // Copies every reference, since toIsHalfBody is false, so fullBodyRefs mirrors the solver
        // at this moment.
        SetBoneRefsFromSource(ref vrik.references, ref fullBodyRefs, false);

        cachedMaintainPelvis = vrik.solver.spine.maintainPelvisPosition;
        
        leftElbowGoal = vrik.solver.leftArm.bendGoal;
        rightElbowGoal = vrik.solver.rightArm.bendGoal;
    }

    private void SetVRIKHalfBody(bool isHalfBody)
    {
        if(!vrik)
            SetupVRIKRefs();
        if (!vrik)
        {
            Debug.LogError("NO VRIK COMPONENT");
            return;
        }

        if (isHalfBody)
        {
            // Only root, pelvis, spine, chest, neck and head are set; the arm and leg references
            // stay null in this set.
            VRIK.References halfBodyRefs = new VRIK.References();
            SetBoneRefsFromSource(ref fullBodyRefs, ref halfBodyRefs, true);
            vrik.solver.SetToReferences(halfBodyRefs);
            // The current pelvis setting is saved before being zeroed (only if not already zeroed),
            // so switching back to full body restores it.
            if (!isPelvisZeroed)
                cachedMaintainPelvis = vrik.solver.spine.maintainPelvisPosition;
            vrik.solver.spine.maintainPelvisPosition = 0;
            isPelvisZeroed = true;
        }
        else
        {
            // The full-body restore is deferred to a coroutine instead of being applied
            // immediately.
            StartCoroutine(ChangeVRIKSolverToFullBody());
        }
    }

    /// <summary>
    /// The torso chain is always copied; for a half-body target the method stops there.
    /// </summary>
    private void SetBoneRefsFromSource(ref VRIK.References from, ref VRIK.References to, bool toIsHalfBody)
    {
        to.root = from.root;
        to.pelvis = from.pelvis;
        to.spine = from.spine;
        to.chest = from.chest;
        to.neck = from.neck;
        to.head = from.head;

        if (toIsHalfBody)
            return;
        
        to.rightHand = from.rightHand;
        to.leftHand = from.leftHand;
        to.rightThigh = from.rightThigh;
        to.rightCalf = from.rightCalf;
        to.rightFoot = from.rightFoot;
        to.rightToes = from.rightToes;
        to.rightShoulder = from.rightShoulder;
        to.rightUpperArm = from.rightUpperArm;
        to.rightForearm = from.rightForearm;
        to.leftThigh = from.leftThigh;
        to.leftCalf = from.leftCalf;
        to.leftFoot = from.leftFoot;
        to.leftToes = from.leftToes;
        to.leftShoulder = from.leftShoulder;
        to.leftUpperArm = from.leftUpperArm;
        to.leftForearm = from.leftForearm;
    }

    /// <summary>
    /// Called by the delayed avatar-loaded event; switches to half-body whenever the avatar is not
    /// full body.
    /// </summary>
    private void DelayedSetVRIKHalfBody()
    {
        SetVRIKHalfBody(!customizeController.IsFullbody);
    }

    /// <summary>
    /// Waits two end-of-frame points, then restores the full references and the saved pelvis value
    /// and clears the zeroed flag.
    /// </summary>
    IEnumerator ChangeVRIKSolverToFullBody()
    {
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        vrik.solver.SetToReferences(fullBodyRefs);
        vrik.solver.spine.maintainPelvisPosition = cachedMaintainPelvis;
        isPelvisZeroed = false;
    }
}
