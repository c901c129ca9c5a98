/*
 * Keeps one ray visual for each other player in the room, keyed by Photon actor number, and relays
 * ray changes to all clients. A player who enters waits for the spawner's avatar and then gets a
 * visual under this object; a player who leaves has it destroyed. ActivateRay and DeactivateRays
 * send named telegrams carrying the local actor number, and the handlers look that number up in
 * the map. The local player never gets an entry, so the key check drops its own broadcast.
 */
using Photon.Pun;
using Photon.Realtime;
using System.Collections;
using System.Collections.Generic;
using TelegramSystem;
using UnityEngine;

public class NetworkPlayerRaycastManager : MonoBehaviourPunCallbacks, ILazyTelegram
{
    public Dictionary<int, NetworkPlayerRaycast> playerRaycastMap = new Dictionary<int, NetworkPlayerRaycast>();

    [SerializeField]
    private NetworkPlayerSpawner networkPlayerSpawner;

    [SerializeField]
    private GameObject raycastTemplate;

    public static NetworkPlayerRaycastManager instance;

    private void Awake()
    {
        instance = this;

        // If the room was joined before this object woke, the join callback has already passed. It
        // is run here to build visuals for players already present.
        if (PhotonNetwork.InRoom)
        {
            OnJoinedRoom();
        }
    }

    public void LazyRegister()
    {
        // The handler parameter order must match the argument order given to SendTelegram: actor
        // number, isLeft, isBlue, then view ID.
        Telegram.Register("ActivatePlayerRay", photonView, new System.Action<int, bool, bool, int>(ActivateRayRPC));
        Telegram.Register("DeactivatePlayerRays", photonView, new System.Action<int, bool>(DeactivateRaysRPC));
    }

    public override void OnJoinedRoom()
    {
        foreach (var p in PhotonNetwork.PlayerListOthers)
        {
            StartCoroutine(PlayerEnterRoomRoutine(p));
        }
    }

    public override void OnPlayerEnteredRoom(Player newPlayer)
    {
        StartCoroutine(PlayerEnterRoomRoutine(newPlayer));
    }

    public override void OnPlayerLeftRoom(Player otherPlayer)
    {
        PlayerExitRoom(otherPlayer);
    }

    IEnumerator PlayerEnterRoomRoutine(Player player)
    {
        // Polls every frame until the spawner lists this player's avatar, which may not exist yet
        // when the player joins.
        yield return new WaitUntil(() => networkPlayerSpawner.NetworkPlayerList.ContainsKey(player));

        var raycast = Instantiate(raycastTemplate, this.transform);
        var reference = raycast.GetComponent<NetworkPlayerRaycast>();

        var networkPlayer = networkPlayerSpawner.NetworkPlayerList[player];

        Debug.Log("Player: " + player);
        Debug.Log("User ID: " + player.ActorNumber);

        playerRaycastMap.Add(player.ActorNumber, raycast.GetComponent<NetworkPlayerRaycast>());

        reference.SetPlayer(networkPlayer);
    }

    void PlayerExitRoom(Player player)
    {
        if (!playerRaycastMap.TryGetValue(player.ActorNumber, out var raycast))
            return;

        Destroy(raycast.gameObject);
        playerRaycastMap.Remove(player.ActorNumber);
    }

    public void ActivateRay(bool isBlue, bool isLeft, PhotonView targetView)
    {
        if (targetView == null)
            return;

        // Sends the view ID rather than the transform, and each receiver resolves it with
        // GetPhotonView. The argument order is isLeft then isBlue, the reverse of this method's
        // own parameters.
        photonView.SendTelegram("ActivatePlayerRay", RpcTarget.All, PhotonNetwork.LocalPlayer.ActorNumber, isLeft, isBlue, targetView.ViewID);
    }

    public void DeactivateRays(bool isLeft)
    {
        photonView.SendTelegram("DeactivatePlayerRays", RpcTarget.All, PhotonNetwork.LocalPlayer.ActorNumber, isLeft);
    }

    void DeactivateRaysRPC(int playerId, bool isLeft)
    {
        if (!playerRaycastMap.ContainsKey(playerId))
            return;

        playerRaycastMap[playerId].DeactivateRays(isLeft);
    }

    void ActivateRayRPC(int playerId, bool isLeft, bool isBlue, int targetViewId)
    {
        if (!playerRaycastMap.ContainsKey(playerId))
            return;

        playerRaycastMap[playerId].ActivateRay(isBlue, isLeft, PhotonNetwork.GetPhotonView(targetViewId).transform);
    }
}
