/*
 * Networked scene object whose Item the local player can pick up.
 */
using Photon.Pun;
using UnityEngine;

[RequireComponent(typeof(PhotonView))]
public class ItemObject : MonoBehaviourPun
{
    public Item item;
    public void LocalCollect()
    {
        InventoryManager.LocalPickUpItem(gameObject);
    }
}
