/*
 * Builds and animates a remote player's UMA avatar. OnStart loads the race's network prefab, hides
 * it, caches its neck, head and hand bones, and registers build callbacks. Every build notifies
 * the NetworkPlayer and reattaches the hand bones to the networked hand targets. LateUpdate drives
 * the climbing animator from the networked root velocity, slowing it by the last height received
 * through SetHeightScale.
 */
using System;
using Photon.Pun;
using RootMotion.FinalIK;
using UnityEngine;
using UMA;
using UMA.CharacterSystem;
using Object = UnityEngine.Object;

public class NetworkAvatarController : BaseAvatarController
{
    public GameObject avatarPrefab;

    public NetworkPlayer networkPlayer;
    public Transform headTarget;
    public Transform leftHandTarget;
    public Transform rightHandTarget;
    public GameObject loadingVisual;

    public bool isRemote;
    public bool enableVRIK;
    /// <summary>
    /// Used for the climb animation speed until SetHeightScale supplies a real value.
    /// </summary>
    private float cachedHeight = 1.75f; // Default to 1.75m, will be updated when height is set
    
    // Cached animator parameter hashes
    private static readonly int VerticalClimbHash = Animator.StringToHash("VerticalClimb");
    private static readonly int HorizontalClimbHash = Animator.StringToHash("HorizontalClimb");
    private static readonly int IsFloatingHash = Animator.StringToHash("IsFloating");
    private static readonly int IsClimbingHash = Animator.StringToHash("IsClimbing");

    [SerializeField] private AvatarVRIKController avatarVrikController;

    public void OnStart()
    {
        // The race name chosen by the network player selects the prefab "<race> Network" from
        // Resources.
        string raceName = networkPlayer.prefabToSpawn;

        avatarPrefab = Resources.Load<GameObject>($"{raceName} Network");
        UMARoot = Instantiate(avatarPrefab, transform);

        umaAvatar = UMARoot.GetComponent<DynamicCharacterAvatar>();
        // The avatar stays hidden while it builds.
        umaAvatar.ToggleHide(true);
        
        avatarCustomizeController.umaAvatar = umaAvatar;
        umaAvatar.CharacterCreated.AddListener(OnCharacterCreated);

        neckBone = UMARoot.GetComponent<NetworkTrackedComponents>().neckBone;
        headBone = UMARoot.GetComponent<NetworkTrackedComponents>().head;
        leftHand = UMARoot.GetComponent<NetworkTrackedComponents>().lHand;
        rightHand = UMARoot.GetComponent<NetworkTrackedComponents>().rHand;

        avatarVrikController.enabled = true;

        // Keeps exactly one OnCharacterCreated registered; the handler removes the listener on its
        // first run.
        umaAvatar.CharacterCreated.RemoveListener(OnCharacterCreated);
        umaAvatar.CharacterCreated.AddListener(OnCharacterCreated);
        umaAvatar.CharacterUpdated.AddListener(OnCharacterUpdated);
        
        // Check if animator has our expected parameters
        if (animator)
        {
            hasVerticalClimbParam = HasParameter(animator, "VerticalClimb");
            hasHorizontalClimbParam = HasParameter(animator, "HorizontalClimb");
        }
    }

    // Track which climbing parameters this animator has
    private bool hasVerticalClimbParam;
    private bool hasHorizontalClimbParam;

    /// <summary>
    /// Extra callback raised once, on the first character creation, after the network player is
    /// told the avatar is built.
    /// </summary>
    public Action onCharacterCreated;

    public override void OnCharacterCreated(UMAData data)
    {
        // One-shot: later rebuilds go through OnCharacterUpdated instead.
        umaAvatar.CharacterCreated.RemoveListener(OnCharacterCreated);

        networkPlayer.PlayerBuilt();
        onCharacterCreated?.Invoke();
        RecenterHands();

        base.OnCharacterCreated(data);
    }

    public override void OnCharacterUpdated(UMAData arg0)
    {
        base.OnCharacterUpdated(arg0);
        // This listener stays registered, so every rebuild notifies the network player and
        // reattaches the hands.
        networkPlayer.PlayerBuilt();
        RecenterHands();
    }

    /// <summary>
    /// Parents the avatar's hand bones to the networked hand targets and zeroes their local pose,
    /// so the hands sit exactly on the targets.
    /// </summary>
    public void RecenterHands()
    {
        rightHand.parent = rightHandTarget;
        leftHand.parent = leftHandTarget;
        rightHand.SetLocalPositionAndRotation(Vector3.zero, Quaternion.identity);
        leftHand.SetLocalPositionAndRotation(Vector3.zero, Quaternion.identity);
    }

    protected void LateUpdate()
    {
        // Climbing animations are updated here in LateUpdate to ensure they're in sync
        // with the networked state and happen after other updates
        if (animator)
        {
            // Velocity comes from the networked root rather than a local rigidbody.
            Vector3 worldVelocity = networkPlayer.networkRoot.vel;

            if (hasVerticalClimbParam)
            {
                animator.SetFloat(VerticalClimbHash, worldVelocity.y);
            }
            
            if (hasHorizontalClimbParam) // climb speed , not height based
            {
                float horizVel = Mathf.Sqrt(worldVelocity.x * worldVelocity.x + worldVelocity.z * worldVelocity.z);
                animator.SetFloat(HorizontalClimbHash, horizVel);
            }

            animator.SetBool(IsFloatingHash, !isGrounded);
            animator.SetBool(IsClimbingHash, isClimbing);
            // For example, if HeightSettingToDNAHeight(cachedHeight) returns 2, the animator plays
            // at half speed while climbing; otherwise it plays at normal speed.
            animator.speed = isClimbing ? 1f / HeightSettingToDNAHeight(cachedHeight) : 1f;
        }
    }

    public override void SetHeightScale(float height)
    {
        base.SetHeightScale(height);
        // Stored for LateUpdate's climb speed after the base class applies the height.
        cachedHeight = height;
    }

    public override void ChangeAvatar(string raceName)
    {
        // Rebuilds the existing avatar in place through the customize controller instead of
        // spawning a new prefab.
        avatarCustomizeController.ChangeAvatar(raceName, umaAvatar, UMARoot, false);
    }
}
