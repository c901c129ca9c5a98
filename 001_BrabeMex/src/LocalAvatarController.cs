/*
 * Spawns and drives the local player's UMA avatar and keeps it in step with the Autohand rig.
 * ChangeAvatar instantiates a prefab from Resources and registers one-shot created/updated
 * handlers. OnCharacterCreated then re-enables the VRIK controller and wires VRIK to the hands.
 * Height changes are applied locally first and are forwarded to the linked network player only
 * when a NetworkPlayerSpawner existed at Awake. Each LateUpdate copies grounded, climbing and
 * rigidbody velocity into the animator. Several listeners remove themselves on first run, so each
 * registration fires once.
 */
using System.Collections;
using RootMotion.FinalIK;
using UMA;
using UMA.CharacterSystem;
using Autohand;
using UnityEngine;
using Object = UnityEngine.Object;
using NaughtyAttributes;

public class LocalAvatarController : BaseAvatarController
{
    [BoxGroup("Races")] public GameObject ParentContainer;
    /// <summary>
    /// Resources path of the avatar prefab loaded in Awake; ChangeAvatar overwrites it with
    /// whatever name it last instantiated.
    /// </summary>
    [BoxGroup("Races")] public string prefabName = "Avatar 2.0 Female H";
    public Transform headFollowOffset, lFollowOffset, rFollowOffset;
    [BoxGroup("VRIK")] public AutoHandPlayer autoHandPlayer;
    [BoxGroup("Settings")] public bool isScenePlayer;

    [SerializeField] private Transform watchCanvas;
    [SerializeField] private Transform watchCanvasParent;

    public NetworkAvatarController linkedNetworkPlayer;
    public VXRL_Desktop_HandMover handMover;
    public AutohandVRIKInitializer autohandVrikInitializer;
    [SerializeField] private AvatarVRIKController avatarVrikController;
    public LocalPlayerManager localPlayerManager;
    
    /// <summary>
    /// Fixed once in Awake from whether any NetworkPlayerSpawner exists in the scene; decides
    /// whether height changes are sent over the network.
    /// </summary>
    private bool isNetworkScene;
    /// <summary>
    /// Handle of the running DelayHeightScale, kept so a newer height request can stop an older one
    /// still waiting for the network player.
    /// </summary>
    private Coroutine currentHeightCoroutine;
    private Rigidbody rb;

    /// <summary>
    /// Scales the height-based animator speed while climbing; 1 leaves the ratio unchanged.
    /// </summary>
    [SerializeField] private float climbSpeedAnimationMultiplier = 1f;

    public bool lodsEnabled;

    // Cached animator parameter hashes
    private static readonly int VerticalClimbHash = Animator.StringToHash("VerticalClimb");
    private static readonly int HorizontalClimbHash = Animator.StringToHash("HorizontalClimb");
    private static readonly int IsFloatingHash = Animator.StringToHash("IsFloating");
    private static readonly int IsClimbingHash = Animator.StringToHash("IsClimbing");

    /// <summary>
    /// Returns the player body's linear velocity, or zero when no rigidbody was found in Awake.
    /// </summary>
    public Vector3 GetVelocity()
    {
        if (rb)
        {
            return rb.linearVelocity;
        }

        return Vector3.zero;
    }

    protected void Awake()
    {
        avatarVrikController = GetComponent<AvatarVRIKController>();
        // The rigidbody is taken before ChangeAvatar so LateUpdate has a velocity source as soon
        // as the avatar exists.
        rb = autoHandPlayer.body;

        ChangeAvatar(prefabName);

        if (UMARoot != null)
        {
            umaAvatar = UMARoot.GetComponent<DynamicCharacterAvatar>();

            if (umaAvatar != null)
            {
                umaAvatar.hide = false;


                // A desktop rig forces the seated mode under the DesktopRig reason, and detecting
                // VR clears that same reason.
                XR_Detector playerDetector = playerCtrlBase.GetComponent<XR_Detector>();
                if (playerDetector)
                {
                    playerDetector.OnNonVRDetected.AddListener(() =>
                    {
                        LocalPlayerManager.GetInstance.SetForceSeated(
                            LocalPlayerManager.ForceSeatedReason.DesktopRig, true);
                    });
                    playerDetector.OnVRDetected.AddListener(() =>
                    {
                        LocalPlayerManager.GetInstance.SetForceSeated(
                            LocalPlayerManager.ForceSeatedReason.DesktopRig, false);
                    });
                }

                isNetworkScene = FindAnyObjectByType<NetworkPlayerSpawner>() != null;

                // Each time the customize controller is about to load an avatar, a one-shot
                // ResetHandTransform is queued for the next character update.
                avatarCustomizeController.BeforeAvatarLoaded.AddListener(() =>
                {
                    umaAvatar.CharacterUpdated.AddListener(ResetHandTransform);
                });


                // Reparents the watch once the first character has been built; WatchSetup
                // unregisters itself.
                umaAvatar.CharacterCreated.AddListener(WatchSetup);
            }
            else
            {
                Debug.LogError("DynamicCharacterAvatar component not found on UMARoot!");
            }
        }
        else
        {
            Debug.LogError("UMARoot is null during LocalAvatarController initialization!");
        }

        // Check if animator has our expected parameters
        if (animator)
        {
            // Probed once so LateUpdate skips SetFloat on animators without these parameters.
            hasVerticalClimbParam = HasParameter(animator, "VerticalClimb");
            hasHorizontalClimbParam = HasParameter(animator, "HorizontalClimb");
        }
    }

