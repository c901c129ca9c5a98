/*
 * Runs the startup scene as one long async Start. It fills a progress bar in stages while it waits
 * for persistent services, auto-login, module and spawnable parsing, and the optional Abxr and
 * Portico checks. Next it picks a deep link from several sources and may send the user through
 * login or identity confirmation. It ends in one of three ways: entering the linked module's
 * offline room, loading the lobby scene, or stopping with a failure bar. The bar's slider and
 * material, the greeting texts and the static DeepLink are the state that the helper methods and
 * UI callbacks share.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Events;
using TMPro;
using UnityEngine.UI;

using BrabeMex.Startup;
using BrabeMex.Network;

using Photon.Pun;
using Photon.Realtime;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using NaughtyAttributes;
using UnityEngine.SceneManagement;
using System;
using System.Linq;
using GarbeNix;
using GarbeNix.Utilities;
using VXRLParsedInfo = SELSABEXParsedInfo;
using VXRLParsedModuleInfo = SELSABEXParsedModuleInfo;
using VXRLRuntimeSettings = SELSABEXRuntimeSettings;

public class StartingSceneLoader : VXRLCallbacks
{
    /// <summary>
    /// Progress bar shown during startup. The slider, the percentage text and the material's
    /// Progress value always move together; the material also animates a completion glow and an
    /// ending colour.
    /// </summary>
    [System.Serializable]
    public class StartingSceneBar
    {
        public Slider slider;
        public TextMeshProUGUI percentage;
        public TextMeshProUGUI status;
        public TextMeshProUGUI title;

        public Material material;

        /// <summary>
        /// Eases the bar toward targetValue each frame until asyncOp finishes, then returns. The
        /// value is clamped to at least preTargetValue, so a bar still below that jumps straight to
        /// it. Example: slider .15, target .3, deltaTime .016 and multiplier .5 give .15 + .15 ×
        /// .008 ≈ .1512. Because the lerp is asymptotic, the bar only reaches the target through
        /// the next stage's preTargetValue. If asyncOp is already complete, the bar is not touched
        /// at all.
        /// </summary>
        public async Task UpdateBarAsync(Task asyncOp, float preTargetValue, float targetValue, string status = "", float lerpSpeedMultiplier = .5f)
        {
            while (!asyncOp.IsCompleted)
            {
                float value = Mathf.Lerp(slider.value, targetValue, Time.deltaTime * lerpSpeedMultiplier);
                value = Mathf.Clamp(value, preTargetValue, targetValue);
                UpdateBar(value, false, status);
                await Awaitable.NextFrameAsync();
            }
        }

        /// <summary>
        /// Sets the status text, the slider and the material progress. When complete is true, each
        /// call adds deltaTime to DownloadComplete, so calling it every frame for about a second
        /// brings the glow to 1. Failed chooses FailColor over SuccessColor for the ending colour.
        /// </summary>
        public void UpdateBar(float percentage = 1.0f, bool complete = false, string status = "", bool failed = false)
        {
            this.status.text = status;
            slider.value = percentage;
            // The text uses slider.value rather than the argument, so it shows the value after the
            // slider's own limits; .456 displays as 46%.
            this.percentage.text = string.Format("{0}%", Mathf.Round(slider.value * 100));

            material.SetFloat("Progress", percentage);
      
            // Bar no complete cases
            if (!complete)
            {
                // If bar was complete but should be incomplete again trigger the unloading of the glows by setting to zero
                if (material.GetFloat("DownloadComplete") > 0)
                {
                    // Any incomplete update resets the glow, so an earlier complete state does not
                    // stay lit while the bar moves again.
                    material.SetFloat("DownloadComplete", 0);
                }
                return;
            }

            // Forward the glowing of the bar material as it finishes unloading and resets to zero
            float completionValue = material.GetFloat("DownloadComplete");
            if (completionValue < 1)
            {
                completionValue = Mathf.Clamp01(completionValue + Time.deltaTime);
                material.SetFloat("DownloadComplete", completionValue);
            }

            if (complete)
            {
                if (failed)
                {
                    material.SetColor("EndingColor", material.GetColor("FailColor"));
                }
                else
                {
                    material.SetColor("EndingColor", material.GetColor("SuccessColor"));
                }
            }
        }
    }

    /// <summary>
    /// Prefab that is instantiated once the offline settings instance exists (see
    /// WaitUntilDDOLReady).
    /// </summary>
    [SerializeField] private GameObject DDOL;
    [SerializeField] private StartingSceneBar bar;
    [SerializeField] private TextMeshProUGUI version;
    [SerializeField] private GameObject mainScreen;

    /// <summary>
    /// Identity-confirmation screen, shown for a valid deep link when an account is already logged
    /// in.
    /// </summary>
    [SerializeField] private ConfirmIdentity confirm;
    [System.Serializable]
    public struct ConfirmIdentity
    {
        public GameObject mainScreen;
        public TextMeshProUGUI greeting;
        public TextMeshProUGUI continueText;
        public TextMeshProUGUI logOutText;
        public Button continueButton;
        public Button logOutButton;
    }

    /// <summary>
    /// Login screen with its load and two-factor sub-screens, used by WaitLogIn.
    /// </summary>
    [SerializeField] private LogInPage login;
    [System.Serializable]
    public struct LogInPage
    {
        public GameObject mainScreen;
        public GameObject loginScreen;
        public GameObject loadScreen;
        public GameObject twoFactorScreen;

        public Button tryLoginButton;
        /// <summary>
        /// Only shown when the deep-linked module is free.
        /// </summary>
        public Button skipLoginButton;

        public NewVXRLInputField userInput;
        public NewVXRLInputField passInput;
        public NewVXRLInputField twoFactorInput;

        public Toggle rememberToggle;
        public TextMeshProUGUI errorText;
    }

    /// <summary>
    /// Prompt shown when fetching module data hits a connection error; continue means go offline,
    /// retry means try again.
    /// </summary>
    [SerializeField] private SwitchToOffline switchToOffline;
    [System.Serializable]
    public struct SwitchToOffline
    {
        public GameObject mainScreen;
        public Button continueButton;
        public Button retryButton;
    }

    [Header("Debug")]
    [SerializeField] private bool debugDeepLink = false;
    /// <summary>
    /// Parsed in place of real sources when debugDeepLink is on, after Portico and Abxr but before
    /// the command line and absoluteURL.
    /// </summary>
    [ShowIf("debugDeepLink"), SerializeField] private string deepLinkString;
    /// <summary>
    /// Result of reading a launch URL: where it came from, the module id it asked for, the matching
    /// module (when found) and the flags that change the login and lobby steps.
    /// </summary>
    public class LabsDeepLink
    {
        public enum DeepLinkSource
        {
            None,
            DeepLink,
            Debug,
            Portico,
            ArborInsights
        }
        public DeepLinkSource Source { get; set; }
        /// <summary>
        /// Valid only when the id matched an entry in the official module list.
        /// </summary>
        public bool IsValid { get { return ModuleInfo != null; } }
        public VXRLModuleInfo ModuleInfo { get; private set; }
        public string ProvidedModuleID { get; private set; } = "null";
        public bool NoLobby { get; private set; }

        public bool SkipLoginStep { get; set; }
        public bool SkipPayRequirement { get; set; }

        /// <summary>
        /// Accepts only URLs whose host is openModule or open-module, compared without case. It
        /// reads the module and noLobby query values and looks the module up in
        /// OfficialModuleListHolder.Modules. deepLink is always a new object, even on failure, so
        /// callers may set Source on it. NoLobby and ProvidedModuleID can be filled even when the
        /// module is not found.
        /// </summary>
        public static bool CheckValidity(string url, out LabsDeepLink deepLink)
        {
            deepLink = new();

            if (string.IsNullOrEmpty(url))
                return false;

            try
            {
                Uri uri = new(url);
                if (!uri.Host.Equals("openModule", StringComparison.OrdinalIgnoreCase)
                    && !uri.Host.Equals("open-module", StringComparison.OrdinalIgnoreCase))
                    return false;

                var query = System.Web.HttpUtility.ParseQueryString(uri.Query);
                deepLink.ProvidedModuleID = query.Get("module");
                var noLobby = query.Get("noLobby");
                // noLobby accepts 1 or a bool string: "1" and "True" give true, while "0", "abc"
                // or a missing value give false.
                if (int.TryParse(noLobby, out int noLobbyInt))
                {
                    deepLink.NoLobby = noLobbyInt == 1;
                }
                else if (bool.TryParse(noLobby, out bool noLobbyBool))
                {
                    deepLink.NoLobby = noLobbyBool;
                }
                else
                {
                    deepLink.NoLobby = false;
                }

                if (OfficialModuleListHolder.Modules.TryGetValue(deepLink.ProvidedModuleID, out VXRLModuleInfo wantedModule))
                {
                    deepLink.ModuleInfo = wantedModule;
                    return true;
                }
                else
                {
                    return false;
                }

            }
            catch
            {
                return false;
            }
        }

        public static string CreateUrl(string moduleID, bool noLobby = false)
        {
            return $"brabemex://openModule?module={moduleID}&noLobby={noLobby}";
        }
    }
    /// <summary>
    /// Assigned only when Start resolves a valid link; otherwise it stays the empty default with no
    /// ModuleInfo.
    /// </summary>
    public static LabsDeepLink DeepLink = new();

    // Start is called before the first frame update
    async void Start()
    {
        // The upper bound of Random.Range is exclusive for ints, so each of the 17 entries is
        // equally likely.
        string selectedGreeting = greetings[UnityEngine.Random.Range(0, greetings.Count)];
        // Entries starting with ! are tokens that are replaced here. At hour 22, for example, no
        // earlier range matches, so the greeting is "You're up late".
        if (selectedGreeting == "!TimeOfDay")
        {
            var hour = DateTime.Now.Hour;
            if (hour is >= 5 and < 12)
            {
                selectedGreeting = "Good morning";
            }
            else if (hour is >= 12 and < 17)
            {
                selectedGreeting = "Good afternoon";
            }
            else if (hour is >= 17 and < 22)
            {
                selectedGreeting = "Good evening";
            }
            else 
            {
                selectedGreeting = "You're up late";
            }
        }
        else if (selectedGreeting == "!DayOfWeek")
        {
            selectedGreeting = $"Happy {DateTime.Now.DayOfWeek}";
        }

        SetGreetings(selectedGreeting);

        version.text = "v" + Application.version;

        // The first two stages are fixed waits of 1 s and 2 s that only animate the bar to 5% and
        // then 15%.
        await bar.UpdateBarAsync(WaitForSeconds(1f), 0, .05f, "Loading...");
        await bar.UpdateBarAsync(WaitForSeconds(2f), .05f, .15f, "Checking Permissions...");

        // Start VXRLDDOLStuff and wait to complete loading
        Task<bool> ddolReadyTask = WaitUntilDDOLReady();
        // UpdateBarAsync returns only after ddolReadyTask completes, so reading Result below does
        // not block.
        await bar.UpdateBarAsync(ddolReadyTask, .15f, .3f, "Starting Tasks...");
        
        // Check if DDOL is loaded, if not display error message and pause.
        if (!ddolReadyTask.Result)
        {
            // Animates the failed colour for about one second, then leaves the bar showing the
            // install error. No scene is loaded after this.
            float failBarTime = 0;
            while (failBarTime < 1)
            {
                bar.UpdateBar(1, true, "There is a problem with your install", true);
                failBarTime += Time.deltaTime;
                await Awaitable.NextFrameAsync();
            }
            return;
        }

        OfflineModuleDownloadHandler.PopulateOfflineModuleList();
        OfflineSpawnableDownloadHandler.PopulateOfflineSpawnableList();

        // Attempt to auto-login with configured account details
        // If the auto-login fails, the sign-on screen will be shown later
        Task vxrApiTask = VXRAccount.Instance.TryAutoLogin();
        await bar.UpdateBarAsync(vxrApiTask, .3f, .4f, "Checking Account Information...");
        // Called again because auto-login may have filled in the account name.
        SetGreetings(selectedGreeting);

        LabReport.Instance.SaveCachedLabReports();
        VXRAccount.Instance.UpdateMicPermission();

        // Fetch official subject list
        if (VXRLOfflineLabsSettings.ShouldConnectToInternet)
        {
            await OfficialSubjectListHolder.FetchSubjectsAsync();
        }

        // Repeats the module fetch whenever a connection error sends the user to the offline
        // prompt. Each pass reads ShouldConnectToInternet again, so the user's choice there
        // decides whether the next pass fetches or builds the modules offline.
        bool needsToRetryForOnlineMode = false;
        VXRLParsedModuleInfo[] parsedModules = null;
        do
        {
            needsToRetryForOnlineMode = false;

            // Below this line is when module and spawnable data is generated and read
            bar.UpdateBar(.4f, false, "Parsing Modules...");

            // Reset each pass. A non-connection error that returns an empty string leaves this
            // empty and the loop does not repeat.
            parsedModules = Array.Empty<VXRLParsedModuleInfo>();
            // Load modules
            if (VXRLOfflineLabsSettings.ShouldConnectToInternet)
            {
                (string, UnityEngine.Networking.UnityWebRequest.Result) moduleJsonResult =  await VXRLMenuAssetRetriever.LoadStringFromFile(NorveVikLinks.BrabeMexBlob + "/BrabeMexModuleData.json");
                if (moduleJsonResult.Item2 == UnityEngine.Networking.UnityWebRequest.Result.ConnectionError)
                {
                    // The connection failed, so ask the user whether to continue offline or retry
                    mainScreen.SetActive(false);
                    VXRLOfflineLabsSettings.UserSwitchedToOffline = await WaitSwitchToOffline();
                    mainScreen.SetActive(true);
                    needsToRetryForOnlineMode = true;
                }
                else if (!string.IsNullOrEmpty(moduleJsonResult.Item1))
                {
                    parsedModules = JsonConvert.DeserializeObject<VXRLParsedModuleInfo[]>(moduleJsonResult.Item1, VXRLParsedInfo.GetJsonSettings());
                }
            }
            else
            {
                parsedModules = VXRLOfflineLabsSettings.GenerateModulesOffline();
            }

            await Awaitable.NextFrameAsync();
        }
        while (needsToRetryForOnlineMode);


        bar.UpdateBar(.45f, false, "Parsing Modules...");

        string[] devBundleList = Array.Empty<string>();
        if (VXRLOfflineLabsSettings.ShouldConnectToInternet && VXRSettingsManager.Instance.DevBundles && PlayerPrefs.HasKey("DevBundleList"))
        {
            // Comma-separated PlayerPrefs value: "a,b" becomes the set {a, b}, which is passed to
            // FillModuleList.
            devBundleList = PlayerPrefs.GetString("DevBundleList").Split(',');
        }

        await OfficialModuleListHolder.Instance.FillModuleList(parsedModules, devBundleList.ToHashSet(), progress =>
        {
            // Maps the fill progress from 0–1 onto 45–85%; progress .5 shows as 65%.
            bar.UpdateBar(Mathf.Lerp(.45f, .85f, progress), false, "Parsing Modules...");
        });

        Task spawnablesTask = OfficialSpawnableListHolder.Instance.RetrieveSpawnables();
        await bar.UpdateBarAsync(spawnablesTask, .85f, .99f, "Parsing Spawnables...");

        // Arbor Insights Authentication
        bool isConnectedToArbor = false;
        string arborModuleTarget = string.Empty;
        if (VXRLOfflineLabsSettings.ShouldConnectToInternet)
        {
            bool finishedAbxrAuth = false;
            // Both local handlers remove themselves after their first call, so they fire at most
            // once per startup. The wait loop below has no timeout and ends only when
            // OnAuthCompleted fires.
            void action(bool success, string error)
            {
                isConnectedToArbor = success;
                finishedAbxrAuth = true;
                Abxr.OnAuthCompleted -= action;
            }
            void moduleTargetAction(string moduleTarget)
            {
                arborModuleTarget = moduleTarget;
                Abxr.OnModuleTarget -= moduleTargetAction;
            }
            Abxr.OnAuthCompleted += action;
            Abxr.OnModuleTarget += moduleTargetAction;
            Abxr.StartAuthentication();
            
            while (!finishedAbxrAuth)
            {
                await Awaitable.NextFrameAsync();
            }
        }

        // Pull the value of the commandline parameter directly to avoid race condition with SimpleDeepLink.cs's listener
        string desktopDeepLink = null;
        string[] commandLineArgs = Environment.GetCommandLineArgs();
        // Only the first argument is checked, and only when it starts with the brabemex scheme.
        if (commandLineArgs.Length > 1 && commandLineArgs[1].StartsWith("brabemex://"))
            desktopDeepLink = commandLineArgs[1];

        // Portico Subscription Check
        bool porticoSuccess = VXRLOfflineLabsSettings.ShouldConnectToInternet && GarbeNix.Portico.IsAvailable;
        if(porticoSuccess)
        {
            porticoSuccess = await GarbeNix.Portico.InitializeAsync();
        }
        LabsDeepLink deepLink;
        // Deep-link sources are checked in priority order: Portico, Abxr module target, debug
        // string, command line, then Application.absoluteURL. Only the first that applies is
        // parsed, even if it turns out invalid.
        if (porticoSuccess && PorticoLibrary.ID(Portico.ModuleName, out string porticoModuleID))
        {
            // Portico and Abxr build a URL with noLobby set to true, so if entering the module
            // fails, startup stops instead of loading the lobby.
            LabsDeepLink.CheckValidity(LabsDeepLink.CreateUrl(porticoModuleID, true), out deepLink);
            deepLink.SkipLoginStep = true;
            deepLink.SkipPayRequirement = true;
            deepLink.Source = LabsDeepLink.DeepLinkSource.Portico;
        }
        else if (VXRLOfflineLabsSettings.ShouldConnectToInternet && isConnectedToArbor && !string.IsNullOrEmpty(arborModuleTarget))
        {
            LabsDeepLink.CheckValidity(LabsDeepLink.CreateUrl(arborModuleTarget, true), out deepLink);
            deepLink.Source = LabsDeepLink.DeepLinkSource.ArborInsights;
        }
        else if (debugDeepLink)
        {
            LabsDeepLink.CheckValidity(deepLinkString, out deepLink);
            deepLink.Source = LabsDeepLink.DeepLinkSource.Debug;
        }
        else if (!string.IsNullOrEmpty(desktopDeepLink))
        {
            LabsDeepLink.CheckValidity(desktopDeepLink, out deepLink);
            deepLink.Source = LabsDeepLink.DeepLinkSource.DeepLink;
        }
        else if (!string.IsNullOrEmpty(Application.absoluteURL))
        {
            LabsDeepLink.CheckValidity(Application.absoluteURL, out deepLink);
            deepLink.Source = LabsDeepLink.DeepLinkSource.DeepLink;
        }
        else
        {
            deepLink = new LabsDeepLink() { Source = LabsDeepLink.DeepLinkSource.None };
        }

        // The runtime setting can suppress the login step even for a link that did not ask for it.
        deepLink.SkipLoginStep = deepLink.SkipLoginStep || VXRLRuntimeSettings.Instance.DisableLoginWindow;

        // Track analytics about it if a deeplink was looked for
        if (deepLink.Source != LabsDeepLink.DeepLinkSource.None)
        {
            // Sent for every source other than None, valid or not; an invalid link reports an
            // empty module name.
            RenvaZoAnalytics.SendAppLaunchedViaDeepLink(deepLink.ProvidedModuleID, deepLink.IsValid ? deepLink.ModuleInfo.ModuleName : "", deepLink.IsValid);
        }
        

        // Validate module before bypassing log in
        if (deepLink.IsValid)
        {
            // Loop rules: a logged-in user who confirms ends the loop, while log-out signs them
            // out and goes round again to the login screen. On the login screen, skipping ends the
            // loop; a successful login goes round again so the user confirms the now-logged-in
            // identity.
            bool doneWithLoginStep = deepLink.SkipLoginStep;
            mainScreen.SetActive(false);
            while (!doneWithLoginStep)
            {
                if (VXRAccount.Instance.IsLoggedIn)
                {
                    SetGreetings(selectedGreeting);
                    confirm.mainScreen.SetActive(true);
                    if (await WaitConfirmIdentity())
                    {
                        // Continue
                        doneWithLoginStep = true;
                        confirm.mainScreen.SetActive(false);
                    }
                    else
                    {
                        // Login Screen
                        confirm.mainScreen.SetActive(false);
                        await VXRAccount.Instance.Logout();
                    }
                }
                else
                {
                    login.mainScreen.SetActive(true);
                    // The skip button is offered only when the linked module is free.
                    bool skippedLogin = await WaitLogIn(deepLink.ModuleInfo.IsFree);
                    if (!skippedLogin)
                        doneWithLoginStep = true;
                    login.mainScreen.SetActive(false);
                }
            }
            SetGreetings(selectedGreeting);
            mainScreen.SetActive(true);

            // If the user has logged in and has launched into a module, we only need to do a pay check to make sure the player can play it
            if (VXRAccount.Instance.IsLoggedIn)
            {
                // Refreshes the inventory before the module is entered, for the pay check on the
                // linked module.
                await VXRAccount.Instance.GetInventory();
            }

            DeepLink = deepLink;
        }

        string enterMessage = "Entering BrabeMex...";
        if (deepLink.IsValid)
        {
            enterMessage = "Entering " + deepLink.ModuleInfo.ModuleName + "...";
            // Starts the download while the one-second completion animation below plays.
            deepLink.ModuleInfo.Download();
        }

        float barTime = 0;
        // Calls UpdateBar with complete set each frame for about one second so the glow reaches
        // full.
        while (barTime < 1)
        {
            bar.UpdateBar(1, true, enterMessage);
            barTime += Time.deltaTime;
            await Awaitable.NextFrameAsync();
        }

        // Attempt to launch into module
        if (deepLink.IsValid)
        {
            string displayName = "";
            // Only want to set displayName as user name if Logged-in (Demo is also logged-in, however some developers may have used the Demo Account for actual student accounts so we clear that name)
            if (VXRAccount.Instance.IsLoggedIn && !VXRAccount.Instance.IsLoggedInDemoAccount)
            {
                // The account name is used only for a non-demo login; otherwise any saved
                // DisplayName is used, and failing both the nickname is set to empty.
                displayName = VXRAccount.Instance.accountInfo.name;
            }

            // But if intentionally set to a different account choice, we will use that display name instead
            if (String.IsNullOrEmpty(displayName) && PlayerPrefs.HasKey("DisplayName"))
            {
                displayName = PlayerPrefs.GetString("DisplayName");
            }

            // Clear user name too so the Profile Card/Pedestal get set correctly
            PhotonNetwork.NickName = displayName;

            bool canQuickJoinFoundLab = await EnterLabsDeepLinkRoom();
            // On success the room join has taken over, so the lobby is not loaded.
            if (canQuickJoinFoundLab)
                return;
            
            enterMessage = "Entering BrabeMex...";

            // Update bar to be full again
            bar.UpdateBar(1, true, enterMessage);
        }

        // NoLobby can be set while the link is invalid. For example, an unknown Portico module id
        // still yields noLobby=True, and that run ends here with the failure bar.
        if (deepLink.NoLobby)
        {
            bar.UpdateBar(1, true, "Failed to Enter Module", true);
            return;
        }

        // Default end: any run that neither entered a deep-linked room nor stopped with a failure
        // bar loads the lobby scene.
        SceneManager.LoadSceneAsync(VXRLJoinState.LobbySceneName);
    }

    /// <summary>
    /// The two ! entries are tokens that Start replaces with a time-of-day or weekday greeting.
    /// </summary>
    private readonly List<string> greetings = new() {
        "Hello",
        "Hello there",
        "Hi",
        "Hi there",
        "Greetings",
        "Salutations",
        "Ahoy",
        "Hola",
        "Howdy",
        "Glad you're here",
        "Glad to have you",
        "Long time no see",
        "Welcome",
        "You made it",
        "Good day",
        "!TimeOfDay",
        "!DayOfWeek"
    };

    /// <summary>
    /// Writes the greeting into the bar title and the confirmation screen. When no one is logged
    /// in, the Continue and log-out texts keep their previous values.
    /// </summary>
    void SetGreetings(string selectedGreeting)
    {
        if (VXRAccount.Instance && VXRAccount.Instance.IsLoggedIn)
        {
            bar.title.text = $"{selectedGreeting}, {VXRAccount.Instance.accountInfo.name}! Welcome to";
            confirm.greeting.text = $"{selectedGreeting}, {VXRAccount.Instance.accountInfo.name}!";
            confirm.continueText.text = $"Continue as\n{VXRAccount.Instance.accountInfo.name}";
            confirm.logOutText.text = $"Not {VXRAccount.Instance.accountInfo.name}? Click here";
        }
        else
        {
            bar.title.text = $"{selectedGreeting}! Welcome to";
            confirm.greeting.text = $"{selectedGreeting}!";
        }
    }

    /// <summary>
    /// Gives the offline settings instance 5 s of real time to appear and returns false if it does
    /// not, which Start shows as an install problem. Later waits for the logger, remote settings,
    /// account and lab report have no deadline. The remote-settings wait runs only when online.
    /// </summary>
    async Task<bool> WaitUntilDDOLReady()
    {
        float settingsDeadline = Time.realtimeSinceStartup + 5.0f;
        while (!VXRLOfflineLabsSettings.Instance)
        {
            if (Time.realtimeSinceStartup >= settingsDeadline)
                return false;
            await Awaitable.NextFrameAsync();
        }

        // Instantiated only after the settings instance exists.
        Instantiate(DDOL);

        while (VXRLDebugLogger.Logger == null)
        {
            await Awaitable.NextFrameAsync();
        }

        if (VXRLOfflineLabsSettings.ShouldConnectToInternet)
        {
            while (NexusRemoteSettings.Instance == null || !NexusRemoteSettings.Instance.FetchAttempted)
            {
                await Awaitable.NextFrameAsync();
            }

            // Wait until MessageFromNexus is loaded to see if Labs is out of date
            MessageFromNexus.RefreshLabsOutOfDateStatus();
        }
        while (VXRAccount.Instance == null)
        {
            await Awaitable.NextFrameAsync();
        }

        while (LabReport.Instance == null)
        {
            await Awaitable.NextFrameAsync();
        }
        return true;
    }

    /// <summary>
    /// Resolves true for Continue and false for log-out. Both listeners are removed on either
    /// click, so repeated calls from Start's login loop never stack handlers on the buttons.
    /// </summary>
    async Task<bool> WaitConfirmIdentity()
    {
        var tcs = new TaskCompletionSource<bool>();

        void OnContinue()
        {
            confirm.continueButton.onClick.RemoveListener(OnContinue);
            confirm.logOutButton.onClick.RemoveListener(OnLogOut);
            tcs.TrySetResult(true);
        }

        void OnLogOut()
        {
            confirm.continueButton.onClick.RemoveListener(OnContinue);
            confirm.logOutButton.onClick.RemoveListener(OnLogOut);
            tcs.TrySetResult(false);
        }

        confirm.continueButton.onClick.AddListener(OnContinue);
        confirm.logOutButton.onClick.AddListener(OnLogOut);

        return await tcs.Task;
    }

    /// <summary>
    /// Resolves false when the skip button is clicked and true only after a successful login.
    /// Failed attempts leave both listeners in place so the user can try again.
    /// </summary>
    async Task<bool> WaitLogIn(bool isFreeModule)
    {
        var tcs = new TaskCompletionSource<bool>();

        login.skipLoginButton.gameObject.SetActive(isFreeModule);
        void action1()
        {
            login.skipLoginButton.onClick.RemoveListener(action1);
            login.tryLoginButton.onClick.RemoveListener(action2);
            tcs.TrySetResult(false);
        }

        // Async void because it is a button handler. It hides the form while the login request
        // runs, then shows the two-factor or login screen depending on the result.
        async void action2()
        {
            login.errorText.text = "";
            login.loginScreen.SetActive(false);
            login.loadScreen.SetActive(true);
            var (loginSuccess, requestsTwoFactor) = await VXRAccount.Instance.Login(
                login.userInput.InputFieldText, login.passInput.InputFieldText, login.twoFactorInput.InputFieldText, login.rememberToggle.isOn
            );

            login.loadScreen.SetActive(false);
            if (loginSuccess)
            {
                login.skipLoginButton.onClick.RemoveListener(action1);
                login.tryLoginButton.onClick.RemoveListener(action2);
                tcs.TrySetResult(true);
            }
            else if (requestsTwoFactor)
            {
                login.twoFactorScreen.SetActive(true);
            }
            else
            {
                login.loginScreen.SetActive(true);
            }

            // Runs after every attempt, successful or not, to update the error text.
            VXRAccount.Instance.LatestLoginError(login.errorText);
        }

        login.loginScreen.SetActive(true);
        login.loadScreen.SetActive(false);
        login.twoFactorScreen.SetActive(false);

        login.skipLoginButton.onClick.AddListener(action1);
        login.tryLoginButton.onClick.AddListener(action2);

        return await tcs.Task;
    }

    /// <summary>
    /// Resolves true for continue offline and false for retry, hiding the prompt and removing both
    /// listeners either way.
    /// </summary>
    async Task<bool> WaitSwitchToOffline()
    {
        var tcs = new TaskCompletionSource<bool>();
        switchToOffline.mainScreen.SetActive(true);
        void OnContinueOffline()
        {
            switchToOffline.mainScreen.SetActive(false);
            switchToOffline.continueButton.onClick.RemoveListener(OnContinueOffline);
            switchToOffline.retryButton.onClick.RemoveListener(OnRetry);
            tcs.TrySetResult(true);
        }

        void OnRetry()
        {
            switchToOffline.mainScreen.SetActive(false);
            switchToOffline.continueButton.onClick.RemoveListener(OnContinueOffline);
            switchToOffline.retryButton.onClick.RemoveListener(OnRetry);
            tcs.TrySetResult(false);
        }

        switchToOffline.continueButton.onClick.AddListener(OnContinueOffline);
        switchToOffline.retryButton.onClick.AddListener(OnRetry);
        return await tcs.Task;
    }

    /// <summary>
    /// Returns false if no lab is queued for download. Otherwise it disconnects Photon, waits for a
    /// disconnected or fresh state, then switches to offline mode and waits until it reports
    /// connected to the master server before creating the room. Offline mode is set only after the
    /// disconnect has finished.
    /// </summary>
    private async Task<bool> EnterLabsDeepLinkRoom()
    {
        if (VXRLDownloadState.Instance.OnTheDocketToDownload == null)
        {
            Debug.LogError("No Lab is currently selected! Unable to set up room!");
            return false;
        }

        VXRLJoinState.LocalOffline = true;

        // Load as offline player, just to set the properties as they would be normally, and to set the module down correctly
        PhotonNetwork.Disconnect();
        while (PhotonNetwork.NetworkClientState != ClientState.Disconnected && PhotonNetwork.NetworkClientState != ClientState.PeerCreated)
        {
            await Awaitable.NextFrameAsync();
        }

        PhotonNetwork.OfflineMode = true;
        while (PhotonNetwork.NetworkClientState != ClientState.ConnectedToMasterServer)
        {
            await Awaitable.NextFrameAsync();
        }

        // Setting default room options and loading the scene
        VXRLJoinState.Instance.EnterI_Create(RoomManager.GenerateOfflineRoomProps());
        return true;
    }

    /// <summary>
    /// Wraps Unity's Awaitable in a Task so it can be passed to UpdateBarAsync.
    /// </summary>
    private static async Task WaitForSeconds(float seconds)
    {
        await Awaitable.WaitForSecondsAsync(seconds);
    }
}
