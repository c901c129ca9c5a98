using System;
using System.Collections;
using TelegramSystem;
using UnityEngine;
using Photon.Pun;
using Photon.Realtime;

/// <summary>
/// Keeps the same single machine active for every player: switches go to all clients, and a player
/// who joins late asks the master for the last one.
/// </summary>
public class MachineActivationManager : MonoBehaviourPunCallbacks, ILazyTelegram
{
    public GameObject[] Machines;
    public string defaultGameObject;

    private bool initialized;
    private string lastSavedMachine;
    
    void Start()
    {
        // Iterate through the list of machines and deactivate all but the default one.
        foreach (GameObject I in Machines)
        {
            if (I.name != defaultGameObject)
                I.SetActive(false);
            else
                I.SetActive(true);
        }
    }

    private void Awake()
    {
        if (!initialized)
            StartCoroutine(RequestWhenReady());
    }

    IEnumerator RequestWhenReady()
    {
        // Dont fire off until we're in a room!
        yield return new WaitUntil(() => PhotonNetwork.InRoom);
        
        // If we arent the master client, ask the master client for the current gameobject so we can match him
        if (!PhotonNetwork.IsMasterClient)
        {
            initialized = true;
            photonView.SendTelegram("request_sync_machine", RpcTarget.MasterClient, PhotonNetwork.LocalPlayer);
        }
    }

    void ProcessInitialSyncRequest(Player player)
    {
        if (!PhotonNetwork.IsMasterClient)
        {
            Debug.LogError($"Tried to process request from {player} while not on  master! Aborting...");
            return;
        }
        
        // Until the master has switched once, nothing is sent back and the newcomer keeps the
        // default machine.
        if(string.IsNullOrEmpty(lastSavedMachine))
            return;
        
        photonView.SendTelegram(nameof(RPCSwitchMachines), player, lastSavedMachine);
    }
    
    // function to swap machines.
    public void SwitchMachines(GameObject MachineParameter)
    {
        photonView.SendTelegram(nameof(RPCSwitchMachines), RpcTarget.All, MachineParameter.name);
    }
    
    public void RPCSwitchMachines(string machineName)
    {
        foreach (GameObject I in Machines)
        {
            // match the gameobject name with a gameobject name in the array 
            if (I.name == machineName)
                I.SetActive(true);
            else
                I.SetActive(false);
        }
        
        //save as the last gameobject so new players can match
        if(PhotonNetwork.IsMasterClient)
            lastSavedMachine = machineName;
    }
    
    public void LazyRegister()
    {
        Telegram.Register(nameof(RPCSwitchMachines), photonView, new Action<string>(RPCSwitchMachines));
        Telegram.Register("request_sync_machine", photonView, new Action<Player>(ProcessInitialSyncRequest));
    }
}
