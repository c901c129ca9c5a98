/*
 * Tracks which player sits in which seat across a Photon room, routing every sit change through
 * the master client. Callers use TellMaster; the master records the change in sitters for scene
 * seats or pViewSitters for networked seats, then broadcasts it to everyone and sends both tables
 * to each player who joins later. Networked seats whose trigger is not yet registered locally are
 * parked in dirtyPViewSitters until the registry's registration event arrives. The telegram
 * handlers are registered only when LazyRegister runs while in a room or offline mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Photon.Pun;
using Photon.Realtime;
using TelegramSystem;
using UnityEngine;

public class SitTriggerHandler : MonoBehaviourPunCallbacks, ILazyTelegram
{
    public static SitTriggerHandler Instance;
    
    /// <summary>
    /// Seat ID to player actor number for scene seats, written by MasterInformedOfSit on the
    /// master.
    /// </summary>
    private readonly Dictionary<int, int> sitters = new();
    private readonly Dictionary<int, int> pViewSitters = new();
    /// <summary>
    /// Pending sits for networked seats whose trigger could not be found yet, keyed by the seat's
    /// ID.
    /// </summary>
    private readonly Dictionary<int, int> dirtyPViewSitters = new();
    
    private void Awake()
    {
        Instance = this;
        SitTriggerRegistry.OnPViewRegistered += HandleRegisteredPViews;
        SitTriggerRegistry.OnPViewUnregistered += HandleDeletedPViews;
    }

    private void OnDestroy()
    {
        Instance = null;
        SitTriggerRegistry.OnPViewRegistered -= HandleRegisteredPViews;
        SitTriggerRegistry.OnPViewUnregistered -= HandleDeletedPViews;
    }

    public void LazyRegister()
    {
        if (PhotonNetwork.InRoom || PhotonNetwork.OfflineMode)
        {
            Telegram.Register("tell_master", photonView, new Action<bool, int, int>(MasterInformedOfSit));
        }
        
        if (PhotonNetwork.InRoom || PhotonNetwork.OfflineMode)
        {
            Telegram.Register("tell_others", photonView, new Action<bool, int, int>(InformedOfSit));
        }

        if (PhotonNetwork.InRoom || PhotonNetwork.OfflineMode)
        {
            Telegram.Register("tell_late_join", photonView, new Action<bool, int[], int[]>(LateJoinerInformedOfSit));
        }
    }

    public static void TellMaster(bool usePView, int seatID, int playerID)
    {
        if (!Instance)
        {
            Debug.LogError("No Instance of SitTriggerHandler");
            return;
        }
        
        // The master applies the change directly instead of sending a telegram to itself.
        if (PhotonNetwork.IsMasterClient)
        {
            Instance.MasterInformedOfSit(usePView, seatID, playerID);
        }
        else
        {
            Instance.photonView.SendTelegram("tell_master", RpcTarget.MasterClient, usePView, seatID, playerID);
        }
    }

    private void MasterInformedOfSit(bool usePView, int seatID, int playerID)
    {
        if (!usePView)
        {
            // A repeat report of the same player in the same seat is dropped, so nothing is
            // broadcast twice.
            if (sitters.ContainsKey(seatID) && sitters[seatID] == playerID) return;
            sitters[seatID] = playerID;
            Instance.photonView.SendTelegram("tell_others", RpcTarget.All, usePView, seatID, playerID);
            return;
        }
        
        if (pViewSitters.ContainsKey(seatID) && pViewSitters[seatID] == playerID) return;
        pViewSitters[seatID] = playerID;
        Instance.photonView.SendTelegram("tell_others", RpcTarget.All, usePView, seatID, playerID);
        // A value of -1 marks an empty seat: it is broadcast first, then removed so late joiners
        // are not sent vacated networked seats.
        if (playerID == -1) pViewSitters.Remove(seatID);
    }

    private void LateJoinerInformedOfSit(bool usePView, int[] seatIDs, int[] playerIDs)
    {
        for (var i = 0; i < seatIDs.Length; i++)
        {
            // Scene seats keep their -1 entries in sitters, so late-join arrays can hold empty
            // seats, which are skipped here.
            if (playerIDs[i] == -1) continue;
            InformedOfSit(usePView, seatIDs[i], playerIDs[i]);
        }
    }

    private void InformedOfSit(bool usePView, int seatID, int playerID)
    {
        if (!usePView)
        {
            var trigger = SitTriggerRegistry.Get(seatID);
            if (trigger)
            {
                trigger.InformedOfSit(PhotonNetwork.CurrentRoom.GetPlayer(playerID));
            }
            return;
        }

        var pTrigger = SitTriggerRegistry.GetPView(seatID);
        if (pTrigger)
        {
            dirtyPViewSitters[seatID] = playerID;
            // Reuses the registration handler to apply the sit at once and clear the pending entry
            // just written.
            HandleRegisteredPViews(pTrigger);
            return;
        }

        // When the seat is vacated before its trigger exists, the pending sit is cancelled instead
        // of storing -1.
        if (playerID == -1 && dirtyPViewSitters.ContainsKey(seatID))
        {
            dirtyPViewSitters.Remove(seatID);
            return;
        }

        if (playerID != -1) dirtyPViewSitters[seatID] = playerID;
    }

    public override void OnPlayerEnteredRoom(Player newPlayer)
    {
        if (!PhotonNetwork.IsMasterClient) return;

        if (sitters.Count > 0)
        {
            var keys = sitters.Keys.ToArray();
            var values = sitters.Values.ToArray();
            // Keys and Values of the same unchanged dictionary enumerate in matching order, so
            // index i pairs a seat with its player.
            Instance.photonView.SendTelegram("tell_late_join", newPlayer, false, keys, values);
        }

        if (pViewSitters.Count > 0)
        {
            var keys = pViewSitters.Keys.ToArray();
            var values = pViewSitters.Values.ToArray();
            Instance.photonView.SendTelegram("tell_late_join", newPlayer, true, keys, values);
        }
    }

    /// <summary>
    /// Called when a networked seat registers; applies and clears any sit that arrived before it
    /// existed.
    /// </summary>
    private void HandleRegisteredPViews(VXRLSitTrigger seat)
    {
        if (!dirtyPViewSitters.ContainsKey(seat.SeatID)) return;
        seat.InformedOfSit(PhotonNetwork.CurrentRoom.GetPlayer(dirtyPViewSitters[seat.SeatID]));
        dirtyPViewSitters.Remove(seat.SeatID);
    }

    private void HandleDeletedPViews(VXRLSitTrigger seat)
    {
        // Unregistering drops both the pending and the recorded sit for that seat.
        if (dirtyPViewSitters.ContainsKey(seat.SeatID)) dirtyPViewSitters.Remove(seat.SeatID);
        if (pViewSitters.ContainsKey(seat.SeatID)) pViewSitters.Remove(seat.SeatID);
    }
}
