/*
 * Switches a shared training station between four practice setups across a Photon room, with at
 * most one switch running at a time. A selection from a non-master client is forwarded to the
 * master. The master asks the briefcase spawner to clean up, then waits for its completion event.
 * It then destroys the old networked environment, spawns the new one and applies the selection
 * locally and to other clients as a buffered telegram. Each client then toggles the briefcase
 * parents and waits for the spawned view to appear so it can parent it. Offline, cleanup and
 * spawning are skipped and only the briefcase parents change.
 */
using System;
using System.Collections;
using Photon.Pun;
using TelegramSystem;
using UnityEngine;

public class PoliceDptInstructorManager : MonoBehaviourPun, ILazyTelegram
{
    /// <summary>
    /// Values travel over the network as ints; only 0 to 3 pass TryGetPracticeType, so None (-1)
    /// can describe a state but can never be requested or applied.
    /// </summary>
    private enum PracticeType
    {
        None = -1,
        Blood = 0,
        Drug = 1,
        Evidence = 2,
        Camera = 3,
    }

    [Header("Briefcase Spawner")]
    [SerializeField] BriefcaseSpawner briefcaseSpawner;

    [Header("Practice Environment Prefabs")]
    [SerializeField] GameObject bloodPracticeParentObj;
    [SerializeField] GameObject drugPracticeParentObj;
    [SerializeField] GameObject evidencePracticeParentObj;

    [Header("Briefcase Practice Parents")]
    [SerializeField] GameObject bloodPracticeBriefcaseParent;
    [SerializeField] GameObject drugPracticeBriefcaseParent;
    [SerializeField] GameObject evidencePracticeBriefcaseParent;
    [SerializeField] GameObject cameraPracticeBriefcaseParent;

    [Header("UI")]
    [SerializeField] GameObject[] UIPageArray;

    /// <summary>
    /// currentPractice is what is applied; requestedPractice is the latest wish and may run ahead
    /// of it while a switch is pending.
    /// </summary>
    private PracticeType currentPractice = PracticeType.None;
    private PracticeType requestedPractice = PracticeType.None;
    private GameObject currentlyActivePracticeObj;
    /// <summary>
    /// 0 means no networked environment is known; Camera, offline play and failed spawns all leave
    /// it at 0.
    /// </summary>
    private int currentlyActivePracticeViewID = 0;
    /// <summary>
    /// Set for the whole span from cleanup request to spawn completion; BeginPracticeSwitch refuses
    /// to start while it is true.
    /// </summary>
    private bool practiceSwitchInProgress = false;
    /// <summary>
    /// Non-null while the completion coroutine runs, so a repeated cleanup event cannot start a
    /// second one.
    /// </summary>
    private Coroutine completePracticeSwitchCoroutine;
    private Coroutine initializePracticeObjectCoroutine;

    // Start is called before the first frame update
    void Start()
    {
        // Registers the three environment prefabs under the same names GetPracticePrefabName
        // returns, so PhotonNetwork.Instantiate by name resolves to them.
        RegisterPracticePrefabs();

        if (briefcaseSpawner != null)
        {
            briefcaseSpawner.SetPracticeBriefcaseRoots(
                bloodPracticeBriefcaseParent,
                drugPracticeBriefcaseParent,
                evidencePracticeBriefcaseParent,
                cameraPracticeBriefcaseParent
            );

            // The switch resumes only when the spawner raises this event; OnDestroy removes the
            // handler again.
            briefcaseSpawner.PracticeSwitchCleanupCompleted += HandlePracticeSwitchCleanupCompleted;
        }
        else
        {
            Debug.LogError("PoliceDptInstructorManager has no BriefcaseSpawner assigned.", this);
        }

        // The scene's starting state wins: the first active parent in the order blood, drug,
        // evidence, camera is taken, and SetPracticeParentStates then turns off any others, so
        // blood and camera both active leaves only blood.
        currentPractice = GetCurrentlyEnabledPractice();
        requestedPractice = currentPractice;
        SetPracticeParentStates(currentPractice);
    }

    private void OnDestroy()
    {
        if (briefcaseSpawner != null)
        {
            briefcaseSpawner.PracticeSwitchCleanupCompleted -= HandlePracticeSwitchCleanupCompleted;
        }
    }

    private void RegisterPracticePrefabs()
    {
        PhotonNetwork.PrefabPool.RegisterPrefab("bloodPracticeParentObj", bloodPracticeParentObj);
        PhotonNetwork.PrefabPool.RegisterPrefab("drugPracticeParentObj", drugPracticeParentObj);
        PhotonNetwork.PrefabPool.RegisterPrefab("evidencePracticeParentObj", evidencePracticeParentObj);
    }

