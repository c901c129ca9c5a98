/*
 * Refills a briefcase on the master client with networked copies of forensic tools. When an item's
 * rigidbody leaves this trigger, the master marks the item as issued by this spawner's view. After
 * a one-second delay it instantiates a replacement at that type's spawn parent, capped per type by
 * the item's own spawn limit. Each copy carries the spawner's view ID and prefab name as
 * instantiation data, which every client uses to reparent it and to wire cameras into scene UI and
 * inputs. Cleanup is a token handshake: the master waits for pending spawns, asks every player to
 * release held items and restore practice originals, waits for all replies, destroys issued
 * objects, recounts from the scene and broadcasts completion.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Autohand;
using Photon.Pun;
using UnityEngine;
using TelegramSystem;

/// <summary>
/// Implements ILazyTelegram so that LazyRegister binds the five message names sent below to their
/// handlers on this PhotonView. Every SendTelegram call in this class depends on those exact name
/// strings.
/// </summary>
public class BriefcaseSpawner : MonoBehaviourPunCallbacks, ILazyTelegram
{
    [Header("Camera Scene Refs")]
    [SerializeField] private GameObject focusModeUI;
    [SerializeField] private CameraRevealParticleManager cameraRevealParticleManager;
    [SerializeField] private ForensicsInventory forensicsInventory;

    /// <summary>
    /// Culling mask of Camera.main, read once in Start and copied to every configured camera. It
    /// stays 0 if no main camera existed when Start ran.
    /// </summary>
    private int cachedHeadCameraStartCullingMask = 0;

    [SerializeField] private OnInputEvent cameraZoomInInput;
    [SerializeField] private OnInputEvent cameraZoomOutInput;
    [SerializeField] private OnInputEvent cameraTakePictureInput;

    /// <summary>
    /// Practice roots in the order set by SetPracticeBriefcaseRoots: 0 blood, 1 drug, 2 evidence, 3
    /// camera. A practice-switch cleanup of index 3 also releases firstCamera.
    /// </summary>
    private readonly GameObject[] practiceBriefcaseRoots = new GameObject[4];
    /// <summary>
    /// Home pose of each BriefcaseObject under a practice root. An entry is captured the first time
    /// the object is seen and never overwritten, so a restore always returns to that earliest pose.
    /// </summary>
    private readonly Dictionary<BriefcaseObject, BriefcaseObjectResetState> practiceHomePoses =
        new Dictionary<BriefcaseObject, BriefcaseObjectResetState>();
    /// <summary>
    /// Practice index targeted by the running cleanup. It is -1 for ordinary cleanups and is reset
    /// to -1 when a cleanup ends.
    /// </summary>
    private int activeOutgoingPracticeIndex = -1;
    /// <summary>
    /// Index for one practice switch requested while another cleanup was running. A later request
    /// overwrites it, so only the latest index is started afterwards.
    /// </summary>
    private int queuedOutgoingPracticeIndex = -1;
    /// <summary>
    /// True while the running cleanup came from BeginPracticeSwitchCleanup. It forces the release
    /// handshake even when no issued objects exist to destroy.
    /// </summary>
    private bool activeCleanupIsPracticeSwitch;
    /// <summary>
    /// Set by CleanupForPracticeSwitch when it has to wait, and read and cleared at the end of
    /// MasterCleanupCoroutine.
    /// </summary>
    private bool practiceSwitchCleanupQueued;

    [Header("Start Camera")]
    [Tooltip("The original camera inside this practice briefcase. Do not assign the permanent inventory camera here.")]
    [SerializeField] private ForensicsCamera firstCamera;

    [Header("Prefabs")]
    [SerializeField] protected GameObject testTubePrefab;
    [SerializeField] protected GameObject swabPrefab;
    [SerializeField] protected GameObject phenolphthaleinPrefab;
    [SerializeField] protected GameObject hydrogenPeroxidePrefab;
    [SerializeField] protected GameObject distilledWaterPrefab;
    [SerializeField] protected GameObject alcoholPrefab;
    [SerializeField] protected GameObject URSPrefab;
    [SerializeField] protected GameObject paperStripPrefab;
    [SerializeField] protected GameObject evidenceMarkerPrefab;
    [SerializeField] protected GameObject evidenceBagPrefab;
    [SerializeField] protected GameObject cameraPrefab;

    [Header("Spawn Parents")]
    [SerializeField] protected Transform testTubeSpawnParent;
    [SerializeField] protected Transform swabSpawnParent;
    [SerializeField] protected Transform phenolphthaleinSpawnParent;
    [SerializeField] protected Transform hydrogenPeroxideSpawnParent;
    [SerializeField] protected Transform distilledWaterSpawnParent;
    [SerializeField] protected Transform URSSpawnParent;
    [SerializeField] protected Transform alcoholSpawnParent;
    [SerializeField] protected Transform paperSpawnParent;
    [SerializeField] protected Transform evidenceMarkerSpawnParent;
    [SerializeField] protected Transform evidenceBagSpawnParent;
    [SerializeField] protected Transform cameraSpawnParent;

    /// <summary>
    /// Per-type counts of issued objects plus reserved spawns, compared against each item's
    /// spawnLimit. They rise on reservation, fall when a spawn is cancelled, and are replaced by a
    /// scene recount after tracking refreshes, master switches and cleanups.
    /// </summary>
    protected int testTubeSpawnCount;
    protected int swabSpawnCount;
    protected int phenolphthaleinSpawnCount;
    protected int hydrogenPeroxideSpawnCount;
    protected int distilledWaterSpawnCount;
    protected int URSSpawnCount;
    protected int alcoholSpawnCount;
    protected int paperSpawnCount;
    protected int evidenceMarkerSpawnCount;
    protected int evidenceBagSpawnCount;
    protected int cameraSpawnCount;

    /// <summary>
    /// Increased on every master switch. A spawn coroutine queued under an older value cancels
    /// itself after its delay.
    /// </summary>
    private int spawnGeneration;
    /// <summary>
    /// Spawns that are reserved but not yet finished or cancelled. The master cleanup waits for
    /// this to reach 0, so no copy can appear after the list of objects to destroy is taken.
    /// </summary>
    private int pendingSpawnOperations;
    /// <summary>
    /// Set at the end of Start. Cameras that arrive earlier wait for it, so the cached culling mask
    /// has already been read when they are configured.
    /// </summary>
    private bool initialized;
    /// <summary>
    /// Master-side guard. While MasterCleanupCoroutine runs it blocks refills in OnTriggerExit and
    /// stops a second cleanup from starting.
    /// </summary>
    private bool cleanupInProgress;
    private bool waitingForReleaseAcknowledgements;
    /// <summary>
    /// Per-client flag set when a release request arrives and cleared by BriefcaseCleanupFinished.
    /// It blocks spawning if this client becomes master mid-cleanup, and it makes a new master
    /// restart the cleanup.
    /// </summary>
    private bool localCleanupPending;
    /// <summary>
    /// A fresh GUID for each master cleanup. Acknowledgements carrying any other token are ignored,
    /// so late replies from an earlier round cannot complete the current one.
    /// </summary>
    private string activeCleanupToken;
    /// <summary>
    /// Token of the last release request this client received. BriefcaseCleanupFinished compares
    /// incoming finishes against it.
    /// </summary>
    private string localActiveCleanupToken;
    /// <summary>
    /// Snapshot of the cleanup candidates taken once per cleanup. The same array is sent to
    /// clients, including on resends, and is walked for destruction.
    /// </summary>
    private int[] activeCleanupViewIDs = Array.Empty<int>();
    private readonly HashSet<int> spawnedViewIDs = new HashSet<int>();
    /// <summary>
    /// View IDs of objects marked as issued by this spawner, meaning items that left the trigger.
    /// This set decides what a cleanup destroys.
    /// </summary>
    private readonly HashSet<int> cleanupCandidateViewIDs = new HashSet<int>();
    /// <summary>
    /// Actors the master needs a release reply from, and actors that have replied. The handshake
    /// ends once the first set is a subset of the second.
    /// </summary>
    private readonly HashSet<int> expectedReleaseActors = new HashSet<int>();
    private readonly HashSet<int> acknowledgedReleaseActors = new HashSet<int>();
    /// <summary>
    /// Tokens this client is currently releasing or has finished releasing. Because the master
    /// resends every second, these sets ensure only one release coroutine starts, and finished
    /// clients reply again at once.
    /// </summary>
    private readonly HashSet<string> localReleaseRequestsInProgress = new HashSet<string>();
    private readonly HashSet<string> localReleaseRequestsCompleted = new HashSet<string>();
    private Coroutine masterCleanupCoroutine;
    private Coroutine trackingRefreshCoroutine;

    /// <summary>
    /// Raised only on the master, after a practice-switch cleanup has finished and before any
    /// queued practice switch is started.
    /// </summary>
    public event Action PracticeSwitchCleanupCompleted;

    /// <summary>
    /// The order of steps matters. Prefabs are registered before any instantiate, the culling mask
    /// is cached before firstCamera is configured, and initialized is set last so that waiting
    /// camera coroutines see the cached mask.
    /// </summary>
    void Start()
    {
        RegisterPrefabs();

        Camera headCamera = Camera.main;
        if (headCamera != null)
        {
            cachedHeadCameraStartCullingMask = headCamera.cullingMask;
        }

        if (firstCamera != null)
        {
            ConfigureCamera(firstCamera);
            EnsureCameraCleanupAdapter(firstCamera);
        }

        initialized = true;

        // Rescans for several seconds because networked objects from the room may still be
        // arriving after Start.
        BeginTrackingRefresh();
    }

    /// <summary>
    /// Restarts the scan on joining, so copies instantiated before this client joined get
    /// reparented and configured.
    /// </summary>
    public override void OnJoinedRoom()
    {
        BeginTrackingRefresh();
    }

    void RegisterPrefabs()
    {
        // These names must match the prefab names stored in instantiation data, because
        // IsSpawnedByThisSpawner and GetSpawnParentForPrefab compare against them.
        PhotonNetwork.PrefabPool.RegisterPrefab("ForensicsTestTube", testTubePrefab);
        PhotonNetwork.PrefabPool.RegisterPrefab("ForensicsSwab", swabPrefab);
        PhotonNetwork.PrefabPool.RegisterPrefab("ForensicsPhenolphthalein", phenolphthaleinPrefab);
        PhotonNetwork.PrefabPool.RegisterPrefab("ForensicsHydrogenPeroxide", hydrogenPeroxidePrefab);
        PhotonNetwork.PrefabPool.RegisterPrefab("ForensicsDistilledWater", distilledWaterPrefab);
        PhotonNetwork.PrefabPool.RegisterPrefab("ForensicsURS", URSPrefab);
        PhotonNetwork.PrefabPool.RegisterPrefab("ForensicsAlcohol", alcoholPrefab);
        PhotonNetwork.PrefabPool.RegisterPrefab("ForensicsPaperStrip", paperStripPrefab);
        PhotonNetwork.PrefabPool.RegisterPrefab("ForensicsEvidenceMarker", evidenceMarkerPrefab);
        PhotonNetwork.PrefabPool.RegisterPrefab("ForensicsEvidenceBag", evidenceBagPrefab);
        PhotonNetwork.PrefabPool.RegisterPrefab("ForensicsCamera", cameraPrefab);
    }

    void BeginTrackingRefresh()
    {
        // Coroutines cannot be started on an inactive object, so an inactive spawner skips the
        // refresh.
        if (!isActiveAndEnabled)
        {
            return;
        }

        // Only one refresh runs at a time. Restarting it resets its 20-pass budget.
        if (trackingRefreshCoroutine != null)
        {
            StopCoroutine(trackingRefreshCoroutine);
        }

        trackingRefreshCoroutine = StartCoroutine(TrackingRefreshCoroutine());
    }

    /// <summary>
    /// Runs 20 passes of one frame plus 0.25 real seconds each, so about five seconds of rescans.
    /// The realtime wait keeps it running even when timeScale is 0.
    /// </summary>
    IEnumerator TrackingRefreshCoroutine()
    {
        WaitForSecondsRealtime refreshWait = new WaitForSecondsRealtime(0.25f);

        for (int pass = 0; pass < 20; pass++)
        {
            yield return null;

            RebuildSpawnTrackingFromScene();
            RebuildCleanupCandidatesFromScene();

            yield return refreshWait;
        }

        // Only the master rebuilds the limits, from objects already marked as issued. Other
        // clients never reserve spawns.
        if (PhotonNetwork.IsMasterClient)
        {
            RecalculateSpawnCountsFromIssuedObjects();
        }

        trackingRefreshCoroutine = null;
    }

    /// <summary>
    /// Copies the scene references and cached mask onto the camera. It is called for firstCamera,
    /// for spawned cameras, and again on every rescan, so each call simply overwrites the same
    /// fields.
    /// </summary>
    void ConfigureCamera(ForensicsCamera forensicsCamera)
    {
        if (forensicsCamera == null)
        {
            return;
        }

        forensicsCamera.focusModeUI = focusModeUI;
        forensicsCamera.cameraRevealParticleManager = cameraRevealParticleManager;
        forensicsCamera.ZoomInAction = cameraZoomInInput;
        forensicsCamera.ZoomOutAction = cameraZoomOutInput;
        forensicsCamera.TakePictureAction = cameraTakePictureInput;
        forensicsCamera.inventory = forensicsInventory;
        forensicsCamera.cachedStartHeadCameraCullingMask =
            cachedHeadCameraStartCullingMask;
    }

    /// <summary>
    /// Reuses an existing adapter or adds one, and calls Initialize on every call. Calling it
    /// repeatedly for the same camera is expected.
    /// </summary>
    private BriefcaseCameraCleanupAdapter EnsureCameraCleanupAdapter(
        ForensicsCamera forensicsCamera)
    {
        if (forensicsCamera == null)
        {
            return null;
        }

        BriefcaseCameraCleanupAdapter adapter =
            forensicsCamera.GetComponent<BriefcaseCameraCleanupAdapter>();

        if (adapter == null)
        {
            adapter = forensicsCamera.gameObject
                .AddComponent<BriefcaseCameraCleanupAdapter>();
        }

        adapter.Initialize(forensicsCamera);
        return adapter;
    }

    /// <summary>
    /// Entry point for camera copies. If Start has not run yet, configuration is deferred to a
    /// coroutine instead of using a zero culling mask.
    /// </summary>
    public void ConfigureSpawnedCamera(ForensicsCamera spawnedCamera)
    {
        if (spawnedCamera == null)
        {
            return;
        }

        if (initialized)
        {
            ConfigureCamera(spawnedCamera);
            EnsureCameraCleanupAdapter(spawnedCamera);
            return;
        }

        StartCoroutine(ConfigureSpawnedCameraWhenReady(spawnedCamera));
    }

    /// <summary>
    /// Polls once per frame until Start has run. If the camera is destroyed first, Unity's null
    /// check ends the wait and nothing is configured.
    /// </summary>
    IEnumerator ConfigureSpawnedCameraWhenReady(ForensicsCamera spawnedCamera)
    {
        while (!initialized && spawnedCamera != null)
        {
            yield return null;
        }

        if (spawnedCamera == null)
        {
            yield break;
        }

        ConfigureCamera(spawnedCamera);
        EnsureCameraCleanupAdapter(spawnedCamera);
    }

    /// <summary>
    /// Only the master reacts, and not while a cleanup runs or is pending locally. Objects being
    /// reset or destroyed during cleanup therefore never trigger refills.
    /// </summary>
    void OnTriggerExit(Collider other)
    {
        if (!PhotonNetwork.IsMasterClient || cleanupInProgress || localCleanupPending)
        {
            return;
        }

        // attachedRigidbody lets any child collider of a tool count as the tool leaving.
        Rigidbody rb = other.attachedRigidbody;
        if (rb == null)
        {
            return;
        }

        if (!rb.TryGetComponent<BriefcaseObject>(out var briefcaseObject))
        {
            return;
        }

        // Only an object that this networked call reports as newly marked continues. The same
        // issued mark is what cleanup candidates and recounts are later built from.
        if (!briefcaseObject.TryMarkIssuedBySpawnerNetworked(photonView.ViewID))
        {
            return;
        }

        PhotonView objectPhotonView = briefcaseObject.ObjectPhotonView;

        if (objectPhotonView == null)
        {
            Debug.LogError(
                "Briefcase object " + briefcaseObject.name +
                " has no PhotonView on itself or a parent.",
                briefcaseObject
            );

            return;
        }

        // Recorded as a cleanup candidate before the limit check. An item taken out after its type
        // reached the limit is still destroyed by the next cleanup.
        cleanupCandidateViewIDs.Add(objectPhotonView.ViewID);

        if (!TryReserveSpawn(
            briefcaseObject,
            out string prefabName,
            out Transform spawnParent))
        {
            return;
        }

        // Captured so that a master switch during the one-second delay invalidates this spawn.
        int generationWhenQueued = spawnGeneration;

        pendingSpawnOperations++;

        StartCoroutine(
            SpawnCoroutine(
                prefabName,
                spawnParent,
                briefcaseObject.objectType,
                generationWhenQueued
            )
        );
    }

    /// <summary>
    /// Checks against the spawnLimit of the object that just left. Example: with a limit of 3 and a
    /// count of 2, the count becomes 3 and the spawn proceeds. The next exit sees 3 &gt;= 3 and
    /// returns false. Unknown types reserve nothing.
    /// </summary>
    bool TryReserveSpawn(
        BriefcaseObject briefcaseObject,
        out string prefabName,
        out Transform spawnParent
    )
    {
        prefabName = null;
        spawnParent = null;

        switch (briefcaseObject.objectType)
        {
            case BriefcaseObjectType.TestTube:
                if (testTubeSpawnCount >= briefcaseObject.spawnLimit)
                {
                    return false;
                }

                testTubeSpawnCount++;
                prefabName = "ForensicsTestTube";
                spawnParent = testTubeSpawnParent;
                return true;

            case BriefcaseObjectType.Swab:
                if (swabSpawnCount >= briefcaseObject.spawnLimit)
                {
                    return false;
                }

                swabSpawnCount++;
                prefabName = "ForensicsSwab";
                spawnParent = swabSpawnParent;
                return true;

            case BriefcaseObjectType.Phenolphthalein:
                if (phenolphthaleinSpawnCount >= briefcaseObject.spawnLimit)
                {
                    return false;
                }

                phenolphthaleinSpawnCount++;
                prefabName = "ForensicsPhenolphthalein";
                spawnParent = phenolphthaleinSpawnParent;
                return true;

            case BriefcaseObjectType.HydrogenPeroxide:
                if (hydrogenPeroxideSpawnCount >= briefcaseObject.spawnLimit)
                {
                    return false;
                }

                hydrogenPeroxideSpawnCount++;
                prefabName = "ForensicsHydrogenPeroxide";
                spawnParent = hydrogenPeroxideSpawnParent;
                return true;

            case BriefcaseObjectType.DistilledWater:
                if (distilledWaterSpawnCount >= briefcaseObject.spawnLimit)
                {
                    return false;
                }

                distilledWaterSpawnCount++;
                prefabName = "ForensicsDistilledWater";
                spawnParent = distilledWaterSpawnParent;
                return true;

            case BriefcaseObjectType.URS:
                if (URSSpawnCount >= briefcaseObject.spawnLimit)
                {
                    return false;
                }

                URSSpawnCount++;
                prefabName = "ForensicsURS";
                spawnParent = URSSpawnParent;
                return true;

            case BriefcaseObjectType.Alcohol:
                if (alcoholSpawnCount >= briefcaseObject.spawnLimit)
                {
                    return false;
                }

                alcoholSpawnCount++;
                prefabName = "ForensicsAlcohol";
                spawnParent = alcoholSpawnParent;
                return true;

            case BriefcaseObjectType.PaperStrip:
                if (paperSpawnCount >= briefcaseObject.spawnLimit)
                {
                    return false;
                }

                paperSpawnCount++;
                prefabName = "ForensicsPaperStrip";
                spawnParent = paperSpawnParent;
                return true;

            case BriefcaseObjectType.EvidenceMarker:
                if (evidenceMarkerSpawnCount >= briefcaseObject.spawnLimit)
                {
                    return false;
                }

                evidenceMarkerSpawnCount++;
                prefabName = "ForensicsEvidenceMarker";
                spawnParent = evidenceMarkerSpawnParent;
                return true;

            case BriefcaseObjectType.EvidenceBag:
                if (evidenceBagSpawnCount >= briefcaseObject.spawnLimit)
                {
                    return false;
                }

                evidenceBagSpawnCount++;
                prefabName = "ForensicsEvidenceBag";
                spawnParent = evidenceBagSpawnParent;
                return true;

            case BriefcaseObjectType.Camera:
                if (cameraSpawnCount >= briefcaseObject.spawnLimit)
                {
                    return false;
                }

                cameraSpawnCount++;
                prefabName = "ForensicsCamera";
                spawnParent = cameraSpawnParent;
                return true;

            // Types without a branch never spawn, and ReleaseReservedSpawnSlot likewise ignores
            // them.
            default:
                return false;
        }
    }

    /// <summary>
    /// After the delay, every failure path calls CancelPendingSpawnOperation, which returns the
    /// reserved slot and lowers the pending count. Success calls only
    /// CompletePendingSpawnOperation, so the slot stays counted as used.
    /// </summary>
    IEnumerator SpawnCoroutine(
        string prefabName,
        Transform spawnParent,
        BriefcaseObjectType objectType,
        int reservedGeneration
    )
    {
        yield return new WaitForSeconds(1.0f);

        // Re-checked after the delay because mastership may have moved. In that case the new
        // master recounts from the scene instead.
        if (!PhotonNetwork.IsMasterClient || reservedGeneration != spawnGeneration)
        {
            CancelPendingSpawnOperation(objectType);
            yield break;
        }

        if (spawnParent == null)
        {
            CancelPendingSpawnOperation(objectType);
            yield break;
        }

        // The instantiation data [spawner view ID, prefab name] is what IsSpawnedByThisSpawner
        // reads on every client to recognise the copy as belonging to this spawner.
        object[] instantiationData = new object[]
        {
            photonView.ViewID,
            prefabName
        };

        GameObject spawnedObject;

        // An exception from Instantiate is logged and the slot returned. Otherwise the pending
        // count would stay raised and block cleanup.
        try
        {
            spawnedObject = PhotonNetwork.Instantiate(
                prefabName,
                spawnParent.position,
                spawnParent.rotation,
                0,
                instantiationData
            );
        }
        catch (Exception exception)
        {
            CancelPendingSpawnOperation(objectType);
            Debug.LogException(exception, this);
            yield break;
        }

        if (spawnedObject == null)
        {
            CancelPendingSpawnOperation(objectType);
            yield break;
        }

        PhotonView spawnedView = spawnedObject.GetPhotonView();

        if (spawnedView == null)
        {
            CancelPendingSpawnOperation(objectType);
            Debug.LogError(
                "Spawned object " + prefabName + " has no PhotonView.",
                spawnedObject
            );
            yield break;
        }

        // The pending count drops before configuration, so the slot stays reserved even if
        // configuration later finds nothing to do.
        CompletePendingSpawnOperation();
        spawnedViewIDs.Add(spawnedView.ViewID);

        // The master configures its own copy directly and then tells the other clients to do the
        // same. Remote clients retry until the view exists locally.
        ConfigureSpawnedObject(spawnedView.ViewID, prefabName);

        photonView.SendTelegram(
            "SetSpawnedObjectProperties",
            RpcTarget.Others,
            spawnedView.ViewID,
            prefabName
        );
    }

    /// <summary>
    /// Clamped at 0 so the count never goes negative.
    /// </summary>
    private void CompletePendingSpawnOperation()
    {
        pendingSpawnOperations = Mathf.Max(0, pendingSpawnOperations - 1);
    }

    private void CancelPendingSpawnOperation(BriefcaseObjectType objectType)
    {
        ReleaseReservedSpawnSlot(objectType);
        CompletePendingSpawnOperation();
    }

    /// <summary>
    /// Gives back one reserved slot of the type, never going below 0.
    /// </summary>
    private void ReleaseReservedSpawnSlot(BriefcaseObjectType objectType)
    {
        switch (objectType)
        {
            case BriefcaseObjectType.TestTube:
                testTubeSpawnCount = Mathf.Max(0, testTubeSpawnCount - 1);
                break;

            case BriefcaseObjectType.Swab:
                swabSpawnCount = Mathf.Max(0, swabSpawnCount - 1);
                break;

            case BriefcaseObjectType.Phenolphthalein:
                phenolphthaleinSpawnCount =
                    Mathf.Max(0, phenolphthaleinSpawnCount - 1);
                break;

            case BriefcaseObjectType.HydrogenPeroxide:
                hydrogenPeroxideSpawnCount =
                    Mathf.Max(0, hydrogenPeroxideSpawnCount - 1);
                break;

            case BriefcaseObjectType.DistilledWater:
                distilledWaterSpawnCount =
                    Mathf.Max(0, distilledWaterSpawnCount - 1);
                break;

            case BriefcaseObjectType.URS:
                URSSpawnCount = Mathf.Max(0, URSSpawnCount - 1);
                break;

            case BriefcaseObjectType.Alcohol:
                alcoholSpawnCount = Mathf.Max(0, alcoholSpawnCount - 1);
                break;

            case BriefcaseObjectType.PaperStrip:
                paperSpawnCount = Mathf.Max(0, paperSpawnCount - 1);
                break;

            case BriefcaseObjectType.EvidenceMarker:
                evidenceMarkerSpawnCount =
                    Mathf.Max(0, evidenceMarkerSpawnCount - 1);
                break;

            case BriefcaseObjectType.EvidenceBag:
                evidenceBagSpawnCount =
                    Mathf.Max(0, evidenceBagSpawnCount - 1);
                break;

            case BriefcaseObjectType.Camera:
                cameraSpawnCount = Mathf.Max(0, cameraSpawnCount - 1);
                break;
        }
    }

    /// <summary>
    /// Handler for the master's message on non-master clients. It defers the work because the
    /// instantiated view may not exist locally yet.
    /// </summary>
    void SetSpawnedObjectProperties(int viewID, string prefabName)
    {
        StartCoroutine(ConfigureSpawnedObjectWhenReady(viewID, prefabName));
    }

    /// <summary>
    /// Tries for up to 120 frames, about two seconds at 60 fps, for the view to appear. A view that
    /// is found but does not match this spawner and prefab name ends the attempt. If the view never
    /// appears within the window, nothing more happens here.
    /// </summary>
    IEnumerator ConfigureSpawnedObjectWhenReady(int viewID, string prefabName)
    {
        for (int frame = 0; frame < 120; frame++)
        {
            PhotonView view = PhotonView.Find(viewID);

            if (view == null)
            {
                yield return null;
                continue;
            }

            if (!IsSpawnedByThisSpawner(
                      view,
                      out string spawnedPrefabName) ||
                  spawnedPrefabName != prefabName)
            {
                yield break;
            }

            spawnedViewIDs.Add(viewID);
            ConfigureSpawnedObject(viewID, prefabName);
            yield break;
        }
    }

    /// <summary>
    /// Re-checks the instantiation data so a mismatched view is ignored. It reparents with the
    /// world pose kept, so the copy stays where it was instantiated but follows the spawn parent
    /// afterwards. Only camera prefabs get extra setup.
    /// </summary>
    void ConfigureSpawnedObject(int viewID, string prefabName)
    {
        PhotonView spawnedView = PhotonView.Find(viewID);

        if (!IsSpawnedByThisSpawner(
                  spawnedView,
                  out string spawnedPrefabName) ||
              spawnedPrefabName != prefabName)
        {
            return;
        }

        Transform spawnParent = GetSpawnParentForPrefab(prefabName);

        if (spawnParent != null)
        {
            spawnedView.transform.SetParent(spawnParent, true);
        }

        if (prefabName != "ForensicsCamera")
        {
            return;
        }

        ForensicsCamera spawnedCamera =
            spawnedView.GetComponentInChildren<ForensicsCamera>(true);

        if (spawnedCamera != null)
        {
            ConfigureSpawnedCamera(spawnedCamera);
        }
    }

    /// <summary>
    /// Maps a stored prefab name back to its spawn parent. Names not listed here return null and
    /// skip reparenting.
    /// </summary>
    Transform GetSpawnParentForPrefab(string prefabName)
    {
        switch (prefabName)
        {
            case "ForensicsTestTube":
                return testTubeSpawnParent;

            case "ForensicsSwab":
                return swabSpawnParent;

            case "ForensicsPhenolphthalein":
                return phenolphthaleinSpawnParent;

            case "ForensicsHydrogenPeroxide":
                return hydrogenPeroxideSpawnParent;

            case "ForensicsDistilledWater":
                return distilledWaterSpawnParent;

            case "ForensicsURS":
                return URSSpawnParent;

            case "ForensicsAlcohol":
                return alcoholSpawnParent;

            case "ForensicsPaperStrip":
                return paperSpawnParent;

            case "ForensicsEvidenceMarker":
                return evidenceMarkerSpawnParent;

            case "ForensicsEvidenceBag":
                return evidenceBagSpawnParent;

            case "ForensicsCamera":
                return cameraSpawnParent;

            default:
                return null;
        }
    }

    /// <summary>
    /// Does nothing outside a room. The master starts cleanup directly, and any other client asks
    /// the master, sending its actor number, which the handler does not use.
    /// </summary>
    public void CleanupSpawnedObjects()
    {
        if (!PhotonNetwork.InRoom)
        {
            return;
        }

        if (PhotonNetwork.IsMasterClient)
        {
            BeginMasterCleanup();
            return;
        }

        photonView.SendTelegram(
            "RequestBriefcaseCleanup",
            RpcTarget.MasterClient,
            PhotonNetwork.LocalPlayer.ActorNumber
        );
    }

    /// <summary>
    /// Ignored unless this client is master. BeginMasterCleanup also ignores the request while a
    /// cleanup is already running.
    /// </summary>
    private void RequestBriefcaseCleanup(int requestingActorNumber)
    {
        if (!PhotonNetwork.IsMasterClient)
        {
            return;
        }

        BeginMasterCleanup();
    }

    /// <summary>
    /// Refuses while a cleanup runs, so a second request during a cleanup is dropped rather than
    /// queued. Only practice switches queue.
    /// </summary>
    private void BeginMasterCleanup()
    {
        if (!PhotonNetwork.IsMasterClient || cleanupInProgress)
        {
            return;
        }

        masterCleanupCoroutine = StartCoroutine(MasterCleanupCoroutine());
    }

    /// <summary>
    /// The phases are: wait for reserved spawns; rescan and snapshot issued objects; run the
    /// handshake with every player until all acknowledge; destroy; rescan and recount; broadcast
    /// the finish; then reset state and start any queued practice switch.
    /// </summary>
    private IEnumerator MasterCleanupCoroutine()
    {
        cleanupInProgress = true;
        waitingForReleaseAcknowledgements = false;

        while (pendingSpawnOperations > 0)
        {
            // Losing mastership while waiting abandons the cleanup here. OnMasterClientSwitched
            // also stops this coroutine.
            if (!PhotonNetwork.IsMasterClient)
            {
                cleanupInProgress = false;
                masterCleanupCoroutine = null;
                yield break;
            }

            yield return null;
        }

        // Rescans right before the snapshot so objects that arrived or left during the wait are
        // included.
        RebuildSpawnTrackingFromScene();
        RebuildCleanupCandidatesFromScene();

        activeCleanupViewIDs = GetCleanupCandidateViewIDs();

        // The "N" format gives 32 hex digits without hyphens, unique for each cleanup round.
        activeCleanupToken = Guid.NewGuid().ToString("N");

        expectedReleaseActors.Clear();
        acknowledgedReleaseActors.Clear();

        // Every player in the room must acknowledge, including the master itself, which replies
        // through a direct call in SendCleanupReleaseAcknowledgement.
        Photon.Realtime.Player[] players = PhotonNetwork.PlayerList;

        for (int playerIndex = 0; playerIndex < players.Length; playerIndex++)
        {
            expectedReleaseActors.Add(players[playerIndex].ActorNumber);
        }

        // With no issued objects and no practice switch there is nothing to release. The handshake
        // and destruction are skipped and the finish broadcast follows at once.
        if (activeCleanupViewIDs.Length > 0 || activeCleanupIsPracticeSwitch)
        {
            waitingForReleaseAcknowledgements = true;

            // The master runs the release locally as well as sending it, because RpcTarget.Others
            // excludes the sender.
            PrepareBriefcaseCleanupRelease(
                activeCleanupToken,
                activeCleanupViewIDs,
                activeCleanupIsPracticeSwitch,
                activeOutgoingPracticeIndex
            );

            photonView.SendTelegram(
                "PrepareBriefcaseCleanupRelease",
                RpcTarget.Others,
                activeCleanupToken,
                activeCleanupViewIDs,
                activeCleanupIsPracticeSwitch,
                activeOutgoingPracticeIndex
            );

            // Resends every real second until all expected actors reply. Clients that already
            // finished reply again immediately. Players who leave are removed from the expected
            // set by OnPlayerLeftRoom, so they do not stall this loop.
            float nextResendTime = Time.realtimeSinceStartup + 1.0f;

            while (!expectedReleaseActors.IsSubsetOf(acknowledgedReleaseActors))
            {
                if (Time.realtimeSinceStartup >= nextResendTime)
                {
                    photonView.SendTelegram(
                        "PrepareBriefcaseCleanupRelease",
                        RpcTarget.Others,
                        activeCleanupToken,
                        activeCleanupViewIDs,
                        activeCleanupIsPracticeSwitch,
                        activeOutgoingPracticeIndex
                    );

                    nextResendTime = Time.realtimeSinceStartup + 1.0f;
                }

                yield return null;
            }

            waitingForReleaseAcknowledgements = false;

            // Each ID is re-checked because the object may have disappeared or lost its issued
            // mark since the snapshot. A failed destroy is logged and the loop continues.
            for (int index = 0; index < activeCleanupViewIDs.Length; index++)
            {
                PhotonView candidateView =
                    PhotonView.Find(activeCleanupViewIDs[index]);

                if (!IsCleanupCandidateForThisSpawner(candidateView))
                {
                    continue;
                }

                try
                {
                    PhotonNetwork.Destroy(candidateView.gameObject);
                }
                catch (Exception exception)
                {
                    Debug.LogException(exception, this);
                }
            }

            // One frame lets the destroys take effect before the rescan below.
            yield return null;
        }

        RebuildSpawnTrackingFromScene();
        RebuildCleanupCandidatesFromScene();
        // Counts fall back to what is still issued, so destroyed items free their type's slots for
        // new refills.
        RecalculateSpawnCountsFromIssuedObjects();

        // The token is copied because the shared field is cleared below.
        string finishedCleanupToken = activeCleanupToken;

        photonView.SendTelegram(
            "BriefcaseCleanupFinished",
            RpcTarget.Others,
            finishedCleanupToken
        );

        // The master finishes locally too, which clears its own localCleanupPending and token
        // sets.
        BriefcaseCleanupFinished(finishedCleanupToken);

        expectedReleaseActors.Clear();
        acknowledgedReleaseActors.Clear();
        activeCleanupViewIDs = Array.Empty<int>();
        activeCleanupToken = null;

        // The queued request is copied to locals and all cleanup state is cleared before the event
        // fires, so the spawner is idle when handlers run and a queued switch can start.
        bool completedPracticeSwitch = activeCleanupIsPracticeSwitch;
        bool startQueuedCleanup = practiceSwitchCleanupQueued;
        int queuedPracticeIndex = queuedOutgoingPracticeIndex;

        activeCleanupIsPracticeSwitch = false;
        activeOutgoingPracticeIndex = -1;
        practiceSwitchCleanupQueued = false;
        queuedOutgoingPracticeIndex = -1;

        cleanupInProgress = false;
        waitingForReleaseAcknowledgements = false;
        masterCleanupCoroutine = null;

        if (completedPracticeSwitch)
        {
            PracticeSwitchCleanupCompleted?.Invoke();
        }

        // A queued switch starts only if this client is still master. Otherwise the request is
        // dropped with the cleared state.
        if (startQueuedCleanup && PhotonNetwork.IsMasterClient)
        {
            BeginPracticeSwitchCleanup(queuedPracticeIndex);
        }
    }

    /// <summary>
    /// Runs on every client, the master included. It sets localCleanupPending first, which stops
    /// this client from refilling if it becomes master mid-cleanup. An empty or null token is
    /// ignored.
    /// </summary>
    private void PrepareBriefcaseCleanupRelease(
        string cleanupToken,
        int[] viewIDs,
        bool isPracticeSwitch,
        int outgoingPracticeIndex
    )
    {
        if (string.IsNullOrEmpty(cleanupToken))
        {
            return;
        }

        localCleanupPending = true;
        localActiveCleanupToken = cleanupToken;

        // A resend for a round already released just repeats the reply.
        if (localReleaseRequestsCompleted.Contains(cleanupToken))
        {
            SendCleanupReleaseAcknowledgement(cleanupToken);
            return;
        }

        // A false result from Add means a release for this token is already running.
        if (!localReleaseRequestsInProgress.Add(cleanupToken))
        {
            return;
        }

        StartCoroutine(
            ReleaseObjectsAndAcknowledgeCoroutine(
                cleanupToken,
                viewIDs,
                isPracticeSwitch,
                outgoingPracticeIndex
            )
        );
    }

    /// <summary>
    /// Gathers grabbables and camera adapters from the listed issued objects and, for a practice
    /// switch, from every object under the outgoing root. It then forces hands off them and waits
    /// until none is held, prepares the cameras, restores practice originals to their home poses,
    /// and acknowledges.
    /// </summary>
    private IEnumerator ReleaseObjectsAndAcknowledgeCoroutine(
        string cleanupToken,
        int[] viewIDs,
        bool isPracticeSwitch,
        int outgoingPracticeIndex
    )
    {
        HashSet<Grabbable> grabbablesToRelease =
            new HashSet<Grabbable>();

        HashSet<BriefcaseCameraCleanupAdapter> cameraCleanupAdapters =
            new HashSet<BriefcaseCameraCleanupAdapter>();

        // Set form of the requested IDs, used below to tell which practice objects are about to be
        // destroyed.
        HashSet<int> clonedCandidateViewIDs =
            viewIDs != null
                ? new HashSet<int>(viewIDs)
                : new HashSet<int>();

        List<BriefcaseObjectResetState> objectsToReset =
            new List<BriefcaseObjectResetState>();

        HashSet<BriefcaseObject> handledPracticeObjects =
            new HashSet<BriefcaseObject>();

        if (viewIDs != null)
        {
            for (int index = 0; index < viewIDs.Length; index++)
            {
                PhotonView spawnedView =
                    PhotonView.Find(viewIDs[index]);

                if (spawnedView == null)
                {
                    continue;
                }

                BriefcaseObject briefcaseObject =
                    spawnedView.GetComponentInChildren<BriefcaseObject>(true);

                if (briefcaseObject == null)
                {
                    continue;
                }

                // Makes sure copies made by this spawner are parented and configured on this
                // client before they are released.
                if (IsSpawnedByThisSpawner(
                        spawnedView,
                        out string prefabName))
                {
                    ConfigureSpawnedObject(
                        viewIDs[index],
                        prefabName);
                }

                Grabbable[] grabbables =
                    spawnedView.GetComponentsInChildren<Grabbable>(true);

                for (int grabbableIndex = 0;
                     grabbableIndex < grabbables.Length;
                     grabbableIndex++)
                {
                    Grabbable grabbable = grabbables[grabbableIndex];

                    if (grabbable != null)
                    {
                        grabbablesToRelease.Add(grabbable);
                    }
                }

                BriefcaseCameraCleanupAdapter[] cameraAdapters =
                    spawnedView.GetComponentsInChildren<BriefcaseCameraCleanupAdapter>(true);

                for (int adapterIndex = 0;
                     adapterIndex < cameraAdapters.Length;
                     adapterIndex++)
                {
                    BriefcaseCameraCleanupAdapter cameraAdapter =
                        cameraAdapters[adapterIndex];

                    if (cameraAdapter != null)
                    {
                        cameraCleanupAdapters.Add(cameraAdapter);
                    }
                }
            }
        }

        // Index -1, which CleanupForPracticeSwitch accepts, and any out-of-range index skip this
        // block, so only the listed issued objects are released.
        if (isPracticeSwitch &&
            outgoingPracticeIndex >= 0 &&
            outgoingPracticeIndex < practiceBriefcaseRoots.Length)
        {
            GameObject outgoingPracticeRoot =
                practiceBriefcaseRoots[outgoingPracticeIndex];

            if (outgoingPracticeRoot != null)
            {
                BriefcaseObject[] outgoingObjects =
                    outgoingPracticeRoot.GetComponentsInChildren<BriefcaseObject>(true);

                for (int objectIndex = 0;
                     objectIndex < outgoingObjects.Length;
                     objectIndex++)
                {
                    BriefcaseObject briefcaseObject =
                        outgoingObjects[objectIndex];

                    if (briefcaseObject == null)
                    {
                        continue;
                    }

                    Grabbable[] grabbables =
                        briefcaseObject.GetComponentsInChildren<Grabbable>(true);

                    for (int grabbableIndex = 0;
                         grabbableIndex < grabbables.Length;
                         grabbableIndex++)
                    {
                        Grabbable grabbable = grabbables[grabbableIndex];

                        if (grabbable != null)
                        {
                            grabbablesToRelease.Add(grabbable);
                        }
                    }

                    BriefcaseCameraCleanupAdapter[] cameraAdapters =
                        briefcaseObject.GetComponentsInChildren<BriefcaseCameraCleanupAdapter>(true);

                    for (int adapterIndex = 0;
                         adapterIndex < cameraAdapters.Length;
                         adapterIndex++)
                    {
                        BriefcaseCameraCleanupAdapter cameraAdapter =
                            cameraAdapters[adapterIndex];

                        if (cameraAdapter != null)
                        {
                            cameraCleanupAdapters.Add(cameraAdapter);
                        }
                    }

                    PhotonView objectPhotonView =
                        briefcaseObject.ObjectPhotonView;

                    // Practice objects whose view is in the destroy list are released but not
                    // reset, since the master destroys them afterwards. Every other object is
                    // queued for reset once.
                    bool createsNewCopy =
                        objectPhotonView != null &&
                        clonedCandidateViewIDs.Contains(
                            objectPhotonView.ViewID
                        );

                    // handledPracticeObjects keeps a single reset entry per object within one
                    // release.
                    if (createsNewCopy ||
                        !handledPracticeObjects.Add(briefcaseObject))
                    {
                        continue;
                    }

                    // The pose recorded when the practice roots were set is used, so the restore
                    // step below puts the original back where it sat in the case, not where a
                    // trainee dropped it.
                    objectsToReset.Add(
                        practiceHomePoses.TryGetValue(
                            briefcaseObject,
                            out BriefcaseObjectResetState homePose)
                            ? homePose
                            : CurrentPoseOf(briefcaseObject)
                    );
                }
            }

            // Index 3 is the camera root set by SetPracticeBriefcaseRoots, so that practice also
            // releases the first camera.
            if (outgoingPracticeIndex == 3 &&
                firstCamera != null)
            {
                Grabbable cameraGrabbable =
                    firstCamera.GetComponent<Grabbable>();

                if (cameraGrabbable != null)
                {
                    grabbablesToRelease.Add(cameraGrabbable);
                }

                // EnsureCameraCleanupAdapter adds an adapter if there is none, so the first camera
                // always gets a despawn preparation.
                BriefcaseCameraCleanupAdapter cameraAdapter =
                    EnsureCameraCleanupAdapter(firstCamera);

                if (cameraAdapter != null)
                {
                    cameraCleanupAdapters.Add(cameraAdapter);
                }
            }
        }

        // The first release pass runs before any wait, on every collected grabbable.
        foreach (Grabbable grabbable in grabbablesToRelease)
        {
            if (grabbable != null)
            {
                grabbable.ForceHandsRelease();
            }
        }

        // One frame passes so the release can apply before the held check.
        yield return null;

        // Releases again on every physics step while any hand still holds one of them, counted
        // with all three HeldCount flags. The loop has no frame limit, so the acknowledgement
        // waits for the last grip to clear.
        while (AnyGrabbableStillHeld(grabbablesToRelease))
        {
            foreach (Grabbable grabbable in grabbablesToRelease)
            {
                if (grabbable != null && grabbable.HeldCount(true, true, true) > 0)
                {
                    grabbable.ForceHandsRelease();
                }
            }

            yield return new WaitForFixedUpdate();
        }

        // Give Autohand one additional frame to finish clearing the hand's
        // current grabbing reference after releasing the final finger grip.
        yield return null;

        // Cameras are prepared only after every grip has cleared.
        foreach (BriefcaseCameraCleanupAdapter cameraAdapter in cameraCleanupAdapters)
        {
            if (cameraAdapter != null)
            {
                cameraAdapter.PrepareForBriefcaseDespawn();
            }
        }

        // Restores each queued original. Entries whose object was destroyed meanwhile are skipped.
        foreach (BriefcaseObjectResetState objectState in objectsToReset)
        {
            if (objectState == null ||
                objectState.BriefcaseObject == null)
            {
                continue;
            }

            Transform objectTransform =
                objectState.BriefcaseObject.transform;

            // With worldPositionStays false, the local values set next reproduce the recorded pose
            // exactly under the recorded parent.
            objectTransform.SetParent(
                objectState.Parent,
                false
            );

            objectTransform.localPosition =
                objectState.LocalPosition;

            objectTransform.localRotation =
                objectState.LocalRotation;

            objectTransform.localScale =
                objectState.LocalScale;

            // Zeroing velocities and sleeping the body stops the restored object from continuing
            // to move after being thrown or dropped.
            if (objectState.Rigidbody != null)
            {
                objectState.Rigidbody.linearVelocity = Vector3.zero;
                objectState.Rigidbody.angularVelocity = Vector3.zero;
                objectState.Rigidbody.Sleep();
            }
        }

        // Give Grabbable/Rigidbody state one additional frame to settle before
        // Photon destroys the cloned objects.
        yield return null;

        // The token moves to completed before replying, so later resends of this round get an
        // immediate reply.
        localReleaseRequestsInProgress.Remove(cleanupToken);
        localReleaseRequestsCompleted.Add(cleanupToken);

        SendCleanupReleaseAcknowledgement(cleanupToken);
    }

    /// <summary>
    /// True while any live grabbable is held by anything that HeldCount counts with all three flags
    /// set. An empty set returns false.
    /// </summary>
    private static bool AnyGrabbableStillHeld(IEnumerable<Grabbable> grabbables)
    {
        foreach (Grabbable grabbable in grabbables)
        {
            if (grabbable != null &&
                grabbable.HeldCount(true, true, true) > 0)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Outside a room no reply is sent. The master records its own reply directly instead of
    /// messaging itself.
    /// </summary>
    private void SendCleanupReleaseAcknowledgement(string cleanupToken)
    {
        if (!PhotonNetwork.InRoom)
        {
            return;
        }

        int actorNumber =
            PhotonNetwork.LocalPlayer.ActorNumber;

        if (PhotonNetwork.IsMasterClient)
        {
            BriefcaseCleanupReleaseProcessed(
                cleanupToken,
                actorNumber
            );

            return;
        }

        photonView.SendTelegram(
            "BriefcaseCleanupReleaseProcessed",
            RpcTarget.MasterClient,
            cleanupToken,
            actorNumber
        );
    }

    /// <summary>
    /// A reply is accepted only on the master, during a cleanup, with the current token, and from
    /// an expected actor. Duplicate replies just re-add to the set.
    /// </summary>
    private void BriefcaseCleanupReleaseProcessed(
        string cleanupToken,
        int actorNumber
    )
    {
        if (!PhotonNetwork.IsMasterClient)
        {
            return;
        }

        if (!cleanupInProgress ||
            cleanupToken != activeCleanupToken)
        {
            return;
        }

        if (expectedReleaseActors.Contains(actorNumber))
        {
            acknowledgedReleaseActors.Add(actorNumber);
        }
    }

    /// <summary>
    /// A finish for a different token is ignored only when this client holds a token. A client
    /// without one accepts any finish. Both token sets are cleared, so the next round releases from
    /// scratch.
    /// </summary>
    private void BriefcaseCleanupFinished(string cleanupToken)
    {
        if (!string.IsNullOrEmpty(localActiveCleanupToken) &&
            cleanupToken != localActiveCleanupToken)
        {
            return;
        }

        localCleanupPending = false;
        localActiveCleanupToken = null;
        localReleaseRequestsInProgress.Clear();
        localReleaseRequestsCompleted.Clear();
    }

    /// <summary>
    /// Removing a departed player from both sets lets the subset check complete without that
    /// player's reply.
    /// </summary>
    public override void OnPlayerLeftRoom(
        Photon.Realtime.Player otherPlayer
    )
    {
        if (!PhotonNetwork.IsMasterClient || !cleanupInProgress)
        {
            return;
        }

        expectedReleaseActors.Remove(otherPlayer.ActorNumber);
        acknowledgedReleaseActors.Remove(otherPlayer.ActorNumber);
    }

    /// <summary>
    /// Runs on every client. Each client bumps the generation, stops any master cleanup and clears
    /// master-side handshake state. Only the new master recounts and, if a cleanup is still pending
    /// locally, restarts it under a new token.
    /// </summary>
    public override void OnMasterClientSwitched(
        Photon.Realtime.Player newMasterClient)
    {
        spawnGeneration++;

        if (masterCleanupCoroutine != null)
        {
            StopCoroutine(masterCleanupCoroutine);
            masterCleanupCoroutine = null;
        }

        cleanupInProgress = false;
        waitingForReleaseAcknowledgements = false;

        expectedReleaseActors.Clear();
        acknowledgedReleaseActors.Clear();

        activeCleanupViewIDs = Array.Empty<int>();
        activeCleanupToken = null;

        RebuildSpawnTrackingFromScene();
        RebuildCleanupCandidatesFromScene();

        if (!newMasterClient.IsLocal)
        {
            return;
        }

        RecalculateSpawnCountsFromIssuedObjects();

        if (localCleanupPending)
        {
            StartCoroutine(RecoverCleanupAfterMasterSwitch());
        }
    }

    /// <summary>
    /// Waits two frames before restarting, then re-checks mastership and the pending flag, since
    /// either may change meanwhile.
    /// </summary>
    private IEnumerator RecoverCleanupAfterMasterSwitch()
    {
        yield return null;
        yield return null;

        if (!PhotonNetwork.IsMasterClient || !localCleanupPending)
        {
            yield break;
        }

        BeginMasterCleanup();
    }

    /// <summary>
    /// Copies the set into a new array, so later rebuilds of the set do not change a cleanup's
    /// snapshot.
    /// </summary>
    private int[] GetCleanupCandidateViewIDs()
    {
        int[] viewIDs = new int[cleanupCandidateViewIDs.Count];
        cleanupCandidateViewIDs.CopyTo(viewIDs);
        return viewIDs;
    }

    /// <summary>
    /// Scans every PhotonView, inactive ones included, and re-applies parenting and camera setup to
    /// each copy from this spawner. Calling it repeatedly repeats that setup.
    /// </summary>
    private void RebuildSpawnTrackingFromScene()
    {
        spawnedViewIDs.Clear();

        PhotonView[] allPhotonViews =
            FindObjectsByType<PhotonView>(
                FindObjectsInactive.Include,
                FindObjectsSortMode.None
            );

        for (int index = 0; index < allPhotonViews.Length; index++)
        {
            PhotonView photonView = allPhotonViews[index];

            if (IsSpawnedByThisSpawner(
                    photonView,
                    out string prefabName))
            {
                spawnedViewIDs.Add(photonView.ViewID);
                ConfigureSpawnedObject(photonView.ViewID, prefabName);
            }
        }
    }

    /// <summary>
    /// Rebuilds the destroy list from the issued marks in the scene, including inactive objects.
    /// Objects without a PhotonView cannot be listed.
    /// </summary>
    private void RebuildCleanupCandidatesFromScene()
    {
        cleanupCandidateViewIDs.Clear();

        BriefcaseObject[] briefcaseObjects =
            FindObjectsByType<BriefcaseObject>(
                FindObjectsInactive.Include,
                FindObjectsSortMode.None
            );

        for (int index = 0; index < briefcaseObjects.Length; index++)
        {
            BriefcaseObject briefcaseObject = briefcaseObjects[index];

            if (briefcaseObject == null)
            {
                continue;
            }

            if (!briefcaseObject.HasBeenIssuedBySpawner(photonView.ViewID))
            {
                continue;
            }

            PhotonView objectPhotonView =
                briefcaseObject.ObjectPhotonView;

            if (objectPhotonView != null)
            {
                cleanupCandidateViewIDs.Add(
                    objectPhotonView.ViewID
                );
            }
        }
    }

    /// <summary>
    /// True only when the instantiation data holds at least two entries, an int equal to this
    /// spawner's view ID followed by a string. The string is returned as the prefab name.
    /// </summary>
    private bool IsSpawnedByThisSpawner(
        PhotonView spawnedView,
        out string prefabName
    )
    {
        prefabName = null;

        if (spawnedView == null)
        {
            return false;
        }

        object[] instantiationData =
            spawnedView.InstantiationData;

        if (instantiationData == null ||
            instantiationData.Length < 2)
        {
            return false;
        }

        if (!(instantiationData[0] is int spawnerViewID))
        {
            return false;
        }

        if (!(instantiationData[1] is string dataPrefabName))
        {
            return false;
        }

        if (spawnerViewID != photonView.ViewID)
        {
            return false;
        }

        prefabName = dataPrefabName;
        return true;
    }

    /// <summary>
    /// Looks for the BriefcaseObject on the view's object or its children, and requires this
    /// spawner's issued mark on it.
    /// </summary>
    private bool IsCleanupCandidateForThisSpawner(
        PhotonView cleanupView
    )
    {
        if (cleanupView == null)
        {
            return false;
        }

        BriefcaseObject briefcaseObject =
            cleanupView.GetComponentInChildren<BriefcaseObject>(true);

        if (briefcaseObject == null)
        {
            return false;
        }

        return briefcaseObject.HasBeenIssuedBySpawner(photonView.ViewID);
    }

    /// <summary>
    /// Works offline or on the master. Any other client in a room does nothing, because counts are
    /// only used where spawns are reserved.
    /// </summary>
    public void ResetSpawnCounts()
    {
        if (PhotonNetwork.InRoom && !PhotonNetwork.IsMasterClient)
        {
            return;
        }

        ResetSpawnCountsInternal();
    }

    private void ResetSpawnCountsInternal()
    {
        testTubeSpawnCount = 0;
        swabSpawnCount = 0;
        phenolphthaleinSpawnCount = 0;
        hydrogenPeroxideSpawnCount = 0;
        distilledWaterSpawnCount = 0;
        URSSpawnCount = 0;
        alcoholSpawnCount = 0;
        paperSpawnCount = 0;
        evidenceMarkerSpawnCount = 0;
        evidenceBagSpawnCount = 0;
        cameraSpawnCount = 0;
    }

    /// <summary>
    /// Counts every object in the scene, inactive ones included, that carries this spawner's issued
    /// mark, grouped by type. Reserved spawns still in their delay are not included.
    /// </summary>
    private void RecalculateSpawnCountsFromIssuedObjects()
    {
        ResetSpawnCountsInternal();

        BriefcaseObject[] briefcaseObjects =
            FindObjectsByType<BriefcaseObject>(
                FindObjectsInactive.Include,
                FindObjectsSortMode.None
            );

        for (int index = 0; index < briefcaseObjects.Length; index++)
        {
            BriefcaseObject briefcaseObject = briefcaseObjects[index];

            if (briefcaseObject == null)
            {
                continue;
            }

            if (!briefcaseObject.HasBeenIssuedBySpawner(photonView.ViewID))
            {
                continue;
            }

            switch (briefcaseObject.objectType)
            {
                case BriefcaseObjectType.TestTube:
                    testTubeSpawnCount++;
                    break;

                case BriefcaseObjectType.Swab:
                    swabSpawnCount++;
                    break;

                case BriefcaseObjectType.Phenolphthalein:
                    phenolphthaleinSpawnCount++;
                    break;

                case BriefcaseObjectType.HydrogenPeroxide:
                    hydrogenPeroxideSpawnCount++;
                    break;

                case BriefcaseObjectType.DistilledWater:
                    distilledWaterSpawnCount++;
                    break;

                case BriefcaseObjectType.URS:
                    URSSpawnCount++;
                    break;

                case BriefcaseObjectType.Alcohol:
                    alcoholSpawnCount++;
                    break;

                case BriefcaseObjectType.PaperStrip:
                    paperSpawnCount++;
                    break;

                case BriefcaseObjectType.EvidenceMarker:
                    evidenceMarkerSpawnCount++;
                    break;

                case BriefcaseObjectType.EvidenceBag:
                    evidenceBagSpawnCount++;
                    break;

                case BriefcaseObjectType.Camera:
                    cameraSpawnCount++;
                    break;
            }
        }
    }

    /// <summary>
    /// The argument order fixes the practice indices 0 to 3 that CleanupForPracticeSwitch takes.
    /// </summary>
    public void SetPracticeBriefcaseRoots(
        GameObject bloodRoot,
        GameObject drugRoot,
        GameObject evidenceRoot,
        GameObject cameraRoot)
    {
        practiceBriefcaseRoots[0] = bloodRoot;
        practiceBriefcaseRoots[1] = drugRoot;
        practiceBriefcaseRoots[2] = evidenceRoot;
        practiceBriefcaseRoots[3] = cameraRoot;

        CapturePracticeHomePoses();
    }

    /// <summary>
    /// Calling it again with new roots only adds objects not seen before. Existing home poses are
    /// kept.
    /// </summary>
    private void CapturePracticeHomePoses()
    {
        for (int rootIndex = 0; rootIndex < practiceBriefcaseRoots.Length; rootIndex++)
        {
            GameObject root = practiceBriefcaseRoots[rootIndex];

            if (root == null)
            {
                continue;
            }

            BriefcaseObject[] rootObjects =
                root.GetComponentsInChildren<BriefcaseObject>(true);

            for (int objectIndex = 0; objectIndex < rootObjects.Length; objectIndex++)
            {
                BriefcaseObject briefcaseObject = rootObjects[objectIndex];

                if (briefcaseObject == null ||
                    practiceHomePoses.ContainsKey(briefcaseObject))
                {
                    continue;
                }

                practiceHomePoses[briefcaseObject] =
                    CurrentPoseOf(briefcaseObject);
            }
        }
    }

    /// <summary>
    /// Records parent, local transform and Rigidbody. A practice object with no recorded home pose
    /// is reset to this current pose instead.
    /// </summary>
    private static BriefcaseObjectResetState CurrentPoseOf(
        BriefcaseObject briefcaseObject)
    {
        Transform objectTransform = briefcaseObject.transform;

        return new BriefcaseObjectResetState
        {
            BriefcaseObject = briefcaseObject,
            Parent = objectTransform.parent,
            LocalPosition = objectTransform.localPosition,
            LocalRotation = objectTransform.localRotation,
            LocalScale = objectTransform.localScale,
            Rigidbody =
                briefcaseObject.GetComponent<Rigidbody>()
        };
    }

    /// <summary>
    /// Accepts -1 through 3 with four roots. For example, 3 passes and 4 is rejected with a
    /// warning. It also needs a room and mastership, and it queues if a cleanup is already running.
    /// </summary>
    public void CleanupForPracticeSwitch(
        int outgoingPracticeIndex
    )
    {
        if (!PhotonNetwork.InRoom)
        {
            Debug.LogWarning(
                "Cannot perform a networked practice-switch cleanup " +
                "because the client is not currently in a Photon room.",
                this
            );

            return;
        }

        if (outgoingPracticeIndex < -1 ||
            outgoingPracticeIndex >= practiceBriefcaseRoots.Length)
        {
            Debug.LogWarning(
                "Cannot clean up practice index " +
                $"{outgoingPracticeIndex}. Expected -1 through " +
                $"{practiceBriefcaseRoots.Length - 1}.",
                this
            );

            return;
        }

        if (!PhotonNetwork.IsMasterClient)
        {
            Debug.LogWarning(
                "CleanupForPracticeSwitch must be started by the " +
                "Photon Master Client.",
                this
            );

            return;
        }

        // Only one switch is kept in the queue. A later call replaces the earlier index.
        if (cleanupInProgress)
        {
            practiceSwitchCleanupQueued = true;
            queuedOutgoingPracticeIndex = outgoingPracticeIndex;
            return;
        }

        BeginPracticeSwitchCleanup(outgoingPracticeIndex);
    }

    /// <summary>
    /// Marks the coming cleanup as a practice switch before starting it, so MasterCleanupCoroutine
    /// reads these fields when it sends the release.
    /// </summary>
    private void BeginPracticeSwitchCleanup(
        int outgoingPracticeIndex
    )
    {
        if (!PhotonNetwork.IsMasterClient || cleanupInProgress)
        {
            return;
        }

        activeCleanupIsPracticeSwitch = true;
        activeOutgoingPracticeIndex = outgoingPracticeIndex;

        BeginMasterCleanup();
    }

    /// <summary>
    /// Binds each message name to its handler and parameter types. These must match the argument
    /// lists passed to SendTelegram.
    /// </summary>
    public void LazyRegister()
    {
        Telegram.Register(
            "SetSpawnedObjectProperties",
            photonView,
            new Action<int, string>(SetSpawnedObjectProperties)
        );

        Telegram.Register(
            "RequestBriefcaseCleanup",
            photonView,
            new Action<int>(RequestBriefcaseCleanup)
        );

        Telegram.Register(
            "PrepareBriefcaseCleanupRelease",
            photonView,
            new Action<string, int[], bool, int>(
                PrepareBriefcaseCleanupRelease
            )
        );

        Telegram.Register(
            "BriefcaseCleanupReleaseProcessed",
            photonView,
            new Action<string, int>(
                BriefcaseCleanupReleaseProcessed
            )
        );

        Telegram.Register(
            "BriefcaseCleanupFinished",
            photonView,
            new Action<string>(BriefcaseCleanupFinished)
        );
    }

    /// <summary>
    /// One recorded pose and its Rigidbody, taken by CurrentPoseOf and applied by the release
    /// coroutine.
    /// </summary>
    private sealed class BriefcaseObjectResetState
    {
        public BriefcaseObject BriefcaseObject;
        public Transform Parent;
        public Vector3 LocalPosition;
        public Quaternion LocalRotation;
        public Vector3 LocalScale;
        public Rigidbody Rigidbody;
    }
}
