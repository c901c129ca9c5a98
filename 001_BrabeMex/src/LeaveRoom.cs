/*
 * Handles leaving and closing a Photon room. To close, the master client hides the room and sends
 * a polite leave request. It then waits up to 5 seconds for others to go, disconnects anyone left,
 * notifies listeners that the host ended the session, and enters the leaving state. Piloting to
 * the next module waits up to 6 seconds, disconnects anyone left, switches to the piloting state
 * and destroys networked objects. Both actions raise RoomQueuedToClose first. A change or loss of
 * master client sends this client to the leaving state.
 */
using System.Collections;
using UnityEngine;
using System;
using ExitGames.Client.Photon;
using NaughtyAttributes;
using Photon.Pun;
using Photon.Realtime;
using BrabeMex.Startup;


public class LeaveRoom : VXRLCallbacksPun {

    /// <summary>
    /// Each coroutine handle is set when its coroutine starts and is not cleared here, so each
    /// action runs at most once per instance of this component.
    /// </summary>
    Coroutine ClosingRoom;
    Coroutine PilotingRoom;

    public Action RoomQueuedToClose;

    [Button]
    public void LeaveBackToLobby() {
        VXRLJoinState.Instance.EnterI_Leaving("", "Inspector Button or Watch Button");
    }


    public void PilotToNextModule() {
        if (PilotingRoom != null) return;
        
        RoomQueuedToClose?.Invoke();
        
        if (PilotingRoom == null) {
            PilotingRoom = StartCoroutine(LeaveToNextModuleCoroutine());
        }
    }
    
    IEnumerator LeaveToNextModuleCoroutine() {
        var startTime = Time.time;

        // Wait until there's only one player left in the room or 6 seconds have passed
        yield return new WaitUntil(() => PhotonNetwork.CurrentRoom.PlayerCount == 1 || (Time.time - startTime >= 6));

        // Players still present after the timeout are disconnected so the flow can continue.
        if (PhotonNetwork.CurrentRoom.PlayerCount > 1) {
            var playersToClose = PhotonNetwork.PlayerListOthers;
            foreach (var player in playersToClose) {
                PhotonNetwork.CloseConnection(player);
            }
        }

        VXRLJoinState.Instance.EnterI_Piloting();
        PhotonNetwork.DestroyAll();
    }

    [Button]
    public void CloseRoom() {
        if (!PhotonNetwork.IsMasterClient || ClosingRoom != null) return;
        
        RoomQueuedToClose?.Invoke();
        PhotonNetwork.CurrentRoom.IsVisible = false;
        LocalPlayerManager.NetworkPlayerRef.TelegramDispatch.RequestPoliteLeave();

        if (ClosingRoom == null) {
            ClosingRoom = StartCoroutine(CloseRoomCoroutine());
        }
    }
    
    IEnumerator CloseRoomCoroutine() {
        var startTime = Time.time;
       
        // Wait until there's only one player left in the room or 5 seconds have passed
        yield return new WaitUntil(() => PhotonNetwork.CurrentRoom.PlayerCount == 1 || 
                                         (Time.time - startTime >= 5));

        if (PhotonNetwork.CurrentRoom.PlayerCount > 1) {
            var playersToClose = PhotonNetwork.PlayerListOthers;
            foreach (var player in playersToClose) {
                PhotonNetwork.CloseConnection(player);
            }
        }

        VXRLCallbackDispatch.TriggerVXRLCallback(VXRLCallbackMethod.OnSessionEndedByHost, vxrlListener => {
            vxrlListener.OnSessionEndedByHost();
        });
        
        VXRLJoinState.Instance.EnterI_Leaving("", "Successfully closed the room");
    }

    public override void OnForcedLogout()
    {
        VXRLJoinState.Instance.EnterI_Leaving("vxrl_download_lobby_reason_logout", "OnForcedLogout()");
    }

    /// <summary>
    /// On quit, a master client starts the close flow and any other client simply leaves. Outside a
    /// room, nothing happens.
    /// </summary>
    void OnApplicationQuit() {
        if (!PhotonNetwork.InRoom) return;
        if (PhotonNetwork.IsMasterClient)
            CloseRoom();
        else
            PhotonNetwork.LeaveRoom();
    }

    /// <summary>
    /// Any change of master client sends this client to the leaving state with the room-closed
    /// reason.
    /// </summary>
    public override void OnMasterClientSwitched(Player newMasterClient) {
        VXRLJoinState.Instance.EnterI_Leaving("common_room_closed", "Master Client Switched via OnMasterClientSwitched");
    }

    public override void OnPlayerLeftRoom(Player otherPlayer) {
        if (otherPlayer == PhotonNetwork.MasterClient) {
            VXRLJoinState.Instance.EnterI_Leaving("common_room_closed", "Master Client Switched via OnPlayerLeftRoom");              
        } else {
            Debug.Log($"{otherPlayer} - Has left the room.");	
        }
    }

}
