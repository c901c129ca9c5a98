/*
 * Fills one row of a room browser from a Photon RoomInfo's custom properties and marks whether the
 * user can join, which requires a module that is both in the official list and unlocked, plus a
 * matching app version. JoinRoom rechecks that the room is still listed and not full, locks the
 * UI, starts the module download when nothing else is downloading, and hands the room to the join
 * state.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using BrabeMex.Startup;

public class RoomListingTwo : MonoBehaviour
{
    [Header("Text")]
    [SerializeField] TextMeshProUGUI labName;
    [SerializeField] TextMeshProUGUI studentCount;
    [SerializeField] TextMeshProUGUI roomCode;
    [SerializeField] TextMeshProUGUI hostName;
    [SerializeField] TextMeshProUGUI currentModule;
    
    [Header("Join")]
    public Button joinButton;

    [Header("Version Control")]
    public GameObject sameVersion;
    public GameObject diffVersion;
    public GameObject notPurchased;
    public GameObject wrongPlatform;

    public UnityEvent roomCodeSubmit;

    RoomListingManagerNew roomListingManager;

    Photon.Realtime.RoomInfo roomInfo;
    public Photon.Realtime.RoomInfo GetRoomInfo { get { return roomInfo; } }

    public void Init(Photon.Realtime.RoomInfo _roomInfo, RoomListingManagerNew manager, Button createRoomButton)
    {
        roomInfo = _roomInfo;

        string moduleID = _roomInfo.CustomProperties["ModuleID"].ToString();
        // A module counts as official only when its ModuleID is in
        // OfficialModuleListHolder.Modules, and unlocked additionally requires that entry's
        // Unlocked flag.
        bool isOfficial = BrabeMex.Startup.OfficialModuleListHolder.Modules.TryGetValue(moduleID, out VXRLModuleInfo moduleInfo);
        bool unlocked = isOfficial && moduleInfo.Unlocked;

        // Keeps only the text before the first hyphen, so "1.4.2-dev3" and "1.4.2" compare as the
        // same version.
        string VersionNoDev(string version)
        {
            return version.Split('-')[0];
        }
        
        bool sameModuleVersion = VersionNoDev(_roomInfo.CustomProperties["Version"].ToString()).Equals(VersionNoDev(Application.version));

        // Exactly one of these three markers ends active: notPurchased when locked, otherwise
        // sameVersion or diffVersion.
        notPurchased.SetActive(!unlocked);
        sameVersion.SetActive(unlocked && sameModuleVersion);
        diffVersion.SetActive(unlocked && !sameModuleVersion);

        if (labName != null)
        {
            labName.text = _roomInfo.CustomProperties["CustomName"].ToString();
        }

        if (studentCount != null)
        {
            // At the default capacity, the shown limit is five below MaxPlayers. The count turns
            // red once players reach that shown limit, while JoinRoom still checks against the
            // full MaxPlayers.
            int maxPlayers = _roomInfo.MaxPlayers == VXRLMenu.Rooms.RoomManager.DefaultMaxPlayers ? _roomInfo.MaxPlayers - 5 : _roomInfo.MaxPlayers; //Old field, keeping around for now
            string countText = string.Format("{0}/{1}", _roomInfo.PlayerCount, maxPlayers);
            if (_roomInfo.PlayerCount >= maxPlayers) countText = "<color=red>" + countText + "</color>";

            studentCount.text = countText;
        }

        if (roomCode != null)
        {
            roomCode.text = _roomInfo.CustomProperties["RoomCode"].ToString();
        }

        if (hostName != null)
        {
            hostName.text = _roomInfo.CustomProperties["HostName"].ToString();
        }

        if (currentModule != null)
        {
            currentModule.text = isOfficial ? moduleInfo.ModuleName : _roomInfo.CustomProperties["CustomName"].ToString();
        }

        roomListingManager = manager;
        
        // Clearing first keeps re-Init from stacking handlers. Join is only wired up for an
        // unlocked module with a matching version, so otherwise clicking does nothing.
        joinButton.onClick.RemoveAllListeners();

        if (unlocked && sameModuleVersion)
        {
            joinButton.onClick.AddListener(delegate { JoinRoom(); });
        }

        // This only ever enables the button, and only when the create-room button exists and is
        // itself interactable.
        if (createRoomButton && createRoomButton.interactable)
        {
            joinButton.interactable = true;
        }
    }

    /// <summary>
    /// Returns false without changing any UI state when the room is no longer in the available list
    /// or is full. roomCodeSubmit fires in those cases only when there is no manager.
    /// </summary>
    public virtual bool JoinRoom() 
    {
        if (!BrabeMex.Startup.OfficialRoomListHolder.Instance.GetAllAvailableRoomList.Contains(roomInfo))
        {
            if (roomListingManager == null)
                roomCodeSubmit?.Invoke();

            Debug.Log("Room doesnt exist");
            return false;
        }

        // Compares against the real MaxPlayers, not the reduced figure shown in the row.
        if (roomInfo.PlayerCount >= roomInfo.MaxPlayers)
        {
            if (roomListingManager == null)
                roomCodeSubmit?.Invoke();

            Debug.Log("Room is Full");
            return false;
        }

        // With a manager every row is disabled, otherwise just this row's button, so a second join
        // cannot start while this one proceeds.
        if (roomListingManager != null)
        {
            roomListingManager.SetAllInteractable(false);
        }
        else
        {
            joinButton.interactable = false;
        }

        // The room's module download starts only when the download state reports nothing to
        // download and the module is in the official list.
        if (BrabeMex.Startup.VXRLDownloadState.Instance.GetCurrentState == "NothingToDownload")
        {
            if (BrabeMex.Startup.OfficialModuleListHolder.Modules.TryGetValue(roomInfo.CustomProperties["ModuleID"].ToString(), out VXRLModuleInfo info))
            {
                info.Download();
            }
        }

        BrabeMex.Startup.VXRLJoinState.Instance.EnterI_Joining(roomInfo);

        return true;
    }
}
