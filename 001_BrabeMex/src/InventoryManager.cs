/*
 * Keeps each player's collected items in a dictionary keyed by actor number, one copy on every
 * client. LocalPickUpItem sends a "pick_up" telegram with the object's view ID and the local actor
 * number to all clients. Each client's StoreItem then resolves the object, takes its Item, appends
 * it to that player's list and raises OnInventoryUpdate. The static methods use whichever instance
 * ran Awake last.
 */
using System;
using System.Collections.Generic;
using Photon.Pun;
using TelegramSystem;
using UnityEngine;
using BrabeMex.Misc;

// ReSharper disable InconsistentNaming

public class InventoryManager : MonoBehaviourPun, ILazyTelegram
{
    // key is actor num
    private readonly Dictionary<int, List<Item>> _inventory = new();

    private static InventoryManager _instance;
    public static event Action OnInventoryUpdate;

    private void Awake()
    {
        _instance = this;
    }

    public void LazyRegister()
    {
        Telegram.Register("pick_up", photonView, StoreItem);
    }

    private void StoreItem(int id, int pId)
    {
        Debug.Log("storing");
        if (!_inventory.ContainsKey(pId))
        {
            _inventory.Add(pId, new List<Item>());
        }

        Item item;
        var obj = PhotonNetwork.GetPhotonView(id).gameObject;
        // A collected evidence container is destroyed over the network and yields the Evidence it
        // held; any other object is only hidden and yields its own Item.
        if (obj.IsTaggedAs("evidence_container"))
        {
            item = obj.GetComponent<EvidenceContainer>().Holding;
            PhotonNetwork.Destroy(obj);
        }
        else
        {
            obj.SetActive(false);
            item = obj.GetComponent<ItemObject>().item;
        }

        _inventory[pId].Add(item);
        OnInventoryUpdate?.Invoke();
    }

    public static List<Item> GetItems(int pId)
    {
        // An unknown player gets a fresh empty list that is not stored, so adding to it does not
        // change the inventory.
        return _instance._inventory.TryGetValue(pId, out var items) ? items : new List<Item>();
    }

    public static void LocalPickUpItem(GameObject item)
    {
        var i = item.GetComponent<PhotonView>().ViewID;
        var playerId = PhotonNetwork.LocalPlayer.ActorNumber;
        Debug.Log("local pick up");
        _instance.photonView.SendTelegram("pick_up", RpcTarget.All, i, playerId);
    }
}
