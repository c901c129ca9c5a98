/*
 * Central hub for the local player's rig, reached through the static GetInstance and
 * NetworkPlayerRef. Several systems can freeze, tele-freeze, switch to alternate movement or force
 * seated or standing mode at once, each under its own reason enum. Every setter adds or removes
 * one reason, and the matching public flag stays true while any reason remains. A host freeze
 * arrives as the local player's "IsMovementFrozen" property. On settings changes, a coroutine
 * waits for the avatar and both hands, then reparents the watch, selection indicator and teleport
 * source onto the hands the handedness settings pick.
 */
using System.Collections;
using System.Collections.Generic;
using Autohand.Demo;
using Photon.Pun;
using UnityEngine;
using UnityEngine.Serialization;
using BrabeMex.Startup;

public class LocalPlayerManager : VXRLCallbacksPun
{
    public enum AltMoveReason
    {
        Jumping,
        ZeroGrav,
        Other,
    }

    public enum ForceSeatedReason
    {
        DesktopRig,
    }

    public enum ForceStandingReason
    {
        MixedReality,
    }

    public enum FreezeReason
    {
        HostCommand,
        Teleport,
        DesktopKeyboard,
        DistanceGrab,
        WireTool,
        Other,
    }

    /// <summary>
    /// Reason sets let independent systems overlap: with Teleport and HostCommand both active,
    /// clearing Teleport leaves IsFrozen true until HostCommand is cleared too. Adding a reason
    /// that is already present changes nothing.
    /// </summary>
    private readonly HashSet<FreezeReason> _activeFreezeReasons = new HashSet<FreezeReason>();
    private readonly HashSet<FreezeReason> _activeTeleFreezeReasons = new HashSet<FreezeReason>();
    private readonly HashSet<AltMoveReason> _activeAltMoveReasons = new HashSet<AltMoveReason>();
    private readonly HashSet<ForceSeatedReason> _activeForceSeatedReasons = new HashSet<ForceSeatedReason>();
    private readonly HashSet<ForceStandingReason> _activeForceStandingReasons = new HashSet<ForceStandingReason>();
    [FormerlySerializedAs("PlayerArmature")] public Transform playerArmature;
    public BaseAvatarController avatarController;
    AutohandTeleporter _teleporter;
    PlayerSit _sitComponent;
    public static NetworkPlayer NetworkPlayerRef;
    public Autohand.AutoHandPlayer aHPlayer;
    public LeaveRoom leaveRoom;
    [FormerlySerializedAs("TrackerOffsets")] public Transform trackerOffsets;
    public Autohand.HandColliderController handCollisionController;
    [SerializeField] Transform headBone;

    [FormerlySerializedAs("RigLinker")] [Header("Hands")]
    public AutoHandNetworkPlayerRigLinker rigLinker;

    /// <summary>
    /// Turn settings saved by DisablePlayerSnapTurn and written back by EnablePlayerSnapTurn.
    /// </summary>
    private float ogTurnSpeed;
    private float ogTurnAngle;

    public bool HideNameTags;
    public bool OtherKeyControls { get; private set; } = true;

    bool _sitting = false;

    [SerializeField] Transform rightHandReparenter;
    [SerializeField] Transform leftHandReparenter;
    [SerializeField] Transform watchParent;
    [SerializeField] VXRLTeleportSource teleportSource;
    [SerializeField] VXRLTeleportSource teleportSourceWindows;
    [SerializeField] VXRLMovementTeleporter movementTeleporter;
    [SerializeField] Transform watchSelectionIndicator;
    /// <summary>
    /// Captured in Awake before any reparenting. These values are the left-hand baseline that
    /// SwapParentPrimaryHand reapplies after moving these transforms onto a hand.
    /// </summary>
    Vector3 watchParentPos;
    Quaternion watchParentRot;
    Vector3 watchParentScale;
    Vector3 teleportSourceScale;
    Vector3 watchSelectionScale;

    public static LocalPlayerManager GetInstance { get; private set; }

    /// <summary>
    /// Looks the component up on first access, and again whenever the cached reference reads as
    /// missing or destroyed.
    /// </summary>
    public AutohandTeleporter Teleporter
    {
        get
        {
            if (!_teleporter)
            {
                _teleporter = GetComponent<AutohandTeleporter>();
            }

            return _teleporter;
        }
    }

