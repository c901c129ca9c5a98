/*
 * Fills a module detail screen from a LabPageItem's module info. It queues warning popups,
 * translates the texts, decides which action buttons and feature icons show, and stores the
 * module. Update then polls the stored module's image and copies it onto both RawImages once a
 * real texture is available, reassigning at least every 2 seconds until then. Popup keys sit in a
 * stack, so the most recently queued warning shows first, and each DoPopup call shows one more.
 * OpenStorePage, OpenSignInPage and GenerateInfoForModule work on the module stored by the most
 * recent OpenConfirmation, so that call must come first.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using BrabeMex.Startup;
using VXRLParsedInfo = SELSABEXParsedInfo;

public class VXRLMenuSelectedModuleScreen : MonoBehaviour
{
    [SerializeField] private RawImage mainImage;
    [SerializeField] private RawImage bigImage;

    [SerializeField] private TextMeshProUGUI description;
    [SerializeField] private TextMeshProUGUI headerText;
    [SerializeField] private TextMeshProUGUI roomListHeaderText;
    [SerializeField] private TextMeshProUGUI bigImageHeaderText;
    [SerializeField] private TextMeshProUGUI infoForModule;

    [SerializeField] private TextMeshProUGUI popupWindowText;
    [SerializeField] private GameObject popupWindow;

    [SerializeField] private GameObject byMyselfButton;
    [SerializeField] private GameObject withOthersButton;
    [SerializeField] private GameObject purchaseButton;
    [SerializeField] private GameObject notPurchasedButton;
    [SerializeField] private GameObject cantPilotButton;
    [SerializeField] private GameObject signInButton;
    [SerializeField] private GameObject pilotButton;


    [SerializeField] private ModuleIcons moduleIcons;

    [System.Serializable]
    public struct ModuleIcons
    {
        public GameObject singleplayer;
        public GameObject multiplayer;
        public GameObject vxrsub;
        public GameObject addon;
        public GameObject mr;
        public GameObject simulation;
        public GameObject creator;
        public GameObject convAI;
        public GameObject vid2d;
        public GameObject vid360;
        public GameObject assessment;
        public GameObject museum;
        public GameObject digitalTwin;
        public GameObject rebrand;
        public GameObject graphic;
        public GameObject privateModule;
        public GameObject devBundled;
    }

    /// <summary>
    /// Set by OpenConfirmation and read by Update and the page and info methods; while it is null,
    /// Update does nothing.
    /// </summary>
    private VXRLModuleInfo cachedModule;
    /// <summary>
    /// Seconds left before Update reassigns the module image even if it is still the placeholder;
    /// it is not reset when a new module is opened.
    /// </summary>
    private float imageCooldown = 0;

    /// <summary>
    /// Warnings are pushed in this order, so the sign-in or purchase warning pops first and the
    /// beta warning last. Purchase and sign-in exclude each other because they test IsLoggedIn
    /// oppositely. Keys left over from an earlier call stay beneath the new ones unless
    /// ClearPopupCache ran.
    /// </summary>
    public void OpenConfirmation(LabPageItem labPageItem)
    {
        AddToPopupCache("vxrlmenu_module_popup_beta", labPageItem.GetModuleInfo.AdditionalData("betaWarning"));
        AddToPopupCache("vxrlmenu_module_popup_vronly", !XR_Detector.IsVRSessionActive() && labPageItem.GetModuleInfo.AdditionalData("vrOnly"));
        AddToPopupCache("vxrlmenu_module_popup_mr", labPageItem.GetModuleInfo.AdditionalData("mixedReality"));
        AddToPopupCache("vxrlmenu_module_popup_purchase", !labPageItem.GetModuleInfo.Unlocked && VXRAccount.Instance.IsLoggedIn);
        AddToPopupCache("vxrlmenu_module_popup_sign_in", !labPageItem.GetModuleInfo.Unlocked && !VXRAccount.Instance.IsLoggedIn);

        DoPopup();

        VXRLTranslationHandler.TranslateImmediate(description, new VXRLTranslation(labPageItem.GetModuleInfo.DescTranslationKey).WithFallbackText(labPageItem.GetModuleInfo.Description));
        VXRLTranslationHandler.TranslateImmediate(headerText, new VXRLTranslation(labPageItem.GetModuleInfo.TranslationKey).WithFallbackText(labPageItem.GetModuleInfo.ModuleName));
        VXRLTranslationHandler.TranslateImmediate(roomListHeaderText, new VXRLTranslation(labPageItem.GetModuleInfo.TranslationKey).WithFallbackText(labPageItem.GetModuleInfo.ModuleName));
        VXRLTranslationHandler.TranslateImmediate(bigImageHeaderText, new VXRLTranslation(labPageItem.GetModuleInfo.TranslationKey).WithFallbackText(labPageItem.GetModuleInfo.ModuleName));

        // True in Photon offline mode or for modules that allow more than one player. For example,
        // a single-player module while online gives false.
        bool ShowPilotButton = Photon.Pun.PhotonNetwork.OfflineMode || !labPageItem.GetModuleInfo.IsSinglePlayerOnly;
        // The full menu shows play, purchase or sign-in buttons, and MiniMenu shows only the
        // not-purchased, can't-pilot or pilot states. Example: MiniMenu, unlocked, single-player,
        // online gives cantPilotButton only.
        byMyselfButton.SetActive(!VXRLMenu.MiniMenu && labPageItem.GetModuleInfo.Unlocked);
        withOthersButton.SetActive(!VXRLMenu.MiniMenu && labPageItem.GetModuleInfo.Unlocked && !labPageItem.GetModuleInfo.IsSinglePlayerOnly && VXRLOfflineLabsSettings.ShouldConnectToPhoton);
        purchaseButton.SetActive(!VXRLMenu.MiniMenu && !labPageItem.GetModuleInfo.Unlocked && VXRAccount.Instance.IsLoggedIn);
        signInButton.SetActive(!VXRLMenu.MiniMenu && !labPageItem.GetModuleInfo.Unlocked && !VXRAccount.Instance.IsLoggedIn);
        notPurchasedButton.SetActive(VXRLMenu.MiniMenu && !labPageItem.GetModuleInfo.Unlocked);
        cantPilotButton.SetActive(VXRLMenu.MiniMenu && labPageItem.GetModuleInfo.Unlocked && !ShowPilotButton);
        // pilotButton is optional, so a missing reference just skips this step.
        if (pilotButton) { pilotButton.SetActive(VXRLMenu.MiniMenu && labPageItem.GetModuleInfo.Unlocked && ShowPilotButton); }
        
        // Starts the download for any MiniMenu module that passes ShowPilotButton, whether or not
        // it is unlocked.
        if (VXRLMenu.MiniMenu && ShowPilotButton)
        {
            LocalPlayerManager.NetworkPlayerRef.TelegramDispatch.RequestStartDownload(labPageItem);
        }

        moduleIcons.singleplayer.SetActive(labPageItem.GetModuleInfo.IsSinglePlayerOnly);
        moduleIcons.multiplayer.SetActive(!labPageItem.GetModuleInfo.IsSinglePlayerOnly);
        moduleIcons.vxrsub.SetActive(labPageItem.GetModuleInfo.ProductIDs.Contains(VXRLParsedInfo.ProductID.VXRSub));
        // Add-on means the module is paid, is not covered by the VXRSub product, and has at least
        // one product ID. The filter's AddOn check uses the same test.
        moduleIcons.addon.SetActive(!labPageItem.GetModuleInfo.IsFree && !labPageItem.GetModuleInfo.ProductIDs.Contains(VXRLParsedInfo.ProductID.VXRSub) && labPageItem.GetModuleInfo.ProductIDs.Length > 0);
        moduleIcons.mr.SetActive(labPageItem.GetModuleInfo.AdditionalData("mixedReality"));
        moduleIcons.simulation.SetActive(labPageItem.GetModuleInfo.IsSimulationExternally);
        moduleIcons.creator.SetActive(labPageItem.GetModuleInfo.IsCreatorSpaceExternally);
        moduleIcons.convAI.SetActive(labPageItem.GetModuleInfo.AdditionalData("ai"));
        moduleIcons.vid2d.SetActive(labPageItem.GetModuleInfo.AdditionalData("2dVideo"));
        moduleIcons.vid360.SetActive(labPageItem.GetModuleInfo.AdditionalData("360Video"));
        moduleIcons.assessment.SetActive(labPageItem.GetModuleInfo.AdditionalData("assessment"));
        moduleIcons.museum.SetActive(labPageItem.GetModuleInfo.AdditionalData("museum"));
        moduleIcons.digitalTwin.SetActive(labPageItem.GetModuleInfo.AdditionalData("digitalTwin"));
        moduleIcons.rebrand.SetActive(labPageItem.GetModuleInfo.AdditionalData("rebrand"));
        moduleIcons.graphic.SetActive(labPageItem.GetModuleInfo.AdditionalData("graphic"));
        // Shown for modules unhidden or unlocked through an organisation, except private dev
        // modules.
        moduleIcons.privateModule.SetActive((labPageItem.GetModuleInfo.UnhideViaOrg || labPageItem.GetModuleInfo.UnlockViaOrg) && !labPageItem.GetModuleInfo.IsPrivateDev);
        moduleIcons.devBundled.SetActive(labPageItem.GetModuleInfo.IsDevBundle);
        cachedModule = labPageItem.GetModuleInfo;

        // Resetting both textures to the placeholder makes Update's early exit fail, so polling
        // starts for the new module's image.
        mainImage.texture = PlaceholderImages.Generic16x19;
        bigImage.texture = PlaceholderImages.Generic16x19;
    }

    /// <summary>
    /// Holds translation keys of pending warnings, last pushed shown first.
    /// </summary>
    private readonly Stack<string> popupCache = new Stack<string>();

    /// <summary>
    /// Empties the stack and then calls DoPopup, which hides the window because nothing is left.
    /// </summary>
    public void ClearPopupCache()
    {
        popupCache.Clear();
        DoPopup();
    }

    private void AddToPopupCache(string popupKey, bool boolValue)
    {
        if (boolValue) { popupCache.Push(popupKey); }
    }

    /// <summary>
    /// Each call pops and shows one key. Repeated calls step through the queued warnings, and the
    /// call after the last one hides the window.
    /// </summary>
    public void DoPopup()
    {
        popupWindow.SetActive(popupCache.Count > 0);
        if (popupCache.Count > 0) { VXRLTranslationHandler.TranslateImmediate(popupWindowText, popupCache.Pop()); }
    }

    /// <summary>
    /// Does nothing in MiniMenu, before any module is opened, or for modules without product IDs;
    /// otherwise it opens the shop on the first product ID.
    /// </summary>
    public void OpenStorePage()
    {
        if (VXRLMenu.MiniMenu) return;
        if (cachedModule == null) return;
        if (cachedModule.ProductIDs.Length == 0) return;

        VXRLMenu.Shop.ShopifyPage.SelectSpecificProduct((string)cachedModule.ProductIDs[0]);
    }

    /// <summary>
    /// Only acts in the full menu while logged out; if no SignIn handler is set, nothing happens.
    /// </summary>
    public void OpenSignInPage()
    {
        if (VXRLMenu.MiniMenu) return;
        if (VXRAccount.Instance.IsLoggedIn) return;

        VXRLMenu.SidebarButtons.SignIn?.Invoke();
    }

    void Update()
    {
        if (cachedModule == null) { return; }

        // Stops once both images hold a real, non-null texture; a null ModuleImage keeps polling
        // going.
        if (mainImage.texture != null && mainImage.texture != PlaceholderImages.Generic16x19 && bigImage.texture != null && bigImage.texture != PlaceholderImages.Generic16x19) { return; }

        // During the cooldown, the image is copied as soon as the module image stops being the
        // placeholder. For example, with 2 s left and 0.016 s frames, about 125 frames can pass
        // before the forced reassignment below.
        if (imageCooldown > 0)
        {
            imageCooldown -= Time.deltaTime;
            if (cachedModule.ModuleImage == PlaceholderImages.Generic16x19) { return; }
            mainImage.texture = cachedModule.ModuleImage;
            bigImage.texture = cachedModule.ModuleImage;
            imageCooldown = 2f;
            return;
        }

        // Cooldown has run out, so the current image is assigned even if it is the placeholder,
        // and the 2 s wait restarts.
        mainImage.texture = cachedModule.ModuleImage;
        bigImage.texture = cachedModule.ModuleImage;
        imageCooldown = 2f;
    }

    /// <summary>
    /// Builds a debug text for the stored module from its metadata and Unity's asset-bundle cache,
    /// then fills infoForModule via one translation key.
    /// </summary>
    public void GenerateInfoForModule()
    {
        VXRLModuleInfo moduleInfo = cachedModule;

        List<Hash128> hashes = new List<Hash128>();
        // Collects the hashes of every cached bundle version stored under the module ID.
        Caching.GetCachedVersions(moduleInfo.ModuleID, hashes);

        VXRLTranslation ModuleName = moduleInfo.ModuleName;
        VXRLTranslation ModuleID = moduleInfo.ModuleID;
        VXRLTranslation subjectCategoriesHeader = new VXRLTranslation("vxrlmenu_catalog_filter_header_subjects");
        // Joins the first tuple element of each subject category with ", ".
        VXRLTranslation subjectCategories = VXRLTranslation.AsParamStackWithDelimiter(", ", moduleInfo.SubjectCategories.Select(t => t.Item1));
        VXRLTranslation detailedSubjectsHeader = new VXRLTranslation("vxrlmenu_catalog_filter_header_subjects_2");
        VXRLTranslation detailedSubjects = VXRLTranslation.AsParamStackWithDelimiter(", ", moduleInfo.DetailedSubjects.Select(t => t.Item1));
        VXRLTranslation CurrentBuild = VXRLDownloadState.CurrentBuild;
        // Spawnable tags are listed only for modules that are internally a creator space;
        // otherwise it shows the N/A text.
        VXRLTranslation SpawnableInclusions = (moduleInfo.IsCreatorSpaceInternally) ? VXRLTranslation.AsParamStackWithDelimiter(", ", moduleInfo.SpawnableInclusionTags.Select(t => t.Value)) : new VXRLTranslation("common_na");
        // Locked modules show the not-unlocked text; DateTime.MinValue is treated as no data;
        // otherwise the date uses the "G" general format of the current culture.
        VXRLTranslation NexusVersionDateTime = moduleInfo.Unlocked ? (moduleInfo.NexusVersionDateTime == System.DateTime.MinValue) ? new VXRLTranslation("vxrlmenu_module_debug_info_no_data") : moduleInfo.NexusVersionDateTime.ToString("G") : new VXRLTranslation("vxrlmenu_module_debug_info_not_unlocked");
        // No cached versions gives false; a cached copy matching NexusVersionHash gives true;
        // cached versions that all differ give the wrong-version text.
        VXRLTranslation MaybeLatest = hashes.Count > 0 ? hashes.Contains(moduleInfo.NexusVersionHash) ? new VXRLTranslation("common_true") : new VXRLTranslation("vxrlmenu_module_debug_info_wrong_version") : new VXRLTranslation("common_false");

        // The ten values are passed positionally, so their order decides which slot of the
        // translation each one fills.
        VXRLTranslationHandler.TranslateImmediate(infoForModule, "vxrlmenu_module_debug_info",
            ModuleName,
            ModuleID,
            subjectCategoriesHeader,
            subjectCategories,
            detailedSubjectsHeader,
            detailedSubjects,
            CurrentBuild,
            SpawnableInclusions,
            NexusVersionDateTime,
            MaybeLatest);
    }
}
