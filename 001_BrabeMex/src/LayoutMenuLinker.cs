/*
 * Drives a layout menu panel: SelectLayout copies an entry from OfficialLayoutListHolder.Layouts
 * into SelectedLayout and sets which buttons and popups are available, and most actions then act
 * on that selection. Actions that change stored layouts (sync, duplicate, save, overwrite, delete,
 * convert) show loadingScreen, call LayoutManager, OfficialLayoutListHolder or OldLayoutConverter,
 * reload the layout list and reselect the current collection, and hide loadingScreen in a finally
 * block. The "Attempt" methods check conditions first and open a confirmation or warning popup
 * instead of acting, while OverwriteAndSyncLayout, OverwriteLayout and LoadLayout act without
 * those checks. The capture and load-relative toggles flip flags on LayoutManager and refresh
 * markers and info text.
 */
using System;
using CreatorSpace;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using BrabeMex.Startup;

public class LayoutMenuLinker : MonoBehaviour
{
    /// <summary>
    /// Both static properties go through VXRLMenu.NonLobby on each access, so they use whatever
    /// instance it holds at call time.
    /// </summary>
    private static SpawnableCollectionListingManager SpawnableCollectionListingManager => VXRLMenu.NonLobby.SpawnableCollectionListingManager;
    private static MenuSpawningLinker SpawnableMenuLinker => VXRLMenu.NonLobby.SpawnableMenuLinker;
    [SerializeField] private GameObject loadingScreen;

    [SerializeField] private GameObject layoutConversionSection;
    
    [SerializeField] private GameObject captureLockedMarker;
    [SerializeField] private GameObject captureSharedMarker;
    
    [SerializeField] private GameObject loadRelativeMarker;
    
    [SerializeField] private GameObject selectedLayoutPopup;
    [SerializeField] private GameObject createLayoutPopup;
    [SerializeField] private GameObject willOverwritePopup;
    [SerializeField] private GameObject willOverwriteSyncPopup;
    [SerializeField] private GameObject loadAnywayPopup;

    [SerializeField] private Button saveLayoutButton;
    [SerializeField] private Button loadLayoutButton;
    [SerializeField] private Button convertButton;
    [SerializeField] private Button syncButton;
    [SerializeField] private Button deleteButton;
    [SerializeField] private Button duplicateButton;

    [SerializeField] private NewVXRLInputField layoutNameInputField;

    [SerializeField] private TextMeshProUGUI createLayoutInfo;
    [SerializeField] private TextMeshProUGUI loadLayoutInfo;
    
    [SerializeField] private TextMeshProUGUI selectedLayoutText;
    [SerializeField] private TextMeshProUGUI loadAnywayText;
    [SerializeField] private TextMeshProUGUI loadLayoutButtonText;
    [SerializeField] private TextMeshProUGUI layoutSettingDropdownText;
    
    /// <summary>
    /// Null when nothing is selected; most actions return early on null, but DuplicateLayout and
    /// LoadLayout read it directly.
    /// </summary>
    private VXRLLayoutInfo SelectedLayout;

    /// <summary>
    /// Re-resolved on every use through SpawnableMenuLinker.ObjectSpawner, so no reference is
    /// cached in this component.
    /// </summary>
    private LayoutManager LayoutManager => SpawnableMenuLinker.ObjectSpawner.LayoutManager;

    public void SelectLayout(Guid layoutID)
    {
        // An ID missing from OfficialLayoutListHolder.Layouts, such as one removed by a list
        // reload, clears the selection so that no stale entry is kept.
        if (OfficialLayoutListHolder.Layouts.TryGetValue(layoutID, out VXRLLayoutInfo incomingLayout))
        {
            SelectedLayout = incomingLayout;
            selectedLayoutText.text = SelectedLayout.FileName + ".vxrl";
            // Sync is offered only to a logged-in, non-demo account, and only while the layout is
            // out of sync.
            syncButton.interactable = VXRAccount.Instance.IsLoggedIn && !VXRAccount.Instance.IsLoggedInDemoAccount && !SelectedLayout.IsInSync;
            duplicateButton.interactable = true;
            // Delete is only enabled for copies stored on the device.
            deleteButton.interactable = SelectedLayout.LocatedOnDevice;
            layoutConversionSection.SetActive(SelectedLayout.Version != 8);
            selectedLayoutPopup.SetActive(true);
            // Refreshes the load-relative marker and text so the popup matches LayoutManager's
            // current flag.
            UpdateLoadSettingsUI();
        }
        else
        {
            DeselectLayout();
        }
    }

