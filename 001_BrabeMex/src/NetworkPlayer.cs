/*
 * Builds, synchronizes and moderates one player's avatar across a Photon room. The owner's
 * instance links to the scene avatar and the local rig. It broadcasts its prefab name and
 * base64-encoded customization, and it streams grounded, climbing, sitting, velocity, rotation and
 * root position each serialization tick. Remote instances wait for the prefab telegram, build the
 * avatar, point VRIK and finger joints at synced targets, and smooth root height and rotation in
 * LateUpdate. Room moderation can hide or destroy exiled players, or ignore a player's pose
 * stream. Ignored remote proxies are held as a root-relative snapshot re-posed at a host-forced
 * root, while the master client latches the frozen pose once the player is ready.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Autohand;
using ExitGames.Client.Photon;
using NetworkVR.Avatar;
using Photon.Pun;
using Photon.Realtime;
using RootMotion.FinalIK;
using TelegramSystem;
using UMA.CharacterSystem;
using UnityEngine;
using BrabeMex.Startup;

/// <summary>
/// Observed by Photon for the root stream, and registered as a lazy telegram target so LazyRegister
/// binds the prefab, customization and height handlers to this photonView.
/// </summary>
public class NetworkPlayer : MonoBehaviourPunCallbacks, IPunObservable, IPunInstantiateMagicCallback, ILazyTelegram
{
    public GameObject UMAObject;

    public LocalAvatarController sceneAvatarController;

    public NetworkAvatarController networkAvatarController;

    public NetworkPlayerNametagManager NametagManager;

    public NetworkPlayerTelegramDispatch TelegramDispatch;

    public NetworkPlayerLOD networkPlayerLOD;

    Autohand.AutoHandPlayer cachedAHPlayer;

    public AudioSource voiceSource;

    public GameObject watchObject;

    /// <summary>
    /// On remote proxies these are the IK targets VRIK follows, and the ones snapshotted and
    /// re-posed while the pose stream is held. Both local and remote builds also hand them to the
    /// bone synchronizer.
    /// </summary>
    public Transform headTarget;
    public Transform bodyFollower;
    public Transform leftHandTarget;
    public Transform rightHandTarget;


    /// <summary>
    /// Latest root pose for this player, taken from the stream or replaced by a host-forced pose.
    /// LateUpdate follows only its height and rotation when smoothing.
    /// </summary>
    public struct NetworkRoot
    {
        public Vector3 pos;
        public Quaternion rot;
        public Vector3 vel;
    }
    public NetworkRoot networkRoot;

    /// <summary>
    /// A target transform expressed in the root's local frame, so it can be re-placed at any later
    /// root pose. A false valid flag means the target or root was null at capture time.
    /// </summary>
    private struct HeldTargetPose
    {
        public bool valid;
        public Vector3 rootLocalPosition;
        public Quaternion rootLocalRotation;
    }

    bool grounded;
    bool climbing;

    bool _sitting;
    /// <summary>
    /// Written from the stream on every receive, so the equality guard keeps ApplySit from running
    /// except when the state actually flips.
    /// </summary>
    public bool Sitting
    {
        get => _sitting;
        set
        {
            if (_sitting == value)
                return;


            _sitting = value;

            networkAvatarController.avatarCustomizeController.ApplySit(value);
        }
    }

    public Transform root;
    public Transform leftUMAAvatarHand;
    public Transform rightUMAAvatarHand;
    public Transform head;

    [SerializeField]
    private NetworkPlayerTransformSynchronizer boneTransformSynchronizer;

    /// <summary>
    /// Last height received by telegram, with 1.75 until one arrives. ReloadCachedHeight reapplies
    /// it after a customization rebuild.
    /// </summary>
    float cachedHeight = 1.75f;
    public float remoteOffset = -0.08f;

    /// <summary>
    /// Decoded JSON from the most recent apply_customizations telegram, consumed by the
    /// parameterless ApplyCustomizations.
    /// </summary>
    private string customizationJSON = "";

    /// <summary>
    /// OnAvatarUpdated pairs these lists by index: avatar finger joint i of each hand is parented
    /// under finger target i of the same hand.
    /// </summary>
    public List<Transform> remoteLeftFingers = new List<Transform>();
    public List<Transform> remoteRightFingers = new List<Transform>();
    public List<Transform> leftFingerTargets = new List<Transform>();
    public List<Transform> rightFingerTargets = new List<Transform>();
    public string prefabToSpawn = "";
    public NetworkPlayerSpawner networkPlayerSpawner;

    [Tooltip("The speed of interpolating remote IK targets.")]
    public float proxyInterpolationSpeed = 10f;

    /// <summary>
    /// Sequence of the last forced pose applied, with -1 meaning none yet, so each host-forced pose
    /// is applied once per sequence change.
    /// </summary>
    private int appliedForcedPoseSeq = -1;

    /// <summary>
    /// Set at the end of PlayerBuilt. It gates streaming real values, freeze latching, the
    /// held-proxy check and delayed height scaling.
    /// </summary>
    bool initialized = false;

    [SerializeField] private GameObject leftFingerTargetsWithTransformViews;
    [SerializeField] private GameObject rightFingerTargetsWithTransformViews;

    /// <summary>
    /// Held-proxy snapshot state. It is filled by CaptureHeldProxyPose and reset by
    /// ClearHeldProxyPose when the stream resumes or the component is disabled.
    /// </summary>
    private bool heldProxyPoseCaptured;
    private bool freezePoseLatched;
    private HeldTargetPose heldHeadPose;
    private HeldTargetPose heldLeftHandPose;
    private HeldTargetPose heldRightHandPose;
    private bool heldBodyPositionValid;
    private Vector3 heldBodyRootLocalPosition;

    /// <summary>
    /// A local player is ready once built. A remote proxy must also have received a bone pose, so a
    /// latch never records the default pose it holds before any data arrives.
    /// </summary>
    public bool IsReadyForFreezeLatch =>
        initialized && root != null && (photonView.IsMine || HasEverReceivedBonePose);

    /// <summary>
    /// Returns false until IsReadyForFreezeLatch. After that, remotes report the networked root and
    /// the owner reports its live root transform.
    /// </summary>
    public bool TryGetFreezeLatchPose(out Vector3 position, out Quaternion rotation)
    {
        position = default;
        rotation = Quaternion.identity;
        if (!IsReadyForFreezeLatch)
            return false;

        // Remote NetworkRoot receives continuous updates; local uses live root transform.
        if (!photonView.IsMine)
        {
            position = networkRoot.pos;
            rotation = networkRoot.rot;
            return true;
        }

        if (root == null)
            return false;

        position = root.position;
        rotation = root.rotation;
        return true;
    }

    /// <summary>
    /// Runs in a fixed order: exile check, host latch attempt, suppression and snapshot update,
    /// then either the held or forced branch, or normal smoothing for remotes.
    /// </summary>
    public void LateUpdate()
    {
        if (photonView == null || photonView.Owner == null)
            return;

        if (RoomKickModeration.IsExiled(photonView.Owner))
            return;

        Player ownerPlayer = photonView.Owner;

        if (PhotonNetwork.IsMasterClient)
            TryHostLatchFrozenPoseIfReady();

        bool ignorePoseStream = RoomPoseModeration.ShouldIgnorePoseStream(ownerPlayer);
        UpdateRemotePoseSuppressionState(ignorePoseStream);

        // The stream is being ignored and a snapshot exists or can be taken. The proxy then
        // ignores the streamed pose, and returns early so the smoothing below never pulls it
        // toward stale values.
        if (ignorePoseStream && (heldProxyPoseCaptured || CanHoldFrozenProxy))
        {
            if (RoomPoseModeration.TryGetForcedPose(ownerPlayer, out Vector3 forcedPos, out Quaternion forcedRot))
            {
                networkRoot.pos = forcedPos;
                networkRoot.rot = forcedRot;
                if (!photonView.IsMine && root != null && heldProxyPoseCaptured)
                {
                    ApplyRemoteHeldPoseAtRoot(forcedPos, forcedRot);
                    return;
                }
            }
            else if (!photonView.IsMine && root != null)
            {
                // No forced pose is available yet, so the root snaps to whatever networkRoot last
                // held.
                root.SetPositionAndRotation(networkRoot.pos, networkRoot.rot);
            }

            return;
        }

        if (!photonView.IsMine)
        {
            if (root != null)
            {
                // Only height follows the network position, while x and z stay where they are.
                // With speed 10 and a serialization rate of 10, the lerp factor is 100 ×
                // deltaTime, for example 1.11 at 90 fps. Lerp clamps that to 1, so height snaps,
                // and rotation may turn up to 1000 × deltaTime degrees, about 11° per frame.
                root.SetPositionAndRotation(
                    Vector3.Lerp(root.position, new Vector3(root.position.x, networkRoot.pos.y, root.position.z),
                        proxyInterpolationSpeed * PhotonNetwork.SerializationRate * Time.deltaTime),
                    Quaternion.RotateTowards(root.rotation, networkRoot.rot,
                        proxyInterpolationSpeed * PhotonNetwork.SerializationRate * Time.deltaTime * 10f)
                );
            }

            networkAvatarController.isGrounded = grounded;
            networkAvatarController.isClimbing = climbing;
        }
    }

    /// <summary>
    /// Runs on enable, after instantiation and whenever the exile list changes. The master client
    /// destroys a remote exile's network objects for everyone. Any other client only mutes and
    /// hides the exile locally.
    /// </summary>
    private void ApplyKickExileState()
    {
        if (photonView == null || photonView.Owner == null)
            return;

        if (!RoomKickModeration.IsExiled(photonView.Owner))
            return;

        if (PhotonNetwork.IsMasterClient && !photonView.Owner.IsLocal)
        {
            PhotonNetwork.DestroyPlayerObjects(photonView.Owner);
            return;
        }

        if (voiceSource)
        {
            voiceSource.mute = true;
            voiceSource.volume = 0f;
        }

        if (UMAObject)
            UMAObject.SetActive(false);

        if (networkAvatarController && networkAvatarController.UMARoot)
            networkAvatarController.UMARoot.SetActive(false);

        if (NametagManager)
            NametagManager.enabled = false;

        if (watchObject)
            watchObject.SetActive(false);
    }

    /// <summary>
    /// Subscribes to moderation events and registers this instance in the spawner's player table
    /// keyed by owner. It then applies any current exile or forced pose immediately, rather than
    /// waiting for the next change event.
    /// </summary>
    private new void OnEnable()
    {
        base.OnEnable();
        RoomKickModeration.ExileListChanged += ApplyKickExileState;
        RoomPoseModeration.PoseAuthorityChanged += ApplyHostForcedPoseIfNeeded;
        networkPlayerSpawner = FindFirstObjectByType<NetworkPlayerSpawner>();
        if (networkPlayerSpawner && networkPlayerSpawner.NetworkPlayerList != null)
            networkPlayerSpawner.NetworkPlayerList.Add(photonView.Owner, this);
        ApplyKickExileState();
        ApplyHostForcedPoseIfNeeded();

        // Cleared so a re-enabled instance latches the frozen pose again instead of trusting a
        // stale flag.
        freezePoseLatched = false;
        if (PhotonNetwork.IsMasterClient)
            TryHostLatchFrozenPoseIfReady();

        if (!photonView.IsMine)
        {
            // Seeds the receive timestamps so a freshly enabled remote is not seen as stale.
            // Broadcast watching then waits 25 seconds to cover avatar loading.
            float now = Time.unscaledTime;
            LastRootPoseReceivedUnscaledTime = now;
            LastBonePoseReceivedUnscaledTime = now;
            BroadcastWatchReadyUnscaledTime = now + 25f;
        }
    }

    /// <summary>
    /// Unsubscribes, releases bone-pose suppression so the synchronizer is not left suppressed,
    /// drops the snapshot and removes the owner from the spawner table.
    /// </summary>
    private new void OnDisable()
    {
        base.OnDisable();
        RoomKickModeration.ExileListChanged -= ApplyKickExileState;
        RoomPoseModeration.PoseAuthorityChanged -= ApplyHostForcedPoseIfNeeded;
        if (boneTransformSynchronizer)
            boneTransformSynchronizer.SuppressRemotePoseApplication = false;
        ClearHeldProxyPose();
        freezePoseLatched = false;
        networkPlayerSpawner = FindFirstObjectByType<NetworkPlayerSpawner>();
        if (networkPlayerSpawner && networkPlayerSpawner.NetworkPlayerList != null)
            networkPlayerSpawner.NetworkPlayerList.Remove(photonView.Owner);
    }

    /// <summary>
    /// Master client only. When the owner is not frozen the latch flag resets, so the next freeze
    /// latches again. While frozen, it latches once, and only after the player is ready and the
    /// latch call succeeds.
    /// </summary>
    private void TryHostLatchFrozenPoseIfReady()
    {
        if (photonView == null || photonView.Owner == null)
            return;

        if (!PhotonNetwork.IsMasterClient)
            return;

        if (!RoomPoseModeration.IsMovementFrozen(photonView.Owner))
        {
            freezePoseLatched = false;
            return;
        }

        if (freezePoseLatched || !IsReadyForFreezeLatch)
            return;

        if (!RoomPoseModeration.TryLatchFrozenPose(photonView.Owner, log: true))
            return;

        freezePoseLatched = true;
    }

    /// <summary>
    /// Handles PoseAuthorityChanged. The sequence is recorded only after a forced pose is read, so
    /// a failed read is retried on the next event, and a repeated sequence is skipped.
    /// </summary>
    private void ApplyHostForcedPoseIfNeeded()
    {
        if (photonView == null || photonView.Owner == null)
            return;

        Player owner = photonView.Owner;
        bool ignorePoseStream = RoomPoseModeration.ShouldIgnorePoseStream(owner);
        UpdateRemotePoseSuppressionState(ignorePoseStream);

        int seq = RoomPoseModeration.GetForcedPoseSeq(owner);
        if (seq == appliedForcedPoseSeq)
            return;

        if (!ignorePoseStream)
            return;

        if (!RoomPoseModeration.TryGetForcedPose(owner, out Vector3 forcedPos, out Quaternion forcedRot))
            return;

        appliedForcedPoseSeq = seq;
        networkRoot.pos = forcedPos;
        networkRoot.rot = forcedRot;
        if (!photonView.IsMine && root != null && heldProxyPoseCaptured)
            ApplyRemoteHeldPoseAtRoot(forcedPos, forcedRot);
    }

    /// <summary>
    /// Suppression applies only to remote proxies whose stream is ignored while holding is possible
    /// or already active. The snapshot is taken once on entering that state and discarded only when
    /// the stream is no longer ignored. If holding is not possible and nothing was captured, the
    /// synchronizer keeps applying streamed poses.
    /// </summary>
    private void UpdateRemotePoseSuppressionState(bool ignorePoseStream)
    {
        if (boneTransformSynchronizer)
        {
            boneTransformSynchronizer.SuppressRemotePoseApplication =
                ignorePoseStream && !photonView.IsMine && (heldProxyPoseCaptured || CanHoldFrozenProxy);
        }

        if (photonView.IsMine)
            return;

        if (ignorePoseStream && CanHoldFrozenProxy)
        {
            if (!heldProxyPoseCaptured)
                CaptureHeldProxyPose();
        }
        else if (heldProxyPoseCaptured && !ignorePoseStream)
        {
            ClearHeldProxyPose();
        }
    }

    /// <summary>
    /// Freeze/boundary hold should be stricter than a full room pose latch.
    /// A legitimate headset "off neck" transition only lowers the head a little before
    /// falling, so require a meaningful head height above the avatar root before we
    /// arm the local held snapshot. That preserves the existing boundary-freeze behavior
    /// while avoiding false captures when the user simply hands the headset to another person.
    /// </summary>
    private bool CanHoldFrozenProxy =>
        !photonView.IsMine
        && initialized
        && root != null
        && headTarget != null
        && (headTarget.position.y - root.position.y) >= MinHeldHeadHeightAboveRoot;

    /// <summary>
    /// Example: head at 1.6 m above the root gives 1.6 ≥ 0.45, so holding is allowed. A head
    /// lowered to 0.3 m is not held.
    /// </summary>
    private const float MinHeldHeadHeightAboveRoot = 0.45f;

    /// <summary>
    /// The snapshot counts as captured when at least one of head, left hand, right hand or body was
    /// recorded.
    /// </summary>
    private void CaptureHeldProxyPose()
    {
        if (photonView.IsMine || root == null)
            return;

        heldHeadPose = CaptureTargetPoseRelativeToRoot(headTarget);
        heldLeftHandPose = CaptureTargetPoseRelativeToRoot(leftHandTarget);
        heldRightHandPose = CaptureTargetPoseRelativeToRoot(rightHandTarget);
        heldBodyPositionValid = bodyFollower != null;
        if (heldBodyPositionValid)
            heldBodyRootLocalPosition = Quaternion.Inverse(root.rotation) * (bodyFollower.position - root.position);

        heldProxyPoseCaptured =
            heldHeadPose.valid ||
            heldLeftHandPose.valid ||
            heldRightHandPose.valid ||
            heldBodyPositionValid;
    }

    /// <summary>
    /// Example: root at (2,0,0) turned 90° about Y with the target at (2,1.6,1). The offset
    /// (0,1.6,1) rotated by the inverse gives local (-1,1.6,0), and ApplyHeldTargetPose turns that
    /// back into (2,1.6,1) for the same root.
    /// </summary>
    private HeldTargetPose CaptureTargetPoseRelativeToRoot(Transform target)
    {
        HeldTargetPose pose = new HeldTargetPose();
        if (target == null || root == null)
            return pose;

        Quaternion inverseRootRot = Quaternion.Inverse(root.rotation);
        pose.valid = true;
        pose.rootLocalPosition = inverseRootRot * (target.position - root.position);
        pose.rootLocalRotation = inverseRootRot * target.rotation;
        return pose;
    }

    /// <summary>
    /// Moves the root to the given pose and re-places every valid held target relative to it, so
    /// the avatar appears frozen in its captured stance at the new spot.
    /// </summary>
    private void ApplyRemoteHeldPoseAtRoot(Vector3 rootPosition, Quaternion rootRotation)
    {
        if (photonView.IsMine || root == null)
            return;

        root.SetPositionAndRotation(rootPosition, rootRotation);
        ApplyHeldTargetPose(headTarget, heldHeadPose, rootPosition, rootRotation);
        ApplyHeldTargetPose(leftHandTarget, heldLeftHandPose, rootPosition, rootRotation);
        ApplyHeldTargetPose(rightHandTarget, heldRightHandPose, rootPosition, rootRotation);
        if (heldBodyPositionValid && bodyFollower != null)
            bodyFollower.position = rootPosition + rootRotation * heldBodyRootLocalPosition;
    }

    /// <summary>
    /// Inverse of CaptureTargetPoseRelativeToRoot: rotates the stored offset by the root rotation
    /// and adds the root position. Invalid or null targets are left alone.
    /// </summary>
    private static void ApplyHeldTargetPose(
        Transform target,
        HeldTargetPose heldPose,
        Vector3 rootPosition,
        Quaternion rootRotation)
    {
        if (!heldPose.valid || target == null)
            return;

        target.SetPositionAndRotation(
            rootPosition + rootRotation * heldPose.rootLocalPosition,
            rootRotation * heldPose.rootLocalRotation);
    }

    private void ClearHeldProxyPose()
    {
        heldProxyPoseCaptured = false;
        heldHeadPose = default;
        heldLeftHandPose = default;
        heldRightHandPose = default;
        heldBodyPositionValid = false;
        heldBodyRootLocalPosition = default;
    }

    /// <summary>
    /// Only the owner reacts. change_height is sent unbuffered, so a newcomer would otherwise never
    /// learn this player's height; the coroutine resends it once the newcomer's proxy exists.
    /// </summary>
    public override void OnPlayerEnteredRoom(Player newPlayer)
    {
        if (photonView.IsMine == false)
            return;
        StartCoroutine(WaitUntilPlayerInNetworkList(newPlayer));
    }

    public override void OnPlayerPropertiesUpdate(Player targetPlayer, ExitGames.Client.Photon.Hashtable changedProps)
    {
        if (targetPlayer != photonView.Owner)
            return;

        // Only the owner mirrors its own changed properties into the local data holder.
        if (targetPlayer.IsLocal)
        {
            foreach (DictionaryEntry entry in changedProps)
                PhotonPlayerDataHolder.InternalSetLocal(entry.Key, entry.Value);
        }

        if (changedProps.ContainsKey("Is3DVoice"))
        {
            // A missing or non-bool value counts as false. 3D voice uses full spatial blend with a
            // 20 m range; otherwise voice is 2D with a 500 m range.
            if ((changedProps["Is3DVoice"] as bool?).GetValueOrDefault())
            {
                voiceSource.spatialBlend = 1f;
                voiceSource.maxDistance = 20f;
                return;
            }

            voiceSource.spatialBlend = 0f;
            voiceSource.maxDistance = 500f;
        }
    }

    /// <summary>
    /// Waits for the newcomer's table entry, then for its UMA avatar. It shows the loading visual
    /// and waits for one CharacterUpdated, removing the listener so it fires once, before resending
    /// height.
    /// </summary>
    IEnumerator WaitUntilPlayerInNetworkList(Player player)
    {
        yield return new WaitUntil(() => { return networkPlayerSpawner.NetworkPlayerList.ContainsKey(player); });
        yield return new WaitUntil(() =>
        {
            return networkPlayerSpawner.NetworkPlayerList[player].networkAvatarController.umaAvatar != null;
        });

        networkPlayerSpawner.NetworkPlayerList[player].networkAvatarController.loadingVisual.SetActive(true);

        bool cont = false;
        UnityEngine.Events.UnityAction<UMA.UMAData> a = (UMA.UMAData u) => { cont = true; };
        networkPlayerSpawner.NetworkPlayerList[player].networkAvatarController.umaAvatar.CharacterUpdated.AddListener(
            a);
        yield return new WaitUntil(() => { return cont == true; });
        networkPlayerSpawner.NetworkPlayerList[player].networkAvatarController.umaAvatar.CharacterUpdated
            .RemoveListener(a);


        NetworkChangeHeight(VXRSettingsManager.Instance.HeightSetting);
    }

    /// <summary>
    /// Runs once per spawn. The owner publishes its prefab and builds at once, while a remote
    /// starts a coroutine that waits for that prefab telegram.
    /// </summary>
    public void OnPhotonInstantiate(PhotonMessageInfo info)
    {
        sceneAvatarController = (LocalAvatarController)LocalPlayerManager.GetInstance.avatarController;
        if (LocalPlayerManager.GetInstance)
            cachedAHPlayer = LocalPlayerManager.GetInstance.aHPlayer;

        if (photonView.IsMine)
        {
            LocalPlayerManager.NetworkPlayerRef = this;
            sceneAvatarController.linkedNetworkPlayer = networkAvatarController;
            string customizationJSON = sceneAvatarController.avatarCustomizeController.GetCustomizationJson();
            prefabToSpawn = AvatarConstants.GetPrefabNameFromJson(customizationJSON);

            // Sent to others and buffered so later joiners get it too; remote instances wait in
            // InitiateRemote until it arrives.
            photonView.SendTelegram("set_prefab", RpcTarget.OthersBuffered, prefabToSpawn);

            InitiateLocal();
            // Read by CustomizationDelay to decide whether the skinned mesh updates offscreen.
            isRemote = false;
        }
        else
        {
            isRemote = true;
            StartCoroutine(InitiateRemote());
        }

        name = "Network Player" + (photonView.IsMine ? "(Local)" : "(Remote)");
        ApplyKickExileState();
    }

    private bool isRemote;
    /// <summary>
    /// Six values in a fixed order: grounded, climbing, sitting, velocity, rotation, position. The
    /// read side casts them in the same order, so any change must be mirrored on both sides.
    /// </summary>
    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        if (stream.IsWriting)
        {
            // Exiled or unbuilt owners still send six placeholder values, keeping the stream
            // layout the reader expects.
            if (RoomKickModeration.IsExiled(PhotonNetwork.LocalPlayer) || !initialized)
            {
                stream.SendNext(true);
                stream.SendNext(false);
                stream.SendNext(false);
                stream.SendNext(Vector3.zero);
                stream.SendNext(Quaternion.identity);
                stream.SendNext(Vector3.zero);
                return;
            }

            stream.SendNext(cachedAHPlayer.IsGrounded());
            stream.SendNext(cachedAHPlayer.IsClimbing());
            stream.SendNext(LocalPlayerManager.GetInstance.Sitting);
            stream.SendNext(sceneAvatarController.GetVelocity());
            stream.SendNext(sceneAvatarController.umaAvatar.transform.rotation);
            stream.SendNext(root.position);
        }
        else
        {
            this.grounded = (bool)stream.ReceiveNext();
            this.climbing = (bool)stream.ReceiveNext();
            this.Sitting = (bool)stream.ReceiveNext();
            Vector3 vel = (Vector3)stream.ReceiveNext();
            Quaternion rot = (Quaternion)stream.ReceiveNext();
            Vector3 pos = (Vector3)stream.ReceiveNext();
            // Stamped before the moderation check, so an ignored stream still counts as alive for
            // timeout tracking.
            NotifyRootPoseReceived();

            // Streamed root values are dropped. A forced pose, when present, replaces them with
            // zero velocity; otherwise networkRoot keeps its previous values.
            if (RoomPoseModeration.ShouldIgnorePoseStream(photonView.Owner))
            {
                if (RoomPoseModeration.TryGetForcedPose(photonView.Owner, out Vector3 forcedPos, out Quaternion forcedRot))
                {
                    networkRoot.vel = Vector3.zero;
                    networkRoot.rot = forcedRot;
                    networkRoot.pos = forcedPos;
                }
                return;
            }

            networkRoot.vel = vel;
            networkRoot.rot = rot;
            networkRoot.pos = pos;
        }
    }

    /// <summary>
    /// The names here must match the SendTelegram calls in OnPhotonInstantiate,
    /// ApplyCustomizationsTelegram and NetworkChangeHeight.
    /// </summary>
    public void LazyRegister()
    {
        Telegram.Register("apply_customizations", photonView, (Action<string>)ApplyCustomizations);
        Telegram.Register("set_prefab", photonView, SetPrefab);
        Telegram.Register("change_height", photonView, (Action<float>)NetworkChangeHeightRPC);
    }

    /// <summary>
    /// initialized is set only after the build branch, so RemotePlayerBuilt's own guard lets it run
    /// just once. The latch attempt follows, because readiness may have just become true.
    /// </summary>
    public void PlayerBuilt()
    {
        if (photonView.IsMine)
        {
            LocalPlayerBuilt();
        }
        else
        {
            RemotePlayerBuilt();
        }

        initialized = true;
        if (PhotonNetwork.IsMasterClient)
            TryHostLatchFrozenPoseIfReady();
    }

    /// <summary>
    /// Timestamps in unscaled time, updated by NotifyRootPoseReceived and NotifyBonePoseReceived
    /// and seeded on enable for remotes.
    /// </summary>
    public float LastRootPoseReceivedUnscaledTime { get; private set; }

    public float LastBonePoseReceivedUnscaledTime { get; private set; }

    /// <summary>True once this remote proxy has received at least one bone RigApply.</summary>
    public bool HasEverReceivedBonePose { get; private set; }

    /// <summary>
    /// Broadcast watch ignores remote timeout offsets until this unscaled time (covers load + first poses).
    /// </summary>
    public float BroadcastWatchReadyUnscaledTime { get; private set; }

    public void NotifyRootPoseReceived()
    {
        LastRootPoseReceivedUnscaledTime = Time.unscaledTime;
    }

    /// <summary>
    /// The first bone pose pushes the broadcast-watch start to at least five seconds from now. It
    /// also retries the freeze latch, since a remote becomes latch-ready at this moment.
    /// </summary>
    public void NotifyBonePoseReceived()
    {
        LastBonePoseReceivedUnscaledTime = Time.unscaledTime;
        if (!HasEverReceivedBonePose)
        {
            HasEverReceivedBonePose = true;
            BroadcastWatchReadyUnscaledTime = Mathf.Max(
                BroadcastWatchReadyUnscaledTime,
                Time.unscaledTime + 5f);
            if (PhotonNetwork.IsMasterClient && RoomPoseModeration.IsMovementFrozen(photonView.Owner))
                TryHostLatchFrozenPoseIfReady();
        }
    }

    public void InitiateLocalIfMine()
    {
        if (photonView.IsMine)
            InitiateLocal();
    }

    /// <summary>
    /// Enables the nametag, runs the local build and scales the scene avatar to the saved height
    /// setting.
    /// </summary>
    public void InitiateLocal()
    {
        NametagManager.enabled = true;
        PlayerBuilt();
        sceneAvatarController.SetHeightScale(VXRSettingsManager.Instance.HeightSetting);
    }

    /// <summary>If ApplyCustomizations happened before the local UMA instance was active, remote peers missed bone targets. Call after a known-good customization to push refs again.</summary>
    public void RebuildLocalPlayer()
    {
        LocalPlayerBuilt();
    }

    /// <summary>
    /// Subscribes to avatar rebuilds and broadcasts the customization. It then makes the AutoHand
    /// player the root and points the bone synchronizer at the local head, body, hands and finger
    /// joints. Fingers are linked only when both hands have joints.
    /// </summary>
    private void LocalPlayerBuilt()
    {
        sceneAvatarController.umaAvatar.CharacterUpdated.AddListener(OnAvatarUpdated);

        SendCustomizationTelegram();

        root = sceneAvatarController.autoHandPlayer.transform;
        networkAvatarController.loadingVisual.SetActive(false);
        NametagManager.blendSpeak = sceneAvatarController.UMARoot.GetComponent<BlendShapeSpeak>();



        //set target references
        if (LocalPlayerManager.GetInstance.GetLocalHead != null)
            SetHeadBoneTransformRef(LocalPlayerManager.GetInstance.GetLocalHead);

        if (LocalPlayerManager.GetInstance.aHPlayer != null)
            SetBodyFollowerTransformRef(
                LocalPlayerManager.GetInstance.aHPlayer.transform,
                LocalPlayerManager.GetInstance.avatarController.BodyPlaceTarget.transform
            );

        if (LocalPlayerManager.GetInstance.aHPlayer.handRight != null &&
            LocalPlayerManager.GetInstance.aHPlayer.handLeft != null)
            SetHandBoneTransformRefs(
                LocalPlayerManager.GetInstance.aHPlayer.handRight.transform,
                LocalPlayerManager.GetInstance.aHPlayer.handLeft.transform
            );

        AutoHandNetworkPlayerRigLinker linker = LocalPlayerManager.GetInstance.rigLinker;
        if (linker.rightHandJoints != null && linker.rightHandJoints.Count > 0 &&
            linker.leftHandJoints != null && linker.leftHandJoints.Count > 0)
        {
            SetFingerBoneTransformRefs(linker.rightHandJoints.ToArray(), linker.leftHandJoints.ToArray());
        }

        // Parented without keeping world position, so the finger target groups take each hand
        // target's local frame.
        leftFingerTargetsWithTransformViews.transform.SetParent(leftHandTarget, false);
        rightFingerTargetsWithTransformViews.transform.SetParent(rightHandTarget, false);
    }

    /// <summary>
    /// Blocks until the buffered set_prefab telegram arrives, then starts the network avatar and
    /// moves the loading visual under the UMA root.
    /// </summary>
    IEnumerator InitiateRemote()
    {
        yield return new WaitUntil(() => { return _prefabToSpawnWasInitialized; });
        networkAvatarController.OnStart();
        networkAvatarController.loadingVisual.transform.parent = networkAvatarController.UMARoot.transform;
    }

    /// <summary>
    /// Wires VRIK to the synced head and hand targets. It collects synced finger targets and avatar
    /// finger joints, sets the root and LOD culling, and enables hand colliders. It also points the
    /// bone synchronizer at these synced transforms.
    /// </summary>
    private void RemotePlayerBuilt()
    {
        if (initialized)
            return;
        VRIK vrik = networkAvatarController.UMARoot.GetComponent<VRIK>();
        vrik.solver.spine.headTarget = headTarget;
        vrik.solver.leftArm.target = leftHandTarget;
        vrik.solver.rightArm.target = rightHandTarget;

        vrik.enabled = true;

        AutoHandNetworkPlayerRigLinker linker = GetComponentInChildren<AutoHandNetworkPlayerRigLinker>();
        leftFingerTargets = linker.leftHandJoints;
        rightFingerTargets = linker.rightHandJoints;

        AutoHandNetworkPlayerRigLinker remoteLinker = networkAvatarController.UMARoot.GetComponentInChildren<AutoHandNetworkPlayerRigLinker>();

        remoteLeftFingers = remoteLinker.leftHandJoints;
        remoteRightFingers = remoteLinker.rightHandJoints;

        NetworkTrackedComponents tracking = networkAvatarController.UMARoot.GetComponent<NetworkTrackedComponents>();
        root = networkAvatarController.UMARoot.transform;
        leftUMAAvatarHand = tracking.lHand;
        rightUMAAvatarHand = tracking.rHand;
        head = tracking.head;

        SkinnedMeshRenderer umaSkinnedMeshRenderer = networkAvatarController.UMARoot.GetComponentInChildren<SkinnedMeshRenderer>();
        networkPlayerLOD.umaSkinnedMeshRenderer = umaSkinnedMeshRenderer;
        umaSkinnedMeshRenderer.updateWhenOffscreen = false;
        umaSkinnedMeshRenderer.localBounds.Expand(1f);
        umaSkinnedMeshRenderer.rootBone = root;

        FrustumCullLOD lod = umaSkinnedMeshRenderer.gameObject.AddComponent<FrustumCullLOD>();
        networkPlayerLOD.frustumCullLOD = lod;
        lod.vrik = vrik;
        lod.networkPlayerLOD = networkPlayerLOD;

        DynamicCharacterAvatar avatar = networkAvatarController.UMARoot.GetComponent<DynamicCharacterAvatar>();
        _ = avatar.activeRace;
        avatar.CharacterUpdated.AddListener(OnAvatarUpdated);

        NametagManager.enabled = true;

        leftUMAAvatarHand = networkAvatarController.leftHand;
        rightUMAAvatarHand = networkAvatarController.rightHand;

        leftUMAAvatarHand.GetComponentInChildren<Collider>().enabled = true;
        rightUMAAvatarHand.GetComponentInChildren<Collider>().enabled = true;

        // The first skinned mesh found goes to layer 22; CustomizationDelay later moves a renderer
        // back to layer 0.
        StartCoroutine(HideSkinnedMeshRendererWhenItExists());

        if (watchObject)
            watchObject.SetActive(true);

        if (networkAvatarController && networkAvatarController.umaAvatar)
            networkAvatarController.umaAvatar.ToggleHide(false);

        if (networkPlayerLOD)
            networkPlayerLOD.ConfigureReferences(networkAvatarController);

        if (networkAvatarController)
            NametagManager.blendSpeak = networkAvatarController.UMARoot.GetComponent<BlendShapeSpeak>();

        if (headTarget != null)
            SetHeadBoneTransformRef(headTarget);

        if (bodyFollower != null)
            SetBodyFollowerTransformRef(bodyFollower, networkAvatarController.BodyPlaceTarget.transform);

        // The synchronizer takes right then left, so the arguments are in that order.
        if (leftHandTarget != null && rightHandTarget != null)
            SetHandBoneTransformRefs(rightHandTarget, leftHandTarget);

        if (leftFingerTargets != null && leftFingerTargets.Count > 0 && rightFingerTargets != null &&
            rightFingerTargets.Count > 0)
            SetFingerBoneTransformRefs(rightFingerTargets.ToArray(), leftFingerTargets.ToArray());

        leftFingerTargetsWithTransformViews.transform.SetParent(leftHandTarget, false);
        rightFingerTargetsWithTransformViews.transform.SetParent(rightHandTarget, false);
    }

    void SetHeadBoneTransformRef(Transform headTransform)
    {
        boneTransformSynchronizer.SetHeadTransformRef(headTransform);
    }

    void SetBodyFollowerTransformRef(Transform bodyFollower, Transform bodySitTarget)
    {
        boneTransformSynchronizer.SetBodyFollowerRef(bodyFollower, bodySitTarget);
    }

    void SetHandBoneTransformRefs(Transform rightHand, Transform leftHand)
    {
        boneTransformSynchronizer.SetHandTransformRefs(rightHand, leftHand);
    }

    void SetFingerBoneTransformRefs(Transform[] rightFingers, Transform[] leftFingers)
    {
        boneTransformSynchronizer.SetFingerTransformRefs(rightFingers, leftFingers);
    }

    private bool _prefabToSpawnWasInitialized = false;

    /// <summary>
    /// Handler for set_prefab. Setting the flag releases the wait in InitiateRemote.
    /// </summary>
    private void SetPrefab(string pref)
    {
        prefabToSpawn = pref;
        _prefabToSpawnWasInitialized = true;
    }

    /// <summary>
    /// Sends the JSON as base64 of its UTF-8 bytes; ApplyCustomizations(string) reverses both
    /// steps.
    /// </summary>
    void SendCustomizationTelegram()
    {
        string customizationJSON = sceneAvatarController.avatarCustomizeController.GetCustomizationJson();
        string base64json = Convert.ToBase64String(Encoding.UTF8.GetBytes(customizationJSON));
        ApplyCustomizationsTelegram(base64json);
    }

    /// <summary>
    /// After each avatar rebuild, finger joints are reparented under their targets with zero local
    /// offset so they follow the synced fingers. The right and target lists must hold at least as
    /// many entries as remoteLeftFingers.
    /// </summary>
    private void OnAvatarUpdated(UMA.UMAData arg0)
    {
        for (int i = 0; i < remoteLeftFingers.Count; i++)
        {
            remoteLeftFingers[i].parent = leftFingerTargets[i];
            remoteLeftFingers[i].transform.SetLocalPositionAndRotation(Vector3.zero, Quaternion.identity);

            remoteRightFingers[i].parent = rightFingerTargets[i];
            remoteRightFingers[i].transform.SetLocalPositionAndRotation(Vector3.zero, Quaternion.identity);
        }
    }

    /// <summary>
    /// Buffered so players who join later still receive this customization.
    /// </summary>
    public void ApplyCustomizationsTelegram(string playerCustomization)
    {
        photonView.SendTelegram("apply_customizations", RpcTarget.OthersBuffered, playerCustomization);
    }

    /// <summary>
    /// Decodes the payload and sets the race from the prefab named in the JSON, then defers the
    /// rebuild to CustomizationDelay.
    /// </summary>
    void ApplyCustomizations(string playerCustomization)
    {   //decode base64 to string and then to json
        byte[] bytes = Convert.FromBase64String(playerCustomization);
        customizationJSON = Encoding.UTF8.GetString(bytes);

        var prefabToSpawn = AvatarConstants.GetPrefabNameFromJson(customizationJSON);
        networkAvatarController.avatarCustomizeController.race = AvatarConstants.GetRaceByPrefabName(prefabToSpawn);

        StartCoroutine(CustomizationDelay());
    }

    /// <summary>
    /// After one second it hooks the height reload and applies the stored JSON. After another
    /// second it hides the loading visual and returns the first child renderer to layer 0; only the
    /// owner's renderer updates offscreen.
    /// </summary>
    IEnumerator CustomizationDelay()
    {
        yield return new WaitForSeconds(1f);
        networkAvatarController.umaAvatar.CharacterUpdated.AddListener(ReloadCachedHeight);
        ApplyCustomizations();
        yield return new WaitForSeconds(1f);

        networkAvatarController.loadingVisual.SetActive(false);
        SkinnedMeshRenderer renderer = GetComponentInChildren<SkinnedMeshRenderer>();
        renderer.gameObject.layer = 0;

        if (!isRemote)
            renderer.updateWhenOffscreen = true;
    }

    public void ApplyCustomizations()
    {
        networkAvatarController.umaAvatar.ToggleHide(false);

        networkAvatarController.avatarCustomizeController.ApplyNewCustomizations(customizationJSON);
    }

    IEnumerator HideSkinnedMeshRendererWhenItExists()
    {
        yield return new WaitUntil(() => { return GetComponentInChildren<SkinnedMeshRenderer>() != null; });
        GetComponentInChildren<SkinnedMeshRenderer>().gameObject.layer = 22;
    }

    /// <summary>
    /// Sent unbuffered to others only, which is why OnPlayerEnteredRoom resends it to newcomers.
    /// </summary>
    public void NetworkChangeHeight(float height)
    {
        photonView.SendTelegram("change_height", RpcTarget.Others, height);
    }

    /// <summary>
    /// The height is cached so ReloadCachedHeight can reapply it after a later customization
    /// rebuild.
    /// </summary>
    public void NetworkChangeHeightRPC(float height)
    {
        cachedHeight = height;
        StartCoroutine(DelayHeightScale(height));
    }

    /// <summary>
    /// One-shot listener. It removes itself, then reapplies the cached height once the
    /// customization rebuild has finished.
    /// </summary>
    private void ReloadCachedHeight(UMA.UMAData data)
    {
        networkAvatarController.avatarCustomizeController.EnsureBlinkAndSpeakIndiciesAreCorrect();

        networkAvatarController.umaAvatar.CharacterUpdated.RemoveListener(ReloadCachedHeight);
        StartCoroutine(DelayHeightScale(cachedHeight));
    }

    /// <summary>
    /// Waits, in order, for the controller to exist, for the player to be built and for UMA to
    /// report ready, before scaling to the given height.
    /// </summary>
    IEnumerator DelayHeightScale(float height)
    {
        yield return new WaitUntil(() => { return networkAvatarController != null; });
        yield return new WaitUntil(() => { return initialized; });

        yield return new WaitUntil(() => { return networkAvatarController.UmaReady; });

        networkAvatarController.SetHeightScale(height);
    }
}
