/*
 * Keeps a menu list of everyone in the current Photon room, a header describing the room, and two
 * side panels: a more-info panel and an additional-commands panel for one player. Joining the
 * room, players entering or leaving, player property changes and exile changes all lead to
 * UpdatePlayerList, which destroys every listing and builds the list again. The open commands
 * panel survives a rebuild because the opened player's actor number is kept in
 * currentAdditionalOpenedCache, where -1 means none. The new listing for that actor then reopens
 * the panel. The more-info panel remembers its listing, so a profile picture that arrives late can
 * check that the panel still shows the same listing.
 */
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;
using System.Collections.Generic;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PlayerListingManager : VXRLCallbacksPun
{
    [SerializeField]
    private Transform playerListHolder;
    /// <summary>
    /// Template cloned under playerListHolder once for each shown player on every rebuild; each
    /// clone is activated only after Init.
    /// </summary>
    [SerializeField]
    private PlayerListing playerUI;
    [SerializeField]
    private TextMeshProUGUI headerText;
    [SerializeField]
    private TextMeshProUGUI roomInfo;
    [SerializeField]
    private TextMeshProUGUI roomName;
    [SerializeField]
    private TextMeshProUGUI additionalCommandsHeader;
    [SerializeField]
    private TextMeshProUGUI additionalCommandsKickText;
    [SerializeField]
    private TextMeshProUGUI playerCount;
    [SerializeField]
    private GameObject additionalCommandsWindow;
    [SerializeField]
    private GameObject additionalCommandsKickWindow;
    [SerializeField]
    private GameObject moreInfoWindow;
    [SerializeField]
    private MoreInfo moreInfo;

    /// <summary>
    /// Listing whose commands panel is open, or null; its buttons' click listeners are removed
    /// whenever it is released.
    /// </summary>
    private PlayerListing currentAdditionalOpened;
    /// <summary>
    /// Actor number whose commands panel should reopen after a rebuild, or -1 after
    /// CloseAdditionalCommands. It starts at 0, so the first rebuild that reopens nothing finds no
    /// listing, closes the panel and resets it to -1.
    /// </summary>
    private int currentAdditionalOpenedCache;
    /// <summary>
    /// Listings now on screen, local player first; UpdatePlayerList empties and refills it.
    /// </summary>
    private readonly List<PlayerListing> playerListings = new List<PlayerListing>();
    private NetworkPlayerSpawner playerSpawner;

    /// <summary>
    /// Widgets of the more-info panel plus the listing it is showing; SetPFP compares against
    /// cachedPlayer to drop a picture for a listing no longer shown.
    /// </summary>
    [System.Serializable]
    public struct MoreInfo
    {
        public PlayerListing cachedPlayer;
        public TextMeshProUGUI displayName;
        public TextMeshProUGUI username;
        public TextMeshProUGUI role;
        public TextMeshProUGUI org;
        public Image pfp;
        public Sprite blankPfp;
    }

    private void Awake()
    {
        if (!PhotonNetwork.InRoom || PhotonNetwork.CurrentRoom == null)
        {
            return;
        }

        // The scene search runs only while the reference is unset, so after it succeeds it is not
        // repeated.
        if (playerSpawner == null)
        {
            playerSpawner = FindFirstObjectByType<NetworkPlayerSpawner>();
        }

        UpdatePlayerList();
    }

    public override void OnJoinedRoom()
    {
        if (PhotonNetwork.CurrentRoom == null)
        {
            return;
        }

        if (playerSpawner == null)
        {
            playerSpawner = FindFirstObjectByType<NetworkPlayerSpawner>();
        }

        UpdatePlayerList();
    }

    /// <summary>
    /// Refreshes the room header, destroys every listing, then clones one listing per non-exiled
    /// player with the local player first, and reopens the commands panel for the cached actor.
    /// </summary>
    private void UpdatePlayerList()
    {
        if (!PhotonNetwork.InRoom)
        {
            return;
        }

        UpdateRoomInfo();

        if (playerSpawner == null)
        {
            playerSpawner = FindFirstObjectByType<NetworkPlayerSpawner>();
        }

        foreach (PlayerListing playerListing in playerListings)
        {
            // Destroy is deferred, so the open listing is released here and only a live listing
            // can reattach the panel below.
            if (playerListing == currentAdditionalOpened)
            {
                ReleaseOpenedListing();
            }
            Destroy(playerListing.gameObject);
        }
        playerListings.Clear();

        // Moves the local player to the front, e.g. [A, Me, B] renders as [Me, A, B].
        List<Player> playersToRender = new List<Player>(PhotonNetwork.PlayerList);
        if (playersToRender.Contains(PhotonNetwork.LocalPlayer))
        {
            playersToRender.Remove(PhotonNetwork.LocalPlayer);
            playersToRender.Insert(0, PhotonNetwork.LocalPlayer);
        }

        foreach (Player player in playersToRender)
        {
            // Exiled players get no listing, so they are not counted in the player total either.
            if (RoomKickModeration.IsExiled(player))
            {
                continue;
            }

            PlayerListing playerListing = Instantiate(playerUI, playerListHolder);

            if (playerListing == null)
            {
                continue;
            }

            playerListing.Init(player, playerSpawner);

            playerListings.Add(playerListing);
            playerListing.gameObject.SetActive(true);

            // Reopens the panel on the fresh listing for the same actor and rebinds its buttons to
            // it.
            if (currentAdditionalOpenedCache == player.ActorNumber)
            {
                OpenAdditionalCommands(playerListing);
            }
        }

        // Counts shown listings, not room members: with 3 players of whom 1 is exiled, the plural
        // key gets "2".
        if (playerListings.Count == 1)
        {
            VXRLTranslationHandler.TranslateImmediate(playerCount, "vxrlmenu_curr_player_count");
        }
        else
        {
            VXRLTranslationHandler.TranslateImmediate(playerCount, "vxrlmenu_curr_player_count_pl", playerListings.Count.ToString());
        }

        // If the cached actor got no listing (left, exiled or clone failed), the panel is hidden
        // and the cache goes back to -1.
        if (currentAdditionalOpened == null && currentAdditionalOpenedCache != -1)
        {
            CloseAdditionalCommands();
        }
    }

    public override void OnPlayerEnteredRoom(Player newPlayer)
    {
        base.OnPlayerEnteredRoom(newPlayer);
        UpdatePlayerList();
    }

    public override void OnPlayerLeftRoom(Player otherPlayer)
    {
        base.OnPlayerLeftRoom(otherPlayer);
        UpdatePlayerList();
    }

    /// <summary>
    /// When the local player's IsCoHost flag changes and they are no longer host or co-host, both
    /// panels close and the mini menu goes back to its default window; the list is rebuilt in every
    /// case.
    /// </summary>
    public override void OnPlayerPropertiesUpdate(Player targetPlayer, Hashtable changedProps)
    {
        if (targetPlayer != null && targetPlayer.IsLocal && changedProps != null &&
            changedProps.ContainsKey("IsCoHost") && !PhotonPlayerDataHolder.IsLocalHostOrCoHost())
        {
            CloseAdditionalCommands();
            CloseMoreInfo();

            if (VXRLMenu.Initialized && VXRLMenu.MiniMenu && VXRLMenu.NonLobby.CurrentRoomWindows != null)
            {
                VXRLMenu.NonLobby.CurrentRoomWindows.ShowDefaultWindow();
            }
        }

        UpdatePlayerList();
        // Runs after the rebuild so it acts on the listing that was just reopened.
        RefreshOpenAdditionalCommandTexts(targetPlayer, changedProps);
    }

    public override void OnRoomPropertiesUpdate(Hashtable propertiesThatChanged)
    {
        // Only a change to ExiledActors rebuilds the list; other room property changes are ignored
        // here.
        if (propertiesThatChanged != null && propertiesThatChanged.ContainsKey("ExiledActors"))
        {
            UpdatePlayerList();
        }
    }



    /// <summary>
    /// Skipped if no commands panel is visible or the update is for another player. A command is
    /// refreshed when there is no changed-props table or it has no property key; otherwise it is
    /// refreshed only when its key is among the changed properties.
    /// </summary>
    private void RefreshOpenAdditionalCommandTexts(Player targetPlayer, Hashtable changedProps)
    {
        if (currentAdditionalOpened == null || !additionalCommandsWindow || !additionalCommandsWindow.activeSelf)
        {
            return;
        }

        if (targetPlayer != null && currentAdditionalOpened.GetPlayer != targetPlayer)
        {
            return;
        }

        if (currentAdditionalOpened.additionalCommands == null)
        {
            return;
        }

        foreach (RoomAndPlayerCommands.PlayerCommand playerCommand in currentAdditionalOpened.additionalCommands)
        {
            if (playerCommand == null)
            {
                continue;
            }

            if (changedProps == null || string.IsNullOrEmpty(playerCommand.propertyString) ||
                          changedProps.ContainsKey(playerCommand.propertyString))
            {
                playerCommand.RefreshFromProperties(currentAdditionalOpened);
            }
        }
    }

    public override void OnBeforeReload()
    {
        UpdateRoomInfo();
    }

    public void UpdateRoomInfo()
    {
        Room room = PhotonNetwork.CurrentRoom;

        bool isInternalDevRoom = room != null && room.Name.Contains("InternalDevRoom");
        string roomCode = "";
        string roomPin = "";

        if (room != null && room.CustomProperties.TryGetValue("RoomCode", out object roomCodeObj))
        {
            roomCode = roomCodeObj.ToString();
        }

        // A PIN is read only for a non-empty code whose first character is 'A'.
        if (!string.IsNullOrEmpty(roomCode) && roomCode[0] == 'A' && room != null && room.CustomProperties.TryGetValue("RoomPIN", out object pinObj))
        {
            roomPin = pinObj.ToString();
        }

        VXRLTranslation moduleText;
        VXRLTranslation roomTypeText = null;
        VXRLTranslation hostText = new VXRLTranslation("common_host");
        VXRLTranslation roomCodeText = new VXRLTranslation("vxrlmenu_roomlist_room_code");
        VXRLTranslation hostName;
        bool hasRoomCode = false;
        bool hasPin = false;

        // Only a 6-character code counts as a room code; otherwise a room type is shown instead.
        // E.g. an empty code outside a dev room shows the offline label.
        if (roomCode.Length != 6)
        {
            if (isInternalDevRoom)
            {
                roomTypeText = (VXRLTranslation)"Dev Room";
            }
            else if (roomCode.StartsWith("Singleplayer"))
            {
                roomTypeText = new VXRLTranslation("common_singleplayer");
            }
            else
            {
                roomTypeText = new VXRLTranslation("common_offline");
            }
        }
        else
        {
            hasRoomCode = true;
            hasPin = !string.IsNullOrEmpty(roomPin);
        }

        // The host name comes from the HostName property; without it, a dev room uses the master
        // client's nickname and any other room uses the local nickname.
        if (room != null && room.CustomProperties.TryGetValue("HostName", out object hostNameObj))
        {
            hostName = hostNameObj.ToString();
        }
        else if (isInternalDevRoom)
        {
            hostName = PhotonNetwork.MasterClient.NickName;
        }
        else
        {
            hostName = PhotonNetwork.NickName;
        }

        // The module label uses the official module list's translation key; a missing or unknown
        // ModuleID falls back to the active scene's name.
        if (room != null && room.CustomProperties.TryGetValue("ModuleID", out object moduleObj) && BrabeMex.Startup.OfficialModuleListHolder.Modules.TryGetValue(moduleObj.ToString(), out VXRLModuleInfo moduleInfo))
        {
            moduleText = new VXRLTranslation(moduleInfo.TranslationKey);
        }
        else
        {
            moduleText = (VXRLTranslation)UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;
        }

        VXRLTranslation roomInfoTranslation;
        // E.g. code ABC123 with PIN 42 gives the module on line one, then code label and ABC123,
        // the PIN text with 42, and host label and name.
        if (hasRoomCode)
        {
            if (hasPin)
            {
                roomInfoTranslation = VXRLTranslation.AsFormatting("{0}\n<size=85%><b>{1}: {2}    |    {3}    |    {4}: {5}", moduleText, roomCodeText, roomCode, new VXRLTranslation("vxrlmenu_roomlist_pin").WithParameters(roomPin), hostText, hostName);
            }
            else
            {
                roomInfoTranslation = VXRLTranslation.AsFormatting("{0}\n<size=85%><b>{1}: {2}    |    {3}: {4}", moduleText, roomCodeText, roomCode, hostText, hostName);
            }
        }
        else
        {
            roomInfoTranslation = VXRLTranslation.AsFormatting("{0}\n<size=85%><b>{1}    |    {2}: {3}", moduleText, roomTypeText, hostText, hostName);
        }

        VXRLTranslationHandler.TranslateImmediate(roomInfo, roomInfoTranslation);

        // Header order: the custom room name first, then the raw room name for a dev room, then a
        // translated private-room title with the local nickname.
        if (room != null && room.CustomProperties.TryGetValue("CustomName", out object customNameObj))
        {
            VXRLTranslationHandler.TranslateImmediate(headerText, VXRLTranslation.AsPlainText(customNameObj.ToString()));
            return;
        }

        if (isInternalDevRoom)
        {
            VXRLTranslationHandler.TranslateImmediate(headerText, VXRLTranslation.AsPlainText(room.Name));
            return;
        }

        VXRLTranslationHandler.TranslateImmediate(headerText, "vxrlmenu_curr_private_name", PhotonNetwork.NickName);
    }

    /// <summary>
    /// Fills the panel from the player's custom properties and shows it. When a picture URL exists,
    /// the sprite already on the image stays until SetPFP finishes.
    /// </summary>
    public void OpenMoreInfo(PlayerListing playerListing)
    {
        if (playerListing == null || playerListing.GetPlayer == null)
        {
            return;
        }

        // Set before the fetch starts, so SetPFP's check compares against this listing.
        moreInfo.cachedPlayer = playerListing;
        Hashtable playerProps = playerListing.GetPlayer.CustomProperties;

        if (!playerProps.TryGetValue("ProfilePicture", out object pfpUrlObj) || pfpUrlObj.ToString() == "")
        {
            moreInfo.pfp.sprite = moreInfo.blankPfp;
        }
        else
        {
            _ = SetPFP(pfpUrlObj.ToString(), playerListing);
        }

        moreInfo.displayName.text = playerListing.GetPlayer.NickName;

        if (playerProps.TryGetValue("Username", out object usernameObj) && !string.IsNullOrEmpty(usernameObj.ToString()))
        {
            VXRLTranslationHandler.TranslateImmediate(moreInfo.username, VXRLTranslation.AsPlainText(usernameObj.ToString()));
        }
        else
        {
            VXRLTranslationHandler.TranslateImmediate(moreInfo.username, "vxrlmenu_signin_logged_out");
        }
        // Without a Role property the role text is left as it was. A role that is a valid
        // translation key is translated, with the same value as fallback text; any other role
        // shows the guest label.
        if (playerProps.TryGetValue("Role", out object roleObj) && !string.IsNullOrEmpty(roleObj.ToString()))
        {
            if (VXRLTranslationData.IsValidTranslationKey(roleObj.ToString()))
            {
                if (playerProps.TryGetValue("Role", out object roleLabelObj) && !string.IsNullOrEmpty(roleLabelObj.ToString()))
                {
                    VXRLTranslationHandler.TranslateImmediate(moreInfo.role, new VXRLTranslation(roleObj.ToString()).WithFallbackText(roleLabelObj.ToString()));
                }
                else
                {
                    VXRLTranslationHandler.TranslateImmediate(moreInfo.role, roleObj.ToString());
                }
            }
            else
            {
                VXRLTranslationHandler.TranslateImmediate(moreInfo.role, "common_guest");
            }
        }

        // A missing or empty Organization shows the same logged-out label as a missing username.
        if (playerProps.TryGetValue("Organization", out object orgObj) && !string.IsNullOrEmpty(orgObj.ToString()))
        {
            VXRLTranslationHandler.TranslateImmediate(moreInfo.org, VXRLTranslation.AsPlainText(orgObj.ToString()));
        }
        else
        {
            VXRLTranslationHandler.TranslateImmediate(moreInfo.org, "vxrlmenu_signin_logged_out");
        }

        moreInfoWindow.SetActive(true);
    }

    /// <summary>
    /// Clearing cachedPlayer makes any pending SetPFP discard its result.
    /// </summary>
    public void CloseMoreInfo()
    {
        moreInfo.cachedPlayer = null;
        moreInfo.displayName.text = "";
        VXRLTranslationHandler.ClearImmediate(moreInfo.username);
        VXRLTranslationHandler.ClearImmediate(moreInfo.role);
        VXRLTranslationHandler.ClearImmediate(moreInfo.org);
        moreInfo.pfp.sprite = moreInfo.blankPfp;

        moreInfoWindow.SetActive(false);
    }

    /// <summary>
    /// Awaits the download, then applies it only if the panel still shows this listing; a null
    /// texture shows the blank picture.
    /// </summary>
    private async Task SetPFP(string pfpUrl, PlayerListing cachedPlayer)
    {
        if (cachedPlayer == null)
        {
            return;
        }

        Texture2D texture = await VXRLMenu.Profile.PlayerMenu.FetchPFP(pfpUrl);

        // The == null check here is Unity's, so a listing destroyed during the download also ends
        // the method.
        if (cachedPlayer == null || cachedPlayer != moreInfo.cachedPlayer)
        {
            return;
        }

        if (texture == null)
        {
            moreInfo.pfp.sprite = moreInfo.blankPfp;
        }
        else
        {
            // The sprite covers the whole texture, with its pivot at the bottom-left corner.
            moreInfo.pfp.sprite = Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), Vector2.zero);
        }
    }

    /// <summary>
    /// Closes any open panel first, so the previous listing's listeners are removed. It then binds
    /// every command button to this listing and shows the panel with the kick confirmation hidden.
    /// The listing's player and command list are dereferenced without checks.
    /// </summary>
    public void OpenAdditionalCommands(PlayerListing playerListing)
    {
        CloseAdditionalCommands();
        currentAdditionalOpened = playerListing;
        currentAdditionalOpenedCache = playerListing.GetPlayer.ActorNumber;

        foreach (RoomAndPlayerCommands.PlayerCommand playerCommand in playerListing.additionalCommands)
        {
            playerCommand.InitButton(playerListing);
        }

        VXRLTranslationHandler.TranslateImmediate(additionalCommandsHeader, "vxrlmenu_curr_additional_commands", playerListing.GetPlayer.NickName);
        VXRLTranslationHandler.TranslateImmediate(additionalCommandsKickText, "vxrlmenu_curr_additional_commands_kick", playerListing.GetPlayer.NickName);
        additionalCommandsKickWindow.SetActive(false);
        additionalCommandsWindow.SetActive(true);
    }

    /// <summary>
    /// Setting the cache to -1 stops the next rebuild from reopening the panel.
    /// </summary>
    public void CloseAdditionalCommands()
    {
        ReleaseOpenedListing();
        currentAdditionalOpenedCache = -1;
        additionalCommandsKickWindow.SetActive(false);
        additionalCommandsWindow.SetActive(false);
    }

    /// <summary>
    /// Strips every click listener from the released listing's command buttons so they no longer
    /// act on it; the if uses Unity's bool test, so a destroyed listing is skipped.
    /// </summary>
    private void ReleaseOpenedListing()
    {
        if (currentAdditionalOpened)
        {
            foreach (RoomAndPlayerCommands.PlayerCommand playerCommand in currentAdditionalOpened.additionalCommands)
            {
                playerCommand.button.onClick.RemoveAllListeners();
            }
        }

        currentAdditionalOpened = null;
    }
}