    public PlayerSit SitComponent
    {
        get
        {
            if (!_sitComponent)
            {
                _sitComponent = GetComponent<PlayerSit>();
            }

            return _sitComponent;
        }
    }

    public Transform GetLocalHead => headBone;

    public bool UseAltMovement { get; private set; }

    public bool IsFrozen { get; private set; }
    public bool IsTeleFrozen { get; private set; }

    public IReadOnlyCollection<FreezeReason> ActiveFreezeReasons => _activeFreezeReasons;
    public IReadOnlyCollection<FreezeReason> ActiveTeleFreezeReasons => _activeTeleFreezeReasons;
    public IReadOnlyCollection<AltMoveReason> ActiveAltMoveReasons => _activeAltMoveReasons;
    public IReadOnlyCollection<ForceSeatedReason> ActiveForceSeatedReasons => _activeForceSeatedReasons;
    public IReadOnlyCollection<ForceStandingReason> ActiveForceStandingReasons => _activeForceStandingReasons;

    public bool IsForcedSeatedOrStanding => _activeForceSeatedReasons.Count > 0 || _activeForceStandingReasons.Count > 0;

    public bool IsInSeatedMode
    {
        // Forced modes override the user setting. When both kinds are active, the side with more
        // reasons wins and a tie counts as seated: one seated and one standing reason gives true,
        // while zero seated and one standing gives false.
        get
        {
            if (IsForcedSeatedOrStanding)
            {
                return _activeForceSeatedReasons.Count >= _activeForceStandingReasons.Count;
            }
            return VXRSettingsManager.Instance.SeatedSetting;
        }
    }

    public bool Sitting
    {
        get => _sitting;
        // Equal values are skipped, so ApplySit runs only when the state actually changes.
        set
        {
            if (_sitting == value)
            {
                return;
            }

            _sitting = value;
            avatarController.avatarCustomizeController.ApplySit(value);
        }
    }

    public Transform RightHandReparenter => rightHandReparenter;
    public Transform LeftHandReparenter => leftHandReparenter;
    public Transform WatchParent => watchParent;
    public VXRLTeleportSource TeleportSource => teleportSource;
    public VXRLTeleportSource TeleportSourceWindows => teleportSourceWindows;
    public VXRLMovementTeleporter MovementTeleporter => movementTeleporter;

    public Transform WatchSelectionIndicator => watchSelectionIndicator;
    public VXRLHand LeftHand { get; set; }
    public VXRLHand RightHand { get; set; }

    public VXRLHand PrimaryHand => VXRSettingsManager.Instance.PrimaryHandRight ? RightHand : LeftHand;

    public VXRLHand SecondaryHand => VXRSettingsManager.Instance.PrimaryHandRight ? LeftHand : RightHand;

    public VXRLHand TeleportHand => VXRSettingsManager.Instance.TeleportButtonRight ? RightHand : LeftHand;
    public VXRLHand NonTeleportHand => VXRSettingsManager.Instance.TeleportButtonRight ? LeftHand : RightHand;

    /// <summary>
    /// In one-handed mode, movement and rotation follow the primary/secondary setting; otherwise
    /// movement is fixed to the left hand and rotation to the right.
    /// </summary>
    public VXRLHand MovementHand => VXRSettingsManager.Instance.OneHandedMode ? SecondaryHand : LeftHand;
    public VXRLHand RotatingHand => VXRSettingsManager.Instance.OneHandedMode ? PrimaryHand : RightHand;


    void Awake()
    {
        if (GetInstance == null)
        {
            GetInstance = this;
        }
        else
        {
            Debug.Log(string.Format("Two instances of {0}: Deleting one", this));
            Destroy(this);
        }

        // The watch's local pose is stored, but world (lossy) scales are stored for all three
        // transforms, because SetGlobalScale later reapplies them as world scales under a new
        // parent.
        watchParentRot = WatchParent.localRotation;
        watchParentPos = WatchParent.localPosition;
        watchParentScale = WatchParent.lossyScale;
        teleportSourceScale = TeleportSource.transform.lossyScale;
        watchSelectionScale = WatchSelectionIndicator.lossyScale;
    }


