/*
 * Keeps one menu instance and exposes its inspector-assigned component references through static
 * grouped accessors, so other scripts reach menu parts without searching the scene. Awake
 * registers the first instance and destroys the GameObject of any later copy. The holder structs
 * are plain bundles of references. Reading an accessor copies the struct, but its fields still
 * point at the same components. Every accessor except Initialized and MiniMenu dereferences the
 * instance, so it throws NullReferenceException before any menu has awoken.
 */
using UnityEngine;
using TMPro;
using BrabeMex.Network;
using UnityEngine.UI;
using UnityEngine.Events;
using System;
using Photon.Pun;
using BrabeMex.Startup;

public class VXRLMenu : MonoBehaviour {
    /// <summary>
    /// Set only in Awake. Unity's overloaded != makes a destroyed instance read as not initialized.
    /// </summary>
    static VXRLMenu instance;

    /// <summary>
    /// Marks this menu as the reduced variant. VXRLLoginLogoutHandler.ExitDebug checks it through
    /// MiniMenu and skips clearing dev settings when it is set.
    /// </summary>
    [SerializeField]    private bool isMiniMenu = false;

    [SerializeField]
    private MainHolder m_main;
    /// <summary>
    /// Each holder is marked Serializable so Unity saves its fields and shows them as a nested
    /// group in the inspector.
    /// </summary>
    [System.Serializable]
    public struct MainHolder
    {
        public NetworkManagerNew NetworkManager;
        public VXRLReload Reloader;
    }

    [SerializeField]
    private ModulesHolder m_modules;
    [System.Serializable]
    public struct ModulesHolder
    {
        public SubjectListingManager SubjectManager;
        public VXRLDownloadHandler DownloadHandler;
        public VXRLMenuSelectedModuleScreen SelectedModuleScreen;
        public VXRLModuleFilter ModuleFilter;
        public VXRLCatalogViewHandler CatalogViewHandler;
        public OfflineModuleDownloadHandler OfflineDownloads;
    }

    [SerializeField]
    private AssignmentHolder m_assignments;
    [System.Serializable]
    public struct AssignmentHolder {
        public VXRLMenuAssignmentHandler AssignmentHandler;
    }
    
    [SerializeField]
    private RoomsHolder m_rooms;
    [System.Serializable]
    public struct RoomsHolder
    {
        public RoomListingManagerNew RoomListManager;
        public RoomManager RoomManager;
        public InputRoomCodeHandler InputRoomCodeHandler;
        public RoomCodeConfirmationScreen RoomCodeConfirmationScreen;
        public CustomRoomCodeCreation CustomRoomCodeCreation;
    }

    [SerializeField]
    private ShopHolder m_shop;
    [System.Serializable]
    public struct ShopHolder
    {
        public VXRLShopifyPage ShopifyPage;
        public VXRLShopifyCart ShopifyCart;
        public VXRLShopifyCheckout ShopifyCheckout;

    }

    [SerializeField]
    private ProfileHolder m_profile;
    [System.Serializable]
    public struct ProfileHolder {
        public CustomizationsMenuManager AvatarMenuContentManager;
        public PlayerMenu PlayerMenu;
        public BrabeMex.Network.NicknameHandler NicknameHandler;
        public VXRLMenuAvatarPreview AvatarPreview;
        public VXRLLoginLogoutHandler LoginLogoutHandler;
    }

    [SerializeField]
    private SettingsHolder m_settings;
    [System.Serializable]
    public  struct SettingsHolder
    {
        public LocalSettings LocalSettings;
        public LocalDevCheatSettings LocalDevCheatSettings;
        public PlayerHeightHandler PlayerHeightHandler;
        public VXRLBugReporting BugReporting;
    }

    [SerializeField]
    private OtherHolder m_other;
    [System.Serializable]
    public struct OtherHolder {
        public MenuDebugLogHandler DebugLogHandler;
        public OfflineLabsDisabler OfflineLabsDisabler;
        public FirstTimeBadges FirstTimeBadges;
        public VXRLMenuThemeHandler ThemeHandler;
        public VXRLMenuInfoPopupHandler InfoPopupHandler;
        public VXRLMenuFeaturedButton FeaturedButton;
        public VXRLMenuExternalReferences ExternalReferences;
    }

    [SerializeField]
    private NonLobbyHolder m_nonLobby;
    [System.Serializable]
    public struct NonLobbyHolder {
        public MiniMenuManager MiniMenuManager;
        public PlayerListingManager PlayerListingManager;
        public PilotConfirmationScreen PilotConfirmation;
        public MenuSpawningLinker SpawnableMenuLinker;
        public SpawnableCollectionListingManager SpawnableCollectionListingManager;
        public OfflineSpawnableDownloadHandler OfflineDownloads;
        public LayoutMenuLinker LayoutLinker;
        public CurrentRoomMenuWindow CurrentRoomWindows;
        public MenuCompletionObjectiveHandler CompletionObjectiveHandler;
    }

    [SerializeField]    private SideBarButtons m_sidebar;
    /// <summary>
    /// These events hold inspector-wired actions, and other code reaches them through the static
    /// SidebarButtons accessor.
    /// </summary>
    [System.Serializable]
    public struct SideBarButtons {
        public UnityEvent Dashboard;
        public UnityEvent Assignments;
        public UnityEvent Catalog;
        public UnityEvent Store;
        public UnityEvent Profile;
        public UnityEvent Settings;
        public UnityEvent Reload;
        public UnityEvent Quit;
        public UnityEvent SignIn;
    }


    public static bool Initialized { get { return instance != null; } }
    /// <summary>
    /// Returns false instead of throwing when no menu exists.
    /// </summary>
    public static bool MiniMenu => Initialized && instance.isMiniMenu;

    /// <summary>
    /// Returns a copy, so assigning a field of the returned struct leaves the menu's own holder
    /// unchanged.
    /// </summary>
    public static MainHolder Main => instance.m_main;

    public static ModulesHolder Modules => instance.m_modules;
    public static AssignmentHolder Assignments => instance.m_assignments;

    public static RoomsHolder Rooms => instance.m_rooms;

    public static ShopHolder Shop => instance.m_shop;

    public static ProfileHolder Profile => instance.m_profile;

    public static SettingsHolder Settings => instance.m_settings;

    public static OtherHolder Other => instance.m_other;

    public static NonLobbyHolder NonLobby => instance.m_nonLobby;

    public static SideBarButtons SidebarButtons => instance.m_sidebar;

    /// <summary>
    /// Reads this object's own field, so it also works on a menu component that isn't the
    /// registered instance.
    /// </summary>
    public NonLobbyHolder NonLobbyImmediate => m_nonLobby;

    private void Awake() {
        // The check runs before assignment, so the first menu to wake wins, and any later one
        // destroys its whole GameObject and stops.
        if (Initialized) {
            Destroy(gameObject);
            return;
        }
        instance = this;
    }
}
