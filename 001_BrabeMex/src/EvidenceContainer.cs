/*
 * Holds at most one piece of evidence. On the master client, a tagged rigidbody that enters the
 * trigger is sent to every client as a "store" telegram. Each client's Store then records that
 * object's Evidence, enables the context menu and hides the object. The container can itself be
 * collected like an item.
 */
using System.Linq;
using Photon.Pun;
using TelegramSystem;
using UnityEngine;
using BrabeMex.Misc;

public class EvidenceContainer : MonoBehaviourPun, ILazyTelegram
{
    [SerializeField] private string[] acceptableTags;

    [SerializeField] private BrabeMexContextMenuProvider menu;

    public Evidence Holding { get; private set; }

    public void LocalCollect()
    {
        InventoryManager.LocalPickUpItem(gameObject);
    }

    public void LazyRegister()
    {
        Telegram.Register<int>("store", photonView, Store);
    }

    private void Store(int id)
    {
        var obj = PhotonNetwork.GetPhotonView(id).gameObject;
        var item = obj.GetComponent<ItemObject>().item as Evidence;
        Holding = item;
        menu.enabled = true;
        obj.SetActive(false);
    }

    private void OnTriggerEnter(Collider other)
    {
        // Only the master decides, and only while nothing is held, so each container stores a
        // single object and every client stores the same one.
        if (!PhotonNetwork.IsMasterClient || Holding || !other.attachedRigidbody)
            return;

        var go = other.attachedRigidbody.gameObject;
        if (!acceptableTags.Any(acceptableTag => go.IsTaggedAs(acceptableTag)))
            return;

        // The master hides the object at once, before the telegram reaches the others.
        photonView.SendTelegram("store", RpcTarget.All, go.GetPhotonView().ViewID);
        go.SetActive(false);
    }
}