    public void DeselectLayout()
    {
        SelectedLayout = null;
        selectedLayoutPopup.SetActive(false);
        // Hidden here as well because SelectLayout may have shown it.
        layoutConversionSection.SetActive(false);
    }

    public void AttemptSyncLayout()
    {
        if (SelectedLayout == null)
        {
            return;
        }

        if (SelectedLayout.IsInSync)
        {
            return;
        }

        // When the transfer would replace an existing file, willOverwriteSyncPopup is shown and
        // nothing is synced yet.
        if (SyncNeedsOverwriteConfirmation(SelectedLayout))
        {
            willOverwriteSyncPopup.SetActive(true);
            return;
        }

        SyncLayout();
    }

    /// <summary>
    /// Skips the overwrite check; SyncLayout still re-checks the selection and the sync state.
    /// </summary>
    public void OverwriteAndSyncLayout()
    {
        SyncLayout();
    }

    /// <summary>
    /// Picks the sync direction. A layout on both the device and the nexus uploads only if
    /// DataFromDevice is set, and a device-only layout uploads. Any other layout downloads.
    /// Example: LocatedOnNexus true and LocatedOnDevice false gives false, so the layout is
    /// downloaded.
    /// </summary>
    private static bool ShouldUploadToNexus(VXRLLayoutInfo layout)
    {
        if (layout.LocatedOnNexus && layout.LocatedOnDevice)
        {
            return layout.DataFromDevice;
        }

        return layout.LocatedOnDevice;
    }

    /// <summary>
    /// Passes WillOverwrite a flag pair that depends on where the layout lives: (true, true) when
    /// it is on both sides, (false, true) for an upload and (true, false) for a download.
    /// </summary>
    private static bool SyncNeedsOverwriteConfirmation(VXRLLayoutInfo layout)
    {
        if (layout.LocatedOnNexus && layout.LocatedOnDevice)
        {
            return LayoutManager.WillOverwrite(layout.FileName, true, true);
        }

        if (ShouldUploadToNexus(layout))
        {
            return LayoutManager.WillOverwrite(layout.FileName, false, true);
        }

        return LayoutManager.WillOverwrite(layout.FileName, true, false);
    }

    /// <summary>
    /// Callers cannot await this; the finally hides loadingScreen whether the transfer succeeds,
    /// returns false or throws.
    /// </summary>
    private async void SyncLayout()
    {
        if (SelectedLayout == null)
        {
            return;
        }

        if (SelectedLayout.IsInSync)
        {
            return;
        }
        
        // The ID is copied first because DeselectLayout nulls SelectedLayout, and
        // SelectLayout(storedGuid) must find the layout again in the reloaded list.
        Guid storedGuid = SelectedLayout.LayoutID;
        bool uploadToNexus = ShouldUploadToNexus(SelectedLayout);

        loadingScreen.SetActive(true);

        try
        {
            if (uploadToNexus)
            {
                // On a false result nothing is refreshed and the current selection stays.
                if (await OfficialLayoutListHolder.Instance.UploadToNexusFromDevice(SelectedLayout.LayoutID))
                {
                    DeselectLayout();
                    // The upload path refetches the nexus file list before rebuilding the layout
                    // list; the download path skips this step.
                    await VXRAccount.Instance.FetchFilesFromNexus(true);
                    await OfficialLayoutListHolder.Instance.LoadLayoutList();
                    SpawnableCollectionListingManager.SelectCurrent();
                    SelectLayout(storedGuid);
                }
            }
            else if (await OfficialLayoutListHolder.Instance.DownloadFromNexusToDevice(SelectedLayout.LayoutID))
            {
                DeselectLayout();
                await OfficialLayoutListHolder.Instance.LoadLayoutList();
                SpawnableCollectionListingManager.SelectCurrent();
                SelectLayout(storedGuid);
            }
        }
        finally
        {
            loadingScreen.SetActive(false);
        }
    }

    public async void DuplicateLayout()
    {
        loadingScreen.SetActive(true);

        try
        {
            // SelectedLayout must be non-null here, because it is dereferenced without a check.
            LayoutManager.DuplicateLayout(SelectedLayout.LayoutID);
            DeselectLayout();
            await OfficialLayoutListHolder.Instance.LoadLayoutList();
            SpawnableCollectionListingManager.SelectCurrent();
        }
        finally
        {
            loadingScreen.SetActive(false);
        }
    }

    /// <summary>
    /// Blank or whitespace-only names do nothing, and a name that would overwrite opens
    /// willOverwritePopup instead of saving.
    /// </summary>
    public void AttemptSaveLayout()
    {
        string layoutName = layoutNameInputField.InputFieldText;
        if (string.IsNullOrWhiteSpace(layoutName))
        {
            return;
        }

        if (LayoutManager.WillOverwrite(layoutName, true, false))
        {
            willOverwritePopup.SetActive(true);
            return;
        }

        SaveLayout();
    }

