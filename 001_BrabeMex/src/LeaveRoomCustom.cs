using UnityEngine;
using UnityEngine.InputSystem;

public class LeaveRoomCustom : MonoBehaviour
{
    private LeaveRoom leaveRoom;
    /// <summary>
    /// Found lazily with FindFirstObjectByType, so a LeaveRoom has to exist in the scene when Leave
    /// is called.
    /// </summary>
    private LeaveRoom LeaveRoom {
        get {
            if (leaveRoom == null) {
                leaveRoom = FindFirstObjectByType<LeaveRoom>();
            }
            return leaveRoom;
        }
        set => leaveRoom = value;
    }

    /// <summary>
    /// Does nothing outside a room. The host closes the room for everyone, while others leave only
    /// themselves.
    /// </summary>
    public void Leave() {
        // Only run the code if we're in a room
        if (!Photon.Pun.PhotonNetwork.InRoom) return;
        
        // If we are the master client, we should close the room. Otherwise, we should exit normally
        if (Photon.Pun.PhotonNetwork.IsMasterClient) {
            this.LeaveRoom.CloseRoom();
        }
        else {
            this.LeaveRoom.LeaveBackToLobby();
        }
    } 
}
