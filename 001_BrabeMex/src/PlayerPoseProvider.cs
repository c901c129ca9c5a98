/*
 * Gives other scripts one place to read the local player's hand and head transforms, the
 * controller-based hand pose and a fingertip raycast. Awake starts DelayedSetup, which waits until
 * LocalPlayerManager and both hands exist, then caches RightHand, LeftHand and Head and sets
 * setupComplete. The controller-link and Hand properties re-read LocalPlayerManager on every
 * access, so pose and raycast queries always use the current hands. GetPlayerPointLocation casts
 * from the tip of fingers[0] along raycastDirection turned into world space. OnDrawGizmos draws
 * that ray while a hand is in the POINT pose.
 */
using System.Collections;
using System.Linq;
using UnityEngine;
using VXR.Interactables.Stamps3D;
using Autohand;
using Autohand.Demo;
using UnityEngine.XR;

/// <summary>
/// This class provides easy access to useful transforms for other classes.
///
/// Example: We may want to ask whether the player is holding a particular hand pose with their IRL meta/quest hands.
/// Instead of having each script try to find its own fingertip for its own raycasts, this class provides methods for easy access
/// </summary>
public class PlayerPoseProvider : MonoBehaviour
{
    /// <summary>
    /// Maximum distance of the fingertip ray in GetPlayerPointLocation; it is also the drawn length
    /// when nothing is hit.
    /// </summary>
    [SerializeField]
    [Tooltip("This sets the length of the raycast.")]
    private float raycastLength;

    /// <summary>
    /// Given in the fingertip's local space and turned into world space each time it is read, so
    /// the ray follows the finger's rotation.
    /// </summary>
    [SerializeField]
    [Tooltip("This sets the direction of the raycast.")]
    private Vector3 raycastDirection = Vector3.right;

    [SerializeField]
    [Tooltip("Should be set to every single layer except for 'Player' and 'ChunkRadius'.")]
    private LayerMask raycastLayerMask;

    /// <summary>
    /// Set once DelayedSetup finishes; only OnDrawGizmos checks it.
    /// </summary>
    private bool setupComplete;

    public XRHandControllerLink RightHandControllerLink => LocalPlayerManager.GetInstance.RightHand.ControllerLink;
    public XRHandControllerLink LeftHandControllerLink => LocalPlayerManager.GetInstance.LeftHand.ControllerLink;
    public Hand RightHandAutoHand => LocalPlayerManager.GetInstance.RightHand.Hand;
    public Hand LeftHandAutoHand => LocalPlayerManager.GetInstance.LeftHand.Hand;

    public Transform RightHand { get; protected set; }
    public Transform LeftHand { get; protected set; }
    public Transform Head { get; protected set; }

    /// <summary>
    /// Recomputed on every read from the current tip rotation. With the default Vector3.right, this
    /// is the tip's local x axis expressed in world space.
    /// </summary>
    private Vector3 LeftRaycastDirection => LeftHandAutoHand.fingers[0].tip.TransformDirection(raycastDirection);
    private Vector3 RightRaycastDirection => RightHandAutoHand.fingers[0].tip.TransformDirection(raycastDirection);

    void Awake()
    {
        StartCoroutine(DelayedSetup());
    }

    private IEnumerator DelayedSetup()
    {
        // The waits below run in order: the manager, three end-of-frame steps, both hand objects,
        // both Hand components, then one more end-of-frame. If any of them never appears, the
        // coroutine keeps waiting and setupComplete stays false.
        setupComplete = false;
        while (LocalPlayerManager.GetInstance == null) yield return null;
        for (int i = 0; i < 3; i++) yield return new WaitForEndOfFrame();
        while (LocalPlayerManager.GetInstance.RightHand == null || LocalPlayerManager.GetInstance.LeftHand == null) yield return null;
        while (LocalPlayerManager.GetInstance.RightHand.Hand == null || LocalPlayerManager.GetInstance.LeftHand.Hand == null) yield return null;
        yield return new WaitForEndOfFrame();
        if (LocalPlayerManager.GetInstance.RightHand != null) RightHand = LocalPlayerManager.GetInstance.RightHand.Hand.transform;
        if (LocalPlayerManager.GetInstance.LeftHand != null) LeftHand = LocalPlayerManager.GetInstance.LeftHand.Hand.transform;
        // Head is found by a fixed child path under the manager. Renaming any object on that path
        // leaves Head null and triggers the error below.
        Head = LocalPlayerManager.GetInstance.transform.Find("TrackerOffsets/SeatedOffset/CameraParent/Head Camera");
        if (!RightHand || !LeftHand || !Head) Debug.LogError("ERROR finding body parts. Either missing reference or need to rename.");
        setupComplete = true;
    }

    public bool IsHandInPose(Hand hand, HandPose pose)
    {
        if (hand == null) return false;
        // A hand-tracked hand returns true for any requested pose without reading controller
        // input.
        if (HandTrackingLinker.IsHandUsingHandTracking(hand))
        {
            return true;
        }

        // A Hand that is neither of the player's hands gives false.
        if (hand == RightHandAutoHand) return GetPlayerHandPose(HandEnum.RIGHT) == pose;
        else if (hand == LeftHandAutoHand) return GetPlayerHandPose(HandEnum.LEFT) == pose;
        return false;
    }

