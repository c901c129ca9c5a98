/*
 * Spawns and tracks one networked copy of each forensics tool: briefcase, flashlight, camera,
 * garbage bag and tablet. Start registers each tool's prefab under its tool name, and SpawnTool
 * instantiates a tool by that name facing the main camera. Buffered telegrams then give every
 * client's copy its scene references: camera UI, input actions and the start culling mask for the
 * camera, and username and notification feed for the tablet. Other telegrams show, hide or
 * force-release tools on all clients. Platform detector events choose between the XR and the
 * desktop camera focus UI.
 */
using Photon.Pun;
using UnityEngine;
using Autohand;
using TelegramSystem;
using UnityEngine.Events;

public class ForensicsToolSpawnManager : MonoBehaviourPun, ILazyTelegram {
    [SerializeField] private ForensicsInventory inventory;
    [SerializeField] private bool startInventoryActive;
    [SerializeField] private InventoryIcon briefcaseIcon;
    [SerializeField] private InventoryIcon flashlightIcon;
    [SerializeField] private InventoryIcon cameraIcon;
    [SerializeField] private InventoryIcon garbageIcon;
    [SerializeField] private InventoryIcon tabletIcon;
    
    private GameObject spawnedBriefcase;
    private GameObject spawnedFlashlight;
    private GameObject spawnedCamera;
    private GameObject spawnedGarbageBag;
    private GameObject spawnedTablet;
    /// <summary>
    /// Each flag starts true and is set false when its tool is spawned; a return request needs the
    /// flag false.
    /// </summary>
    private bool isBriefcaseInInventory = true;
    private bool isFlashlightInInventory = true;
    private bool isCameraInInventory = true;
    private bool isGarbageBagInInventory = true;
    private bool isTabletInInventory =  true;
    
    [Header("Camera Scene Refs")]
    [SerializeField] private GameObject focusModeUI;
    [SerializeField] private GameObject cameraDesktopFocusUI;
    [SerializeField] private GameObject cameraXRFocusUI;
    [SerializeField] private CameraRevealParticleManager cameraRevealParticleManager;
    /// <summary>
    /// Main camera culling mask as it was in Start, handed to each spawned camera.
    /// </summary>
    private int cachedHeadCameraStartCullingMask;
    [SerializeField] private OnInputEvent cameraZoomInInput;
    [SerializeField] private OnInputEvent cameraZoomOutInput;
    [SerializeField] private OnInputEvent cameraTakePictureInput;
    
    [Header("Audio")] [SerializeField]
    private AudioSource hideAudioSource;

    /// <summary>
    /// Subscribes in Awake so detection events raised during startup still pick the matching focus
    /// UI.
    /// </summary>
    private void Awake()
    {
        platformDetector.GenericPCVRDetector.AddListener(OnVRPlatformRecognized);
        platformDetector.GenericStandaloneVRDetector.AddListener(OnVRPlatformRecognized);
        platformDetector.NoVRDesktopDetector.AddListener(OnDesktopPlatformRecognized);
    }

    // Start is called before the first frame update
    void Start() {
        // Caches the main camera, whose position SpawnTool uses to turn new tools toward the
        // player.
        cachedCamera = Camera.main;
        cachedHeadCameraStartCullingMask = cachedCamera.cullingMask;
        
        // Registers each icon's prefab under its tool name so PhotonNetwork.Instantiate can spawn
        // it by that string.
        PhotonNetwork.PrefabPool.RegisterPrefab(briefcaseIcon.toolName, briefcaseIcon.toolToSpawn);
        PhotonNetwork.PrefabPool.RegisterPrefab(flashlightIcon.toolName, flashlightIcon.toolToSpawn);
        PhotonNetwork.PrefabPool.RegisterPrefab(cameraIcon.toolName, cameraIcon.toolToSpawn);
        PhotonNetwork.PrefabPool.RegisterPrefab(garbageIcon.toolName, garbageIcon.toolToSpawn);
        PhotonNetwork.PrefabPool.RegisterPrefab(tabletIcon.toolName, tabletIcon.toolToSpawn);

        EnableInventory(startInventoryActive);
    }

    private void OnDesktopPlatformRecognized()
    {
        cameraXRFocusUI.SetActive(false);
        cameraDesktopFocusUI.SetActive(true);
    }

    private void OnVRPlatformRecognized()
    {
        cameraXRFocusUI.SetActive(true);
        cameraDesktopFocusUI.SetActive(false);
    }

