/*
 * Loads an experience record from the web API by id, remaps its environment and avatar keys, and
 * hands it to the lesson or conversation loader. It also handles restart, the return to the
 * catalog and player placement. StartRequestExperienceData fetches the record as a JObject into
 * _experienceData. SendDataToDeserializer reads its version to pick the key paths, remaps them
 * through a downloaded keymap file, and chooses a loader from its type. Failures show an error and
 * run ResetCatalogCountdown, which reopens the catalog after three seconds and clears the record,
 * id, name, Version and Legacy. A restart carries the id across on a separately created
 * ExperienceRestarter object that Start picks up.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using NaughtyAttributes;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Threading.Tasks;
using BrabeMex.Startup;


namespace AIPlayer
{
    public class ExperienceDeserializer : MonoBehaviour
    {

        /// <summary>
        /// Each bundle listed here is unloaded together with its loaded assets in OnDestroy, and
        /// the list is then emptied.
        /// </summary>
        public List<AssetBundle> loadedAssetBundles = new List<AssetBundle>();
        public LessonDeserializer lessonDeserializer;
        public ConversationDeserializer conversationDeserializer;


        [Header("Experience Data")]
        private JObject _experienceData;
        /// <summary>
        /// Set when a request starts; it is the id passed to the loaders, the completion mark,
        /// RestUtility and the restarter.
        /// </summary>
        private string _experienceId;
        private string _experienceName;
        /// <summary>
        /// Version is 1 or 2 for those version strings and 0 for any other value; Legacy is true
        /// for 1 and for other values, false only for 2.
        /// </summary>
        public int Version;
        public bool Legacy;

        [Header("Testing ")]
        [Tooltip("Use when JSON is too large to read in the editor")]
        public bool writeExperienceDataToFile;
        public string experienceDataFileName;
        [SerializeField]
        private InRoomPiloting inRoomPilotingRef;
        public GameObject emergencyLight;
        [Header("Primary References")]
        public static ExperienceDeserializer Instance { get; private set; }
        public ExperienceDescriptionPage entryDescriptionPage;
        public GameObject catalogParent;
        public GameObject loadingArea;
        [SerializeField]
        private LessonPlayerMover playerMover;


        public string ExperienceId { get { return _experienceId; } }
        public string ExperienceName { get { return _experienceName; } }
        void Awake()
        {
            // Ensure only one instance exists
            if (Instance != null && Instance != this)
            {
                Destroy(this);
                return;
            }

            Instance = this;
        }

        // Requests data from web service, sends to correct deserializer after model data
        // Can also be used to reload into the same experience
        public void StartRequestExperienceData(string id)
        {
            // While a record is stored, new requests are ignored until ResetCatalogCountdown
            // clears it, so repeated calls during a load do nothing.
            if (_experienceData != null)
            {
                return;
            }
            _experienceId = id;
            RequestExperienceData(_experienceId);
            // RequestExperienceData is async void, so it runs up to its first await and then
            // returns; this message then shows while the response is pending.
            LoadingScreenManager.Instance.ShowLoadingMessage("Loading experience data...");
        }

        async void RequestExperienceData(string id)
        {
            string url = VXRAPI.baseURL + "lessons/" + id;
            UnityWebRequest www = UnityWebRequest.Get(url);

            // Send the request and wait for a response
            RestUtility.SetNexusToken(VXRAccount.Instance.apiKey.token);
            // Exceptions from the dispatch, including those raised after the await resumes, land
            // in the catch below, which shows the error and schedules the catalog reset.
            try
            {
                var response = await RestUtility.DispatchRequest(RestUtility.HttpMethod.GET, url);
                // Only a JSON object is accepted; an array, a plain value or a null response is
                // reported as an unexpected format.
                if (response is JObject responseAsJObject)
                {
                    _experienceData = responseAsJObject;
                    // Called without data, so it reads the record just stored; being async void
                    // and not awaited, it returns at its first keymap await, so the next two calls
                    // run before any loader gets the record.
                    SendDataToDeserializer();
                    RestUtility.SetExperienceID(_experienceId);
                    ExperienceSessionManager.Instance.CheckForSavedExperienceData();
                }
                else
                {
                    Debug.LogError($"Unexpected response type: {response?.GetType().Name ?? "null"}");
                    LoadingScreenManager.Instance.ShowErrorMessage($"Error: failed fetching experience data: {id}", "Unexpected response format");
                    StartCoroutine(ResetCatalogCountdown());
                }
            }
            catch (System.Exception ex)
            {
                Debug.LogError($"RequestExperienceData failed: {ex.Message}");
                LoadingScreenManager.Instance.ShowErrorMessage($"Error: failed fetching experience data: {id}", ex.Message);
                StartCoroutine(ResetCatalogCountdown());
            }
        }

        public async void SendDataToDeserializer(string data = null)
        {
            try
            {
            // With data given, that text replaces the stored record; without it, the record from
            // the web request is used. The try also covers the awaited keymap lookups, so an
            // exception there reaches the error path too.
            if (data != null)
            {
                _experienceData = JObject.Parse(data);
            }
            _experienceName = _experienceData["title"].Value<string>();
            // Check for legacy key mapping (up to version 2)
            switch ((string)_experienceData["version"])
            {
                // A missing version casts to null and takes the default branch, which reads the
                // first element of an avatars array; versions 1 and 2 read a single avatar object
                // instead.
                case ("1"):
                    Version = 1;
                    // Each MapKeys call downloads the keymap file again, so every load makes two
                    // keymap requests, one per key.
                    _experienceData["environment"] = await MapKeys((string)_experienceData["environment"], "environment_mappings");
                    _experienceData["avatar"]["variant"] = await MapKeys((string)_experienceData["avatar"]["variant"], "avatar_mappings");
                    Legacy = true;
                    break;
                case ("2"):
                    Version = 2;
                    _experienceData["environment"] = await MapKeys((string)_experienceData["environment"], "environment_mappings");
                    _experienceData["avatar"]["variant"] = await MapKeys((string)_experienceData["avatar"]["variant"], "avatar_mappings");
                    Legacy = false;
                    break;
                default:
                    Version = 0;
                    _experienceData["environment"] = await MapKeys((string)_experienceData["environment"], "environment_mappings");
                    _experienceData["avatars"][0]["variant"] = await MapKeys((string)_experienceData["avatars"][0]["variant"], "avatar_mappings");
                    Legacy = true;
                    break;
            }

            switch ((string)_experienceData["type"])
            {
                // Only "lesson" goes to the lesson loader; "general", "patient" and "conversation"
                // all go to the conversation loader. Each loader's GameObject is activated before
                // it receives the id and record.
                case ("lesson"):
                    lessonDeserializer.gameObject.SetActive(true);
                    lessonDeserializer.LoadData(_experienceId, _experienceData);
                    break;
                case ("general"):
                    conversationDeserializer.gameObject.SetActive(true);
                    conversationDeserializer.LoadData(_experienceId, _experienceData);
                    break;
                case ("patient"):
                    conversationDeserializer.gameObject.SetActive(true);
                    conversationDeserializer.LoadData(_experienceId, _experienceData);
                    break;
                case ("conversation"):
                    conversationDeserializer.gameObject.SetActive(true);
                    conversationDeserializer.LoadData(_experienceId, _experienceData);
                    break;
                default:
                    LoadingScreenManager.Instance.ShowErrorMessage($"Error: unknown experience type: {_experienceData["type"]}", "");
                    StartCoroutine(ResetCatalogCountdown());
                    break;
            }

            Debug.Log("Updated Experience Data: " + JsonConvert.SerializeObject(_experienceData));

            NexusAssignmentManager.MarkAILessonComplete(_experienceId);
            SendMetricToNexus("Entered AI Conversation: ");
            }
            catch (System.Exception ex)
            {
                Debug.LogError($"SendDataToDeserializer failed: {ex.Message}");
                LoadingScreenManager.Instance.ShowErrorMessage($"Error: failed loading experience data: {_experienceId}", ex.Message);
                StartCoroutine(ResetCatalogCountdown());
            }
        }

        /// <summary>
        /// Fetches the keymap JSON and returns the value stored under key in the section named by
        /// type, polling the request once per frame. If that section exists but lacks the key, for
        /// example key "E" under "environment_mappings", the method returns "E" unchanged. A failed
        /// request shows an error and also returns key, so loading goes on with the unmapped value.
        /// A missing section makes the second indexing throw, and the caller's try handles that.
        /// </summary>
        private async Task<string> MapKeys(string key, string type)
        {
            string url = VXRAPI.versioningUrl + "v1_keymaps.json";

            UnityWebRequest request = UnityWebRequest.Get(url);

            var asyncOperation = request.SendWebRequest();
            while (!asyncOperation.isDone)
            {
                await Awaitable.NextFrameAsync();
            }

            if (request.result == UnityWebRequest.Result.Success)
            {
                JObject keymaps = JObject.Parse(request.downloadHandler.text);
                if (keymaps[type][key] != null)
                {
                    return (string)keymaps[type][key];
                }
                else
                {
                    return key;
                }
            }
            else
            {
                LoadingScreenManager.Instance.ShowErrorMessage("Error: failed fetching version data: " + key, $"Status Code: {request.responseCode}");
                return key;
            }
        }

        public void WriteExperienceDataToFile(JObject experienceData)
        {
        }

        /// <summary>
        /// Unload(true) also destroys assets already loaded from each bundle. The exit metric uses
        /// the current _experienceName, which is null when no record was loaded or after a reset.
        /// </summary>
        void OnDestroy()
        {
            CleanupAssetBundles();
            SendMetricToNexus("Exited AI Conversation: ");
        }

        /// <summary>
        /// Hides the catalog, leaves the experience id on a new object named ExperienceRestarter,
        /// and pilots to the current module. That object is kept through scene loads, so Start of a
        /// later ExperienceDeserializer can find it by this exact name and request the same id. The
        /// id comes from the singleton, not necessarily this component.
        /// </summary>
        [Button]
        public void RestartExperience()
        {
            catalogParent.gameObject.SetActive(false);
            GameObject restarterObject = new GameObject("ExperienceRestarter");
            restarterObject.AddComponent<ExperienceRestarter>();
            restarterObject.GetComponent<ExperienceRestarter>().experienceId = Instance.ExperienceId;
            inRoomPilotingRef.PilotToModule(VXRLDownloadState.Instance.CurrentModule.ModuleID);
        }
        public void Start()
        {
            CheckForExperienceRestarter();
        }
        void CheckForExperienceRestarter()
        {
            // The restarter is destroyed before the request starts, so its id is used only once;
            // with no such object, Start leaves loading to other callers.
            if (GameObject.Find("ExperienceRestarter") != null)
            {
                string newExperienceId = GameObject.Find("ExperienceRestarter").GetComponent<ExperienceRestarter>().experienceId;
                Destroy(GameObject.Find("ExperienceRestarter"));
                StartRequestExperienceData(newExperienceId);
            }
        }

        public void ReturnToCatalog()
        {
            inRoomPilotingRef.PilotToModule(VXRLDownloadState.Instance.CurrentModule.ModuleID);
        }

        void CleanupAssetBundles()
        {
            foreach (AssetBundle bundle in loadedAssetBundles)
            {
                bundle.Unload(true);
            }
            loadedAssetBundles.Clear();
        }
        void SendMetricToNexus(string message)
        {
            // Unity's object truth test makes a missing or destroyed report skip the metric.
            if (LabReport.Instance)
            {
                LabReport.Instance.AddWithTimeStamp($"{message} {_experienceName}");
            }
        }

        /// <summary>
        /// Waits for PlayerSetupCoroutine to finish before destroying the singleton's catalog and
        /// loading area.
        /// </summary>
        public IEnumerator FinishLabsExperienceSetup(bool sitting = false, VXRLSitTrigger sitTrigger = null, Transform playerAnchor = null)
        {
            yield return StartCoroutine(PlayerSetupCoroutine(sitting, sitTrigger, playerAnchor));
            Destroy(Instance.catalogParent);
            Destroy(Instance.loadingArea);
        }

        /// <summary>
        /// sitTrigger is needed when sitting, and playerAnchor when not. When sitting, the wait is
        /// twice the teleport fade plus 0.1 s; a 0.5 s fade waits 1.1 s. Both paths end with the
        /// player frozen and both teleport sources inactive.
        /// </summary>
        public IEnumerator PlayerSetupCoroutine(bool sitting = false, VXRLSitTrigger sitTrigger = null, Transform playerAnchor = null)
        {
            LocalPlayerManager localPlayerManager = LocalPlayerManager.GetInstance;
            if (sitting)
            {
                sitTrigger.StartSitting();
                // Tell our Avatar not to do the default lerp adjustment that happens on Start()
                localPlayerManager.avatarController.SkipLerpToCorrectHeight();
                // Have the player point in the correct direction (only doing a partial fade for time efficiency)
                yield return new WaitForSeconds((localPlayerManager.Teleporter.TeleportFadeTime * 2.0f) + 0.1f);
            }
            else
            {
                // Manually teleport the player to the correct spot
                localPlayerManager.ManualTeleportPlayer(playerAnchor.position, playerAnchor.rotation);
            }

            // Freeze the player to disable movement
            localPlayerManager.SetFreezeState(LocalPlayerManager.FreezeReason.Other, shouldFreeze: true);

            // Disable teleport controls so the player can't override their position (starts active in inspector for editor reasons)
            localPlayerManager.TeleportSource.gameObject.SetActive(false);
            localPlayerManager.TeleportSourceWindows.gameObject.SetActive(false);
        }

        IEnumerator ResetCatalogCountdown()
        {
            // Close loading screen and reset catalog interface after 3 seconds
            yield return new WaitForSeconds(3);
            LoadingScreenManager.Instance.ResetLoading();
            CatalogManager.Instance.CloseEntryDescriptionPage();
            catalogParent.gameObject.SetActive(true);
            // Clearing the stored record is what lets StartRequestExperienceData accept the next
            // id.
            _experienceData = null;
            _experienceId = null;
            _experienceName = null;
            Version = 0;
            Legacy = false;
            yield return null;
        }

    }
}