    #region Practice instantiation and initialization methods
    public void SelectBloodPracticeNetworked()
    {
        RequestPracticeSelectionNetworked(PracticeType.Blood);
    }

    public void SelectDrugPracticeNetworked()
    {
        RequestPracticeSelectionNetworked(PracticeType.Drug);
    }

    public void SelectEvidencePracticeNetworked()
    {
        RequestPracticeSelectionNetworked(PracticeType.Evidence);
    }

    public void SelectCameraPracticeNetworked()
    {
        RequestPracticeSelectionNetworked(PracticeType.Camera);
    }
    
    /// <summary>
    /// Offline or on the master the request is handled at once; any other client sends the index to
    /// the master only.
    /// </summary>
    private void RequestPracticeSelectionNetworked(PracticeType practiceType)
    {
        if (!PhotonNetwork.InRoom)
        {
            RequestPracticeSelection((int)practiceType);
        }
        else if (PhotonNetwork.IsMasterClient)
        {
            RequestPracticeSelection((int)practiceType);
        }
        else
        {
            photonView.SendTelegram("RequestPracticeSelection", RpcTarget.MasterClient, (int)practiceType);
        }
    }

    private void RequestPracticeSelection(int requestedPracticeIndex)
    {
        // Drops a call on a non-master client in a room, so only the master ever decides a switch.
        if (PhotonNetwork.InRoom && !PhotonNetwork.IsMasterClient)
        {
            return;
        }

        // Rejects out-of-range indices, e.g. -1 or 7, sent over the network.
        if (!TryGetPracticeType(requestedPracticeIndex, out PracticeType requestedPracticeType))
        {
            Debug.LogWarning($"Invalid practice index received: {requestedPracticeIndex}", this);
            return;
        }

        requestedPractice = requestedPracticeType;

        // A switch is already running. The newest request is stored above
        // and applied once the running switch completes.
        if (practiceSwitchInProgress)
        {
            return;
        }

        // Re-selecting the current practice is a no-op.
        if (requestedPractice == currentPractice)
        {
            return;
        }

        // Reached only when idle and the request differs, e.g. current Blood, request Drug.
        BeginPracticeSwitch();
    }

    private void BeginPracticeSwitch()
    {
        if (practiceSwitchInProgress)
        {
            return;
        }

        // The flag is raised before cleanup starts so that requests arriving during cleanup are
        // only stored.
        practiceSwitchInProgress = true;

        // No spawner or offline: no briefcase cleanup is needed, complete the switch immediately.
        if (briefcaseSpawner == null || !PhotonNetwork.InRoom)
        {
            // With nothing to clean up, the handler is called directly and starts the completion
            // coroutine in this same call.
            HandlePracticeSwitchCleanupCompleted();
            return;
        }

        // Passes the outgoing practice as an int (-1 when None); the spawner's completion event
        // later calls HandlePracticeSwitchCleanupCompleted.
        briefcaseSpawner.CleanupForPracticeSwitch((int)currentPractice);
    }

    private void HandlePracticeSwitchCleanupCompleted()
    {
        // Ignores the event on non-master clients even if their spawner raises it.
        if (PhotonNetwork.InRoom && !PhotonNetwork.IsMasterClient)
        {
            return;
        }

        // Ignores a completion event that arrives without a switch in progress.
        if (!practiceSwitchInProgress)
        {
            return;
        }

        if (completePracticeSwitchCoroutine != null)
        {
            return;
        }

        completePracticeSwitchCoroutine = StartCoroutine(CompletePracticeSwitchCoroutine());
    }

    private IEnumerator CompletePracticeSwitchCoroutine()
    {
        DestroyCurrentPracticeObject();
        // Destroy takes effect at the end of the frame, so waiting one frame lets the old
        // environment go before the new one is created.
        yield return null;

        // Respect requests received while waiting for the cleanup.
        PracticeType practiceToSpawn = requestedPractice;

        // Returns 0 offline, on a non-master, for Camera or on failure; ApplyPracticeSelection
        // then sets no environment object.
        int spawnedPracticeViewID = SpawnPracticeEnvironment(practiceToSpawn);

        ApplyPracticeSelection((int)practiceToSpawn, spawnedPracticeViewID);

        if (PhotonNetwork.InRoom)
        {
            // Buffered so clients joining later also receive the selection and view ID.
            photonView.SendTelegram(
                "ApplyPracticeSelection",
                RpcTarget.OthersBuffered,
                (int)practiceToSpawn,
                spawnedPracticeViewID
            );
        }

        // Both are cleared before the pending-request check, since BeginPracticeSwitch returns at
        // once while the flag is still set.
        practiceSwitchInProgress = false;
        completePracticeSwitchCoroutine = null;

        // A request received during the switch is applied next.
        if (requestedPractice != currentPractice)
        {
            BeginPracticeSwitch();
        }
    }