    private async void SaveLayout()
    {
        loadingScreen.SetActive(true);
        
        try
        {
            // The name is read again from the input field, so this has to run before
            // CloseCreateLayoutWindow clears the text.
            LayoutManager.SaveLayout(layoutNameInputField.InputFieldText);
            CloseCreateLayoutWindow();
            await OfficialLayoutListHolder.Instance.LoadLayoutList();
            SpawnableCollectionListingManager.SelectCurrent();
        }
        finally
        {
            loadingScreen.SetActive(false);
        }
    }

    public async void OverwriteLayout()
    {
        loadingScreen.SetActive(true);
        
        try
        {
            // Same order as SaveLayout: the name is read before CloseCreateLayoutWindow clears the
            // field.
            LayoutManager.OverwriteLayout(layoutNameInputField.InputFieldText);
            CloseCreateLayoutWindow();
            await OfficialLayoutListHolder.Instance.LoadLayoutList();
            SpawnableCollectionListingManager.SelectCurrent();
        }
        finally
        {
            loadingScreen.SetActive(false);
        }
    }

    public void AttemptLoadLayout()
    {
        if (SelectedLayout == null)
        {
            return;
        }
        
        // Hidden first so that an earlier warning does not stay open when this call loads
        // directly.
        loadAnywayPopup.SetActive(false);

        // A layout with a creator user ID belongs to the user when that ID equals NexusUserId; a
        // layout without one falls back to the device fingerprint. Example: an empty user ID and a
        // matching fingerprint give belongsToThisDevice true and belongsToCurrentUser false.
        bool belongsToCurrentUser = !string.IsNullOrEmpty(SelectedLayout.LayoutCreatorUserID) && VXRAccount.NexusUserId == SelectedLayout.LayoutCreatorUserID;
        bool belongsToThisDevice = string.IsNullOrEmpty(SelectedLayout.LayoutCreatorUserID) && !string.IsNullOrEmpty(SelectedLayout.LayoutCreatorFingerprint) && VXRLDeviceManager.DeviceFingerprint == SelectedLayout.LayoutCreatorFingerprint;

        // Only the first matching case sets the warning text, checked in this order: offline,
        // another owner, a different loaded module, zero spawnables. A layout that passes all four
        // loads directly.
        if (!VXRLOfflineLabsSettings.ShouldConnectToInternet)
        {
            VXRLTranslationHandler.TranslateImmediate(loadAnywayText, "vxrlmenu_spawnables_layout_load_anyway_offline");
            loadAnywayPopup.SetActive(true);
        }
        else if (!belongsToCurrentUser && !belongsToThisDevice)
        {
            VXRLTranslationHandler.TranslateImmediate(loadAnywayText, "vxrlmenu_spawnables_layout_load_anyway_user");
            loadAnywayPopup.SetActive(true);
        }
        else if (VXRLDownloadState.Instance != null && VXRLDownloadState.Instance.CurrentModule != null && VXRLDownloadState.Instance.CurrentModule.ModuleID != SelectedLayout.ModuleID)
        {
            VXRLTranslationHandler.TranslateImmediate(loadAnywayText, "vxrlmenu_spawnables_layout_load_anyway_module");
            loadAnywayPopup.SetActive(true);
        }
        else if (SelectedLayout.SpawnableCount == 0)
        {
            VXRLTranslationHandler.TranslateImmediate(loadAnywayText, "vxrlmenu_spawnables_layout_load_anyway_empty");
            loadAnywayPopup.SetActive(true);
        }
        else
        {
            LoadLayout();
        }
    }

    /// <summary>
    /// Loads without any of the AttemptLoadLayout checks and needs a non-null selection.
    /// </summary>
    public void LoadLayout()
    {
        LayoutManager.LoadLayout(SelectedLayout.Data);
        DeselectLayout();
    }

    public async void DeleteLayout()
    {
        // Starts empty so that a null selection reaches the empty-name return below.
        string layoutName = "";
        if (SelectedLayout != null)
        {
            if (!SelectedLayout.LocatedOnDevice)
            {
                return;
            }
            // FileName has no extension, so ".vxrl" is appended before the name is passed to
            // LayoutManager.DeleteLayout.
            layoutName = SelectedLayout.FileName + ".vxrl";
        }

        if (string.IsNullOrEmpty(layoutName))
        {
            return;
        }

        loadingScreen.SetActive(true);
        
        try
        {
            LayoutManager.DeleteLayout(layoutName);
            DeselectLayout();
            await OfficialLayoutListHolder.Instance.LoadLayoutList();
            SpawnableCollectionListingManager.SelectCurrent();
        }
        finally
        {
            loadingScreen.SetActive(false);
        }
    }

