/*
 * Keeps a shared set of players standing inside this area on every client in a Photon room. Local
 * trigger events from a "Player"-tagged rigidbody are sent as "player_entered" or "player_exited"
 * telegrams to all clients, carrying the local player's actor number. Each client's registered
 * handlers look that number up in the current room and add the player to playersInArea or remove
 * them. LazyRegister must have run for incoming telegrams to reach these handlers.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections.Generic;
using Photon.Pun;
using Photon.Realtime;
using TelegramSystem;

public class NetworkedPlayerArea : MonoBehaviourPunCallbacks, ILazyTelegram
{
    public TriggerHandler triggerHandler;

    /// <summary>
    /// Being a set, repeated enter messages for one player store it once, and removing a player not
    /// present does nothing.
    /// </summary>
    public HashSet<Player> playersInArea = new HashSet<Player>();

    private void Awake()
    {
        // The "Player" tag entry is added here, before the body listeners are attached.
        triggerHandler.SetCheckByTag(true);
        triggerHandler.tags.Add("Player", new TriggerHandler.TriggerEventWrapper
        {
            onTriggerEnter = new UnityEvent<Collider>(),
            onTriggerExit = new UnityEvent<Collider>(),
            onTriggerStay = new UnityEvent<Collider>()
        });

        triggerHandler.onBodyEnterTrigger.AddListener(BodyEnteredTrigger);
        triggerHandler.onBodyExitTrigger.AddListener(BodyExitedTrigger);
    }

    #region To Network
    public void BodyEnteredTrigger(Rigidbody other)
    {
        if (other.gameObject.tag != "Player")
            return;

        Debug.Log($"[To Network] Player {PhotonNetwork.LocalPlayer.NickName} entered trigger");
        // The sender reports the local player's actor number, not an ID taken from the body.
        // RpcTarget.All also delivers the message back to the sender, so its own set updates too.
        photonView.SendTelegram("player_entered", RpcTarget.All, PhotonNetwork.LocalPlayer.ActorNumber);
    }

    public void BodyExitedTrigger(Rigidbody other)
    {
        if (other.gameObject.tag != "Player")
            return;

        Debug.Log($"[To Network] Player {PhotonNetwork.LocalPlayer.NickName} exited trigger");
        photonView.SendTelegram("player_exited", RpcTarget.All, PhotonNetwork.LocalPlayer.ActorNumber);
    }
    #endregion

    #region From Network
    /// <summary>
    /// These telegram names must match the ones sent in BodyEnteredTrigger and BodyExitedTrigger.
    /// </summary>
    public void LazyRegister()
    {
        Telegram.Register("player_entered", photonView, new System.Action<int>(PlayerEnteredTrigger));
        Telegram.Register("player_exited", photonView, new System.Action<int>(PlayerExitedTrigger));
    }

    public void PlayerEnteredTrigger(int playerID)
    {
        Player player = PhotonNetwork.CurrentRoom.GetPlayer(playerID);
        Debug.Log($"[From Network] Player {player} entered trigger");
        playersInArea.Add(player);
    }

    public void PlayerExitedTrigger(int playerID)
    {
        Player player = PhotonNetwork.CurrentRoom.GetPlayer(playerID);
        Debug.Log($"[From Network] Player {player} exited trigger");
        playersInArea.Remove(player);
    }
    #endregion
}
