/*
 * Runs the menu's full reload: a loading screen is shown, then settings, products, purchases,
 * assignments, avatars, subjects, module data, dev bundles, spawnables, user files and featured
 * data are fetched or rebuilt in a fixed order, and finally the screen fades out and
 * OnReloadComplete is dispatched. Every public trigger (Start, login, logout, focus regain, dev
 * room, buttons) goes through the private Reload(string), which runs one InternalReload at a time
 * using mainReloadTask and the static ShouldCancelAsap flag. InternalReload checks
 * CancelReloadRequested after each awaited step, so a newer request can abort the running one.
 * UpdateBarAsync moves the progress slider within a band while a task runs, and VersionCheck
 * compares dotted version strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ExitGames.Client.Photon;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using BrabeMex.Startup;
using Newtonsoft.Json;
using UnityEngine.Events;
using Photon.Pun;
using UnityEngine.Networking;
using System.Threading.Tasks.Sources;
using VXRLParsedInfo = SELSABEXParsedInfo;
using VXRLParsedModuleInfo = SELSABEXParsedModuleInfo;

public class VXRLReload : VXRLCallbacks
{
    [SerializeField] private Image loadingScreen;
    [SerializeField] private Image loadingLogo;
    [SerializeField] private Image loadBarBG;

    [SerializeField] private GameObject forcedLogoutScreen;
    [SerializeField] private GameObject loadingError;
    [SerializeField] private GameObject organizationButton;
    [SerializeField] private GameObject organizationFilter;
    [SerializeField] private GameObject devFilter;
    [SerializeField] private GameObject tutorialPopup;
    [SerializeField] private GameObject expiredPreReleaseScreen;
    [SerializeField] private Slider loadBar;
    [SerializeField] private Button reloadButton;
    [SerializeField] private Button refreshDevBundlesButton;
    [SerializeField] private TextMeshProUGUI versionTextBox;
    [SerializeField] private TextMeshProUGUI loadingInfo;
    [SerializeField] private TextMeshProUGUI organizationButtonText;
    [SerializeField] private Toggle debugToggle;

    [SerializeField] private Color loadingSolidColor;
    [SerializeField] private Color loadingFadedColor;

    /// <summary>
    /// Set only when the debug toggle is on; at the end of InternalReload it reopens the Settings
    /// sidebar and is cleared again.
    /// </summary>
    private bool reloadedFromDevCheats = false;
    /// <summary>
    /// Set only when assignments exist; at the end of InternalReload it reopens the Assignments
    /// sidebar and is cleared again.
    /// </summary>
    private bool reloadedFromAssignments = false;
    /// <summary>
    /// Forces the dev bundle list to be fetched again even when PlayerPrefs already holds
    /// "DevBundleList". It is cleared at the refresh step, and while it is set StartLoading keeps
    /// the refresh button hidden.
    /// </summary>
    private bool requestRefreshDevBundles = false;

    /// <summary>
    /// Becomes true once a product fetch succeeds, so later reloads skip that step. Only
    /// RegenerateShopifyAndReload resets it.
    /// </summary>
    private bool generatedShopify = false;

    public UnityEvent onReload;

    /// <summary>
    /// Non-null while a run is in flight. CancelReloadRequested, ReloadError, the early cancel in
    /// InternalReload and the end of FinishedLoading set it back to null, and Reload(string) waits
    /// for that before starting a new run.
    /// </summary>
    private Task mainReloadTask;

    /// <summary>
    /// Static, so it is shared across instances. It is raised when a reload request arrives during
    /// a running one, and is polled between steps and during the fade in FinishedLoading.
    /// </summary>
    public static bool ShouldCancelAsap = false;

    public void QuitApp()
    {
        Application.Quit();
    }
    private void Start()
    {
        versionTextBox.text = "v" + Application.version;
        Reload("start");
    }

    /// <summary>
    /// Only the Photon master client reloads when the dev room loads; other clients ignore the
    /// callback.
    /// </summary>
    public override void OnDevRoomLoaded()
    {
        if (PhotonNetwork.IsMasterClient)
        {
            Reload("dev room master client reload");
        }
    }

    public void ReloadButGoBackToDevCheats()
    {
        // The return to dev cheats is only remembered in debug mode; otherwise this is a plain
        // reload.
        if (debugToggle.isOn) { reloadedFromDevCheats = true; }
        Reload("reload but go back to dev cheats"); 
    }
    public void ReloadButGoBackToAssignments() 
    {
        if (NexusAssignmentManager.Instance.Assignments.Count > 0) { reloadedFromAssignments = true; }
        Reload("reload but go back to assignments");
    }

    public void RefreshDevBundlesAndReload()
    {
        // Does nothing while dev bundles are disabled in settings.
        if (VXRSettingsManager.Instance.DevBundles)
        {
            requestRefreshDevBundles = true;
            Reload("refreshDevBundles");
        }
    }

    public void RegenerateShopifyAndReload()
    {
        // Mini menu mode never fetches products, so regenerating them there is skipped entirely.
        if (!VXRLMenu.MiniMenu)
        {
            generatedShopify = false;
            Reload("regenShopify");
        }
    }

    [NaughtyAttributes.Button]
    public void Reload() { Reload("unity event"); }
    /// <summary>
    /// async void, so exceptions must be caught here; nothing upstream can observe them.
    /// </summary>
    private async void Reload(string callMethod)
    {
        VXRLDebugLogger.Logger?.NexusLog("Calling Reload via: " + callMethod, VXRLDebugLogger.LogType.RELOAD);

        // The do-while always yields at least one frame, then keeps waiting until the callback
        // dispatcher reports it is ready.
        do
        {
            await Awaitable.NextFrameAsync();
        }
        while (!VXRLCallbackDispatch.Instance.ReadyForVXRLCallbacks);
        
        // A run is already going, so ask it to stop at its next cancel check.
        if (this.mainReloadTask is not null)
        {
            ShouldCancelAsap = true;
        }

        // If the flag drops back to false while this caller waits, another caller already saw the
        // slot free and started a new run, so this request returns. This collapses overlapping
        // requests into one run.
        while (this.mainReloadTask is not null)
        {
            if (!ShouldCancelAsap) { return; }
            await Awaitable.NextFrameAsync();
        }
        
        // Cleared before starting so the new run does not cancel itself at its first check.
        ShouldCancelAsap = false;
        Task reloadTask = this.InternalReload();
        this.mainReloadTask = reloadTask;

        try
        {
            await reloadTask;
        }
        catch (Exception e)
        {
            Debug.LogException(e);
            // The error screen is only shown if the failing task is still the current one, so a
            // superseded run's exception cannot overwrite the newer run's loading screen.
            if (this.mainReloadTask == reloadTask) { ReloadError(); }
        }
    }

    private async Task InternalReload()
    {
        // Bails out without touching the UI if a cancel was raised before this run began.
        if (ShouldCancelAsap)
        {
            VXRLDebugLogger.Logger?.NexusLog("Cancelled Reload for whatever reason...\n", VXRLDebugLogger.LogType.RELOAD);
            this.mainReloadTask = null;
            return;
        }

        VXRLDebugLogger.Logger?.NexusLog("Reloading...", VXRLDebugLogger.LogType.RELOAD);
        VXRLTranslationHandler.TranslateImmediate(loadingInfo, new VXRLTranslation("common_reloading").WithSuffix("..."));

        VXRLDebugLogger.Logger?.NexusLog("Load Settings", VXRLDebugLogger.LogType.RELOAD);
        VXRSettingsManager.Instance.LoadSettings();

        // The telegram and prefab pool are reset only on the full, already initialised menu.
        if (VXRLMenu.Initialized && !VXRLMenu.MiniMenu)
        {
            TelegramSystem.Telegram.ResetTelegram();
            PhotonNetwork.PrefabPool.ResetPool();
        }

        VXRLMenu.Main.NetworkManager.ConnectToPhotonNetwork();

        onReload?.Invoke();

        VXRLDebugLogger.Logger?.NexusLog("onReload Invoked", VXRLDebugLogger.LogType.RELOAD);

        // Listeners get OnBeforeReload before the loading screen appears; the matching
        // OnReloadComplete is sent from FinishedLoading.
        VXRLCallbackDispatch.TriggerVXRLCallback(VXRLCallbackMethod.OnBeforeReload, (IVXRLCallbacks vxrlListener) =>
        {
            vxrlListener.OnBeforeReload();
        });

        // Stays disabled until FinishedLoading or ReloadError turns it back on.
        reloadButton.interactable = false;

        StartLoading();

        // && binds before ||, so this is (internet && dev bundles on && no saved list) || explicit
        // request, the same test the dev bundle step uses. When true, the early progress bands
        // collapse to 0 so the dev bundle refresh can own 0 to 0.33.
        bool isGoingToRefreshDevBundles =
            VXRLOfflineLabsSettings.ShouldConnectToInternet &&
            VXRSettingsManager.Instance.DevBundles &&
            !PlayerPrefs.HasKey("DevBundleList") || this.requestRefreshDevBundles;

        // DEV CHEATS
        // if last check slipped into previous month, run the check for it
        int lastCheckInt = VXRSettingsManager.Instance.LastDevCheatsCheck;
        // LastDevCheatsCheck packs year*100+month into one int, so /100 gives the year and %100
        // the month of the first day compared below.
        DateTime now = DateTime.UtcNow;
        DateTime yearMonthStart = new DateTime(now.Year, now.Month, 1);

        if (new DateTime(lastCheckInt / 100, lastCheckInt % 100, 1) < yearMonthStart)
        {
            // Stores the current month in the same packed form, so the dev cheat check runs at
            // most once per calendar month.
            VXRSettingsManager.Instance.LastDevCheatsCheck = yearMonthStart.Year * 100 + yearMonthStart.Month;

            VXRLMenu.Settings.LocalDevCheatSettings.CheckIfShouldCloseDevCheats();
        }

        // The offline module and spawnable lists are rebuilt on every reload, whatever the
        // connection state.
        OfflineModuleDownloadHandler.PopulateOfflineModuleList();
        OfflineSpawnableDownloadHandler.PopulateOfflineSpawnableList();

        // PRODUCTS
        if (!VXRLMenu.MiniMenu && !this.generatedShopify && VXRLOfflineLabsSettings.ShouldConnectToInternet)
        {
            VXRLDebugLogger.Logger?.NexusLog("Retrieving available products...", VXRLDebugLogger.LogType.RELOAD);
            VXRLTranslationHandler.TranslateImmediate(loadingInfo, new VXRLTranslation("vxrlmenu_reload_products").WithSuffix("..."));

            // The flag is set only on success, so a failed product fetch is retried on the next
            // reload.
            if (await VXRLMenu.Shop.ShopifyPage.GetShopifyProducts())
            {
                this.generatedShopify = true;
            }
            
            if (CancelReloadRequested(out var _)) return;
        }
        
        // PURCHASES
        VXRLDebugLogger.Logger?.NexusLog("Checking for purchases...", VXRLDebugLogger.LogType.RELOAD);
        VXRLTranslationHandler.TranslateImmediate(loadingInfo, new VXRLTranslation("vxrlmenu_reload_purchases").WithSuffix("..."));

        // Purchases fill the band 0 to 0.05, or stay at 0 when dev bundles are about to be
        // refreshed.
        if (await this.UpdateBarAsync(VXRAccount.Instance.GetInventory(), 0, isGoingToRefreshDevBundles ? 0f : 0.05f))
        {
            VXRLDebugLogger.Logger?.NexusLog($"Parsed {VXRAccount.Instance.purchases.Count} purchases", VXRLDebugLogger.LogType.RELOAD);
        }

        if (CancelReloadRequested(out _)) return;
        
        // ASSIGNMENTS
        VXRLDebugLogger.Logger?.NexusLog("Checking for assignments...", VXRLDebugLogger.LogType.RELOAD);
        VXRLTranslationHandler.TranslateImmediate(loadingInfo, new VXRLTranslation("vxrlmenu_reload_assignments").WithSuffix("..."));

        if (await VXRAccount.Instance.GetAssignments())
        {
            VXRLDebugLogger.Logger?.NexusLog($"Parsed {NexusAssignmentManager.Instance.Assignments.Count} assignments", VXRLDebugLogger.LogType.RELOAD);
        }
        
        if (CancelReloadRequested(out _)) return;
        
        // AVATARS
        VXRLDebugLogger.Logger?.NexusLog("Loading player avatar options...", VXRLDebugLogger.LogType.RELOAD);
        VXRLTranslationHandler.TranslateImmediate(loadingInfo, new VXRLTranslation("vxrlmenu_reload_avatars").WithSuffix("..."));

        // Waits until the avatar menu reports it is generated, then yields four more frames before
        // the preview is reset.
        static async Task WaitForAvatarMenuGeneration()
        {
            while (VXRLMenu.Profile.AvatarMenuContentManager.IsGenerated == false)
            {
                await Awaitable.NextFrameAsync();
            }
            
            await Awaitable.NextFrameAsync();
            await Awaitable.NextFrameAsync();
            await Awaitable.NextFrameAsync();
            await Awaitable.NextFrameAsync();
        }
        
        if (!VXRLMenu.MiniMenu)
        {
            // Avatars fill the band 0.05 to 0.1 (zero when refreshing dev bundles).
            await this.UpdateBarAsync(WaitForAvatarMenuGeneration(), isGoingToRefreshDevBundles ? 0f : 0.05f, isGoingToRefreshDevBundles ? 0f : 0.1f);
            
            if (CancelReloadRequested(out _)) return;

            VXRLMenu.Other.ExternalReferences.ResetAvatarPreview();
        }
        
        // SUBJECT CATEGORIES RETRIEVAL
        if (VXRLOfflineLabsSettings.ShouldConnectToInternet)
        {
            // Subject categories are fetched only online; the organization check further down
            // reads OfficialModuleListHolder.SubjectCategories.
            await OfficialSubjectListHolder.FetchSubjectsAsync();
        }
        
        // MODULES
        VXRLDebugLogger.Logger?.NexusLog("Retrieving available module data...", VXRLDebugLogger.LogType.RELOAD);
        VXRLTranslationHandler.TranslateImmediate(loadingInfo, new VXRLTranslation("vxrlmenu_reload_modules").WithSuffix("..."));
        
        // Empty default, so the count log and FillModuleList still work when nothing is parsed.
        VXRLParsedModuleInfo[] parsedModules = Array.Empty<VXRLParsedModuleInfo>();

        if (VXRLOfflineLabsSettings.ShouldConnectToInternet)
        {
            (string json, UnityWebRequest.Result result) 
                responseTuple = await this.UpdateBarAsync(
                VXRLMenuAssetRetriever.LoadStringFromFile(NorveVikLinks.BrabeMexBlob + "/BrabeMexModuleData.json"), 
                    isGoingToRefreshDevBundles ? 0f : 0.1f, isGoingToRefreshDevBundles ? 0f : 0.15f);

            // Module JSON loads in the band 0.1 to 0.15; only the string half of the result tuple
            // is used.
            string moduleDataJson = responseTuple.json;

            if (CancelReloadRequested(out _)) return;
            
            // Without module data the reload cannot continue. ReloadError shows the error screen
            // and clears mainReloadTask before returning.
            if (string.IsNullOrEmpty(moduleDataJson))
            {
                VXRLDebugLogger.Logger?.NexusLog("BrabeMexModuleData.json returned empty", VXRLDebugLogger.LogType.RELOAD, LogType.Error);
                ReloadError();
                return;
            }
            else
            {
                parsedModules = JsonConvert.DeserializeObject<VXRLParsedModuleInfo[]>(moduleDataJson, VXRLParsedInfo.GetJsonSettings());
            }
        }
        else
        {
            VXRLDebugLogger.Logger?.NexusLog("Generating Offline Modules", VXRLDebugLogger.LogType.RELOAD);
            // Offline mode builds the module list locally instead of downloading JSON.
            parsedModules = VXRLOfflineLabsSettings.GenerateModulesOffline();
        }

        VXRLDebugLogger.Logger?.NexusLog($"Parsed {parsedModules.Length} modules", VXRLDebugLogger.LogType.RELOAD);

        // DEVBUNDLES
        string[] devBundleList = Array.Empty<string>();

        if (VXRLOfflineLabsSettings.ShouldConnectToInternet && VXRSettingsManager.Instance.DevBundles)
        {
            // Refetches when no list is saved yet or a refresh was requested. The request flag is
            // cleared before awaiting.
            if (!PlayerPrefs.HasKey("DevBundleList") || this.requestRefreshDevBundles)
            {
                this.requestRefreshDevBundles = false;
                VXRLDebugLogger.Logger?.NexusLog("Refreshing DevBundle data...", VXRLDebugLogger.LogType.RELOAD);
                VXRLTranslationHandler.TranslateImmediate(loadingInfo, new VXRLTranslation("vxrlmenu_reload_devbundles").WithSuffix("..."));

                // The refresh reports 0..1 progress, which is mapped onto the slider range 0 to
                // 0.33.
                await OfficialModuleListHolder.Instance.RefreshDevBundles(parsedModules, (progress) => loadBar.value = Mathf.Lerp(0f, 0.33f, progress));

                if (CancelReloadRequested(out _)) return;
                
                if (PlayerPrefs.HasKey("DevBundleList"))
                {
                    VXRLDebugLogger.Logger?.NexusLog($"DevBundles: List Generated - " + PlayerPrefs.GetString("DevBundleList"), VXRLDebugLogger.LogType.ADDITIONAL_DEBUG_INFO);
                }
            }

            if (PlayerPrefs.HasKey("DevBundleList"))
            {
                // The saved list is a comma-separated string; its entries become the set passed to
                // FillModuleList.
                devBundleList = PlayerPrefs.GetString("DevBundleList").Split(',');
            }
            
            if (CancelReloadRequested(out _)) return;
        }
        
        VXRLDebugLogger.Logger?.NexusLog("Loading available module data...", VXRLDebugLogger.LogType.RELOAD);
        VXRLTranslationHandler.TranslateImmediate(loadingInfo, new VXRLTranslation("vxrlmenu_reload_modules_load").WithSuffix("..."));

        // Module filling continues from where the previous step ended (0.33 after a refresh,
        // otherwise 0.15) up to 0.85.
        await OfficialModuleListHolder.Instance.FillModuleList(parsedModules, devBundleList.ToHashSet(), (progress) => loadBar.value = Mathf.Lerp((isGoingToRefreshDevBundles ? 0.33f : 0.15f), 0.85f, progress));

        if (CancelReloadRequested(out _)) return;

        VXRLDebugLogger.Logger?.NexusLog($"Loaded {OfficialModuleListHolder.Modules.Count} modules", VXRLDebugLogger.LogType.RELOAD);

        // SPAWNABLES
        VXRLDebugLogger.Logger?.NexusLog("Retrieving available spawnable data...", VXRLDebugLogger.LogType.RELOAD);
        VXRLTranslationHandler.TranslateImmediate(loadingInfo, new VXRLTranslation("vxrlmenu_reload_spawnables").WithSuffix("..."));

        // Spawnables fill the band 0.85 to 0.95.
        await this.UpdateBarAsync(OfficialSpawnableListHolder.Instance.RetrieveSpawnables(), 0.85f, 0.95f);

        if (CancelReloadRequested(out _)) return;

        // FORCED LOGOUT
        if (!VXRLMenu.MiniMenu && VXRAccount.Instance.forcedLogout)
        {
            if (forcedLogoutScreen) { forcedLogoutScreen.SetActive(true); }
            if (VXRAccount.Instance.IsLoggedIn) { Debug.LogError($"STILL LOGGED IN????"); }
            VXRAccount.Instance.forcedLogout = false;
        }

        // ORGANIZATION
        if (VXRAccount.Instance.IsLoggedIn && OfficialModuleListHolder.SubjectCategories.ContainsKey("internal_org"))
        {
            VXRLDebugLogger.Logger?.NexusLog("Detected Organization: " + VXRAccount.Instance.accountInfo.current_group.name, VXRLDebugLogger.LogType.RELOAD);
            VXRLTranslationHandler.TranslateImmediate(organizationButtonText, "vxrlmenu_someones_organization", VXRAccount.Instance.accountInfo.current_group.name);
            organizationButton.SetActive(true);
            organizationFilter.SetActive(true);
        }
        else
        {
            organizationButton.SetActive(false);
            organizationFilter.SetActive(false);
        }

        if (VXRAccount.Instance.IsLoggedInDemoAccount)
        {
            VXRLDebugLogger.Logger?.NexusLog("Detected Demo Account", VXRLDebugLogger.LogType.RELOAD);
        }

        // DEV BUNDLES
        devFilter.SetActive(VXRSettingsManager.Instance.DevBundles);
        if (VXRSettingsManager.Instance.DevBundles)
        {
            VXRLDebugLogger.Logger?.NexusLog("Detected DevBundles Enabled", VXRLDebugLogger.LogType.RELOAD);
        }

        // ASSIGNMENTS
        VXRLMenu.Assignments.AssignmentHandler.ShowButton(false);
        if (VXRAccount.Instance.IsLoggedIn && NexusAssignmentManager.Instance.Assignments.Count > 0 && VXRLMenu.Initialized && VXRLMenu.Assignments.AssignmentHandler)
        {
            VXRLDebugLogger.Logger?.NexusLog("Reading assignment data...", VXRLDebugLogger.LogType.RELOAD);
            VXRLTranslationHandler.TranslateImmediate(loadingInfo, new VXRLTranslation("vxrlmenu_reload_assignments_load").WithSuffix("..."));

            await VXRLMenu.Assignments.AssignmentHandler.GenerateAssignmentUI();

            if (CancelReloadRequested(out _)) return;
        }

        // USER FILES
        VXRLDebugLogger.Logger?.NexusLog("Fetching user files...", VXRLDebugLogger.LogType.RELOAD);
        VXRLTranslationHandler.TranslateImmediate(loadingInfo, new VXRLTranslation("vxrlmenu_reload_user_files").WithSuffix("..."));

        // User files fill the final band 0.95 to 1.
        if (await this.UpdateBarAsync(VXRAccount.Instance.FetchFilesFromNexus(false), 0.95f, 1))
        {
            VXRLDebugLogger.Logger?.NexusLog($"Found {VXRAccount.Instance.UserFiles.Count} user files", VXRLDebugLogger.LogType.RELOAD);
        }

        if (CancelReloadRequested(out _)) return;

        // FEATURED
        if (VXRLOfflineLabsSettings.ShouldConnectToInternet)
        {
            VXRLDebugLogger.Logger?.NexusLog("Reading featured data...", VXRLDebugLogger.LogType.RELOAD);
            VXRLTranslationHandler.TranslateImmediate(loadingInfo, new VXRLTranslation("vxrlmenu_reload_featured").WithSuffix("..."));

            // Empty entries are dropped from the featured list before it is parsed.
            string[] featuredDataList = await VXRLMenuAssetRetriever.LoadStringListFromFile(NorveVikLinks.BrabeMexBlob + "/FeaturedData.txt", StringSplitOptions.RemoveEmptyEntries);

            if (CancelReloadRequested(out _)) return;

            VXRLMenu.Other.FeaturedButton.ParseFeaturedData(featuredDataList);
        }
        else
        {
            // Offline mode replaces the downloaded featured data with a fixed sidebar entry
            // pointing to the catalog.
            VXRLMenu.Other.FeaturedButton.ForceFeaturedData(new System.Collections.Generic.Dictionary<string, string>() {
                { "type", "sidebar" },
                { "text", "<b>You are in Offline Mode</b><br>Check out which modules are included!" },
                { "button", "catalog" }
            });
        }

        // RESET PLAYER DATA
        if (!VXRLMenu.MiniMenu)
        {
            PhotonPlayerDataHolder.ResetPlayerData();
        }

        // Each return flag is consumed here, so it only affects the reload it was set for.
        if (reloadedFromDevCheats)
        {
            reloadedFromDevCheats = false;
            VXRLDebugLogger.Logger?.NexusLog("onReloadDevCheats Invoked", VXRLDebugLogger.LogType.RELOAD);
            VXRLMenu.SidebarButtons.Settings?.Invoke();
        }
        if (reloadedFromAssignments)
        {
            reloadedFromAssignments = false;
            VXRLDebugLogger.Logger?.NexusLog("onReloadAssignments Invoked", VXRLDebugLogger.LogType.RELOAD);
            VXRLMenu.SidebarButtons.Assignments?.Invoke();
        }

        // Waits one frame, then fills the bar completely before the fade begins.
        await Awaitable.NextFrameAsync();
        loadBar.value = 1;

        if (CancelReloadRequested(out _)) return;
        
        VXRLTranslationHandler.ClearImmediate(loadingInfo);

        // FinishedLoading clears mainReloadTask when it completes the whole fade.
        await FinishedLoading();

        // If a cancel arrived during the fade, FinishedLoading returns early; this check then
        // clears mainReloadTask. The result is ignored.
        CancelReloadRequested(out _);
    }

    /// <summary>
    /// Puts the loading screen into its error state with an empty red bar and a usable reload
    /// button. It also frees mainReloadTask so a new reload can start.
    /// </summary>
    private void ReloadError()
    {
        VXRLDebugLogger.Logger?.NexusLog($"RELOAD ERROR SCREEN", VXRLDebugLogger.LogType.RELOAD);
        reloadButton.interactable = true;
        loadingError.SetActive(true);
        loadBar.value = 0;
        loadBarBG.color = Color.red;
        this.mainReloadTask = null;
    }

    /// <summary>
    /// Each frame the bar moves a Time.deltaTime fraction of the way to targetValue and is clamped
    /// into [preTargetValue, targetValue]. For example, value 0.02, target 0.05 and deltaTime 0.016
    /// give 0.02048. A bar below the band jumps straight to preTargetValue. Awaiting the finished
    /// task returns its result or rethrows its exception.
    /// </summary>
    private async Task<T> UpdateBarAsync<T>(Task<T> asyncOp, float preTargetValue, float targetValue)
    {
        while (asyncOp.IsCompleted == false)
        {
            float nextLerpValue = Mathf.Lerp(loadBar.value, targetValue, Time.deltaTime);
            nextLerpValue = Mathf.Clamp(nextLerpValue, preTargetValue, targetValue);
            
            this.loadBar.value = nextLerpValue;

            await Awaitable.NextFrameAsync();
        }

        return await asyncOp;
    }

    /// <summary>
    /// Same per-frame slider loop for tasks without a result; it returns as soon as the task
    /// reports completion.
    /// </summary>
    private async Task UpdateBarAsync(Task asyncOp, float preTargetValue, float targetValue)
    {
        while (asyncOp.IsCompleted == false)
        {
            float nextLerpValue = Mathf.Lerp(loadBar.value, targetValue, Time.deltaTime);
            nextLerpValue = Mathf.Clamp(nextLerpValue, preTargetValue, targetValue);
            
            this.loadBar.value = nextLerpValue;

            await Awaitable.NextFrameAsync();
        }
    }

    public void SetPreReleaseExpired() { this.expiredPreReleaseScreen.SetActive(true); }

    public override void OnLoginSuccessful()
    {
        Reload("login");
    }

    public override void OnLogoutSuccessful()
    {
        Reload("logout");
    }

    public override void OnDevCheats()
    {
        ReloadButGoBackToDevCheats();
    }

    /// <summary>
    /// Skips the reload when the menu is not ready, in mini menu mode, or when Photon is already
    /// connected and in a lobby.
    /// </summary>
    public override void OnResumeOrGainFocus()
    {
        if (!VXRLMenu.Initialized || VXRLMenu.MiniMenu) { return;}
        if(PhotonNetwork.IsConnected && PhotonNetwork.IsConnectedAndReady && PhotonNetwork.InLobby) { return; }
        
        Reload("resume or gain focus");
    }

    public static int VersionCheck(string checkVersion)
    {
        return VersionCheck(checkVersion, Application.version);
    }

    /// <summary>
    /// Returns 1 when checkVersion is older than currVersion, -1 when it is newer, and 0 when they
    /// are equal. Text after the first '-' is dropped and the shorter list is padded with "0". For
    /// example, "1.2" against "1.10.3-dev" compares [1,2,0] with [1,10,3]; since 2&lt;10, the
    /// result is 1. Parts that fail to parse are skipped.
    /// </summary>
    public static int VersionCheck(string checkVersion, string currVersion)
    {
        List<string> cvSplit = checkVersion.Split('-')[0].Split('.').Select(s => s.Trim()).ToList();
        List<string> apvSplit = currVersion.Split('-')[0].Split('.').Select(s => s.Trim()).ToList();

        while (cvSplit.Count < apvSplit.Count) { cvSplit.Add("0"); }
        while (apvSplit.Count < cvSplit.Count) { apvSplit.Add("0"); }

        for (int i = 0; i < cvSplit.Count; i++)
        {
            if (int.TryParse(cvSplit[i], out int cvSplitI) && int.TryParse(apvSplit[i], out int apvSplitI))
            {
                if (cvSplitI < apvSplitI)
                {
                    return 1;
                }
                else if (cvSplitI > apvSplitI)
                {
                    return -1;
                }
            }
        }

        return 0;
    }


    private void StartLoading()
    {
        LeanTween.cancel(gameObject);

        // The refresh button is offered only when a saved dev bundle list exists and no refresh is
        // already queued.
        refreshDevBundlesButton.gameObject.SetActive(VXRLOfflineLabsSettings.ShouldConnectToInternet && VXRSettingsManager.Instance.DevBundles && PlayerPrefs.HasKey("DevBundleList") && !requestRefreshDevBundles);
        // The tutorial shows only on the full, online menu, until it has been seen, and never when
        // the app version contains "dev".
        tutorialPopup.SetActive(!VXRLMenu.MiniMenu && VXRLOfflineLabsSettings.ShouldConnectToInternet && !VXRSettingsManager.Instance.AlreadySeenTutorial && !Application.version.Contains("dev"));
        loadingError.SetActive(false);

        VXRLDebugLogger.Logger?.NexusLog("LOADING SCREEN ON", VXRLDebugLogger.LogType.RELOAD);
        loadingScreen.color = loadingSolidColor;
        loadingLogo.color = Color.white;
        loadingScreen.gameObject.SetActive(true);
        loadingLogo.gameObject.SetActive(true);

        loadBarBG.color = Color.black;
        loadBar.value = 0;
        ((RectTransform)loadBar.transform).sizeDelta = new Vector2(1610, 72);

        LabsDontDestroyOnLoad.Instance.OtherData.lastLoadStart = DateTime.UtcNow;
    }

    /// <summary>
    /// Fades the screen over 2s, shrinks the bar over 0.5s, then fades the logo over 1.5s. After
    /// each wait it returns if a cancel arrived, leaving mainReloadTask for CancelReloadRequested
    /// to clear.
    /// </summary>
    private async Task FinishedLoading()
    {
        refreshDevBundlesButton.gameObject.SetActive(false);

        VXRLDebugLogger.Logger?.NexusLog("LOADING SCREEN FADE\n", VXRLDebugLogger.LogType.RELOAD);

        LeanTween.value(gameObject, (Color c) => loadingScreen.color = c, loadingSolidColor, loadingFadedColor, 2f).setOnComplete(
            () => { loadingScreen.gameObject.SetActive(false);
            }
        );

        RectTransform rt = loadBar.transform as RectTransform;
        LeanTween.value(gameObject, rt.sizeDelta.x, 0, 0.5f).setEase(LeanTweenType.easeInOutQuad).setOnUpdate((float width) =>
            {
                rt.sizeDelta = new Vector2(width, rt.sizeDelta.y);
            }
        );

        await Awaitable.WaitForSecondsAsync(0.5f);
        
        if (ShouldCancelAsap) { return; }

        LeanTween.value(gameObject, (Color c) => loadingLogo.color = c, Color.white, new Color(1, 1, 1, 0), 1.5f).setEase(LeanTweenType.easeInQuad).setOnComplete(
            () => { loadingLogo.gameObject.SetActive(false);
            }
        );

        await Awaitable.WaitForSecondsAsync(1.5f);
        
        if (ShouldCancelAsap) { return; }

        // && binds before ||, so MiniMenu only guards the lastLoadStart half. StartLoading already
        // stamped lastLoadStart this run, so the lastLoadComplete half decides: the mic update
        // runs while it still holds DateTime.MinValue, which the next line replaces.
        if (!VXRLMenu.MiniMenu && LabsDontDestroyOnLoad.Instance.OtherData.lastLoadStart == DateTime.MinValue || 
            LabsDontDestroyOnLoad.Instance.OtherData.lastLoadComplete == DateTime.MinValue)
        {
            if (VXRAccount.Instance) { VXRAccount.Instance.UpdateMicPermission(); }
        }

        LabsDontDestroyOnLoad.Instance.OtherData.lastLoadComplete = DateTime.UtcNow;

        VXRLCallbackDispatch.TriggerVXRLCallback(VXRLCallbackMethod.OnReloadComplete, (IVXRLCallbacks vxrlListener) =>
        {
            vxrlListener.OnReloadComplete();
        });

        this.reloadButton.interactable = true;
        
        this.mainReloadTask = null;
    }

    /// <summary>
    /// The out parameter is always false and never read. On a cancel it clears mainReloadTask,
    /// which lets the Reload(string) call waiting in its loop start the new run.
    /// </summary>
    private bool CancelReloadRequested(out bool _)
    {
        _ = false;

        if (ShouldCancelAsap)
        {
            VXRLDebugLogger.Logger?.NexusLog("Cancelled Reload for whatever reason...\n", VXRLDebugLogger.LogType.RELOAD);
            this.mainReloadTask = null;
            return true;
        }

        return false;
    }
}
