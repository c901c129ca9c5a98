/*
 * Holds the signed-in account and talks to the Nexus web API through UnityWebRequest. It handles
 * password or token login, a periodic session check, auto-login from a token saved in PlayerPrefs,
 * inventory, account info and logout. Every request is sent and then polled once per frame with
 * Awaitable.NextFrameAsync until it is done. Each login path first fetches account info with the
 * candidate token, and only then stores the key, sets IsLoggedIn and broadcasts OnLoginSuccessful
 * through VXRLCallbackDispatch; scene loads rebroadcast it. Key-value storage, user files and
 * assignments go to serialized Nexus manager components, and Android PermissionCallbacks track
 * microphone permission.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Estrada;
using JetBrains.Annotations;
using NaughtyAttributes;
using Photon.Pun;
using Photon.Voice.PUN;
using TMPro;
using UnityEngine;
using UnityEngine.Android;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

namespace BrabeMex.Startup
{
    public class VXRAccount : VXRLCallbacks
    {
        /// <summary>
        /// Set by the first Awake; later copies destroy their GameObject, so other code reaches the
        /// account through this field.
        /// </summary>
        public static VXRAccount Instance;

        /// <summary>
        /// True when the fetched account's email, lower-cased, is exactly demo; such logins never
        /// save the remember-me token.
        /// </summary>
        [ShowNativeProperty]
        public bool IsLoggedInDemoAccount => IsLoggedIn && accountInfo.email.ToLower() == "demo";

        /// <summary>
        /// Uses All, which is true for an empty list, so a logged-in account with no purchases also
        /// counts as a demo product.
        /// </summary>
        [ShowNativeProperty]
        public bool IsLoggedInDemoProduct =>
            IsLoggedIn && purchases.All(p => p.productID.Contains("demo"));

        /// <summary>
        /// Depends on purchases as last filled by GetInventory.
        /// </summary>
        [ShowNativeProperty]
        public bool IsLoggedInFreeAccount => IsLoggedIn && purchases.Count == 0;

        /// <summary>
        /// Compares the current group id returned by the account info endpoint with a fixed group
        /// id.
        /// </summary>
        [ShowNativeProperty]
        public bool IsLoggedInEmployee => IsLoggedIn && accountInfo.current_group.id == "VXREmployees";

        /// <summary>
        /// False until the settings manager reports ready; after that, true if unlock-all or dev
        /// bundles is on or a dev private org is set.
        /// </summary>
        [ShowNativeProperty]
        public bool OneOfTheDevThingsEnabled => VXRSettingsManager.IsReady && (VXRSettingsManager.Instance.UnlockAll ||
                                                                               VXRSettingsManager.Instance.DevBundles ||
                                                                               !string.IsNullOrEmpty(
                                                                                   VXRSettingsManager.Instance
                                                                                       .DevPrivateOrg));

        /// <summary>
        /// Set only after account info loads for a token, and cleared by Logout; Update and most
        /// requests check it first.
        /// </summary>
        [ReadOnly] public bool IsLoggedIn;
        public bool HasCustomizedBefore { get; set; }
        /// <summary>
        /// Bearer token sent by the session check, inventory and logout requests; replaced with an
        /// empty key on logout.
        /// </summary>
        [HideInInspector] public ApiKey apiKey;

        /// <summary>
        /// Created empty in Start, so accountInfo itself is not null before the first login; each
        /// successful GetAccountInfo overwrites it.
        /// </summary>
        public VXRAccountInfo accountInfo;
        public List<VXRAccountPurchase> purchases;
        public string AvatarCustomization;
        public Sprite staticAvatarImage;
        /// <summary>
        /// Error text and translation key set by the login methods; LatestLoginError turns the pair
        /// into display text.
        /// </summary>
        public string LatestLoginErrorMessage { get; private set; }
        public string LatestLoginErrorKey { get; private set; }

        /// <summary>
        /// Three cases: with no key and no message the text is cleared; with only a message it is
        /// shown untranslated; with a key its translation is shown with the message appended, for
        /// example the nexus key followed by the server's message.
        /// </summary>
        public void LatestLoginError(TMP_Text tmp)
        {
            if (string.IsNullOrEmpty(LatestLoginErrorKey))
            {
                if (string.IsNullOrEmpty(LatestLoginErrorMessage))
                {
                    VXRLTranslationHandler.ClearImmediate(tmp);
                }
                else
                {
                    VXRLTranslationHandler.TranslateImmediate(tmp, VXRLTranslation.AsPlainText(LatestLoginErrorMessage));
                }
            }
            else
            {
                VXRLTranslationHandler.TranslateImmediate(tmp,
                    new VXRLTranslation(LatestLoginErrorKey).WithSuffix(LatestLoginErrorMessage));
            }
        }

        /// <summary>
        /// Created in Awake and meant to be passed to the Android permission request. A grant runs
        /// both MicPermissionGranted and MicAskedAbout, while a dismissal or denial only marks the
        /// question as asked.
        /// </summary>
        public PermissionCallbacks MicCallback { get; private set; }

        public bool HasMicPermission { get; private set; }
        public bool WasAskedAboutMic { get; private set; }

        /// <summary>
        /// Time.time of the last login or session check; Update checks again once more than 180
        /// seconds have passed.
        /// </summary>
        private float lastCheckedLoggedIn;

        [SerializeField] private NexusKVStore KVStore;
        [SerializeField] private NexusUserFileManager userFileManager;
        [SerializeField] private NexusAssignmentManager assignmentManager;

        /// <summary>
        /// Set by FetchFilesFromNexus; UserFiles returns an empty list while this is false.
        /// </summary>
        [ReadOnly] public bool UserFilesPulledFromNexus;
        [ReadOnly] public bool GotNexusAssignments;
        /// <summary>
        /// Set by the session check before it logs out, so that Logout also raises OnForcedLogout.
        /// </summary>
        [ReadOnly] public bool forcedLogout = false;

        /// <summary>
        /// Guards FetchFilesFromNexus so that overlapping calls share one fetch.
        /// </summary>
        private bool isFetchingUserFilesRightNow;

        /// <summary>
        /// Empty string when there is no instance or no login; otherwise the account id from
        /// account info.
        /// </summary>
        public static string NexusUserId
        {
            get
            {
                if (!Instance || !Instance.IsLoggedIn)
                    return "";
                return Instance.accountInfo.id;
            }
        }

        void Awake()
        {
            if (!Instance)
            {
                Instance = this;
            }
            else
            {
                // The return keeps a duplicate from wiring mic callbacks after it has been
                // destroyed.
                Destroy(gameObject);
                return;
            }

            MicCallback = new PermissionCallbacks();
            MicCallback.PermissionGranted += MicPermissionGranted;
            MicCallback.PermissionGranted += MicAskedAbout;
            MicCallback.PermissionRequestDismissed += MicAskedAbout;
            MicCallback.PermissionDenied += MicAskedAbout;
        }

        void Start()
        {
            accountInfo = new VXRAccountInfo();
            // Stops a previous DelayedStart if Start runs again, so only one auto-login sequence
            // is pending.
            if (delayedStart != null)
            {
                StopCoroutine(delayedStart);
            }

            delayedStart = StartCoroutine(DelayedStart());
        }

        /// <summary>
        /// Marks the mic as allowed and tells listeners that local settings changed. When already
        /// in a Photon room with a voice client, it also restarts the primary recorder so recording
        /// resumes with the granted mic.
        /// </summary>
        internal void MicPermissionGranted(string permissionName)
        {
            UpdateMicPermission();
            VXRLCallbackDispatch.TriggerVXRLCallback(VXRLCallbackMethod.OnLocalSettingsUpdated,
                vxrlListener => { vxrlListener.OnLocalSettingsUpdated(); });

            if (PhotonNetwork.InRoom && PunVoiceClient.Instance)
            {
                PunVoiceClient.Instance.PrimaryRecorder.RestartRecording();
            }
        }

        internal void MicAskedAbout(string permissionName)
        {
            WasAskedAboutMic = true;
        }


        /// <summary>
        /// Sets the flag to true without querying the platform, and updates the allow_mic
        /// first-time badge.
        /// </summary>
        public void UpdateMicPermission()
        {
            HasMicPermission = true;
            FirstTimeBadges.UpdateBadge("allow_mic");
        }

        private Coroutine sceneLoadedCoroutine;

        /// <summary>
        /// Restarts the scene coroutine, so only the most recently loaded scene's rebroadcast runs.
        /// </summary>
        private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            if (sceneLoadedCoroutine != null)
            {
                StopCoroutine(sceneLoadedCoroutine);
            }

            sceneLoadedCoroutine = StartCoroutine(OnSceneLoadedCoroutine(scene));
        }

        private void Update()
        {
            // CheckIfLoggedIn returns at once when not logged in, so being in a room while logged
            // out sends no request.
            if (IsLoggedIn || PhotonNetwork.InRoom)
            {
                if ((Time.time - lastCheckedLoggedIn) > 180f)
                {
                    CheckIfLoggedIn();
                }
            }
        }

        /// <summary>
        /// Same result as Login; the second value of the tuple is true only when the server's error
        /// reply flags 2FA.
        /// </summary>
        public async Task<(bool success, bool need2fa)> ManualLogin(string email_, string password_, string code2fa_,
            bool rememberMe)
        {
            return await Login(email_, password_, code2fa_, rememberMe);
        }

        /// <summary>
        /// Posts a form-encoded login, then validates the returned token through GetAccountInfo
        /// before storing it. An empty email or password fails at once with the all-fields key,
        /// without a request.
        /// </summary>
        public async Task<(bool success, bool need2fa)> Login(string email, string p, string code2fa, bool rememberMe)
        {
            if (string.IsNullOrEmpty(email) || string.IsNullOrEmpty(p))
            {
                LatestLoginErrorMessage = "";
                LatestLoginErrorKey = "vxrlmenu_signin_error_all_fields";
                return (false, false);
            }

            // Clears the previous error so that a success leaves no stale text.
            LatestLoginErrorMessage = "";
            LatestLoginErrorKey = "";

            var url = NorveVikLinks.NexusApiUrl + "/auth/login";
            var req = UnityWebRequest.PostWwwForm(url, "POST");
            // Email and password are percent-escaped so characters like & or = can't split the
            // form fields, which leaves the body plain ASCII.
            var escapedEmail = Uri.EscapeDataString(email);
            var escapedPassword = Uri.EscapeDataString(p);
            var postDataString = $"email={escapedEmail}&password={escapedPassword}&app=brabemex";
            if (!string.IsNullOrWhiteSpace(code2fa))
            {
                postDataString += $"&code={code2fa}";
            }

            byte[] postData = System.Text.Encoding.ASCII.GetBytes(postDataString);
            // The raw handler replaces the body built by PostWwwForm, and the header marks it as
            // form-encoded.
            req.uploadHandler = new UploadHandlerRaw(postData);
            req.downloadHandler = new DownloadHandlerBuffer();
            req.SetRequestHeader("Content-Type", "application/x-www-form-urlencoded");
            var loginOp = req.SendWebRequest();
            // Polls once per frame instead of blocking, so the game keeps running while the
            // request is in flight.
            while (!loginOp.isDone)
            {
                await Awaitable.NextFrameAsync();
            }

            VXRLDebugLogger.Logger?.NexusLog(
                $"Log in result {req.result} ({req.responseCode})",
                VXRLDebugLogger.LogType.ADDITIONAL_DEBUG_INFO);
            if (req.result == UnityWebRequest.Result.Success)
            {
                string rawJSON = req.downloadHandler.text;

                // The token stays in a temporary key until account info succeeds, so a rejected
                // token never replaces apiKey.
                ApiKey tempKey = JsonUtility.FromJson<ApiKey>(rawJSON);

                if (await GetAccountInfo(tempKey.token))
                {
                    apiKey = tempKey;
                    IsLoggedIn = true;
                    lastCheckedLoggedIn = Time.time;
                    // IsLoggedInDemoAccount reads the email that was just fetched, so demo logins
                    // are not remembered even with rememberMe.
                    if (rememberMe && IsLoggedIn && !IsLoggedInDemoAccount)
                    {
                        PlayerPrefs.SetString("RememberMeToken", apiKey.token);
                        PlayerPrefs.Save();
                    }

                    VXRLCallbackDispatch.TriggerVXRLCallback(VXRLCallbackMethod.OnLoginSuccessful,
                        vxrlListener => vxrlListener.OnLoginSuccessful());

                    return (true, false);
                }
                else
                {
                    LatestLoginErrorMessage = "";
                    LatestLoginErrorKey = "vxrlmenu_signin_error_unknown";
                }
            }
            else if (req.responseCode >= 400 && req.responseCode <= 500)
            {
                // Statuses 400 through 500 are read as a JSON error body. Its message is shown
                // with the nexus key, and an is_2fa flag returns need2fa instead of a plain
                // failure.
                try
                {
                    var errorResponse = JsonUtility.FromJson<NexusError>(req.downloadHandler.text);
                    LatestLoginErrorMessage = errorResponse?.message;
                    LatestLoginErrorKey = "vxrlmenu_signin_error_nexus";
                    if (errorResponse != null && errorResponse.is_2fa)
                    {
                        return (false, true);
                    }
                }
                catch
                {
                    // If the body can't be parsed, the status code itself becomes the message.
                    try
                    {
                        LatestLoginErrorKey = "vxrlmenu_signin_error_trycatch";
                        LatestLoginErrorMessage = req.responseCode.ToString();
                    }
                    catch
                    {
                        LatestLoginErrorKey = "vxrlmenu_signin_error_trycatch";
                        LatestLoginErrorMessage = "1A30986";
                    }
                }
            }
            else if (req.responseCode == 10)
            {
                // Status 10 selects the internet key and status 0 the firewall key; any other
                // failure shows its status code with the trycatch key.
                LatestLoginErrorKey = "vxrlmenu_signin_error_internet";
                LatestLoginErrorMessage = "";
            }
            else if (req.responseCode == 0)
            {
                LatestLoginErrorKey = "vxrlmenu_signin_error_firewall";
                LatestLoginErrorMessage = "";
            }
            else
            {
                try
                {
                    LatestLoginErrorKey = "vxrlmenu_signin_error_trycatch";
                    LatestLoginErrorMessage = req.responseCode.ToString();
                }
                catch
                {
                    LatestLoginErrorKey = "vxrlmenu_signin_error_trycatch";
                    LatestLoginErrorMessage = "2B30986";
                }
            }

            // Reached on every failure path except the 2FA one.
            return (false, false);
        }

        /// <summary>
        /// Skips the password step: the token is checked only by fetching account info. On success
        /// it is stored and remembered the same way as after a password login.
        /// </summary>
        public async Task<bool> LoginViaToken(string token, bool rememberMe)
        {
            var tempKey = new ApiKey()
            {
                token = token,
            };

            if (await GetAccountInfo(tempKey.token))
            {
                apiKey = tempKey;
                IsLoggedIn = true;
                lastCheckedLoggedIn = Time.time;
                if (rememberMe && IsLoggedIn && !IsLoggedInDemoAccount)
                {
                    PlayerPrefs.SetString("RememberMeToken", apiKey.token);
                    PlayerPrefs.Save();
                }

                VXRLCallbackDispatch.TriggerVXRLCallback(VXRLCallbackMethod.OnLoginSuccessful,
                    vxrlListener => vxrlListener.OnLoginSuccessful());

                return true;
            }

            LatestLoginErrorMessage = "";
            LatestLoginErrorKey = "vxrlmenu_signin_error_unknown";
            return false;
        }

        /// <summary>
        /// Asks the server whether the current token is still valid, and a reply with logged_in
        /// false forces a logout. A failed request moves the check time back 150 seconds so that
        /// Update retries sooner: if the check ran at t, the 180-second test fires again after t +
        /// 30.
        /// </summary>
        [Button]
        public async void CheckIfLoggedIn()
        {
            if (!IsLoggedIn)
            {
                return;
            }

            // Stamped before sending, so Update doesn't start a new check every frame while this
            // one waits.
            lastCheckedLoggedIn = Time.time;
            var url = NorveVikLinks.NexusApiUrl + "/auth/checklogin";
            var req = UnityWebRequest.Get(url);
            req.SetRequestHeader("Content-Type", "application/json");
            req.SetRequestHeader("Authorization", $"Bearer {apiKey.token}");
            var logginCheckOp = req.SendWebRequest();
            while (!logginCheckOp.isDone)
            {
                await Awaitable.NextFrameAsync();
            }

            if (req.result == UnityWebRequest.Result.Success)
            {
                LoginResponse res = JsonUtility.FromJson<LoginResponse>(req.downloadHandler.text);
                if (!res.logged_in)
                {
                    forcedLogout = true;
                    Logout();
                }

                return;
            }

            VXRLDebugLogger.Logger?.NexusLog(
                $"Log in CHECK result {req.result} ({req.responseCode})",
                VXRLDebugLogger.LogType.ADDITIONAL_DEBUG_INFO);
            lastCheckedLoggedIn -= 150f;
        }

        /// <summary>
        /// Uses the saved remember-me token: checklogin must report logged_in, and then account
        /// info must load, before the token becomes apiKey. It is not saved again because it is
        /// already stored. Returns false if already logged in, if no token is saved, or if any step
        /// fails.
        /// </summary>
        public async Task<bool> TryAutoLogin()
        {
            if (IsLoggedIn || !PlayerPrefs.HasKey("RememberMeToken"))
            {
                return false;
            }

            var url = NorveVikLinks.NexusApiUrl + "/auth/checklogin";
            var req = UnityWebRequest.Get(url);
            req.SetRequestHeader("Content-Type", "application/json");
            req.SetRequestHeader("Authorization", $"Bearer {PlayerPrefs.GetString("RememberMeToken")}");
            var autologinOp = req.SendWebRequest();
            while (!autologinOp.isDone)
            {
                await Awaitable.NextFrameAsync();
            }

            if (req.result == UnityWebRequest.Result.Success)
            {
                LoginResponse res = JsonUtility.FromJson<LoginResponse>(req.downloadHandler.text);
                if (res.logged_in)
                {
                    ApiKey tempKey = new ApiKey()
                    {
                        token = PlayerPrefs.GetString("RememberMeToken"),
                    };

                    if (await GetAccountInfo(tempKey.token))
                    {
                        apiKey = tempKey;
                        IsLoggedIn = true;
                        lastCheckedLoggedIn = Time.time;

                        VXRLCallbackDispatch.TriggerVXRLCallback(VXRLCallbackMethod.OnLoginSuccessful,
                            vxrlListener => vxrlListener.OnLoginSuccessful());

                        return true;
                    }
                }

                return false;
            }

            Debug.LogError("Error: " + req.error);
            return false;
        }

        /// <summary>
        /// Fills purchases from the inventory endpoint and calls Deserialize on each entry; on
        /// failure purchases is left as it was.
        /// </summary>
        public async Task<bool> GetInventory()
        {
            if (!IsLoggedIn)
            {
                return false;
            }

            var url = NorveVikLinks.NexusApiUrl + "/inventory";
            var req = UnityWebRequest.Get(url);
            req.SetRequestHeader("Content-Type", "application/json");
            req.SetRequestHeader("Authorization", "Bearer " + apiKey.token);
            var inventoryOp = req.SendWebRequest();
            while (!inventoryOp.isDone)
            {
                await Awaitable.NextFrameAsync();
            }

            if (req.result == UnityWebRequest.Result.Success)
            {
                string json = req.downloadHandler.text;
                // JsonUtility can't read a bare top-level array, so the array is wrapped as the
                // Items field of an object before JsonHelper parses it.
                json = "{\"Items\": " + json + "}";
                VXRAccountPurchase[] arr = JsonHelper.FromJson<VXRAccountPurchase>(json);
                purchases = arr.ToList();
                for (var i = 0; i < purchases.Count; i++)
                {
                    purchases[i].Deserialize();
                }
            }
            else
            {
                Debug.LogError("Failed to get Inventory: " + req.error);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Sends the logout request but clears local state whatever the result, so a server error
        /// still logs the user out locally. Listeners get OnLogoutSuccessful, and then
        /// OnForcedLogout when the session check caused the logout.
        /// </summary>
        public async Task Logout()
        {
            if (!IsLoggedIn)
            {
                return;
            }

            var url = NorveVikLinks.NexusApiUrl + "/auth/logout";
            var req = UnityWebRequest.PostWwwForm(url, "POST");
            req.SetRequestHeader("Content-Type", "application/x-www-form-urlencoded");
            req.SetRequestHeader("Authorization", "Bearer " + apiKey.token);
            var logoutOp = req.SendWebRequest();
            while (!logoutOp.isDone)
            {
                await Awaitable.NextFrameAsync();
            }

            if (req.result != UnityWebRequest.Result.Success)
            {
                var json = req.downloadHandler.text;
                Debug.LogError("Logout Issue: " + json);
            }


            // Purchases, user files, key and account info are all reset so nothing of the previous
            // account stays readable.
            IsLoggedIn = false;
            purchases.Clear();
            userFileManager.UserFiles.Clear();
            apiKey = new ApiKey();
            accountInfo = new VXRAccountInfo();

            // Removing the token makes TryAutoLogin return false on the next start.
            if (PlayerPrefs.HasKey("RememberMeToken"))
            {
                PlayerPrefs.DeleteKey("RememberMeToken");
            }

            PlayerPrefs.Save();

            VXRLCallbackDispatch.TriggerVXRLCallback(VXRLCallbackMethod.OnLogoutSuccessful, (vxrlListener) =>
            {
                vxrlListener.OnLogoutSuccessful();
            });

            if (forcedLogout)
            {
                VXRLCallbackDispatch.TriggerVXRLCallback(VXRLCallbackMethod.OnForcedLogout, (vxrlListener) =>
                {
                    vxrlListener.OnForcedLogout();
                });
            }
        }

        /// <summary>
        /// Both calls pass straight through to the KV store component, and the bool is that
        /// component's result.
        /// </summary>
        public bool SetKeyValueInNexus(string key, string value)
        {
            return KVStore.SetKV(key, value);
        }

        public bool FetchKeyValueInNexus(string key, out string value)
        {
            return KVStore.GetKV(key, out value);
        }

        private Coroutine delayedStart;

        /// <summary>
        /// Reloads user files through the user file manager. A call made while a fetch is running
        /// waits frame by frame for it and returns that fetch's result without fetching again.
        /// OnUserFilesFetched fires after each real fetch, success or not, unless
        /// dontTriggerCallback is set.
        /// </summary>
        public async Task<bool> FetchFilesFromNexus(bool dontTriggerCallback = false)
        {
            // if another call is happening, just wait for it to end, then quit.
            if (isFetchingUserFilesRightNow)
            {
                while (isFetchingUserFilesRightNow)
                {
                    await Awaitable.NextFrameAsync();
                }

                return UserFilesPulledFromNexus;
            }

            isFetchingUserFilesRightNow = true;
            // The flag and the list are reset first, so UserFiles returns empty while the fetch
            // runs.
            UserFilesPulledFromNexus = false;
            userFileManager.UserFiles = new List<VXRUserFile>();
            UserFilesPulledFromNexus = await userFileManager.InternalFetchFilesFromNexus();
            if (!dontTriggerCallback)
                VXRLCallbackDispatch.TriggerVXRLCallback(VXRLCallbackMethod.OnUserFilesFetched, (vxrlListener) =>
                {
                    vxrlListener.OnUserFilesFetched();
                });
            isFetchingUserFilesRightNow = false;
            return UserFilesPulledFromNexus;
        }

        public List<VXRUserFile> UserFiles
        {
            get
            {
                if (!UserFilesPulledFromNexus)
                    return new List<VXRUserFile>();
                return userFileManager.UserFiles;
            }
        }

        public async Task<bool> GetAssignments()
        {
            // Same pattern as the file fetch but with no guard or callback: the flag is false
            // while the request runs and holds its result afterwards.
            GotNexusAssignments = false;
            GotNexusAssignments = await assignmentManager.InternalGetAssignments();
            return GotNexusAssignments;
        }

        /// <summary>
        /// Loads account info for the given token and, on success, replaces accountInfo; the login
        /// methods use it as their token check. A null or empty token returns false without a
        /// request, and a failed request leaves accountInfo unchanged.
        /// </summary>
        public async Task<bool> GetAccountInfo(string token)
        {
            if (string.IsNullOrEmpty(token))
            {
                return false;
            }

            var url = NorveVikLinks.NexusApiUrl + "/account/info";
            var userRequest = UnityWebRequest.Get(url);
            userRequest.SetRequestHeader("Authorization", $"Bearer {token}");
            var userInfoOp = userRequest.SendWebRequest();
            while (!userInfoOp.isDone)
            {
                await Awaitable.NextFrameAsync();
            }

            if (userRequest.result != UnityWebRequest.Result.Success)
            {
                Debug.LogError("Error fetching account info: " + userRequest.error);
                return false;
            }

            VXRAccountInfo response = JsonUtility.FromJson<VXRAccountInfo>(userRequest.downloadHandler.text);
            accountInfo = response;
            return true;
        }

        /// <summary>
        /// Outside the starting and intermediary scenes, it waits for the menu to initialize. With
        /// the mini menu active it stops, so neither scene hooks nor auto-login are set up.
        /// Otherwise it subscribes to scene loads and starts TryAutoLogin without waiting for its
        /// result.
        /// </summary>
        private IEnumerator DelayedStart()
        {
            Scene activeScene = SceneManager.GetActiveScene();
            if (activeScene.name != VXRLJoinState.StartingSceneName
                && activeScene.name != VXRLJoinState.IntermediarySceneName)
            {
                yield return new WaitUntil(() => VXRLMenu.Initialized);
            }

            if (VXRLMenu.Initialized && VXRLMenu.MiniMenu)
            {
                yield break;
            }

            SceneManager.sceneLoaded += OnSceneLoaded;
            TryAutoLogin();
        }

        /// <summary>
        /// Logs the scene and waits the same way for the menu. When logged in, it rebroadcasts
        /// OnLoginSuccessful so that listeners created in the new scene learn the login state.
        /// </summary>
        private IEnumerator OnSceneLoadedCoroutine(Scene scene)
        {
            VXRLDebugLogger.Logger?.NexusLog($"Scene: Entered Scene ({scene.name})",
                VXRLDebugLogger.LogType.ADDITIONAL_DEBUG_INFO, skipNexus: false);

            if (scene.name != VXRLJoinState.StartingSceneName
                && scene.name != VXRLJoinState.IntermediarySceneName)
            {
                do
                {
                    yield return null;
                } while (!VXRLMenu.Initialized);
            }

            if (VXRLMenu.MiniMenu)
            {
                yield break;
            }

            if (IsLoggedIn)
            {
                VXRLCallbackDispatch.TriggerVXRLCallback(VXRLCallbackMethod.OnLoginSuccessful,
                    vxrlListener => vxrlListener.OnLoginSuccessful());
            }
        }
    }
}