    public void AllHandsForceRelease()
    {
        aHPlayer.handLeft.ForceReleaseGrab();
        aHPlayer.handRight.ForceReleaseGrab();
    }


    public override void OnJoinedRoom()
    {
        // Applying on join covers a freeze property already set on the local player before this
        // client entered the room.
        ApplyHostFreezeFromProperties(PhotonNetwork.LocalPlayer);
    }

    public override void OnPlayerPropertiesUpdate(Photon.Realtime.Player targetPlayer, ExitGames.Client.Photon.Hashtable changedProps)
    {
        if (!targetPlayer.IsLocal)
        {
            return;
        }

        // Only the local player's "IsMovementFrozen" key matters here; changes to other keys are
        // ignored.
        if (changedProps.ContainsKey("IsMovementFrozen"))
        {
            ApplyHostFreezeFromProperties(targetPlayer);
        }
    }

    private void ApplyHostFreezeFromProperties(Photon.Realtime.Player player)
    {
        if (player == null || !player.IsLocal)
        {
            return;
        }

        // Sets both freeze and tele-freeze under HostCommand only, so clearing the property
        // removes the host's reason and leaves any other active reasons in place.
        bool shouldFreeze = RoomPoseModeration.IsMovementFrozen(player);

        SetFreezeState(FreezeReason.HostCommand, shouldFreeze);
        SetTeleFreezeState(FreezeReason.HostCommand, shouldFreeze);
    }

    public void DisableOtherKeyControls()
    {
        OtherKeyControls = false;
        // Both callbacks are static, so subscribers hear about the change from any instance. They
        // are null-checked because nothing has to be subscribed.
        OnDisabledKeyControls?.Invoke();
    }

    public void EnableOtherKeyControls()
    {
        OtherKeyControls = true;
        OnEnabledKeyControls?.Invoke();
    }

    public void SetAltMovementState(AltMoveReason reason, bool shouldAltMove)
    {
        if (shouldAltMove)
        {
            _activeAltMoveReasons.Add(reason);
        }
        else
        {
            _activeAltMoveReasons.Remove(reason);
        }

        UseAltMovement = _activeAltMoveReasons.Count > 0;
    }

    public void SetFreezeState(FreezeReason reason, bool shouldFreeze)
    {
        if (shouldFreeze)
        {
            _activeFreezeReasons.Add(reason);
        }
        else
        {
            _activeFreezeReasons.Remove(reason);
        }

        var wasFrozen = IsFrozen;
        IsFrozen = _activeFreezeReasons.Count > 0;
        
        // Velocity is zeroed only on the transition into frozen, not when further reasons are
        // added, and is skipped while the zero-gravity handler reports its default profile.
        if (IsFrozen && !wasFrozen && !NewZeroGravHandler.IsDefaultProfile)
        {
            if (aHPlayer)
            {
                aHPlayer.body.linearVelocity = Vector3.zero;
                aHPlayer.body.angularVelocity = Vector3.zero;
            }
        }
    }

    public void SetTeleFreezeState(FreezeReason reason, bool shouldFreeze)
    {
        if (shouldFreeze)
        {
            _activeTeleFreezeReasons.Add(reason);
        }
        else
        {
            _activeTeleFreezeReasons.Remove(reason);
        }

        IsTeleFrozen = _activeTeleFreezeReasons.Count > 0;
    }

    public void SetForceSeated(ForceSeatedReason reason, bool shouldForceSeated)
    {
        if (shouldForceSeated)
        {
            _activeForceSeatedReasons.Add(reason);
        }
        else
        {
            _activeForceSeatedReasons.Remove(reason);
        }
        
        // Dispatching OnUserSettingsUpdated lets listeners re-read IsInSeatedMode after the forced
        // mode changes.
        VXRLCallbackDispatch.TriggerVXRLCallback(VXRLCallbackMethod.OnUserSettingsUpdated, (vxrlListener) =>
        {
            vxrlListener.OnUserSettingsUpdated();
        });
    }