    protected void LateUpdate()
    {
        // Grounded and climbing state come from the singleton's player, not from the
        // autoHandPlayer field.
        AutoHandPlayer hand = LocalPlayerManager.GetInstance.aHPlayer;

        isGrounded = hand.IsGrounded();
        isClimbing = hand.IsClimbing();

        // Always update animator when climbing for smooth animation transitions
        if (animator)
        {
            if (rb != null)
            {
                Vector3 vel = rb.linearVelocity;

                if (hasVerticalClimbParam)
                {
                    animator.SetFloat(VerticalClimbHash, vel.y);
                }

               
                if (hasHorizontalClimbParam)
                {
                    // Speed in the horizontal plane only, e.g. velocity (3, 2, 4) gives sqrt(9 +
                    // 16) = 5, while the 2 goes to VerticalClimb.
                    float horizVel = Mathf.Sqrt(vel.x * vel.x + vel.z * vel.z);
                    animator.SetFloat(HorizontalClimbHash, horizVel);
                }
            }

            animator.SetBool(IsFloatingHash, !isGrounded);
            animator.SetBool(IsClimbingHash, isClimbing);

            if (isClimbing)
            {
                // Climb animation slows for taller avatars: if HeightSettingToDNAHeight returns 2,
                // the ratio is 0.5, and with the multiplier at 1 the animator plays at half speed.
                float heightRatio = 1f / HeightSettingToDNAHeight(BrabeMex.Startup.VXRSettingsManager.Instance.HeightSetting);
                animator.speed = heightRatio * climbSpeedAnimationMultiplier;
            }
            else
            {
                animator.speed = 1f;
            }
        }
    }

    /// <summary>
    /// Each call flips the flag, so calls alternately enable and disable the linked network
    /// player's LOD component.
    /// </summary>
    public void EnableLODs()
    {
        lodsEnabled = !lodsEnabled;
        NetworkPlayerLOD lod = linkedNetworkPlayer.GetComponent<NetworkPlayerLOD>();
        lod.enabled = lodsEnabled;
    }

    public void WatchSetup(UMAData umaData)
    {
        // One-shot: only the first character creation moves the watch.
        umaAvatar.CharacterCreated.RemoveListener(WatchSetup);
        watchCanvas.transform.GetLocalPositionAndRotation(out Vector3 position, out Quaternion rotation);
        Vector3 scale = watchCanvas.transform.localScale;
        // Reparenting with worldPositionStays false, then restoring the local position, rotation
        // and scale captured beforehand, keeps the watch at the same offset relative to its new
        // parent.
        watchCanvas.SetParent(watchCanvasParent, false);
        watchCanvas.transform.SetLocalPositionAndRotation(position, rotation);
        watchCanvas.transform.localScale = scale;
    }

    /// <summary>
    /// Makes both singleton hands release whatever they hold.
    /// </summary>
    public void ForceDropItems()
    {
        LocalPlayerManager.GetInstance.RightHand.Hand.ForceReleaseGrab();
        LocalPlayerManager.GetInstance.LeftHand.Hand.ForceReleaseGrab();
    }

    public override void SetHeightScale(float height)
    {
        // Only the newest request survives, so an older height cannot reach the network after a
        // newer one.
        if (currentHeightCoroutine != null)
        {
            StopCoroutine(currentHeightCoroutine);
        }

        currentHeightCoroutine = StartCoroutine(DelayHeightScale(height));
    }