    public async void ConvertLayout()
    {
        loadingScreen.SetActive(true);

        try
        {
            if (SelectedLayout != null)
            {
                // Read before the await, so whether to refetch from the nexus depends on the state
                // before UpgradeAndReplaceLayout ran.
                bool storedNexusBool = SelectedLayout.LocatedOnNexus;
                await OldLayoutConverter.UpgradeAndReplaceLayout(SelectedLayout);
                if (storedNexusBool)
                {
                    await VXRAccount.Instance.FetchFilesFromNexus(true);
                }
            }

            // The list reloads even when nothing is selected, and here the reload runs before
            // DeselectLayout.
            await OfficialLayoutListHolder.Instance.LoadLayoutList();
            DeselectLayout();
            SpawnableCollectionListingManager.SelectCurrent();
        }
        finally
        {
            loadingScreen.SetActive(false);
        }
    }

    public void ToggleCaptureShared()
    {
        // Unity's bool conversion on objects: a missing or destroyed LayoutManager skips the
        // toggle.
        if (!LayoutManager)
        {
            return;
        }
        
        LayoutManager.captureShared = !LayoutManager.captureShared;
        UpdateCaptureUI();
    }
    
    public void ToggleCaptureLocked()
    {
        if (!LayoutManager)
        {
            return;
        }
        
        LayoutManager.captureLocked = !LayoutManager.captureLocked;
        UpdateCaptureUI();
    }
    
    private void UpdateCaptureUI()
    {
        captureSharedMarker.SetActive(LayoutManager.captureShared);
        captureLockedMarker.SetActive(LayoutManager.captureLocked);
        // Saving needs at least one capture flag and a non-blank name; EnsureNameIsGood applies
        // the same rule to the text it is given.
        saveLayoutButton.interactable = (LayoutManager.captureShared || LayoutManager.captureLocked) && !string.IsNullOrWhiteSpace(layoutNameInputField.InputFieldText);
        
        // Both flags show the combined message, and with neither flag the info text is cleared.
        if (LayoutManager.captureShared && LayoutManager.captureLocked)
        {
            VXRLTranslationHandler.TranslateImmediate(createLayoutInfo, "vxrlmenu_spawnables_layout_create_both");
        }
        else if (LayoutManager.captureLocked)
        {
            VXRLTranslationHandler.TranslateImmediate(createLayoutInfo, "vxrlmenu_spawnables_layout_create_locked");
        }
        else if (LayoutManager.captureShared)
        {
            VXRLTranslationHandler.TranslateImmediate(createLayoutInfo, "vxrlmenu_spawnables_layout_create_shared");
        }
        else
        {
            VXRLTranslationHandler.ClearImmediate(createLayoutInfo);
        }
    }

    public void EnsureNameIsGood(string incomingText)
    {
        saveLayoutButton.interactable = (LayoutManager.captureShared || LayoutManager.captureLocked) &&
                                        !string.IsNullOrWhiteSpace(incomingText);
    }

    public void SetLoadSetting(int incomingSetting)
    {
        if (!LayoutManager)
        {
            return;
        }

        UpdateLoadSettingsUI();
    }

    public void ToggleLoadRelative()
    {
        if (!LayoutManager)
        {
            return;
        }
        
        LayoutManager.willLoadRelative = !LayoutManager.willLoadRelative;
        UpdateLoadSettingsUI();
    }

    private void UpdateLoadSettingsUI()
    {
        loadRelativeMarker.SetActive(LayoutManager.willLoadRelative);

        if (LayoutManager.willLoadRelative)
        {
            VXRLTranslationHandler.TranslateImmediate(loadLayoutInfo, "vxrlmenu_spawnables_layout_load_relative");
        }
        else
        {
            VXRLTranslationHandler.TranslateImmediate(loadLayoutInfo, "vxrlmenu_spawnables_layout_load_original");
        }
    }

    /// <summary>
    /// UpdateCaptureUI runs on open so the markers, the save button and the text match
    /// LayoutManager's flags.
    /// </summary>
    public void OpenCreateLayoutWindow()
    {
        createLayoutPopup.SetActive(true);
        UpdateCaptureUI();
    }

    public void CloseCreateLayoutWindow()
    {
        createLayoutPopup.SetActive(false);
        // Clearing the field here means the next open starts with an empty name, so
        // UpdateCaptureUI leaves the save button disabled.
        layoutNameInputField.ClearText();
    }
}
