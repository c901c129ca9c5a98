using System;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using System.Collections.Generic;
using System.Threading.Tasks;
using NaughtyAttributes;
using UMA.CharacterSystem;

public class NetworkPlayerSpawner : VXRLCallbacksPun
{
    [ReadOnly]
    public GameObject spawnedPlayerPrefab;    //Represents the object that will be instantiated on other clients.

    public Dictionary<Player, NetworkPlayer> NetworkPlayerList;

    private bool initialized;
    private bool spawned;
    
    private void Awake()
    {
        NetworkPlayerList = new Dictionary<Player, NetworkPlayer>();
    }
    /// <summary>
    /// Spawning itself happens in Update once initialized is set.
    /// </summary>
    public override void OnModuleJoinedAndEntered(VXRLModuleInfo module)
    {
       DelayedInstantiate();
    }

    /// <summary>
    /// Waits in order for the local player manager, the Photon room and a fully applied avatar,
    /// checking once per frame.
    /// </summary>
    private async void DelayedInstantiate()
    {
        //wait for local player avatars to finish loading
        while (!LocalPlayerManager.GetInstance)
        {
            await Awaitable.NextFrameAsync();
        }
        //Wait for Photon network to connect
        while (!PhotonNetwork.InRoom)
        {
            await Awaitable.NextFrameAsync();
        }
        //Wait for avatars to finish initializing
        await CheckApplied();
        
        initialized = true;
    }

    /// <summary>
    /// Loops until the customize controller has done its first apply and the UMA avatar has race
    /// data. Every reference is null-checked because any of them may not exist yet.
    /// </summary>
    private async Task CheckApplied()
    {
        while (true)
        {
           var player = LocalPlayerManager.GetInstance? LocalPlayerManager.GetInstance.avatarController : null;  //Get Controller
           var customizeController = player? player.avatarCustomizeController : null; //Get Customization Controller
           var avatar = player? player.umaAvatar : null; //Get Uma Avatar
            
           //Check if settings have been applied and avatar is not null
           if (customizeController && customizeController.InitialApply && avatar) 
           {
               if (avatar.activeRace?.racedata != null)//Check if avatar has race data
                   break;
            }

            await Awaitable.NextFrameAsync();
        }
    }

    /// <summary>
    /// Spawns at most once, and not while the local player is exiled; the exile check runs again
    /// each frame until the spawn happens.
    /// </summary>
    private void Update()
    {
        if (spawned)
            return;

        if (RoomKickModeration.IsExiled(PhotonNetwork.LocalPlayer))
            return;
        
        if (initialized)
        {
            // spawned is set before Instantiate so the spawn is not repeated.
            spawned = true;
            spawnedPlayerPrefab = PhotonNetwork.Instantiate(AvatarConstants.networkPlayerPrefabName, Vector3.zero, Quaternion.identity);
        }
    }


    /// <summary>
    /// Only the object this client spawned is destroyed.
    /// </summary>
    public override void OnModuleExited()
    {
        //Destroy player when leaving the module, if they have one
        if (spawnedPlayerPrefab)
            PhotonNetwork.Destroy(spawnedPlayerPrefab);
    }
}