    private IEnumerator DelayHeightScale(float height)
    {
        // The height change rebuilds the character, so hands are snapped back to their follow
        // targets on the next update.
        umaAvatar.CharacterUpdated.AddListener(ResetHandTransform);
        base.SetHeightScale(height);

        if (isNetworkScene)
        {
            // WaitUntil is checked every frame, so the send waits until both the linked controller
            // and its network player exist.
            yield return new WaitUntil(() => linkedNetworkPlayer != null);
            yield return new WaitUntil(() => linkedNetworkPlayer.networkPlayer != null);
            linkedNetworkPlayer.networkPlayer.NetworkChangeHeight(height);
        }
    }

    private bool hasVerticalClimbParam;
    private bool hasHorizontalClimbParam;

    public override void ChangeAvatar(string fabName)
    {
        // A null or empty name only logs, and the current avatar stays.
        if (string.IsNullOrEmpty(fabName))
        {
            Debug.LogError("ChangeAvatar called with an empty prefab name");
            return;
        }

        // Check if we're already using this prefab
        if (UMARoot != null && umaAvatar != null && prefabName == fabName)
        {
            // Already using this prefab, no need to re-instantiate
            return;
        }
            
        VXRLDebugLogger.Logger?.NexusLog("Change Avatar Called", VXRLDebugLogger.LogType.AVATAR_CUSTOMIZATION);

        // Destroy existing avatar if present
        if (UMARoot != null)
        {
            Destroy(UMARoot);
            // Parts the VRIK initializer built for the old avatar are removed along with it.
            autohandVrikInitializer.DestroyOldAvatarParts();
        }

        // VRIK control stays off while the new avatar builds; OnCharacterCreated turns it back on.
        avatarVrikController.enabled = false;

        GameObject fabPrefab = Resources.Load<GameObject>(fabName);
        UMARoot = Instantiate(fabPrefab, ParentContainer.transform);
        prefabName = fabName;

        umaAvatar = UMARoot.GetComponent<UMA.CharacterSystem.DynamicCharacterAvatar>();
        GetComponent<AvatarCustomizeController>().umaAvatar = umaAvatar;
        if (umaAvatar != null)
        {
            // Show the new avatar
            umaAvatar.hide = false;
        }

        // Both handlers remove themselves on their first call, so each fires once per instantiated
        // avatar.
        umaAvatar.CharacterCreated.AddListener(OnCharacterCreated);
        umaAvatar.CharacterUpdated.AddListener(OnCharacterUpdated);
    }

    public override void OnCharacterCreated(UMAData arg0)
    {
        base.OnCharacterCreated(arg0);
        umaAvatar.CharacterCreated.RemoveListener(OnCharacterCreated);
        umaAvatar.umaData.Dirty(false, true, true);
        // The skinned mesh recomputes its bounds even when offscreen.
        umaAvatar.GetComponentInChildren<SkinnedMeshRenderer>().updateWhenOffscreen = true;

        avatarVrikController.enabled = true;
        // Hooks the new avatar's VRIK and AutoHandVRIK components into the Autohand rig.
        autohandVrikInitializer.SetupAutohandVRIK(UMARoot.GetComponent<VRIK>(), UMARoot.GetComponent<AutoHandVRIK>());

        VXRLDebugLogger.Logger?.NexusLog("Character Created", VXRLDebugLogger.LogType.AVATAR_CUSTOMIZATION);
    }

    public override void OnCharacterUpdated(UMAData arg0)
    {
        base.OnCharacterUpdated(arg0);
        umaAvatar.CharacterUpdated.RemoveListener(OnCharacterUpdated);

        // waiting for the last possible moment so that uma bones could've been modified, needed for proper landmark calculations
        GameObject handGO = handMover.gameObject;
        // Toggling the hand mover's GameObject off and on reruns its disable/enable logic; an
        // inactive one is left inactive.
        if (handGO.activeInHierarchy)
        {
            handGO.SetActive(false);
            handGO.SetActive(true);
        }
    }

    /// <summary>
    /// One-shot handler that snaps both physical hands to their follow transforms so they do not
    /// drift after the avatar is rebuilt.
    /// </summary>
    private void ResetHandTransform(UMAData data)
    {
        umaAvatar.CharacterUpdated.RemoveListener(ResetHandTransform);
        Hand rHand = localPlayerManager.aHPlayer.handRight;
        rHand.transform.SetPositionAndRotation(rHand.follow.position, rHand.follow.rotation);
        Hand lHand = localPlayerManager.aHPlayer.handLeft;
        lHand.transform.SetPositionAndRotation(lHand.follow.position, lHand.follow.rotation);
    }
}