    public void SetForceStanding(ForceStandingReason reason, bool shouldForceStanding)
    {
        if (shouldForceStanding)
        {
            _activeForceStandingReasons.Add(reason);
        }
        else
        {
            _activeForceStandingReasons.Remove(reason);
        }
        
        // Uses the same dispatch as SetForceSeated, so both kinds of forced mode change are
        // broadcast the same way.
        VXRLCallbackDispatch.TriggerVXRLCallback(VXRLCallbackMethod.OnUserSettingsUpdated, (vxrlListener) =>
        {
            vxrlListener.OnUserSettingsUpdated();
        });
    }

    public static System.Action OnEnabledKeyControls = null;
    public static System.Action OnDisabledKeyControls = null;

    public void DisablePlayerSnapTurn()
    {
        // Returns early when turning is already off, so a second call cannot overwrite the saved
        // values with zero. For example, snap 45 and smooth 90 are saved once and survive repeated
        // calls.
        if (aHPlayer.snapTurnAngle == 0 && aHPlayer.smoothTurnSpeed == 0) return;
        ogTurnAngle = aHPlayer.snapTurnAngle;
        ogTurnSpeed = aHPlayer.smoothTurnSpeed;
        aHPlayer.snapTurnAngle = 0;
        aHPlayer.smoothTurnSpeed = 0;
    }

    public void EnablePlayerSnapTurn()
    {
        // Restores only while both values are still zero, so a turn setting changed in between is
        // not overwritten by the saved one.
        if (aHPlayer.snapTurnAngle != 0 || aHPlayer.smoothTurnSpeed != 0) return;
        aHPlayer.snapTurnAngle = ogTurnAngle;
        aHPlayer.smoothTurnSpeed = ogTurnSpeed;
    }

    public void CallToggleMute()
    {
        if (NetworkPlayerRef == null)
        {
            return;
        }
        
        NetworkPlayerRef.NametagManager.ToggleMute();
    }

    /// <summary>
    /// Shown read-only in the inspector; HostCommands.TeleportAllToSpawn uses it as the
    /// destination.
    /// </summary>
    [NaughtyAttributes.ReadOnly]
    public Transform spawnPointCache;

    public void ManualTeleportPlayer(Transform point)
    {
        Teleporter.TeleportPlayer(point);
    }

    public void ManualTeleportPlayer(Vector3 pos, Quaternion rot)
    {
        Teleporter.TeleportPlayerWithRotation_Point(pos, rot);
    }

    VXRLHand lastCachedPrimaryHand;
    VXRLHand lastCachedTeleportHand;


    public override void OnUserSettingsUpdated()
    {
        // Unity cannot start a coroutine on an inactive GameObject, so hand placement is skipped
        // while inactive. The turn type below is applied either way.
        if (gameObject.activeInHierarchy)
        {
            // Need to do this in a coroutine on enable, because this event is often raised *before* the avatar setup is ready.
            StartCoroutine(SetPrimaryHandsDelay());
        }

        aHPlayer.rotationType = VXRSettingsManager.Instance.IsSnapTurn ? Autohand.RotationType.snap : Autohand.RotationType.smooth;
    }

    public IEnumerator SetPrimaryHandsDelay()
    {
        // Each pass waits a frame, then for the avatar and both hands, and repeats until
        // SetPrimaryHand succeeds. This is needed because it can still fail after those waits,
        // when settings are not ready or an exception occurs.
        do
        {
            yield return null;
            yield return new WaitUntil(() => { return avatarController.UmaReady; });
            yield return new WaitUntil(() => { return PrimaryHand.Hand != null; });
            yield return new WaitUntil(() => { return SecondaryHand.Hand != null; });
        } while (!SetPrimaryHand());
    }