    /// <summary>
    /// Spawns the named prefab at spawnPos, facing the camera, on the network. When needsSceneRefs
    /// is set it broadcasts the scene wiring, and it records the object under the matching tool
    /// slot. Names outside the five known ones spawn but are not tracked.
    /// </summary>
    public GameObject SpawnTool(string prefabName, Vector3 spawnPos, bool needsSceneRefs) {
        
        //spawn a tool and return a reference to the object
        var targetRotation = Quaternion.LookRotation(cachedCamera.transform.position - spawnPos);

        var spawnedObject =
            PhotonNetwork.Instantiate(prefabName, spawnPos, targetRotation, 0); //spawn object

        // The tablet is tagged with this client's Photon nickname; every other tool gets an empty
        // username.
        if (needsSceneRefs) { //networked 
            if (prefabName == "Tablet") {
                SetSpawnedObjectPropertiesNetworked(spawnedObject.GetPhotonView().ViewID, prefabName, PhotonNetwork.NickName);
            } else {
                SetSpawnedObjectPropertiesNetworked(spawnedObject.GetPhotonView().ViewID, prefabName, "");
            }
        }

        if (prefabName == "ForensicsPlayerBriefcase") {
            
            spawnedObject.GetComponent<ForensicsBriefcase>().SetAllUIHintsActive(true);
            spawnedBriefcase = spawnedObject;
            isBriefcaseInInventory = false;
        }
        else if (prefabName == "Flashlight") {
            spawnedFlashlight = spawnedObject;
            isFlashlightInInventory = false;
        }
        else if (prefabName == "ForensicsCamera") {
            spawnedCamera = spawnedObject;
            isCameraInInventory = false;
        }
        else if (prefabName == "GarbageBag") {
            spawnedGarbageBag = spawnedObject;
            isGarbageBagInInventory = false;
        }
        else if (prefabName == "Tablet") {
                spawnedTablet = spawnedObject;
                isTabletInInventory = false;
        }
        
        return spawnedObject;
    }

    /// <summary>
    /// AllBuffered lets clients that join later wire their copies as well.
    /// </summary>
    private void SetSpawnedObjectPropertiesNetworked(int viewID, string prefabName, string optionalUsername) {
        photonView.SendTelegram(nameof(SetSpawnedObjectProperties), RpcTarget.AllBuffered, viewID, prefabName, optionalUsername);
    }

    /// <summary>
    /// Runs on every client; it returns quietly if the view or the expected component is missing.
    /// </summary>
    private void SetSpawnedObjectProperties(int viewID, string prefabName, string optionalUsername) {
        var objectPhotonView = PhotonView.Find(viewID);
        if (objectPhotonView == null)
            return;

        if (prefabName == "ForensicsCamera") {
            var objectCameraClass = objectPhotonView.GetComponent<ForensicsCamera>();
            if (objectCameraClass == null)
                return;
            objectCameraClass.focusModeUI = focusModeUI;
            objectCameraClass.inventory = inventory;
            objectCameraClass.cachedStartHeadCameraCullingMask = cachedHeadCameraStartCullingMask;
            objectCameraClass.ZoomInAction = cameraZoomInInput;
            objectCameraClass.ZoomOutAction = cameraZoomOutInput;
            objectCameraClass.TakePictureAction = cameraTakePictureInput;
        }
        else if (prefabName == "Tablet") {
            var objectTabletClass = objectPhotonView.GetComponent<ForensicsTablet>();
            if (objectTabletClass == null)
                return;
            objectTabletClass.playerUsernameString = optionalUsername;
            
            // Only the owner's client marks the tablet as created by this player.
            if (objectPhotonView.gameObject.GetPhotonView().AmOwner) {
                objectTabletClass.AmCreator = true;
            }
            // The tablet is hooked to notifications only once the events manager has created its
            // aggregator in its Start.
            if (realtimeEventsManager.eventAggregator) {
                objectTabletClass.OnSpawnIn(realtimeEventsManager.eventAggregator, currentCrimeScene);
            }
        }
    }

    /// <summary>
    /// Buffered so that late joiners see the same active state for the tool.
    /// </summary>
    public void ActivateToolInSceneNetworked(int pView, bool active) {
        photonView.SendTelegram(nameof(ActivateToolInScene), RpcTarget.AllBuffered, pView, active);
    }

    private void ActivateToolInScene(int pView, bool active) {
        var objectPhotonView = PhotonView.Find(pView);
        if (objectPhotonView == null)
            return;
        objectPhotonView.gameObject.SetActive(active);
    }
    
