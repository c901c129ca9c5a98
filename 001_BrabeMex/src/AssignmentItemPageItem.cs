/*
 * Renders one lesson-plan entry of an assignment as a menu tile. FillItem resolves the entry's
 * asset against the official module and spawnable lists and falls back to Other when the asset is
 * missing or unusable. It then picks a status, tints the tile and, for Normal status only,
 * attaches click listeners that open a catalog page, spawn an object, load a layout, start an AI
 * lesson or play a video. Access checks read the mini-menu flag and the currently loaded module.
 * Images load lazily: hovering asks the image caches to prioritize a download, and Update polls
 * for the real texture on a two-second cooldown, showing a placeholder meanwhile.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using AIPlayer;
using CreatorSpace;
using Photon.Pun;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using BrabeMex;
using BrabeMex.Misc;
using BrabeMex.Startup;

/// <summary>
/// Implementing IPointerEnterHandler lets a pointer hovering over the tile push its image to the
/// front of the download queue.
/// </summary>
public class AssignmentItemPageItem : MonoBehaviour, IPointerEnterHandler {
    [SerializeField] private TextMeshProUGUI title;
    [SerializeField] private TextMeshProUGUI info;
    [SerializeField] private Button button;
    [SerializeField] private RawImage mainImage;
    [SerializeField] private Image spawnableImageParent;
    [SerializeField] private Image overlayShadow;
    [SerializeField] private Material grayscaleMaterial;
    [SerializeField] private Color unavailableColor;
    [SerializeField] private Color markedColor;
    [SerializeField] private Color completeColor;
    [SerializeField] private Color spawnableParentColor;
    [SerializeField] private Color layoutParentColor;

    /// <summary>
    /// Stays null until FillItem runs; Update and SetShouldShowPicture return early while it is
    /// null.
    /// </summary>
    private NexusAssignmentManager.NexusAssignment.LessonPlanItem AssignmentItem;
    /// <summary>
    /// Filled by TryGetValue in FillItem and otherwise left null, which the `when ... != null`
    /// guards in later switches depend on.
    /// </summary>
    private VXRLModuleInfo connectedModuleInfo;
    private VXRLSpawnableInfo connectedSpawnableInfo;
    /// <summary>
    /// Set from the asset type in FillItem and possibly lowered to Other there; when assetInfo is
    /// null it keeps its earlier value, the enum default on a fresh tile.
    /// </summary>
    private NexusAssignmentManager.NexusAssignment.LessonPlanItem.AssetCategory currentCategory;

    
    /// <summary>
    /// Category resolution has to come before GetItemStatus, because both the status and the
    /// listeners read currentCategory and the connected info fields.
    /// </summary>
    public void FillItem(NexusAssignmentManager.NexusAssignment.LessonPlanItem item) {
        AssignmentItem = item;
        if(item.assetInfo != null)
            currentCategory = item.assetInfo.type.GetCategory();

        title.text = item.title;

        // Lookups only run for a non-empty reference; otherwise the type's category stands even
        // with null infos, and later switches guard against that.
        if (item.assetInfo != null && !String.IsNullOrEmpty(item.assetInfo.reference))
        {
            switch (currentCategory)
            {
                case NexusAssignmentManager.NexusAssignment.LessonPlanItem.AssetCategory.Module:
                    // A module missing from the official list or hidden in the menu becomes Other,
                    // which GetItemStatus reports as Unavailable.
                    if (!OfficialModuleListHolder.Modules.TryGetValue(item.assetInfo.reference, out connectedModuleInfo) || !connectedModuleInfo.IsVisibleInMenu)
                        currentCategory = NexusAssignmentManager.NexusAssignment.LessonPlanItem.AssetCategory.Other;
                    break;
                case NexusAssignmentManager.NexusAssignment.LessonPlanItem.AssetCategory.Spawnable:
                    if (!OfficialSpawnableListHolder.Spawnables.TryGetValue(item.assetInfo.reference, out connectedSpawnableInfo))
                        currentCategory = NexusAssignmentManager.NexusAssignment.LessonPlanItem.AssetCategory.Other;
                    break;
                case NexusAssignmentManager.NexusAssignment.LessonPlanItem.AssetCategory.AILesson:
                    // An AI lesson flagged invalid is downgraded the same way.
                    if (!AssignmentItem.assetInfo.aiLessonValid)
                        currentCategory = NexusAssignmentManager.NexusAssignment.LessonPlanItem.AssetCategory.Other;
                    break;
            }
        }

        (ButtonStatus status, VXRLTranslation translation) = GetItemStatus(item);
        // UpdateUIForStatus also attaches listeners, but only for Normal status.
        UpdateUIForStatus(status, translation);

        // Hidden by default. For spawnables, user files and library layouts the image is moved
        // under a colored frame, and a zero sizeDelta makes its size equal the area its anchors
        // span in that frame.
        spawnableImageParent.gameObject.SetActive(false);
        if (currentCategory == NexusAssignmentManager.NexusAssignment.LessonPlanItem.AssetCategory.Spawnable ||
            currentCategory == NexusAssignmentManager.NexusAssignment.LessonPlanItem.AssetCategory.UserFile ||
            currentCategory == NexusAssignmentManager.NexusAssignment.LessonPlanItem.AssetCategory.LibraryLayout)
        {
            mainImage.transform.SetParent(spawnableImageParent.transform);
            if (mainImage.transform is RectTransform mainRect)
                mainRect.sizeDelta = Vector2.zero;
            // Spawnables get spawnableParentColor; user files and library layouts share
            // layoutParentColor.
            spawnableImageParent.color = currentCategory == NexusAssignmentManager.NexusAssignment.LessonPlanItem.AssetCategory.Spawnable ? spawnableParentColor : layoutParentColor;
            spawnableImageParent.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Checks run in priority order and the first match wins: recently marked, then complete, then
    /// the category's access rule. An item that is both recently marked and complete shows Marked.
    /// </summary>
    private (ButtonStatus, VXRLTranslation) GetItemStatus(NexusAssignmentManager.NexusAssignment.LessonPlanItem item)
    {
        // Maps an assignment id to the item indices marked recently.
        Dictionary<string, HashSet<int>> recentlyMarkedItems = NexusAssignmentManager.Instance.RecentlyMarkedItems;
        if (recentlyMarkedItems.ContainsKey(item.parent.id) && recentlyMarkedItems[item.parent.id].Contains(item.index))
            return (ButtonStatus.Marked, new VXRLTranslation("vxrlmenu_assignment_status_marked"));

        if (item.parent.CompleteIndices.Contains(item.index))
            return (ButtonStatus.Complete, new VXRLTranslation("common_complete").WithSuffix("!"));

        switch (currentCategory)
        {
            case NexusAssignmentManager.NexusAssignment.LessonPlanItem.AssetCategory.Module:
                // In the mini menu only the Photon master client may start a module; everyone else
                // sees the pilot message.
                if (VXRLMenu.MiniMenu && !PhotonNetwork.IsMasterClient)
                    return (ButtonStatus.Unavailable, new VXRLTranslation("vxrlmenu_assignment_status_pilot"));
                break;
            case NexusAssignmentManager.NexusAssignment.LessonPlanItem.AssetCategory.Spawnable:
                if (!CanAccessSpawnable)
                    return (ButtonStatus.Unavailable, new VXRLTranslation("vxrlmenu_assignment_status_spawnable"));
                break;
            case NexusAssignmentManager.NexusAssignment.LessonPlanItem.AssetCategory.LibraryLayout:
                if (!CanAccessSpawnable)
                    return (ButtonStatus.Unavailable, new VXRLTranslation("vxrlmenu_assignment_status_layout"));
                break;
            case NexusAssignmentManager.NexusAssignment.LessonPlanItem.AssetCategory.UserFile:
                // User files split on assetInfo.type; types other than layout and quiz fall
                // through to Normal.
                if (AssignmentItem.assetInfo.type == "user_files_layout" && !CanAccessSpawnable)
                    return (ButtonStatus.Unavailable, new VXRLTranslation("vxrlmenu_assignment_status_layout"));
                if (AssignmentItem.assetInfo.type == "user_files_quiz" && !CanAccessQuiz)
                    return (ButtonStatus.Unavailable, new VXRLTranslation("vxrlmenu_assignment_status_quiz"));
                break;
            case NexusAssignmentManager.NexusAssignment.LessonPlanItem.AssetCategory.Video:
                if (!CanAccessVideo)
                    return (ButtonStatus.Unavailable, new VXRLTranslation("vxrlmenu_assignment_status_gt"));
                break;
            case NexusAssignmentManager.NexusAssignment.LessonPlanItem.AssetCategory.AILesson:
                // Outside the AI module the status stays Normal with a different message, so
                // SetListeners still gives the tile a button that opens the AI-PLAYER page.
                if (!IsInAILessonModule)
                    return (ButtonStatus.Normal, new VXRLTranslation("vxrlmenu_assignment_status_ai"));
                break;
            case NexusAssignmentManager.NexusAssignment.LessonPlanItem.AssetCategory.Other:
                // Other is always Unavailable.
                return (ButtonStatus.Unavailable, new VXRLTranslation("vxrlmenu_assignment_status_other"));
        }

        // Normal entries use the "---" key with the item title as fallback text.
        return (ButtonStatus.Normal, new VXRLTranslation("---").WithFallbackText(item.title));
    }

    /// <summary>
    /// Translates the info text at once, then styles the tile. Complete and Marked tint the overlay
    /// but keep the image in color; Unavailable also applies the grayscale material.
    /// </summary>
    private void UpdateUIForStatus(ButtonStatus status, VXRLTranslation translation)
    {
        VXRLTranslationHandler.TranslateImmediate(info, translation);

        switch (status)
        {
            case ButtonStatus.Complete:
                overlayShadow.color = completeColor;
                overlayShadow.gameObject.SetActive(true);
                mainImage.material = null;
                break;

            case ButtonStatus.Marked:
                overlayShadow.color = markedColor;
                overlayShadow.gameObject.SetActive(true);
                mainImage.material = null;
                break;

            case ButtonStatus.Unavailable:
                overlayShadow.color = unavailableColor;
                overlayShadow.gameObject.SetActive(true);
                mainImage.material = grayscaleMaterial;
                break;

            default:
                // Only this branch reaches SetListeners, so unavailable, marked and complete tiles
                // get no click behaviour here.
                overlayShadow.gameObject.SetActive(false);
                mainImage.material = null;
                SetListeners(currentCategory);
                break;
        }
    }

    /// <summary>
    /// Each case is guarded by its required singleton or info object; when a guard fails, the
    /// button simply gets no listener.
    /// </summary>
    private void SetListeners(NexusAssignmentManager.NexusAssignment.LessonPlanItem.AssetCategory category)
    {
        switch (category)
        {
            case NexusAssignmentManager.NexusAssignment.LessonPlanItem.AssetCategory.Module when connectedModuleInfo != null:
                LabPageItem labPageItem = VXRLMenu.Modules.SubjectManager.GetLabPageItem(connectedModuleInfo.ModuleID);
                if (labPageItem != null)
                {
                    // UnityEvent listeners run in the order they were added, so the catalog opens
                    // before the lab page item's own click is replayed.
                    button.onClick.AddListener(VXRLMenu.SidebarButtons.Catalog.Invoke);
                    button.onClick.AddListener(labPageItem.GetButton.onClick.Invoke);
                }
                break;

            case NexusAssignmentManager.NexusAssignment.LessonPlanItem.AssetCategory.Spawnable when connectedSpawnableInfo != null && CreatorRoomObjectSpawner.Instance:
                (string handStr, string accIDStr) creator = (VXRLDeviceManager.DeviceFingerprint, VXRAccount.NexusUserId);
                button.onClick.AddListener(() => CreatorRoomObjectSpawner.Instance.CreateSpawnable(connectedSpawnableInfo.CombinedID, creator));
                break;

            case NexusAssignmentManager.NexusAssignment.LessonPlanItem.AssetCategory.UserFile when CreatorRoomObjectSpawner.Instance:
                if (AssignmentItem.assetInfo.type == "user_files_quiz")
                {
                    // For a reference like "usercontent/user-files/abc/xyz/file", [^/]+ consumes
                    // "abc" and group 1 captures "xyz".
                    Match match = Regex.Match(AssignmentItem.assetInfo.reference, @"usercontent/user-files/[^/]+/([^/]+)");
                    (string handStr, string accIDStr) quizCreator = (VXRLDeviceManager.DeviceFingerprint, match.Success ? match.Groups[1].Value : "");
                    var spawnParams = new CreatorRoomObjectSpawner.SpawnParams
                    {
                        overridePrettyName = AssignmentItem.assetInfo.name,
                        overrideSpawnLocked = false
                    };
                    // Pairs the SpawnableUserFileQuiz type with an argument array: the reference
                    // and a MIME type, each passed through ApplyXor(90), then three booleans.
                    var extraData = (typeof(SpawnableUserFileQuiz), new object[] { AssignmentItem.assetInfo.reference.ApplyXor(90), "application/octet-stream".ApplyXor(90), false, false, true });
                    // Every quiz spawns under the fixed id "internal:internal_files_quiz", and the
                    // file itself travels in extraData.
                    button.onClick.AddListener(() => CreatorRoomObjectSpawner.Instance.CreateSpawnable("internal:internal_files_quiz", quizCreator, spawnParams, extraData));
                }
                else if (AssignmentItem.assetInfo.type == "user_files_layout" && CreatorRoomObjectSpawner.Instance.LayoutManager)
                {
                    button.onClick.AddListener(() => CreatorRoomObjectSpawner.Instance.LayoutManager.LoadInstancedLayout(AssignmentItem.assetInfo.reference));
                }
                break;

            // Unlike the other cases this has no guard. Outside the AI module the click opens the
            // catalog and the AI-PLAYER page; inside it, the click requests the experience data
            // for the reference.
            case NexusAssignmentManager.NexusAssignment.LessonPlanItem.AssetCategory.AILesson:
                if (!IsInAILessonModule)
                {
                    LabPageItem aiLabPageItem = VXRLMenu.Modules.SubjectManager.GetLabPageItem("AI-PLAYER");
                    if (aiLabPageItem != null)
                    {
                        button.onClick.AddListener(VXRLMenu.SidebarButtons.Catalog.Invoke);
                        button.onClick.AddListener(aiLabPageItem.GetButton.onClick.Invoke);
                    }
                }
                else if (ExperienceDeserializer.Instance)
                {
                    button.onClick.AddListener(() => ExperienceDeserializer.Instance.StartRequestExperienceData(AssignmentItem.assetInfo.reference));
                }
                break;

            // Video types other than video_360 and video_2d get no listener.
            case NexusAssignmentManager.NexusAssignment.LessonPlanItem.AssetCategory.Video when CanAccessVideo && VideoManagerVTT.Instance:
                if (AssignmentItem.assetInfo.type == "video_360")
                {
                    button.onClick.AddListener(() => VideoManagerVTT.Instance.PlayVideo(AssignmentItem.assetInfo.reference, false, 0, false));
                }
                else if (AssignmentItem.assetInfo.type == "video_2d")
                {
                    // A 2D video is played as 2D in browser 2; a 360 video as not 2D in
                    // browser 0. Neither is cached.
                    button.onClick.AddListener(() => VideoManagerVTT.Instance.PlayVideo(AssignmentItem.assetInfo.reference, true, 2, false));
                }
                break;

            case NexusAssignmentManager.NexusAssignment.LessonPlanItem.AssetCategory.LibraryLayout when CreatorRoomObjectSpawner.Instance && CreatorRoomObjectSpawner.Instance.LayoutManager:
                // Library layouts load through LoadInstancedLibraryLayout, while user-file layouts
                // use LoadInstancedLayout.
                button.onClick.AddListener(() => CreatorRoomObjectSpawner.Instance.LayoutManager.LoadInstancedLibraryLayout(AssignmentItem.assetInfo.reference));
                break;
        }
    }

    /// <summary>
    /// All four access properties need the mini menu and a loaded current module; without either
    /// one, each returns false.
    /// </summary>
    private bool CanAccessSpawnable
    {
        get
        {
            // Spawnables and layouts are allowed when the current module is flagged
            // IsCreatorSpaceExternally.
            return VXRLMenu.MiniMenu && VXRLDownloadState.Instance.CurrentModule != null && VXRLDownloadState.Instance.CurrentModule.IsCreatorSpaceExternally;
        }
    }
    
    private bool CanAccessVideo
    {
        get
        {
            // True when the module has either the "2dVideo" or the "360Video" additional-data
            // flag.
            return VXRLMenu.MiniMenu && VXRLDownloadState.Instance.CurrentModule != null && (VXRLDownloadState.Instance.CurrentModule.AdditionalData("2dVideo") || VXRLDownloadState.Instance.CurrentModule.AdditionalData("360Video"));
        }
    }

    private bool IsInAILessonModule
    {
        get
        {
            // True only while the current module's ID is "AI-PLAYER".
            return VXRLMenu.MiniMenu && VXRLDownloadState.Instance.CurrentModule != null && VXRLDownloadState.Instance.CurrentModule.ModuleID == "AI-PLAYER";
        }
    }
    
    private bool CanAccessQuiz
    {
        get
        {
            // Quizzes are allowed wherever spawnables are, or when the module has the
            // "quizAssignments" flag.
            return VXRLMenu.MiniMenu && VXRLDownloadState.Instance.CurrentModule != null && (CanAccessSpawnable || VXRLDownloadState.Instance.CurrentModule.AdditionalData("quizAssignments"));
        }
    }
    
    /// <summary>
    /// Writes the flag onto the info object looked up from the official list. Turning it off swaps
    /// in the placeholder at once; turning it on leaves the real image to Update.
    /// </summary>
    public void SetShouldShowPicture(bool value)
    {
        if (AssignmentItem == null) 
            return;
        switch (currentCategory)
        {
            case NexusAssignmentManager.NexusAssignment.LessonPlanItem.AssetCategory.Module when connectedModuleInfo != null:
                connectedModuleInfo.ShouldHavePicture = value;
                break;
            case NexusAssignmentManager.NexusAssignment.LessonPlanItem.AssetCategory.Spawnable when connectedSpawnableInfo != null:
                connectedSpawnableInfo.ShouldHavePicture = value;
                break;
        }
        if (!value)
        {
            mainImage.texture = BadImage;
            hasGoodImage = false;
        }
    }
    
    public void OnPointerEnter(PointerEventData eventData) => TryDownloadImage();

    /// <summary>
    /// Asks the cache to prioritize only when ShouldAttemptDownload allows it. Zeroing the cooldown
    /// makes the next Update poll right away.
    /// </summary>
    private void TryDownloadImage() {
        switch (currentCategory)
        {
            case NexusAssignmentManager.NexusAssignment.LessonPlanItem.AssetCategory.Module when connectedModuleInfo != null:
                if (VXRLMenuModuleImages.Instance.ShouldAttemptDownload(connectedModuleInfo.ModuleID))
                    VXRLMenuModuleImages.Instance.PrioritizeThisImage(connectedModuleInfo.ModuleID);
                break;
            case NexusAssignmentManager.NexusAssignment.LessonPlanItem.AssetCategory.Spawnable when connectedSpawnableInfo != null:
                if (VXRLSpawnableImages.Instance.ShouldAttemptDownload(connectedSpawnableInfo.CombinedID))
                    VXRLSpawnableImages.Instance.PrioritizeThisImage(connectedSpawnableInfo.CombinedID);
                break;
        }
        imageCooldown = 0f;
    }

    /// <summary>
    /// Seconds left before the next UpdateImageTexture poll.
    /// </summary>
    private float imageCooldown = 0f;
    /// <summary>
    /// Whether mainImage currently holds a real texture rather than a placeholder or nothing.
    /// </summary>
    private bool hasGoodImage = false;

    private void Update() {
        if (AssignmentItem == null) return;

        // If the tile had a real image and its texture was reset to null or the placeholder, the
        // good image is put back without waiting out the cooldown.
        if (ShouldHavePicture && hasGoodImage)
        {
            if (mainImage.texture == null || mainImage.texture == BadImage)
            {
                var newTexture = GoodImage;
                if (newTexture != null && newTexture != BadImage)
                {
                    mainImage.texture = newTexture;
                    hasGoodImage = true;
                    imageCooldown = 2f;
                    return;
                }
            }
        }

        // At 60 frames per second a 2-second cooldown skips about 120 frames before the next poll.
        if (imageCooldown > 0f)
        {
            imageCooldown -= Time.deltaTime;
            return;
        }

        UpdateImageTexture();
    }

    /// <summary>
    /// Polls only while the texture is empty or the placeholder, so once a real image shows it
    /// stops until something resets it.
    /// </summary>
    private void UpdateImageTexture() {
        if (ShouldHavePicture)
        {
            if (mainImage.texture == null || mainImage.texture == BadImage)
            {
                var newTexture = GoodImage;
                if (newTexture != null && newTexture != BadImage)
                {
                    mainImage.texture = newTexture;
                }
                else if (newTexture == BadImage)
                {
                    mainImage.texture = newTexture;
                }
                // If GoodImage is still null, the texture stays as it is, hasGoodImage is false,
                // and the next attempt comes 2 seconds later.
                hasGoodImage = (newTexture != null && newTexture != BadImage);
                imageCooldown = 2f;
            }
        }
        else if (!ShouldHavePicture && mainImage.texture != BadImage)
        {
            mainImage.texture = BadImage;
            hasGoodImage = false;
            imageCooldown = 2f;
        }
    }

    /// <summary>
    /// Videos, user files and library layouts always want a picture; modules and spawnables follow
    /// their info's flag; AI lessons want one when a thumbnail exists.
    /// </summary>
    private bool ShouldHavePicture => currentCategory switch
    {
        NexusAssignmentManager.NexusAssignment.LessonPlanItem.AssetCategory.Spawnable => connectedSpawnableInfo?.ShouldHavePicture ?? false,
        NexusAssignmentManager.NexusAssignment.LessonPlanItem.AssetCategory.Module => connectedModuleInfo?.ShouldHavePicture ?? false,
        NexusAssignmentManager.NexusAssignment.LessonPlanItem.AssetCategory.Video => true,
        NexusAssignmentManager.NexusAssignment.LessonPlanItem.AssetCategory.AILesson => AssignmentItem.assetInfo.aiLessonThumbnail != null,
        NexusAssignmentManager.NexusAssignment.LessonPlanItem.AssetCategory.UserFile => true,
        NexusAssignmentManager.NexusAssignment.LessonPlanItem.AssetCategory.LibraryLayout => true,
        _ => false
    };

    /// <summary>
    /// Spawnables use their own placeholder; every other category uses Generic16x19.
    /// </summary>
    private Texture BadImage => currentCategory == NexusAssignmentManager.NexusAssignment.LessonPlanItem.AssetCategory.Spawnable 
        ? PlaceholderImages.Spawnable 
        : PlaceholderImages.Generic16x19;

    /// <summary>
    /// For user files of any type other than quiz or layout, GoodImage equals BadImage, so the
    /// placeholder is shown and hasGoodImage stays false.
    /// </summary>
    private Texture GoodImage => currentCategory switch
    {
        NexusAssignmentManager.NexusAssignment.LessonPlanItem.AssetCategory.Spawnable => connectedSpawnableInfo?.SpawnableImage,
        NexusAssignmentManager.NexusAssignment.LessonPlanItem.AssetCategory.Module => connectedModuleInfo?.ModuleImage,
        NexusAssignmentManager.NexusAssignment.LessonPlanItem.AssetCategory.Video => PlaceholderImages.GlobalTraveler,
        NexusAssignmentManager.NexusAssignment.LessonPlanItem.AssetCategory.AILesson => AssignmentItem.assetInfo.aiLessonThumbnail,
        NexusAssignmentManager.NexusAssignment.LessonPlanItem.AssetCategory.UserFile =>
            AssignmentItem.assetInfo.type == "user_files_quiz" ? PlaceholderImages.Layout :
            AssignmentItem.assetInfo.type == "user_files_layout" ? PlaceholderImages.Layout :
            BadImage,
        NexusAssignmentManager.NexusAssignment.LessonPlanItem.AssetCategory.LibraryLayout => PlaceholderImages.Layout,
        _ => BadImage
    };

    private void OnDestroy()
    {
        // Only drops this entry's reference; the texture is shared and owned by its info object
        // or the placeholder set, so it is not destroyed here.
        if (hasGoodImage)
            mainImage.texture = null;
    }

    /// <summary>
    /// Only Normal leads to click listeners being attached.
    /// </summary>
    public enum ButtonStatus {
        Normal,
        Unavailable,
        Marked,
        Complete
    }
}
