/*
 * Builds the in-room spawn menu and turns menu clicks into networked spawn bubbles.
 * GenerateSpawnableMenu rebuilds the list of collection buttons at start, when spawnables load and
 * when a module is entered. Collection and subcategory buttons route through
 * StartNewMenuPopulation, which clears the shared _spawnableButtonList and refills it in batches;
 * user-file and layout buttons rebuild that same list in one pass. Spawnable and file buttons call
 * CreateSpawnable, which picks a free table spawn point, network-instantiates a bubble and
 * initialises it. Deletion is a raised event sent to the master client, whose handler queues view
 * IDs that LateUpdate destroys in capped batches.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;
using TMPro;
using TelegramSystem;
using UMA;
using UnityEngine;
using UnityEngine.Events;
using BrabeMex.Misc;
using BrabeMex.Startup;
using static VXRLMenu;

namespace CreatorSpace {
    // Spawn bubbles for objects/files
    public class CreatorRoomObjectSpawner : VXRLCallbacksPun
    {
        /// <summary>
        /// Assigned in Start rather than Awake. The static event handler reads it to reach the
        /// deletion queue, so a deletion event that arrives while it is still null is dropped.
        /// </summary>
        public static CreatorRoomObjectSpawner Instance;

        public LayoutManager LayoutManager;

        /// <summary>
        /// CreateSpawnable scans this list in order and uses the first point with nothing inside,
        /// so the list order is the spawn priority.
        /// </summary>
        [Tooltip("Collider Objects on the table which will check for spawnable prefabs landing on them before spawning them at the table")]
        public List<ObjectSpawnPointDetection> AvailableSpawnPoints;

        /// <summary>
        /// Only its name travels over the network. Awake registers the prefab under that name so
        /// PhotonNetwork.Instantiate can resolve it.
        /// </summary>
        [Tooltip("This is the prefab creator bubble that pops up and allows you to manipulate your spawned object")]
        public GameObject impostorPrefab;
        
        /// <summary>
        /// Used instead of impostorPrefab when the spawnable's AdditionalData("useAiBubble") is
        /// set.
        /// </summary>
        [Tooltip("This is the AI prefab creator bubble that pops up and allows you to manipulate your spawned object")]
        public GameObject impostorPrefabAI;

        public GameObject backupPrefab;

        /// <summary>
        /// Supplies the file list, the isReady flag and SelectedFolder. SelectedFolder keeps the
        /// user-file folder position between PopulateUserFiles rebuilds.
        /// </summary>
        public UserFileCollectionManager userFileCollectionManager;
        
        /// <summary>
        /// Re-read on every access, so it always points at the current menu's button prefabs and
        /// content parents.
        /// </summary>
        private static MenuSpawningLinker Linker => VXRLMenu.NonLobby.SpawnableMenuLinker;
        
        /// <summary>
        /// Lock state given to new bubbles unless SpawnParams.overrideSpawnLocked is flagged. It
        /// starts true and only SpawnLockedToggle changes it.
        /// </summary>
        private bool spawnLocked = true;
        
        private void Awake() {
            // Both bubble prefabs are registered by name before any spawn, because CreateSpawnable
            // passes only impostorPrefab.name or impostorPrefabAI.name to
            // PhotonNetwork.Instantiate.
            PhotonNetwork.PrefabPool.RegisterPrefab(impostorPrefab.name, impostorPrefab);
            PhotonNetwork.PrefabPool.RegisterPrefab(impostorPrefabAI.name, impostorPrefabAI);
        }

        private void Start() {
            Instance = this;
            
            // May return at once through the guard in GenerateSpawnableMenu if the join, download
            // or room state is not ready. The two callbacks below retry the rebuild later.
            GenerateSpawnableMenu();
        }
        
        public override void OnSpawnablesLoaded() {
            GenerateSpawnableMenu();
        }

        /// <summary>
        /// Every entry point rebuilds the menu from scratch, so calling it repeatedly is harmless
        /// apart from the cost of re-instantiating buttons.
        /// </summary>
        public override void OnModuleJoinedAndEntered(VXRLModuleInfo module) {
            GenerateSpawnableMenu();
        }

        private void GenerateSpawnableMenu() {
            // Nothing is built until the join and download states have started, the join state is
            // not "PreInDevRoom", a module is loaded and the client is in a room. The filters
            // below read CurrentModule.SpawnableInclusionTags, so they need the module to be
            // present.
            if (!VXRLJoinState.Instance || !VXRLJoinState.Instance.HasStarted || VXRLJoinState.CurrentState == "PreInDevRoom" || !VXRLDownloadState.Instance || !VXRLDownloadState.Instance.HasStarted || VXRLDownloadState.Instance.CurrentModule == null || !PhotonNetwork.InRoom) return;
            
            // clear
            if (VXRLMenu.NonLobby.SpawnableCollectionListingManager.listOfCollections.Count > 0) {
                // The old listings are destroyed and the list emptied first, so each rebuild
                // replaces the buttons instead of adding duplicates.
                foreach (SpawnableCollectionListing listing in VXRLMenu.NonLobby.SpawnableCollectionListingManager.listOfCollections) {
                    Destroy(listing.gameObject);
                }
                VXRLMenu.NonLobby.SpawnableCollectionListingManager.listOfCollections.Clear();
            }
            
            // create
            foreach (KeyValuePair<string, VXRLSpawnableCollectionInfo> collection in OfficialSpawnableListHolder.Collections) {
                // A null entry is logged and skipped so one bad collection does not stop the rest
                // of the menu.
                if (collection.Value == null) {
                    Debug.LogError("NULL COLLECTION DETECTED");
                    continue;
                }

                if (collection.Value.IsHidden) continue;

                // A dev collection shows whenever IncludeDevCollections is on. Any other
                // collection shows only if at least one of its InclusionTags is in the module's
                // SpawnableInclusionTags. For example, tags {"chem"} against a module with
                // {"bio","chem"} is shown, and against {"bio"} it is skipped.
                if (OfficialSpawnableListHolder.IncludeDevCollections && collection.Value.IsDevCollection) {
                    // allowed to show
                } else if (!collection.Value.InclusionTags.Any((incTag) => VXRLDownloadState.Instance.CurrentModule.SpawnableInclusionTags.Any((st) => st == incTag))) {
                    // not allowed to show
                    continue;
                }

                SpawnableCollectionListing listing = Instantiate(Linker.CollectionButtonPrefab, Linker.CollectionContent);
                listing.CollectionButton.gameObject.SetActive(true);

                if (listing.CollectionName) {
                    VXRLTranslationHandler.TranslateImmediate(listing.CollectionName, new VXRLTranslation(collection.Value.TranslationKey).WithFallbackText(collection.Value.CollectionName));
                }

                // A null key is stored as an empty identifier, because SetIdentifier always
                // receives a string.
                listing.SetIdentifier(collection.Key ?? "");
                // The collection button passes an empty subcategory. In PopulateMenuInternal that
                // value adds the subcategory folder buttons and keeps only spawnables whose
                // SubcategoryID equals it.
                listing.CollectionButton.onClick.AddListener(()=> PopulateMenu(collection.Key, ""));
                VXRLMenu.NonLobby.SpawnableCollectionListingManager.listOfCollections.Add(listing);

                foreach (string subcategoryID in collection.Value.SubcategoryIDs) {
                    listing = Instantiate(Linker.CollectionButtonPrefab, Linker.CollectionContent);
                    listing.CollectionButton.gameObject.SetActive(true);

                    if (listing.CollectionName) {
                        VXRLTranslationHandler.TranslateImmediate(listing.CollectionName, new VXRLTranslation("spawnablesubcategory_" + subcategoryID).WithFallbackText(subcategoryID));
                        // The 40-unit left margin indents subcategory labels under their parent
                        // collection.
                        listing.CollectionName.margin = new Vector4(40, 0, 0, 0);
                    }

                    // The "collection/subcategory" identifier is the same string that the folder
                    // buttons in CreateBackButton pass to SelectCollection, so both paths reach
                    // the same listing.
                    listing.SetIdentifier(collection.Key + "/" + subcategoryID);
                    listing.CollectionButton.onClick.AddListener(()=> PopulateMenu(collection.Key, subcategoryID));
                    listing.isSubcategory = true;
                    // Subcategory buttons are turned back off after setup and flagged with
                    // isSubcategory, so unlike their parent they are not visible when the rebuild
                    // finishes.
                    listing.CollectionButton.gameObject.SetActive(false);
                    VXRLMenu.NonLobby.SpawnableCollectionListingManager.listOfCollections.Add(listing);
                }
            }
            
            // manually make the "file" collection button and connect it to the User Files spawn-er
            if (VXRAccount.Instance && VXRAccount.Instance.IsLoggedIn && !VXRAccount.Instance.IsLoggedInDemoAccount) {
                SpawnableCollectionListing listing = Instantiate(Linker.CollectionButtonPrefab, Linker.CollectionContent);
                listing.CollectionButton.gameObject.SetActive(true);

                if (listing.CollectionName) VXRLTranslationHandler.TranslateImmediate(listing.CollectionName, "vxrlmenu_spawnables_userfile_collection");
                listing.SetIdentifier("internal/userfiles");
                listing.CollectionButton.onClick.AddListener(PopulateUserFiles);
                VXRLMenu.NonLobby.SpawnableCollectionListingManager.listOfCollections.Add(listing);
            }
            
            // like above, manually make the "layout" collection button and connect it to the Layouts spawn-er
            {
                // The layouts entry is always added and is always the last listing.
                SpawnableCollectionListing listing = Instantiate(Linker.CollectionButtonPrefab, Linker.CollectionContent);
                listing.CollectionButton.gameObject.SetActive(true);
                
                if (listing.CollectionName) VXRLTranslationHandler.TranslateImmediate(listing.CollectionName, "vxrlmenu_spawnables_layout_collection");
                listing.SetIdentifier("internal/layouts");
                listing.CollectionButton.onClick.AddListener(PopulateLayouts);
                VXRLMenu.NonLobby.SpawnableCollectionListingManager.listOfCollections.Add(listing);
            }
        }

        /// <summary>
        /// Holds every button currently in the spawnable pane. Each population path destroys these
        /// buttons and clears the list before adding new ones.
        /// </summary>
        private readonly List<SpawnableButton> _spawnableButtonList = new();
        
        private RectTransform CreateSpawnableButton(VXRLSpawnableInfo spawnable) {
            (string DeviceFingerprint, string UserID) creator = (VXRLDeviceManager.DeviceFingerprint, VXRAccount.NexusUserId);
            
            var spawnableButton = Instantiate(Linker.SpawnableButtonPrefab, Linker.SpawnableContent);
            spawnableButton.gameObject.SetActive(true);
                    
            spawnableButton.SetSpawnableInfo(spawnable);
            spawnableButton.SetUI(spawnable.TranslationKey, spawnable.SpawnableName, SpawnableButton.TextColor.BLACK, SpawnableButton.TextLocation.BOTTOM, SpawnableButton.ButtonColor.LIGHT, SpawnableButton.ButtonShape.BOX, PlaceholderImages.Spawnable);
            _spawnableButtonList.Add(spawnableButton);

            // Buttons from locked collections are shown but made non-interactable, unless the
            // spawnable sets AdditionalData("freeOverride").
            if (spawnable.Collection.Unlocked || spawnable.AdditionalData("freeOverride")) {
                // The creator tuple was read when the button was built, so a click uses the device
                // fingerprint and user ID from menu-population time.
                spawnableButton.Button.onClick.AddListener(()=> CreateSpawnable(spawnable.CombinedID, creator));
            } else {
                spawnableButton.Button.interactable = false;
            }

            return spawnableButton.transform as RectTransform;
        }

        /// <summary>
        /// Maps any yaw to the nearest of 0, 90, 180 or 270 degrees. For example, -100 normalises
        /// to (-100 % 360 + 360) % 360 = 260, which is 10 from 270 and 80 from 180, so it returns
        /// 270.
        /// </summary>
        private float SnapToCardinalDirection(float angle)
        {
            // Normalize angle to 0–360
            angle = (angle % 360f + 360f) % 360f;

            // Because the comparison below is a strict less-than, an exact tie such as 45 keeps
            // the earlier entry in this array and returns 0.
            float[] cardinals = { 0f, 90f, 180f, 270f };
            float minDiff = float.MaxValue;
            float snappedAngle = 0f;

            foreach (var c in cardinals)
            {
                // DeltaAngle gives the shortest signed difference, so 350 against 0 counts as 10
                // degrees rather than 350.
                float diff = Mathf.Abs(Mathf.DeltaAngle(angle, c));
                if (diff < minDiff)
                {
                    minDiff = diff;
                    snappedAngle = c;
                }
            }

            return snappedAngle;
        }


        /// <summary>
        /// A default instance has every flag false, so CreateSpawnable falls back to a spawn point,
        /// head-based rotation, the prefab scale, no pretty name and the spawnLocked field.
        /// </summary>
        public struct SpawnParams {
            // "Flaggable" is a helper struct to check if overrides are in use.
            public Flaggable<Vector3> overridePosition;
            public Flaggable<Quaternion> overrideRotation;
            public Flaggable<Vector3> overrideScale;
            public Flaggable<string> overridePrettyName;
            /// <summary>
            /// When flagged, replaces the spawnLocked field for this one spawn only.
            /// </summary>
            public Flaggable<bool> overrideSpawnLocked;
            /// <summary>
            /// Counts only when both flag and value are true. It changes only the metric and the
            /// lab-report text, not how the spawn is done.
            /// </summary>
            public Flaggable<bool> spawnedViaLayout;
        }
        
        /// <summary>
        /// Returns null, without spawning, when the ID and its fallback both fail to resolve, when
        /// the permission check fails or when every spawn point is occupied. Otherwise it returns
        /// the initialised bubble.
        /// </summary>
        public SelectionBubble CreateSpawnable(string combinedID, (string DeviceFingerprint, string UserID) creator, SpawnParams spawnParams = default, params (Type type, object[] data)[] extraData) {
            // Resolution order is direct ID, then alias target, then
            // "internal:internal_unknown_spawnable". An alias that points to a missing spawnable
            // is logged and also falls through to the unknown entry.
            if (!OfficialSpawnableListHolder.Spawnables.TryGetValue(combinedID, out var spawnable)) {
                if (OfficialSpawnableListHolder.Aliases.TryGetValue(combinedID, out var aliasTarget)) {
                    combinedID = aliasTarget;
                    if (!OfficialSpawnableListHolder.Spawnables.TryGetValue(combinedID, out spawnable)) {
                        Debug.LogError("Alias resolved but spawnable not found: " + combinedID);
                        combinedID = "internal:internal_unknown_spawnable";
                    }
                }
                else {
                    combinedID = "internal:internal_unknown_spawnable";
                }

                // This one lookup covers both fallback paths, so a missing unknown entry is the
                // only way resolution fails.
                if (!OfficialSpawnableListHolder.Spawnables.TryGetValue(combinedID, out spawnable)) {
                    Debug.LogError($"Spawnable not found: {combinedID}");
                    return null;
                }
            }
            
            // A missing fingerprint becomes the local device's, but the UserID half of the tuple
            // is left as passed.
            if (string.IsNullOrEmpty(creator.DeviceFingerprint)) creator.DeviceFingerprint = VXRLDeviceManager.DeviceFingerprint; // set null creator to ourselves

            // prevent players from spawning in stuff they don't own, unless you're a master client or have admin rights/status.
            if (!PhotonNetwork.IsMasterClient && !spawnable.AdditionalData("bypassPermissions") && !PhotonPlayerDataHolder.GetLocalPlayerData("CanSpawnableSpawn", true))
                return null;
            
            // get spawn position
            Vector3 spawnPos = new();
            // Spawn points are only consulted without a position override. Occupied points are
            // turned red as they are passed over, the first free one turns blue and supplies the
            // position, and points after it are not touched.
            if (!spawnParams.overridePosition.flag) {
                bool inPoint = false;
                foreach (ObjectSpawnPointDetection point in AvailableSpawnPoints) {
                    if (point.HasObjectInside) point.SetRed();
                    else {
                        point.SetBlue();
                        spawnPos = point.ThisSpawnPoint.position;
                        inPoint = true;
                        break;
                    }
                }
                // No free point means no bubble is created and the caller gets null.
                if (!inPoint) return null;
            }
            spawnPos = spawnParams.overridePosition.flag ? spawnParams.overridePosition.value : spawnPos;
            
            // get spawn rotation
            Quaternion spawnRot;
            // Rotation priority is explicit override, then autoFace (head yaw unsnapped), then
            // identityRot, then head yaw snapped to a cardinal direction.
            if (spawnParams.overrideRotation.flag) {
                spawnRot = spawnParams.overrideRotation.value;
            } else if (spawnable.AdditionalData("autoFace")) {
                float headY = LocalPlayerManager.GetInstance.GetLocalHead.transform.rotation.eulerAngles.y + 180; // +180 to ensure the spawnable faces forward instead of behind the player
                spawnRot = Quaternion.Euler(0, headY, 0);
            } else {
                if (spawnable.AdditionalData("identityRot")) {
                    spawnRot = Quaternion.identity;
                } else {
                    float headY = LocalPlayerManager.GetInstance.GetLocalHead.transform.rotation.eulerAngles.y + 180; // +180 to ensure the spawnable faces forward instead of behind the player
                    // For example, a head yaw of 30 gives 210, which is 30 from 180 and 60 from
                    // 270, so the bubble faces 180.
                    float snapped = SnapToCardinalDirection(headY); // snap it
                    spawnRot = Quaternion.Euler(0, snapped, 0);
                }
            }

            string spawnerName = impostorPrefab.name;
            if (spawnable.AdditionalData("useAiBubble")) spawnerName = impostorPrefabAI.name;
            
            // spawn the spawnable creation entity (TM) and init it.
            SelectionBubble thisBubble = PhotonNetwork.Instantiate(spawnerName, spawnPos, spawnRot).GetComponent<SelectionBubble>(); // this creates an object for all users with some network stuff

            // The local copy sets NewScale directly. The other clients get the new scale and the
            // original scale through the "sync_scale" telegram.
            if (spawnParams.overrideScale.flag) {
                thisBubble.NewScale = spawnParams.overrideScale.value; // set current scale locally
                thisBubble.photonView.SendTelegram("sync_scale", RpcTarget.Others, spawnParams.overrideScale.value, thisBubble.originalScale); // set scale for others, also send original so best effort will have a clear "zeroed" state
            }
            
            string prettyName = spawnParams.overridePrettyName.flag ? spawnParams.overridePrettyName.value : null;
            // This local shadows the field of the same name and is what InitBubble receives.
            bool spawnLocked = spawnParams.overrideSpawnLocked.flag ? spawnParams.overrideSpawnLocked.value : this.spawnLocked;

            // The spawn-time inclusion check repeats the menu rule for non-internal collections. A
            // spawnable not allowed in the current module keeps its bubble but is initialised as
            // the unknown spawnable.
            if (spawnable.Collection.CollectionID != "internal") {
                if (VXRLDownloadState.Instance && VXRLDownloadState.Instance.CurrentModule != null) {
                    if (OfficialSpawnableListHolder.IncludeDevCollections && spawnable.Collection.IsDevCollection) {
                        // allowed to spawn
                    } else if (!spawnable.Collection.InclusionTags.Any((incTag) => VXRLDownloadState.Instance.CurrentModule.SpawnableInclusionTags.Contains(incTag))) {
                        // not allowed to spawn
                        combinedID = "internal:internal_unknown_spawnable";
                        if (!OfficialSpawnableListHolder.Spawnables.ContainsKey(combinedID)) {
                            Debug.LogError($"Spawnable not found: {combinedID}");
                            return null;
                        }
                    }
                }
            }

            // Uses the final ID, so a substituted spawn is marked as the unknown spawnable, not
            // the requested one.
            NexusAssignmentManager.MarkSpawnableComplete(combinedID);

            bool spawnedViaLayout = spawnParams.spawnedViaLayout.flag && spawnParams.spawnedViaLayout.value;

            var metricJson = new SerializableDictionary<string, object> { { "spawnableID", combinedID }, { "spawnedViaLayout", spawnedViaLayout } };
            
            // The module ID is added to the metric only when a module is loaded.
            if (VXRLDownloadState.Instance && VXRLDownloadState.Instance.CurrentModule != null) metricJson.Add("moduleID", VXRLDownloadState.Instance.CurrentModule.ModuleID);
            VXRLInternalMetricsTracker.Send("spawn_spawnable", metricJson);

            // Any exception from the lab report is swallowed so logging cannot stop the bubble
            // from being initialised below.
            try {
                if (LabReport.Instance) {
                    string name = string.IsNullOrEmpty(prettyName) ? spawnable.SpawnableName : prettyName;
                    LabReport.Instance.AddWithTimeStamp($"User spawned spawnable \"{name}\"" + (spawnedViaLayout ? " from a layout" : ""));
                }
            } catch {
                // ignored
            }
            // Runs last, after every substitution, so the bubble receives the resolved ID,
            // creator, lock state, pretty name and extra type/data pairs.
            thisBubble.InitBubble(combinedID, creator, spawnLocked, prettyName, extraData);
            
            return thisBubble;
        }
    
        private static readonly RaiseEventOptions syncREOption = new() {
            CachingOption = EventCaching.AddToRoomCache, // so new players will receive this one
            Receivers = ReceiverGroup.All // NOT MasterClient, like deletion event, or this event will never update!
        };
        
        /// <summary>
        /// Every client, including players who join later and get the event from the room cache,
        /// re-runs FindObservables on the view with this ID.
        /// </summary>
        public static void SyncObservables(int newPrefabViewID) {
            // send this update to all players so that master has the authority problems solved, and everyone is updated.
            PhotonNetwork.RaiseEvent((byte)VXRLayoutEventItemizationPool.CustomEventTypes.SpawnoidSync, newPrefabViewID, syncREOption, SendOptions.SendReliable);
        }

        /// <summary>
        /// Delete requests go only to the master client, which does the network destroy.
        /// </summary>
        private static readonly RaiseEventOptions deleteREOption = new() {
            Receivers = ReceiverGroup.MasterClient
        };
        
        /// <summary>
        /// Looks up the bubble for a spawned object through SelectionBubble.Registry and sends its
        /// delete event.
        /// </summary>
        public static void DeleteSpawnable(GameObject spawnable) {
            DeleteSpawnable(SelectionBubble.Registry[spawnable].Bubble);
        }
        
        public static void DeleteSpawnable(SelectionBubble bubble) {
            // Sends only the view ID. The object is removed later, when the master's LateUpdate
            // drains the deletion queue.
            PhotonNetwork.RaiseEvent((byte)VXRLayoutEventItemizationPool.CustomEventTypes.SpawnoidDelete, bubble.gameObject.GetPhotonView().ViewID, deleteREOption, SendOptions.SendReliable);
        }
        
        public override void OnEnable() {
            // Paired with the removal in OnDisable so a disabled spawner stops handling sync and
            // delete events.
            PhotonNetwork.NetworkingClient.EventReceived += RaiseEventReceived;
        }

        public override void OnDisable() {
            PhotonNetwork.NetworkingClient.EventReceived -= RaiseEventReceived;
        }

        private static void RaiseEventReceived(EventData photonEvent) {
            byte eventCode = photonEvent.Code;
            switch (eventCode) {
                case (byte)VXRLayoutEventItemizationPool.CustomEventTypes.SpawnoidSync: {
                    // A view ID with no local view, for example one not yet created or already
                    // destroyed, is ignored.
                    PhotonView view = PhotonView.Find((int)photonEvent.CustomData);
                    if (view) view.FindObservables(sync: true);
                    
                    break;
                }
                case (byte)VXRLayoutEventItemizationPool.CustomEventTypes.SpawnoidDelete: {
                    int spawnoidID = (int)photonEvent.CustomData;
                    // The handler is static but the queue belongs to the instance, so the ID is
                    // dropped if Instance is not set.
                    if (Instance) {
                        Instance.deletionQueue.Enqueue(spawnoidID);
                    }
                    
                    break;
                }
            }
        }

        /// <summary>
        /// Filled by RaiseEventReceived and drained only by LateUpdate, which spreads network
        /// destroys over frames.
        /// </summary>
        private readonly Queue<int> deletionQueue = new();

        private void LateUpdate() {
            // At most 30 destroys per frame. For example, 75 queued IDs are handled as 30, 30 and
            // 15 over three frames.
            var deleteCount = Mathf.Min(30, deletionQueue.Count);
            for (int i = 0; i < deleteCount; i++) {
                PhotonView view = PhotonNetwork.GetPhotonView(deletionQueue.Dequeue());
                // An ID whose view no longer exists is still removed from the queue, so it is
                // never retried.
                if (!view) continue;
                
                GameObject spawnable = view.gameObject;
                // The bubble's hand grab is released before the object is destroyed.
                SelectionBubble.Registry[spawnable.transform].Bubble.ForceAutohandRelease();
                
                PhotonNetwork.Destroy(spawnable);
            }
        }
        
        public void StartSearch(string searchQuery) {
            StartNewMenuPopulation(SearchInternal, searchQuery, "");
        }
        
        private void PopulateMenu(string collectionID, string subcategoryID) {
            StartNewMenuPopulation(PopulateMenuInternal, collectionID, subcategoryID);
        }

        private int currentPopulationVersion = 0;

        /// <summary>
        /// Runs one population at a time. Each call takes a new version number, and an older
        /// population notices the mismatch at its next check, throws OperationCanceledException and
        /// ends silently in the catch below.
        /// </summary>
        private async void StartNewMenuPopulation(Func<int, string, string, Task> populateMethod, string param1, string param2) {
            // The incremented value becomes this run's token. Populate methods compare it with
            // currentPopulationVersion to know when they have been replaced.
            int populationVersion = Interlocked.Increment(ref currentPopulationVersion);
            
            try {
                // clear any currently shown buttons
                if (_spawnableButtonList.Count > 0) {
                    foreach (SpawnableButton btn in _spawnableButtonList) {
                        Destroy(btn.gameObject);
                    }
                    _spawnableButtonList.Clear();
                }
                
                // The old buttons are already gone at this point, so the new population starts
                // from an empty pane.
                await populateMethod(populationVersion, param1, param2);
            }
            catch (OperationCanceledException) {
                // Expected when a new population starts while this one is running
                // Just clean up silently
            }
        }
        
        /// <summary>
        /// Whitespace-only queries fire searchIsBlank and add no buttons. Any other query fires
        /// searchIsNotBlank and lists every visible spawnable that matches.
        /// </summary>
        private async Task SearchInternal(int version, string searchQuery, string __nothing) {
            if (string.IsNullOrWhiteSpace(searchQuery)) {
                VXRLMenu.NonLobby.SpawnableMenuLinker.searchIsBlank?.Invoke();
                return;
            }

            VXRLMenu.NonLobby.SpawnableMenuLinker.searchIsNotBlank?.Invoke();
            
            int batchSize = 20;
            int batchCount = 0;
            
            foreach (KeyValuePair<string, VXRLSpawnableInfo> k in OfficialSpawnableListHolder.Spawnables) {
                // Checked before each spawnable so a replaced search stops before adding another
                // button.
                if (version != currentPopulationVersion) throw new OperationCanceledException();

                if (k.Value.IsHidden) continue;

                // Same visibility rule as the collection list: dev collections when allowed,
                // otherwise at least one shared inclusion tag.
                if (OfficialSpawnableListHolder.IncludeDevCollections && k.Value.Collection.IsDevCollection) {
                    // allowed to show
                } else if (!k.Value.Collection.InclusionTags.Any((tag) => VXRLDownloadState.Instance.CurrentModule.SpawnableInclusionTags.Contains(tag))) {
                    // not allowed to show
                    continue;
                }

                bool q = false;
                // The query is lowercased and split on spaces, and every non-empty word must
                // match. For example, "red chair" lists a spawnable only if both "red" and "chair"
                // appear in its name, its translated name or a tag.
                var search = searchQuery.ToLower().Split(' ');

                foreach (var miniSearch in search) {
                    if (string.IsNullOrWhiteSpace(miniSearch)) continue;
                
                    q = k.Value.SpawnableName.ToLower().Contains(miniSearch) ||
                        VXRLTranslationHandler.Translate(k.Value.TranslationKey).ToLower().Contains(miniSearch) ||
                        k.Value.Tags.Any((tag) => tag.ToLower().Contains(miniSearch));
                    
                    // The first word that fails stops the check, leaving q false for this
                    // spawnable.
                    if (q == false) break;
                }
                
                if (q) {
                    CreateSpawnableButton(k.Value);
                    batchCount++;
                    
                    // After every 20 buttons the loop waits one frame, then checks the version
                    // again, because another population may have started during that frame.
                    if (batchCount % batchSize == 0) {
                        await Awaitable.NextFrameAsync();
                        if (version != currentPopulationVersion) throw new OperationCanceledException();
                    }
                }
            }
        }
        
        /// <summary>
        /// Lists the spawnables of one collection and subcategory in batches of 20 per frame. It
        /// also closes the create-layout window and deselects any layout.
        /// </summary>
        private async Task PopulateMenuInternal(int version, string collectionID, string subcategoryID) {
            VXRLMenu.NonLobby.SpawnableCollectionListingManager.userFilesNotReady.SetActive(false);
            VXRLMenu.NonLobby.LayoutLinker.CloseCreateLayoutWindow();
            VXRLMenu.NonLobby.LayoutLinker.DeselectLayout();

            int batchSize = 20;
            int batchCount = 0;
            
            var collection = OfficialSpawnableListHolder.Collections[collectionID];

            // create backbutton if needed
            {
                if (collection != null) {
                    // Without "subcategoriesAreLast" the folder buttons come before the
                    // collection's spawnables; with it they come after.
                    if (!collection.AdditionalData("subcategoriesAreLast")) CreateBackButton();
                }
            }
            
            // populate with buttons
            foreach (KeyValuePair<string, VXRLSpawnableInfo> k in OfficialSpawnableListHolder.Spawnables) {
                if (version != currentPopulationVersion) throw new OperationCanceledException();

                if (k.Value.Collection.CollectionID != collectionID) continue;
                if (k.Value.IsHidden) continue;
                // A non-null subcategory keeps only spawnables whose SubcategoryID equals it
                // exactly.
                if (subcategoryID != null && k.Value.SubcategoryID != subcategoryID) continue;
                
                CreateSpawnableButton(k.Value);
                batchCount++;
                
                if (batchCount % batchSize == 0) {
                    await Awaitable.NextFrameAsync();
                    if (version != currentPopulationVersion) throw new OperationCanceledException();
                }
            }
            
            // create backbutton if needed
            {
                if (collection != null) {
                    if (collection.AdditionalData("subcategoriesAreLast")) CreateBackButton();
                }
            }

            // Adds one folder button per subcategory of the collection, but only in the top-level
            // view reached with an empty subcategory.
            void CreateBackButton() {
                if (subcategoryID != null && subcategoryID == "") {
                    foreach (string collectionSubcategoryID in collection.SubcategoryIDs) {
                        SpawnableButton spawnableButton = Instantiate(Linker.SpawnableButtonPrefab, Linker.SpawnableContent);
                        spawnableButton.gameObject.SetActive(true);
            
                        spawnableButton.SetUI("spawnablesubcategory_" + collectionSubcategoryID, collectionSubcategoryID, SpawnableButton.TextColor.BLACK, SpawnableButton.TextLocation.CENTERED, SpawnableButton.ButtonColor.YELLOW, SpawnableButton.ButtonShape.FOLDER);
                        _spawnableButtonList.Add(spawnableButton);
                        
                        // Selects the subcategory listing by the "collection/subcategory"
                        // identifier set in GenerateSpawnableMenu.
                        spawnableButton.Button.onClick.AddListener(()=> VXRLMenu.NonLobby.SpawnableCollectionListingManager.SelectCollection(collectionID + "/" + collectionSubcategoryID));
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the pane in one pass for the folder in
        /// userFileCollectionManager.SelectedFolder. Folder buttons change SelectedFolder and call
        /// this method again.
        /// </summary>
        private void PopulateUserFiles() {
            VXRLMenu.NonLobby.SpawnableCollectionListingManager.userFilesNotReady.SetActive(false);
            VXRLMenu.NonLobby.LayoutLinker.CloseCreateLayoutWindow();
            VXRLMenu.NonLobby.LayoutLinker.DeselectLayout();
            
            if (_spawnableButtonList.Count > 0) {
                foreach (SpawnableButton btn in _spawnableButtonList) {
                    Destroy(btn.gameObject);
                }
                _spawnableButtonList.Clear();
            }

            // While user files are not ready, the pane stays empty and the not-ready indicator is
            // shown instead.
            if (!userFileCollectionManager.isReady) {
                VXRLMenu.NonLobby.SpawnableCollectionListingManager.userFilesNotReady.SetActive(true);
                return;
            }

            // Get current folder path, ensuring it's relative to the workspace root.
            string currentFolderPath = userFileCollectionManager.SelectedFolder ?? "";

            // Add '..' navigation button if we're not at the root.
            if (!string.IsNullOrEmpty(currentFolderPath)) {
                // The parent is everything before the last slash. For example, "a/b" gives "a",
                // and "a" gives the root "".
                int lastSlash = currentFolderPath.LastIndexOf('/');
                string parentFolder = lastSlash == -1 ? "" : currentFolderPath.Substring(0, lastSlash);

                var goUpBtn = Instantiate(Linker.SpawnableButtonPrefab, Linker.SpawnableContent);
                    goUpBtn.gameObject.SetActive(true);
                
                    goUpBtn.SetUI(null, "..", SpawnableButton.TextColor.WHITE, SpawnableButton.TextLocation.CENTERED, SpawnableButton.ButtonColor.DARK, SpawnableButton.ButtonShape.FOLDER);
                    _spawnableButtonList.Add(goUpBtn);

                    // parentFolder is captured per rebuild, so this button always goes up from the
                    // folder shown when it was made.
                    goUpBtn.Button.onClick.AddListener(() => {
                        userFileCollectionManager.SelectedFolder = parentFolder;
                        PopulateUserFiles(); // Re-populate with the new folder
                    });
            }

            // Identify and display subfolders and files in the current folder
            HashSet<string> subfolderNames = new HashSet<string>();
            List<UserFileCollectionManager.SpawnableUserFileInfo> filesInCurrentFolder = new List<UserFileCollectionManager.SpawnableUserFileInfo>();

            // At the root every file matches. Otherwise a file matches its own folder or a folder
            // beneath it; the "/" suffix keeps a sibling such as "a/bc" from matching the current
            // folder "a/b".
            foreach (var file in userFileCollectionManager.spawnableUserFiles) {
                // Check if the file's source folder starts with the current folder path
                if (string.IsNullOrEmpty(currentFolderPath) || file.sourceFolder == currentFolderPath || file.sourceFolder.StartsWith(currentFolderPath + "/")) {
                    string relativePath;
                    if (!string.IsNullOrEmpty(currentFolderPath)) {
                        // Remove the current folder path prefix and any leading slash
                        relativePath = file.sourceFolder.Substring(currentFolderPath.Length).TrimStart('/');
                    } else {
                        // At the root the whole sourceFolder is already relative.
                        relativePath = file.sourceFolder;
                    }

                    // An empty relative path means the file sits directly in the current folder.
                    if (string.IsNullOrEmpty(relativePath)) {
                        // This file is directly in the current folder
                        filesInCurrentFolder.Add(file);
                    } else {
                        // This file is in a subfolder of the current folder
                        int firstSlashInRelativePath = relativePath.IndexOf('/');
                        string subfolderName;
                        // Only the first path segment becomes a folder button. For example,
                        // current "a/b" with sourceFolder "a/b/c/d" gives relative "c/d" and
                        // subfolder "c".
                        if (firstSlashInRelativePath == -1) {
                            subfolderName = relativePath; // The entire relative path is the first-level subfolder
                        } else {
                            subfolderName = relativePath.Substring(0, firstSlashInRelativePath); // Take up to the first slash
                        }
                        // The set stores each subfolder once, however many files lie under it.
                        subfolderNames.Add(subfolderName);
                    }
                }
            }

            // Create buttons for identified subfolders
            foreach (string subfolderName in subfolderNames.OrderBy(f=>f)) {
                // Construct the full path for this subfolder button
                string subfolderPath = string.IsNullOrEmpty(currentFolderPath) ? subfolderName : currentFolderPath + "/" + subfolderName;

                // With current folder "a/b", the folder button "c" sets SelectedFolder to "a/b/c";
                // at the root it sets just "c".
                var folderBtn = Instantiate(Linker.SpawnableButtonPrefab, Linker.SpawnableContent);
                    folderBtn.gameObject.SetActive(true);
                
                    folderBtn.SetUI(null, subfolderName, SpawnableButton.TextColor.BLACK, SpawnableButton.TextLocation.CENTERED, SpawnableButton.ButtonColor.YELLOW, SpawnableButton.ButtonShape.FOLDER);
                    _spawnableButtonList.Add(folderBtn);

                    folderBtn.Button.onClick.AddListener(() => {
                        userFileCollectionManager.SelectedFolder = subfolderPath;
                        PopulateUserFiles(); // Re-populate with the new folder
                    });
            }
            
            // Render buttons for files found directly in the current folder
            foreach (var userFile in filesInCurrentFolder.OrderBy(f=>f.name)) {
                var spawnableButton = Instantiate(Linker.SpawnableButtonPrefab, Linker.SpawnableContent);
                spawnableButton.gameObject.SetActive(true);

                // Extract file type from internalID
                string[] parts = userFile.internalID.Split('_');
                // The type is the last underscore-separated piece of internalID, for example
                // "x_image" gives "image". An ID without underscores uses the whole string.
                string fileTypeSuffix = parts[parts.Length - 1];

                // Unknown types get the blank placeholder. "gif" shares the image icon.
                Texture2D icon = fileTypeSuffix switch {
                    "image" => PlaceholderImages.Image,
                    "pdf" => PlaceholderImages.Pdf,
                    "audio" => PlaceholderImages.Music,
                    "video" => PlaceholderImages.Video,
                    "model" => PlaceholderImages.Model,
                    "quiz" => PlaceholderImages.Quiz,
                    "gif" => PlaceholderImages.Image,
                    _       => PlaceholderImages.Blank
                };

                // A zero-width space separates the name from the extension in the label without
                // showing as a visible character.
                spawnableButton.SetUI(null, userFile.GetFileNameWithoutExtension()+'\u200B'+userFile.GetFileExtension(true), SpawnableButton.TextColor.BLACK, SpawnableButton.TextLocation.CENTERED, SpawnableButton.ButtonColor.LIGHT, SpawnableButton.ButtonShape.BOX, icon);
                _spawnableButtonList.Add(spawnableButton);

                // SpawnFile is a local function that captures this iteration's userFile, so each
                // button spawns its own file.
                spawnableButton.Button.onClick.AddListener(SpawnFile);
                continue;
                
                void SpawnFile() {
                    var spawnParams = new SpawnParams();
                    // The file's name becomes the bubble's pretty name and the lab-report label.
                    spawnParams.overridePrettyName = userFile.name;

                    string[] partsInner = userFile.internalID.Split('_');
                    string fileTypeSuffixInner = partsInner[partsInner.Length - 1];
                    
                    // The type is chosen by the same suffix rule as the icon. The path and
                    // mimeType are both passed through ApplyXor(90) and sent as the extra data
                    // that InitBubble receives.
                    var dataSpawner = fileTypeSuffixInner switch {
                        "image" => (typeof(SpawnableUserFileImage), new object[] { userFile.path.ApplyXor(90), userFile.mimeType.ApplyXor(90) }), // all of these use the same two sets of data, because
                        "pdf"   => (typeof(SpawnableUserFilePDF), new object[] { userFile.path.ApplyXor(90), userFile.mimeType.ApplyXor(90) }), // the visual spawnable are seperated however.
                        "audio" => (typeof(SpawnableUserFileAudio), new object[] { userFile.path.ApplyXor(90), userFile.mimeType.ApplyXor(90) }),
                        "video" => (typeof(SpawnableUserFileVideo), new object[] { userFile.path.ApplyXor(90), userFile.mimeType.ApplyXor(90) }),
                        "model" => (typeof(SpawnableUserFileModel), new object[] { userFile.path.ApplyXor(90), userFile.mimeType.ApplyXor(90) }),
                        "quiz"  => (typeof(SpawnableUserFileQuiz), new object[] { userFile.path.ApplyXor(90), userFile.mimeType.ApplyXor(90) }),
                        "gif"   => (typeof(SpawnableUserFileGif), new object[] { userFile.path.ApplyXor(90), userFile.mimeType.ApplyXor(90) }),
                        _       => (typeof(SpawnableUserFile), new object[] { userFile.path.ApplyXor(90), userFile.mimeType.ApplyXor(90) })
                    };
                    
                    (string DeviceFingerprint, string UserID) creator = (VXRLDeviceManager.DeviceFingerprint, VXRAccount.NexusUserId);
                    // The spawnable ID is "internal:" plus internalID. Position is not overridden,
                    // so this spawn needs a free table point like any other.
                    CreateSpawnable("internal:"+userFile.internalID, creator, spawnParams, dataSpawner);
                }
            }
        }
        
        /// <summary>
        /// Rebuilds the pane with a create-layout button followed by one button per known layout.
        /// </summary>
        private void PopulateLayouts() {
            VXRLMenu.NonLobby.SpawnableCollectionListingManager.userFilesNotReady.SetActive(false);
            
            VXRLMenu.NonLobby.LayoutLinker.CloseCreateLayoutWindow();
            VXRLMenu.NonLobby.LayoutLinker.DeselectLayout();
            
            if (_spawnableButtonList.Count > 0) {
                foreach (SpawnableButton btn in _spawnableButtonList) {
                    Destroy(btn.gameObject);
                }
                _spawnableButtonList.Clear();
            }

            // While layouts are loading, the pane stays empty and the same not-ready indicator
            // used by user files is shown.
            if (OfficialLayoutListHolder.LoadingLayouts) {
                VXRLMenu.NonLobby.SpawnableCollectionListingManager.userFilesNotReady.SetActive(true);
                return;
            }

            {
                // The create button is always first, and clicking it only opens the create-layout
                // window.
                var button = Instantiate(Linker.SpawnableButtonPrefab, Linker.SpawnableContent);
                button.gameObject.SetActive(true);
                
                button.SetUI("vxrlmenu_spawnables_layout_create_new_btn", "Create New Layout", SpawnableButton.TextColor.BLACK, SpawnableButton.TextLocation.CENTERED, SpawnableButton.ButtonColor.GREEN, SpawnableButton.ButtonShape.BOX);
                _spawnableButtonList.Add(button);
                
                button.Button.onClick.AddListener(OnClick);

                void OnClick() {
                    VXRLMenu.NonLobby.LayoutLinker.OpenCreateLayoutWindow();
                }
            }
            
            foreach (VXRLLayoutInfo layout in OfficialLayoutListHolder.Layouts.Values) {
                var spawnableButton = Instantiate(Linker.SpawnableButtonPrefab, Linker.SpawnableContent);
                spawnableButton.gameObject.SetActive(true);

                var color = SpawnableButton.ButtonColor.LIGHT;
                // Version 8 is shown in the light colour, higher versions in red and lower
                // versions in yellow.
                if (layout.Version > 8) {
                    color = SpawnableButton.ButtonColor.RED;
                } else if (layout.Version < 8) {
                    color = SpawnableButton.ButtonColor.YELLOW;
                }
                
                spawnableButton.SetUI(null, layout.FileName+'\u200B'+".vxrl", SpawnableButton.TextColor.BLACK, SpawnableButton.TextLocation.TOP, color, SpawnableButton.ButtonShape.BOX);
                spawnableButton.LayoutLocationUI(layout);
                _spawnableButtonList.Add(spawnableButton);
                
                // Layouts above version 8 get no click listener, so they are shown but cannot be
                // selected.
                if (layout.Version <= 8) spawnableButton.Button.onClick.AddListener(()=>VXRLMenu.NonLobby.LayoutLinker.SelectLayout(layout.LayoutID));
            }
        }
        
        /// <summary>
        /// Affects only bubbles spawned afterwards without an overrideSpawnLocked flag.
        /// </summary>
        public void SpawnLockedToggle(bool locked) {
            spawnLocked = locked;
        }

        /// <summary>
        /// Sends a delete event for every registered bubble created by the local player, or for
        /// every bubble when ignoreOwnership is true.
        /// </summary>
        public static void DeleteAll(bool ignoreOwnership) {
            // ToArray takes a copy of the registry's bubbles, so the loop runs over a fixed list.
            foreach (SelectionBubble selection in SelectionBubble.Registry.Select((entry) => entry.Bubble).ToArray()){
                if (Equals(selection.GetInstanceCreator(), PhotonNetwork.LocalPlayer) || ignoreOwnership) DeleteSpawnable(selection);
            }
        }
    }
}