    private void DestroyCurrentPracticeObject()
    {
        // Stops a pending lookup so it cannot parent the environment being removed.
        if (initializePracticeObjectCoroutine != null)
        {
            StopCoroutine(initializePracticeObjectCoroutine);
            initializePracticeObjectCoroutine = null;
        }

        PhotonView oldPracticePhotonView = null;

        // Looks up by view ID first, then falls back to the cached object if the lookup finds
        // nothing.
        if (currentlyActivePracticeViewID > 0)
        {
            oldPracticePhotonView = PhotonView.Find(currentlyActivePracticeViewID);
        }

        if (oldPracticePhotonView == null && currentlyActivePracticeObj != null)
        {
            oldPracticePhotonView = currentlyActivePracticeObj.GetComponent<PhotonView>();
        }

        // In a room only the master destroys through Photon, which removes it on every client;
        // offline a plain Destroy is used.
        if (PhotonNetwork.InRoom)
        {
            if (PhotonNetwork.IsMasterClient && oldPracticePhotonView != null)
            {
                PhotonNetwork.Destroy(oldPracticePhotonView.gameObject);
            }
        }
        else if (currentlyActivePracticeObj != null)
        {
            Destroy(currentlyActivePracticeObj);
        }

        // Cleared in all cases, so a non-master drops its reference without destroying anything.
        currentlyActivePracticeObj = null;
        currentlyActivePracticeViewID = 0;
    }

    private int SpawnPracticeEnvironment(PracticeType practiceType)
    {
        // Only the master in a room spawns; offline no environment is created at all.
        if (!PhotonNetwork.InRoom || !PhotonNetwork.IsMasterClient)
        {
            return 0;
        }

        string prefabName = GetPracticePrefabName(practiceType);

        // Camera and None have no prefab, so no environment is spawned for them.
        if (string.IsNullOrEmpty(prefabName))
        {
            return 0;
        }

        // Spawned at this manager's pose in group 0; each client later parents it under this
        // transform.
        GameObject spawnedPractice = PhotonNetwork.Instantiate(
            prefabName,
            transform.position,
            transform.rotation,
            0
        );

        if (spawnedPractice == null)
        {
            Debug.LogError($"Failed to instantiate practice prefab {prefabName}.", this);
            return 0;
        }

        PhotonView spawnedPhotonView = spawnedPractice.GetPhotonView();

        if (spawnedPhotonView == null)
        {
            Debug.LogError($"Practice prefab {prefabName} does not contain a PhotonView.", spawnedPractice);
            return 0;
        }

        return spawnedPhotonView.ViewID;
    }

    private static string GetPracticePrefabName(PracticeType practiceType)
    {
        switch (practiceType)
        {
            case PracticeType.Blood:
                return "bloodPracticeParentObj";

            case PracticeType.Drug:
                return "drugPracticeParentObj";

            case PracticeType.Evidence:
                return "evidencePracticeParentObj";

            case PracticeType.None:
            case PracticeType.Camera:
            default:
                return null;
        }
    }

    /// <summary>
    /// Runs on the master directly and on every other client through the buffered telegram, so all
    /// of them update their briefcase parents and environment reference in the same way.
    /// </summary>
    private void ApplyPracticeSelection(int practiceIndex, int spawnedPracticeViewID)
    {
        if (!TryGetPracticeType(practiceIndex, out PracticeType newPractice))
        {
            return;
        }

        currentPractice = newPractice;
        SetPracticeParentStates(newPractice);

        if (initializePracticeObjectCoroutine != null)
        {
            StopCoroutine(initializePracticeObjectCoroutine);
            initializePracticeObjectCoroutine = null;
        }

        // The object itself is resolved later by InitializePracticeObjectWhenReady; only the ID is
        // known now.
        currentlyActivePracticeObj = null;
        currentlyActivePracticeViewID = spawnedPracticeViewID;

        // A view ID of 0 or less means no environment was spawned, so there is nothing to look up.
        if (spawnedPracticeViewID <= 0)
        {
            return;
        }

        initializePracticeObjectCoroutine = StartCoroutine(
            InitializePracticeObjectWhenReady(spawnedPracticeViewID)
        );
    }

