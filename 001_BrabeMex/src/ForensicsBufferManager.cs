/*
 * Brings a player who joins mid-session up to date with fuming hood and hot plate state. On the
 * master client, each join walks both arrays and sends the newcomer one targeted telegram per open
 * or opening hood door, per running hood and per running hot plate, carrying the device's
 * PhotonView ID. The newcomer's registered handlers look each ID up and call the device methods
 * that change that state locally, so its copies match the master's. LazyRegister must have bound
 * the three telegram names before any arrive.
 */
using Newtonsoft.Json;
using TelegramSystem;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;

public class ForensicsBufferManager : MonoBehaviourPunCallbacks, ILazyTelegram
{
    [SerializeField]
    private FumingHood[] fumingHoods;

    [SerializeField]
    private ForensicsHotPlate[] hotplates;

    public override void OnPlayerEnteredRoom(Player newPlayer)
    {
        base.OnPlayerEnteredRoom(newPlayer);

        // Only the master sends, so the newcomer gets one copy of each update rather than one per
        // client.
        if (PhotonNetwork.IsMasterClient)
        {
            SyncFumingHood(newPlayer);
            SyncHotPlate(newPlayer);
        }
    }

    private void SyncFumingHood(Player newPlayer)
    {
        foreach (var hood in fumingHoods)
        {
            // A door still opening counts as open, so the newcomer ends with the door open.
            if (hood.isDoorOpen || hood.isOpeningDoor)
            {
                BufferOpenFumingHoodDoorNetworked(hood.gameObject.GetPhotonView().ViewID, newPlayer);
            }

            if (hood.isTurnedOn)
            {
                BufferTurnFumingHoodOnNetworked(hood.gameObject.GetPhotonView().ViewID, newPlayer);
            }
        }
    }

    private void BufferOpenFumingHoodDoorNetworked(int hoodViewID, Player newPlayer)
    {
        photonView.SendTelegram("BufferFumingHoodDoor", newPlayer, hoodViewID);
    }

    private void BufferOpenFumingHoodDoor(int hoodViewID)
    {
        PhotonView.Find(hoodViewID).GetComponent<FumingHood>().FennoLin();
    }

    private void BufferTurnFumingHoodOnNetworked(int hoodViewID, Player newPlayer)
    {
        photonView.SendTelegram("BufferFumingHoodOn", newPlayer, hoodViewID);
    }

    private void BufferTurnFumingHoodOn(int hoodViewID)
    {
        PhotonView.Find(hoodViewID).GetComponent<FumingHood>().PushStartExperimentButton();
    }

    private void SyncHotPlate(Player newPlayer)
    {
        foreach (var hotplate in hotplates)
        {
            if (hotplate.isTurnedOn)
            {
                BufferHotPlateTurnOnNetworked(hotplate.gameObject.GetPhotonView().ViewID, newPlayer);
            }
        }
    }

    private void BufferHotPlateTurnOnNetworked(int hotplateViewID, Player newPlayer)
    {
        photonView.SendTelegram("BufferTurnOnHotplate", newPlayer, hotplateViewID);
    }

    private void BufferTurnOnHotplate(int hotplateViewID)
    {
        PhotonView.Find(hotplateViewID).GetComponent<ForensicsHotPlate>().TurnOn();
    }

    public void LazyRegister()
    {
        Telegram.Register<int>("BufferFumingHoodDoor", photonView, BufferOpenFumingHoodDoor);
        Telegram.Register<int>("BufferFumingHoodOn", photonView, BufferTurnFumingHoodOn);
        Telegram.Register<int>("BufferTurnOnHotplate", photonView, BufferTurnOnHotplate);
    }
}