    public void CloseInventory() {
        inventory.CloseInventory();
    }

    /// <summary>
    /// Sent with All and not buffered, so only clients already in the room force hands off the
    /// object.
    /// </summary>
    public void ReleaseObjectBeforeTeleportNetworked(int viewID) {
        photonView.SendTelegram(nameof(ReleaseObjectBeforeTeleport), RpcTarget.All, viewID);
    }

    void ReleaseObjectBeforeTeleport(int viewID) {
        var objectPhotonView = PhotonView.Find(viewID);
        if (objectPhotonView == null)
            return;
        if (objectPhotonView.GetComponent<Autohand.Grabbable>()) {
            objectPhotonView.GetComponent<Autohand.Grabbable>().ForceHandsRelease();
        }
    }

    /// <summary>
    /// Only toggles whether the inventory may be opened; it does not open or close it.
    /// </summary>
    public void EnableInventory(bool active) {
        inventory.canOpenInventory = active;
    }

    /// <summary>
    /// toolID 0 to 4 selects the briefcase, flashlight, camera, garbage bag or tablet, and other
    /// values do nothing. A request only acts when that tool has been spawned; the hide sound plays
    /// only on this client.
    /// </summary>
    public void ReturnObjectToInventoryNetworked(int toolID) {
        if (toolID == 0) {
            if (!isBriefcaseInInventory && spawnedBriefcase != null) {
                hideAudioSource.Play();
                // The message name matches the one registered in LazyRegister for
                // ReturnObjectToInventory, which hides the tool on every client.
                photonView.SendTelegram("ReturnAllObjectsToInventory", RpcTarget.AllBuffered,
                    spawnedBriefcase.GetPhotonView().ViewID);
            }
        }
        else if (toolID == 1) {
            if (!isFlashlightInInventory && spawnedFlashlight != null) {
                hideAudioSource.Play();
                photonView.SendTelegram("ReturnAllObjectsToInventory", RpcTarget.AllBuffered,
                    spawnedFlashlight.GetPhotonView().ViewID);
            }
        }
        else if (toolID == 2) {
            if (!isCameraInInventory && spawnedCamera != null) {
                hideAudioSource.Play();
                photonView.SendTelegram("ReturnAllObjectsToInventory", RpcTarget.AllBuffered,
                    spawnedCamera.GetPhotonView().ViewID);
            }
        }
        else if (toolID == 3) {
            if (!isGarbageBagInInventory && spawnedGarbageBag != null) {
                hideAudioSource.Play();
                photonView.SendTelegram("ReturnAllObjectsToInventory", RpcTarget.AllBuffered,
                    spawnedGarbageBag.GetPhotonView().ViewID);
            }
        }
        else if (toolID == 4) {
            if (!isTabletInInventory && spawnedTablet != null) {
                hideAudioSource.Play();
                photonView.SendTelegram("ReturnAllObjectsToInventory", RpcTarget.AllBuffered,
                    spawnedTablet.GetPhotonView().ViewID);
            }
        }
    }

    /// <summary>
    /// Only deactivates the tool; it stays in the network so it can be shown again.
    /// </summary>
    void ReturnObjectToInventory(int toolPhotonViewID) {
        var objectPhotonView = PhotonView.Find(toolPhotonViewID);
        if (objectPhotonView == null)
            return;
        objectPhotonView.gameObject.SetActive(false);
    }
    
    [SerializeField] private ForensicsRealtimeEventsManager realtimeEventsManager;

    [SerializeField] private UniversalPlatformDetector platformDetector;

    /// <summary>
    /// Each name here must match the string sent with SendTelegram for its handler to be called.
    /// </summary>
    public void LazyRegister() {
        Telegram.Register(nameof(ActivateToolInScene), photonView, ActivateToolInScene);
        Telegram.Register<int, string, string>(nameof(SetSpawnedObjectProperties), photonView, SetSpawnedObjectProperties);
        Telegram.Register<int>(nameof(ReleaseObjectBeforeTeleport), photonView, ReleaseObjectBeforeTeleport);
        Telegram.Register<int>("ReturnAllObjectsToInventory", photonView, ReturnObjectToInventory);
    }

    /// <summary>
    /// Passed to a spawned tablet together with the event aggregator.
    /// </summary>
    [HideInInspector] public CrimeSceneSO currentCrimeScene;
    private Camera cachedCamera;
}
