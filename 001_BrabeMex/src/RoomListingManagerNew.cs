/*
 * Rebuilds the public room list on each room-list update, showing only rooms whose module ID is
 * linked to the currently stored module, and toggles an empty-list placeholder. It also shows a
 * microphone-permission popup on request and hides it when the permission is granted, and it
 * listens for grants only while enabled.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using BrabeMex;
using BrabeMex.Startup;

public class RoomListingManagerNew : VXRLCallbacks
{
    [SerializeField] private Transform serverListHolder;
    [SerializeField] private RoomListingTwo roomUI;
    [SerializeField] private GameObject noRooms;
    [SerializeField] private GameObject createARoomBG;
    [SerializeField] private GameObject noMicPermPopup;
    [SerializeField] private Button createRoomButton;

    /// <summary>
    /// Listings created by the last rebuild; this class owns them and destroys them at the start of
    /// the next rebuild.
    /// </summary>
    private readonly List<RoomListingTwo> roomListing = new List<RoomListingTwo>();

    public override void OnUpdatedRoomList()
    {
        GotUpdatedRoomList();
    }

    private void GotUpdatedRoomList()
    {
        // Without a stored module nothing is rebuilt, and the previous listings stay on screen.
        if (VXRLDownloadState.Instance.CurrentStoredModule == null)
        {
            return;
        }

        // The old listings are destroyed before the list is cleared; otherwise their GameObjects
        // would stay under serverListHolder.
        foreach (RoomListingTwo room in roomListing)
        {
            Destroy(room.gameObject);
        }

        roomListing.Clear();

        foreach (var roomInfo in OfficialRoomListHolder.Instance.GetPublicRoomList)
        {
            string moduleID = roomInfo.CustomProperties[RoomProperty.ModuleID].ToString();

            if (!VXRLDownloadState.Instance.CurrentStoredModule.LinkedModules.Contains(moduleID))
            {
                continue;
            }

            // roomUI serves as a template, and each copy is parented under serverListHolder.
            RoomListingTwo newRoom = Instantiate(roomUI, serverListHolder);

            if (newRoom == null)
            {
                continue;
            }

            newRoom.Init(roomInfo, this, createRoomButton);
            newRoom.gameObject.SetActive(true);
            roomListing.Add(newRoom);
        }

        noRooms.SetActive(roomListing.Count == 0);
        // The background follows the placeholder, so both show only when no room passed the module
        // filter.
        createARoomBG.SetActive(noRooms.activeSelf);
    }

    public void SetAllInteractable(bool b)
    {
        // Only listings from the latest rebuild are affected.
        foreach (RoomListingTwo room in roomListing)
        {
            room.joinButton.interactable = b;
        }
    }

    private void OnEnable()
    {
        // The handler is added on enable and removed on disable, so a disabled manager ignores
        // permission grants.
        if (VXRAccount.Instance != null)
        {
            VXRAccount.Instance.MicCallback.PermissionGranted += OnMicPermissionGranted;
        }
    }

    private void OnDisable()
    {
        if (VXRAccount.Instance != null)
        {
            VXRAccount.Instance.MicCallback.PermissionGranted -= OnMicPermissionGranted;
        }
    }

    public void TryShowNoMicPopup()
    {
        VXRAccount account = VXRAccount.Instance;
        // Shown only when an account instance exists and it reports no mic permission; otherwise
        // it is hidden.
        noMicPermPopup.SetActive(account && !account.HasMicPermission);
    }

    private void OnMicPermissionGranted(string permissionName)
    {
        noMicPermPopup.SetActive(false);
    }
}