    /// <summary>
    /// Checks once per frame for up to 180 frames, because the spawned view may not yet exist
    /// locally when this runs.
    /// </summary>
    private IEnumerator InitializePracticeObjectWhenReady(int viewID)
    {
        const int maxAttempts = 180;
        for (int attempt = 0; attempt < maxAttempts; attempt++)
        {
            PhotonView practicePhotonView = PhotonView.Find(viewID);

            if (practicePhotonView == null)
            {
                yield return null;
                continue;
            }

            GameObject spawnedPractice = practicePhotonView.gameObject;
            // World position is kept during reparenting, then the local position is zeroed so the
            // object sits at this manager's origin with its world rotation unchanged.
            spawnedPractice.transform.SetParent(transform, true);
            spawnedPractice.transform.localPosition = Vector3.zero;

            currentlyActivePracticeObj = spawnedPractice;
            currentlyActivePracticeViewID = viewID;
            initializePracticeObjectCoroutine = null;
            yield break;
        }

        Debug.LogWarning(
            $"Could not locate practice PhotonView {viewID} after {maxAttempts} frames.",
            this
        );

        initializePracticeObjectCoroutine = null;
    }

    /// <summary>
    /// Leaves exactly the matching parent active; None or an unknown value turns all four off.
    /// Missing references are skipped.
    /// </summary>
    private void SetPracticeParentStates(PracticeType practiceType)
    {
        if (bloodPracticeBriefcaseParent != null)
        {
            bloodPracticeBriefcaseParent.SetActive(practiceType == PracticeType.Blood);
        }

        if (drugPracticeBriefcaseParent != null)
        {
            drugPracticeBriefcaseParent.SetActive(practiceType == PracticeType.Drug);
        }

        if (evidencePracticeBriefcaseParent != null)
        {
            evidencePracticeBriefcaseParent.SetActive(practiceType == PracticeType.Evidence);
        }

        if (cameraPracticeBriefcaseParent != null)
        {
            cameraPracticeBriefcaseParent.SetActive(practiceType == PracticeType.Camera);
        }
    }

    /// <summary>
    /// The check order sets priority when several parents are active in the scene.
    /// </summary>
    private PracticeType GetCurrentlyEnabledPractice()
    {
        if (bloodPracticeBriefcaseParent != null && bloodPracticeBriefcaseParent.activeSelf)
        {
            return PracticeType.Blood;
        }

        if (drugPracticeBriefcaseParent != null && drugPracticeBriefcaseParent.activeSelf)
        {
            return PracticeType.Drug;
        }

        if (evidencePracticeBriefcaseParent != null && evidencePracticeBriefcaseParent.activeSelf)
        {
            return PracticeType.Evidence;
        }

        if (cameraPracticeBriefcaseParent != null && cameraPracticeBriefcaseParent.activeSelf)
        {
            return PracticeType.Camera;
        }

        return PracticeType.None;
    }

    /// <summary>
    /// Any int can be cast to the enum, so membership is checked explicitly rather than relying on
    /// the cast.
    /// </summary>
    private static bool TryGetPracticeType(int practiceIndex, out PracticeType practiceType)
    {
        practiceType = (PracticeType)practiceIndex;

        return practiceType == PracticeType.Blood
            || practiceType == PracticeType.Drug
            || practiceType == PracticeType.Evidence
            || practiceType == PracticeType.Camera;
    }
    #endregion

    #region UI methods
    /// <summary>
    /// RpcTarget.All includes the sender but is not buffered, so clients joining later keep their
    /// own page.
    /// </summary>
    public void ChangeUIPageNetworked(int pageIndex)
    {
        photonView.SendTelegram("ChangeUIPage", RpcTarget.All, pageIndex);
    }

    /// <summary>
    /// Shows only the page at pageIndex; an out-of-range index such as -1 hides every page.
    /// </summary>
    private void ChangeUIPage(int pageIndex)
    {
        if (UIPageArray == null)
        {
            return;
        }

        for (int i = 0; i < UIPageArray.Length; i++)
        {
            if (UIPageArray[i] != null)
            {
                UIPageArray[i].SetActive(i == pageIndex);
            }
        }
    }
    #endregion

    /// <summary>
    /// The names must match the strings passed to SendTelegram; the cast picks the two-int delegate
    /// for ApplyPracticeSelection.
    /// </summary>
    public void LazyRegister()
    {
        Telegram.Register<int>("RequestPracticeSelection", photonView, RequestPracticeSelection);
        Telegram.Register(
            "ApplyPracticeSelection",
            photonView,
            (Action<int, int>)ApplyPracticeSelection
        );
        Telegram.Register<int>("ChangeUIPage", photonView, ChangeUIPage);
    }
}
