/*
 * Keeps the active state of networked objects the same on every client in a Photon room. A toggle
 * is sent as a "set_active" telegram carrying the target's PhotonView id and its new state, and
 * each receiver applies it in SetActiveRPC. When a player joins, the master client replays the
 * current state of every tracked object to that player only. LazyRegister must have run for those
 * telegrams to be handled.
 */
using System;
using Photon.Pun;
using Photon.Realtime;
using System.Linq;
using TelegramSystem;
using UnityEngine;

public class ActiveStateManager : MonoBehaviourPunCallbacks, ILazyTelegram {

    public GameObject[] toTrack;
    public GameObject[] toggleOnStart;


    /// <summary>
    /// Flips each listed object locally with no network message, so every client flips its own
    /// copy.
    /// </summary>
    public void Start() {
        foreach (var go in toggleOnStart) {
            Debug.Log($"Toggling {go.name}");
            go.SetActive(!go.activeSelf);
        }
    }

    public void LazyRegister() {

        // Binds the "set_active" name to SetActiveRPC, which Toggle and the join replay both send.
        Telegram.Register("set_active", photonView, new Action<int, bool>(SetActiveRPC));
    }

    /// <summary>
    /// The new state is the negation of this client's copy, and it is sent to all clients including
    /// the sender; the target needs a PhotonView.
    /// </summary>
    public void Toggle(GameObject ai) {
        Debug.Log($"Toggling {ai.name}");
        photonView.SendTelegram("set_active", RpcTarget.All, ai.GetComponent<PhotonView>().ViewID, !ai.activeSelf);
    }

    public override void OnPlayerEnteredRoom(Player newPlayer) {
        base.OnPlayerEnteredRoom(newPlayer);

        // Only the master sends the replay, so a joining player gets one copy of each state.
        if (!PhotonNetwork.IsMasterClient) return;

        foreach (var go in toTrack) {
            photonView.SendTelegram("set_active", newPlayer, go.GetComponent<PhotonView>().ViewID, go.activeSelf);
        }

     }


    /// <summary>
    /// Looks the object up by its view id, so the id must exist on the receiving client.
    /// </summary>
    private static void SetActiveRPC(int vid, bool active) {
        var go = PhotonNetwork.GetPhotonView(vid).gameObject;
        Debug.Log($"Setting {go.name} to {active}");
        go.SetActive(active);
    }

}
