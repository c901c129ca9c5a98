using System.Collections;
using System.Collections.Generic;
using Autohand;
using RootMotion.FinalIK;
using UMA;
using UMA.CharacterSystem;
using UnityEngine;
using UnityEngine.Events;

public class FullBodyIKController : IKController
{
    public Transform leftHand;
    public Transform rightHand;
    public List<Transform> leftHandJoints = new List<Transform>();
    public List<Transform> rightHandJoints = new List<Transform>();
    public List<Transform> bones = new List<Transform>();

    public VRIK vrik;

    public GameObject UMARoot;
    public DynamicCharacterAvatar umaAvatar;

    public LayerMask groundLayer;

    public void Update()
    {
        if (UMARoot == null) return;

        // Treats the avatar as floating unless ground lies within 0.2 units of the UMA root.
        bool isGrounded = Physics.CheckSphere(UMARoot.transform.position, 0.2f, groundLayer);
        GetComponent<Animator>().SetBool("IsFloating", !isGrounded);
    }

    public override void SetRigReferences(Transform headTarget, Transform leftHandTarget = null, Transform rightHandTarget = null, AutoHandPlayer autoHandPlayer = null)
    {
        vrik.solver.spine.headTarget = headTarget;
        vrik.solver.leftArm.target = leftHandTarget;
        vrik.solver.rightArm.target = rightHandTarget;

        // Without an AutoHandPlayer only the VRIK targets are set, and the hand follow targets
        // stay as they were.
        if (autoHandPlayer == null) return;
        Hand rightHandAH = rightHand.GetComponent<Hand>();
        Hand leftHandAH = leftHand.GetComponent<Hand>();

        rightHandAH.follow = rightHandTarget;
        leftHandAH.follow = leftHandTarget;

        var autoHand = vrik.GetComponent<AutoHandVRIK>();

        autoHand.rightTrackedController = rightHandTarget;
        autoHand.leftTrackedController = leftHandTarget;
    }

    public IEnumerator EnableVRIK(GameObject UMARoot, DynamicCharacterAvatar umaAvatar, AutoHandPlayer autoHandPlayer, string raceName, bool isScenePlayer, AutoHandVRIK autoHandVRIK)
    {
        this.UMARoot = UMARoot;
        this.umaAvatar = umaAvatar;

        //Probably don't need a frame anymore, but it's a safety protocol.
        yield return null;

        if(isScenePlayer)
        {
            autoHandPlayer.enabled = true;
            autoHandPlayer.handLeft.enabled = true;
            autoHandPlayer.handRight.enabled = true;
            autoHandVRIK.enabled = true;
        }

        // Toggling the root off and on reruns OnDisable/OnEnable on its children before VRIK is
        // enabled.
        UMARoot.SetActive(false);
        UMARoot.SetActive(true);

        vrik.enabled = true;

        if (umaAvatar != null)
        {
            // Must be set before ChangeRace below so the DNA change does not rebuild the skeleton.
            umaAvatar.rebuildSkeleton = false; //Prevent the DynamicDNAConverterController script from doing a whole skeleton rebuild after we change it mid-gameplay.

            // IMPORTANT: SOMEHOW, adding this line allows game objects that are not initialized at a prefab level - such as these, children of AvatarManager - to do a good job of rebinding. Most of the time, we use the first game object avatar, and RE-bind it to new avatars. Because it's not a prefab to begin with, this fails for all non-initted prefab game objects. This listener makes sure we have a close'ish (frame) based time for checking how things are going in regards to the animating rig.
            UnityAction<UMAData> doRebindAfterFrame = (data) => StartCoroutine(RebindAnimatorNextFrame());
            umaAvatar.CharacterUpdated.AddListener(doRebindAfterFrame);

            // IMPORTANT: since the animator lasts for the lifetime of the rig, we occasionally should clean up our listeners:
            StartCoroutine(CleanupEventListenerWhenDone(umaAvatar, doRebindAfterFrame));

            // Called after the listener is added so the CharacterUpdated raised by this rebuild
            // triggers an Animator rebind.
            umaAvatar.ChangeRace(raceName, true);
        }
        else Debug.LogError($"DynamicCharacterAvatar is null in EnableVRIK!");
    }

    /// <summary>
    /// Removes the rebind listener after 0.1 s, so only character updates within that window rebind
    /// the Animator.
    /// </summary>
    IEnumerator CleanupEventListenerWhenDone(DynamicCharacterAvatar avatar, UnityAction<UMAData> listener)
    {
        // just need to wait a bit..
        yield return new WaitForSeconds(0.1f);

        if (avatar != null)
        {
            avatar.CharacterUpdated.RemoveListener(listener);
        }
    }

    void OnCharacterUpdated(UMAData data) => StartCoroutine(RebindAnimatorNextFrame());

    public IEnumerator RebindAnimatorNextFrame()
    {
        yield return null;

        var animator = GetComponent<Animator>();
        animator.Rebind();
    }

    [NaughtyAttributes.Button("Calibrate VRIK", NaughtyAttributes.EButtonEnableMode.Always)]
    public static float ScaleAvatar(VRIK ik, Transform headTracker, Vector3 headOffset, float scaleMlp)
    {
        if (!ik.solver.initiated)
        {
            Debug.LogError("Can not calibrate before VRIK has initiated.");
            return 0f;
        }

        if (headTracker == null)
        {
            Debug.LogError("Can not calibrate VRIK without the head tracker.");
            return 0f;
        }

        // Resets bones to their default pose first so the measured head height does not include
        // the current IK pose.
        ik.solver.FixTransforms();

        // Position
        Vector3 adjustedPosition = headTracker.position + headOffset;
        Vector3 rootPos = new Vector3(
            adjustedPosition.x,
            ik.references.root.position.y, 
            adjustedPosition.z
        );
        // Keeps the root's height and moves it only horizontally beneath the offset head position.
        ik.references.root.position = rootPos;

        // Head target
        Vector3 headTargetPosition = headTracker.position + headOffset;
        Transform headTarget = ik.solver.spine.headTarget == null ? new GameObject("Head Target").transform : ik.solver.spine.headTarget;
        headTarget.position = headTargetPosition;
        // Parenting keeps the head target at a fixed offset from the tracker as the tracker moves.
        headTarget.parent = headTracker;
        ik.solver.spine.headTarget = headTarget;

        // Spine scaling
        return ((headTarget.position.y - ik.references.root.position.y) / (ik.references.head.position.y - ik.references.root.position.y)) * scaleMlp;
    }

    private void OnDestroy()
    {
        if (umaAvatar != null)
        {
            // Removes every listener on these events, including ones added by other components.
            umaAvatar.CharacterUpdated.RemoveAllListeners();
            umaAvatar.CharacterCreated.RemoveAllListeners();
        }
    }
}