    /// <summary>
    /// Gets the player's hand pose from their XR controller input
    /// </summary>
    /// <param name="whichHand">The IRL hand to get the pose data from</param>
    public HandPose GetPlayerHandPose(HandEnum whichHand)
    {
        XRHandControllerLink xrController = (whichHand == HandEnum.RIGHT) ? RightHandControllerLink : LeftHandControllerLink;
        Hand hand = (whichHand == HandEnum.RIGHT) ? RightHandAutoHand : LeftHandAutoHand;

        // With no connected controller device, NULL is returned before anything else is read.
        if (xrController.Devices().Count == 0)
        {
            return HandPose.NULL;
        }
        // Holding an object takes priority over button state.
        if (hand.GetHeld())
        {
            return HandPose.HOLDING;
        }
        // Only the first device on the link is read.
        InputDevice device = xrController.Devices().First();
        // The grab and squeeze button choices are both taken from the left hand's link, whichever
        // hand is asked for.
        bool isButtonPressed = device.TryGetFeatureValue(XRHandControllerLink.GetCommonButton(LeftHandControllerLink.grabButton), out bool gripButtonPressed) && gripButtonPressed;
        // Button pairs map to poses: grab and squeeze gives FIST, squeeze alone PINCH, grab alone
        // POINT, and neither OPEN.
        if (device.TryGetFeatureValue(XRHandControllerLink.GetCommonButton(LeftHandControllerLink.squeezeButton), out bool triggerButtonPressed) && triggerButtonPressed)
        {
            return (isButtonPressed) ? HandPose.FIST : HandPose.PINCH;
        }
        return (isButtonPressed) ? HandPose.POINT : HandPose.OPEN;
    }

    /// <summary>
    /// Gets the player's pointing direction from their fingertip
    /// </summary>
    /// <param name="whichHand">The IRL hand to get the pose data from</param>
    public Vector3 GetPlayerPointDirection(HandEnum whichHand)
    {
        return (whichHand == HandEnum.RIGHT) ? RightRaycastDirection : LeftRaycastDirection;
    }

    /// <summary>
    /// Gets the player's point location, or where the player would be pointing towards from their fingertip
    /// </summary>
    /// <param name="whichHand">The IRL hand to get the pose data from</param>
    public RaycastHit GetPlayerPointLocation(HandEnum whichHand)
    {
        // A missing Hand returns a default RaycastHit whose collider is null, the same shape as a
        // miss.
        if ((whichHand == HandEnum.RIGHT) ? (RightHandAutoHand == null) : (LeftHandAutoHand == null))
        {
            return new RaycastHit();
        }
        Vector3 rayOrigin = (whichHand == HandEnum.RIGHT) ? RightHandAutoHand.fingers[0].tip.position : LeftHandAutoHand.fingers[0].tip.position;
        Vector3 rayDirection = (whichHand == HandEnum.RIGHT) ? RightRaycastDirection : LeftRaycastDirection;
        // The bool result is not kept. A miss leaves raycastHit at its default, so callers test
        // collider to tell a hit from a miss.
        Physics.Raycast(rayOrigin, rayDirection, out RaycastHit raycastHit, raycastLength, raycastLayerMask);

        return raycastHit;
    }

    /// <summary>
    /// Draws a visualization for the raycast the player is using
    /// </summary>
    private void OnDrawGizmos()
    {
        // Skipped in edit mode and until DelayedSetup has cached the hands.
        if (!Application.isPlaying || !setupComplete) return;
        Gizmos.color = Color.red;

        bool isLeftPointing = GetPlayerHandPose(HandEnum.LEFT) == HandPose.POINT;
        bool isRightPointing = GetPlayerHandPose(HandEnum.RIGHT) == HandPose.POINT;

        RaycastHit leftRayHit = GetPlayerPointLocation(HandEnum.LEFT);
        RaycastHit rightRayHit = GetPlayerPointLocation(HandEnum.RIGHT);

        Gizmos.color = Color.green;

        if (RightHandAutoHand != null)
        {
            // On a hit the drawn ray ends at the hit point; on a miss it is drawn at full
            // raycastLength. The hit sphere is drawn even when the hand is not pointing.
            Vector3 rightRayVisual = rightRayHit.collider ? rightRayHit.point - RightHandAutoHand.fingers[0].tip.position : RightRaycastDirection * raycastLength;
            if (isRightPointing) Gizmos.DrawRay(RightHandAutoHand.fingers[0].tip.position, rightRayVisual);
            if (rightRayHit.collider) Gizmos.DrawSphere(rightRayHit.point, 0.1f);
        }
        if (LeftHandAutoHand != null)
        {
            Vector3 leftRayVisual = leftRayHit.collider ? leftRayHit.point - LeftHandAutoHand.fingers[0].tip.position : LeftRaycastDirection * raycastLength;
            if (isLeftPointing) Gizmos.DrawRay(LeftHandAutoHand.fingers[0].tip.position, leftRayVisual);
            if (leftRayHit.collider) Gizmos.DrawSphere(leftRayHit.point, 0.1f);
        }
    }

    /// <summary>
    /// Gets the length of the player's raycast
    /// </summary>
    public float GetLength()
    {
        return raycastLength;
    }

    public Vector3 GetFingerPos(HandEnum hand)
    {
      // Returns the world position of the fingers[0] tip, the same point GetPlayerPointLocation
      // casts from.
      return  hand == HandEnum.RIGHT ? RightHandAutoHand.fingers[0].tip.position : LeftHandAutoHand.fingers[0].tip.position;
    }
}