    /// <summary>
    /// Returns false without changing anything until settings, avatar and both hands exist. The
    /// cached hands mean reparenting happens only when the chosen hand differs from the last
    /// successful placement. The watch goes on the secondary hand, its selection indicator on the
    /// primary hand, and the teleport source on the teleport hand. Exceptions are logged and
    /// reported as false, so the coroutine tries again.
    /// </summary>
    public bool SetPrimaryHand()
    {
        if (!VXRSettingsManager.IsReady)
        {
            return false;
        }

        if (!avatarController.UmaReady)
        {
            return false;
        }

        if (!PrimaryHand.Hand)
        {
            return false;
        }

        if (!SecondaryHand.Hand)
        {
            return false;
        }

        try
        {
            if (lastCachedPrimaryHand == null || lastCachedPrimaryHand != PrimaryHand)
            {
                lastCachedPrimaryHand = PrimaryHand;
                SwapParentPrimaryHand(WatchParent, SecondaryHand.Hand);
                AvatarCustomizeController customizeController = avatarController.avatarCustomizeController;
                string watchSlot = customizeController._isHalfbody ? "Watch_Half" : "Watch";
                customizeController.SetHandedSlot(watchSlot, false);
                SwapParentPrimaryHand(WatchSelectionIndicator, PrimaryHand.Hand);
            }

            if (lastCachedTeleportHand == null || lastCachedTeleportHand != TeleportHand)
            {
                lastCachedTeleportHand = TeleportHand;
                SwapParentPrimaryHand(TeleportSource.transform, TeleportHand.Hand);
                // The teleport source's XR node is switched to match the hand it is now parented
                // to.
                TeleportSource.ChangeXRNode(TeleportHand.XRNode);
            }

            return true;
        }
        catch (System.Exception e)
        {
            Debug.LogError("SetPrimaryHand failed: " + e.Message);
        }

        return false;
    }

    /// <summary>
    /// Parents t to the hand at its origin, with a pose chosen per transform. The teleport source
    /// gets a fixed -70 degree X tilt, the watch its captured pose, and the selection indicator its
    /// captured scale. Any other transform keeps its current scale at identity rotation.
    /// </summary>
    void SwapParentPrimaryHand(Transform t, Autohand.Hand hand)
    {
        if (!hand)
        {
            return;
        }

        bool isRight = hand == RightHand.Hand;

        Vector3 position = Vector3.zero;
        Quaternion rotation = Quaternion.identity;
        Vector3 scale = t.localScale;

        if (t == TeleportSource.transform)
        {
            rotation = Quaternion.Euler(-70, 0, 0);
            scale = teleportSourceScale;
        }
        else if (t == WatchParent)
        {
            if (isRight)
            {
                // The right hand mirrors the captured left-hand pose across the hand's YZ plane:
                // position x and the quaternion's y and z are negated, so a local x of 0.03
                // becomes -0.03. Any hand other than RightHand's uses the pose unchanged.
                rotation = new(watchParentRot.x, -watchParentRot.y, -watchParentRot.z, watchParentRot.w);
                position = new(-watchParentPos.x, watchParentPos.y, watchParentPos.z);
            }
            else
            {
                rotation = watchParentRot;
                position = watchParentPos;
            }

            scale = watchParentScale;
        }
        else if (t == WatchSelectionIndicator)
        {
            scale = watchSelectionScale;
        }
        
        if (!hand)
        {
            return;
        }

        t.parent = hand.transform;
        t.SetLocalPositionAndRotation(position, rotation);
        SetGlobalScale(t, scale);
    }

    /// <summary>
    /// Sets the global scale of a transform regardless of its parent's scale.
    /// </summary>
    /// <param name="t">The transform to adjust.</param>
    /// <param name="globalScale">The desired global scale.</param>
    public void SetGlobalScale(Transform t, Vector3 globalScale)
    {
        // Resetting to one first makes lossyScale equal the parent's world scale, so each axis
        // divides it out: a desired scale of 1 under a parent scaled 2 gives a local scale of 0.5.
        t.localScale = Vector3.one;
        t.localScale = new Vector3(
            globalScale.x / t.lossyScale.x,
            globalScale.y / t.lossyScale.y,
            globalScale.z / t.lossyScale.z
        );
    }

    [NaughtyAttributes.Button]
    public void ListPhotonPlayerData()
    {
        // Logs each key and value of the player data returned by PhotonPlayerDataHolder, one line
        // per entry; the method is exposed as an inspector button.
        foreach (DictionaryEntry entry in PhotonPlayerDataHolder.GetFullPlayerData())
        {
            Debug.Log(entry.Key + ": " + entry.Value);
        }
    }
}
